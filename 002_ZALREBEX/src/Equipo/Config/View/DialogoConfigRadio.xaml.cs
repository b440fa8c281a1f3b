using ZALREBEX.Equipo.Config.ViewModel;
using ZALREBEX.ViewModel;
using System.Windows;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigRadio.xaml
    /// </summary>
    public partial class DialogoConfigRadio : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler must be attached before the caller sets DataContext; otherwise the view
        /// model would never receive the window or its closing.
        /// </summary>
        public DialogoConfigRadio()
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
                // DataContext equals e.NewValue during this event, so this reads the newly
                // assigned view model.
                DialogoConfigRadioViewModel DC_ViewModel = this.DataContext as DialogoConfigRadioViewModel;
                // Only a DialogoConfigRadioViewModel is linked; other types leave View unset.
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // A second assignment adds a second Closing subscription.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
}
