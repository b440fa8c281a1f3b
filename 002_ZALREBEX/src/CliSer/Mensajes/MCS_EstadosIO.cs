/*
 * Device message whose I/O states travel packed into one string.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_EstadosIO : MsgCliSrvEquipo {
        public string EstadosIO { get; set; }
    }
}
