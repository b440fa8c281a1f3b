/*
 * Carries a Servicio name string for the addressed device.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_ReiniciarServicio : MsgCliSrvEquipo {
        public string Servicio { get; set; } 
    }
}
