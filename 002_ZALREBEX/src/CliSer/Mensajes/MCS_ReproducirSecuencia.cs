/*
 * Carries one SecuenciaAviso object, which must itself be XML-serializable.
 */
using ZALREBEX.Definiciones;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_ReproducirSecuencia : MsgCliSrvEquipo {
        public SecuenciaAviso Secuencia { get; set; }
    }
}
