using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigAnalogInput.xaml
    /// </summary>
    public partial class DialogoConfigAnalogInput : Window
    {     
        #region Constructores
        /// <summary>
        /// The subscription is made before any DataContext is set so the first view model assigned
        /// is linked to this window.
        /// </summary>
        public DialogoConfigAnalogInput()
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
                // Only DialogoConfigBaseViewModel and its subclasses are linked; anything else is
                // ignored.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Subscriptions add up across repeated assignments, and clearing the
                    // DataContext leaves the earlier ones attached.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
