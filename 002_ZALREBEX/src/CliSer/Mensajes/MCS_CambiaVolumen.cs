/*
 * Device message carrying a volume name, a double value and a Guardar flag.
 */
using ZALREBEX.Definiciones;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_CambiaVolumen : MsgCliSrvEquipo {
        public NombresVolumen Volumen { get; set; }
        public double Valor { get; set; }
        public bool Guardar { get; set; }
    }
}
