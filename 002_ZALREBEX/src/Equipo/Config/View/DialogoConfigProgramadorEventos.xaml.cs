/*
 * Code-behind for a WPF dialog: when a DialogoConfigProgramadorEventosViewModel becomes its
 * DataContext, the window gives the view model itself as View and routes its Closing event to it.
 */
using ZALREBEX.Equipo.Config.ViewModel;
using System.Windows;
using System.Windows.Controls;
namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Interaction logic for DialogoConfigProgramadorEventos.xaml
    /// </summary>
    public partial class DialogoConfigProgramadorEventos : Window
    {
        //Constructor
        public DialogoConfigProgramadorEventos()
        {
            InitializeComponent();
            DataContextChanged += DialogoConfigProgramadorEventos_DataContextChanged;
        }
        //DataContext Cambiado
        private void DialogoConfigProgramadorEventos_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue != null)
            {
                // DataContext already holds e.NewValue when this handler runs, so the cast sees
                // the new value, and a DataContext of any other type is ignored.
                DialogoConfigProgramadorEventosViewModel vm = DataContext as DialogoConfigProgramadorEventosViewModel;
                if (vm != null)
                {
                    vm.View = this;
                    Closing += vm.View_Closing; 
                }
            }
        }
    }
}
