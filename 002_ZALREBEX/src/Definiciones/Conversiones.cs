/*
 * Converts between the program's enums and two kinds of text: fixed protocol words such as CLIENT,
 * GENVOL or LOW_LEVEL, and display texts read from the TextosConversiones and TextosEquipo
 * resources. Most enums have a parse method, a ToString-style method returning the fixed word, and
 * a method returning the display text; some also map a display text back to the enum. Parsers
 * upper-case their input and fall back to an unknown value, except the volume parser, which falls
 * back to General. The methods share no state and can be called in any order.
 */
using ZALREBEX.Properties;

namespace ZALREBEX.Definiciones
{
    public static class Conversiones
    {
        /// <summary>
        /// Matching is case-insensitive because the input is upper-cased first, so "client",
        /// "Client" and "CLIENT" all give Cliente; a null argument throws NullReferenceException
        /// from ToUpper.
        /// </summary>
        public static ModosTrabajo ParseModoTrabajo(string Modo)
        {
            switch (Modo.ToUpper())
            {
                case "CLIENT":
                    return ModosTrabajo.Cliente;
                case "SERVER":
                    return ModosTrabajo.Servidor;
                case "PBX":
                    return ModosTrabajo.PBX;
                case "CONSOLE":
                    return ModosTrabajo.Consola;
                case "REMOTE":
                    return ModosTrabajo.Mando;
                // Any other word, including an empty string, gives Desconocido rather than an
                // exception.
                default:
                    return ModosTrabajo.Desconocido;
            }
        }

        /// <summary>
        /// Inverse of ParseModoTrabajo: each known mode returns the exact word that parser accepts,
        /// so a mode survives a round trip through text.
        /// </summary>
        public static string ModoTrabajoToString(ModosTrabajo M)
        {
            switch (M)
            {
                case ModosTrabajo.Cliente:
                    return "CLIENT";
                case ModosTrabajo.Servidor:
                    return "SERVER";
                case ModosTrabajo.PBX:
                    return "PBX";
                case ModosTrabajo.Consola:
                    return "CONSOLE";
                case ModosTrabajo.Mando:
                    return "REMOTE";
                case ModosTrabajo.Desconocido:
                // Desconocido and any value outside the enum give "¿?", which ParseModoTrabajo
                // maps back to Desconocido.
                default:
                    return "¿?";
            }
        }

        /// <summary>
        /// Returns the display text for a mode from TextosConversiones, so the result follows the
        /// resource culture in use; ModoTrabajoDeTraducción reverses it.
        /// </summary>
        public static string ModoTrabajoTraducido(ModosTrabajo M)
        {
            switch (M)
            {
                case ModosTrabajo.Cliente:
                    return TextosConversiones.ModoCliente;
                case ModosTrabajo.Servidor:
                    return TextosConversiones.ModoServidor;
                case ModosTrabajo.PBX:
                    return TextosConversiones.ModoPBX;
                case ModosTrabajo.Consola:
                    return TextosConversiones.ModoConsola;
                case ModosTrabajo.Mando:
                    return TextosConversiones.ModoMando;
                case ModosTrabajo.Desconocido:
                default:
                    return TextosConversiones.ModoDesconocido;
            }
        }

        /// <summary>
        /// Reverses ModoTrabajoTraducido by comparing the argument against each resource text in
        /// turn with ordinal, case-sensitive string equality, so it only recognises text produced
        /// under the same resource culture.
        /// </summary>
        public static ModosTrabajo ModoTrabajoDeTraducción(string ModoTrabajoTraducido)
        {
            if (ModoTrabajoTraducido == TextosConversiones.ModoCliente)
            {
                return ModosTrabajo.Cliente;
            }
            if (ModoTrabajoTraducido == TextosConversiones.ModoServidor)
            {
                return ModosTrabajo.Servidor;
            }
            if (ModoTrabajoTraducido == TextosConversiones.ModoPBX)
            {
                return ModosTrabajo.PBX;
            }
            if (ModoTrabajoTraducido == TextosConversiones.ModoConsola)
            {
                return ModosTrabajo.Consola;
            }
            if (ModoTrabajoTraducido == TextosConversiones.ModoMando)
            {
                return ModosTrabajo.Mando;
            }
            // Reached for ModoDesconocido's own text, null and anything that matches none of the
            // five texts.
            return ModosTrabajo.Desconocido;
        }

