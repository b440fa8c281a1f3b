using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;

namespace ZALREBEX.BusquedaEquipos
	{
    /// <summary>
    /// Define los datos que se obtendrán mediante la búsqueda de equipos por broadcast de UDP (el sistema es algo mas roñoso, cambio de número en la versión
    /// </summary>
    public class DatosEquipoUdpFinder : IDatosBasicosEquipo
        {
        #region Propiedades
        /// <summary>
        /// Nombre del equipo, el configurado en firmware
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Protocolos habilitados en el equipo
        /// </summary>
        public string Protocolo { get; set; }

        /// <summary>
        /// IP del equipo
        /// </summary>
        public string DirIP { get; set; }

        /// <summary>
        /// Dirección MAC del equipo
        /// </summary>
        public string DirMAC { get; set; }

        /// <summary>
        /// Máscara de subred
        /// </summary>
        public string MáscaraSubred { get; set; }

        /// <summary>
        /// IP del Gateway
        /// </summary>
        public string Gateway { get; set; }

        /// <summary>
        /// IP del DNSServer
        /// </summary>
        public string DNSServer { get; set; }

        /// <summary>
        /// Modelo del equipo
        /// </summary>
        public IdsModelo Modelo { get; set; }

        /// <summary>
        /// Indica el modo en que está el instrumento (normal o con shutter de seguridad)
        /// </summary>
        public ModosTrabajo Modo { get; set; }

        /// <summary>
        /// Número de serie del equipo
        /// </summary>
        public string NúmeroSerie { get; set; }

        /// <summary>
        /// versión de firmware
        /// </summary>
        public VersiónFirmwareEquipo VersiónFirmware { get; set; }

        /// <summary>
        /// Indica si el equipo es simulado o no
        /// </summary>
        public bool Simulado { get; set; }

        /// <summary>
        /// Filtros de búsqueda del promotor para escoger sus equipos
        /// </summary>
        public string Filtros { get; set; }= "";
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Copia de la información de los parámetros de otro equipo
        /// </summary>
        public void CopiaDesde(DatosEquipoUdpFinder E)
			{
			// Simulado and Filtros are not copied and keep their current values.
			DirIP = E.DirIP;
			DirMAC = E.DirMAC;
			DNSServer = E.DNSServer;
			Gateway = E.Gateway;
			MáscaraSubred = E.MáscaraSubred;
			Nombre = E.Nombre;
			Protocolo = E.Protocolo;

			Modelo = E.Modelo;
			Modo = E.Modo;
			NúmeroSerie = E.NúmeroSerie;
			VersiónFirmware = E.VersiónFirmware;
			}

		/// <summary>
		/// Devuelve un objeto con la misma información que éste
		/// </summary>
		public DatosEquipoUdpFinder Duplicado()
			{
			// The duplicate gets the default Simulado (false) and Filtros ("") rather than this
			// object's values. VersiónFirmware is assigned directly, so it is the same reference
			// when its type is a class.
			return new DatosEquipoUdpFinder()
				{
				DirIP = DirIP,
				DirMAC = DirMAC,
				DNSServer = DNSServer,
				Gateway = Gateway,
				MáscaraSubred = MáscaraSubred,
				Nombre = Nombre,
				Protocolo = Protocolo,
				Modo = Modo,
				Modelo = Modelo,
				NúmeroSerie = NúmeroSerie,
				VersiónFirmware = VersiónFirmware
				};
			}
        #endregion
        }
    }
