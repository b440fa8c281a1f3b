using System.Windows;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigCalendario.xaml
    /// </summary>
    public partial class DialogoConfigCalendario : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached before DataContext is assigned, so the calendar view model set
        /// by the caller is linked.
        /// </summary>
        public DialogoConfigCalendario()
        {
            InitializeComponent();
            this.DataContextChanged += VentanaConfigCalendario_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void VentanaConfigCalendario_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // The type is written fully qualified because this file imports no ViewModel
                // namespace. DataContext already equals e.NewValue here.
                Equipo.Config.ViewModel.DialogoConfigCalendarioViewModel DC_ViewModel = this.DataContext as Equipo.Config.ViewModel.DialogoConfigCalendarioViewModel;
                // Other types or a null context leave the window unlinked.
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Repeated assignments stack Closing subscriptions.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
