/*
 * Shows one MiniaturaEquipoV2 control in its own window, which takes the control's view model as
 * its DataContext and detaches the control again when closing.
 */
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using ZALREBEX.Equipo.ViewModels;

namespace ZALREBEX.Equipo.Views
{
    /// <summary>
    /// Interaction logic for VentanaMiniaturaUnEquipo.xaml
    /// </summary>
    public partial class VentanaMiniaturaUnEquipo : Window
    {
        public VentanaMiniaturaUnEquipo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps at most one miniature in the container; M must not already have
        /// another parent.
        /// </summary>
        public  void PonMiniatura(MiniaturaEquipoV2 M)
        {
            Contenedorminiatura.Children.Clear();
            Contenedorminiatura.Children.Add(M);
            DataContext = M.DataContext;
        }

        private void btnCerrar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Releasing the control from this window's tree lets it be added to another container
            // after the window closes.
            this.Contenedorminiatura.Children.Clear();
        }
    }
}
