using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Equipo;
using System.Collections.Generic;
using System.Linq;

namespace ZALREBEX.Sinoptico.Interaccion.Estados
{
    //-------------------------------------------------------------------------------
    /// <summary>
    /// Clase para calcular el estado de un indicador
    /// </summary>
    public class CalculadorEstadoIndicador
    {
        //-------------------------------------------------------------------------------
        // Secciones de activadores por estado
        private class ListaActivadoresEstado
        {
            public string Estado;
            public int Prioridad;
            public List<ActivadorEstadoIndicador> Activadores = new List<ActivadorEstadoIndicador>();
        }

        public Indicador Indicador { get; private set; }
        private List<ListaActivadoresEstado> ListasActivadores = new List<ListaActivadoresEstado>();
        //-------------------------------------------------------------------------------
        public CalculadorEstadoIndicador(Indicador I,List<DatosActivadorSinopticoBD> Enlaces, List<EquipoBase> Equipos)
        {
            Indicador = I;
            // Buscamos las condiciones de cálculo
            // de estado del indicador
            List<DatosActivadorSinopticoBD> ListaEnlaces = Enlaces.FindAll(E => E.IdIndicador == Indicador.Identificador);
            // States are upper-cased before grouping, so "Activo" and "ACTIVO" from the database
            // fall into one list.
            var Estados = ListaEnlaces.Select(E => E.EstadoIndicador.ToUpper()).Distinct().ToList();
            foreach (var Es in Estados)
            {
                // Only "ACTIVO" gets priority 0 and "REPOSO" priority -1. Every other state name,
                // whatever it is, gets priority 1 and is later shown as Error.
                ListaActivadoresEstado L = new ListaActivadoresEstado()
                {
                    Estado = Es,
                    Prioridad = (Es == "ACTIVO" ? 0 : (Es == "REPOSO" ? -1 : 1)),
                    Activadores = CreaActivadores(Equipos, ListaEnlaces.FindAll(E => E.EstadoIndicador.ToUpper() == Es))
                };
                // A state whose links all lack a device or a valid condition still gets a list,
                // but an empty one, so it never activates.
                ListasActivadores.Add(L);
            }
            // ordenamos los activadores por prioridad
            ListasActivadores = ListasActivadores.OrderByDescending(L => L.Prioridad).ToList();

        }
        //-------------------------------------------------------------------------------
        private List<ActivadorEstadoIndicador> CreaActivadores(List<EquipoBase> Equipos, List<DatosActivadorSinopticoBD> EnlacesEstado)
        {
            // Links whose device serial number is not among the given devices are logged and
            // skipped. Links where CreaActivador returns null are dropped silently.
            List<ActivadorEstadoIndicador> A = new List<ActivadorEstadoIndicador>();
            foreach (var Enlace in EnlacesEstado)
            {
                // buscamos el equipo
                var Equipo = Equipos.Find(E => E.NúmeroSerie == Enlace.NumeroSerieEquipo);
                if (Equipo != null)
                {
                    var Activador = ActivadorEstadoIndicador.CreaActivador(Equipo, Enlace.CondicionActivacion);
                    if (Activador != null)
                        A.Add(Activador);
                }
                else
                    Log.Logger.Log(Log.NivelesLog.Error, $"No se encuentra el equipo con número de serie {Enlace.NumeroSerieEquipo}");
            }
            // May be empty. An empty list never puts the indicator into that state.
            return A;
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Actualiza el estado del indicador (Indicador.Estado)
        /// según la evaluación de las condiciones
        /// </summary>
        public void ActualizaEstadoIndicador()
        {
            // hay que evaluar cada condición para averiguar 
            // en qué estado debe estar el indicador
            foreach (var L in ListasActivadores)
            {
                // The lists are ordered by descending priority, so error lists come first and REPOSO lists last.
                // When an error condition and an active condition hold at once, the indicator
                // shows Error.
                foreach (var Ac in L.Activadores)
                {
                    if (Ac.Activo)
                    {
                        // alguno de los activadores del estado L está activo, 
                        // ponemos el indicador en el estado dicho en la lista
                        if (L.Estado.ToUpper() == "ACTIVO")
                            Indicador.Estado = EstadosIndicador.Activo;
                        else if (L.Estado.ToUpper() == "REPOSO")
                            Indicador.Estado = EstadosIndicador.Reposo;
                        else
                            Indicador.Estado = EstadosIndicador.Error;
                        // The first active trigger decides the state, and the remaining lists are
                        // not evaluated.
                        return;
                    }
                }
            }
            // no se activó ninguna condición de estado, 
            // ponemos el indicador en reposo
            Indicador.Estado = EstadosIndicador.Reposo;

        }
        //-------------------------------------------------------------------------------
    }
}
