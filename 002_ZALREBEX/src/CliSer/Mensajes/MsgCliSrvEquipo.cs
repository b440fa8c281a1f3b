/*
 * Adds the target device's serial number to every device-addressed message.
 */
using System;

namespace ZALREBEX.CliSer.Mensajes {
    public abstract class MsgCliSrvEquipo : MsgCliSrv {        
        public String NumSerieEquipo { get; set; }                   
    }
}
