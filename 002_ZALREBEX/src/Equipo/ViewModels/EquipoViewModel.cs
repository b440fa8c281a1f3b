/*
 * Adapts one EquipoBase for a WPF thumbnail. It exposes derived status properties, volume view
 * models and button commands, and turns the device's PropertyChanged events into notifications for
 * the properties that depend on them. The commands either call async methods on the device or open
 * dialogs and web windows. The dialogs are owned by the window that holds View. Log messages from
 * those windows and from the view model itself are raised again through OnLog. The constructor
 * that takes a device turns on delayed volume saving and subscribes to the device; Dispose removes
 * that subscription and forces the pending saves, so the two belong together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Controles;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using ZALREBEX.Properties;

namespace ZALREBEX.Equipo.ViewModels
{
    /// <summary>
    /// ViewModel de un equipo: da a su miniatura el estado, el nombre, el modelo/modo, el indicador de actividad, los volúmenes
    /// y los comandos de sus botones, que llaman a los métodos del equipo o abren sus ventanas.
    /// </summary>
    public class EquipoViewModel : NotifyPropertyChangedBase, IDisposable
    {
        #region Variables
        private bool mPermisoAdmin;
        /// <summary>
        /// The activity indicator blinks with a one second period until the view sets another
        /// value.
        /// </summary>
        private TimeSpan mDuracionIndicadorActividad = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Holds the general volume from before On/Off set it to zero; -1 means it is not switched
        /// off. VolumenApagado and CambiaOnOffAsync both read and write it.
        /// </summary>
        private int VolumenGeneralAnterior = -1;
        /// <summary>
        /// Caches one volume view model per volume name. DameVolumen fills it on first request, so
        /// every binding read gets the same instance.
        /// </summary>
        private readonly Dictionary<NombresVolumen, VolumenViewModel> VolumenesViewModel = new Dictionary<NombresVolumen, VolumenViewModel>();
        /// <summary>
        /// Set on the first effective Dispose, so a later call does nothing.
        /// </summary>
        private bool Disposed;
        #endregion

        #region Propiedades
        /// <summary>
        /// Equipo que muestra este ViewModel
        /// </summary>
        public EquipoBase Equipo { get; private set; }

        /// <summary>
        /// Vista (miniatura o control) asociada al ViewModel; sus ventanas se abren sobre la ventana que la contiene
        /// </summary>
        public object View { get; set; }

        /// <summary>
        /// Habilita los botones de administración (configuración, red, reinicios)
        /// </summary>
        public bool PermisoAdmin
        {
            get => mPermisoAdmin;
            set
            {
                // Notifies only on a real change, so assigning the same value triggers no binding
                // update.
                if (mPermisoAdmin != value)
                {
                    mPermisoAdmin = value;
                    NotifyPropertyChanged(nameof(PermisoAdmin));
                }
            }
        }

        /// <summary>
        /// Periodo del parpadeo del indicador de actividad
        /// </summary>
        public TimeSpan DuracionIndicadorActividad
        {
            get => mDuracionIndicadorActividad;
            set
            {
                if (mDuracionIndicadorActividad != value)
                {
                    mDuracionIndicadorActividad = value;
                    NotifyPropertyChanged(nameof(DuracionIndicadorActividad));
                }
            }
        }

        /// <summary>
        /// Segundos que el control de volumen espera la confirmación del equipo
        /// </summary>
        public int TiempoValidacionVolumen { get; } = DatosConfig.ParámetroInt("VolTiempoValidación", 10);

        /// <summary>
        /// Both give null when there is no device, as after the parameterless constructor.
        /// </summary>
        public string NombreEnPantalla => Equipo?.NombreEnPantalla;
        public string ToolTipNombreEnPantalla => Equipo?.ToolTipNombreEnPantalla;

        /// <summary>
        /// Joins the model's screen text and the translated working mode with " / ", and gives an
        /// empty string without a device.
        /// </summary>
        public string TextoModeloModo => Equipo == null ? "" : DefModelos.TextoEnPantallaModelo(Equipo.Modelo.IdModelo, Equipo.Nombre, true) + " / " + Conversiones.ModoTrabajoTraducido(Equipo.Modo);

        /// <summary>
        /// El indicador de actividad solo se ve mientras el equipo reproduce audio
        /// </summary>
        public bool Actividad => Equipo != null && Equipo.Reproduciendo;

        /// <summary>
        /// The checks run in priority order and the first match wins. A device that is restarting
        /// shows Reiniciando even if it is also unreachable. An unreachable one shows NoEncontrado
        /// before any connection, fault or line check.
        /// </summary>
        public IconoEstado.Iconos Icono
        {
            get
            {
                if (Equipo == null) return Controles.IconoEstado.Iconos.Desconocido;
                if (Equipo.Reiniciando) return Controles.IconoEstado.Iconos.Reiniciando;
                if (!Equipo.Accesible) return Controles.IconoEstado.Iconos.NoEncontrado;
                if (!Equipo.Conectado || Equipo.FalloGeneral) return Controles.IconoEstado.Iconos.Error;
                // A 136X line error or a 160X speaker error gives a plain Warning, which ranks
                // above an internal warning.
                if (Equipo.EstadoLinea136X == EstadosLinea136X.Error || Equipo.EstadoSpeaker_160X == EstadosSpeaker160X.Error) return Controles.IconoEstado.Iconos.Warning;
                if (Equipo.EstadoInterno == NivelesAlarma.Warning) return Controles.IconoEstado.Iconos.WarningInterno;
                return Controles.IconoEstado.Iconos.Ok;
            }
        }

        /// <summary>
        /// Uses nearly the same order as Icono; a general fault and an internal warning both fall
        /// back to the device's own status text.
        /// </summary>
        public string ToolTipEstado
        {
            get
            {
                if (Equipo == null) return "";
                if (Equipo.Reiniciando) return TextosMiniaturaEquipo.imgEstadoToolTipReiniciando;
                if (!Equipo.Accesible) return TextosMiniaturaEquipo.imgEstadoToolTipNoAccesible;
                if (!Equipo.Conectado) return string.Format(TextosMiniaturaEquipo.imgEstadoToolTipNoEnServidor, Equipo.NombreEnPantalla);
                if (Equipo.EstadoLinea136X == EstadosLinea136X.Error) return string.Format(TextosMiniaturaEquipo.imgEstadoToolTipFalloComunicación, Equipo.NombreEnPantalla);
                if (Equipo.FalloGeneral || Equipo.EstadoInterno == NivelesAlarma.Warning) return Equipo.TextoEstado;
                return TextosMiniaturaEquipo.imgEstadoToolTipOk;
            }
        }

        /// <summary>
        /// Texto de estado: silenciado, fallo de amplificador o de las pruebas 160X/136X, o el estado de la conexión
        /// </summary>
        public string TextoEstado
        {
            get
            {
                // Unlike Icono, this puts silence first. An uncalibrated 136X line is reported
                // only when the line shows no error.
                if (Equipo == null) return "";
                if (Equipo.Silenciado) return TextosMiniaturaEquipo.lblEstadoSilenciado;
                if (Equipo.FalloAmpli) return TextosEquipo.txtFalloAmpli;
                if (Equipo.EstadoSpeaker_160X == EstadosSpeaker160X.Error) return TextosEquipo.txtFalloSpeaker160X;
                if (Equipo.EstadoLinea136X == EstadosLinea136X.Error) return TextosEquipo.txtFalloLinea136X;
                if (Equipo.EstadoLinea136X == EstadosLinea136X.NoCalibrado) return TextosEquipo.txtFalloLinea136XNoCalibrada;
                return Equipo.TextoEstado;
            }
        }

        public bool Reiniciando => Equipo != null && Equipo.Reiniciando;
        public bool Silenciado => Equipo != null && Equipo.Silenciado;
        /// <summary>
        /// The tooltip describes the action the button would take: a silenced device offers to
        /// unmute.
        /// </summary>
        public string ToolTipMute => Silenciado ? TextosMiniaturaEquipo.btnMuteToolTip_unmute : TextosMiniaturaEquipo.btnMuteToolTip_mute;

        /// <summary>
        /// Indica que el volumen general se ha puesto a cero con el botón On/Off
        /// </summary>
        public bool VolumenApagado => VolumenGeneralAnterior >= 0;
        /// <summary>
        /// Likewise describes the next action: when switched off it offers to turn the volume back
        /// on.
        /// </summary>
        public string ToolTipOnOff => VolumenApagado ? TextosMiniaturaEquipo.btnOnOffToolTip_On : TextosMiniaturaEquipo.btnOnOffToolTip_Off;

        public bool EsBocina160X => Equipo != null && Equipo.Modelo.EsBocina;
        /// <summary>
        /// True only for a known, applicable 136X line state; NoAplicable and Desconocido both give
        /// false.
        /// </summary>
        public bool TieneLinea136X => Equipo != null && Equipo.EstadoLinea136X != EstadosLinea136X.NoAplicable && Equipo.EstadoLinea136X != EstadosLinea136X.Desconocido;

        /// <summary>
        /// Volumen general del equipo
        /// </summary>
        public VolumenViewModel VolumenGeneral => DameVolumen(NombresVolumen.General);

        /// <summary>
        /// Volumen del servicio de audio activo, null si no hay ninguno
        /// </summary>
        public VolumenViewModel VolumenActivo => Equipo?.ServicioAudioActivo == null ? null : DameVolumen(Equipo.ServicioAudioActivo.VolumenAsociado);
        /// <summary>
        /// Reads VolumenActivo, so the first evaluation also creates and caches that volume view
        /// model.
        /// </summary>
        public bool HayVolumenActivo => VolumenActivo != null;
        #endregion

        #region Eventos
        public event OnLogEventHandler OnLog;

        /// <summary>
        /// Se ha enviado al equipo una nueva configuración de red
        /// </summary>
        public event EventHandler OnConfiguraciónRedCambiada;
        #endregion

        #region Comandos
        /// <summary>
        /// Each read of a command property builds a new RelayCommand. The async actions are started
        /// and their Task discarded, so the button handler returns at once.
        /// </summary>
        public RelayCommand CmdAbrirConfiguracion => new RelayCommand((o) => AbreConfiguracion());
        public RelayCommand CmdAbrirWeb => new RelayCommand((o) => AbrePaginaWeb());
        public RelayCommand CmdAbrirWebPlayer => new RelayCommand((o) => { _ = AbrePaginaWebPlayerAsync(); });
        public RelayCommand CmdAyuda => new RelayCommand((o) => { _ = AbreManualAsync(); });
        public RelayCommand CmdCambiarConfigRed => new RelayCommand((o) => CambiaConfigRed());
        public RelayCommand CmdVerVolumenes => new RelayCommand((o) => AbreVolumenes());
        public RelayCommand CmdMute => new RelayCommand((o) => { _ = CambiaMuteAsync(); });
        public RelayCommand CmdOnOff => new RelayCommand((o) => { _ = CambiaOnOffAsync(); });
        public RelayCommand CmdTestLinea136X => new RelayCommand((o) => { _ = EnviaPruebaLinea136XAsync(); });
        public RelayCommand CmdTestSpeaker160X => new RelayCommand((o) => { _ = EnviaTestAltavoz160XAsync(); });
        public RelayCommand CmdReiniciarEquipo => new RelayCommand((o) => { _ = ReiniciaEquipoAsync(); });
        public RelayCommand CmdReiniciarServicios => new RelayCommand((o) => { _ = ReiniciaServiciosAsync(); });
        #endregion

        #region Constructores
        /// <summary>
        /// Leaves Equipo null. The properties then return their defaults: empty text, false, null
        /// volumes and the Desconocido icon.
        /// </summary>
        public EquipoViewModel()
        {
        }

        public EquipoViewModel(EquipoBase Equipo)
        {
            this.Equipo = Equipo;
            // Los volúmenes cambiados desde la interfaz se graban en el equipo tras el tiempo de confirmación
            Equipo.RetardoGuardarVolumen = DatosConfig.ParámetroInt("VolTiempoConfirmación", 120);
            // From here on, volume changes wait for the configured delay (120 if the parameter is
            // missing) before being stored. Dispose flushes anything still waiting.
            Equipo.RetardarGuardarVolumen = true;
            // This subscription keeps the thumbnail in step with the device; Dispose removes the
            // same handler.
            Equipo.PropertyChanged += Equipo_PropertyChanged;
        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Arranca la comunicación con el equipo
        /// </summary>
        public void Start()
        {
            // Does nothing when the view model was built without a device.
            Equipo?.Start();
        }

        public async Task AbrePaginaWebPlayerAsync()
        {
            try
            {
                // El Web Player se activa en el equipo antes de abrirlo si aún no lo está
                if (!Equipo.PlayerHabilitado && !await Equipo.ActivaWebPlayerAsync())
                {
                    // Reached only when the player was disabled and activation returned false.
                    // When it is already enabled, the && short-circuits and ActivaWebPlayerAsync
                    // is never called.
                    Avisador.AvisaError(TextosMiniaturaEquipo.txtErrorActivarWebPlayer, false);
                    return;
                }
                VentanaWebPlayer V = new VentanaWebPlayer();
                V.OnLog += Ventana_OnLog;
                V.Abre(Equipo.DirIP, Equipo.Alias, Equipo.Nombre);
            }
            catch (Exception ex)
            {
                // Failures during activation or while opening the window end here, as an error log
                // that LanzaOnLog prefixes with this method's name.
                LanzaOnLog(NivelesLog.Error, "Excepción: " + ex.Message);
            }
        }

        public async Task EnviaTestAltavoz160XAsync()
        {
            // The log entry is written before the request, so it appears whatever the send does.
            LanzaOnLog(NivelesLog.Info, "Enviado test de altavoz 160X");
            await Equipo.EnviaTestAltavozAsync();
        }

        public async Task EnviaPruebaLinea136XAsync()
        {
            LanzaOnLog(NivelesLog.Info, "Enviada prueba de línea 136X");
            await Equipo.EnviaPruebaLinea136XAsync();
        }

        /// <summary>
        /// Silencia o quita el silencio de la zona del equipo
        /// </summary>
        public async Task CambiaMuteAsync()
        {
            // La zona encendida es el equipo sin silenciar
            await Equipo.CambiaSalidaAsync(TiposIO.ZONE, Equipo.Silenciado);
            // Passing Silenciado as the new zone state inverts it: a silenced device (true) gets
            // its zone switched on. The forced refresh then reads the real state back from the
            // device instead of setting it here.
            await Equipo.SolicitaRefrescoEstadoAsync(true);
        }

        /// <summary>
        /// Pone a cero el volumen general, o lo restaura al valor que tenía
        /// </summary>
        public async Task CambiaOnOffAsync()
        {
            GestorVolumen General = Equipo.GestoresVolumen[NombresVolumen.General];
            // Trace: starting from -1 with the volume at 35, the first press keeps NuevoValor -1,
            // stores 35 and sends 0. The second press takes NuevoValor 35, resets the field to -1
            // and sends 35.
            int NuevoValor = VolumenGeneralAnterior;
            // The current value is saved before zero is sent. If the volume was already 0, it
            // stores 0, which still counts as switched off, and the next press restores 0.
            VolumenGeneralAnterior = VolumenApagado ? -1 : General.Valor;
            NotifyPropertyChanged(nameof(VolumenApagado));
            NotifyPropertyChanged(nameof(ToolTipOnOff));
            await General.ActualizaValorAsync(NuevoValor < 0 ? 0 : NuevoValor, true);
        }

        public void Dispose()
        {
            // Without a device there is no subscription or pending save, so the parameterless case
            // returns at once.
            if (Disposed || Equipo == null) return;
            Disposed = true;
            Equipo.PropertyChanged -= Equipo_PropertyChanged;
            // Los volúmenes pendientes de grabar se graban ya
            foreach (GestorVolumen G in Equipo.GestoresVolumen.Values)
            {
                // The constructor turned on delayed saving, and this writes out the values still
                // inside that delay before the view model goes away.
                G.FuerzaGuardado();
            }
        }
        #endregion

        #region Acciones de los botones
        /// <summary>
        /// Uses the window that contains View when View is a WPF element placed in one, otherwise
        /// the application's main window. It can be null if neither exists.
        /// </summary>
        private Window VentanaPadre => (View is DependencyObject D ? Window.GetWindow(D) : null) ?? Application.Current?.MainWindow;

        private void AbreConfiguracion()
        {
            try
            {
                Window V;
                // Consoles get their own configuration dialog and every other model the generic
                // one; both are bound to a view model that receives this device.
                if (Equipo.Modelo.EsConsola)
                {
                    V = new Config.View.DialogoConfigConsola() { DataContext = new Config.ViewModel.DialogoConfigConsolaViewModel() { Equipo = Equipo } };
                }
                else
                {
                    V = new Config.View.DialogoConfigEquipo() { DataContext = new Config.ViewModel.DialogoConfigEquipoViewModel() { Equipo = Equipo } };
                }
                V.Owner = VentanaPadre;
                // Modal, so the thumbnail's window is blocked until the dialog closes.
                V.ShowDialog();
            }
            catch (Exception ex)
            {
                LanzaOnLog(NivelesLog.Error, "Excepción: " + ex.Message);
            }
        }

        private void AbrePaginaWeb()
        {
            // The web windows opened here, in AbreManualAsync and in AbrePaginaWebPlayerAsync get
            // no Owner, unlike the dialogs.
            VentanaWebConfig V = new VentanaWebConfig();
            V.OnLog += Ventana_OnLog;
            V.Abre(Equipo.DirIP, Equipo.Alias, Equipo.Nombre, Equipo.Password);
        }

        private async Task AbreManualAsync()
        {
            string Url = await Equipo.UrlManualUsuarioAsync();
            // A null or empty URL counts as no manual available; the user gets an error notice and
            // no window opens.
            if (string.IsNullOrEmpty(Url))
            {
                Avisador.AvisaError(TextosMiniaturaEquipo.txtErrorAccesoManualUsuario, false);
                return;
            }
            VentanaWebAyuda V = new VentanaWebAyuda();
            V.OnLog += Ventana_OnLog;
            V.Abre(Url, Equipo.Alias, Equipo.Nombre);
        }

        private void CambiaConfigRed()
        {
            VentanaConfigRed V = new VentanaConfigRed(Equipo.NúmeroSerie, Equipo.NombreEnPantalla,
                DefModelos.TextoEnPantallaModelo(Equipo.Modelo.IdModelo, Equipo.Nombre, true), Equipo.Nombre, Equipo.DirIP);
            V.OnLog += Ventana_OnLog;
            V.Owner = VentanaPadre;
            // If the window reports a query error, it is closed without ever being shown and no
            // event is raised.
            if (V.ErrorConsulta)
            {
                V.Close();
                return;
            }
            V.ShowDialog();
            // ShowDialog blocks until the window closes, so the event fires only once, after the
            // user has sent a new configuration.
            if (V.ConfiguraciónCambiada)
            {
                OnConfiguraciónRedCambiada?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AbreVolumenes()
        {
            try
            {
                VentanaControlesVolumen V = new VentanaControlesVolumen(Equipo);
                V.OnLog += Ventana_OnLog;
                V.Owner = VentanaPadre;
                // Show is non-modal, so the thumbnail stays usable while the volume window is
                // open.
                V.Show();
            }
            catch (VentanaControlesVolumen.SinGestoresVolumenExcepcion ex)
            {
                // A device with no volume managers makes the window constructor throw this
                // exception. It becomes a warning notice instead of a log entry.
                Avisador.AvisaWarning(ex.Message);
            }
        }

        private async Task ReiniciaEquipoAsync()
        {
            if (!Avisador.PreguntaBool(string.Format(TextosEquipo.msgConfirmReiniciarEquipo, Equipo.NombreEnPantalla), false, VentanaPadre))
                return;
            // Set before the request so the icon and tooltip switch to restarting while waiting.
            // It is cleared on both outcomes.
            Equipo.Reiniciando = true;
            if (await Equipo.ReiniciarEquipoAsync())
            {
                Avisador.AvisaInfo(string.Format(TextosEquipo.msgEquipoReiniciado, Equipo.NombreEnPantalla));
                // El reinicio corta las comunicaciones al menos un minuto; después se vuelve a consultar el estado
                await Task.Delay(TimeSpan.FromMinutes(1));
                Equipo.Reiniciando = false;
                await Equipo.SolicitaRefrescoEstadoAsync(true);
            }
            else
            {
                Equipo.Reiniciando = false;
                Avisador.AvisaError(TextosEquipo.msgErrorReiniciandoEquipo, false);
            }
        }

        private async Task ReiniciaServiciosAsync()
        {
            if (!Avisador.PreguntaBool(string.Format(TextosEquipo.msgConfirmReiniciarServicios, Equipo.NombreEnPantalla), false, VentanaPadre))
                return;
            AvisadorProgeso Espera = new AvisadorProgeso(VentanaPadre, TextosEquipo.msgInicioReinicioServicios);
            // Shown without blocking so the await below can run. The same notifier is handed to
            // the device, and it is closed before the outcome is reported, whatever the result.
            Espera.MuestraSinEspera();
            bool Ok = await Equipo.ReiniciarServiciosAsync(Espera);
            Espera.Close();
            if (Ok)
                Avisador.AvisaInfo(TextosEquipo.msgServiciosReiniciados);
            else
                Avisador.AvisaError(TextosEquipo.msgErrorReiniciandoServicios, false);
        }
        #endregion

        #region Métodos privados
        private VolumenViewModel DameVolumen(NombresVolumen Nombre)
        {
            // Returns null when the device has no manager for that name. So VolumenActivo can be
            // null even when an audio service is active.
            if (Equipo == null || !Equipo.GestoresVolumen.ContainsKey(Nombre))
                return null;
            // Created on first request and kept, so repeated reads return the same view model.
            if (!VolumenesViewModel.ContainsKey(Nombre))
                VolumenesViewModel[Nombre] = new VolumenViewModel(Equipo.GestoresVolumen[Nombre]);
            return VolumenesViewModel[Nombre];
        }

        /// <summary>
        /// Los cambios del equipo se trasladan a las propiedades de la miniatura que dependen de ellos
        /// </summary>
        private void Equipo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The switch only adds the properties tied to a specific device property. After it,
            // the five status properties are notified for every change, whatever its name, because
            // they read several device fields.
            switch (e.PropertyName)
            {
                case nameof(EquipoBase.ServicioAudioActivo):
                    NotifyPropertyChanged(nameof(VolumenActivo));
                    NotifyPropertyChanged(nameof(HayVolumenActivo));
                    break;
                case nameof(EquipoBase.Nombre):
                // Nombre and Modo share one branch, and TextoModeloModo uses both.
                case nameof(EquipoBase.Modo):
                    NotifyPropertyChanged(nameof(NombreEnPantalla));
                    NotifyPropertyChanged(nameof(ToolTipNombreEnPantalla));
                    NotifyPropertyChanged(nameof(TextoModeloModo));
                    break;
                case nameof(EquipoBase.Silenciado):
                    NotifyPropertyChanged(nameof(Silenciado));
                    NotifyPropertyChanged(nameof(ToolTipMute));
                    break;
                case nameof(EquipoBase.EstadoLinea136X):
                    NotifyPropertyChanged(nameof(TieneLinea136X));
                    break;
            }
            NotifyPropertyChanged(nameof(Icono));
            NotifyPropertyChanged(nameof(ToolTipEstado));
            NotifyPropertyChanged(nameof(TextoEstado));
            NotifyPropertyChanged(nameof(Reiniciando));
            NotifyPropertyChanged(nameof(Actividad));
        }

        private void Ventana_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            // Passes on the window's own sender, level and message unchanged, unlike LanzaOnLog.
            OnLog?.Invoke(Sender, Nivel, Mensaje);
        }

        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {
            // Example: an exception caught in AbreConfiguracion is logged as
            // "AbreConfiguracion-->Excepción: ...", with this view model as sender.
            OnLog?.Invoke(this, Nivel, Origen + "-->" + Mensaje);
        }
        #endregion
    }
}
