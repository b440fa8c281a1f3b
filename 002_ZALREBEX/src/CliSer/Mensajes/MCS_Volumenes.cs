/*
 * Device message whose volumes travel packed into one string.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_Volumenes : MsgCliSrvEquipo {   
        public string Volumenes { get; set; }
    }
}
