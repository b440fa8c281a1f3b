/*
 * Carries a Servicio name string to a device by serial number.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_PararServicio : MsgCliSrvEquipo {
        public string Servicio { get; set; }
    }
}
