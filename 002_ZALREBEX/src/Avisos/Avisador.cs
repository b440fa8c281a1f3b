/*
 * Shows modal WPF notice windows (error, warning, info, help) and asks yes/no or text questions,
 * each titled with NombreAplicacion and kept topmost. Notices go through MuestraAviso, which drops
 * them when Habilitado is false or while another notice is open, and switches to a new STA thread
 * when the caller is not on one, blocking until the window closes. A window is placed either
 * centred on an owner chosen by CompruebaOwnerValido, with VentanaPadreDefecto as fallback, or
 * centred on a screen point. Questions ignore Habilitado and return the user's answer, with null
 * or false for a cancelled dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Drawing;
using ZALREBEX.Log;
using System.Runtime.CompilerServices;
using Point = System.Windows.Point;

namespace ZALREBEX.Avisos
{
    public static class Avisador
    {
        /// <summary>
        /// Title given to every notice and question window; it stays empty until the host
        /// application sets it.
        /// </summary>
        public static string NombreAplicacion { get; set; } = "";

        /// <summary>
        /// When false, AvisaError, AvisaWarning, AvisaInfo and MuestraAyuda show nothing, while
        /// PreguntaString and PreguntaBool still open their dialogs.
        /// </summary>
        public static bool Habilitado { get; set; } = true;

        /// <summary>
        /// Cache behind VentanaPrincipal; once a non-null main window is found it is kept, even if
        /// Application.Current.MainWindow later points elsewhere.
        /// </summary>
        private static Window mVentanaPrincipal = null;
        /// <summary>
        /// Fallback owner that CompruebaOwnerValido uses when the requested owner is null or not
        /// loaded.
        /// </summary>
        public static Window VentanaPadreDefecto { get; set; }
        /// <summary>
        /// Default owner for warnings, info, help and questions given without an owner; it yields
        /// null when no main window can be read, and the lookup is retried on the next get.
        /// </summary>
        public static Window VentanaPrincipal
        {
            get
            {
                if (mVentanaPrincipal != null) return mVentanaPrincipal;                
                try
                {
                    // Application.Current is null outside a running WPF application, and
                    // MainWindow may only be read from the application's thread; either failure is
                    // logged and leaves the cache null.
                    mVentanaPrincipal = Application.Current.MainWindow;
                }
                catch (Exception e)
                {
                    Logger.Log(NivelesLog.Error, "Avisador->VentanaPrincipal.Get()->" + e.Message);
                }
                return mVentanaPrincipal;
            }
        }

        //----------------------------------------------------------------------------
        public static void AvisaError(Window Owner, string Mensaje, bool Redimensionar)
        {
            // Owner may be null or unloaded, because MuestraAviso replaces it through
            // CompruebaOwnerValido.
            MuestraAviso(Aviso.TiposAviso.Error, Owner, Mensaje, Redimensionar); 
        }
        //----------------------------------------------------------------------------
        public static void AvisaError(Point Centro, string Mensaje)
        {
            MuestraAviso(Aviso.TiposAviso.Error, Centro, Mensaje);            
        }
        //----------------------------------------------------------------------------
        public static void AvisaError(string Mensaje, bool Redimensionar = false)
        {
            // Passes no owner, so the error is centred on VentanaPadreDefecto when that window is
            // loaded, not on VentanaPrincipal as warnings and info are; the cast selects the
            // Window overload.
            AvisaError((Window)null, Mensaje, Redimensionar);
        }
        //----------------------------------------------------------------------------
        public static void AvisaError(object ObjetoOrigen, string Mensaje, [CallerMemberName] string FunciónOrigen = "")
        {
            // Prefixes the text with the source's LogId when it is ILoggerable, or else its type
            // name, plus the calling member that CallerMemberName fills in; an object of type Foo
            // called from Guardar with Mensaje "sin datos" gives Foo, a line break, then
            // Guardar-->sin datos.
            string MensajeCompleto;
            if (ObjetoOrigen != null)
            {
                string Objeto;
                if (ObjetoOrigen is ILoggerable)
                    Objeto = (ObjetoOrigen as ILoggerable).LogId;
                else
                    Objeto = ObjetoOrigen.GetType().Name;

                // An empty FunciónOrigen drops the member name and the arrow from the message.
                if (FunciónOrigen == "") 
                    MensajeCompleto = Objeto + ":\r\n" + Mensaje;
                else
                    MensajeCompleto = Objeto + ":\r\n" + FunciónOrigen + "-->" + Mensaje;
            }
            else
            {
                // A null Mensaje is turned into an empty string explicitly only here; the other
                // branches concatenate it, which already treats null as empty.
                if (FunciónOrigen == "")
                    MensajeCompleto = Mensaje ?? "";
                else
                    MensajeCompleto = FunciónOrigen + "-->" + Mensaje;
            }
            // Uses the ownerless error overload, so the same owner fallback and Habilitado check
            // apply.
            AvisaError(MensajeCompleto);
        }

        //----------------------------------------------------------------------------
        public static void AvisaWarning(Window Owner, string Mensaje)
        {
            MuestraAviso(Aviso.TiposAviso.Warning, Owner, Mensaje);
        }
        //----------------------------------------------------------------------------
        public static void AvisaWarning(string Mensaje)
        {
            // Passes the cached main window, which MuestraAviso still replaces with
            // VentanaPadreDefecto or null if it is not loaded.
            AvisaWarning(VentanaPrincipal, Mensaje);
        }

        //----------------------------------------------------------------------------
        public static void AvisaInfo(Window Owner, string Mensaje)
        {
            MuestraAviso(Aviso.TiposAviso.Info, Owner, Mensaje);
        }
        //----------------------------------------------------------------------------
        public static void AvisaInfo(string Mensaje)
        {
            AvisaInfo(VentanaPrincipal, Mensaje);
        }

        //----------------------------------------------------------------------------
        public static void MuestraAyuda(Window Owner, string Mensaje)
        {
            MuestraAviso(Aviso.TiposAviso.Ayuda, Owner, Mensaje);
        }
        //----------------------------------------------------------------------------
        public static void MuestraAyuda(string Mensaje)
        {
            MuestraAyuda(VentanaPrincipal, Mensaje);
        }

        //----------------------------------------------------------------------------
        public static string PreguntaString(string Prompt, string ValorInicial, Window Owner = null)
        {
            // Returns the edited text only when the dialog closes with DialogResult true, and null
            // when it is cancelled or closed, so callers can tell a cancel apart from an empty
            // answer.
            InputBoxTexto VentanaTexto = new InputBoxTexto();
            VentanaTexto.Title = NombreAplicacion;
            VentanaTexto.Prompt = Prompt;
            VentanaTexto.Texto = ValorInicial;
            // An explicit owner that is not loaded falls back to VentanaPadreDefecto and then to
            // no owner, while a missing owner becomes VentanaPrincipal without a loaded check.
            if (Owner != null)
                VentanaTexto.Owner = CompruebaOwnerValido(Owner);
            else
                VentanaTexto.Owner = VentanaPrincipal;
            VentanaTexto.Topmost = true;
            VentanaTexto.ShowDialog();
            if (VentanaTexto.DialogResult == true)
                return VentanaTexto.Texto;
            else
                return null;
        }
        //----------------------------------------------------------------------------
        public static string PreguntaString(string Prompt, string ValorInicial, Point Centro)
        {
            InputBoxTexto VentanaTexto = new InputBoxTexto();            
            VentanaTexto.Title = NombreAplicacion;
            VentanaTexto.Prompt = Prompt;
            VentanaTexto.Texto = ValorInicial;
            // Centres the dialog on the screen point using its Width and Height before showing it;
            // with Centro at (500, 400) and a 300 by 150 window, Left is 350 and Top is 325.
            VentanaTexto.Left = Centro.X - VentanaTexto.Width / 2;
            VentanaTexto.Top = Centro.Y - VentanaTexto.Height / 2;            
            VentanaTexto.Topmost = true;
            VentanaTexto.ShowDialog();
            if (VentanaTexto.DialogResult == true)
                return VentanaTexto.Texto;
            else
                return null;
        }
        //----------------------------------------------------------------------------
        public static bool PreguntaBool(string Prompt, bool BotonDefectoSi, Icon Icono, Window Owner = null)
        {
            InputBoxBool VentanaTexto = new InputBoxBool();
            VentanaTexto.Prompt = Prompt;
            VentanaTexto.Title = NombreAplicacion;
            VentanaTexto.Icono = Icono;
            // Only one of the two default-button flags is set; the other keeps whatever value
            // InputBoxBool starts with.
            if (BotonDefectoSi)
                VentanaTexto.DefectoBotonSi = true;
            else
                VentanaTexto.DefectoBotonNo = true;
            if (Owner != null)
                VentanaTexto.Owner = CompruebaOwnerValido(Owner);
            else
                VentanaTexto.Owner = VentanaPrincipal;
            VentanaTexto.Topmost = true;
            VentanaTexto.ShowDialog();
            // DialogResult is nullable, so closing the window without choosing counts as false,
            // the same as No.
            return (VentanaTexto.DialogResult == true);
        }
        //----------------------------------------------------------------------------
        public static bool PreguntaBool(string Prompt, bool BotonDefectoSi, Icon Icono, Point Centro)
        {
            InputBoxBool VentanaTexto = new InputBoxBool();
            VentanaTexto.Prompt = Prompt;
            VentanaTexto.Title = NombreAplicacion;
            VentanaTexto.Icono = Icono;
            if (BotonDefectoSi)
                VentanaTexto.DefectoBotonSi = true;
            else
                VentanaTexto.DefectoBotonNo = true;
            // Uses the same point-centring rule as the Point overload of PreguntaString.
            VentanaTexto.Left = Centro.X - VentanaTexto.Width / 2;
            VentanaTexto.Top = Centro.Y - VentanaTexto.Height / 2;
            VentanaTexto.Topmost = true;
            VentanaTexto.ShowDialog();
            return (VentanaTexto.DialogResult == true);
        }
        //----------------------------------------------------------------------------
        public static bool PreguntaBool(string Prompt)
        {
            // Makes Yes the default button, with the question icon and VentanaPrincipal as owner.
            return PreguntaBool(Prompt, true);
        }

        public static bool PreguntaBool(string Prompt, bool BotonDefectoSi, Window Owner = null)
        {
            return PreguntaBool(Prompt, BotonDefectoSi, SystemIcons.Question, Owner);
        }
        //----------------------------------------------------------------------------
        public static bool PreguntaBool(string Prompt, bool BotonDefectoSi, Point Centro)
        {
            return PreguntaBool(Prompt, BotonDefectoSi, SystemIcons.Question, Centro);
        }
        //----------------------------------------------------------------------------
        private static bool MostrandoAviso = false;
        /// <summary>
        /// MostrandoAviso is set only around ShowDialog in CentraYAbreAviso, so a notice requested
        /// while another is open is dropped, not queued; because ShowDialog runs a nested message
        /// loop, this also covers notices raised on the same UI thread.
        /// </summary>
        private static void MuestraAviso(Aviso.TiposAviso Tipo, Window Owner, string Mensaje, bool Redimensionar = false)
        {            
            if (Habilitado && !MostrandoAviso)
            {
                // The owner is resolved on the calling thread before any thread switch, and
                // afterwards only its position and size are used.
                Window OwnerValido = CompruebaOwnerValido(Owner);
                // WPF windows need an STA thread, so a dedicated STA thread creates and shows the
                // notice for an MTA or thread-pool caller, and Join blocks that caller until the
                // user closes it.
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    // The Aviso is constructed inside the lambda so that it belongs to the new
                    // thread and its Dispatcher.
                    var Hilo = new Thread(() => CentraYAbreAviso(new Aviso(Redimensionar), Tipo, OwnerValido, Mensaje));
                    Hilo.SetApartmentState(ApartmentState.STA);
                    Hilo.Start();
                    Hilo.Join();
                }
                else
                    CentraYAbreAviso(new Aviso(Redimensionar), Tipo, OwnerValido, Mensaje);                    
            }
        }
        //----------------------------------------------------------------------------
        private static void MuestraAviso(Aviso.TiposAviso Tipo, Point Centro, string Mensaje)
        {
            if (Habilitado && !MostrandoAviso)
            {
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    var Hilo = new Thread(() => CentraYAbreAviso(new Aviso(false), Tipo, Centro, Mensaje));
                    Hilo.SetApartmentState(ApartmentState.STA);
                    Hilo.Start();
                    Hilo.Join();
                }
                else
                    CentraYAbreAviso(new Aviso(false), Tipo, Centro, Mensaje);
            }
        }
        //----------------------------------------------------------------------------
        private static void CentraYAbreAviso(Aviso A, Aviso.TiposAviso Tipo, Window Owner, String Mensaje)
        {           
                A.Tipo = Tipo;
                // The notice's Owner property is never set, because the owner may run on another
                // thread; its bounds are read through its Dispatcher instead. An owner at 100, 50
                // sized 800 by 600 with a 400 by 200 notice gives Left 300 and Top 250, and with a
                // null owner the window keeps its default start position.
                if (Owner != null)
                {
                    double Ol = 0, Ot = 0, Ow = 0, Oh = 0;
                    Owner.Dispatcher.Invoke(() =>
                    {
                        Ol = Owner.Left;
                        Ot = Owner.Top;
                        Ow = Owner.Width;
                        Oh = Owner.Height;
                    });
                    A.Left = Ol + (Ow - A.Width) / 2;
                    A.Top = Ot + (Oh - A.Height) / 2;
                }
                A.Prompt = Mensaje;
                A.Title = NombreAplicacion;
                A.Topmost = true;
                // Raised just before the modal loop, so further notices are ignored until this one
                // closes.
                MostrandoAviso = true;                
                A.ShowDialog();
                MostrandoAviso = false;
        }
        //----------------------------------------------------------------------------
        private static void CentraYAbreAviso(Aviso A, Aviso.TiposAviso Tipo, Point Centro, String Mensaje)
        {
            A.Tipo = Tipo;            
                A.Left = Centro.X - A.Width/2;
                A.Top = Centro.Y - A.Height/2;
            A.Prompt = Mensaje;
            A.Title = NombreAplicacion;
            A.Topmost = true;
            MostrandoAviso = true;            
            A.ShowDialog();
            MostrandoAviso = false;
        }
        //----------------------------------------------------------------------------
        private static Window CompruebaOwnerValido(Window Owner)
        {
            // Returns the owner if it is loaded, else VentanaPadreDefecto if that is loaded, else
            // null; an exception raised while reading IsLoaded across threads also yields null.
            try
            {
                if (VentanaCargada(Owner)) return Owner;
                else
                if (VentanaCargada(VentanaPadreDefecto)) return VentanaPadreDefecto;
                else
                    return null;                
            }
            catch(Exception)                
            {                
            }
            return null;
        }

        private static bool VentanaCargada(Window Ventana)
        {
            // A null window counts as not loaded, which lets CompruebaOwnerValido fall through to
            // its next choice.
            if (Ventana == null) return false;
            bool Cargada = false;
            // IsLoaded must be read on the window's own thread, so a caller on another thread
            // reads it through a synchronous Dispatcher.Invoke.
            if (!Ventana.Dispatcher.CheckAccess())
            {
                Ventana.Dispatcher.Invoke(() => Cargada = Ventana.IsLoaded);
                return Cargada;
            }
            else
                return Ventana.IsLoaded;
        }
    }
}
