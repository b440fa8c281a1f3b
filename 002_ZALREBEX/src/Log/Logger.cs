using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ZALREBEX.Log
{
    /// <summary>
    /// Static logger with a single active file. Files rotate by size, each open writes a header,
    /// and on rotation files older than PeriodoAGuardar are deleted.
    /// </summary>
    public static class Logger
    {



        /// <summary>
        /// Número máximo de Kb que ocupará como máximo cada fichero
        /// </summary>
        public static int TamañoMaximoFichero { get; set; } = 1000;




        /// <summary>
        /// Devuelve true si tiene el fichero LOG abierto
        /// </summary>
        public static bool Abierto { get; private set; } = false;



        /// <summary>
        /// Si es true envía una línea hacia el Output de VisualStudio
        /// </summary>
        public static bool SacarPorConsolaVS { get; set; } = false;

        /// <summary>
        /// Delegado de un manejador de eventos de error
        /// </summary>
        /// <param name="Error">Mensaje de error</param>
        public delegate void OnErrorEventHandler(string Error);

        /// <summary>
        /// Delegado de un manejador de eventos de nueva entrada en el log
        /// </summary>
        /// <param name="NuevaLinea">Nueva entrada del log</param>
        public delegate void OnNuevaEntradaEventHandler(LineaLog NuevaLinea);

        /// <summary>
        /// Delegado de un manejador de eventos de nueva línea escrita en el log
        /// </summary>
        /// <param name="Linea">Cadena con el mensaje escrito</param>
        public delegate void OnNuevaLineaEscritaEventHandler(string Linea);

        /// <summary>
        /// Manejador de eventos de error
        /// </summary>
        public static event OnErrorEventHandler OnError = (a) => { }; // Esta coña es para que no de warning de estático no usado

        /// <summary>
        /// Contador de líneas pendientes de volcar
        /// </summary>
        static private int mLineasPendientesVolcar = 0;



        /// <summary>
        /// Número máximo de líneas pendientes de grabar hasta forzar un Flush
        /// </summary>
        public static int NumLineasEnBuffer { get; set; } = 100;



        /// <summary>
        /// Manejador de eventos de nueva entrada en el log
        /// </summary>
        public static event OnNuevaEntradaEventHandler OnNuevaEntrada;

        /// <summary>
        /// Manejador de eventos de nueva linea escrita en el log
        /// </summary>
        public static event OnNuevaLineaEscritaEventHandler OnNuevaLineaEscrita;

        /// <summary>
        /// Periodo durante el que se conservan los ficheros LOG creados
        /// </summary>
        public static TimeSpan PeriodoAGuardar { get; set; } = new TimeSpan(3, 0, 0, 0);

        /// <summary>
        /// Forma de separar los parámetros en las líneas del LOG. Atención, este parámetro debe usarse antes que el nivel porque el propio arranque del programa utiliza esos parámetros.
        /// </summary>
        public static FormasSeparación Separación { get; set; } = FormasSeparación.Tabulador;



        /// <summary>
        /// Prefijo por el que comienza el nombre del fichero
        /// </summary>
        public static String PrefijoNombrefichero { get; set; } = "ZALREBEX_Lite_";



        /// <summary>
        /// Nombre del fichero con el que se empieza
        /// </summary>
        public static string NombreFichero { get; private set; }


        /// <summary>
        /// Carpeta donde se guardan los ficheros de LOG
        /// </summary>
        public static string PathFicherosLog { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log\\";





        /// <summary>
        /// Nivel mínimo del los eventos Log a guardar
        /// </summary>
        public static NivelesLog NivelAGuardar { get; set; } = NivelesLog.InfraLowDebug;

        /// <summary>
        /// Versión de la aplicación
        /// </summary>
        public static string VersionApp { get; set; } = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        /// <summary>
        /// Nombre de la aplicación
        /// </summary>
        public static string NombreApp { get; set; } = "NORVEZA Millennium IP Soft Lite";

        /// <summary>
        /// Descripción de la aplicación
        /// </summary>
        public static string DescApp { get; set; } = "Aplicación de gestión de equipos de audio IP";

        /// <summary>
        /// Plantilla para cada entrada del Fichero LOG
        /// </summary>
        private static string Plantilla = "{0},{1},{2}"; // Depende del valor de Separación al iniciar el LOG

        /// <summary>
        /// Filtro para acceder a las entradas del fichero
        /// </summary>
        public static string FiltroFicherosLog { get { return PrefijoNombrefichero + "*.log"; } }



        /// <summary>
        /// Manejador del fichero donde se volcará el LOG
        /// </summary>
        static private TextWriter mWritter;


        /// <summary>
        /// Ancho máximo de la cabecera
        /// </summary>
        public static int AnchoCabecera { get; set; } = 80;


        /// <summary>
        /// Tamaño actual del ficheros de LOG
        /// </summary>
        static private long TamañoFichero;


        /// <summary>
        /// La última operación asíncrona en curso, o null si no hay ninguna pendiente
        /// </summary>
        static private Task TareaPendiente = null;

        /// <summary>
        /// Semáforo para solo permitir una escritura en el fichero.
        /// </summary>
        static readonly SemaphoreSlim PermisoEscrituraFichero = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Inicia el LOG
        /// </summary>
        static public void Start()
        {
            bool FicheroCreado = false;



            // Plantilla is fixed here, so a later change to Separación has no effect until the
            // next Start.
            switch (Separación)
            {
                case FormasSeparación.Coma:
                    Plantilla = "{0},{1},{2}"; // Cuando los parámetros se separan por comas
                    break;
                default:
                    Plantilla = "{0}\t{1}\t{2}"; // Cuando los parámetros se separan por tabuladores
                    break;
            }



            // Comprueba si existe la carpeta y si no, la crea
            if (!Directory.Exists(PathFicherosLog))
                try
                {
                    Directory.CreateDirectory(PathFicherosLog);
                    FicheroCreado = true;
                }
                catch (Exception Ex)
                {
                    OnError(string.Format(Properties.TextosLog.ErrorCarpeta, PathFicherosLog, Ex.Message));
                }
            else
                FicheroCreado = true;

            // If the folder cannot be created, nothing is opened and Abierto stays false. Log
            // calls then only raise events.
            if (FicheroCreado) // Si todo ha ido bien, entonces
            {
                DirectoryInfo Carpeta = new DirectoryInfo(PathFicherosLog);

                // Recupera todos los ficheros de LOG que hay en la carpeta
                var Ficheros = from Fichero in Carpeta.EnumerateFiles(FiltroFicherosLog) // Todos los ficheros 
                               orderby Fichero.CreationTime // Ordenados por fecha de creación
                               select Fichero;

                // Si hay algún fichero de LOG, tratará de reutilizar el último
                if (Ficheros.Count() > 0)
                {
                    // Ordered by creation time, so Last is the newest file.
                    FileInfo Ficho = Ficheros.Last(); // Se queda con el más reciente



                    TamañoFichero = Ficho.Length; // Cuánto ocupa

                    // An existing file is reused only while below the limit minus a 500-byte
                    // margin. With the default 1000 KB, that is under 1024000 - 500 = 1023500
                    // bytes.
                    if (TamañoFichero < (TamañoMaximoFichero * 1024 - 500)) // Todavía hay espacio para meter más información
                    {
                        NombreFichero = Ficho.FullName;

                        // The synchronized wrapper keeps calls from different threads from mixing
                        // on the same writer.
                        mWritter = TextWriter.Synchronized(File.AppendText(Ficho.FullName));

                        Abierto = true;
                        // Reusing a file writes the header again, so every start is marked inside
                        // the file.
                        EscribeEncabezamiento();
                    }
                    else
                        CreaNuevoFichero(); // Si no queda espacio en el anterior fichero, entonces hay que crear uno nuevo
                }
                else
                    CreaNuevoFichero(); // Crea un nuevo fichero LOG
            }
        } // Inicia el LOG

        /// <summary>
        /// Cierra el LOG
        /// </summary>
        static public void Stop()
        {
            // Calling Stop on a log that is not open does nothing.
            if (Abierto)
            {
                lock (mWritter)
                {
                    // The closing line has the same three-column shape as the entries, with
                    // "Aplicacion" in the level column.
                    EscribeLineaAsync(string.Format(Plantilla, DateTime.Now.ToString("dd/MM/yy HH:mm:ss.ff"), "Aplicacion", Properties.TextosLog.LoggerCerrado));
                    mWritter.Flush();
                    mWritter.Close();
                    Abierto = false;
                }
                mWritter.Dispose();
            }
        } // Cierra el LOG









        #region FUNCIONES DE TIPO Log

        #region Se le pasa objeto como primer parámetro
        /// <summary>
        /// Añade una entrada al Log
        /// </summary>
        /// <param name="ObjetoOrigen">Objeto desde el que se origina el mensaje</param>
        /// <param name="Nivel">Nivel de log</param>
        /// <param name="Mensaje">El mensaje</param>
        /// <param name="FuncionOrigen">Función que origina el mensaje</param>
        static public void Log(object ObjetoOrigen, NivelesLog Nivel, string Mensaje, [CallerMemberName] string FuncionOrigen = "")
        {
            string sEntrada;

            string IdObjetoOrigen;

            // ILoggerable objects are identified by LogId, others by their type name. A null
            // ObjetoOrigen throws before anything is logged.
            if (ObjetoOrigen is ILoggerable)
                IdObjetoOrigen = (ObjetoOrigen as ILoggerable).LogId;
            else
                IdObjetoOrigen = ObjetoOrigen.GetType().Name;

            // CallerMemberName fills FuncionOrigen, so it is empty only when passed explicitly.
            // The entry reads "Id-->Funcion-->Mensaje".
            if (FuncionOrigen == "")
                sEntrada = IdObjetoOrigen + "-->" + Mensaje;
            else
                sEntrada = IdObjetoOrigen + "-->" + FuncionOrigen + "-->" + Mensaje;


            NuevaEntradaAsync(Nivel, sEntrada);
        }
        #endregion Se le pasa objeto como primer parámetro


        #region Se le pasa una cadena como primer parámetro (que identifica el objeto que origina el evento)
        /// <summary>
        /// Añade una entrada al Log
        /// </summary>
        /// <param name="IdObjetoOrigen">Texto identificativo del objeto que origina la entrada</param>
        /// <param name="Nivel">Nivel de log</param>
        /// <param name="Mensaje">El mensaje</param>
        /// <param name="FuncionOrigen">Función desde donde se origina la entrada</param>
        static public void Log(string IdObjetoOrigen, NivelesLog Nivel, string Mensaje, [CallerMemberName] string FuncionOrigen = "")
        {
            string sEntrada;

            if (FuncionOrigen == "")
                sEntrada = IdObjetoOrigen + "-->" + Mensaje;
            else
                sEntrada = IdObjetoOrigen + "-->" + FuncionOrigen + "-->" + Mensaje;


            NuevaEntradaAsync(Nivel, sEntrada);
        } // Añade una entrada al LOG

        /// <summary>
        /// Añade una entrada al Log
        /// </summary>
        /// <param name="Nivel">Nivel de log</param>
        /// <param name="Mensaje">El mensaje</param>
        /// <param name="FuncionOrigen">Función que origina el mensaje</param>
        static public void Log(NivelesLog Nivel, string Mensaje, [CallerMemberName] string FuncionOrigen = "")
        {
            string sEntrada;

            // A null Mensaje with no function name becomes an empty entry.
            if (FuncionOrigen != "")
                sEntrada = FuncionOrigen + "-->" + Mensaje;
            else
                sEntrada = Mensaje ?? "";


            NuevaEntradaAsync(Nivel, sEntrada);
        } // Añade una entrada al LOG
        #endregion Se le pasa una cadena como primer parámetro (que identifica el objeto que origina el evento)

        #endregion FUNCIONES DE TIPO Log








        #region  FUNCIONES DE TIPO LogError

        #region Se le pasa un objeto como parámetro para identificar el origen del evento
        /// <summary>
        /// Añade una entrada al Log
        /// </summary>
        /// <param name="ObjetoOrigen">Objeto donde se origina el mensaje</param>
        /// <param name="Ex">Excepción</param>
        /// <param name="FuncionOrigen">Función desde donde se origina la entrada</param>
        static public void Log(object ObjetoOrigen, Exception Ex, [CallerMemberName] string FuncionOrigen = "")
        {
            string IdObjetoOrigen;

            if (ObjetoOrigen is ILoggerable)
                IdObjetoOrigen = (ObjetoOrigen as ILoggerable).LogId;
            else
                IdObjetoOrigen = ObjetoOrigen.GetType().Name;


            Log(IdObjetoOrigen, Ex, FuncionOrigen);
        }
        #endregion Se le pasa un objeto como parámetro para identificar el origen del evento



        #region Se le pasa una cadena como parámetro para identificar el origen del evento
        /// <summary>
        /// Añade una entrada al Log
        /// </summary>
        /// <param name="IdObjetoOrigen">Texto identificativo del objeto desde el que se origina la entrada</param>
        /// <param name="Ex">Excepción</param>
        /// <param name="FuncionOrigen">Función desde donde se origina la entrada</param>
        static public void Log(string IdObjetoOrigen, Exception Ex, [CallerMemberName] string FuncionOrigen = "")
        {
            string Texto;

            if (FuncionOrigen == "")
                Texto = IdObjetoOrigen + "-->Excepción:'" + Ex.Message + "'";
            else
                Texto = IdObjetoOrigen + "-->" + FuncionOrigen + "-->Excepción:'" + Ex.Message + "'";


            NuevaEntradaAsync(NivelesLog.Error, Texto);
        }
        #endregion Se le pasa una cadena como parámetro para identificar el origen del evento


        /// <summary>
        /// Añade una entrada al Log, se le pasa la cadena directamente
        /// </summary>
        /// <param name="Nivel">Nivel de log</param>
        /// <param name="Texto">El texto de la entrada</param>
        static public void Log(NivelesLog Nivel, string Texto)
        {
            // No caller name is added; the text goes out exactly as given.
            NuevaEntradaAsync(Nivel, Texto);
        }




        #endregion  FUNCIONES DE TIPO LogError  
        
        
        

        #region Funciones de Escritura de Log


        /// <summary>
        /// Nueva entrada en el Log
        /// </summary>
        /// <param name="Nivel">Nivel de la entrada</param>
        /// <param name="Texto">Texto a meter</param>
        static private async Task NuevaEntradaAsync(NivelesLog Nivel, string Texto)
        {
            // TareaNuevaEntradaAsync reads TareaPendiente before this assignment replaces it. Each
            // entry therefore waits for the previous one, which keeps the call order in the file.
            TareaPendiente = TareaNuevaEntradaAsync(Nivel, Texto);
            await TareaPendiente;
        }



        /// <summary>
        /// Tarea de escritura asíncrona para meter nueva entrada en el log
        /// </summary>
        /// <param name="Nivel">Nivel de la entrada</param>
        /// <param name="Texto">Texto a meter</param>
        static private async Task TareaNuevaEntradaAsync(NivelesLog Nivel, string Texto)
        {
            if (TareaPendiente != null)
                await TareaPendiente;

            // Entries below NivelAGuardar are dropped before any event fires. Any exception
            // inside, including one from an event handler, is swallowed and the entry is lost.
            if (Nivel >= NivelAGuardar)
                try
                {
                    // OnNuevaEntrada fires even when no file is open.
                    LanzaOnNuevaEntrada(new LineaLog(DateTime.Now, Nivel, Texto));

                    string sEntrada;
                    // Header lines are passed through without timestamp or level.
                    if (Nivel != NivelesLog.Encabezamiento)
                    {
                        var Momento = DateTime.Now;

                        // Line breaks and tabs become spaces, so each entry stays on one line and
                        // adds no columns in tab-separated mode.
                        Texto = Texto.Replace('\n', ' ');
                        Texto = Texto.Replace('\r', ' ');
                        Texto = Texto.Replace('\t', ' ');

                        sEntrada = string.Format(Plantilla, Momento.ToString("dd/MM/yy HH:mm:ss.ff"), Nivel.ToString(), Texto);
                    }
                    else
                        sEntrada = Texto;



                    if (Abierto)
                    {
                        await EscribeLineaAsync(sEntrada);

                        // A flush happens once the counter exceeds NumLineasEnBuffer. With the
                        // default 100, that is on the 101st line.
                        mLineasPendientesVolcar++;
                        if (mLineasPendientesVolcar > NumLineasEnBuffer)
                            VuelcaAFichero();
                    }

                }
                catch // No se que hacer con esto, así que al menos, no da el error por la ventana de depuración
                {
                }
        } // Nueva entrada en el log asíncrona



        /// <summary>
        /// Escribe una línea en el fichero de LOG asíncrono
        /// </summary>
        /// <param name="Linea">Linea a escribri</param>
        static private async Task EscribeLineaAsync(string Linea)
        {
            // OnNuevaLineaEscrita fires before the write and even when the file is closed.
            LanzaOnNuevaLineaEscrita(Linea);

            if (Abierto)
            {
                try
                {
                    // VuelcaAFichero takes the same semaphore to rotate, so the writer is never
                    // swapped in the middle of a write.
                    await PermisoEscrituraFichero.WaitAsync();

                    try
                    {
                        await mWritter.WriteLineAsync(Linea);

                        // El Flush, va fuera, consultado en StackOverflow parece ralentizar
                    }
                    finally
                    {
                        PermisoEscrituraFichero.Release();
                    }

                    // Counts characters, not encoded bytes, and leaves out the line terminator.
                    // The real file size can be larger than TamañoFichero.
                    TamañoFichero += Linea.Length;
                }
                catch (Exception Ex)
                {
                    // After a write failure the log stays closed until Start or a new file is
                    // created.
                    Abierto = false;
                    OnError(Properties.TextosLog.ErrorEscritura + Ex.Message);
                }
            }
        }





        #endregion Funciones de Escritura de Log





        #region Funciones de Meter Línea de Log (NO ASÍNCRONAS)

        /// <summary>
        /// Forza el vuelco al fichero de las nuevas entradas del Log
        /// </summary>
        static private void VuelcaAFichero()
        {
            try
            {
                mWritter.Flush();

                mLineasPendientesVolcar = 0;

                // Size is only checked at flush time, so a file can exceed TamañoMaximoFichero *
                // 1024 by up to NumLineasEnBuffer lines before rotating.
                if (TamañoFichero > (TamañoMaximoFichero * 1024))
                {
                    PermisoEscrituraFichero.Wait();
                    CreaNuevoFichero();
                    PermisoEscrituraFichero.Release();
                }
            }
            catch
            {
                // A failed flush or rotation closes the log without raising OnError.
                Abierto = false;
            }
        } // Fuerza el vuelco al fichero de las nuevas entradas del Log







        #endregion Funciones de Meter Línea de Log (NO ASÍNCRONAS)





        #region Funciones Privadas

        /// <summary>
        /// Escribe el encabezamiento del fichero de LOG
        /// </summary>
        static private void EscribeEncabezamiento()
        {
            // The header is written synchronously to the writer. It bypasses the semaphore and is
            // not counted in TamañoFichero.
            EscribeLineaEncabezamiento(LineaEnmarcada('*'));
            EscribeLineaEncabezamiento(LineaEnmarcada(NombreApp));
            EscribeLineaEncabezamiento(LineaEnmarcada(DescApp));
            EscribeLineaEncabezamiento(LineaEnmarcada("Archivo de registro de eventos (LOG)"));
            EscribeLineaEncabezamiento(LineaEnmarcada(' '));
            EscribeLineaEncabezamiento(LineaEnmarcada("Versión " + VersionApp));
            EscribeLineaEncabezamiento(LineaEnmarcada("(c) Sonoridad Ejemplo S.A."));
            EscribeLineaEncabezamiento(LineaEnmarcada('*'));
            EscribeLineaEncabezamiento("");
            // The column titles use the same Plantilla, so their separator matches the entries
            // below.
            EscribeLineaEncabezamiento(string.Format(Plantilla, Properties.TextosLog.EncabezamientoMomento, Properties.TextosLog.EncabezamientoNivel, Properties.TextosLog.EncabezamientoMensaje));
        }


        /// <summary>
        /// Escribe una línea del encabezado
        /// </summary>
        /// <param name="Linea">Línea a escribir</param>
        static private void EscribeLineaEncabezamiento(string Linea)
        {
            // Header lines reach OnNuevaEntrada at level Encabezamiento whatever NivelAGuardar is.
            LanzaOnNuevaEntrada(new LineaLog(DateTime.Now, NivelesLog.Encabezamiento, Linea));



            if (Abierto)
                if (mWritter != null)
                {
                    mWritter.WriteLine(Linea);

                    mLineasPendientesVolcar++;

                    if (mLineasPendientesVolcar > NumLineasEnBuffer)
                    {
                        mWritter.Flush();
                        mLineasPendientesVolcar = 0;
                    }
                }
        }




        /// <summary>
        /// Devuelve una línea de texto añadiendo un borde a la izquierda y derecha com un *
        /// </summary>
        /// <param name="Linea">Línea de texto a enmarcar</param>
        /// <returns></returns>
        static private String LineaEnmarcada(string Linea)
        {
            string TextoLinea = Linea;

            // The text takes AnchoCabecera - 4 characters, cut or padded with spaces. With 80,
            // that gives "* " + 76 + " *" = 80 characters. AnchoCabecera must be at least 4.
            if (TextoLinea.Length > (AnchoCabecera - 4)) // Más largo que el máximo
                TextoLinea = TextoLinea.Substring(0, AnchoCabecera - 4);
            else
                TextoLinea += new string(' ', AnchoCabecera - 4 - TextoLinea.Length); // Rellena con espacios antes de añadir los finaales


            return "* " + TextoLinea + " *";
        }


        /// <summary>
        /// Devuelve una línea formada por el caracter recibido con un * a la izquierda y a la derecha
        /// </summary>
        /// <param name="Caracter">Caracter con el que se rellena la línea</param>
        /// <returns></returns>
        static private String LineaEnmarcada(char Caracter)
        {
            // With 80, that gives 78 fill characters plus two stars = 80, matching the framed text
            // lines. AnchoCabecera must be at least 2.
            string TextoLinea = new string(Caracter, AnchoCabecera - 2);
            return "*" + TextoLinea + "*";
        }

        /// <summary>
        /// Crea un nuevo fichero log y empieza a guardar en él las entradas de log
        /// </summary>
        static private void CreaNuevoFichero()
        {
            // The name has one-second resolution. Two rotations within the same second append to
            // the same file.
            NombreFichero = PathFicherosLog + PrefijoNombrefichero + DateTime.Now.ToString("yyMMddHHmmss") + ".log";


            try
            {
                // The old file gets a closing note and is closed before the new one opens.
                if (mWritter != null)
                {
                    mWritter.WriteLine(Properties.TextosLog.CierreFichero + TamañoMaximoFichero.ToString() + " KB)");
                    mWritter.Flush();
                    mWritter.Close();
                    Abierto = false;
                    mWritter.Dispose();
                }

                mWritter = TextWriter.Synchronized(File.AppendText(NombreFichero)); // Crea un nuevo File As AppendText
                Abierto = true; // Indica que está abierto

                // The new file starts with an empty buffer count and a size of zero. Header lines
                // are counted from here on.
                mLineasPendientesVolcar = 0;

                TamañoFichero = 0; // Inicia el tamaño




                EscribeEncabezamiento(); // Escribe el encabezamiento



                // Recorre todos los ficheros y elimina los que son más viejos de PeriodoAGuardar
                #region Borrado de la información

                try
                {
                    // Old files are only deleted when a new file is created, never when an
                    // existing one is reused. The default period is 3 days.
                    DateTime PrimeraFechaPermitida = DateTime.Now - PeriodoAGuardar;

                    DirectoryInfo Carpeta = new DirectoryInfo(PathFicherosLog);

                    IEnumerable<FileInfo> Ficheros = Carpeta.EnumerateFiles(FiltroFicherosLog).Where(FicheroLog => FicheroLog.CreationTime < PrimeraFechaPermitida);

                    foreach (FileInfo FicheroBorrar in Ficheros)
                        if (FicheroBorrar.Name != NombreFichero) // No borres el Fichero en el que estoy escribiendo en ese momento
                        {
                            // Each deletion is recorded in the new file before the delete.
                            mWritter.WriteLine(string.Format(Properties.TextosLog.EliminaciónFichero, FicheroBorrar.Name, FicheroBorrar.CreationTime.ToString("yy-MM-dd HH:mm:ss"), PeriodoAGuardar.Days.ToString(), PeriodoAGuardar.Hours.ToString(), PeriodoAGuardar.Minutes.ToString()));

                            FicheroBorrar.Delete();
                        }
                }
                catch (Exception Ex)
                {
                    // A deletion error is noted in the file. The remaining old files are left, and
                    // logging goes on.
                    mWritter.WriteLine(Properties.TextosLog.ErrorEliminación + Ex.Message);
                }

                #endregion Borrado de la información



                mWritter.Flush();
                mLineasPendientesVolcar = 0;
            }
            catch (Exception Ex)
            {
                // A failure while opening the new file leaves the log closed and is reported
                // through OnError.
                OnError(Properties.TextosLog.ErrorNuevofichero + Ex.Message);
                Abierto = false;
            }
        } // Crea un nuevo fichero log y empieza a guardar en él las entradas de log



        /// <summary>
        /// Lanza los eventos OnNuevaEntrada asocidados
        /// </summary>
        private static void LanzaOnNuevaEntrada(LineaLog NuevaLinea)
        {
            // With no subscribers, nothing is called.
            OnNuevaEntrada?.Invoke(NuevaLinea);
        }


        /// <summary>
        /// Lanza los eventos OnNuevaLineaEscrita asocidados
        /// </summary>
        private static void LanzaOnNuevaLineaEscrita(string Linea)
        {
            OnNuevaLineaEscrita?.Invoke(Linea);
        }



        #endregion Funciones Privadas
    }
}
