/*
 * Shared enumerations and error delegates used across the application. Members without explicit
 * values are numbered from 0 in declaration order, so reordering or inserting members changes any
 * value stored or compared as a number.
 */
namespace ZALREBEX.Definiciones
{
    /// <summary>
    /// Mod_Desconocido is 0, so a default or unset field of this type reads as unknown.
    /// </summary>
    public enum IdsModelo
    {
        Mod_Desconocido,
        Mod_1111,
        Mod_1113,
        Mod_10205,
        Mod_1211,
        Mod_1601,
        Mod_1602,
        Mod_136X,
        Mod_1370,
        Mod_1603,
        Mod_1604,
        Mod_10206,
        Mod_1212
    }

    public enum ModosTrabajo
    {
        Desconocido,
        Cliente,
        Servidor,
        PBX,
        Consola,
        Mando
    }

    public enum NombresVolumen
    {
        General,
        Player,
        Airplay,
        AnalogInput,
        AudioLinkclient,
        VoIPSIP,
        VoIPMulti1,
        VoIPMulti2,
        VoIPMulti3,
        VoIPMulti4,
        VoIPMulti5,
        VoIPMulti6,
        VoIPMulti7,
        VoIPMulti8,
        VoIPMulti9,
        VoIPMulti10,
        Scheduler,
        Paging,
        Ninguno,
        Icecast,
        Bluetooth,
        Desconocido
    }

    public enum EstadosLinea136X
    {
        Desconocido,
        NoAplicable,
        Ok,
        Error,
        NoCalibrado
    }

    public enum EstadosSpeaker160X
    {
        Desconocido,
        Ok,
        Error,
        LowLevel
    }

    public enum NivelesAlarma
    {
        Desconocido,
        SinAlarma,
        Warning,
        Error
    }


    public enum ProtocolosComunicacion
    {
        Desconocido,
        JsonRPC,
        UDP,
        SimuladoJSON,
        SimuladoUDP
    }

/// <summary>
/// Mínimo nivel de acceso necesario
/// </summary>
    public enum NivelesAcceso
    {
        /// <summary>
        /// Explicit values order the levels: Usuario 0, Admin 1, Desarrollador 2. This lets a
        /// minimum level be checked with a numeric comparison, and Desconocido at -1 falls below
        /// every real level.
        /// </summary>
        Desconocido = -1,
        Usuario = 0,
        Admin,
        Desarrollador
    }

    public enum TiposAplicacion
    {
        Deconocido,
        Lite,
        ProVieja,
        ProClient,
        ProServer,
        RemoteEventSender
    }

    public enum TiposIO
    {
        /// <summary>
        /// Numbered from ZONE = 0: the output kinds take 1 to 10 (OUT_1 is 3, OUT_8 is 10), and the
        /// inputs take 11 to 20 (IN_1 is 13, IN_8 is 20).
        /// </summary>
        ZONE,
        RELAY_OUT,
        PIN_OUT,
        OUT_1,
        OUT_2,
        OUT_3,
        OUT_4,
        OUT_5,
        OUT_6,
        OUT_7,
        OUT_8,
        RELAY_IN,
        PIN_IN,
        IN_1,
        IN_2,
        IN_3,
        IN_4,
        IN_5,
        IN_6,
        IN_7,
        IN_8
    }

    public enum CodecsSoportados 
    {
        G711A,
        L16
    }

    /// <summary>
    /// One handler takes the sender; the static variant omits it.
    /// </summary>
    public delegate void OnErrorEventHandler(object sender, string MensajeError);
    public delegate void OnErrorStaticEventHandler(string MensajeError);
}
