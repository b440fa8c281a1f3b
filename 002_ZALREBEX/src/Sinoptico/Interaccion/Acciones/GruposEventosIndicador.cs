using System.Collections.Generic;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    /// <summary>
    /// Grupos de eventos de indicadores para usar por las acciones
    /// </summary>
    public static class GruposEventosIndicador
    {
        /// <summary>
        /// This is a single shared list instance used as the default for every DefAccionIndicador,
        /// so any change to it affects all of them.
        /// </summary>
        public static List<TiposEventosIndicador> Todos { get; } = new List<TiposEventosIndicador>() { TiposEventosIndicador.Clic, TiposEventosIndicador.DobleClic };
    }
}
