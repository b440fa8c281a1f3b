/*
 * Request that expects a reply of type MCS_RtaUrlManualUsuario, which carries the URL as a string;
 * RespuestaRecibida starts at count zero, so it reads as unanswered until released.
 */
using System;
using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_GetUrlManualUsuario:MsgCliSrvEquipo {
        public override bool EsperarRespuesta {
            get { return true; }
        }
        public override SemaphoreSlim RespuestaRecibida { get; } = new SemaphoreSlim(0, 1);

        public override Type TipoRespuesta {
            get { return typeof(MCS_RtaUrlManualUsuario); }
        }
    }

    public class MCS_RtaUrlManualUsuario:MsgCliSrvEquipo {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }
        public String UrlManualUsuario { get; set; }
    }
}
