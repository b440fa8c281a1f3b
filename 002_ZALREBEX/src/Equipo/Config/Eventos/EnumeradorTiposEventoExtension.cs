/*
 * Supplies XAML with a string array of localized event-type labels built from TiposEvento, adding
 * an entry only for the five values the switch handles. There is no placeholder for other values,
 * so the array is shorter than the enum, and an entry's index need not match its value's position
 * in Enum.GetValues.
 */
using ZALREBEX.Properties;

using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace ZALREBEX.Equipo.Config.Eventos
{
    public sealed class EnumeradorTiposEventoExtension : MarkupExtension
    {
        public EnumeradorTiposEventoExtension() : base() { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var vars = new List<string>();
            // Labels follow the enum's declaration order. Desconocido and COMMAND_OTRO have no case
            // here and add nothing to the list.
            foreach ( var item in Enum.GetValues(typeof(TiposEvento)) )
            {
                // A new TiposEvento member needs its own case here, or it never appears in the
                // list.
                switch ((TiposEvento)item)
                {
                    case TiposEvento.MESSAGE:
                        vars.Add(TextosEquipoConfig.TipoEventoMensaje);
                        break;
                    case TiposEvento.OUTPUT:
                        vars.Add(TextosEquipoConfig.TipoEventoSalida);
                        break;
                    case TiposEvento.PLAYLIST:
                        vars.Add(TextosEquipoConfig.TipoEventoPlaylist);
                        break;
                    case TiposEvento.I_RADIO:
                        vars.Add(TextosEquipoConfig.TipoEventoRadio);
                        break;
                    case TiposEvento.COMMAND_VOLUMEN:
                        vars.Add(TextosEquipoConfig.TipoEventoComandoVolumen);
                        break;
                }
            }
            return vars.ToArray();
        }
    }
}
