/*
 * Device message whose only own field is a Servicio string.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_PararAudio : MsgCliSrvEquipo {
        public string Servicio { get; set; } 
    }
}
