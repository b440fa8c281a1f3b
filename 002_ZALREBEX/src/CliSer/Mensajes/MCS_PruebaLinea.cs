/*
 * Device message whose UmbralDecision is sent as -1 unless set.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_PruebaLinea : MsgCliSrvEquipo {
        public int UmbralDecision { get; set; } = -1;
    }
}
