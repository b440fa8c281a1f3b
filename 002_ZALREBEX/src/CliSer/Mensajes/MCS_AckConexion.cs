/*
 * Reply to a connection request: EsRespuesta is true, and ConexionAceptada plus MotivoDenegacion
 * travel in the XML body.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_AckConexion : MsgCliSrv {
        public override bool EsRespuesta {
            get {
                return true;
            }
        }        
        /// <summary>
        /// Ninguno is the enum's zero value, so a reason left unset is sent as Ninguno.
        /// </summary>
        public enum MotivosDenegacion  {
            Ninguno,
            LimiteAlcanzado,            
            ClienteNoAutorizado,
            UsuarioNoAutorizado,
            ClienteOUsuarioVacios
        }

        public bool ConexionAceptada { get; set; }
        public MotivosDenegacion MotivoDenegacion { get; set; }
    }
}
