/*
 * A WPF dialog window that, once given a DialogoConfigBuscarEquiposViewModel as its DataContext,
 * gives that view model a reference to the window and sends the window's Closing event to it.
 */
using System.Windows;

namespace ZALREBEX.Dialogos.View
{
    /// <summary>
    /// Interaction logic for dialogoconfigbuscarequipos.xaml
    /// </summary>
    public partial class DialogoConfigBuscarEquipos : Window
    {
        public DialogoConfigBuscarEquipos()
        {
            InitializeComponent();
            DataContextChanged += DialogoConfigBuscarEquipos_DataContextChanged;
        }
        private void DialogoConfigBuscarEquipos_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext or one of another type is skipped, so only that view model gets
            // wired to the window.
            if (e.NewValue != null)
            {
                if (DataContext is ViewModels.DialogoConfigBuscarEquiposViewModel modeloVista)
                {
                    modeloVista.View = this;
                    Closing += modeloVista.View_Closing;
                }
            }
        }
    }
}
