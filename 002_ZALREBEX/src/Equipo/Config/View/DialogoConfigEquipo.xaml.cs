using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigEquipo.xaml
    /// </summary>
    public partial class DialogoConfigEquipo : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached before DataContext is set so that the view model assigned by the
        /// caller is linked to this window.
        /// </summary>
        public DialogoConfigEquipo()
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
                // Only DialogoConfigBaseViewModel-derived contexts are linked; others are ignored
                // without error.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Subscriptions accumulate on reassignment, and clearing the DataContext keeps
                    // the previous view model attached.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
