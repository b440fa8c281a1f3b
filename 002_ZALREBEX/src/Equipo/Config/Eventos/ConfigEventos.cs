/*
 * Option sets for configuring device events: activation and deactivation conditions, output
 * location and state, playlist and radio actions, activation logic and event type.
 */
namespace ZALREBEX.Equipo.Config.Eventos
{
    public enum CondicionesActivación
    {
        OPEN,
        CLOSE,
        OPENED,
        CLOSED
    }

    public enum CondicionesDesactivación
    {
        OPEN,
        CLOSE
    }

    public enum UbicacionesSalida
    {
        LOCAL,
        REMOTE
    }

    public enum AccionesPlaylist
    {
        START_PLAYLIST,
        STOP_PLAYING
    }

    public enum EstadosSalida
    {
        ON,
        OFF,
        TOGGLE,
        TEMPO
    }

    public enum AccionesRadio
    {
        START_STATION,
        STOP_PLAYING
    }

    public enum LogicasActivacion
    {
        ONLY_INPUT,
        ONLY_TIME,
        AND,
        OR
    }

    public enum TiposEvento
    {
        /// <summary>
        /// Desconocido is 0, so an unset event type reads as unknown.
        /// </summary>
        Desconocido,
        MESSAGE,
        OUTPUT,
        PLAYLIST,
        I_RADIO,
        COMMAND_VOLUMEN,
        COMMAND_OTRO
    }

}