        /// <summary>
        /// Case-insensitive like the other parsers: "low_level" becomes LOW_LEVEL and maps to
        /// LowLevel; unmatched words give Desconocido and null throws.
        /// </summary>
        public static EstadosSpeaker160X ParseEstadoSpeaker160X(string Estado)
        {
            switch (Estado.ToUpper())
            {
                case "OK":
                    return EstadosSpeaker160X.Ok;
                case "ERROR":
                    return EstadosSpeaker160X.Error;
                case "LOW_LEVEL":
                    return EstadosSpeaker160X.LowLevel;
                default:
                    return EstadosSpeaker160X.Desconocido;
            }
        }

        /// <summary>
        /// The accepted words contain spaces, so "Impedance Error" matches only with the single
        /// space and no trimming; "IMPEDANCE ERROR" gives Error, and anything unmatched gives
        /// Desconocido.
        /// </summary>
        public static EstadosLinea136X ParseaEstadoLinea136X(string Estado)
        {
            switch (Estado.ToUpper())
            {
                case "OK":
                    return EstadosLinea136X.Ok;
                case "IMPEDANCE ERROR":
                    return EstadosLinea136X.Error;
                case "NOT CALIBRATED":
                    return EstadosLinea136X.NoCalibrado;
                case "NOT APPLICABLE":
                    return EstadosLinea136X.NoAplicable;
                default:
                    return EstadosLinea136X.Desconocido;
            }
        }

        /// <summary>
        /// Returns the same words ParseEstadoSpeaker160X accepts, so known states round-trip;
        /// Desconocido and out-of-range values give "¿?".
        /// </summary>
        public static string EstadoSpeaker160XToString(EstadosSpeaker160X Estado)
        {
            switch (Estado)
            {
                case EstadosSpeaker160X.Ok:
                    return "OK";
                case EstadosSpeaker160X.Error:
                    return "ERROR";
                case EstadosSpeaker160X.LowLevel:
                    return "LOW_LEVEL";
                case EstadosSpeaker160X.Desconocido:
                default:
                    return "¿?";
            }
        }

        /// <summary>
        /// Display text for a speaker state; unmatched values fall to the resource text for the
        /// unknown state.
        /// </summary>
        public static string EstadoSpeaker160XTraducido(EstadosSpeaker160X Estado)
        {
            switch (Estado)
            {
                case EstadosSpeaker160X.Ok:
                    return TextosConversiones.EstadoSpeaker160X_OK;
                case EstadosSpeaker160X.Error:
                    return TextosConversiones.EstadoSpeaker160X_Error;
                case EstadosSpeaker160X.LowLevel:
                    return TextosConversiones.EstadoSpeaker160X_LowLevel;
                case EstadosSpeaker160X.Desconocido:
                default:
                    return TextosConversiones.EstadosSpeaker160X_Desconocido;
            }
        }

        /// <summary>
        /// Expects names ending in VOL, compared after upper-casing: "playerVol" becomes PLAYERVOL
        /// and gives Player, "VoIPMulti7Vol" gives VoIPMulti7.
        /// </summary>
        public static NombresVolumen ToNombreVolumen(string Nombre)
        {
            switch (Nombre.ToUpper())
            {
                case "GENVOL":
                    return NombresVolumen.General;
                case "PLAYERVOL":
                    return NombresVolumen.Player;
                case "AIRPLAYVOL":
                    return NombresVolumen.Airplay;
                case "AUDIOLINKCLIENTVOL":
                    return NombresVolumen.AudioLinkclient;
                case "VOIPSIPVOL":
                    return NombresVolumen.VoIPSIP;
                case "ANALOGINPUTVOL":
                    return NombresVolumen.AnalogInput;
                case "VOIPMULTI1VOL":
                    return NombresVolumen.VoIPMulti1;
                case "VOIPMULTI2VOL":
                    return NombresVolumen.VoIPMulti2;
                case "VOIPMULTI3VOL":
                    return NombresVolumen.VoIPMulti3;
                case "VOIPMULTI4VOL":
                    return NombresVolumen.VoIPMulti4;
                case "VOIPMULTI5VOL":
                    return NombresVolumen.VoIPMulti5;
                case "VOIPMULTI6VOL":
                    return NombresVolumen.VoIPMulti6;
                case "VOIPMULTI7VOL":
                    return NombresVolumen.VoIPMulti7;
                case "VOIPMULTI8VOL":
                    return NombresVolumen.VoIPMulti8;
                case "VOIPMULTI9VOL":
                    return NombresVolumen.VoIPMulti9;
                case "VOIPMULTI10VOL":
                    return NombresVolumen.VoIPMulti10;
                case "SCHEDULERVOL":
                    return NombresVolumen.Scheduler;
                case "PAGINGVOL":
                    return NombresVolumen.Paging;
                case "ICECASTVOL":
                    return NombresVolumen.Icecast;
                case "BLUETOOTHVOL":
                    return NombresVolumen.Bluetooth;
                // Unknown names give General, not Desconocido, so a caller cannot tell an
                // unmatched name from GENVOL by the result alone.
                default:
                    return NombresVolumen.General;
            }
        }

