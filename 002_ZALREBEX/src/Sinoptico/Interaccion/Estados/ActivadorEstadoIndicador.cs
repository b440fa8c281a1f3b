using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Log;
using ZALREBEX.Properties;
using System.Collections.Generic;

namespace ZALREBEX.Sinoptico.Interaccion.Estados
{
    /// <summary>
    /// Representa una condición, con sus consecuencias
    /// </summary>
    public class DefCondicionActivador
    {
        /// <summary>
        /// Nombre traducido
        /// </summary>
        public string NombreTraducido { get; set; }

        /// <summary>
        /// Descripción detallada
        /// </summary>
        public string Ayuda { get; set; }

        /// <summary>
        /// Qué modelos de equipo están soportados
        /// </summary>
        public List<IdsModelo> ModelosValidos { get; set; }

        /// <summary>
        /// Cálculo de la condición
        /// </summary>
        public CalculoCondicionActivador_Del Calculo { get; set; } = new CalculoCondicionActivador_Del(E => false);
    }

    /// <summary>
    /// Condición que afecta al estado de un indicador
    /// </summary>
    public class ActivadorEstadoIndicador

    {
        /// <summary>
        /// El equipo al que se aplica
        /// </summary>
        public EquipoBase Equipo { get; set; }

        /// <summary>
        /// La definición de la condición
        /// </summary>
        public string Condicion { get; set; }

        /// <summary>
        /// Indica si la condición actívador se cumple.
        /// </summary>
        public bool Activo
        {
            get
            {
                // A trigger with no device is never active, so the calculation is only called with
                // a non-null device.
                bool ret = (Equipo != null) && CalculoCondicion(Equipo);
                return ret;
            }
        }

        /// <summary>
        /// Cálculo de la condición
        /// </summary>
        public CalculoCondicionActivador_Del CalculoCondicion { get; set; }

        /// <summary>
        /// Tabla combinada con las lagunas posibles y su función de cálculo, para la lectura desde el 
        /// documento XML y validación.
        /// </summary>
        public static Dictionary<string, DefCondicionActivador> CondicionesPosibles = new Dictionary<string, DefCondicionActivador>
        {
            {
                "Playing", new DefCondicionActivador()
                {
                    NombreTraducido = TextosSinopticoInteraccion.ActPlayingNombre,
                    Ayuda = TextosSinopticoInteraccion.ActPlayingAyuda,
                    ModelosValidos = DefModelos.ConModoCliente,
                    Calculo = new CalculoCondicionActivador_Del(E => E.Reproduciendo)
                }
            },

            {
                "FalloGeneral", new DefCondicionActivador()
                {
                    NombreTraducido = TextosSinopticoInteraccion.ActFalloGeneralNombre,
                    Ayuda = TextosSinopticoInteraccion.ActFalloGeneralAyuda,
                    ModelosValidos = DefModelos.Todos,
                    Calculo = new CalculoCondicionActivador_Del(E => E.FalloGeneral)
                }
            },

            {
                "FalloAltavoz160X", new DefCondicionActivador()
                {
                    NombreTraducido = TextosSinopticoInteraccion.ActFalloAltavoz160XNombre,
                    Ayuda = TextosSinopticoInteraccion.ActFalloAltavoz160XAyuda,
                    ModelosValidos = DefModelos.Bocinas,
                    Calculo = new CalculoCondicionActivador_Del(E => ((E.EstadoSpeaker_160X == EstadosSpeaker160X.LowLevel) || (E.EstadoSpeaker_160X == EstadosSpeaker160X.Error)))
                }
            },

            {
                "Connected", new DefCondicionActivador()
                {
                    NombreTraducido = TextosSinopticoInteraccion.ActConnectedNombre,
                    Ayuda = TextosSinopticoInteraccion.ActConnectedAyuda,
                    ModelosValidos = DefModelos.Todos,
                    Calculo = new CalculoCondicionActivador_Del(E => E.Conectado)
                }
            },
        };

        /// <summary>
        /// Crea un activador de un estado de indicador
        /// </summary>
        /// <param name="Equipo">Equipo con el que crear el activador</param>
        /// <param name="Condicion">Definición de la condición a analizar</param>
        /// <returns>El activador, o null si la condición no es controlada o el modelo de equipo no es adecuado</returns>
        public static ActivadorEstadoIndicador CreaActivador(EquipoBase Equipo, string Condicion)
        {
            // Lookup is case-sensitive and exact, so "playing" or "Connected " is rejected; a null
            // condition name throws here instead of returning null.
            if (CondicionesPosibles.ContainsKey(Condicion))
            {
                DefCondicionActivador D = CondicionesPosibles[Condicion];

                // The model check happens once at creation, so a trigger already built keeps
                // working even if the supported model lists change later.
                if (D.ModelosValidos.Contains(Equipo.Modelo.IdModelo))
                {
                    // The calculation delegate is shared from the static table, not copied, so
                    // every trigger for the same condition runs the same function.
                    return new ActivadorEstadoIndicador()
                    {
                        Equipo = Equipo,
                        Condicion = Condicion,
                        CalculoCondicion = D.Calculo
                    };
                }
                else
                {
                    // Rejected triggers are logged as errors and return null; callers must check
                    // for null before using the result.
                    Logger.Log(NivelesLog.Error, "No es posible aplicar la condición de activación '" + Condicion + "' a un equipo de modelo " + Equipo.Modelo.IdModelo.ToString());
                }
            }
            else
            {
                // An unknown name falls through to the same null return as an unsupported model,
                // so callers cannot tell the two apart except from the log.
                Logger.Log(NivelesLog.Error, "No se reconoce la condición de activación '" + Condicion + "'");
            }

            return null;
        }

        /// <summary>
        /// Obtiene el nombre traducido de una condición definida por su nombre enb BD
        /// </summary>
        /// <param name="NombreDB">Nombre usado en BD</param>
        /// <returns>Nombre traducido, o "(Error)"</returns>
        public static string NombreCondicionTraducido(string NombreDB)
        {
            // Unknown names give "(Error)" rather than throwing, so a bad name from the database
            // still shows in the panel; a null name throws.
            return CondicionesPosibles.ContainsKey(NombreDB) ? CondicionesPosibles[NombreDB].NombreTraducido : "(Error)";
        }

        /// <summary>
        /// Obtiene el nombre traducido de un estado de indicador
        /// </summary>
        /// <param name="NombreBD">Nombre del estado en la BD</param>
        /// <returns>Nombre traducido, o ?</returns>
        public static string NombreEstadoIndicadorTraducido(string NombreBD)
        {
            // The state name is compared in upper case, so "activo", "Activo" and "ACTIVO" all
            // match; a null name throws. ToUpper uses the current culture, so under a Turkish
            // culture "error" does not become "ERROR".
            switch (NombreBD.ToUpper())
            {
                case "ACTIVO":
                    return TextosSinoptico.txtEstadoIndicadorActivo;
                case "REPOSO":
                    return TextosSinoptico.txtEstadoIndicadorReposo;
                case "ERROR":
                    return TextosSinoptico.txtEstadoIndicadorError;
            }
            // Any unrecognised state name is shown as "?" instead of failing.
            return "?";
        }
    }
}
