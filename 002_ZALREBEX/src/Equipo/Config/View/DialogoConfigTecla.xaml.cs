using System.Windows;
using System.Windows.Controls;
using ZALREBEX.Equipo.Config.ViewModel;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigTecla.xaml
    /// </summary>
    public partial class DialogoConfigTecla : Window
    {     
        #region Constructores
        /// <summary>
        /// The handler is attached before any DataContext assignment so that the view model set by
        /// the caller is linked to this window.
        /// </summary>
        public DialogoConfigTecla()
        {
            InitializeComponent();
            this.DataContextChanged += DialogoConfigTecla_DataContextChanged;
        }
        #endregion

        #region EventosControles
        /// <summary>
        /// Controlador del evento DataContextChanged de la ventana; enlaza su cierre con el ViewModel.
        /// </summary>
        /// <param name="sender">Ventana cuyo contexto de datos ha cambiado.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void DialogoConfigTecla_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // During DataContextChanged, DataContext already returns the new value.
                DialogoConfigTeclaViewModel DC_ViewModel = this.DataContext as DialogoConfigTeclaViewModel;
                // Non-matching or null contexts leave the view model unlinked and Closing
                // unhandled.
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Every matching assignment stacks another Closing subscription; none is
                    // removed.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
}
