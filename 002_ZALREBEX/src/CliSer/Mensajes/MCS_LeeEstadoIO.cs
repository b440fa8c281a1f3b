/*
 * Asks a device for the state of one I/O and expects an MCS_RtaEstadoIO, which echoes the IO and
 * returns its boolean Estado.
 */
using ZALREBEX.Definiciones;
using System;
using System.Threading;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_LeeEstadoIO : MsgCliSrvEquipo {
        public TiposIO IO { get; set; }
        public bool EstadoAnterior { get; set; }
        public override bool EsperarRespuesta {
            get { return true; }
        }
        /// <summary>
        /// Count 0, maximum 1: a wait blocks until a single release, and a second release before a
        /// wait throws SemaphoreFullException.
        /// </summary>
        public override SemaphoreSlim RespuestaRecibida { get; } = new SemaphoreSlim(0, 1);

        public override Type TipoRespuesta {
            get { return typeof(MCS_RtaEstadoIO); }
        }
    }
    public class MCS_RtaEstadoIO : MsgCliSrvEquipo {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }
        public TiposIO IO { get; set; }
        public bool Estado { get; set; }
    }
}
