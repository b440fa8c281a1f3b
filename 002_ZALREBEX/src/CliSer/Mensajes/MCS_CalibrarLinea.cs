/*
 * Carries no data beyond the base Id and target NumSerieEquipo.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_CalibrarLinea : MsgCliSrvEquipo {
    }
}
