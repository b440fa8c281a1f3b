/*
 * Starts the application and holds the state the main window reads later: the static Settings,
 * NivelAcceso, Licencia and VLog. The access level comes first, from the first argument or a held
 * Shift key. Next the data folder is made sure to exist, settings are loaded (with paths filled in
 * on the first run), the licence is loaded, and logging is set up and started if enabled. Then the
 * configuration database is opened. If it opens, its "Idioma" parameter sets the culture, the
 * access dialog settles the final level, and the main window is shown; otherwise, or if the login
 * is cancelled, the process exits.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.IO;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;

using ZALREBEX.Log;
using ZALREBEX.Licencia;
using ZALREBEX.Definiciones;
using ZENMEDEX.Properties;
using AldeNia;
using System.Threading;
using System.Globalization;

namespace ZENMEDEX
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Variables
        public static string VerApp { get; } = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        public static string VerLib { get; } = System.Reflection.Assembly.GetAssembly(typeof(DatosConfig)).GetName().Version.ToString(3);

        public static PropiedadesAppRES Settings { get; set; }
        public static VentanaLog VLog;
        /// <summary>
        /// Starts as Desconocido and is raised during startup; VentanaPrincipal reads it to decide
        /// admin permissions.
        /// </summary>
        public static NivelesAcceso NivelAcceso { get; set; } = NivelesAcceso.Desconocido;

        public static Licencia Licencia;
        #endregion
        #region Eventos override
        protected override void OnStartup(StartupEventArgs e)
        {
            //Hasta que se muestre la ventana principal, cerrar otra ventana (acceso) no termina la aplicación
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Avisador.NombreAplicacion = Textos.NombreAplicación;
            // The value returned here becomes DatosConfig.Password, so it must be obtained before
            // the database is opened.
            string ClaveDatos = ZALREBEX.SEC2.P1b();

            string Idioma = "es";

            //Parámetros de la aplicación

            //Argumentos
            //Para modo developer usar parámetro DEVELOPER o Desarrollador
            if (e.Args.Length > 0)
            {
                // Only the first argument is checked, case-insensitively, so "developer" or
                // "Desarrollador" both work.
                if (e.Args[0].ToUpper() == "DEVELOPER" || e.Args[0].ToUpper() == "DESARROLLADOR")
                {
                    NivelAcceso = NivelesAcceso.Desarrollador;
                }
            }

            //SHIFT
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
            {
                NivelAcceso = NivelesAcceso.Desarrollador;
            }

            // The data folder must exist before the properties file inside it is read.
            if (!Directory.Exists(Parámetros.PathDatos))
            {
                Directory.CreateDirectory(Parámetros.PathDatos);
            }

            //Se cargan los parámetros de la aplicación
            Settings = Propiedades.Lee<PropiedadesAppRES>(Parámetros.PathFicheroPropiedades);

            //Primera ejecución
            if (Settings.PrimeraEjecución)
            {
                // On the first run the default paths are copied into the settings and saved with
                // the flag cleared, so later runs use whatever paths are stored.
                Settings.PathDatos = Parámetros.PathDatos;
                Settings.PathFicherosLog = Parámetros.PathCarpetaLog;
                Settings.PathFicheroLicencia = Parámetros.PathFicheroLicencia;

                Settings.PrimeraEjecución = false;
                Settings.Guarda();

                //Comprueba la existencia de la carpeta donde se guardarán los ficheros del log
                //Del fichero de datos ya se ocupará DatosConfig en su primera ejecución

                if (!Directory.Exists(Settings.PathFicherosLog))
                {
                    Directory.CreateDirectory(Settings.PathFicherosLog);
                }
            }

            // Built from the licence file path whatever the settings say; the main window later
            // uses Valida, NumeroEquipos and the demo timer events.
            Licencia = new Licencia(Parámetros.PathFicheroLicencia, "ZALREBEX_RES");

            #region Parámetros log
            if (Settings.ActivarLog)
            {
                // The log window exists only when logging is enabled, so VLog stays null otherwise
                // and every later use checks for that.
                VLog = new VentanaLog();
                VLog.ViewModel.TituloVentana = Textos.NombreAplicación + " - Log";
                VLog.Title = VLog.ViewModel.TituloVentana;

                Logger.PathFicherosLog = Settings.PathFicherosLog;
                Logger.PrefijoNombrefichero = "ZALREBEX_RES_";
                Logger.NombreApp = "1812-ZALREBEX_RES";
                Logger.DescApp = "Aplicación envío eventos remotos para Millenniumm IP";
                Logger.VersionApp = "App=" + VerApp +" Lib=" + VerLib;

                // "CSV" selects commas; "TAB" and any other value, including an empty one, fall
                // through to tabs.
                switch (Settings.LogFormato)
                {
                    case "CSV":
                        Logger.Separación = FormasSeparación.Coma;
                        break;

                    case "TAB":
                    default:
                        Logger.Separación = FormasSeparación.Tabulador;
                        break;
                }

                Logger.TamañoMaximoFichero = Settings.LogMaxFileSize;
                // LogCaducidad counts days, so a value of 30 gives a TimeSpan of 30 days.
                Logger.PeriodoAGuardar = new TimeSpan(Settings.LogCaducidad, 0, 0, 0);
                Logger.NivelAGuardar = (NivelesLog)Settings.NivelLog;
                Logger.OnError += Logger_OnError;
                // Each new log entry is also pushed to the log window's view model, so it must be
                // subscribed before Start.
                Logger.OnNuevaEntrada += VLog.ViewModel.NuevaLinea;

                Logger.Start();
            }
            #endregion
            Logger.Log(NivelesLog.Aplicacion, "Aplicación iniciada");

            #region Config equipos
            DatosConfig.TituloDialogos = Textos.NombreAplicación;
            DatosConfig.PathFicheroConfig = Settings.PathDatos;
            DatosConfig.NombreFicheroConfig = Settings.NombreFicheroDatos;
            // The embedded database is passed as a stream for DatosConfig to use as its default
            // configuration file.
            DatosConfig.FicheroConfigDefecto = Application.ResourceAssembly.GetManifestResourceStream("ZENMEDEX.ZALREBEX_RES_Data.db");
            DatosConfig.Password = ClaveDatos;

            DatosConfig.OnError += DatosConfig_OnError;
            DatosConfig.OnLog += DatosConfig_OnLog;

            DatosConfig.Abre(new VersionBaseDatos("RES_V1"));

            if (DatosConfig.Abierta)
            {
                Idioma = DatosConfig.ParámetroString("Idioma", "");

                // An empty "Idioma" parameter yields CultureInfo(""), the invariant culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(Idioma);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Idioma);

                #region Login usario
                // Con control de usuarios, el modo desarrollador pedido al arrancar también pasa por la clave
                if (NivelAcceso != NivelesAcceso.Desarrollador || DatosConfig.ParámetroBool("ActivarControlUsuarios", false))
                {
                    if (DatosConfig.ParámetroBool("ActivarControlUsuarios", false))
                    {
                        VentanaAcceso VA = new VentanaAcceso();
                        VA.ClaveAccesoAdmin = DatosConfig.ParámetroString("PasswordAdmin","");
                        VA.ClaveAccesoUser = DatosConfig.ParámetroString("PasswordUsuario","");

                        // "ADMIN" preselects the admin level; any other stored value, including an
                        // empty one, preselects the user level.
                        switch(DatosConfig.ParámetroString("UltimoAcceso","").ToUpper())
                        {
                            case "ADMIN":
                                VA.NivelAcceso = NivelesAcceso.Admin;
                                break;

                            default:
                            case "USER":
                                VA.NivelAcceso = NivelesAcceso.Usuario;
                                break;
                        }

                        bool? Logeão = VA.ShowDialog();
                        if (Logeão == true)
                        {
                            // y sólo se mantiene con la clave de administrador
                            if (NivelAcceso != NivelesAcceso.Desarrollador || VA.NivelAcceso != NivelesAcceso.Admin)
                            {
                                NivelAcceso = VA.NivelAcceso;
                            }

                            if (VA.NivelAcceso == NivelesAcceso.Admin)
                            {
                                // The level just used is stored so the next start preselects it.
                                DatosConfig.GuardaParámetro("UltimoAcceso", "Admin", true);
                            }
                            else
                            {
                                DatosConfig.GuardaParámetro("UltimoAcceso", "User", true);
                            }
                        }
                        else
                        {
                            // Exit code -2 marks a cancelled or failed login, unlike -1 for an
                            // unreadable configuration.
                            System.Environment.Exit(-2);
                        }
                    }
                    else
                    {
                        // Without user control every user gets admin rights, and the dialog is
                        // still shown but with PedirClave off, so its result is ignored.
                        NivelAcceso = NivelesAcceso.Admin;

                        VentanaAcceso VA = new VentanaAcceso();
                        VA.PedirClave = false;
                        VA.ShowDialog();
                    }
                }


                #endregion

                VentanaPrincipal VP = new VentanaPrincipal();

                // With an invalid licence the main window keeps its default limit of 40 devices.
                if (Licencia.Valida)
                {
                    VP.NumMaxEquipos = Licencia.NumeroEquipos;
                }

                // Only now does closing the main window end the application, because the access
                // dialog is already closed.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                VP.Show();
            }
            else
            {
                Logger.Log(NivelesLog.Error, "No se puede acceder al fichero de configuración");
                Logger.Stop();
                Avisador.AvisaError(Textos.msgErrFicheroConfig);
                // The logger is stopped before the error box so the failure entry is written
                // before the process exits.
                Environment.Exit(-1);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Database errors are reported to the user only, not logged.
        /// </summary>
        private void DatosConfig_OnError(string Error)
        {
            Avisador.AvisaError("ERROR GRAVE EN ACCESO A BBDD:\r\n" + Error);
        }

        private void DatosConfig_OnLog(NivelesLog Nivel, string Mensaje)
        {
            // The "Config->" prefix marks entries that come from the database layer.
            Logger.Log(Nivel, "Config->" + Mensaje);
        }

        private void Logger_OnError(string Error)
        {
            Avisador.AvisaError("ERROR GRAVE EN LOGGER:\r\n" + Error + "\r\nLogger detenido");
        }

        /// <summary>
        /// Textos.msgError is formatted with the origin as {0} and the exception message as {1},
        /// then the same text is shown and logged.
        /// </summary>
        public static void MensajeError(string Origen, Exception Ex)
        {
            string Mensaje = string.Format(Textos.msgError, Origen, Ex.Message);
            Avisador.AvisaError(Mensaje);
            Logger.Log(NivelesLog.Error, Mensaje);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Closes the configuration database when the application exits.
            DatosConfig.Cierra();
        }

        public static void LogTest()
        {
            // Writes 100 numbered entries, 0 to 99, at Aplicacion level.
            for (int i = 0; i < 100; i++)
            {
                Logger.Log(NivelesLog.Aplicacion, string.Format("Test log desde App - {0}", i));
            }
        }

    }
}
