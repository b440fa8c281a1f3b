/*
 * Carries a file name and integer Prioridad for the device.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_ReproducirFichero : MsgCliSrvEquipo {
        public string NombreFichero { get; set; }
        public int Prioridad { get; set; }
    }
}
