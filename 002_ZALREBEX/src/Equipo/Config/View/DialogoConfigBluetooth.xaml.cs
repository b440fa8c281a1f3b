using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigBluetooth.xaml
    /// </summary>
    public partial class DialogoConfigBluetooth : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached here, before any DataContext is assigned, so the first view
        /// model given to the window is always seen.
        /// </summary>
        public DialogoConfigBluetooth()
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
            // Clearing the DataContext does nothing here, and the previous view model keeps its
            // View reference and its Closing subscription.
            if (e.NewValue != null)
            {
                // A DataContext that is not a DialogoConfigBaseViewModel is ignored without error.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Each matching assignment adds one more Closing subscription; none is ever
                    // removed.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }

        #endregion
    }
    
}
