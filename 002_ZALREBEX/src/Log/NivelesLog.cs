/*
 * Log severity levels, the field separator choice, and the log identity interface and delegates.
 */
namespace ZALREBEX.Log
{
    public enum NivelesLog
    {
        Desconocido = -1,
        InfraLowDebug=0,
        LowDebug=1,
        Debug = 2,
        Info=3,
        Warning = 4,
        Error = 5,
        /// <summary>
        /// The jump to 99 and 100 places these two above Error in any numeric comparison.
        /// </summary>
        Aplicacion = 99,
        Encabezamiento=100
    }


    public enum FormasSeparación
    {
        Tabulador,
        Coma
    }

    public interface ILoggerable
    {
        string LogId { get; }
    }

    public delegate void OnLogStaticEventHandler(NivelesLog Nivel, string Mensaje);
    public delegate void OnLogEventHandler(object Sender, NivelesLog Nivel, string Mensaje);

}
