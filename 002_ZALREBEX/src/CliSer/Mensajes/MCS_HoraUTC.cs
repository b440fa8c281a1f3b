/*
 * Pairs a request for a device's UTC time with its reply: MCS_GetHoraUTC names MCS_RtaHoraUTC as
 * its answer type and owns a per-instance semaphore starting at zero, maximum one.
 */
using System;
using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_GetHoraUTC:MsgCliSrvEquipo {
        public override bool EsperarRespuesta {
            get { return true; }
        }
        public override SemaphoreSlim RespuestaRecibida { get; } = new SemaphoreSlim(0, 1);

        public override Type TipoRespuesta {
            get { return typeof(MCS_RtaHoraUTC); }
        }
    }
    public class MCS_RtaHoraUTC : MsgCliSrvEquipo {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }
        public DateTime Hora { get; set; }
    }
}
