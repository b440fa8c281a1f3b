/*
 * Converts between TiposEvento values and the localized labels shown in the UI. It uses the same
 * TextosEquipoConfig strings as the event-type enumerator, so a label picked from that list maps
 * back to its value. Convert returns null for null or non-TiposEvento input, and the unknown label
 * for any value it does not list. ConvertBack compares text exactly and returns Desconocido when
 * nothing matches.
 */
using ZALREBEX.Properties;

using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALREBEX.Equipo.Config.Eventos
{
    public sealed class TiposEventoToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( value == null )
            {
                return null;
            }
            // The exact type check rejects boxed integers and other enums, even when the
            // underlying number matches, so binding an int gives null rather than a label.
            if ( value.GetType() != typeof(TiposEvento) )
            {
                return null;
            }

            switch ((TiposEvento)value)
            {
                case TiposEvento.MESSAGE:
                    return TextosEquipoConfig.TipoEventoMensaje;
                case TiposEvento.OUTPUT:
                    return TextosEquipoConfig.TipoEventoSalida;
                case TiposEvento.PLAYLIST:
                    return TextosEquipoConfig.TipoEventoPlaylist;
                case TiposEvento.I_RADIO:
                    return TextosEquipoConfig.TipoEventoRadio;
                case TiposEvento.COMMAND_VOLUMEN:
                    return TextosEquipoConfig.TipoEventoComandoVolumen;
                // Every unlisted value shares this label, so converting it back always yields
                // Desconocido and the original value is lost.
                default:
                    return TextosEquipoConfig.TipoEventoDesconocido;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( value == null )
            {
                return null;
            }
            if ( value.GetType() != typeof(string) )
            {
                return null;
            }

            // The string == operator compares ordinally and is case-sensitive. The text must
            // therefore equal the current resource string exactly; a label from another culture
            // falls through to Desconocido.
            if ( (string)value == TextosEquipoConfig.TipoEventoMensaje )
            {
                return TiposEvento.MESSAGE;
            }
            else if ( (string)value == TextosEquipoConfig.TipoEventoSalida )
            {
                return TiposEvento.OUTPUT;
            }
            else if ( (string)value == TextosEquipoConfig.TipoEventoPlaylist )
            {
                return TiposEvento.PLAYLIST;
            }
            else if ( (string)value == TextosEquipoConfig.TipoEventoRadio )
            {
                return TiposEvento.I_RADIO;
            }
            else if ( (string)value == TextosEquipoConfig.TipoEventoComandoVolumen )
            {
                return TiposEvento.COMMAND_VOLUMEN;
            }

            return TiposEvento.Desconocido;
        }
    }
}
