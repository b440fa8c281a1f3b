using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigConsola.xaml
    /// </summary>
    public partial class DialogoConfigConsola : Window
    {     
        #region Constructores
        /// <summary>
        /// The subscription precedes any DataContext assignment so the view model set afterwards
        /// receives this window and its closing.
        /// </summary>
        public DialogoConfigConsola()
        {
            InitializeComponent();
            this.DataContextChanged += DialogoConfig_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void DialogoConfig_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Any DialogoConfigBaseViewModel subclass is accepted; other types are skipped.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // A view model assigned more than once gets one Closing subscription per
                    // assignment, and a null DataContext detaches nothing.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
