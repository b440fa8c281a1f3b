/*
 * Device status snapshot: IP as text, three reachability flags, a free-text Estado and a
 * Silenciado flag.
 */
namespace ZALREBEX.CliSer.Mensajes {
    public class MCS_Estado : MsgCliSrvEquipo {
        public string DirIP { get; set; }
        public bool Conectado { get; set; }
        public bool Encontrado { get; set; }
        public bool Accesible { get; set; }
        public string Estado { get; set; }
        public bool Silenciado { get; set; }
    }
}
