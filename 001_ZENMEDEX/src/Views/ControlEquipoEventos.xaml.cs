/*
 * Code-behind for a WPF user control that adds no behaviour beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZENMEDEX.Views
{
    /// <summary>
    /// Interaction logic for ControlEquipoEventos.xaml
    /// </summary>
    public partial class ControlEquipoEventos : UserControl
    {
        public ControlEquipoEventos()
        {
            // Builds the elements declared in the XAML, so named elements stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}
