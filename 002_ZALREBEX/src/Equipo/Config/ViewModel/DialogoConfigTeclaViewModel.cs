using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo de una tecla del servidor de mandos. El código no dice cómo guarda el
    /// fichero remote_server sus teclas, así que el diálogo sólo se abre y se cierra (ver README)
    /// </summary>
    public class DialogoConfigTeclaViewModel : DialogoConfigBaseViewModel
    {
        public override string LogId { get; } = "DiagCfgTecla";
    }
}
