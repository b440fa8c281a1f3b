using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigAirPlay.xaml
    /// </summary>
    public partial class DialogoConfigAirPlay : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler must exist before DataContext is set, or the view model would never receive
        /// this window or its Closing event.
        /// </summary>
        public DialogoConfigAirPlay()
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
                // Types not derived from DialogoConfigBaseViewModel are skipped without error.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Reassigning the DataContext stacks Closing subscriptions, and clearing it
                    // keeps the earlier view model attached.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
