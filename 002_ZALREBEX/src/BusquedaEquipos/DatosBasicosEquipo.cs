using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;


namespace ZALREBEX.BusquedaEquipos
{
	#region Clases públicas
	/// <summary>
	/// Datos básicos de un equipo
	/// </summary>
	public class DatosBasicosEquipo : IDatosBasicosEquipo
	{
		#region Propiedades

		/// <summary>
		/// Nombre del equipo
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Modo en que se abrirá
		/// </summary>
		public ModosTrabajo Modo { get; set; }

		/// <summary>
		/// Modelo del equipo
		/// </summary>
		public IdsModelo Modelo { get; set; }

		/// <summary>
		/// Dirección IP
		/// </summary>
		public string DirIP { get; set; }

		/// <summary>
		/// Número de serie del equipo
		/// </summary>
		public string NúmeroSerie { get; set; }

		/// <summary>
		/// Versión del firmware del equipo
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
	}
	#endregion
}
