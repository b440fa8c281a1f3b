/*
 * Device message carrying only an integer event number beyond the base fields.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_EnviaEventoVirtual : MsgCliSrvEquipo {
        public int NumEvento { get; set; }
    }
}
