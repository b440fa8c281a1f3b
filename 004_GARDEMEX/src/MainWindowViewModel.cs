/*
 * Drives the main window: it lists the active audio capture devices and the network adapters that
 * are up and not loopback, restores the last choices from App.Settings, and saves each new choice
 * at once. Start builds an AudioStreamer for the selected device, the target address and the
 * chosen adapter. It also starts the connection monitor and a dispatcher timer that samples the
 * device's peak level into Nivel, and Stop reverses these steps. Enviando gates the commands:
 * CmdStart is enabled only while not sending and CmdStop only while sending. The per-application
 * session list comes from the selected clsEntradaAudio, and RefreshAudioApps refills it in place.
 */
using GARDEMEX.Properties;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Diagnostics;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using ZALREBEX.Commands;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using ZALREBEX.Avisos;
using System.Windows.Threading;

namespace GARDEMEX
{
    /// <summary>
    /// Bindable state for the main window; every setter raises PropertyChanged by property name so
    /// WPF bindings refresh.
    /// </summary>
    class MainWindowViewModel : INotifyPropertyChanged
    {
        public int IdxDispositivoSeleccionado
        {
            get { return mIdxDispositivoSeleccionado; }
            set
            {
                // Notification is raised only when the index actually changes.
                if (mIdxDispositivoSeleccionado != value)
                {
                    mIdxDispositivoSeleccionado = value;
                    NotifyPropertyChanged("IdxDispositivoSeleccionado");
                }
            }
        }
        private int mIdxDispositivoSeleccionado;

        private clsEntradaAudio mDispositivoSeleccionado;

        public clsEntradaAudio DispositivoSeleccionado
        {
            get { return mDispositivoSeleccionado; }
            set
            {
                // Besides its own notification it raises HayEntradaSeleccionada, whose value is
                // derived from this property, and stores the endpoint ID so LlenaListaDispositivos
                // can select the same device on the next run.
                if (mDispositivoSeleccionado != value)
                {
                    mDispositivoSeleccionado = value;
                    NotifyPropertyChanged("DispositivoSeleccionado");
                    NotifyPropertyChanged("HayEntradaSeleccionada");
                    // Guardamos la última información en la configuración
                    App.Settings.UltimoIDTarjeta = mDispositivoSeleccionado.Dispositivo.ID;
                    App.Settings.Guarda();
                }
            }
        }
        // Sirve como gestor de habilitación de botones como Start y RefrescarApps
        public bool HayEntradaSeleccionada { get => DispositivoSeleccionado != null; }

        private Visibility visibilitySimple;
        private Visibility visibilityAdv = Visibility.Collapsed;

        /// <summary>
        /// Notifies on every set, even if the value is unchanged; it starts as Visible because that
        /// is the enum's default, while VisibilityAdv starts Collapsed.
        /// </summary>
        public Visibility VisibilitySimple {
            get { return visibilitySimple; }
            set {
                visibilitySimple = value;
                NotifyPropertyChanged();
            }
        }

        public Visibility VisibilityAdv
        {
            get { return visibilityAdv; }
            set
            {
                visibilityAdv = value;
                NotifyPropertyChanged();
            }
        }



        private string mDirDestinoAdv;

        public string DirDestinoAdv
        {
            get { return mDirDestinoAdv; }
            set
            {
                // The constructor writes mDirDestinoAdv directly, so loading the saved address
                // raises no notification and does not save the settings again; only later edits
                // through this setter are persisted.
                if (mDirDestinoAdv != value)
                {
                    mDirDestinoAdv = value;
                    NotifyPropertyChanged("DirDestinoAdv");
                    // Guardamos la última información en la configuración
                    App.Settings.UltimaDireccionAdv = value;
                    App.Settings.Guarda();
                }
            }
        }
        /// <summary>
        /// Used as the CanExecute condition of CmdStart and CmdRefreshAudioApps.
        /// </summary>
        public bool DatosValidos
        {
            get { return DispositivoSeleccionado != null; }
        }

        private bool mEnviando;
        
