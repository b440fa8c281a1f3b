using System.Windows;
using ZALREBEX.Equipo.Config.ViewModel;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigEvento.xaml
    /// </summary>
    public partial class DialogoConfigEvento : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached before the caller assigns DataContext, so the event view model
        /// is linked to this window on its first assignment.
        /// </summary>
        public DialogoConfigEvento()
        {
            InitializeComponent();
            this.DataContextChanged += DialogoConfigEvento_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void DialogoConfigEvento_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // DataContext already returns e.NewValue during this event.
                DialogoConfigEventoViewModel DC_ViewModel = this.DataContext as DialogoConfigEventoViewModel;
                // A null or differently typed context leaves View unset and Closing unhandled.
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Each reassignment adds another Closing subscription.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }   

        #endregion
    }
}
