using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;

namespace ZALREBEX.BusquedaEquipos
    {
    /// <summary>
    /// Define los datos básicos de un equipo, a los que añadimos selección, validez de la versión y demás
    /// </summary>
    public class DefEquipoAmpliada : DatosBasicosEquipo
        {
        #region Propiedades
        /// <summary>
        /// Indica si el equipo está seleccionado o no en la ventana
        /// </summary>
        public bool Seleccionado { get; set; }

        /// <summary>
        /// Indica si el equipo está ya en la base de datos
        /// </summary>
        public bool EnBaseDatos { get; set; }

        /// <summary>
        /// Devuelve el modo de trabajo traducido al texto en pantalla
        /// </summary>
        public string ModoTraducido
            {
            // Worked out on each read from the current Modo, so it follows later changes to Modo.
            get { return Conversiones.ModoTrabajoTraducido(Modo); }
            }

        /// <summary>
        /// Devuelve el modelo traducido a pantalla
        /// </summary>
        public string ModeloTraducido
            {
            // Worked out on each read from Modelo and Nombre.
            get { return DefModelos.TextoEnPantallaModelo(Modelo, Nombre, true); }
            }

        /// <summary>
        /// Indica si la versión de firmware es válida para poder actualizar el equipo
        /// </summary>
        public bool VersionValida { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Copies every IDatosBasicosEquipo field from E. Without an explicit TipoAplicacion,
        /// firmware validity is judged for TiposAplicacion.Lite.
        /// </summary>
        public DefEquipoAmpliada(IDatosBasicosEquipo E, TiposAplicacion TipoAplicacion = TiposAplicacion.Lite)
            {
            Modelo = E.Modelo;
            Nombre = E.Nombre;
            DirIP = E.DirIP;
            NúmeroSerie = E.NúmeroSerie;
            VersiónFirmware = E.VersiónFirmware;
            // Worked out once, here. Changing VersiónFirmware or Modelo afterwards does not update
            // VersionValida.
            VersionValida = VersiónFirmwareEquipo.VersiónVálida(E.VersiónFirmware, E.Modelo, TipoAplicacion);
            Modo = E.Modo;
            Simulado = E.Simulado;
            Filtros = E.Filtros;
            }
        #endregion
        }
    }
