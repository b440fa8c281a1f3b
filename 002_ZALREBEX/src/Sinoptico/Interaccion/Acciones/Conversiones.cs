/*
 * Converts action types and indicator event types between their stored text, their enum values and
 * the translated text shown on screen. The FromDB methods fall back to Desconocida or Desconocido
 * when the text is not recognised, and the translated-text methods give the unknown text for any
 * value without its own case.
 */
using System;
using ZALREBEX.Log;
using ZALREBEX.Properties;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    /// <summary>
    /// Funciones de conversión de tipos de entrada o salida
    /// </summary>
    public static class Conversiones
    {
        public static TiposAccion TipoAccionFromDB(string Acc)
        {
            TiposAccion T;
            // The match ignores case, so "abrirminiaturaequipo" gives AbrirMiniaturaEquipo; text
            // that does not parse gives Desconocida.
            if (Enum.TryParse(Acc, true, out T))
                return T;
            return TiposAccion.Desconocida;
        }
        public static string TipoAccionToDB(TiposAccion Accion)
        {
            // Stores the enum name, which TipoAccionFromDB reads back regardless of case.
            return Accion.ToString();
        }
        //--------------------------------------------------------------------------------------
        public static string TipoAccionTraducido(TiposAccion Accion)
        {
            switch (Accion)
            {
                case TiposAccion.AbrirMiniaturaEquipo:
                    return TextosSinopticoInteraccion.AccionAbrirMiniaturaEquipo;
                case TiposAccion.AbrirwebPlayerEquipo:
                    return TextosSinopticoInteraccion.AccionAbrirWebPlayerEquipo;
                case TiposAccion.PruebaInternaBocina:
                    return TextosSinopticoInteraccion.AccionPruebaInternaBocina;
                default:
                    return TextosSinopticoInteraccion.AccionDesconocida;
            }
        }

        public static TiposEventosIndicador TipoEventoIndicadorFromDB(string Ev)
        {
            TiposEventosIndicador E = TiposEventosIndicador.Desconocido;
            // Null or empty text returns Desconocido with no log entry; only non-empty text that
            // is not recognised is logged.
            if (!String.IsNullOrEmpty(Ev))
            {
                // Upper-casing makes the match ignore case, and both spellings count: "Clic",
                // "click" and "CLICK" all give Clic.
                switch (Ev.ToUpper())
                {
                    case "CLIC":
                    case "CLICK":
                        E = TiposEventosIndicador.Clic;
                        break;
                    case "DOBLECLIC":
                    case "DOBLECLICK":
                        E = TiposEventosIndicador.DobleClic;
                        break;
                    default:
                        Logger.Log(NivelesLog.Error, $"Error de configuración: No se reconoce '{Ev}' como un evento de indicador válido");
                        break;
                }

            }
            return E;
        }

        public static string TipoEventoIndicadorToBD(TiposEventosIndicador Evento)
        {
            switch (Evento)
            {
                case TiposEventosIndicador.Clic:
                    // These spellings are read back as the same values by
                    // TipoEventoIndicadorFromDB.
                    return "Click";
                case TiposEventosIndicador.DobleClic:
                    return "DobleClick";
                default:
                    // This text is not recognised on reading, so it comes back as Desconocido and
                    // is logged as a configuration error.
                    return "Evento desconocido";
            }
        }
        public static string TipoEventoIndicadorTraducido(TiposEventosIndicador Evento)
        {
            switch (Evento)
            {
                case TiposEventosIndicador.Clic:
                    return TextosSinoptico.EventoIndicadorClick;
                case TiposEventosIndicador.DobleClic:
                    return TextosSinoptico.EventoIndicadorDobleClick;
                default:
                    return TextosSinoptico.EventoIndicadorDesconocido;
            }
        }

    }
}