        /// <summary>
        /// Set true at the end of Start and false in Stop; the CanExecute of CmdStart and CmdStop
        /// and the toggle in CmdStartStop all read it.
        /// </summary>
        public bool Enviando
        {
            get
            {
                return mEnviando;
            }
            set
            {
                if (mEnviando != value)
                {
                    mEnviando = value;
                    NotifyPropertyChanged("Enviando");
                }
            }
        }

        private float mNivel;

        /// <summary>
        /// Holds the peak level as a percentage from 0 to 100, written by the timer tick and reset
        /// to 0 by Stop.
        /// </summary>
        public float Nivel
        {
            get { return mNivel; }
            set
            {
                if (mNivel != value)
                {
                    mNivel = value;
                    NotifyPropertyChanged("Nivel");
                }
            }
        }

        /// <summary>
        /// Timer interval in milliseconds; it is read each time Start runs, so a change takes
        /// effect on the next Start.
        /// </summary>
        public int TiempoRefrescoNivel { get; set; } = 5;

        private DispatcherTimer TimerRefrescoNivel = new DispatcherTimer();

        /// <summary>
        /// A new instance is created on every Start; Stop leaves the reference in place.
        /// </summary>
        private AudioStreamer Streamer;


        /// <summary>
        /// A plain List, so clearing or refilling it raises no collection notification for the
        /// view.
        /// </summary>
        public List<clsEntradaAudio> DispositivosCaptura { get; private set; } = new List<clsEntradaAudio>();

        /// <summary>
        /// Started in Start and stopped in Stop, together with the level timer.
        /// </summary>
        public MonitorConexiones Monitor { get; private set; } = new MonitorConexiones();

        public ObservableCollection<NetworkInterface> AdaptadoresDeRed { get; private set; } = new ObservableCollection<NetworkInterface>();
        private NetworkInterface mAdaptadorRedSeleccionado;

        public NetworkInterface AdaptadorRedSeleccionado
        {
            get { return mAdaptadorRedSeleccionado; }
            set
            {
                // Stores the adapter Id so LlenaListaAdaptadores can reselect it on the next run.
                if (mAdaptadorRedSeleccionado != value)
                {
                    mAdaptadorRedSeleccionado = value;
                    NotifyPropertyChanged("AdaptadorRedSeleccionado");
                    App.Settings.UltimoIDAdaptador = mAdaptadorRedSeleccionado.Id;
                    App.Settings.Guarda();
                }
            }
        }

        /// <summary>
        /// The constructor assigns the selected device's own InformacionAplicaciones collection.
        /// RefreshAudioApps clears and refills this same instance rather than replacing it, so
        /// existing bindings keep working. After a refresh it therefore holds the new device
        /// object's sessions inside the first device's collection.
        /// </summary>
        public ObservableCollection<clsEntradaAudio.AppSessionInfo> MyAppSessionInfo { get; private set; }



        #region Notificación de cambios
        /// Evento utilizado para la propieda Notificar
        public event PropertyChangedEventHandler PropertyChanged;
        /// Método notificador de que ha cambiado una propiedad
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call means nothing happens when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Comandos
        private ZALREBEX.Commands.RelayCommand mCmdStart;

        public ZALREBEX.Commands.RelayCommand CmdStart
        {
            get
            {
                if (mCmdStart == null)
                    mCmdStart = new ZALREBEX.Commands.RelayCommand((o) => { Start(); }, (o) => { return DatosValidos && !Enviando; });
                return mCmdStart;
            }
        }

        private ZALREBEX.Commands.RelayCommand mCmdStop;

        public ZALREBEX.Commands.RelayCommand CmdStop
        {
            get
            {
                if (mCmdStop == null)
                    mCmdStop = new ZALREBEX.Commands.RelayCommand((o) => { Stop(); }, (o) => { return Enviando; });
                return mCmdStop;
            }
        }


        private ZALREBEX.Commands.RelayCommand mCmdSalir;

        public ZALREBEX.Commands.RelayCommand CmdSalir
        {
            get
            {
                if (mCmdSalir == null)
                    mCmdSalir = new ZALREBEX.Commands.RelayCommand((o) => { Application.Current.Shutdown(); } );
                return mCmdSalir;
            }
        }

        private ZALREBEX.Commands.RelayCommand mCmdStartStop;

