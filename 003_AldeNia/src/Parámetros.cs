/*
 * Holds the app's fixed names and its file locations, all built from one data folder under the
 * user's local application data.
 */
namespace AldeNia
{
    internal static class Parámetros
    {
        #region Constantes

        public const string Compañía = "NORVEZA";
        public const string NombreApp = "AldeNia";
        public const string IdiomaInicial = "es";

        #endregion Constantes

        #region Variables públicas

        /// <summary>
        /// This path ends in a backslash because it is joined by plain concatenation. The paths
        /// below are computed from it once, when the type is first used, so assigning PathDatos
        /// later leaves them unchanged.
        /// </summary>
        public static string PathDatos =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
            "\\NORVEZA\\AldeNia\\";

        public static string PathFicheroPropiedades = System.IO.Path.Combine(
            PathDatos,
            "AldeNia.cfg");

        /// <summary>
        /// The trailing backslash makes the combined path end in a separator, so it names a folder.
        /// </summary>
        public static string PathCarpetaLog = System.IO.Path.Combine(
            PathDatos,
            "Log\\");

        public static string PathFicheroLicencia = System.IO.Path.Combine(
            PathDatos,
            "Licencia",
            "ZALREBEX_License.lic");

        /// <summary>
        /// Unlike the constants above, this limit is a writable static field.
        /// </summary>
        public static int NumMaxEquipos = 40;

        #endregion Variables públicas
    }
}
