/*
 * Holds the fixed catalogue of device models and the conversions between a model id, its code
 * string and its on-screen text. ListaModelos keeps one clsModelo per catalogued id, and the
 * category properties filter that list by clsModelo flags through IdsModeloCon, returning ids in
 * catalogue order. StringToIdModelo and IdModeloToString map ids to and from their codes, while
 * TextoEnPantallaModelo builds a display line from resource texts and, for 136X, from parts of the
 * device name.
 */
using ZALREBEX.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALREBEX.Definiciones
{
    public static class DefModelos
    {
        /// <summary>
        /// Recomputed on every read, so each access returns a new list that callers can change
        /// without touching the catalogue.
        /// </summary>
        public static List<IdsModelo> Todos => ListaModelos.Select(c => c.IdModelo).ToList();

        /// <summary>
        /// Each category property filters ListaModelos through IdsModeloCon on every read, using
        /// the named flag of clsModelo.
        /// </summary>
        public static List<IdsModelo> Bocinas => IdsModeloCon(c => c.EsBocina);
        public static List<IdsModelo> Consolas => IdsModeloCon(c => c.EsConsola);
        public static List<IdsModelo> ConModoCliente => IdsModeloCon(c => c.TieneModoCliente);
        public static List<IdsModelo> ConProgramador => IdsModeloCon(c => c.TieneProgramador);
        public static List<IdsModelo> Mandos => IdsModeloCon(c => c.EsMando);

        public static List<clsModelo> ListaModelos { get; private set; } = new List<clsModelo>()
        {
            new clsModelo(IdsModelo.Mod_1111),
            new clsModelo(IdsModelo.Mod_1113),
            new clsModelo(IdsModelo.Mod_10205),
            new clsModelo(IdsModelo.Mod_1211),
            new clsModelo(IdsModelo.Mod_136X),
            new clsModelo(IdsModelo.Mod_1601),
            new clsModelo(IdsModelo.Mod_1602),
            new clsModelo(IdsModelo.Mod_1603),
            new clsModelo(IdsModelo.Mod_1604),
            new clsModelo(IdsModelo.Mod_10206),
            new clsModelo(IdsModelo.Mod_1212)
    };

        /// <summary>
        /// Compares the code exactly, with no upper-casing or trimming, so "136x" or " 1111" give
        /// Mod_Desconocido; a null argument also falls to the default case instead of throwing.
        /// </summary>
        public static IdsModelo StringToIdModelo(string StrModelo)
        {
            // Switching on a string uses ordinal equality, so the codes must match these literals
            // byte for byte.
            switch (StrModelo)
            {
                case "1111":
                    return IdsModelo.Mod_1111;
                case "1113":
                    return IdsModelo.Mod_1113;
                case "10205":
                    return IdsModelo.Mod_10205;
                case "10206":
                    return IdsModelo.Mod_10206;
                case "1211":
                    return IdsModelo.Mod_1211;
                case "1601":
                    return IdsModelo.Mod_1601;
                case "1602":
                    return IdsModelo.Mod_1602;
                case "136X":
                    return IdsModelo.Mod_136X;
                case "1370":
                    return IdsModelo.Mod_1370;
                case "1603":
                    return IdsModelo.Mod_1603;
                case "1604":
                    return IdsModelo.Mod_1604;
                case "1212":
                    return IdsModelo.Mod_1212;
                default:
                    return IdsModelo.Mod_Desconocido;
            }
        }

        /// <summary>
        /// Inverse of StringToIdModelo: each known id returns the exact code that method accepts,
        /// and Mod_Desconocido or an out-of-range value gives "¿?".
        /// </summary>
        public static string IdModeloToString(IdsModelo EnumModelo)
        {
            switch (EnumModelo)
            {
                case IdsModelo.Mod_1111:
                    return "1111";
                case IdsModelo.Mod_1113:
                    return "1113";
                case IdsModelo.Mod_1211:
                    return "1211";
                case IdsModelo.Mod_10205:
                    return "10205";
                case IdsModelo.Mod_10206:
                    return "10206";
                case IdsModelo.Mod_1601:
                    return "1601";
                case IdsModelo.Mod_1602:
                    return "1602";
                case IdsModelo.Mod_136X:
                    return "136X";
                case IdsModelo.Mod_1370:
                    return "1370";
                case IdsModelo.Mod_1603:
                    return "1603";
                case IdsModelo.Mod_1604:
                    return "1604";
                case IdsModelo.Mod_1212:
                    return "1212";
                case IdsModelo.Mod_Desconocido:
                default:
                    return "¿?";
            }
        }

        /// <summary>
        /// Builds the display line as a category description, a space and the model text, or just
        /// the model text when MostrarDescripción is false; NombreEquipo is read only for Mod_136X.
        /// </summary>
        public static string TextoEnPantallaModelo(IdsModelo IdModelo, string NombreEquipo, bool MostrarDescripción = true)
        {
            string Descripcion = "";
            // Ids without a case here, including Mod_Desconocido, keep the empty description, so
            // the result then starts with a single space.
            if (MostrarDescripción)
            {
                switch (IdModelo)
                {
                    case IdsModelo.Mod_1111:
                    case IdsModelo.Mod_1113:
                        Descripcion = TextosConversiones.DescEquipos_Interfaz;
                        break;
                    case IdsModelo.Mod_1211:
                        Descripcion = TextosConversiones.DescEquipos_Consola;
                        break;
                    case IdsModelo.Mod_10205:
                    case IdsModelo.Mod_1370:
                    case IdsModelo.Mod_10206:
                        Descripcion = TextosConversiones.DescEquipos_Amplificador;
                        break;
                    case IdsModelo.Mod_1601:
                    case IdsModelo.Mod_1602:
                        Descripcion = TextosConversiones.DescEquipos_Bocina;
                        break;
                    case IdsModelo.Mod_136X:
                        Descripcion = TextosConversiones.DescEquipos_Amplis136X;
                        break;
                    case IdsModelo.Mod_1603:
                        Descripcion = TextosConversiones.DesEquipos_BaffleIP1603;
                        break;
                    // Mod_1604 uses the same description text as Mod_1603.
                    case IdsModelo.Mod_1604:
                        Descripcion = TextosConversiones.DesEquipos_BaffleIP1603;
                        break;
                    case IdsModelo.Mod_1212:
                        Descripcion = TextosConversiones.DesEquipos_Mando;
                        break;
                }
            }
            string Modelo;
            switch (IdModelo)
            {
                case IdsModelo.Mod_1111:
                    Modelo = TextosConversiones.Modelo1111;
                    break;
                case IdsModelo.Mod_1113:
                    Modelo = TextosConversiones.Modelo1113;
                    break;
                case IdsModelo.Mod_10205:
                    Modelo = TextosConversiones.Modelo10205;
                    break;
                case IdsModelo.Mod_10206:
                    Modelo = TextosConversiones.Modelo10206;
                    break;
                case IdsModelo.Mod_1211:
                    Modelo = TextosConversiones.Modelo1211;
                    break;
                case IdsModelo.Mod_1601:
                    Modelo = TextosConversiones.Modelo1601;
                    break;
                case IdsModelo.Mod_1602:
                    Modelo = TextosConversiones.Modelo1602;
                    break;
                case IdsModelo.Mod_1603:
                    Modelo = TextosConversiones.Modelo1603;
                    break;
                case IdsModelo.Mod_1604:
                    Modelo = TextosConversiones.Modelo1604;
                    break;
                case IdsModelo.Mod_1212:
                    Modelo = TextosConversiones.Modelo1212;
                    break;
                case IdsModelo.Mod_1370:
                    Modelo = TextosConversiones.Modelo1370;
                    break;
                // For 136X the model text can include two fields taken from the device name
                // instead of the plain 136X text.
                case IdsModelo.Mod_136X:
                    if (!string.IsNullOrEmpty(NombreEquipo))
                    {
                        string[] Divisiones = NombreEquipo.Split('-');
                        // Only a name with exactly four dash-separated parts qualifies: "A-12-B-3"
                        // splits into A, 12, B and 3, and the second and fourth parts, 12 and 3,
                        // fill the format; three or five parts, null or empty fall back to the
                        // plain text.
                        if (Divisiones.Length == 4)
                        {
                            Modelo = string.Format(TextosConversiones.Modelo136XConZona, Divisiones[1], Divisiones[3]);
                        }
                        else
                        {
                            Modelo = TextosConversiones.Modelo136X;
                        }
                    }
                    else
                    {
                        Modelo = TextosConversiones.Modelo136X;
                    }
                    break;
                case IdsModelo.Mod_Desconocido:
                default:
                    Modelo = TextosConversiones.ModeloDesconocido;
                    break;
            }
            // Checked again because the description was only filled when this flag was set.
            if (MostrarDescripción)
            {
                return Descripcion + " " + Modelo;
            }
            else
            {
                return Modelo;
            }
        }

        /// <summary>
        /// Applies the condition to every catalogue entry and projects the ids, keeping
        /// ListaModelos order; an empty list is returned when nothing matches.
        /// </summary>
        private static List<IdsModelo> IdsModeloCon(Func<clsModelo, bool> Condicion)
        {
            return ListaModelos.Where(c => Condicion(c)).Select(c => c.IdModelo).ToList();
        }
    }
}
