/*
 * Device message that sets output Salida; Accion and Tiempo travel as free strings, not validated
 * here.
 */
using ZALREBEX.Definiciones;


namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_CambiarSalida : MsgCliSrvEquipo {
        public TiposIO Salida { get; set; }
        public bool Estado { get; set; }
        public string Accion { get; set; }  // "A"ctivar, "D"esactivar, "T"odas activas por (tiempo)
        public string Tiempo { get; set; }
    }
}
