/*
 * Carries a Direccion string for the addressed device.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_ReproducirEmisora : MsgCliSrvEquipo {
        public string Direccion { get; set; }
    }
}
