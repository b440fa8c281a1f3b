using Gst;
using System;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Sockets;

namespace GARDEMEX
{

    /// <summary>
    /// Streams audio through GStreamer as 44.1 kHz mono L16 RTP with payload type 11 to a multicast
    /// address. Only one pipeline and one main loop are held at a time.
    /// </summary>
    internal class AudioStreamer : IDisposable, INotifyPropertyChanged
    {

        /// <summary>
        /// Enviando audio.
        /// </summary>
        private bool mEnviando;
        public bool Enviando
        {
            get { return mEnviando; }
            private set
            {
                if (mEnviando != value)
                {
                    mEnviando = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Progreso del audio.
        /// </summary>
        private double mProgreso;
        public double Progreso
        {
            get { return mProgreso; }
            private set
            {
                if (mProgreso != value)
                {
                    mProgreso = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Intevalo refresco de progreso.
        /// </summary>
        private uint mIntervaloRefrescoProgreso = 500;
        public uint IntervaloRefrescoProgreso
        {
            get { return mIntervaloRefrescoProgreso; }
            set
            {
                if (mIntervaloRefrescoProgreso != value)
                {
                    mIntervaloRefrescoProgreso = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Cambios de propiedades.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public AudioStreamer()
        {
            // Inicializa variables de entorno de Gstreamer
            InicializaPath();

            // Inicializa Gstreamer
            Application.Init();
        }


        /// <summary>
        /// Envía un fichero de audio por MULTICAST.
        /// </summary>
        /// <param name="Fichero">Path del fichero.</param>
        /// <param name="DirIpMulticast">Dirección IP multicast.</param>
        /// <param name="Puerto">Puerto.</param>
        public void EnviaFicheroMulticast(string Fichero, string DirIpMulticast, int Puerto)
        {
            // Está enviando
            Enviando = true;

            // Texto del fichero
            string AuxFichero = Fichero.Replace("\\", "/");

            // Pipeline
            string PipelineSout = string.Format("filesrc location=\"{0}\" ! decodebin ! audioconvert ! audio/x-raw,channels=1,rate=44100 ! rtpL16pay mtu=1280 pt=11 ! multiudpsink  clients={1}:{2} auto-multicast=true", AuxFichero, DirIpMulticast, Puerto);
            // The file path has its backslashes turned into forward slashes and is quoted inside
            // the launch string, because a Windows path would not parse there as written.
            Pipeline = (Pipeline)Parse.Launch(PipelineSout);

            // Bus de mensajes
            Bus Bus = ((Gst.Element)Pipeline).Bus;

            // Pone el Pipe a cargar
            if (((Gst.Element)Pipeline).SetState(State.Playing) == StateChangeReturn.Failure)
            {
                // When the pipeline fails to start, it is set to Null and Enviando is cleared.
                Pipeline.SetState(State.Null);
                Enviando = false;
                return;
            }

            // Nuevo bucle principal
            MainLoop = new GLib.MainLoop();

            // Eventos Bus
            Bus.AddSignalWatch();
            Bus.Message += Bus_Message;
            // The timer keeps firing for as long as CalculaProgreso returns true.
            GLib.Timeout.Add(IntervaloRefrescoProgreso, CalculaProgreso);

            // Bucle principal
            MainLoop.Run();

            // Salida
            Pipeline.SetState(State.Null);
            // The send is marked finished only after MainLoop.Run returns, which happens when
            // Stop, an error or end of stream quits the loop.
            Progreso = 0;
            Enviando = false;
        }


        /// <summary>
        /// Envía un flujo de entrada de audio por MULTICAST.
        /// </summary>
        /// <param name="IdDispositivo">WasApi ID del dispositivo.</param>
        /// <param name="Dir">DIr IP:Puerto multicast.</param>
        /// <param name="AdaptadorRedSalida">Adaptador de red de salida del audio.</param>
        public void EnviaEntradaAudio(string IdDispositivo, string Dir, NetworkInterface AdaptadorRedSalida = null)
        {
            // Enviando is set before the task is queued, so a second call made before the task
            // starts is ignored.
            if (!Enviando)
            {
                // Marca así aunque falle
                Enviando = true;

                System.Threading.Tasks.Task.Run(() =>
                {
                    // MainLoop.Run blocks, so it runs on a worker thread. The property changes
                    // raised from it therefore arrive off the UI thread.
                    TareaEnvioEntradaAudio(IdDispositivo, Dir, AdaptadorRedSalida);
                });
            }
        }


        /// <summary>
        /// Interrupción del envío.
        /// </summary>
        public void Stop()
        {
            if (Enviando)
            {
                // Si el bucle aún no corre, CalculaProgreso lo cierra en cuanto arranca.
                MainLoop?.Quit();
                Enviando = false;
            }
        }

        /// <summary>
        /// Inicializa las variable path y entorno de Gstreamer
        /// </summary>
        private void InicializaPath()
        {
            // Path de instalación de Gstreamer dentro de la aplicación
            string Path = "Gstreamer\\";

            // Path a \bin
            string AuxBin = System.IO.Path.Combine(Path, "bin");

            // Path a \lib\gstreamer-1.0
            string AuxLibs = System.IO.Path.Combine(Path, @"lib\gstreamer-1.0");

            // Carga valores actuales
            var Pvar = Environment.GetEnvironmentVariable("PATH");

            // Añade el path de la biblioteca al final del path de entorno si no está ya
            if (!Pvar.Contains(AuxBin))
                Pvar = Pvar + ";" + AuxBin;
            // This is a substring test, so an existing PATH entry that merely contains the
            // relative path also counts as present.
            if (!Pvar.Contains(AuxLibs))
                Pvar = Pvar + ";" + AuxLibs;
            // These variables must be set before Application.Init in the constructor, so that
            // GStreamer loads its DLLs and plugins from the bundled folder.
            Environment.SetEnvironmentVariable("PATH", Pvar);

            // Hace que los errores de Gstreamer se escriban en un fichero
            Environment.SetEnvironmentVariable("GST_DEBUG", "*:4");
            // Level 4 writes messages up to INFO for every category to a log file under the
            // bundled bin folder.
            Environment.SetEnvironmentVariable("GST_DEBUG_FILE", System.IO.Path.Combine(AuxBin, "gstreamer.log"));
            Environment.SetEnvironmentVariable("GST_PLUGIN_PATH", AuxLibs);
        }


        /// <summary>
        /// Tarea de envío de un flujo de entrada de audio por MULTICAST.
        /// </summary>
        /// <param name="IdDispositivo">WasApi ID del dispositivo.</param>
        /// <param name="Dir">DIr IP:Puerto multicast.</param>
        /// <param name="AdaptadorRedSalida">Adaptador de red de salida del audio.</param>
        private void TareaEnvioEntradaAudio(string IdDispositivo, string Dir, NetworkInterface AdaptadorRedSalida = null)
        {
            // Comprueba si se ha elegido adaptador de red de salida MULTICAST
            string AuxIP = "";
            if (AdaptadorRedSalida != null)
            {
                // Compueba las IPs del adaptador
                foreach (UnicastIPAddressInformation InfoIP in AdaptadorRedSalida.GetIPProperties().UnicastAddresses)
                {
                    IPAddress AdIP = InfoIP.Address;
                    if (AdIP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // The first IPv4 address of the chosen adapter is used as the multicast
                        // source. With no IPv4 address, or no adapter, the system picks the route.
                        AuxIP = AdIP.ToString();
                        break;
                    }
                }
            }

            try
            {
                // WasApi src, Rate 44,1 Khz, 1 Canal, RTP L16 por multicast
                string Pipe1 = "wasapisrc slave-method=2 device=\"" + IdDispositivo + "\" ! audioconvert ! audioresample ! audio/x-raw,channels=1,rate=44100,payload=11 ! rtpL16pay mtu=1280 pt=11 ! multiudpsink clients=" + Dir + " auto-multicast=true sync=false ";
                // bind-address is added only when an adapter address was found. The leading space
                // it needs comes from the end of the base string.
                if (!string.IsNullOrEmpty(AuxIP))
                    Pipe1 = Pipe1 + "bind-address=" + AuxIP;
                Pipeline = (Pipeline)Parse.Launch(Pipe1);
                // When the pipeline fails to start, it is set to Null and Enviando is cleared, so
                // later EnviaEntradaAudio calls can start a new send.
                if (Pipeline.SetState(State.Playing) == StateChangeReturn.Failure)
                {
                    Pipeline.SetState(State.Null);
                    Enviando = false;
                    return;
                }

                // Bucle principal
                MainLoop = new GLib.MainLoop();
                GLib.Timeout.Add(IntervaloRefrescoProgreso, CalculaProgreso);
                MainLoop.Run();

                // Salida
                Pipeline.SetState(State.Null);
                Progreso = 0;
                Enviando = false;
            }
            catch (Exception e)
            {
                OnError(string.Format("Excepción: {0}", e));
                Enviando = false;
            }
        }


        /// <summary>
        /// Manejador de errores de los ficheros.
        /// </summary>
        private void Bus_HandleError(object sender, GLib.SignalArgs args)
        {
            GLib.GException err;
            string dbg;
            ((Message)args.Args[0]).ParseError(out err, out dbg);
            MainLoop.Quit();
        }


        /// <summary>
        /// Manejador de mensajes del Bus de eventos.
        /// </summary>
        private void Bus_Message(object o, MessageArgs args)
        {
            Message msg = args.Message;
            switch (msg.Type)
            {
                case MessageType.Error:
                    GLib.GException err;
                    string dbg;
                    msg.ParseError(out err, out dbg);
                    // On error or end of stream the pipeline is moved to Ready and the loop is
                    // quit. The caller then moves it to Null.
                    Pipeline.SetState(State.Ready);
                    MainLoop.Quit();
                    break;
                case MessageType.Eos:
                    Pipeline.SetState(State.Ready);
                    MainLoop.Quit();
                    break;
                case MessageType.Buffering:
                    // Buffering pauses the pipeline only while nothing is being sent, so a live
                    // send never stalls waiting for the buffer to fill.
                    if (!Enviando)
                    {
                        if (msg.ParseBuffering() < 100)
                            Pipeline.SetState(State.Paused);
                        else
                            Pipeline.SetState(State.Playing);
                    }
                    break;
                case MessageType.ClockLost:
                    // Going through Paused and back to Playing makes the pipeline pick a new clock
                    // after the old one is lost.
                    Pipeline.SetState(State.Paused);
                    Pipeline.SetState(State.Playing);
                    break;
            }
        }


        /// <summary>
        /// Comprueba el progreso del stream.
        /// </summary>
        private bool CalculaProgreso()
        {
            long pos, dur;
            // Stop llegó antes de que corriera el bucle
            if (!Enviando)
            {
                MainLoop.Quit();
                return false;
            }
            // Progreso is updated only when both queries succeed and are non-negative. For
            // example, a position of 30 s in a 120 s file gives 25.
            if (((Gst.Element)Pipeline).QueryPosition(Format.Time, out pos) && pos >= 0)
            {
                if (((Gst.Element)Pipeline).QueryDuration(Format.Time, out dur) && dur >= 0)
                    Progreso = (double)pos / dur * 100;
            }
            return true;
        }


        /// <summary>
        /// Mensajes de error.
        /// </summary>
        private void OnError(string Mensaje)
        {
        }


        /// <summary>
        /// Bucle principal
        /// </summary>
        private GLib.MainLoop MainLoop;


        /// <summary>
        /// Pipeline de envío
        /// </summary>
        private Pipeline Pipeline;


        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Stop();
            // Gst.Global.Deinit is final for the process, so GStreamer cannot be used again after
            // Dispose.
            Gst.Global.Deinit();
        }

    }

}
