/*
 * Converts between NivelesAcceso values and their display texts from TextosGenerales in both
 * directions; Desconocido and its text cover anything that does not match.
 */
using ZALREBEX.Definiciones;
using ZALREBEX.Properties;
using System;
using System.Globalization;

namespace ZALREBEX.Converters
{
    public class NivelAccesoConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if value is null or is not a NivelesAcceso, and the culture argument
            // is not used.
            switch ((NivelesAcceso)value)
            {
                case NivelesAcceso.Admin:
                    return TextosGenerales.NivelAccesoAdmin;
                case NivelesAcceso.Usuario:
                    return TextosGenerales.NivelAccesoUsuario;
                case NivelesAcceso.Desarrollador: return TextosGenerales.NivelAccesoDesarrollador;
                default:return TextosGenerales.NivelAccesoDesconocido;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string Nivel = (string)value;
            // Matching uses exact string equality against the same texts Convert returns, so any
            // text Convert produced maps back to its own level.
            if (Nivel == TextosGenerales.NivelAccesoAdmin)
                return NivelesAcceso.Admin;
            else if (Nivel == TextosGenerales.NivelAccesoUsuario)
                return NivelesAcceso.Usuario;
            else if (Nivel == TextosGenerales.NivelAccesoDesarrollador)
                return NivelesAcceso.Desarrollador;
            else
                return NivelesAcceso.Desconocido;
        }
    }
}
