/*
 * Holds one named volume level, maps its name to a service type, and passes changes on through two
 * events. Every value given to ActualizaValorAsync is stored and raises PropertyChanged and
 * ValorCambiado, but only values marked as coming from the UI are sent through EnviarAsync. When
 * RetardarSalvado is on, UI changes are sent without a flash save and a DispatcherTimer is
 * restarted. The flash save is then sent once, RetardoGuardar seconds after the last change, or
 * earlier through FuerzaGuardado. The timer is created in the constructor and is shared by the
 * update, forced-save and tick paths.
 */
using ZALREBEX.Definiciones;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ZALREBEX.Equipo
{
    public class GestorVolumen : INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Value returned by Valor until the first update.
        /// </summary>
        int mValor = -1;
        /// <summary>
        /// Runs only while a delayed flash save is waiting, which is what PendienteGrabación
        /// reports.
        /// </summary>
        DispatcherTimer TimGuardar;
        #endregion

        #region Propiedades
        public NombresVolumen NombreVolumen { get; set; } = NombresVolumen.Desconocido;
        public TiposServicio ServicioAsociado { get; private set; } = TiposServicio.Desconocido;
        public string NombreTraducido { get; private set; } = "?";

        public int Valor
        {
            get
            {
                return mValor;
            }
            set
            {
                // Goes through ActualizaValorAsync with DesdeUI false, so listeners are notified
                // but nothing is sent through EnviarAsync.
                ActualizaValorAsync(value);
            }
        }
        public bool Habilitado { get; set; }
        public bool RetardarSalvado { get; set; }
        /// <summary>
        /// Seconds before a delayed flash save. The constructor reads it into the timer, and each
        /// delayed UI update reads it again, so a new value applies from the next UI change.
        /// </summary>
        public int RetardoGuardar { get; set; } = 60;
        public bool PendienteGrabación
        {
            get
            {
                return TimGuardar != null?TimGuardar.IsEnabled:false;
            }
        }
        #endregion

        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }
        #endregion

        #region Eventos
        public delegate Task EnviarEventHandler(GestorVolumen sender, EnviarVolEventArgs e);
        public class EnviarVolEventArgs
        {
            public int Valor { get; set; }
            public bool GuardarEnFlash { get; set; }
            /// <summary>
            /// Set by the EnviarAsync handler and returned by ActualizaValorAsync once the handler
            /// has been awaited.
            /// </summary>
            public bool Exito { get; set; }
        }
        public event EnviarEventHandler EnviarAsync;

        public delegate void ValorCambiadoEventHandler(GestorVolumen sender, int NuevoValor, bool DesdeUI);
        public event ValorCambiadoEventHandler ValorCambiado;
        #endregion
        public GestorVolumen(NombresVolumen Volumen)
        {
            NombreVolumen = Volumen;
            NombreTraducido = ZALREBEX.Definiciones.Conversiones.NombreVolumenTraducido(Volumen);
            // Any name without a case, Desconocido included, leaves ServicioAsociado as
            // Desconocido. All ten VoIPMulti channels map to the same service type.
            switch (Volumen)
            {
                case NombresVolumen.General:
                    ServicioAsociado = TiposServicio.Mixer;
                    break;
                case NombresVolumen.Airplay:
                    ServicioAsociado = TiposServicio.Airplay;
                    break;
                case NombresVolumen.AnalogInput:
                    ServicioAsociado = TiposServicio.AnalogInput;
                    break;
                case NombresVolumen.AudioLinkclient:
                    ServicioAsociado = TiposServicio.AudiolinkClient;
                    break;
                case NombresVolumen.Player:
                    ServicioAsociado = TiposServicio.Player;
                    break;
                case NombresVolumen.Scheduler:
                    ServicioAsociado = TiposServicio.Scheduler;
                    break;
                case NombresVolumen.VoIPMulti1:
                case NombresVolumen.VoIPMulti2:
                case NombresVolumen.VoIPMulti3:
                case NombresVolumen.VoIPMulti4:
                case NombresVolumen.VoIPMulti5:
                case NombresVolumen.VoIPMulti6:
                case NombresVolumen.VoIPMulti7:
                case NombresVolumen.VoIPMulti8:
                case NombresVolumen.VoIPMulti9:
                case NombresVolumen.VoIPMulti10:
                    ServicioAsociado = TiposServicio.VoIPMulti;
                    break;
                case NombresVolumen.VoIPSIP:
                    ServicioAsociado = TiposServicio.VoIPSIP;
                    break;
                case NombresVolumen.Paging:
                    ServicioAsociado = TiposServicio.Paging;
                    break;
                case NombresVolumen.Icecast:
                    ServicioAsociado = TiposServicio.Icecast;
                    break;
                case NombresVolumen.Bluetooth:
                    ServicioAsociado = TiposServicio.Bluetooth;
                    break;
            }
            // Created stopped; only a delayed UI update starts it.
            TimGuardar = new DispatcherTimer();
            TimGuardar.Interval = TimeSpan.FromSeconds(RetardoGuardar);
            TimGuardar.Tick += TimGuardar_Tick;
        }
        public async Task<bool> ActualizaValorAsync(int NuevoValor, bool DesdeUI = false)
        {
            // The value is stored and announced before any send, so listeners see it whether or
            // not the send succeeds.
            mValor = NuevoValor;
            NotifyPropertyChanged("Valor");

            ValorCambiado?.Invoke(this, mValor, DesdeUI);

            if (DesdeUI)
            {
                EnviarVolEventArgs Args;
                // Example with RetardoGuardar at 60: UI changes at 0 s and 20 s are each sent at
                // once without a flash save. The second change restarts the timer, so the single
                // flash save goes out at 80 s.
                if (RetardarSalvado)
                {
                    TimGuardar.Stop();
                    TimGuardar.Interval = TimeSpan.FromSeconds(RetardoGuardar);
                    TimGuardar.Start();
                    Args = new EnviarVolEventArgs
                    {
                        Valor = Valor,
                        GuardarEnFlash = false
                    };
                }
                else
                {
                    Args = new EnviarVolEventArgs
                    {
                        Valor = Valor,
                        GuardarEnFlash = true
                    };
                }
                if (EnviarAsync!=null && Args != null)
                {
                    await EnviarAsync(this, Args);
                }
                // With no EnviarAsync handler, Exito keeps its default false and the UI update
                // reports failure. Updates not from the UI return true.
                return Args.Exito;
            }
            return true;
        }
        /// <summary>
        /// Sends a pending delayed save at once. If the timer is running, it is stopped and the
        /// current value is sent with GuardarEnFlash true; if nothing is pending, nothing is sent.
        /// </summary>
        public void FuerzaGuardado()
        {
            if (TimGuardar != null)
            {
                if (TimGuardar.IsEnabled)
                {
                    TimGuardar.Stop();
                    EnviarVolEventArgs Args = new EnviarVolEventArgs
                    {
                        Valor = Valor,
                        GuardarEnFlash = true
                    };
                    EnviarAsync?.Invoke(this, Args);
                }
            }
        }
        /// <summary>
        /// Fires after RetardoGuardar seconds with no further UI change. Stopping the timer first
        /// makes the save go out once, and PendienteGrabación turns false.
        /// </summary>
        void TimGuardar_Tick(object sender, EventArgs e)
        {
            TimGuardar.Stop();
            EnviarVolEventArgs Args = new EnviarVolEventArgs
            {
                Valor = Valor,
                GuardarEnFlash = true
            };
            EnviarAsync?.Invoke(this, Args);
        }
    }
}
