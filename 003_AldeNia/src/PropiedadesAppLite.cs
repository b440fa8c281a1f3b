/*
 * Settings object extending the base Propiedades type, holding logging, data-file and license-path
 * options whose defaults apply at construction.
 */
using ZALREBEX.AccesoDatosConfig;

namespace AldeNia
{
    public class PropiedadesAppLite : ZALREBEX.AccesoDatosConfig.Propiedades
    {
        /// <summary>
        /// Unlike ActivarLog, this flag has no initializer, so it starts false.
        /// </summary>
        public bool ActivarVentanaLog { get; set; }

        #region Logs
        public string PathFicherosLog { get; set; } = @"D:\";
        public int NivelLog { get; set; } = 3;
        public int LogMaxFileSize { get; set; } = 100;
        public int LogCaducidad { get; set; } = 10;
        public string LogFormato { get; set; } = "TAB";
        #endregion

        public bool ActivarLog { get; set; } = true;

        #region Datos
        public bool PrimeraEjecución { get; set; } = true;
        public string PathDatos { get; set; } = "";
        public string NombreFicheroDatos { get; set; } = "AldeNia_Data.db";        //Nombre del fichero de datos 
        #endregion

        #region Seguridad
        public string PathFicheroLicencia { get; set; } = "";
        #endregion
    }


}
