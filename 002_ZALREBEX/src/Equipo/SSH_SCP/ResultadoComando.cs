/*
 * Plain mutable holder for a command string, an integer return code, and response and error text.
 */
namespace ZALREBEX.Equipo.SSH_SCP
{
    public class ResultadoComando
    {
        public string Comando { get; set; }
        public int CodigoRetorno { get; set; }
        public string Respuesta { get; set; }
        public string Error { get; set; }
    }
}
