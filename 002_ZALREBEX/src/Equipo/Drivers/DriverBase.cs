/*
 * Declares the asynchronous contract a device driver exposes over IP. Connection lifecycle events
 * and status properties sit alongside commands for outputs, volume, services, audio playback,
 * zones, date, line calibration and virtual events. The shared string constant sits in its own
 * static class.
 */
using System;
using System.Threading.Tasks;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo.Drivers
{
    static public class Definiciones
    {
        public const string StrNoCambios = "NOCAMBIOS";
    }

    /// <summary>
    /// Offers both synchronous Conecta and asynchronous ConectaAsync, and reports progress through
    /// four events plus the Conectado, Conectando and Enviando properties.
    /// </summary>
    public interface IDriverEquipoIP
    {
        event OnLogEventHandler OnLog;
        event EventHandler OnConectado;
        event EventHandler OnDesconectado;
        event EventHandler OnFalloConexión;

        //-----------------------------

        Task<bool> CambiaSalidaAsync(string NombreSalida, bool Activa);
        /// <summary>
        /// The default TiempoToggle is an empty string, so callers may omit it.
        /// </summary>
        Task<bool> CambiaSalidaAsync(string NombreSalida, string Estado, string TiempoToggle = "");
        Task<bool> CambiaVolumenAsync(string ControlVolumen, int ValorVolumen, bool Salvar);
        Task ConectaAsync();
        void Conecta();
        Task<string> ConsultaEstadoAsync();
        Task<string> ConsultaIOsAsync();
        Task<string> ConsultaVolumenesAsync();
        void Desconecta();
        Task<bool> LeeIOAsync(string NombreIO, bool EstadoAnterior);
        /// <summary>
        /// Nullable, so an implementation can report a third state besides true and false. Callers
        /// must handle null.
        /// </summary>
        bool? Conectado { get; }
        bool Conectando { get; }
        bool ConexionPosible { get; }
        bool Enviando { get; }
        int MiliSegundosTimeout { get; set; }
        Task<bool> ReiniciaEquipoAsync();
        Task ReiniciaServicioAsync(string Servicio);
        Task ParaServicioAsync(string Servicio);
        Task IniciaServicioAsync(string Servicio);
        Task ReproduceMensajeAsync(string NombreFichero, int Prioridad);
        Task ReproduceSecuenciaAsync(SecuenciaAviso Secuencia);
        Task ReproduceEmisoraAsync(string Direccion);
        Task PararAudioAsync(string Servicio);
        Task<bool> ActivaWebPlayerAsync();
        Task<string> UrlManualUsuarioAsync();
        Task<string> ZonasEncontradasAsync();
        Task<string> BuscaZonasConsolaAsync();
        Task<string> LeeZonasConsolaAsync();
        Task EnviaTestAsync();
        Task<DateTime> GetDateUTCAsync();
        Task<bool> SetDateUTCAsync(DateTime HoraUTC);
        Task<string> CalibrarMedidaLinea136XAsync();
        Task<string> BorrarCalibracionMedidaLinea136XAsync();
        /// <summary>
        /// Callers may omit the threshold, which then defaults to -1.
        /// </summary>
        Task TestLineaAltavoces163XAsync(int UmbralTemporal=-1);
        Task<bool> EnviaEventoVirtualAsync(int NumeroEvento);

    }

}
