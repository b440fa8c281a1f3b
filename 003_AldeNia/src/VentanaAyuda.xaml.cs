/*
 * Shows an about window. The constructor builds a version label from the localized app name and
 * the running assembly's version. One button closes the window, and clicked hyperlinks open in the
 * system's default handler.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace AldeNia
{
    /// <summary>
    /// Lógica de interacción para VentanaAyuda.xaml
    /// </summary>
    public partial class VentanaAyuda : Window
    {
        #region Constructores

        public VentanaAyuda()
        {
            InitializeComponent();
            string strAux = Properties.Textos.NombreAplicación + " V.";
            strAux += Assembly.GetExecutingAssembly().GetName().Version.ToString();
            strAux += "\r\n(c) NORVEZA - 2018";
            lblVersion.Content = strAux;
        }

        #endregion Constructores

        #region Eventos

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starting the absolute URI lets the shell choose the handler. Marking the event
            // handled stops WPF from also trying to navigate.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion Eventos
    }
}
