/*
 * Connection request in which a client names itself and its user and gives a start DateTime.
 */
using System;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_Conexion : MsgCliSrv {
        public string NombreCliente { get; set; }
        public string Usuario { get; set; }
        public DateTime Inicio { get; set; }
    }
}
