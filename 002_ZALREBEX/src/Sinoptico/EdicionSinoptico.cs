/*
 * Options for the diagram editor: whether editing is on, with which test state forced, the current
 * edit gesture, and when a selection is shown.
 */
using System.Windows;

namespace ZALREBEX.Sinoptico
{
    public enum ModosEdicion
    {
        Inactiva,
        Activa ,
        ActivaPruebaEstadoReposo,
        ActivaPruebaEstadoActivo,
        ActivaPruebaEstadoError
    }

    public enum AccionesEdicion
    {
        Reposo,
        Creando,
        EditandoVertices,
        MoviendoIndicador,
        MoviendoNombre,
        MoviendoIcono
    }

    public enum ModosMostrarSelección
    {
        Nunca,
        Siempre,
        SoloEnEdición
    }
}
