using System.Windows;
using System.Windows.Controls;
using ZALREBEX.Equipo.Config.ViewModel;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigCanal.xaml
    /// </summary>
    public partial class DialogoConfigCanal : Window
    {     
        #region Constructores
        /// <summary>
        /// Subscribing right after InitializeComponent means a DataContext set later by the caller
        /// still links the window to its view model.
        /// </summary>
        public DialogoConfigCanal()
        {
            InitializeComponent();
            this.DataContextChanged += DialogoConfigCanal_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void DialogoConfigCanal_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Inside DataContextChanged, DataContext already holds e.NewValue, so reading
                // DataContext here sees the new view model.
                DialogoConfigCanalViewModel DC_ViewModel = this.DataContext as DialogoConfigCanalViewModel;
                // Any other DataContext type is silently ignored and the window closes without
                // notifying anything.
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Repeated assignments stack Closing subscriptions, since none is removed.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
}
