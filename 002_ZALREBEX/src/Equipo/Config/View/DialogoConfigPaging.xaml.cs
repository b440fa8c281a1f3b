/*
 * Code-behind for a WPF dialog that links any view model derived from DialogoConfigBaseViewModel:
 * it sets this window as the view model's View and routes its Closing event to it.
 */
using ZALREBEX.Equipo.Config.ViewModel;
using ZALREBEX.ViewModel;
using System.Windows;
using System.Windows.Controls;
namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Interaction logic for DialogoConfigPaging.xaml
    /// </summary>
    public partial class DialogoConfigPaging : Window
    {
        //Constructor
        public DialogoConfigPaging()
        {
            InitializeComponent();
            DataContextChanged += DialogoConfig_DataContextChanged;
        }
        //DataContext Cambiado
        private void DialogoConfig_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Casting e.NewValue to the base type lets any derived view model attach, while
                // other types are ignored.
                DialogoConfigBaseViewModel vm = e.NewValue as DialogoConfigBaseViewModel;
                if (vm != null)
                {
                    vm.View = this;
                    Closing += vm.View_Closing;
                }
            }
        }
    }
}