        public ZALREBEX.Commands.RelayCommand CmdStartStop
        {
            get
            {
                // Has no CanExecute; when it runs, it picks Stop or Start according to Enviando.
                if (mCmdStartStop == null)
                    mCmdStartStop = new ZALREBEX.Commands.RelayCommand((o) => { if (Enviando) Stop(); else Start(); });
                return mCmdStartStop;
            }
        }


        private ZALREBEX.Commands.RelayCommand mCmdRefreshAudioApps;

        public ZALREBEX.Commands.RelayCommand CmdRefreshAudioApps
        {
            get
            {
                // Passes the selected device's ID so the refresh re-enumerates that same endpoint.
                if (mCmdRefreshAudioApps == null)
                    mCmdRefreshAudioApps = new ZALREBEX.Commands.RelayCommand((o) => { RefreshAudioApps(DispositivoSeleccionado.Dispositivo.ID); }, (o) => { return DatosValidos; });
                return mCmdRefreshAudioApps;
            }
        }


        private ZALREBEX.Commands.RelayCommand mCmdOpenSoundPanel;

        public ZALREBEX.Commands.RelayCommand CmdOpenSoundPanel
        {
            get
            {
                if (mCmdOpenSoundPanel == null)
                    mCmdOpenSoundPanel = new ZALREBEX.Commands.RelayCommand((o) => { OpenSoundPanelAdv(); });
                return mCmdOpenSoundPanel;
            }
        }

        #endregion


        /// <summary>
        /// Adapters are loaded before devices. LlenaListaDispositivos may show a notice and request
        /// shutdown when no capture device exists, and in that case DispositivoSeleccionado stays
        /// null and MyAppSessionInfo is not assigned.
        /// </summary>
        public MainWindowViewModel()
        {
            // Leemos de las configuraciones la última utilizada
            mDirDestinoAdv = App.Settings.UltimaDireccionAdv;

            
            // Interfaces de red
            LlenaListaAdaptadores();
            // Carga todos los dispositivos 
            LlenaListaDispositivos();


            // The handler is attached once here, so Start and Stop only change the interval and
            // the running state.
            TimerRefrescoNivel.Tick += TimerRefrescoNivel_Tick;

            if (DispositivoSeleccionado != null)
            {
                MyAppSessionInfo = DispositivoSeleccionado.InformacionAplicaciones;
            }

        }

