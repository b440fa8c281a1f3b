/*
 * Client message listing serial numbers as strings; not tied to one device.
 */
using System.Collections.Generic;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_SuscrEquiposCli : MsgCliSrv {
        public List<string> ListaNumsSerie { get; set;}
    }
}
