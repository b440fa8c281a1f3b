/*
 * Code-behind for the equipment configuration window. When a DialogoConfigEquiposViewModel becomes
 * its DataContext, the window gives the view model a reference to itself and subscribes the view
 * model's View_Closing to the window's Closing event.
 */
using System.Windows;

using ZALREBEX.Dialogos.ViewModels;

namespace ZALREBEX.Dialogos.Views
{
    public partial class DialogoConfigEquipos : Window
    {
        public DialogoConfigEquipos(bool SoloEdiciónBaseDatos = false)
        {
            InitializeComponent();

            DataContextChanged += DialogoConfigEquipos_DataContextChanged;
        }

        private void DialogoConfigEquipos_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var DC = DataContext as DialogoConfigEquiposViewModel;
                // A DataContext of any other type is ignored.
                if (DC != null)
                {
                    DC.View = this;
                    Closing += (DC.View_Closing);
                }
            }
        }
    }
}
