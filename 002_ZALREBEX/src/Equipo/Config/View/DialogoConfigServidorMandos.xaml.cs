using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigServidorMandos.xaml
    /// </summary>
    public partial class DialogoConfigServidorMandos : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached after InitializeComponent and before the caller assigns
        /// DataContext, so the view model is linked on its first assignment.
        /// </summary>
        public DialogoConfigServidorMandos()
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
                // Any view model deriving from DialogoConfigBaseViewModel is accepted; other types
                // are ignored.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Subscriptions accumulate if the DataContext is set again, and a null
                    // DataContext leaves the old link in place.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
}
