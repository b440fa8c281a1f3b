namespace ZENMEDEX
{
    internal static class Parámetros
    {
        #region Variables públicas

        /// <summary>
        /// Debe ir antes que las demás rutas: los inicializadores estáticos se ejecutan en el orden del texto.
        /// </summary>
        public static string PathDatos =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
            "\\NORVEZA\\ZENMEDEX\\";

        public static string PathFicheroPropiedades = System.IO.Path.Combine(
            PathDatos,
            "ZENMEDEX.cfg");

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
