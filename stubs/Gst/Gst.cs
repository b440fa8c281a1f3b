// Sustituto de gstreamer-sharp (espacio de nombres Gst): solo los miembros que llama
// 004_GARDEMEX/src/AudioStreamer.cs, hechos por P/Invoke sobre libgstreamer-1.0 de Debian
// (paquetes libgstreamer1.0-0, gstreamer1.0-plugins-base y gstreamer1.0-plugins-good; nombres de
// Windows en DllImport, que Gst.dll.config lleva a los de Debian en Mono).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gst
{
    internal static class Nativo
    {
        private const string Lib = "gstreamer-1.0-0";

        [DllImport(Lib)] public static extern void gst_init(IntPtr Argc, IntPtr Argv);
        [DllImport(Lib)] public static extern void gst_deinit();
        [DllImport(Lib)] public static extern IntPtr gst_parse_launch(string Descripcion, out IntPtr Error);
        [DllImport(Lib)] public static extern IntPtr gst_pipeline_get_type();
        [DllImport(Lib)] public static extern StateChangeReturn gst_element_set_state(IntPtr Elemento, State Estado);
        [DllImport(Lib)] public static extern IntPtr gst_element_get_bus(IntPtr Elemento);
        [DllImport(Lib)] public static extern bool gst_element_query_position(IntPtr Elemento, Format Formato, out long Valor);
        [DllImport(Lib)] public static extern bool gst_element_query_duration(IntPtr Elemento, Format Formato, out long Valor);
        [DllImport(Lib)] public static extern void gst_bus_add_signal_watch(IntPtr Bus);
        [DllImport(Lib)] public static extern void gst_message_parse_error(IntPtr Mensaje, out IntPtr Error, out IntPtr Depuracion);
        [DllImport(Lib)] public static extern void gst_message_parse_buffering(IntPtr Mensaje, out int Porcentaje);
    }


    public enum State
    {
        Null = 1,
        Ready = 2,
        Paused = 3,
        Playing = 4
    }

    /// <summary>
    /// Only Failure is named here, while gstreamer-sharp also names Success, Async and NoPreroll;
    /// SetState still returns those other values, just as unnamed numbers.
    /// </summary>
    public enum StateChangeReturn
    {
        Failure = 0
    }

    public enum Format
    {
        Time = 3
    }

    [Flags]
    public enum MessageType
    {
        Eos = 1 << 0,
        Error = 1 << 1,
        Buffering = 1 << 5,
        ClockLost = 1 << 10
    }


    public static class Application
    {
        public static void Init() => Nativo.gst_init(IntPtr.Zero, IntPtr.Zero);
    }

    public static class Global
    {
        public static void Deinit() => Nativo.gst_deinit();
    }


    public static class Parse
    {
        /// <summary>
        /// Construye los elementos de una descripción gst-launch; con varios elementos devuelve un Pipeline.
        /// </summary>
        public static Element Launch(string Descripcion)
        {
            IntPtr Elemento = Nativo.gst_parse_launch(Descripcion, out IntPtr Error);
            if (Error != IntPtr.Zero)
                throw new GLib.GException(Error);
            if (GLib.Nativo.g_type_check_instance_is_a(Elemento, Nativo.gst_pipeline_get_type()))
                return new Pipeline(Elemento);
            return new Element(Elemento);
        }
    }


    public class Element
    {
        internal readonly IntPtr Handle;

        internal Element(IntPtr Handle)
        {
            this.Handle = Handle;
        }

        /// <summary>
        /// Each read wraps the native bus in a new Bus object, unlike gstreamer-sharp, which gives
        /// back the same managed object for the same native bus, so handlers added to the Message
        /// event of one wrapper are not seen on another.
        /// </summary>
        public Bus Bus => new Bus(Nativo.gst_element_get_bus(Handle));

        public StateChangeReturn SetState(State Estado) => Nativo.gst_element_set_state(Handle, Estado);

        public bool QueryPosition(Format Formato, out long Posicion) => Nativo.gst_element_query_position(Handle, Formato, out Posicion);

        public bool QueryDuration(Format Formato, out long Duracion) => Nativo.gst_element_query_duration(Handle, Formato, out Duracion);
    }

    public class Pipeline : Element
    {
        internal Pipeline(IntPtr Handle) : base(Handle)
        {
        }
    }


    public delegate void MessageHandler(object o, MessageArgs args);

    public class MessageArgs : GLib.SignalArgs
    {
        public Message Message => (Message)Args[0];
    }

    public class Bus
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ManejadorSeñal(IntPtr Bus, IntPtr Mensaje, IntPtr Datos);

        // Los manejadores conectados en GLib se guardan para que el recolector no los libere.
        private static readonly List<ManejadorSeñal> Conectados = new List<ManejadorSeñal>();

        private readonly IntPtr Handle;
        private MessageHandler mMessage;

        internal Bus(IntPtr Handle)
        {
            this.Handle = Handle;
        }

        /// <summary>
        /// Señal "message" del bus; llega desde el bucle principal tras AddSignalWatch.
        /// </summary>
        public event MessageHandler Message
        {
            add
            {
                if (mMessage == null)
                {
                    ManejadorSeñal Manejador = (b, m, d) => mMessage?.Invoke(this, new MessageArgs { Args = new object[] { new Message(m) } });
                    lock (Conectados) Conectados.Add(Manejador);
                    GLib.Nativo.g_signal_connect_data(Handle, "message", Manejador, IntPtr.Zero, IntPtr.Zero, 0);
                }
                mMessage += value;
            }
            // Removing a handler only changes the managed list and never disconnects the native
            // "message" signal, unlike gstreamer-sharp, which disconnects it once the last handler
            // is gone.
            remove { mMessage -= value; }
        }

        public void AddSignalWatch() => Nativo.gst_bus_add_signal_watch(Handle);
    }


    public class Message
    {
        // GstMessage empieza por un GstMiniObject; su campo type va justo detrás.
        [StructLayout(LayoutKind.Sequential)]
        private struct MiniObjeto
        {
            IntPtr Tipo;
            int Referencias, Bloqueo;
            uint Opciones;
            IntPtr Copia, Libera, Destruye;
            uint NumDatos;
            IntPtr Datos;
        }

        private static readonly int DesplazamientoTipo = Marshal.SizeOf(typeof(MiniObjeto));

        private readonly IntPtr Handle;

        internal Message(IntPtr Handle)
        {
            this.Handle = Handle;
        }

        public MessageType Type => (MessageType)Marshal.ReadInt32(Handle, DesplazamientoTipo);

        public void ParseError(out GLib.GException Error, out string Depuracion)
        {
            Nativo.gst_message_parse_error(Handle, out IntPtr E, out IntPtr D);
            Error = new GLib.GException(E);
            Depuracion = Marshal.PtrToStringAnsi(D);
            GLib.Nativo.g_free(D);
        }

        public int ParseBuffering()
        {
            Nativo.gst_message_parse_buffering(Handle, out int Porcentaje);
            return Porcentaje;
        }
    }
}
