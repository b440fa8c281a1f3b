/*
 * Builds fixed paths under the user's local application data folder: a .cfg file, a Log folder and
 * a .lic file inside a Licencia folder, each combined onto PathDatos.
 */
namespace GARDEMEX
{
    internal static class Parámetros
    {
        #region Variables públicas

        /// <summary>
        /// Va antes que las demás rutas: los inicializadores estáticos se ejecutan en orden.
        /// </summary>
        public static string PathDatos =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
            "\\NORVEZA\\GARDEMEX\\";

        public static string PathFicheroPropiedades = System.IO.Path.Combine(
            PathDatos,
            "GARDEMEX.cfg");

        /// <summary>
        /// The trailing backslash marks the result as a folder, the same way PathDatos ends.
        /// </summary>
        public static string PathCarpetaLog = System.IO.Path.Combine(
            PathDatos,
            "Log\\");

        public static string PathFicheroLicencia = System.IO.Path.Combine(
            PathDatos,
            "Licencia",
            "ZALREBEX_License.lic");

        #endregion Variables públicas
    }
}