        /// <summary>
        /// nLast records the position at which the endpoint with the saved ID is added. For
        /// example, with devices A, B and C and the saved ID belonging to B, nLast is 1. If no
        /// endpoint matches it stays 0, so the first device is selected. Selecting through the
        /// property saves that device's ID again.
        /// </summary>
        private void LlenaListaDispositivos()
        {
            var enumerator = new MMDeviceEnumerator();
            // Limpia la lista de dispositivos disponibles en el Streamer
            DispositivosCaptura.Clear();
            // Selecciona el último dispositivo utilizado
            int nLast = 0;
            foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            {
                if (endpoint.ID == App.Settings.UltimoIDTarjeta)
                {
                    nLast = DispositivosCaptura.Count;
                }
                DispositivosCaptura.Add(new clsEntradaAudio(endpoint));
            }
            if (DispositivosCaptura.Count > 0)
            {
                DispositivoSeleccionado = DispositivosCaptura[nLast];
            } else
            {
                // With no capture device the user is told, the sound control panel is opened, and
                // application shutdown is requested.
                ZALREBEX.Avisos.Avisador.AvisaInfo(new Window(), TextosGenerales.txtNingunaFuenteAudio);
                this.OpenSoundPanel();
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Uses the same index pattern as LlenaListaDispositivos, but only for adapters that are up
        /// and not loopback. With none found, only a notice is shown and AdaptadorRedSeleccionado
        /// stays null.
        /// </summary>
        private void LlenaListaAdaptadores()
        {
            // Adaptadores de red
            NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();
            // Añade los disponibles
            AdaptadoresDeRed.Clear();
            int nLast = 0;
            foreach (NetworkInterface ni in ifaces)
            {
                // Valido todos los adaptadores operationales que no son Loopback
                if ((ni.OperationalStatus == OperationalStatus.Up) && (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    // Guardo el último utilizado
                    if (ni.Id == App.Settings.UltimoIDAdaptador)
                    {
                        nLast = AdaptadoresDeRed.Count;
                    }
                    AdaptadoresDeRed.Add(ni);
                }
            }
            if (AdaptadoresDeRed.Count > 0)
            {
                AdaptadorRedSeleccionado = AdaptadoresDeRed[nLast];
            } else
            {
                ZALREBEX.Avisos.Avisador.AvisaInfo(new Window(), TextosGenerales.txtNingunAdaptadorRed);
            }
        }

        /// <summary>
        /// Finds the endpoint whose ID matches and wraps it in a new clsEntradaAudio, whose
        /// constructor reloads the sessions. Assigning it through the setter also saves the ID
        /// again. If no active endpoint matches, nothing changes.
        /// </summary>
        public void RefreshAudioApps(string deviceID)
        {
            var enumerator = new MMDeviceEnumerator();
            foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            {
                if (endpoint.ID == deviceID)
                {
                    // Crea un nuevo refresco de datos del device con sus aplicaciones
                    this.DispositivoSeleccionado = new clsEntradaAudio(endpoint);
                    // Refresca las aplicaciones
                    MyAppSessionInfo.Clear();
                    if (DispositivoSeleccionado.InformacionAplicaciones.Count > 0)
                    {
                        foreach (var info in DispositivoSeleccionado.InformacionAplicaciones)
                        {
                            MyAppSessionInfo.Add(info);
                        }
                    }
                    break;
                }
            }
        }

        #region Métodos internos
        /// <summary>
        /// The order matters: the timer and the monitor start before streaming, and Enviando is set
        /// last, so it turns true only after EnviaEntradaAudio returns.
        /// </summary>
        private void Start()
        {
            if (DispositivoSeleccionado == null) throw new Exception("No hay dispositivo seleccionado");
            string DeviceId = DispositivoSeleccionado.Dispositivo.ID;


            Streamer = new AudioStreamer();

            TimerRefrescoNivel.Interval = TimeSpan.FromMilliseconds(TiempoRefrescoNivel);
            TimerRefrescoNivel.Start();
            Monitor.Start();
            Streamer.EnviaEntradaAudio(DeviceId, DirDestinoAdv, AdaptadorRedSeleccionado);
            Enviando = true;
        }

        /// <summary>
        /// Can be called when nothing was started, because Streamer is checked for null. Nivel is
        /// reset so the meter drops to zero.
        /// </summary>
        public void Stop()
        {
            if (Streamer != null)
            {
                Streamer.Stop();
            }
            Enviando = false;
            TimerRefrescoNivel.Stop();
            Nivel = 0;
            Monitor.Stop();
        }


        #endregion

        private void TimerRefrescoNivel_Tick(object sender, EventArgs e)
        {
            // MasterPeakValue runs from 0 to 1 and is scaled to a percentage; a peak of 0.25
            // becomes 25.
            Nivel = DispositivoSeleccionado.Dispositivo.AudioMeterInformation.MasterPeakValue * 100;
        }

        /// <summary>
        /// Parses the text after the last dot. For "abc.42", LastIndexOf gives 3, pos is 4 and the
        /// result is 42. Without a dot pos is 0 and the whole string is parsed. Non-numeric text
        /// makes int.Parse throw FormatException.
        /// </summary>
        private int SimplifyDir(string dir)
        {
            //Mira desde el último punto
            int pos = dir.LastIndexOf(".") + 1;
            return int.Parse(dir.Substring(pos, dir.Length - pos));
        }

        
        #region Apertura del panel de sonidos
        private void OpenSoundPanelAdv()
        {
            string strCmdText;
            strCmdText = @"/C explorer ms-settings:apps-volume";
            // cmd /C runs explorer on the settings URI for per-app volume. Close releases the
            // Process object without waiting for the process or ending it.
            System.Diagnostics.Process.Start("CMD.exe", strCmdText).Close();
        }

        private void OpenSoundPanel()
        {
            string strCmdText;
            strCmdText = @"/C control.exe mmsys.cpl,,1";
            // Opens the classic Sound control panel through cmd; the Process object is released at
            // once, as in OpenSoundPanelAdv.
            System.Diagnostics.Process.Start("CMD.exe", strCmdText).Close();
        }
        #endregion

    }
}
