using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    /// <summary>
    /// Request that waits for an answer; RespuestaRecibida is one semaphore for the whole request.
    /// </summary>
    public class MCS_PetListaEquiposSrv : MsgCliSrv {
        public override bool EsperarRespuesta {
            get { return true; }
        }

        public override SemaphoreSlim RespuestaRecibida { get; } = new SemaphoreSlim(0, 1);
    }
}
