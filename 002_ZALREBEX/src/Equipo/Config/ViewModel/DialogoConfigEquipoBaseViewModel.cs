using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using NodaTime;
using Microsoft.Win32;

using ZALREBEX.Avisos;
using ZALREBEX.Equipo.Config.UCI;
using Conversiones = ZALREBEX.Definiciones.Conversiones;
using ZALREBEX.ViewModel;
using ZALREBEX.Definiciones;
using ZALREBEX.Commands;
using ZALREBEX.OpenWrt;
using ZALREBEX.Properties;
using ZALREBEX.AccesoDatosConfig;
using TimeZone = ZALREBEX.OpenWrt.TimeZone;


namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// Clase base para los viewmodel de configuración de equipo
    /// </summary>
    public abstract partial class DialogoConfigEquipoBaseViewModel : DialogoConfigBaseViewModel
    {
        /// <summary>
        /// Modo de trabajo del equipo que se configura
        /// </summary>
        public abstract ModosTrabajo ModoTrabajo { get; }
        /// <summary>
        /// Título que se muestra en la ventana de configuración
        /// </summary>
        public string TituloDialogo => string.Format(DialogoConfigEquipo.TituloConEquipo, Equipo.NombreEnPantalla);
        /// <summary>
        /// El equipo que vamos a configurar
        /// </summary>
        private EquipoBase mEquipo;
        /// <summary>
        /// Changing the device starts a reload without awaiting it, so callers that need the data
        /// must wait on DatosCargados instead of assuming it is ready when the setter returns.
        /// </summary>
        public EquipoBase Equipo
        {
            get => mEquipo;
            set
            {
                // Setting the same device again does nothing, so reassigning it is not a way to
                // force a reload; use RecargaConfigAsync for that.
                if (value != mEquipo)
                {
                    mEquipo = value;
                    _ = CargaDatosAsync();
                }
            }
        }
        public string ModeloEquipoTraducido
        {
            get
            {
                if (Equipo != null)
                    return DefModelos.TextoEnPantallaModelo(Equipo.Modelo.IdModelo, Equipo.Nombre, true);
                else
                    return "";
            }
        }
        public string FirmwareConvertido
        {
            get
            {
                // Equipo is not checked for null here, unlike ModeloEquipoTraducido, so this
                // binding only works once a device has been assigned.
                if (Equipo.VersionFirmware != null)
                    return Equipo.VersionFirmware.ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Only set from within the assembly; nothing in this class reads it.
        /// </summary>
        public int TiempoEsperaTrasCambiosConfig { get; internal set; }

        /// <summary>
        /// Vamos a enviar información al equipo, no hay que resetear nada todavia
        /// </summary>
        public event EventHandler ConfiguraciónEnviada;
        /// <summary>
        /// Raised before the configuration is sent, so handlers must not treat the device as
        /// already updated.
        /// </summary>
        internal void LanzaOnConfiguraciónEnviada()
        {
            ConfiguraciónEnviada?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Indica si los datos han sido cargados
        /// </summary>
        public SemaphoreSlim DatosCargados { get; } = new SemaphoreSlim(0);

        /// <summary>
        /// Lista de zonas horarias disponibles
        /// </summary>
        public static List<TimeZone> ZonasHorarias => TimeZone.TimeZones;
        /// <summary>
        /// La zona horaria configurada en el equipo
        /// </summary>
        public TimeZone ZonaHoraria
        {
            get
            {
                // Matches on the Olson name stored in "zonename"; if the file has none, or a name
                // not in the list, this returns null and HoraConvertida shows an empty string.
                string NombreZona = GetOpcionEnFichero("system", "system", "zonename");
                return TimeZone.TimeZones.FirstOrDefault(t => t.OlsonDef == NombreZona);
            }
            set
            {
                // Assigning null leaves the file as it is instead of clearing the zone.
                if (value != null)
                {
                    // Both options are written together, the Olson name and its POSIX form, so the
                    // two always describe the same zone.
                    SetOpcionEnFichero("system", "system", "zonename", value.OlsonDef);
                    SetOpcionEnFichero("system", "system", "timezone", value.PosixDef);
                    NotifyPropertyChanged("HoraConvertida");
                }
            }
        }
                 
        /// <summary>
        /// Ticks once a second on the UI thread to advance the shown device time locally instead of
        /// asking the device again.
        /// </summary>
        internal DispatcherTimer TimerPintarHora = new DispatcherTimer();
        /// <summary>
        /// Hora UTC del equipo
        /// </summary>
        public DateTime HoraUtcEquipo
        {
            get => mHoraEquipo;
            set
            {
                if (mHoraEquipo != value)
                {
                    mHoraEquipo = value;
                    NotifyPropertyChanged("HoraUtcEquipo");
                    NotifyPropertyChanged("HoraConvertida");
                }
            }
        }
        private DateTime mHoraEquipo;

        /// <summary>
        /// La hora en formato convertido
        /// </summary>
        public string HoraConvertida
        {
            get
            {
                if (ZonaHoraria != null)
                {
                    TimeZoneInfo datZona = ZonaHoraria.GetTimeZoneInfo();
                    if (datZona != null)
                    {
                        // HoraUtcEquipo must hold a UTC value; if its Kind were Local,
                        // ConvertTimeFromUtc would throw.
                        DateTime FechaConvertida = TimeZoneInfo.ConvertTimeFromUtc(HoraUtcEquipo, datZona);
                        return FechaConvertida.ToShortDateString() + " - " + FechaConvertida.ToLongTimeString();
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Ponemos la hora en el equipo conectado
        /// </summary>
        /// <remarks>Ponemos la hora actual del equipo con el que estamos trabajando</remarks>
        public RelayCommand CmdPonerHora
        {
            get
            {
                if (mCmdPonerHora == null)
                {
                    mCmdPonerHora = new RelayCommand(async o =>
                    {
                        if (Equipo != null)
                        {
                            // The same instant that is sent to the device is kept locally, so the
                            // shown time matches what was sent when the call succeeds.
                            DateTime HoraLocalUTC = DateTime.UtcNow;
                            bool Ok = await Equipo.Configurador.SetDateTimeUTCAsync(HoraLocalUTC);
                            // On failure the shown time is left as it was, since the device clock
                            // is unchanged.
                            if (Ok)
                            {
                                HoraUtcEquipo = HoraLocalUTC;
                                NotifyPropertyChanged("HoraConvertida");
                            }
                        }
                    });
                }
                return mCmdPonerHora;
            }
        }
        private RelayCommand mCmdPonerHora;
        

        /// <summary>
        /// El servicio NTP de ese equipo
        /// </summary>
        public bool ClienteNTPActivo
        {
            get => mClienteNTPActivo;
            set
            {
                if (mClienteNTPActivo != value)
                {
                    mClienteNTPActivo = value;
                    NotifyPropertyChanged("ClienteNTPActivo");
                    // Whether the NTP server can be configured depends on the client being active,
                    // so its binding is refreshed too.
                    NotifyPropertyChanged("ServidorNTPConfigurable");
                    DatosCambiados = true;
                }
            }
        }        
        private bool mClienteNTPActivo;
        private bool ClienteNTPActivoInicial;
        /// <summary>
        /// Actualizarmos el estado del cliente NTP en el equipo
        /// </summary>
        public async Task ActualizaEstadoClienteNTPAsync()
        {
            // The service is only touched when the user changed its state since the last load;
            // ClienteNTPActivoInicial is set in CopiaDatosEInicializaAsync.
            if (ClienteNTPActivoInicial != ClienteNTPActivo)
                await Equipo.Configurador.CambiaHabilitacionServicioOpenWrtAsync("sysntpd", ClienteNTPActivo);
        }

        
        /// <summary>
        /// La lista de servidores NTP contra la que podemos sincronizarnos
        /// </summary>
        public BindingList<ServidorNTP> ServidoresNTP
        {
            get
            {
                // Built lazily once the "system" file is loaded; until then it returns null, and
                // it is not rebuilt after a reload or an import because mServidoresNTP stays set.
                if (mServidoresNTP == null && GetFichero("system") != null)
                {
                    List<string> Lista = GetListaEnFichero("system", "timeserver", "ntp", "server");
                    if (Lista != null)
                    {
                        mServidoresNTP = new BindingList<ServidorNTP>();
                        foreach (var d in Lista)
                            mServidoresNTP.Add(new ServidorNTP() { Direccion = d, Equipo = Equipo });

                        mServidoresNTP.ListChanged += ServidoresNTP_ListChanged;

                        // At most MaxNumServidoresNTP entries; with 6 servers already in the file,
                        // adding is disabled.
                        SePuedenAñadirServidoresNTP = mServidoresNTP.Count < MaxNumServidoresNTP;
                    }
                    else
                    {
                        // With no list in the file an empty list is still created so the view can
                        // add servers, with adding allowed.
                        mServidoresNTP = new BindingList<ServidorNTP>();
                        SePuedenAñadirServidoresNTP = true;
                        mServidoresNTP.ListChanged += ServidoresNTP_ListChanged;
                    }
                }
                return mServidoresNTP;
            }
        }
        public const int MaxNumServidoresNTP = 6;
        internal BindingList<ServidorNTP> mServidoresNTP;

        public bool SePuedenAñadirServidoresNTP
        {
            get => mSePuedenAñadirServidoresNTP;
            set
            {
                if (mSePuedenAñadirServidoresNTP != value)
                {
                    mSePuedenAñadirServidoresNTP = value;
                    NotifyPropertyChanged("SePuedenAñadirServidoresNTP");
                }
            }
        }
        private bool mSePuedenAñadirServidoresNTP;

        /// <summary>
        /// Runs on every add, remove or edit and rewrites the whole "server" list in the file from
        /// ServidoresNTP, so the file follows the list order.
        /// </summary>
        private void ServidoresNTP_ListChanged(object sender, ListChangedEventArgs e)
        {
            //Rectificamos al servidor nuevo
            if (ServidoresNTP.Count > 0)
            {
                // New rows added from the grid come without a device, so the last entry is given
                // it here in order to be able to test it.
                if (ServidoresNTP[ServidoresNTP.Count - 1].Equipo == null)
                    ServidoresNTP[ServidoresNTP.Count - 1].Equipo = Equipo;
            }
            //Acutalizamos en el fichero los servidores porq su lista ha sido cambiada
            DatosCambiados = true;
            List<string> Lista = GetListaEnFichero("system", "timeserver", "ntp", "server");
            if (Lista != null)
            {
                // Lista is the copy returned by the file; the file itself is cleared with
                // BorraListaEnFichero and rebuilt item by item below.
                Lista.Clear();
                BorraListaEnFichero("system", "timeserver", "ntp", "server");
                foreach (var s in ServidoresNTP)
                {
                    Lista.Add(s.Direccion);
                    GetFichero("system")?.GetSeccion("timeserver", "ntp")?.AñadeElementoLista("server", s.Direccion);
                }
            }
            else
            {
                // If the file had no list, only the first server is written; the rest are written
                // on the next change, once the list exists.
                if (ServidoresNTP.Count > 0)
                    GetFichero("system")?.GetSeccion("timeserver", "ntp")?.AñadeElementoLista("server", ServidoresNTP[0].Direccion);
            }
            SePuedenAñadirServidoresNTP = (mServidoresNTP.Count < MaxNumServidoresNTP);
        }

        public bool ServidorNTPConfigurable
        {
            get
            {
                // Equipo is not checked for null, so this must only be read once a device is
                // assigned.
                return Equipo.Modelo.TieneServidorNTP && ClienteNTPActivo;
            }
        }
        /// <summary>
        /// Indica si estamos sincronizando como servidor NTP o no
        /// </summary>
        public bool ServidorNTPActivo
        {
            // The file stores "1" or "0"; any other value, a missing option included, reads as
            // off.
            get => GetOpcionEnFichero("system", "timeserver", "enable_server") == "1";
            set => SetOpcionEnFichero("system", "timeserver", "enable_server", value ? "1" : "0");
        }

        /// <summary>
        /// La lista de ficheros de configuración que podemos editar, sacados de la lectura inicial del equipo. 
        /// Ficheros con configuración relevante. Por ejemplo el bluetooth sólo hay uno. el WAN hay uno autonomo, en un ups tendriamos varios ficheros de network
        /// </summary>
        public List<UCI_ConfigFile> FicherosConfigTemporales { get; } = new List<UCI_ConfigFile>();

        /// <summary>
        /// Toma los ficheros de configuración de los que disponemos
        /// </summary>
        internal UCI_ConfigFile GetFichero(string NombreFichero)
        {
            // The match is on a substring of the path, so the first file whose path contains the
            // name wins; a name like "system" would also match any path that contains it.
            return FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(NombreFichero));
        }
        /// <summary>
        /// Borra un fichero de la lista temporal
        /// </summary>
        /// <param name="NombreFichero">El path para identificar el fichero</param>
        internal void BorraFicheroConfigTemporal(string NombreFichero)
        {
            UCI_ConfigFile Fichero = GetFichero(NombreFichero);
            if (Fichero != null)
                FicherosConfigTemporales.Remove(Fichero);
        }
        /// <summary>
        /// Tomamos una opción de configuración de uno de los ficheros que hemos copiado del equipo
        /// </summary>
        /// <param name="Fichero">El partial del nombre del fichero a mirar</param>
        /// <param name="TipoSeccion">El tipo de sección que queremos</param>
        /// <param name="Opcion">La opción a buscar en la sección</param>
        /// <returns>El valor de la misma o empty si no está disponible</returns>
        internal string GetOpcionEnFichero(string Fichero, string TipoSeccion, string Opcion)
        {
            // Returns an empty string, never null, when the file is missing, so callers can
            // compare strings without a null check.
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.GetValorOpcion(TipoSeccion, Opcion);
            else
                return "";
        }
        /// <summary>
        /// Tomamos una opción de configuración de uno de los ficheros que hemos copiado del equipo
        /// </summary>
        /// <param name="Fichero">El partial del nombre del fichero a mirar</param>
        /// <param name="TipoSeccion">El tipo de sección que queremos</param>
        /// <param name="NombreSeccion">El nombre de la sección a consultar</param>
        /// <param name="Opcion">La opción a buscar en la sección</param>
        /// <returns>El valor de la misma o empty si no está disponible</returns>
        internal string GetOpcionEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.GetValorOpcion(TipoSeccion, NombreSeccion, Opcion);
            else
                return "";
        }
        /// <summary>
        /// Establecemos una opción de configuración de uno de los ficheros que tenemos
        /// </summary>
        /// <param name="Fichero">Nombre del fichero a buscar</param>
        /// <param name="TipoSeccion">Tipo de la sección que buscamos</param>
        /// <param name="Opcion">Nombre de la opción a modificar</param>
        /// <param name="Valor">Valor a poner</param>
        internal bool SetOpcionEnFichero(string Fichero, string TipoSeccion, string Opcion, string Valor)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            // The last argument true is passed on every set done through this class.
            if (Fich != null)
                return Fich.SetValorOpcion(TipoSeccion, Opcion, Valor, true);
            return false;
        }
        /// <summary>
        /// Establecemos una opción de configuración de uno de los ficheros que tenemos
        /// </summary>
        /// <param name="Fichero">Nombre del fichero a buscar</param>
        /// <param name="TipoSeccion">Tipo de la sección que buscamos</param>
        /// <param name="NombreSeccion">Nombre de la sección a consultar</param>
        /// <param name="Opcion">Nombre de la opción a modificar</param>
        /// <param name="Valor">Valor a poner</param>
        internal bool SetOpcionEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion, string Valor)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.SetValorOpcion(TipoSeccion, NombreSeccion, Opcion, Valor, true);
            return false;
        }
        /// <summary>
        /// Borramos una opción en una sección
        /// </summary>
        /// <param name="Fichero">Nombre del fichero a buscar</param>
        /// <param name="TipoSeccion">Tipo de la sección que buscamos</param>
        /// <param name="Opcion">Nombre de la opción a modificar</param>
        internal bool BorraOpcionEnFichero(string Fichero, string TipoSeccion, string Opcion)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.BorraOpcion(TipoSeccion, Opcion);
            return false;
        }
        /// <summary>
        /// Tomamos lista de un fichero
        /// </summary>
        internal List<string> GetListaEnFichero(string Fichero, string TipoSeccion, string NombreLista)
        {
            // A missing file gives a new empty list, not null.
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.GetLista(TipoSeccion, NombreLista);
            else
                return new List<string>();
        }
        internal List<string> GetListaEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string NombreLista)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
                return Fich.GetLista(TipoSeccion, NombreSeccion, NombreLista);
            else
                return new List<string>();
        }
        /// <summary>
        /// Borramos una lista
        /// </summary>
        internal void BorraListaEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string NombreLista)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
            {
                UCI_Section Sec = Fich.GetSeccion(TipoSeccion, NombreSeccion);
                if (Sec != null)
                    Sec.BorraLista(NombreLista);
            }
        }
        internal void BorraListaEnFichero(string Fichero, string TipoSeccion, string NombreLista)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
            {
                UCI_Section Sec = Fich.GetSeccion(TipoSeccion);
                if (Sec != null)
                    Sec.BorraLista(NombreLista);
            }
        }
        /// <summary>
        /// Añadimos un elemento a lista en un fichero
        /// </summary>
        internal void AñadeElementoListaEnFichero(string Fichero, string TipoSeccion, string NombreLista, string Valor)
        {
            UCI_ConfigFile Fich = FicherosConfigTemporales.FirstOrDefault(f => f.Path.Contains(Fichero));
            if (Fich != null)
            {
                UCI_Section Sec = Fich.GetSeccion(TipoSeccion);
                if (Sec != null)
                    Sec.AñadeElementoLista(NombreLista, Valor);
            }
        }
        /// <summary>
        /// Tomamos un valor entero de un fichero para una opción concreta de una sección del tipo especificado
        /// </summary>
        internal int GetOpcionIntEnFichero(string Fichero, string TipoSeccion, string Opcion, int ValorDefecto)
        {
            // Both a missing value and one that is not a whole number give ValorDefecto; for
            // example "abc" with default 5 gives 5.
            string Valor = GetOpcionEnFichero(Fichero, TipoSeccion, Opcion);
            if (!string.IsNullOrEmpty(Valor))
            {
                if (int.TryParse(Valor, out int i))
                    return i;
            }
            return ValorDefecto;
        }
        /// <summary>
        /// Tomamos un valor entero de un fichero para una opción concreta de una sección del tipo especificado
        /// </summary>
        internal int GetOpcionIntEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion, int ValorDefecto)
        {
            string Valor = GetOpcionEnFichero(Fichero, TipoSeccion, NombreSeccion, Opcion);
            if (!string.IsNullOrEmpty(Valor))
            {
                if (int.TryParse(Valor, out int i))
                    return i;
            }
            return ValorDefecto;
        }
        /// <summary>
        /// Guardamos un valor entero en un fichero del tipo especificado con la opción indicada
        /// </summary>
        internal void SetOpcionIntEnFichero(string Fichero, string TipoSeccion, string Opcion, int Valor)
        {
            SetOpcionEnFichero(Fichero, TipoSeccion, Opcion, Valor.ToString());
        }
        /// <summary>
        /// Guardamos un valor entero en un fichero del tipo especificado con la opción indicada
        /// </summary>
        internal void SetOpcionIntEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion, int Valor)
        {
            SetOpcionEnFichero(Fichero, TipoSeccion, NombreSeccion, Opcion, Valor.ToString());
        }
        /// <summary>
        /// Tomamos un valor decimal de un fichero para una opción concreta de una sección del tipo especificado
        /// </summary>
        internal decimal GetOpcionDecimalEnFichero(string Fichero, string TipoSeccion, string Opcion, decimal ValorDefecto)
        {
            string Valor = GetOpcionEnFichero(Fichero, TipoSeccion, Opcion);
            if (!string.IsNullOrEmpty(Valor))
            {
                // The invariant culture is used to parse, matching SetOpcionDecimalEnFichero, so
                // "2.5" reads as 2.5 whatever the PC's culture.
                if (decimal.TryParse(Valor, System.Globalization.NumberStyles.Any, 
                    System.Globalization.CultureInfo.InvariantCulture, out decimal d))
                    return d;
            }
            return ValorDefecto;
        }
        /// <summary>
        /// Tomamos un valor decimal de un fichero para una opción concreta de una sección del tipo especificado
        /// </summary>
        internal decimal GetOpcionDecimalEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion, decimal ValorDefecto)
        {
            string Valor = GetOpcionEnFichero(Fichero, TipoSeccion, NombreSeccion, Opcion);
            if (!string.IsNullOrEmpty(Valor))
            {
                if (decimal.TryParse(Valor, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out decimal d))
                    return d;
            }
            return ValorDefecto;
        }
        /// <summary>
        /// Guardamos un valor decimal en un fichero del tipo especificado con la opción indicada
        /// </summary>
        internal void SetOpcionDecimalEnFichero(string Fichero, string TipoSeccion, string Opcion, decimal Valor)
        {
            // Written with the invariant culture so the decimal point is always ".", for example
            // 2.5 is stored as "2.5" and never as "2,5".
            SetOpcionEnFichero(Fichero, TipoSeccion, Opcion, Valor.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Guardamos un valor decimal en un fichero del tipo especificado con la opción indicada
        /// </summary>
        internal void SetOpcionDecimalEnFichero(string Fichero, string TipoSeccion, string NombreSeccion, string Opcion, decimal Valor)
        {
            SetOpcionEnFichero(Fichero, TipoSeccion, NombreSeccion, Opcion, Valor.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Tomamos la salida de error para una pasarela de eventos
        /// </summary>
        /// <param name="Fichero">El fichero a mirar</param>
        /// <param name="TipoSeccion">El tipo de sección sobre la que actuar</param>
        /// <param name="Opcion">La opción a configurar</param>
        /// <returns>El valor traducido</returns>
        internal string GetSalidaErrorEnFichero(string Fichero, string TipoSeccion, string Opcion)
        {
            string strSalida = GetOpcionEnFichero(Fichero, TipoSeccion, Opcion);
            if (strSalida == "NONE")
                return TextosGenerales.NoUtilizadoConParentesis;
            else if (strSalida == "RELAY_OUT")
                return TextosEquipoConfig.SalidaRele;
            else if (int.TryParse(strSalida, out int NumSalida))
            {
                // The file uses 1-8 for the inputs and 9-15 for output pairs: 9 shows as pair 1-2,
                // 11 as 3-4 and 15 as 7-8. Any other number shows as not used.
                if (NumSalida > 0 && NumSalida < 9)
                    return string.Format(TextosEquipoConfig.EntradaN, NumSalida);
                else if (NumSalida > 8 && NumSalida < 16)
                    return string.Format(DialogoConfigEquipo.txtSalidaErrorEventos, NumSalida - 8, NumSalida - 7);
            }
            return TextosGenerales.NoUtilizadoConParentesis;
        }
        /// <summary>
        /// Creamos la salida de error para una pasarela de eventos
        /// </summary>
        /// <param name="Fichero">El fichero a mirar</param>
        /// <param name="TipoSeccion">El tipo de sección sobre la que actuar</param>
        /// <param name="Opcion">La opción a configurar</param>
        /// <param name="NombreSalidaTraducido">El nombre de la salida</param>
        internal void SetSalidaErrorEnFichero(string Fichero, string TipoSeccion, string Opcion, string NombreSalidaTraducido)
        {
            string SalidaError = "NONE";
            if (NombreSalidaTraducido == TextosEquipoConfig.SalidaRele)
                SalidaError = "RELAY_OUT";
            else
            {
                // This is the reverse of GetSalidaErrorEnFichero, matched on the shown text, so
                // both must use the same format strings. Unknown text is saved as "NONE".
                for (int i = 1; i < 9; i++)
                {
                    if (NombreSalidaTraducido == string.Format(TextosEquipoConfig.EntradaN, i))
                    {
                        SalidaError = i.ToString();
                        break;
                    }
                }
                if (SalidaError == "NONE")
                {
                    // Only odd starts, giving pairs 1-2, 3-4, 5-6 and 7-8, stored as 9, 11, 13 and
                    // 15.
                    for (int i = 1; i < 9; i += 2)
                    {
                        if (NombreSalidaTraducido == string.Format(DialogoConfigEquipo.txtSalidaErrorEventos, i, i+1))
                        {
                            SalidaError = (i+8).ToString();
                            break;
                        }
                    }
                }
            }
            SetOpcionEnFichero(Fichero, TipoSeccion, Opcion, SalidaError);
        }
        #region Comandos
        /// <summary>
        /// Recargamos la configuración del equipo
        /// </summary>
        public RelayCommand CmdRecargar
        {
            get
            {
                if (mCmdRecargar == null)
                {
                    mCmdRecargar = new RelayCommand(async o =>
                    {
                        await RecargaConfigAsync();
                    });
                }
                return mCmdRecargar;
            }
        }
        private RelayCommand mCmdRecargar;
        internal virtual async Task RecargaConfigAsync()
        {
            // Asks before throwing away unsent changes; if the user says no, nothing is reloaded.
            if (DatosCambiados)
            { 
                if (!Avisador.PreguntaBool(DialogoConfigEquipo.msgConfirmacionRecarga, true, View))
                    return;
            }
            AvisadorProgeso Espera = new AvisadorProgeso(View, DatosConfig.TituloDialogos, TextosEquipoConfig.msgLeyendoConfig, -1);
            Espera.MuestraAsync();
            Mouse.OverrideCursor = Cursors.Wait;
            DateTime Inicio = DateTime.Now;
            await Equipo.Configurador.LeeConfiguraciónAsync(false, true);
            //Forzamos un retardo mínimo
            TimeSpan TiempoPasado = DateTime.Now - Inicio;
            // The progress window stays open for at least 2 s; for example a read that takes 500
            // ms waits 1500 ms more.
            if (TiempoPasado.TotalMilliseconds < 2000)
                await Task.Delay(2000 - (int)TiempoPasado.TotalMilliseconds);
            //Reiniciamos los datos
            await CopiaDatosEInicializaAsync();
            // An empty name tells bindings that every property changed.
            NotifyPropertyChanged("");
            Mouse.OverrideCursor = null;
            Espera.Close();
            //Sacamos datos sobre los posibles errores de configuración encontrados
            if (Equipo.Configurador.ErroresConfiguración.Count > 0)
            {
                string Cadena = TextosEquipoConfig.msgErroresConfig;
                foreach (string s in Equipo.Configurador.ErroresConfiguración)
                    Cadena += "\r\n" + s;
                Avisador.AvisaError(Cadena, false);
            }
        }
        /// <summary>
        /// Exportamos configuración del equipo
        /// </summary>
        public RelayCommand CmdExportarConfiguracion
        {
            get
            {
                if (mCmdExportarConfiguracion == null)
                {
                    mCmdExportarConfiguracion = new RelayCommand(o =>
                    {
                        ExportarConfiguracion();
                    },
                    o =>
                    {
                        return !HayErroresEnDialogo;
                    });
                }
                return mCmdExportarConfiguracion;
            }
        }
        private RelayCommand mCmdExportarConfiguracion;
        private void ExportarConfiguracion()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = DialogoConfigEquipo.txtFiltroPaqueteConfig,
                OverwritePrompt = true,
                FileName = Equipo.Nombre + ".edc"
            };
            // The temporary files are exported as they are, so edits still held only in the view
            // models must be written to them before this.
            if (dialog.ShowDialog() == true)
            {                
                //Recordatorio, antes de esto hay que haber pasado los datos a los ficheros
                PaqueteConfiguracion Paquete = PaqueteConfiguracion.CreaPaquete(Equipo.Modelo.IdModelo, ModoTrabajo, 
                    Equipo.VersionFirmware, FicherosConfigTemporales);
                if (Paquete.SalvaEnDisco(dialog.FileName))
                    Avisador.AvisaInfo(DialogoConfigEquipo.msgPaqueteConfigGuardadoOk);
            }
        }
        /// <summary>
        /// Importamos configuración del equipo
        /// </summary>
        public RelayCommand CmdImportarConfiguracion
        {
            get
            {
                if (mCmdImportarConfiguracion == null)
                {
                    mCmdImportarConfiguracion = new RelayCommand(o =>
                    {
                        ImportarConfiguracion();
                    });
                }
                return mCmdImportarConfiguracion;
            }
        }
        private RelayCommand mCmdImportarConfiguracion;
        private void ImportarConfiguracion()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = DialogoConfigEquipo.txtFiltroPaqueteConfig;
            if (dialog.ShowDialog() == true)
            {
                PaqueteConfiguracion Paquete = PaqueteConfiguracion.CreaPaquete(dialog.FileName);
                if (string.IsNullOrEmpty(Paquete.ErrorCreacion))
                {
                    //Aquí hay que controlar que la configuración está hecha para el equipo y su modo de trabajo actuales
                    if (Paquete.ModeloOrigen != Equipo.Modelo.IdModelo)
                    {
                        string EquipoPaquete = DefModelos.TextoEnPantallaModelo(Paquete.ModeloOrigen, "");
                        string EquipoActual = DefModelos.TextoEnPantallaModelo(Equipo.Modelo.IdModelo, Equipo.Nombre);
                        string Mensaje = string.Format(DialogoConfigEquipo.msgImportCfgModeloNoValido, EquipoPaquete, EquipoActual);
                        Avisador.AvisaError(View, Mensaje);
                        return;
                    }
                    //Si no la importación ya hecha fallará
                    if (Paquete.ModoTrabajoOrigen != this.ModoTrabajo)
                    {
                        string ModoPaquete = Conversiones.ModoTrabajoTraducido(Paquete.ModoTrabajoOrigen);
                        string ModoActual = Conversiones.ModoTrabajoTraducido(this.ModoTrabajo);
                        if (!Avisador.PreguntaBool(string.Format(DialogoConfigEquipo.msgImportCfgConfirmarCambioModo, ModoPaquete, ModoActual), 
                            true, View))
                            return;
                    }
                    else
                    {
                        if (!Avisador.PreguntaBool(string.Format(DialogoConfigEquipo.msgImportCfgConfirmar, Path.GetFileName(dialog.FileName),
                            Paquete.FechaCreacion.ToShortDateString()), true, View))
                            return;
                    }
                    // The list is copied first because the loop below removes and adds items in
                    // FicherosConfigTemporales, which would break enumerating it directly.
                    List<UCI_ConfigFile> Config = new List<UCI_ConfigFile>();
                    foreach (var f in FicherosConfigTemporales)
                        Config.Add(f);
                    foreach (var f in Config)
                    {
                        // For "system" only the "timeserver" section and the time zone are taken
                        // from the package, merged into the current file; the rest, including the
                        // clock, is kept.
                        if (f.Path.Contains("system"))
                        {
                            //La hora no la copiamos, la configuramos a mano, pero si nos vale el valor del popup
                            UCI_ConfigFile FicheroSistemaImportado = Paquete.FicherosConfig.FirstOrDefault(fi => fi.Path.Contains("system"));
                            if (FicheroSistemaImportado != null)
                            {
                                f.EliminaSeccion("timeserver");
                                f.AñadeSeccion(FicheroSistemaImportado.GetSeccion("timeserver"));
                                f.SetValorOpcion("system", "zonename", FicheroSistemaImportado.GetValorOpcion("system", "zonename"), true);
                                f.SetValorOpcion("system", "timezone", FicheroSistemaImportado.GetValorOpcion("system", "timezone"), true);
                            }
                        }
                        else
                        { 
                            string PathFichero = f.Path;
                            // Other files are swapped whole, but only when the package has one
                            // with the exact same path; files missing from the package are kept.
                            // The swapped-in file does not get the OnDatosCambiados handler that
                            // loaded files get.
                            UCI_ConfigFile FicheroImportado = Paquete.FicherosConfig.FirstOrDefault(fi => fi.Path == PathFichero);
                            if (FicheroImportado != null)
                            {
                                FicherosConfigTemporales.Remove(f);
                                // The imported file is marked as changed so it is sent to the
                                // device even though nothing was edited.
                                FicheroImportado.SetDatosCambiados();
                                FicherosConfigTemporales.Add(FicheroImportado);
                            }
                        }
                    }
                    //Cada vista tendrá su propio proceso de actualización tras la importación
                    if (ActualizaTrasImportacion())
                        Avisador.AvisaInfo(View, DialogoConfigEquipo.msgImportacionOK);
                }
                else
                    Avisador.AvisaError(View, Paquete.ErrorCreacion);
            }
        }
        /// <summary>
        /// Actualizamos en los ViewModels hijos en función de la importación que se ha realizado del equipo
        /// </summary>
        internal abstract bool ActualizaTrasImportacion();
        #endregion
        /// <summary>
        /// Control para que ventanas derivadas no recarguen más de una vez los datos
        /// </summary>
        public virtual async Task CargaDatosAsync()
        {
            //En caso de haberse llamado desde un modulo no tiene los datos cargados
            if (Equipo != null)
            {
                // Reads the device only when its configuration has not been read yet; a reader
                // already loaded by a module is reused.
                if (!Equipo.Configurador.ConfigLeida)
                {
                    AvisadorProgeso Espera = new AvisadorProgeso(View, DatosConfig.TituloDialogos, TextosEquipoConfig.msgLeyendoConfig, -1);
                    Espera.MuestraAsync();
                    Mouse.OverrideCursor = Cursors.Wait;
                    await Equipo.Configurador.LeeConfiguraciónAsync(false, true);
                    Mouse.OverrideCursor = null;
                    Espera.Close();
                    //Sacamos datos sobre los posibles errores de configuración encontrados
                    if (Equipo.Configurador.ErroresConfiguración.Count > 0)
                    {
                        string Cadena = TextosEquipoConfig.msgErroresConfig;
                        foreach (string s in Equipo.Configurador.ErroresConfiguración)
                            Cadena += "\r\n" + s;
                        Avisador.AvisaError(Cadena, false);
                    }
                }
                // Checked again because the read may have failed; then no data is copied and the
                // cursor is simply reset.
                if (Equipo.Configurador.ConfigLeida)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await CopiaDatosEInicializaAsync();
                    Mouse.OverrideCursor = null;
                }
                else
                    Mouse.OverrideCursor = null;
            }
            //Señalizamos el cargado de datos
            DatosCargados.Release();
        }
        /// <summary>
        /// Copiamos los datos de configuración leídos del equipo a las variables que manejamos en configuración
        /// y las inicializamos
        /// </summary>
        private async Task CopiaDatosEInicializaAsync()
        {
            // Works on clones so edits do not touch the device's read data until sent, and
            // discarding them is just a reload.
            FicherosConfigTemporales.Clear();
            foreach (UCI_ConfigFile f in Equipo.Configurador.FicherosConfig)
            {
                UCI_ConfigFile Clon = f.Clone() as UCI_ConfigFile;                
                Clon.OnDatosCambiados += FicheroUCI_OnDatosCambiados;
                FicherosConfigTemporales.Add(Clon);
            }
            HoraUtcEquipo = await Equipo.Configurador.GetDateTimeUTCAsync();
            TimerPintarHora.Interval = TimeSpan.FromSeconds(1);
            // Removing before adding keeps a single handler when this runs again on each reload.
            TimerPintarHora.Tick -= TimerPintarHora_Tick;
            TimerPintarHora.Tick += TimerPintarHora_Tick;
            TimerPintarHora.Start();
            ClienteNTPActivoInicial = await Equipo.Configurador.ConsultaServicioOpenWrtHabilitadoAsync("sysntpd");
            // The initial state is kept apart so ActualizaEstadoClienteNTPAsync only acts on a
            // real change.
            ClienteNTPActivo = ClienteNTPActivoInicial;
            NotifyPropertyChanged("");
            //Limpiamos los lastados de cambios
            foreach (UCI_ConfigFile f in FicherosConfigTemporales)
            {
                f.ClearDatosCambiados();
                foreach( var s in f.Sections)
                {
                    s.ClearDatosCambiados();
                    foreach (var l in s.Lists.Values)
                        l.ClearDatosCambiados();
                }
            }
            //Hacemos la validación de datos iniciales, que podemos necesitar para saber si podemos enviar datos
            ValidaDatosIniciales();
            Inicializado = true;
            // Set last because the steps above, including the ClienteNTPActivo setter, set
            // DatosCambiados to true.
            DatosCambiados = false;
        }
        private void FicheroUCI_OnDatosCambiados(object sender, EventArgs e)
        {
            DatosCambiados = true;
        }
        private void TimerPintarHora_Tick(object sender, EventArgs e)
        {
            // Advances from the last value read or set; no new device read is made until the next
            // load.
            HoraUtcEquipo = HoraUtcEquipo.AddSeconds(1);
        }

        /// <summary>
        /// Hacemos la validación de datos iniciales, que podemos necesitar para saber si podemos enviar datos
        /// </summary>
        internal abstract bool ValidaDatosIniciales();
    }
}
