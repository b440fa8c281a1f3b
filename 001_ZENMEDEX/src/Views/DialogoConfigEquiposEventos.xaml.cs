using ZENMEDEX.ViewModels;
using System.Windows;

namespace ZENMEDEX.Views
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigEquiposEventos.xaml
    /// </summary>
    public partial class DialogoConfigEquiposEventos : Window
    {
        public DialogoConfigEquiposEventos()
        {
            InitializeComponent();
            DataContextChanged += DialogoConfigEquipos_DataContextChanged;
        }

        /// <summary>
        /// Runs on every DataContext change, so each new view model gets the view and its own
        /// Closing handler; handlers from an earlier view model stay attached.
        /// </summary>
        private void DialogoConfigEquipos_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Any other DataContext type is ignored and gets no view reference.
                if (DataContext is DialogoConfigEquiposEventosViewModel vm)
                {
                    vm.View = this;
                    Closing += vm.View_Closing;
                }
            }
        }

        /// <summary>
        /// Pasa la selección de la lista al view model, que muestra los eventos del primer equipo seleccionado
        /// </summary>
        private void DgEquipos_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            (DataContext as DialogoConfigEquiposEventosViewModel)?.CmdSeleccionCambiada.Execute(dgEquipos.SelectedItems);
        }
    }
}
