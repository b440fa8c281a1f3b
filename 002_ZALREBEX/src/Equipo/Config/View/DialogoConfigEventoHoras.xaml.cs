/*
 * Code-behind for a WPF dialog: when a DialogoConfigEventoHorasViewModel becomes its DataContext,
 * the window hands that view model a reference to itself and routes its own Closing event to it.
 */
using ZALREBEX.Equipo.Config.ViewModel;
using System.Windows;
using System.Windows.Controls;
namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Interaction logic for DialogoConfigEventoHoras.xaml
    /// </summary>
    public partial class DialogoConfigEventoHoras : Window
    {
        //Constructor
        public DialogoConfigEventoHoras()
        {
            InitializeComponent();
            DataContextChanged += DialogoConfigEventoHoras_DataContextChanged;
        }
        //DataContext Cambiado
        private void DialogoConfigEventoHoras_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext cleared to null is skipped, so any earlier View and Closing link stays
            // in place.
            if(e.NewValue != null)
            {
                DialogoConfigEventoHorasViewModel vm = DataContext as DialogoConfigEventoHorasViewModel;
                if (vm != null)
                {
                    vm.View = this;
                    Closing += vm.View_Closing;
                }
            }
        }
    }
}