        /// <summary>
        /// Returns a short name without the VOL suffix and with mixed case, for example Player
        /// gives "player" and General gives "Gen"; these strings are not the forms ToNombreVolumen
        /// matches.
        /// </summary>
        public static string NombreVolumenToString(NombresVolumen Nombre)
        {
            switch (Nombre)
            {
                case NombresVolumen.General:
                    return "Gen";
                case NombresVolumen.Player:
                    return "player";
                case NombresVolumen.Airplay:
                    return "airplay";
                case NombresVolumen.AnalogInput:
                    return "analogInput";
                case NombresVolumen.AudioLinkclient:
                    return "audiolinkClient";
                case NombresVolumen.VoIPSIP:
                    return "VoIPSIP";
                case NombresVolumen.VoIPMulti1:
                    return "VoIPMulti1";
                case NombresVolumen.VoIPMulti2:
                    return "VoIPMulti2";
                case NombresVolumen.VoIPMulti3:
                    return "VoIPMulti3";
                case NombresVolumen.VoIPMulti4:
                    return "VoIPMulti4";
                case NombresVolumen.VoIPMulti5:
                    return "VoIPMulti5";
                case NombresVolumen.VoIPMulti6:
                    return "VoIPMulti6";
                case NombresVolumen.VoIPMulti7:
                    return "VoIPMulti7";
                case NombresVolumen.VoIPMulti8:
                    return "VoIPMulti8";
                case NombresVolumen.VoIPMulti9:
                    return "VoIPMulti9";
                case NombresVolumen.VoIPMulti10:
                    return "VoIPMulti10";
                case NombresVolumen.Scheduler:
                    return "scheduler";
                case NombresVolumen.Paging:
                    return "paging";
                case NombresVolumen.Icecast:
                    return "icecast";
                case NombresVolumen.Bluetooth:
                    return "bluetooth";
                // Desconocido and any other unmatched value give null, so callers that concatenate
                // or compare the result must handle null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the display title for a volume channel from TextosEquipo; the ten VoIPMulti
        /// channels share one format text and differ only by their number.
        /// </summary>
        public static string NombreVolumenTraducido(NombresVolumen Volumen)
        {
            // Starts empty so that a value with no case, such as Desconocido, returns an empty
            // string rather than null.
            string TituloVolumen = "";
            switch (Volumen)
            {
                case NombresVolumen.General:
                    TituloVolumen = TextosEquipo.ctrlVolGeneral;
                    break;
                case NombresVolumen.Airplay:
                    TituloVolumen = TextosEquipo.SrvAirPlay;
                    break;
                case NombresVolumen.AnalogInput:
                    TituloVolumen = TextosEquipo.SrvAnalogInput;
                    break;
                case NombresVolumen.AudioLinkclient:
                    TituloVolumen = TextosEquipo.SrvAudioLinkClient;
                    break;
                case NombresVolumen.Player:
                    TituloVolumen = TextosEquipo.SrvPlayer;
                    break;
                case NombresVolumen.Scheduler:
                    TituloVolumen = TextosEquipo.SrvScheduler;
                    break;
                case NombresVolumen.VoIPMulti1:
                case NombresVolumen.VoIPMulti2:
                case NombresVolumen.VoIPMulti3:
                case NombresVolumen.VoIPMulti4:
                case NombresVolumen.VoIPMulti5:
                case NombresVolumen.VoIPMulti6:
                case NombresVolumen.VoIPMulti7:
                case NombresVolumen.VoIPMulti8:
                case NombresVolumen.VoIPMulti9:
                case NombresVolumen.VoIPMulti10:
                    // Derives the channel number from the enum's integer value, assuming
                    // VoIPMulti1 to VoIPMulti10 are consecutive: for VoIPMulti4, Index is
                    // (VoIPMulti1 + 3) - VoIPMulti1 + 1 = 4, which is passed to the format text.
                    int Index = (int)Volumen - (int)NombresVolumen.VoIPMulti1 + 1;
                    TituloVolumen = string.Format(TextosEquipo.ctrlVolVoIPMulti_x, Index);
                    break;
                case NombresVolumen.VoIPSIP:
                    TituloVolumen = TextosEquipo.SrvVoIPSIP;
                    break;
                case NombresVolumen.Paging:
                    TituloVolumen = TextosEquipo.SrvPaging;
                    break;
                case NombresVolumen.Icecast:
                    TituloVolumen = TextosEquipo.SrvIcecast;
                    break;
                case NombresVolumen.Bluetooth:
                    TituloVolumen = TextosEquipo.SrvBluetooth;
                    break;
            }
            return TituloVolumen;
        }

        /// <summary>
        /// Reverses NombreVolumenTraducido with ordinal equality, checking the fixed titles first,
        /// so if a fixed title ever equals a formatted VoIPMulti title the fixed channel wins.
        /// </summary>
        public static NombresVolumen FromNombreVolumenTraducido(string NombreTraducido)
        {
            if (NombreTraducido == TextosEquipo.ctrlVolGeneral)
            {
                return NombresVolumen.General;
            }
            if (NombreTraducido == TextosEquipo.SrvAirPlay)
            {
                return NombresVolumen.Airplay;
            }
            if (NombreTraducido == TextosEquipo.SrvAnalogInput)
            {
                return NombresVolumen.AnalogInput;
            }
            if (NombreTraducido == TextosEquipo.SrvAudioLinkClient)
            {
                return NombresVolumen.AudioLinkclient;
            }
            if (NombreTraducido == TextosEquipo.SrvPlayer)
            {
                return NombresVolumen.Player;
            }
            if (NombreTraducido == TextosEquipo.SrvScheduler)
            {
                return NombresVolumen.Scheduler;
            }
            if (NombreTraducido == TextosEquipo.SrvVoIPSIP)
            {
                return NombresVolumen.VoIPSIP;
            }
            if (NombreTraducido == TextosEquipo.SrvPaging)
            {
                return NombresVolumen.Paging;
            }
            if (NombreTraducido == TextosEquipo.SrvIcecast)
            {
                return NombresVolumen.Icecast;
            }
            if (NombreTraducido == TextosEquipo.SrvBluetooth)
            {
                return NombresVolumen.Bluetooth;
            }

            // Rebuilds each of the ten VoIPMulti titles with the same format text and number
            // NombreVolumenTraducido uses, so a match happens only when both sides were formatted
            // under the same culture and resource.
            for (int i = 1; i <= 10; i++)
            {
                if (NombreTraducido == string.Format(TextosEquipo.ctrlVolVoIPMulti_x, i))
                {
                    // Adds i - 1 to VoIPMulti1 using the same consecutive-value assumption as
                    // NombreVolumenTraducido: i = 4 gives VoIPMulti1 + 3, that is VoIPMulti4.
                    return NombresVolumen.VoIPMulti1 + (i - 1);
                }
            }
            // Unlike ToNombreVolumen, an unmatched title here gives Desconocido.
            return NombresVolumen.Desconocido;
        }

        /// <summary>
        /// Null and empty both return the DirIpVacía resource text, so the result is never null or
        /// empty as long as that text isn't.
        /// </summary>
        public static string DirIpOVacía(string DirIp)
        {
            if (!string.IsNullOrEmpty(DirIp))
            {
                return DirIp;
            }
            else
            {
                return TextosConversiones.DirIpVacía;
            }
        }

        /// <summary>
        /// Same rule as DirIpOVacía for names: null or empty returns the NombreVacío resource text,
        /// and any other string, including whitespace, is returned unchanged.
        /// </summary>
        public static string NombreOVacío(string Nombre)
        {
            if (!string.IsNullOrEmpty(Nombre))
            {
                return Nombre;
            }
            else
            {
                return TextosConversiones.NombreVacío;
            }
        }

        /// <summary>
        /// Upper-cases before matching, so the mixed-case words from NivelAccesoToString parse
        /// back: "Admin" becomes ADMIN and gives Admin; null throws and unmatched text gives
        /// Desconocido.
        /// </summary>
        public static NivelesAcceso StringToNivelAcceso(string Nivel)
        {
            switch (Nivel.ToUpper())
            {
                case "ADMIN":
                    return NivelesAcceso.Admin;
                case "USUARIO":
                    return NivelesAcceso.Usuario;
                case "DESARROLLADOR":
                    return NivelesAcceso.Desarrollador;
                default:
                    return NivelesAcceso.Desconocido;
            }
        }

        /// <summary>
        /// Produces mixed-case words that StringToNivelAcceso accepts after upper-casing; any other
        /// value, including Desconocido, returns "Desconocido", which parses back to Desconocido.
        /// </summary>
        public static string NivelAccesoToString(NivelesAcceso Nivel)
        {
            switch (Nivel)
            {
                case NivelesAcceso.Admin:
                    return "Admin";
                case NivelesAcceso.Usuario:
                    return "Usuario";
                case NivelesAcceso.Desarrollador:
                    return "Desarrollador";
                default:
                    return "Desconocido";
            }
        }
    }
}
