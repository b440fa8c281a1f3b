/*
 * Supplies XAML with a string array holding one localized label for each LogicasActivacion value,
 * in the order Enum.GetValues returns them, which is by underlying value. Values without a label
 * case still get a placeholder, so the array length always equals the number of enum values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;

using ZALREBEX.Properties;

namespace ZALREBEX.Equipo.Config.Eventos
{
    public sealed class EnumeradorLogicasActivacion : MarkupExtension
    {
        public EnumeradorLogicasActivacion() : base() { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var vars = new List<string>();
            foreach ( var item in Enum.GetValues(typeof(LogicasActivacion)) )
            {
                switch ((LogicasActivacion)item)
                {
                    case LogicasActivacion.ONLY_TIME:
                        vars.Add(TextosEquipoConfig.LogicaActivacionTiempo);
                        break;
                    case LogicasActivacion.ONLY_INPUT:
                        vars.Add(TextosEquipoConfig.LogicaActivacionEntrada);
                        break;
                    case LogicasActivacion.AND:
                        vars.Add(TextosEquipoConfig.LogicaActivacionAND);
                        break;
                    case LogicasActivacion.OR:
                        vars.Add(TextosEquipoConfig.LogicaActivacionOR);
                        break;
                    // An unhandled value adds "(error)" instead of being skipped, so the entries
                    // after it keep their positions.
                    default:
                        vars.Add("(error)");
                        break;
                }
            }
            return vars.ToArray();
        }
    }
}
