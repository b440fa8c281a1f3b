namespace ZENMEDEX
{
    /// <summary>
    /// Parámetros de la aplicación de eventos remotos, guardados en el fichero de propiedades
    /// </summary>
    public class PropiedadesAppRES : ZALREBEX.AccesoDatosConfig.Propiedades
    {
        #region Logs
        public bool ActivarLog { get; set; } = true;
        public string PathFicherosLog { get; set; } = "";
        /// <summary>
        /// This is used directly as the SelectedIndex of cbNivelLog, so the level number must
        /// follow the combo item order.
        /// </summary>
        public int NivelLog { get; set; } = 3;
        public int LogMaxFileSize { get; set; } = 100;
        public int LogCaducidad { get; set; } = 10;
        /// <summary>
        /// The configuration window treats any value other than "CSV" as TAB, so after saving from
        /// there it becomes "TAB".
        /// </summary>
        public string LogFormato { get; set; } = "TAB";
        #endregion

        #region Datos
        public bool PrimeraEjecución { get; set; } = true;
        public string PathDatos { get; set; } = "";
        public string NombreFicheroDatos { get; set; } = "ZALREBEX_RES_Data.db";        //Nombre del fichero de datos 
        #endregion

        #region Seguridad
        /// <summary>
        /// When this is empty, activating a license falls back to Parámetros.PathFicheroLicencia.
        /// </summary>
        public string PathFicheroLicencia { get; set; } = "";
        #endregion
    }
}
