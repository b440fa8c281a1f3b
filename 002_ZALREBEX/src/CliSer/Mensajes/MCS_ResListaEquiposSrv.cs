/*
 * Reply to the device-list request: EsRespuesta is true and ListaEquipos holds DatosEquipoBD
 * records serialized inside the message XML.
 */
using ZALREBEX.AccesoDatosConfig;
using System.Collections.Generic;

namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_ResListaEquiposSrv : MsgCliSrv {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }
        public List<DatosEquipoBD> ListaEquipos { get; set; }
    }
}
