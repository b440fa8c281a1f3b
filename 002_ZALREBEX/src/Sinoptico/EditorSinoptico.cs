/*
 * Display states and logical states for a diagram indicator.
 */
namespace ZALREBEX.Sinoptico
{
    public enum EstadosVisualizacion
    {
        SegunEstado,
        Resaltado,
        Seleccionado,
        Creando
    }

    public enum EstadosIndicador
    {
        Desconocido,
        Editando,
        Reposo,
        Activo,
        Error
    }

}
