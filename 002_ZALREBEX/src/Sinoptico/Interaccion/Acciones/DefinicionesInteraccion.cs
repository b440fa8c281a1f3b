/*
 * Defines indicator action types, the UI events that trigger them, and the callback signature an
 * action receives.
 */
using ZALREBEX.Equipo;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    public enum TiposAccion
    {
        Desconocida,

        AbrirMiniaturaEquipo,
        AbrirwebPlayerEquipo,
        PruebaInternaBocina
    };

    public enum TiposEventosIndicador
    {
        Desconocido,
        Clic,
        DobleClic
    }

    public delegate void CallbackAccionIndicador_del(string Parametro);
}

namespace ZALREBEX.Sinoptico.Interaccion.Estados
{
    /// <summary>
    /// Decides from a device whether an activation condition holds.
    /// </summary>
    public delegate bool CalculoCondicionActivador_Del(EquipoBase E);
}
