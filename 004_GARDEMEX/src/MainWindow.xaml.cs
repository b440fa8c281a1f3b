/*
 * Code-behind for the main window. It sets a MainWindowViewModel as DataContext, puts the product
 * version in the title and starts a background version check. On an unlicensed run it follows the
 * license timer to show the remaining demo time and shuts down when the demo expires. The version
 * check reads a remote XML file and compares its major and minor numbers with the running
 * assembly. When an update is found, it downloads an installer to the temp folder, and a finished
 * download reveals a button that runs the installer and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Net;
using System.Diagnostics;
using GARDEMEX.Properties;
using System.ComponentModel;
using System.Xml;
using NAudio.CoreAudioApi;
using System.Runtime.CompilerServices;

namespace GARDEMEX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// Evento utilizado para la propieda Notificar
        public event PropertyChangedEventHandler PropertyChanged;
        /// Método notificador de que ha cambiado una propiedad

        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }
        private string mTextoModoDemo;

        /// <summary>
        /// Raises PropertyChanged only when the text really changes, so repeated ticks with the
        /// same value cause no binding refresh.
        /// </summary>
        public string TextoModoDemo
        {
            get { return mTextoModoDemo; }
            set
            {
                if (mTextoModoDemo != value)
                {
                    mTextoModoDemo = value;
                    NotifyPropertyChanged("TextoModoDemo");
                }
            }
        }



        public MainWindow()
        {
            InitializeComponent();
            // Several handlers cast DataContext straight to MainWindowViewModel, so replacing it
            // with another type makes them throw.
            DataContext = new MainWindowViewModel();
            Title = TextosGenerales.TituloVentanaPrincipal + " v" + System.Windows.Forms.Application.ProductVersion;
            // CheckVersion runs on a thread-pool thread, so every UI change it makes goes through
            // Dispatcher.Invoke.
            Task.Run(() => CheckVersion());

        }

        private void LnkLogo_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process from the link's absolute URI; setting Handled stops the Hyperlink
            // from also navigating itself.
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(sInfo);
            e.Handled = true;
        }

   

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Modo avanzado: muestra la dirección de destino
            var miStreamer = (MainWindowViewModel)this.DataContext;
            // Advanced mode is shown by swapping which group of controls is visible in the view
            // model.
            miStreamer.VisibilitySimple = Visibility.Collapsed;
            miStreamer.VisibilityAdv = Visibility.Visible;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }



        private void MnuConfigOpciones_Click(object sender, RoutedEventArgs e)
        {
            var Ventana = new VentanaConfiguración();
            Ventana.Owner = this;
            // Log entries from the dialog go to the shared logger with a "Config-->" prefix;
            // ShowDialog blocks until the dialog closes.
            Ventana.OnLog += VentanaConfiguracion_OnLog;
            Ventana.ShowDialog();
        }


        private void VentanaConfiguracion_OnLog(object Sender, ZALREBEX.Log.NivelesLog Nivel, string Mensaje)
        {
            ZALREBEX.Log.Logger.Log(Nivel, "Config-->" + Mensaje);
        }

        #region render ventana principal

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Only an unlicensed run subscribes to the timer events. The direct call with a null
            // sender fills the demo text at once instead of waiting for the first tick.
            if (!App.Licencia.Valida)
            {
                App.Licencia.SegundoPasado += Licencia_SegundoPasado;
                App.Licencia.DemoExpirada += Licencia_DemoExpirada;
                lblModoDemo.Visibility = Visibility.Visible;
                Licencia_SegundoPasado(null, EventArgs.Empty);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ZALREBEX.Log.Logger.Log(ZALREBEX.Log.NivelesLog.Warning, "Aplicación cerrada");
            // The logger is stopped before Shutdown so the closing entry is written; Shutdown ends
            // the whole application, not just this window.
            ZALREBEX.Log.Logger.Stop();
            Application.Current.Shutdown();
        }

        private void Licencia_DemoExpirada(object sender, EventArgs e)
        {
            var miStreamer = (MainWindowViewModel)this.DataContext;
            // Streaming is stopped before the notice is shown and the application exits.
            miStreamer.Stop();
            TextoModoDemo = Properties.TextosGenerales.msgDemoExpirada;
            ZALREBEX.Avisos.Avisador.AvisaInfo(this, Properties.TextosGenerales.msgDemoExpirada);
            Application.Current.Shutdown();
        }

        private void Licencia_SegundoPasado(object sender, EventArgs e)
        {
            TimeSpan Tiempo = App.Licencia.TiempoRestante;
            // Example: 1 day, 2 hours and 30 minutes left passes 1, 2 and 30 as format arguments;
            // seconds are dropped.
            TextoModoDemo = string.Format(Properties.TextosGenerales.msgDemoProgreso, Tiempo.Days, Tiempo.Hours, Tiempo.Minutes);
        }
        #endregion

        private void sourceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var miStreamer = this.DataContext as MainWindowViewModel;
            if (miStreamer != null)
            {
                // SelectedIndex is -1 when nothing is selected, so the guard prevents indexing out
                // of range.
                if (sourceList.ItemsSource != null && sourceList.SelectedIndex >= 0)
                {
                    var Fuentes = sourceList.ItemsSource as List<clsEntradaAudio>;
                    var Elegido = Fuentes[sourceList.SelectedIndex];
                    // The ID of the selected input device tells the view model which device's
                    // audio applications to list.
                    miStreamer.RefreshAudioApps(Fuentes[sourceList.SelectedIndex].Dispositivo.ID);
                }
            }
        }


        // La idea es poder actualizar la aplicación sin necesidad de entrar en windowsinstaller 
        private void CheckVersion()
        {
            string _BaseURL = @"https://www.vendor.example/wp-content/uploads/appinfo/1813.xml";
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(_BaseURL);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // A document carrying a DTD makes the reader throw, which ends in the catch block
                // below.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                string version = null;
                string downloadLink = null;

                // Element names are not checked. The first text node is taken as the version and
                // the second as the download link, so their order in the file decides their
                // meaning.
                int count = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        if (count == 0)
                        {
                            version = reader.Value;
                            Console.WriteLine(version);
                        }
                        else if (count == 1)
                        {
                            downloadLink = reader.Value;
                            Console.WriteLine(downloadLink);
                        }

                        count++;
                    }
                }
                if (version != null)
                {
                    int[] enduserversion = Array.ConvertAll(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.'), s => int.Parse(s));
                    int[] updateserversion = Array.ConvertAll(version.Split('.'), s => int.Parse(s));

                    // OBLIGAMOS actualizar cuando hay un cambio de versión mayor 
                    if (updateserversion[0] > enduserversion[0])
                    {
                        ShowLblActualizacion();
                        // The download runs in its own task, so the warning below appears while
                        // the file is still transferring.
                        Task.Run(() => DownloadNewVersion(downloadLink, true));
                        MuestraMensajeActualizar();
                    }
                    // Parece no molestar cuando es una actualización intermedia
                    else if ((updateserversion[0] == enduserversion[0]) && (updateserversion[1] > enduserversion[1]))
                    {
                        ShowLblActualizacion();
                        Task.Run(() => DownloadNewVersion(downloadLink, false));

                    }
                }
            }
            catch (Exception e)
            {
                // Any network, XML or parse failure only writes to the console; the window keeps
                // working without an update.
                Console.WriteLine(e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        private void DownloadNewVersion(string downloadLink, bool forceUpdate)
        {
            WebClient wc = new WebClient();
            Uri Uri = new Uri(downloadLink, UriKind.Absolute);
            // The event keeps this thread-pool task blocked until the completed handler signals
            // it.
            var completed = new System.Threading.AutoResetEvent(false);
            // UpdateVersion launches the same fixed temp path, so the two file names must stay
            // identical.
            string filesystemLocation = System.IO.Path.GetTempPath();
            wc.DownloadFileAsync(
                // Param1 = Link of file
                Uri,
                // Param2 = Path to save
                filesystemLocation + "GARDEMEX_Setup.msi"
                );

            wc.DownloadProgressChanged += (s, ev) =>
            {
                Console.WriteLine("Download status: {0}%.", ev.ProgressPercentage);
            };

            wc.DownloadFileCompleted += (s, ev) =>
            {
                // Set is called whatever the outcome, so WaitOne returns even after an error or
                // cancellation.
                completed.Set();
                // Sólo una descarga completa ofrece instalar
                if (ev.Error == null && !ev.Cancelled)
                    Dispatcher.Invoke(() => BtnActualizar.Visibility = Visibility.Visible);
            };

            completed.WaitOne();
        }

        private void UpdateVersion()
        {
            // Close triggers Window_Closing, which stops the logger and shuts the application down
            // while the installer runs.
            Process.Start(System.IO.Path.GetTempPath() + "GARDEMEX_Setup.msi");
            Close();
        }

        private void BtnActualizar_Click(object sender, RoutedEventArgs e)
        {
            UpdateVersion();
        }

        private void ShowLblActualizacion()
        {
            // Marshals to the UI thread because the caller runs on a background thread.
            Dispatcher.Invoke(() => lblActualizacion.Visibility = Visibility.Visible);
        }

        private void MuestraMensajeActualizar()
        {
            // Invoke blocks CheckVersion until the warning call returns on the UI thread.
            Dispatcher.Invoke(() => ZALREBEX.Avisos.Avisador.AvisaWarning(ZALREBEX.Properties.TextosGenerales.msgActualizacionObligatoria));
        }


    }

}
