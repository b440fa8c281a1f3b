// Sustituto de gstreamer-sharp (espacio de nombres GLib): solo los miembros que llama
// 004_GARDEMEX/src/AudioStreamer.cs, hechos por P/Invoke sobre libglib-2.0 y libgobject-2.0
// (nombres de Windows; Gst.dll.config los lleva a los de Debian en Mono).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GLib
{
    internal static class Nativo
    {
        private const string LibGLib = "glib-2.0-0";
        private const string LibGObject = "gobject-2.0-0";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FuncionFuente(IntPtr Datos);

        [DllImport(LibGLib)] public static extern IntPtr g_main_loop_new(IntPtr Contexto, bool EnMarcha);
        [DllImport(LibGLib)] public static extern void g_main_loop_run(IntPtr Bucle);
        [DllImport(LibGLib)] public static extern void g_main_loop_quit(IntPtr Bucle);
        [DllImport(LibGLib)] public static extern void g_main_loop_unref(IntPtr Bucle);
        [DllImport(LibGLib)] public static extern uint g_timeout_add(uint Intervalo, FuncionFuente Funcion, IntPtr Datos);
        [DllImport(LibGLib)] public static extern void g_free(IntPtr Memoria);
        [DllImport(LibGLib)] public static extern void g_error_free(IntPtr Error);
        [DllImport(LibGObject)] public static extern bool g_type_check_instance_is_a(IntPtr Instancia, IntPtr Tipo);
        [DllImport(LibGObject)] public static extern UIntPtr g_signal_connect_data(IntPtr Instancia, string Señal, Delegate Manejador, IntPtr Datos, IntPtr Destructor, int Opciones);
    }


    /// <summary>
    /// Error de GLib (GError); toma su mensaje y lo libera.
    /// </summary>
    public class GException : Exception
    {
        // GError: GQuark domain, gint code, gchar *message
        internal GException(IntPtr Error) : base(Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(Error, 8)))
        {
            Nativo.g_error_free(Error);
        }
    }


    /// <summary>
    /// Bucle principal sobre el contexto por defecto de GLib.
    /// </summary>
    public class MainLoop
    {
        private readonly IntPtr Handle = Nativo.g_main_loop_new(IntPtr.Zero, false);

        public void Run() => Nativo.g_main_loop_run(Handle);

        public void Quit() => Nativo.g_main_loop_quit(Handle);

        ~MainLoop() => Nativo.g_main_loop_unref(Handle);
    }


    public delegate bool TimeoutHandler();

    public static class Timeout
    {
        // Las funciones dadas a GLib se guardan mientras su fuente exista, para que el recolector no las libere.
        private static readonly HashSet<Nativo.FuncionFuente> Vivas = new HashSet<Nativo.FuncionFuente>();

        /// <summary>
        /// Llama al manejador cada Intervalo ms en el contexto por defecto mientras devuelva true.
        /// </summary>
        public static uint Add(uint Intervalo, TimeoutHandler Manejador)
        {
            Nativo.FuncionFuente Funcion = null;
            Funcion = (d) =>
            {
                bool Sigue = Manejador();
                if (!Sigue)
                    lock (Vivas) Vivas.Remove(Funcion);
                return Sigue;
            };
            lock (Vivas) Vivas.Add(Funcion);
            return Nativo.g_timeout_add(Intervalo, Funcion, IntPtr.Zero);
        }
    }


    public class SignalArgs : EventArgs
    {
        public object[] Args { get; set; }
    }
}
