namespace GARDEMEX
{
    /// <summary>
    /// Propiedades de la aplicación de envío de audio; cada inicializador es el valor por defecto.
    /// </summary>
    public class PropiedadesAppNAS : ZALREBEX.AccesoDatosConfig.Propiedades
    {
        /// <summary>
        /// Lo pone la ventana de configuración al reiniciar, para que la nueva instancia no se tome por repetida.
        /// </summary>
        public bool Reiniciando { get; set; }

        public string Idioma { get; set; } = "es";

        #region Logs
        public string PathFicherosLog { get; set; } = "";
        public bool ActivarLog { get; set; } = true;
        #endregion

        #region Datos
        public bool PrimeraEjecución { get; set; } = true;
        public string PathDatos { get; set; } = "";
        #endregion

        #region Seguridad
        public string PathFicheroLicencia { get; set; } = "";
        #endregion

        #region Última selección
        public string UltimoIDTarjeta { get; set; } = "";
        public string UltimoIDAdaptador { get; set; } = "";
        public string UltimaDireccionAdv { get; set; } = "239.192.0.1:5004";
        #endregion
    }
}
