/*
 * Describes one input or output item with a name, a code, a virtual flag and the models it applies
 * to; NombreTraducido turns the raw name into display text from the localized resources.
 */
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Properties;
using System;
using System.Collections.Generic;

namespace ZALREBEX.Equipo.Config.Eventos
{
    public class DefIO
    {
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        /// <summary>
        /// True si es una entrada virtual (como el IN_0, IN_1, RELAYIN, PININ)
        /// </summary>
        public bool EsVirtual { get; set; }

        /// <summary>
        /// Exact names are matched first, then prefixes. For a prefix, the text after it fills the
        /// format: "IN_3" gives EntradaN with "3" and "EVENT_12" gives EventoN with "12". Any other
        /// name gives "¿?". A null Nombre reaches StartsWith and throws.
        /// </summary>
        public string NombreTraducido
        {
            get
            {
                if (Nombre == "RELAY_IN")
                {
                    return TextosEquipoConfig.EntradaRele;
                }
                else if (Nombre == "PIN_IN")
                {
                    return TextosEquipoConfig.EntradaPIN;
                }
                else if (Nombre.StartsWith("IN_"))
                {
                    return string.Format(TextosEquipoConfig.EntradaN, Nombre.Substring(3));
                }
                else if (Nombre.StartsWith("EVENT_"))
                {
                    return string.Format(TextosEquipoConfig.EventoN, Nombre.Substring(6));
                }
                else if (Nombre == "RELAY_OUT")
                {
                    return TextosEquipoConfig.SalidaRele;
                }
                else if (Nombre == "ZONE")
                {
                    return TextosEquipoConfig.Zone;
                }
                else if (Nombre.StartsWith("OUT_"))
                {
                    return string.Format(TextosEquipoConfig.SalidaN, Nombre.Substring(4));
                }
                else
                {
                    return "¿?";
                }
            }
        }
        public List<IdsModelo> ModelosAplicables { get; set; } = new List<IdsModelo>();
    }
}
