using System.Windows;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigIcecast.xaml
    /// </summary>
    public partial class DialogoConfigIcecast : Window
    {     
        #region Constructores
        /// <summary>
        /// Subscribing here guarantees the DataContextChanged handler is already in place when the
        /// caller assigns the view model.
        /// </summary>
        public DialogoConfigIcecast()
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
                // The cast accepts any DialogoConfigBaseViewModel; an unrelated DataContext leaves
                // the window unlinked.
                DialogoConfigBaseViewModel DC_ViewModel = e.NewValue as DialogoConfigBaseViewModel;
                if (DC_ViewModel != null)
                {
                    DC_ViewModel.View = this;
                    // Each assignment adds a further Closing subscription, and setting DataContext
                    // to null removes none of them.
                    Closing += DC_ViewModel.View_Closing;
                }
            }
        }
        #endregion
    }
    
}
