/*
 * Device status request with a single Recalcular flag.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_PetEstado:MsgCliSrvEquipo {
        public bool Recalcular { get; set; }
    }
}
