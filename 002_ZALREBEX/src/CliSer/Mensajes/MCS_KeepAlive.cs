/*
 * Carries only the base Id; it is not addressed to any device.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_KeepAlive:MsgCliSrv {
    }
}
