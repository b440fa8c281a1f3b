using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARDEMEX
{
    /// <summary>
    /// Busca los iconos de las aplicaciones.
    /// </summary>
    static class BuscadorIconos
    {
        /// <summary>
        /// Icono del ejecutable de un proceso, o null si no tiene.
        /// </summary>
        public static ImageSource GetProcessIcon(Process Proceso)
        {
            using (Icon Icono = Icon.ExtractAssociatedIcon(Proceso.MainModule.FileName))
            {
                if (Icono == null)
                    return null;
                return Imaging.CreateBitmapSourceFromHIcon(Icono.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
