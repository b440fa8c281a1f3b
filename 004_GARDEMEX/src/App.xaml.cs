using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Licencia;
using ZALREBEX.Log;
using GARDEMEX.Properties;

namespace GARDEMEX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        #region Propiedades

        /// <summary>
        /// Propiedades de la aplicación.
        /// </summary>
        public static PropiedadesAppNAS Settings { get; set; }


        /// <summary>
        /// Gestión de la Licencia de la Aplicación.
        /// </summary>
        public static Licencia Licencia;

        #endregion


        #region Métodos protegidos

        /// <summary>
        /// Evento de inicio de la aplicación.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Lanza el splash inicial.
            SplashScreen s = new SplashScreen("splash.png");
            // Show(false) keeps the splash open until the explicit Close at the end of OnStartup.
            s.Show(false);

            // Comprueba que existe la carpeta de datos de la Aplicación.
            if (!Directory.Exists(Parámetros.PathDatos))
                Directory.CreateDirectory(Parámetros.PathDatos);

            // Carga Propiedades
            Settings = Propiedades.Lee<PropiedadesAppNAS>(Parámetros.PathFicheroPropiedades);

            // Comprueba si ya hay otra instancia de la aplicación operativa
            if ((Process.GetProcessesByName("WelneTro").Count() > 1) && !Settings.Reiniciando)
                {
                    // A second copy exits unless the previous process set Reiniciando while
                    // restarting, because in that case the old process is still alive for a
                    // moment.
                    Avisador.AvisaError(TextosGenerales.msgErrorAplicacionCorriendo, false);
                    Process.GetCurrentProcess().Kill();
                }
            // The flag is cleared and saved at once, so a later manual launch is checked again.
            Settings.Reiniciando = false;
            Settings.Guarda();

            // Primera ejecución de la aplicación. Guarda rutas por defecto.
            if (Settings.PrimeraEjecución)
            {
                // Default paths are written only on the first run, so paths edited afterwards are
                // kept.
                Settings.PathDatos = Parámetros.PathDatos;
                Settings.PathFicherosLog = Parámetros.PathCarpetaLog;
                Settings.PathFicheroLicencia = Parámetros.PathFicheroLicencia;
                Settings.PrimeraEjecución = false;
                Settings.Guarda();

                // Carpeta de Log
                if (!Directory.Exists(Settings.PathFicherosLog))
                    Directory.CreateDirectory(Settings.PathFicherosLog);
            }

            // Comprueba Licencia
            Licencia = new Licencia(Parámetros.PathFicheroLicencia, "GARDEMEX"); // Licencia de la aplicación

            // Configura el idioma de los textos
            string AuxIdioma = Settings.Idioma;
            // Settings.Idioma holds a bare code such as "es" or "en". A value that CultureInfo
            // does not recognise throws here during startup.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(AuxIdioma);  // "en-US"
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(AuxIdioma);

            // Inicia el log de la aplicación
            if (Settings.ActivarLog)
            {
                Logger.PathFicherosLog = Settings.PathFicherosLog;
                Logger.PrefijoNombrefichero = "GARDEMEX_";
                Logger.NombreApp = "GARDEMEX";
                Logger.DescApp = "Aplicación envío Audio para Millenniumm IP";
                Logger.Separación = FormasSeparación.Tabulador;
                Logger.TamañoMaximoFichero = 100;
                Logger.PeriodoAGuardar = new TimeSpan(10, 0, 0, 0);
                Logger.NivelAGuardar = NivelesLog.Info;
                Logger.OnError += Logger_OnError;

                // Lanza el Logger
                Logger.Start();

                // Primera línea del Log
                Logger.Log(NivelesLog.Debug, "Aplicación iniciada");
            }

            // Espera al menos un segundo para mostrar el logo inicial de la aplicación.
            TimeSpan Espera = new TimeSpan(0, 0, 0, 1);
            // Close with a one-second TimeSpan fades the splash out over that second.
            s.Close(Espera);
        }


        /// <summary>
        /// Gestiona los errores de Logger.
        /// </summary>
        private void Logger_OnError(string Error)
        {
            // Mensaje sin copia a Log
            Avisador.AvisaError("ERROR GRAVE EN LOGGER:\r\n" + Error + "\r\nLogger detenido", false);
        }

        #endregion



    }
}
