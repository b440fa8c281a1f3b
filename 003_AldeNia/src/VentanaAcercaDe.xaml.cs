/*
 * About window that shows the running assembly's version and closes from its button.
 */
using System;
using System.Reflection;
using System.Windows;


namespace AldeNia
{
    /// <summary>
    /// Lógica de interacción para VentanaAcercaDe.xaml
    /// </summary>
    public partial class VentanaAcercaDe : Window
    {
        public VentanaAcercaDe()
        {
            InitializeComponent();
            // Taken from the executing assembly's metadata, so the label always reflects the build
            // actually running.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Content = "Ver. " + version.ToString();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
