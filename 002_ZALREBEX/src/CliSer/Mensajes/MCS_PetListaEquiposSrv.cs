using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    /// <summary>
    /// Request that waits for an answer; each read of RespuestaRecibida returns a new semaphore.
    /// </summary>
    public class MCS_PetListaEquiposSrv : MsgCliSrv {
        public override bool EsperarRespuesta {
            get { return true; }
        }

        public override SemaphoreSlim RespuestaRecibida {
            get { return new SemaphoreSlim(0, 1); }
        }
    }
}
