using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo de un canal del servidor de mandos. El código no dice cómo guarda el
    /// fichero remote_server sus canales, así que el diálogo sólo se abre y se cierra (ver README)
    /// </summary>
    public class DialogoConfigCanalViewModel : DialogoConfigBaseViewModel
    {
        public override string LogId { get; } = "DiagCfgCanal";
    }
}
