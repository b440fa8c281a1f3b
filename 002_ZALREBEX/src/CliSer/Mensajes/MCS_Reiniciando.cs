/*
 * Device message with no own fields; only base data travels.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_Reiniciando: MsgCliSrvEquipo {
    }
}
