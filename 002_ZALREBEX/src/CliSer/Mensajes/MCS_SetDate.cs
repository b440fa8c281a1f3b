/*
 * Carries a new UTC DateTime for the addressed device.
 */
using System;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_SetDate : MsgCliSrvEquipo {
        public DateTime NuevaHoraUTC { get; set; }
    }
}
