using System.Windows;
using System.Windows.Controls;
using ZALREBEX.Equipo.Config.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoBuscadorRadios.xaml
    /// </summary>
    public partial class DialogoBuscadorRadios : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler name matches the radio dialog's, but here it links a
        /// DialogoBuscadorRadiosViewModel.
        /// </summary>
        public DialogoBuscadorRadios()
        {
            InitializeComponent();
            this.DataContextChanged += DialogoConfigRadio_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void DialogoConfigRadio_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // DataContext already equals e.NewValue inside this event.
                DialogoBuscadorRadiosViewModel DC_ViewModel = this.DataContext as DialogoBuscadorRadiosViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Closing is routed to Custom_View_Closing rather than View_Closing, so
                    // closing this dialog runs that view model's own handler. A reassignment adds
                    // another subscription.
                    Closing += DC_ViewModel.Custom_View_Closing;
                }
            }
        }
        #endregion
    }
}
