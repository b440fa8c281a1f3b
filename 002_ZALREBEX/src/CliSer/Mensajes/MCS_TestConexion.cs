using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    /// <summary>
    /// Waits for an answer; like the other requests, RespuestaRecibida is one semaphore for the
    /// whole request.
    /// </summary>
    public class MCS_TestConexion:MsgCliSrv {
        public override bool EsperarRespuesta {
            get { return true; }
        }
        public override SemaphoreSlim RespuestaRecibida { get; } = new SemaphoreSlim(0, 1);
    }
    public class MCS_ResTestConexion : MsgCliSrv {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }
    }
}
