/*
 * Enumerates the kinds of service a device runs and the states a service can report.
 */
namespace ZALREBEX.Equipo
{
    public enum TiposServicio
    {
        Supervisor,
        Mixer,
        Player,
        AudiolinkClient,
        VoIPSIP,
        VoIPMulti,
        Airplay,
        Scheduler,
        AnalogInput,
        Consola,
        Paging,
        PBX,
        Icecast,
        Bluetooth,
        RemoteServer,
        RemoteClient,
        /// <summary>
        /// Desconocido is declared last, so the zero and default value of this enum is Supervisor,
        /// not unknown.
        /// </summary>
        Desconocido
    }

    public enum EstadosServicio
    {
        Unknown,
        NotRunning,
        NotAvailable,
        Error,
        NotInitialized,
        Initialized,
        Playing,
        Pause,
        Stop,
        Waiting,
        Receiving,
        FadingOut,
        FadingIn,
        IncomingCall,
        SendingAnswer,
        Talking
    }
}
