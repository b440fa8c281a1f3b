/*
 * Models one networked audio device and keeps its state in bindable properties: identity, mode,
 * firmware, connection flags, per-source volume managers and the services it reports. Derived
 * classes do the device I/O through the abstract methods and pass raw replies to
 * InterpretaRespuestaEstado and InterpretaRespuestaVolumenes. Those two methods parse the replies
 * and update the properties, so every change reaches listeners through PropertyChanged. Volume
 * changes flow the other way: each GestorVolumen raises EnviarAsync, which is routed to the
 * derived CambiaVolumenAsync. CreaEquipo creates the volume managers, the password and
 * Configurador, and the parameterless constructor creates none of them. Reboots and service
 * restarts read the device's service list over SSH.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using ZALREBEX.Extensiones;
using ZALREBEX.Log;
using Newtonsoft.Json;
using ZALREBEX.Avisos;
using System.Security.Cryptography;
using ZALREBEX.Equipo.SSH_SCP;

namespace ZALREBEX.Equipo
{
    public abstract class EquipoBase : INotifyPropertyChanged, ILoggerable, IDisposable
    {
        #region CLASE: Versiones de firmware
        /// <summary>
        /// Starts at "0.0" and is replaced in CreaEquipo by the minimum firmware version for the
        /// model, looked up for TiposAplicacion.Lite.
        /// </summary>
        public VersiónFirmwareEquipo VersionMinima { get; private set; } = new VersiónFirmwareEquipo("0.0");
        #endregion

        #region Propiedades

        /// <summary>
        /// Stays Desconocido until a constructor or a "mode" field in a status reply sets it.
        /// </summary>
        private ZALREBEX.Definiciones.ModosTrabajo mModo = ModosTrabajo.Desconocido;
        private VersiónFirmwareEquipo mVersionFirmware;

        /// <summary>
        /// Must be set before CalculaPassword runs, because the password is derived from its last
        /// four characters.
        /// </summary>
        public string NúmeroSerie { get; set; }
        public clsModelo Modelo { get; set; }
        /// <summary>
        /// Like the other notifying properties here, the setter raises PropertyChanged only when
        /// the value differs, so applying the same status reply again raises no events.
        /// </summary>
        public ModosTrabajo Modo
        {
            get
            {
                return this.mModo;
            }

            set
            {
                if (value != this.mModo)
                {
                    this.mModo = value;
                    this.NotifyPropertyChanged("Modo");
                }
            }
        }
        /// <summary>
        /// The private setter is used by CreaEquipo and by a "version" field in a status reply,
        /// each time with a new VersiónFirmwareEquipo.
        /// </summary>
        public VersiónFirmwareEquipo VersionFirmware
        {
            get
            {
                return mVersionFirmware;
            }
            private set
            {
                if (mVersionFirmware != value)
                {
                    mVersionFirmware = value;
                    this.NotifyPropertyChanged("VersionFirmware");
                }
            }
        }
        private string mDirIP = "";
        /// <summary>
        /// Used as the SSH target by the reboot and restart methods and included in every log
        /// prefix.
        /// </summary>
        public string DirIP
        {
            get
            {
                return mDirIP;
            }
            set
            {
                if (mDirIP != value)
                {
                    mDirIP = value;
                    this.NotifyPropertyChanged("DirIP");
                }
            }
        }
        private string mNombre;
        public string Nombre
        {
            get
            {
                return this.mNombre;
            }
            set
            {
                if (value != this.mNombre)
                {
                    this.mNombre = value;
                    this.NotifyPropertyChanged("Nombre");
                }
            }
        }
        public string Alias { get; set; }
        public string Comentario { get; private set; }
        /// <summary>
        /// Uses Alias when it has text; otherwise falls back to Nombre, passed through
        /// Conversiones.NombreOVacío.
        /// </summary>
        public string NombreEnPantalla
        {
            get
            {
                if (string.IsNullOrEmpty(this.Alias))
                {
                    return Conversiones.NombreOVacío(this.Nombre);
                }
                else
                {
                    return Alias;
                }
            }
        }
        /// <summary>
        /// Builds "name-[ip]-vversion", and when Comentario has text it appends a CRLF and puts the
        /// comment on a second line.
        /// </summary>
        public string ToolTipNombreEnPantalla
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Comentario))
                {
                    return Conversiones.NombreOVacío(this.Nombre) + "-[" + Conversiones.DirIpOVacía(this.DirIP) + "]-v" + Conversiones.NombreOVacío(this.VersionFirmware.ToString()) + '\r' + '\n' + this.Comentario;
                }
                else
                {
                    return Conversiones.NombreOVacío(this.Nombre) + "-[" + Conversiones.DirIpOVacía(this.DirIP) + "]-v" + Conversiones.NombreOVacío(this.VersionFirmware.ToString());
                }
            }
        }
        /// <summary>
        /// Fixed at construction by CreaEquipo; not read in this class.
        /// </summary>
        public bool Simulado { get; private set; }
        /// <summary>
        /// Filled by CalculaPassword; stays null when the serial number cannot be parsed during
        /// construction.
        /// </summary>
        public string Password { get; private set; }
        /// <summary>
        /// Set at construction and otherwise only by derived classes.
        /// </summary>
        public bool Encontrado { get; protected set; }
        private bool mConectado;
        /// <summary>
        /// FalloGeneral treats false as a general failure.
        /// </summary>
        public bool Conectado
        {
            get
            {
                return mConectado;
            }
            set
            {
                if (value != mConectado)
                {
                    mConectado = value;
                    this.NotifyPropertyChanged("Conectado");
                }
            }
        }
        private bool mAccesible;
        public bool Accesible
        {
            get
            {
                return mAccesible;
            }
            set
            {
                if (value != mAccesible)
                {
                    mAccesible = value;
                    this.NotifyPropertyChanged("Accesible");
                }
            }
        }
        /// <summary>
        /// Only derived classes can set it, and nothing in this class reads it.
        /// </summary>
        public bool ConexionHttpForzada { get; protected set; }

        // Volúmenes
        public Dictionary<NombresVolumen, GestorVolumen> GestoresVolumen { get; } = new Dictionary<NombresVolumen, GestorVolumen>();

        private double mValorVolumenGeneral;
        /// <summary>
        /// Holds the general volume after InterpretaRespuestaVolumenes has scaled it by
        /// VolumenGeneralMaximo.
        /// </summary>
        public double ValorVolumenGeneral
        {
            get
            {
                return mValorVolumenGeneral;
            }
            protected set
            {
                if (mValorVolumenGeneral != value)
                {
                    mValorVolumenGeneral = value;
                    this.NotifyPropertyChanged("ValorVolumenGeneral");
                }
            }
        }
        /// <summary>
        /// Finds the manager whose NombreVolumen equals the active service's VolumenAsociado and
        /// returns its Valor. Returns 0 when no service is active or no manager matches.
        /// </summary>
        public int ValorVolumenServicioActivo
        {
            get
            {
                if (ServicioAudioActivo != null)
                {
                    foreach (GestorVolumen gv in this.GestoresVolumen.Values)
                    {
                        if (gv.NombreVolumen == this.ServicioAudioActivo.VolumenAsociado)
                        {
                            return gv.Valor;
                        }
                    }
                }
                return 0;
            }
        }
        private int mVolumenGeneralMaximo = 100;
        /// <summary>
        /// Defaults to 100. CreaEquipo lowers it for some models, and a "genvollimit" field in a
        /// status reply overwrites it. Any value under 100 makes InterpretaRespuestaVolumenes
        /// rescale the reported general volume.
        /// </summary>
        public int VolumenGeneralMaximo
        {
            get
            {
                return mVolumenGeneralMaximo;
            }
            set
            {
                if (mVolumenGeneralMaximo != value)
                {
                    mVolumenGeneralMaximo = value;
                    this.NotifyPropertyChanged("VolumenGeneralMaximo");
                }
            }
        }
        private bool mRetardarGuardarVolumen;
        /// <summary>
        /// Copies the new flag to RetardarSalvado on every existing volume manager, so all of them
        /// switch delayed saving together.
        /// </summary>
        public bool RetardarGuardarVolumen
        {
            get
            {
                return mRetardarGuardarVolumen;
            }
            set
            {
                if (mRetardarGuardarVolumen != value)
                {
                    mRetardarGuardarVolumen = value;
                    foreach (GestorVolumen gv in this.GestoresVolumen.Values)
                    {
                        gv.RetardarSalvado = value;
                    }
                    this.NotifyPropertyChanged("RetardarGuardarVolumen");
                }
            }
        }
        private int mRetardoGuardarVolumen = 60;
        /// <summary>
        /// Propagates to RetardoGuardar on every manager in the same way as RetardarGuardarVolumen,
        /// but raises no PropertyChanged.
        /// </summary>
        public int RetardoGuardarVolumen
        {
            get
            {
                return mRetardoGuardarVolumen;
            }
            set
            {
                if (mRetardoGuardarVolumen != value)
                {
                    mRetardoGuardarVolumen = value;
                    foreach (GestorVolumen gv in this.GestoresVolumen.Values)
                    {
                        gv.RetardoGuardar = value;
                    }
                }
            }
        }
        private bool mSilenciado;
        public bool Silenciado
        {
            get
            {
                return mSilenciado;
            }
            set
            {
                if (value != mSilenciado)
                {
                    mSilenciado = value;
                    this.NotifyPropertyChanged("Silenciado");
                }
            }
        }
        private String mTextoEstado;
        /// <summary>
        /// InterpretaRespuestaEstado writes the collected reasons here, or "??" after a parsing
        /// exception.
        /// </summary>
        public String TextoEstado
        {
            get
            {
                return mTextoEstado;
            }
            set
            {
                if (value != mTextoEstado)
                {
                    mTextoEstado = value;
                    this.NotifyPropertyChanged("TextoEstado");
                }
            }
        }
        NivelesAlarma mEstadoInterno = NivelesAlarma.SinAlarma;
        /// <summary>
        /// Written once per status reply, at the end of InterpretaRespuestaEstado; FalloGeneral
        /// reads it.
        /// </summary>
        public NivelesAlarma EstadoInterno
        {
            get
            {
                return mEstadoInterno;
            }
            set
            {
                if (mEstadoInterno != value)
                {
                    mEstadoInterno = value;
                    this.NotifyPropertyChanged("EstadoInterno");
                }
            }
        }
        private bool mReiniciando;
        public bool Reiniciando
        {
            get
            {
                return mReiniciando;
            }
            set
            {
                if (mReiniciando != value)
                {
                    mReiniciando = value;
                    this.NotifyPropertyChanged("Reiniciando");
                }
            }
        }
        private bool mFalloAmpli;
        /// <summary>
        /// True whenever the "amplifier" field of a status reply is anything other than "OK".
        /// </summary>
        public bool FalloAmpli
        {
            get
            {
                return mFalloAmpli;
            }
            set
            {
                if (mFalloAmpli != value)
                {
                    mFalloAmpli = value;
                    this.NotifyPropertyChanged("FalloAmpli");
                }
            }
        }
        private EstadosSpeaker160X mEstadoSpeaker_160X;
        /// <summary>
        /// Updated from a "speaker" field only when the model reports TieneSupAltavoz.
        /// </summary>
        public EstadosSpeaker160X EstadoSpeaker_160X
        {
            get
            {
                return mEstadoSpeaker_160X;
            }
            set
            {
                if (mEstadoSpeaker_160X != value)
                {
                    mEstadoSpeaker_160X = value;
                    this.NotifyPropertyChanged("EstadoSpeaker_160X");
                }
            }
        }
        private EstadosLinea136X mEstadoLinea136X;
        /// <summary>
        /// Also raises a change for HayDatosCalibracionLinea136X, because that property is computed
        /// from this one and has no setter of its own.
        /// </summary>
        public EstadosLinea136X EstadoLinea136X
        {
            get
            {
                return mEstadoLinea136X;
            }
            set
            {
                if (mEstadoLinea136X != value)
                {
                    mEstadoLinea136X = value;
                    this.NotifyPropertyChanged("EstadoLinea136X");
                    NotifyPropertyChanged("HayDatosCalibracionLinea136X");
                }
            }
        }
        /// <summary>
        /// Only Ok and Error count. Any other state, including NoCalibrado, gives false.
        /// </summary>
        public bool HayDatosCalibracionLinea136X => EstadoLinea136X == EstadosLinea136X.Ok || EstadoLinea136X == EstadosLinea136X.Error;

        // Indica si está reproduciendo algún servicio
        public bool Reproduciendo
        {
            // True only in Cliente mode with an active service whose state is Playing. A Talking
            // service, or Servidor mode, gives false.
            get => Modo == ModosTrabajo.Cliente && ServicioAudioActivo != null && ServicioAudioActivo.Estado == EstadosServicio.Playing;
        }
        // Indica si en esta aplicación se ha detectado algún error con el equipo
        public bool FalloGeneral
        {
            // A service in Error state decides the result first. After that, an internal Error
            // level, an amplifier fault or a lost connection also count. If Servicios were null,
            // none of these checks would run and the result would be false. An exception while
            // iterating is logged and also gives false.
            get
            {
                try
                {
                    if (Servicios != null)
                    {
                        foreach (Servicio sv in Servicios.Values)
                        {
                            if (sv.Estado == EstadosServicio.Error)
                            {
                                return true;
                            }
                        }

                        if (EstadoInterno == NivelesAlarma.Error || FalloAmpli || !Conectado)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Log(NivelesLog.Error, "Excepcion:" + ex.Message);
                    return false;
                }
            }
        }

        private Servicio mServicioAudioActivo;
        public Servicio ServicioAudioActivo
        {
            get
            {
                return mServicioAudioActivo;
            }
            // A different value notifies both this property and ValorVolumenServicioActivo, which
            // depends on it. When the same VoIPMulti service is assigned again, both notifications
            // are still raised, so listeners re-read that service's volume even though the
            // reference has not changed.
            protected set
            {
                if (mServicioAudioActivo != value)
                {
                    mServicioAudioActivo = value;
                    NotifyPropertyChanged("ServicioAudioActivo");
                    NotifyPropertyChanged("ValorVolumenServicioActivo");
                }
                else
                {
                    if (mServicioAudioActivo != null)
                    {
                        if (mServicioAudioActivo.Tipo == TiposServicio.VoIPMulti)
                        {
                            // si el servicio es varios clientes hay que actualizar 
                            mServicioAudioActivo = value;
                            NotifyPropertyChanged("ServicioAudioActivo");
                            NotifyPropertyChanged("ValorVolumenServicioActivo");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keyed by service type, so each type appears at most once. InterpretaRespuestaEstado adds
        /// new types and updates existing ones, but never removes entries.
        /// </summary>
        public Dictionary<TiposServicio, Servicio> Servicios { get; private set; } = new Dictionary<TiposServicio, Servicio>();

        private bool mPlayerHabilitado;
        /// <summary>
        /// Set from the Player service's state in InterpretaRespuestaEstado.
        /// </summary>
        public bool PlayerHabilitado
        {
            get
            {
                return mPlayerHabilitado;
            }
            protected set
            {
                if (mPlayerHabilitado != value)
                {
                    mPlayerHabilitado = value;
                    this.NotifyPropertyChanged("PlayerHabilitado");

                }
            }
        }

        /// <summary>
        /// Created last in CreaEquipo with this object; null after the parameterless constructor.
        /// </summary>
        public ZALREBEX.Equipo.Config.ConfigEquipo Configurador { get; private set; }
        #endregion

        #region Propiedades técnicas

        /// <summary>
        /// Filled only by derived classes; nothing in this class reads these raw replies.
        /// </summary>
        public string UltimaRespuestaEstado { get; protected set; }
        public string UltimaRespuestaVolumenes { get; protected set; }
        public string UltimaRespuestaIOs { get; protected set; }

        /// <summary>
        /// Formats as "[Alias(Nombre-DirIP)]".
        /// </summary>
        public string LogId
        {
            get
            {
                return "[" + this.Alias + "(" + this.Nombre + "-" + this.DirIP + ")]";
            }
        }
        #endregion

        #region EVENTOS
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters here pass the name explicitly; CallerMemberName supplies it only when the
        /// caller omits it. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler EstadoActualizado;
        public event EventHandler VolumenesCambiados;
        public event EventHandler EstadosIoCambiados;

        /// <summary>
        /// These raisers can be called only from this class and derived ones. Like
        /// NotifyPropertyChanged, they do nothing when nobody is subscribed.
        /// </summary>
        protected void OnEstadoActualizado()
        {
            EstadoActualizado?.Invoke(this, EventArgs.Empty);
        }

        protected void OnVolumenesCambiados()
        {
            VolumenesCambiados?.Invoke(this, EventArgs.Empty);
        }

        protected void OnEstadosIoCambiados()
        {
            EstadosIoCambiados?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Constructores / inicialización
        /// <summary>
        /// Leaves every property at its default: no volume managers, no password and no
        /// Configurador, because CreaEquipo is not called.
        /// </summary>
        public EquipoBase()
        {

        }

        /// <summary>
        /// Passes all values straight to CreaEquipo, which wraps the model id in a clsModelo.
        /// </summary>
        public EquipoBase(string NumSerie, string DirIP, string Nombre, string Alias, bool Encontrado, IdsModelo Modelo, ModosTrabajo Modo, string Comentario, string VersionFirmware, bool Simulado = false)
        {
            this.CreaEquipo(NumSerie, DirIP, Nombre, Alias, Encontrado, Modelo, Modo, Comentario, VersionFirmware, Simulado);
        }

        /// <summary>
        /// Rejects a null record before reading any of its fields, then builds the device from the
        /// record's values exactly as the other constructor does.
        /// </summary>
        public EquipoBase(DatosEquipoBD DefEquipoBD)
        {
            if (DefEquipoBD == null)
            {
                throw new ArgumentNullException(nameof(DefEquipoBD));
            }
            this.CreaEquipo(DefEquipoBD.NumeroSerie, DefEquipoBD.DirIp, DefEquipoBD.Nombre, DefEquipoBD.Alias, DefEquipoBD.Encontrado, DefEquipoBD.Modelo, DefEquipoBD.Modo, DefEquipoBD.Comentario, DefEquipoBD.VersionFirmware, DefEquipoBD.Simulado);
        }

        /// <summary>
        /// The order matters. Properties are set first, then the password, which needs NúmeroSerie.
        /// Next come the per-model volume cap, the minimum version and the initial status text,
        /// then the volume managers. Configurador is created last, once everything else is in
        /// place.
        /// </summary>
        private void CreaEquipo(string NumSerie, string DirIP, string Nombre, string Alias, bool Encontrado, IdsModelo Modelo, ModosTrabajo Modo, string Comentario, string VersionFirmware, bool Simulado = false)
        {
            Logger.Log(NivelesLog.InfraLowDebug, "CreaEquipo VersionFirmware=" + VersionFirmware);
            this.DirIP = DirIP;
            this.Nombre = Nombre;
            this.Alias = Alias;
            this.NúmeroSerie = NumSerie;
            this.Encontrado = Encontrado;
            this.Modelo = new clsModelo(Modelo);
            this.Modo = Modo;
            this.Comentario = Comentario;
            this.VersionFirmware = new VersiónFirmwareEquipo(VersionFirmware);
            this.Simulado = Simulado;

            CalculaPassword();

            // Models not listed here keep the default maximum of 100.
            switch (Modelo)
            {

                case IdsModelo.Mod_10205:
                    this.VolumenGeneralMaximo = 82;
                    break;
                case IdsModelo.Mod_10206:
                    this.VolumenGeneralMaximo = 92;
                    break;
                case IdsModelo.Mod_1601:
                    this.VolumenGeneralMaximo = 80;
                    break;
                case IdsModelo.Mod_1602:
                    this.VolumenGeneralMaximo = 74;
                    break;
                case IdsModelo.Mod_1603:
                    this.VolumenGeneralMaximo = 84;
                    break;
                case IdsModelo.Mod_1604:
                    this.VolumenGeneralMaximo = 86;
                    break;
            }
            this.VersionMinima = VersiónFirmwareEquipo.VersiónMínimaPorModelo(Modelo, TiposAplicacion.Lite);
            this.TextoEstado = Properties.TextosEquipo.txtEstadoDesconectado;

            // Creates every manager that InterpretaRespuestaVolumenes can match. A volume name in
            // a reply that has no manager here is logged as not found.
            this.CreaGestorVolumen(NombresVolumen.General);
            this.CreaGestorVolumen(NombresVolumen.Player);
            this.CreaGestorVolumen(NombresVolumen.Airplay);
            this.CreaGestorVolumen(NombresVolumen.AudioLinkclient);
            this.CreaGestorVolumen(NombresVolumen.VoIPSIP);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti1);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti2);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti3);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti4);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti5);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti6);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti7);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti8);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti9);
            this.CreaGestorVolumen(NombresVolumen.VoIPMulti10);
            this.CreaGestorVolumen(NombresVolumen.Scheduler);
            this.CreaGestorVolumen(NombresVolumen.Paging);
            this.CreaGestorVolumen(NombresVolumen.Icecast);
            this.CreaGestorVolumen(NombresVolumen.Bluetooth);


            Configurador = new ZALREBEX.Equipo.Config.ConfigEquipo(this);
        }

        private void CreaGestorVolumen(NombresVolumen Vol)
        {
            // Subscribes before storing the manager, so every manager in the dictionary already
            // routes its send requests to Gestvol_EnviarAsync. Dictionary.Add throws on a
            // duplicate name, so each name may be created only once.
            GestorVolumen GestVol = new GestorVolumen(Vol);
            GestVol.EnviarAsync += Gestvol_EnviarAsync;
            this.GestoresVolumen.Add(Vol, GestVol);
        }

        /// <summary>
        /// Reads the last four characters of NúmeroSerie as a hexadecimal number n, adds 1000 + n %
        /// 1000, 100 + n % 100 and 10 + n % 10, and appends the sum to a fixed prefix. A null
        /// serial, one shorter than four characters or one with non-hex digits throws. The
        /// exception is logged and Password is left unchanged.
        /// </summary>
        private void CalculaPassword()
        {
            try
            {
                int valorNumerico = int.Parse(this.NúmeroSerie.Substring(this.NúmeroSerie.Length - 4), System.Globalization.NumberStyles.HexNumber);
                int valorNumerico3 = 1000 + valorNumerico % 1000;
                int valorNumerico2 = 100 + valorNumerico % 100;
                int valorNumerico1 = 10 + valorNumerico % 10;
                int pass = valorNumerico3 + valorNumerico2 + valorNumerico1;
                this.Password = "admin" + pass.ToString();
            }
            catch (Exception ex)
            {
                this.Log(NivelesLog.Error, ex.Message);
            }
        }
        #endregion

        #region Interacción con el equipo

        /// <summary>
        /// Left entirely to derived classes; nothing in this class calls it.
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Cambia una salida en el equipo que tenga una asociación de acción subida/bajada
        /// </summary>
        /// <param name="Salida">Cuál hay que accionar</param>
        /// <param name="Estado">El estado que hay que poner en el equipo</param>
        public abstract Task<bool> CambiaSalidaAsync(TiposIO Salida, bool Estado);
        /// <summary>
        /// Overload that passes an action text and an optional time, both as strings, to the
        /// derived implementation.
        /// </summary>
        public abstract Task<bool> CambiaSalidaAsync(TiposIO Salida, string Accion, string Tiempo = "");
        public abstract Task<bool> EnviaEventoVirtualAsync(int NumeroEvento);
        /// <summary>
        /// Pregunta al servidor por el estado de una entrada, devuelve true si el estado ha cambiado respecto al estado anterior
        /// </summary>
        /// <param name="IO">la entrada que preguntas</param>
        /// <param name="EstadoAnterior">el estado que te dijeron la última vez</param>
        /// <returns>true si el estado en el servidor es diferente a EstadoAnterior, false si no ha cambiado</returns>
        public abstract Task<bool> LeeEstadoIOAsync(TiposIO IO, bool EstadoAnterior);
        public abstract Task<bool> ActivaWebPlayerAsync();
        /// <summary>
        /// Dirección del manual de usuario del equipo en proceso, está en formato HTTPS
        /// </summary>
        public abstract Task<string> UrlManualUsuarioAsync();
        public abstract Task<string> ZonasEncontradasAsync();
        public abstract Task<string> BuscaZonasConsolaAsync();
        public abstract Task<string> LeeZonasConsolaAsync();
        public abstract Task EnviaTestAltavozAsync();
        public abstract Task EnviaPruebaLinea136XAsync(int UmbralDecision = -1);
        public abstract Task EnviaCalibracionLinea136XAsync();
        public abstract Task EnviaBorrarCalibracionLinea136XAsync();
        public abstract Task ReproduceFicheroAsync(String NombreFichero, int Prioridad);
        public abstract Task ReproduceSecuenciaMensajesAsync(SecuenciaAviso Secuencia);
        public abstract Task ReproduceEmisoraAsync(String Direccion);
        public abstract Task PararAudioAsync(String Servicio);
        /// <summary>
        /// Connects to DirIP with ClienteSshScp, runs /sbin/reboot and reports success only when
        /// the command's exit code is 0. A failed connection returns false, and any exception is
        /// logged and also returns false. The optional progress notifier first receives a
        /// connecting message, then a rebooting message.
        /// </summary>
        public async Task<bool> ReiniciarPorSshAsync(AvisadorProgeso P = null)
        {
            try
            {
                if (P != null)
                {
                    P.TextoAMostrar = Properties.TextosEquipo.msgConectando;
                }
                ClienteSshScp Cliente = new ClienteSshScp(this.DirIP,false);
                await Cliente.ConectaAsync();
                if (Cliente.Conectado)
                {
                    if (P != null)
                    {
                        P.TextoAMostrar = Properties.TextosEquipo.msgReiniciando;
                    }
                    var Resultado = await Cliente.EjecutaComandoAsync("/sbin/reboot");

                    return Resultado.CodigoRetorno == 0;
                }

                return false;
            }
            catch (Exception ex)
            {
                this.Log(NivelesLog.Error, "Excepción: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Downloads /etc/config/ucitrack over SSH and collects the services listed under its
        /// supervisor block, then adds uhttpd. Each service is restarted with its init script over
        /// the same connection. Returns true once every restart command has been sent, whatever
        /// their exit codes.
        /// </summary>
        public async Task<bool> ReiniciarServiciosPorSshAsync(AvisadorProgeso Avisador = null)
        {
            try
            {
                if (Avisador != null)
                {
                    Avisador.TextoAMostrar = Properties.TextosEquipo.msgConectando;
                }
                ClienteSshScp Cliente = new ClienteSshScp(this.DirIP, false);
                await Cliente.ConectaAsync();
                if (Cliente.Conectado)
                {
                    //Descargo en fichero ucitrack
                    string Contenido = await Cliente.DescargaFicheroComoTextoAsync("/etc/config/ucitrack");
                    string[] Lineas = Contenido.Split('\n');
                    List<string> Servicios = new List<string>();
                    // Parsing state. It is set by a line whose first two space-separated words are
                    // "config supervisor" and cleared by the next line that starts with "config".
                    bool EnBloqueSupervisor = false;
                    foreach (string Linea in Lineas)
                    {
                        string[] Tokens = Linea.Split(' ');
                        if (Tokens.Length > 0 && Tokens[0] == "config" && Tokens[1] == "supervisor")
                        {
                            EnBloqueSupervisor = true;
                        }
                        else
                        {
                            if (EnBloqueSupervisor && Tokens.Length > 0 && Tokens[0] == "config")
                            {
                                EnBloqueSupervisor = false;
                            }

                            // Inside the block, a line of exactly three space-separated words
                            // contributes its third word; for example, "a b c" adds "c". Lines
                            // with any other word count are ignored.
                            if (EnBloqueSupervisor && Tokens.Length == 3)
                            {
                                Servicios.Add(Tokens[2]);
                            }
                        }
                    }
                    // Added after the parsed names, so it is always the last service restarted.
                    Servicios.Add("uhttpd");    // para actualizar el servidor web (GUI)

                    // Starts at 1 and is passed with the service name and Servicios.Count to the
                    // progress format. It only advances when a notifier is present, which is also
                    // the only place it is read.
                    int NumSer = 1;
                    foreach (string Servicio in Servicios)
                    {
                        if (Avisador != null)
                        {
                            Avisador.TextoAMostrar = string.Format(Properties.TextosEquipo.msgReiniciandoServicio, Servicio, NumSer++, Servicios.Count); ;
                        }
                        // Runs "/etc/init.d/<name> restart"; the command's result is not checked.
                        await Cliente.EjecutaComandoAsync("/etc/init.d/" + Servicio + " restart");
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                this.Log(NivelesLog.Error, "Excepción: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Parses ucitrack the same way as ReiniciarServiciosPorSshAsync, but uses SSH only to read
        /// the file. Each service is restarted, one at a time, through the derived
        /// ReiniciarServicioAsync.
        /// </summary>
        public async Task<bool> ReiniciarServiciosAsync(AvisadorProgeso Avisador = null)
        {
            try
            {
                if (Avisador != null)
                {
                    Avisador.TextoAMostrar = Properties.TextosEquipo.msgConectando;
                }
                ClienteSshScp Cliente = new ClienteSshScp(this.DirIP, false);
                await Cliente.ConectaAsync();
                if (Cliente.Conectado)
                {
                    //Descargo en fichero ucitrack
                    string Contenido = await Cliente.DescargaFicheroComoTextoAsync("/etc/config/ucitrack");
                    string[] Lineas = Contenido.Split('\n');
                    List<string> Servicios = new List<string>();
                    bool EnBloqueSupervisor = false;
                    foreach (string Linea in Lineas)
                    {
                        string[] Tokens = Linea.Split(' ');
                        if (Tokens.Length > 0 && Tokens[0] == "config" && Tokens[1] == "supervisor")
                        {
                            EnBloqueSupervisor = true;
                        }
                        else
                        {
                            if (EnBloqueSupervisor && Tokens.Length > 0 && Tokens[0] == "config")
                            {
                                EnBloqueSupervisor = false;
                            }

                            if (EnBloqueSupervisor && Tokens.Length == 3)
                            {
                                Servicios.Add(Tokens[2]);
                            }
                        }
                    }
                    Servicios.Add("uhttpd");    // para actualizar el servidor web (GUI)

                    int NumSer = 1;
                    foreach (string Servicio in Servicios)
                    {
                        if (Avisador != null)
                        {
                            Avisador.TextoAMostrar = string.Format(Properties.TextosEquipo.msgReiniciandoServicio, Servicio, NumSer++, Servicios.Count); ;
                        }
                        await this.ReiniciarServicioAsync(Servicio);
                        // Waits 2000 ms after each restart before starting the next, so a list of
                        // five services takes at least ten seconds.
                        await Task.Delay(2000);
                    }
                    
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                this.Log(NivelesLog.Error, "Excepción: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The remaining abstract members are device operations that each derived class implements.
        /// CambiaVolumenAsync is also reached from every volume manager through
        /// Gestvol_EnviarAsync.
        /// </summary>
        public abstract Task<DateTime> GetHoraUtcAsync();
        public abstract Task<bool> SetDateAsync(DateTime NuevaHoraUTC);
        public abstract Task<bool> CambiaVolumenAsync(NombresVolumen Vol, double Valor, bool Guardar);
        public abstract Task<bool> ReiniciarEquipoAsync();
        public abstract Task ReiniciarServicioAsync(String Servicio);
        public abstract Task PararServicioAsync(String Servicio);
        public abstract Task SolicitaRefrescoEstadoAsync(bool ForzarRecalculo = false);
        #endregion

        #region Controles de volumen
        /// <summary>
        /// Handles EnviarAsync for every manager. GuardarEnFlash changes only the log text here and
        /// is passed on as CambiaVolumenAsync's Guardar argument. The call's result is written back
        /// into the event arguments' Exito.
        /// </summary>
        async Task Gestvol_EnviarAsync(GestorVolumen sender, GestorVolumen.EnviarVolEventArgs e)
        {
            if (e.GuardarEnFlash)
            {
                this.Log(NivelesLog.Info, $"Guardando en memoria el volumen {sender.NombreVolumen}={e.Valor}");
            }
            else
            {
                this.Log(NivelesLog.Info, $"Enviando cambio de volumen {sender.NombreVolumen}={e.Valor}");
            }
            e.Exito = await CambiaVolumenAsync(sender.NombreVolumen, e.Valor, e.GuardarEnFlash);
            this.Log(NivelesLog.LowDebug, $"ACK Cambio volumen {sender.NombreVolumen}={e.Exito}");
        }
        #endregion

        #region Interpretación de las respuestas

        /// <summary>
        /// Recoge el estado actual del equipo y lo introduce en las propiedades del objeto equipo
        /// </summary>
        /// <param name="Respuesta"></param>
        protected void InterpretaRespuestaEstado(string Respuesta)
        {
            // A null or empty reply changes nothing, not even TextoEstado.
            if (string.IsNullOrEmpty(Respuesta))
            {
                return;
            }

            string Razón = "";
            NivelesAlarma NuevoEstado = NivelesAlarma.SinAlarma;
            try
            {
                // The reply is a ';'-separated list of entries whose fields are separated by ':'.
                // Empty entries, such as the one after a trailing ';', are skipped.
                string[] parejas = Respuesta.Split(';');
                for (int i = 0; i < parejas.Length; i++)
                {
                    if (string.IsNullOrEmpty(parejas[i]))
                    {
                        continue;
                    }

                    string[] campos = ((string)parejas[i]).Split(':');
                    // Three fields mean a service entry: the type, then two state fields. Any
                    // other field count is treated as a key/value pair read from campos[0] and
                    // campos[1].
                    if (campos.Length == 3)
                    {
                        //Es un servicio
                        if (!this.Servicios.ContainsKey(Servicio.TipoFromString(campos[0])))
                        {
                            // A service type seen for the first time creates a Servicio; later
                            // replies only update its state through ActualizaEstado.
                            Servicio Srv = new Servicio(campos[0], campos[1], campos[2]);
                            // An AnalogInput service is not stored for Mod_1601, Mod_1603 or
                            // Mod_1604. For those models the key stays absent, so the service is
                            // built again on each reply.
                            if (Srv.Tipo == TiposServicio.AnalogInput)
                                {
                                    if (this.Modelo.IdModelo != IdsModelo.Mod_1601 && this.Modelo.IdModelo != IdsModelo.Mod_1603 && this.Modelo.IdModelo != IdsModelo.Mod_1604)
                                    {
                                        this.Servicios.Add(Srv.Tipo, Srv);
                                    }
                                }
                            else
                                {
                                    this.Servicios.Add(Srv.Tipo, Srv);
                                }
                        }
                        else
                        {
                            this.Servicios[Servicio.TipoFromString(campos[0])].ActualizaEstado(campos[1], campos[2]);
                        }
                    }
                    else
                    {
                        //Si no es un servicio tiene que ser matrix y amplifier
                        switch (campos[0])
                        {
                            case "model":
                                // A model mismatch is only logged; Modelo keeps the value it was
                                // created with.
                                if (this.Modelo.IdModelo != DefModelos.StringToIdModelo(campos[1]))
                                {
                                    this.Log(NivelesLog.Error, "El equipo devuelve model='" + campos[1] + "' y en la base de datos figura como '" + DefModelos.IdModeloToString(this.Modelo.IdModelo) + "'");
                                }
                                break;
                            case "mode":
                                this.Modo = Conversiones.ParseModoTrabajo(campos[1]);
                                break;
                            case "name":
                                this.Nombre = campos[1];
                                break;
                            case "amplifier":
                                {
                                    this.FalloAmpli = campos[1] != "OK";
                                    break;
                                }
                            case "speaker":
                                // The same speaker value is parsed into EstadoSpeaker_160X or
                                // EstadoLinea136X depending on the model, and into both if the
                                // model meets both conditions.
                                if (this.Modelo.TieneSupAltavoz)
                                {
                                    this.EstadoSpeaker_160X = Definiciones.Conversiones.ParseEstadoSpeaker160X(campos[1]);
                                }
                                if (this.Modelo.IdModelo == IdsModelo.Mod_136X)
                                {
                                    this.EstadoLinea136X = Conversiones.ParseaEstadoLinea136X(campos[1]);
                                }
                                break;
                            case "genvollimit":
                                // If the value is not an integer, the current maximum is kept.
                                // Otherwise it replaces the per-model default, which changes how
                                // the general volume is scaled the next time volumes are
                                // interpreted.
                                int Valor=-1;
                                if (!int.TryParse(campos[1], out Valor))
                                {
                                    break;
                                }
                                this.VolumenGeneralMaximo = Valor;
                                break;

                            case "version":
                                this.VersionFirmware = new VersiónFirmwareEquipo(campos[1].ToString());
                                break;
                            // An unknown key is logged and skipped; the rest of the reply is still
                            // processed.
                            default:
                                this.Log(NivelesLog.Error, "Error leyendo estado: campo'" + campos[0] + "' no contemplado");
                                break;
                        }
                    }
                }
                //Comprobamos su estado
                switch (this.Modo)
                {
                    // In Cliente and Servidor mode, a device that is not a Mando must report both
                    // Supervisor and Mixer as Initialized. A missing service, or any other state,
                    // sets the level to Error.
                    case ModosTrabajo.Cliente:
                    case ModosTrabajo.Servidor:
                        if (!this.Modelo.EsMando)
                        {
                            if (this.Servicios.ContainsKey(TiposServicio.Supervisor) && this.Servicios.ContainsKey(TiposServicio.Mixer))
                            {
                                if (this.Servicios[TiposServicio.Supervisor].Estado != EstadosServicio.Initialized || this.Servicios[TiposServicio.Mixer].Estado != EstadosServicio.Initialized)
                                {
                                    NuevoEstado = NivelesAlarma.Error;
                                }
                            }
                            else
                            {
                                NuevoEstado = NivelesAlarma.Error;
                            }
                        }
                        break;
                    // In Consola mode only the Consola service is checked, with the same rule.
                    // Other modes skip this check and start from SinAlarma.
                    case ModosTrabajo.Consola:
                        if (this.Servicios.ContainsKey(TiposServicio.Consola))
                        {
                            if (this.Servicios[TiposServicio.Consola].Estado != EstadosServicio.Initialized)
                            {
                                NuevoEstado = NivelesAlarma.Error;
                            }
                        }
                        else
                        {
                            NuevoEstado = NivelesAlarma.Error;
                        }
                        break;
                }
                // Razón is still empty at this point, so an internal error becomes the first
                // reason listed.
                if (NuevoEstado == NivelesAlarma.Error)
                {
                    Razón = Properties.TextosEquipo.txtErrorInterno;
                }
                // Each check below sets NuevoEstado, but a Warning never replaces an Error
                // level. Razón, by contrast, collects every reason, separated by commas.
                if (this.Modelo.TieneDetFalloAmpli && this.FalloAmpli)
                {
                    // An amplifier failure counts only on models with TieneDetFalloAmpli, and it
                    // is the one later check that raises the level to Error.
                    Razón = Razón.AñadeTextoConSeparador(Properties.TextosEquipo.txtFalloAmpli, ",");
                    NuevoEstado = NivelesAlarma.Error;
                }
                // A speaker error counts only on EsBocina models and raises the level to Warning
                // at most.
                if (this.Modelo.EsBocina && this.EstadoSpeaker_160X == EstadosSpeaker160X.Error)
                {
                    Razón = Razón.AñadeTextoConSeparador(Properties.TextosEquipo.txtFalloSpeaker160X, ",");
                    if (NuevoEstado != NivelesAlarma.Error) NuevoEstado = NivelesAlarma.Warning;
                }
                // For Mod_136X, a line error and a missing calibration each produce a Warning with
                // its own reason; Ok adds nothing.
                if (this.Modelo.IdModelo == IdsModelo.Mod_136X)
                {
                    if (this.EstadoLinea136X == EstadosLinea136X.Error)
                    {
                        Razón = Razón.AñadeTextoConSeparador(Properties.TextosEquipo.txtFalloLinea136X, ",");
                        if (NuevoEstado != NivelesAlarma.Error) NuevoEstado = NivelesAlarma.Warning;
                    }
                    else if (this.EstadoLinea136X == EstadosLinea136X.NoCalibrado)
                    {
                        Razón = Razón.AñadeTextoConSeparador(Properties.TextosEquipo.txtFalloLinea136XNoCalibrada, ",");
                        if (NuevoEstado != NivelesAlarma.Error) NuevoEstado = NivelesAlarma.Warning;
                    }
                }
                //Miramos si hay algún servicio reproduciendo
                Servicio ServInterumpeReproduccion = null;
                // Every playing or talking service appends "<translated name> ON" to Razón. When
                // several qualify, the last one in dictionary order becomes ServicioAudioActivo.
                // For example, with only an internal error and a playing Player, Razón becomes the
                // internal-error text, then ", ", the Player's translated name and " ON".
                foreach (Servicio srv in this.Servicios.Values)
                {
                    if (srv.Estado == EstadosServicio.Playing || srv.Estado == EstadosServicio.Talking)
                    {
                        ServInterumpeReproduccion = srv;
                        if (!string.IsNullOrEmpty(Razón))
                        {
                            Razón += ", ";

                        }
                        Razón += srv.NombreTraducido + " " + "ON";
                    }

                    //Deshabilitamos/habilitamos el precinchado del reproductor
                    if (srv.Tipo == TiposServicio.Player)
                    {
                        // The player is disabled only when its service reports NotRunning; any
                        // other state enables it.
                        this.PlayerHabilitado = !(srv.Estado == EstadosServicio.NotRunning);
                    }
                }
                // When nothing is playing, ServicioAudioActivo is cleared, which also notifies
                // ValorVolumenServicioActivo; that property then returns 0.
                if (ServInterumpeReproduccion != null)
                {
                    this.ServicioAudioActivo = ServInterumpeReproduccion;
                }
                else
                {
                    this.ServicioAudioActivo = null;
                }

                // When no reason was collected, the status text is the idle text.
                if (string.IsNullOrEmpty(Razón))
                {
                    Razón = Properties.TextosEquipo.txtReposo;
                }
                // Both values are written only after the whole reply has been parsed, so listeners
                // never see an intermediate level.
                this.EstadoInterno = NuevoEstado;
                this.TextoEstado = Razón;
            }
            catch (Exception ex)
            {
                // On an exception, the entries already applied stay applied, EstadoInterno keeps
                // its previous level and TextoEstado becomes "??".
                this.Log(NivelesLog.Error, ex.Message);
                this.TextoEstado = "??";
            }
        }

        /// <summary>
        /// Recoge los volúmenes actuales del equipo y los introduce en las propiedades del objeto equipo
        /// </summary>
        /// <param name="Volumenes"></param>
        protected void InterpretaRespuestaVolumenes(string Volumenes)
        {
            // Every manager is disabled first, so only volumes named in this reply end up enabled.
            // A null reply leaves all of them disabled.
            foreach (GestorVolumen GV in GestoresVolumen.Values)
            {
                GV.Habilitado = false;
            }
            if (Volumenes != null)
            {
                // Entries are "name=value" pairs separated by ';'.
                foreach (KeyValuePair<string, string> parejaVol in Volumenes.InterpretaParejasValores(';', '='))
                {
                    int value = -1;
                    NombresVolumen Nombre = NombresVolumen.Desconocido;
                    // The value is stripped to digits and dots before parsing. int.TryParse sets
                    // value to 0 on failure, and a decimal such as "50.5" fails, so it also gives
                    // 0.
                    int.TryParse(parejaVol.Value.DejaSoloNumerosYPunto(), out value);

                    Nombre = Conversiones.ToNombreVolumen(parejaVol.Key);
                    // AnalogInput volumes are ignored entirely and stay disabled.
                    if (Nombre != NombresVolumen.AnalogInput)
                    {
                        if (this.GestoresVolumen.ContainsKey(Nombre))
                        {
                            this.GestoresVolumen[Nombre].Habilitado = true;
                            if (Nombre == NombresVolumen.General)
                            {
                                // Divides by max/100 and truncates toward zero. With a maximum of
                                // 50, a reported 25 becomes 50 and 26 becomes 52. A maximum of 100
                                // or more leaves the value unchanged.
                                if (VolumenGeneralMaximo < 100)
                                {
                                    // el MAX es menor de 100, por lo tanto, el valor que nos envía, que el 100%=100
                                    // se tiene que adaptar al máximo
                                    float DivisorMax = ((float)VolumenGeneralMaximo) / 100f;
                                    value = (int)(value / DivisorMax);

                                }
                            }
                            // The manager receives the scaled value both as Valor and through
                            // ActualizaValorAsync, with false as the second argument.
                            this.GestoresVolumen[Nombre].Valor = value;
                            this.GestoresVolumen[Nombre].ActualizaValorAsync(value, false);
                            if (Nombre == NombresVolumen.General)
                            {
                                // Only the general volume is mirrored into ValorVolumenGeneral.
                                this.ValorVolumenGeneral = value;
                            }
                        }
                        else
                        {
                            // A recognised name that has no manager is logged and skipped.
                            this.Log(NivelesLog.Error, "Volumen '" + parejaVol.Key + "' no encontrado en la tabla");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text between the first "parametro:" and the next ';'. For "a:1;b:2;" and
        /// "b", IndexOf finds "b:" at 4, pos becomes 6 and the result is "2". The value must be
        /// followed by ';'; otherwise IndexOf returns -1 and Substring throws.
        /// </summary>
        protected static string ValorRespuesta(string Respuesta, string parametro)
        {
            int pos = Respuesta.IndexOf(parametro + ":") + (parametro + ":").Length;
            string subtotal = Respuesta.Substring(pos);
            int PosPtoComa = subtotal.IndexOf(";");
            return subtotal.Substring(0, PosPtoComa);

        }
        #endregion

        #region Parte sinlogs de IDisposable

        /// <summary>
        /// Prefixes each message with the runtime type name, Alias, Nombre, DirIP and the calling
        /// member's name, which CallerMemberName fills in.
        /// </summary>
        protected void Log(Log.NivelesLog Nivel, String Mensaje, [System.Runtime.CompilerServices.CallerMemberName] String Caller = "")
        {
            ZALREBEX.Log.Logger.Log(this, Nivel, this.GetType().Name + ":[" + this.Alias + "(" + this.Nombre + ")-(" + this.DirIP + ")]->" + Caller + "->" + Mensaje);
        }

        #region IDisposable Support
        /// <summary>
        /// Nothing in this class sets or reads it; it is available to derived Dispose(bool)
        /// implementations.
        /// </summary>
        protected bool disposed = false;

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected abstract void Dispose(bool disposing);
        #endregion
        #endregion
    }
}
