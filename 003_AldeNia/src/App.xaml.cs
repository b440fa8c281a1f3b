/*
 * Starts the WPF application. It picks an access level from the command line and the Shift key,
 * prepares the data folder and saved settings, loads the licence, optionally connects the logger
 * to a log window, and opens the configuration database. Once the database is open, its stored
 * language sets the thread cultures, and an access dialog may fix the final NivelAcceso. Settings,
 * Licencia, VLog and NivelAcceso are public statics filled during startup. The handlers send
 * database and logger errors to user messages and to the log, and the exit handler closes the
 * database.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using AldeNia.Properties;

namespace AldeNia
{
	/// <summary>
	/// Lógica de interacción para App.xaml
	/// </summary>
	public partial class App : Application
	{
		public static VentanaLog VLog;
		public static ZALREBEX.Licencia.Licencia Licencia;

		public new static ZALREBEX.Definiciones.NivelesAcceso NivelAcceso { get; set; } = ZALREBEX.Definiciones.NivelesAcceso.Desconocido;

		public new static PropiedadesAppLite Settings { get; set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			
			// Keeps the application running until Shutdown is called explicitly, so closing the
			// access dialog shown before any main window does not end the process.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;

			Avisador.NombreAplicacion = Textos.NombreAplicación;

			string ClaveAcceso = ZALREBEX.SEC2.P1b();
			string IdiomaLectura = "es";

			//-------------------------------------------------------------
			//      Parámetros de arranque
			//-------------------------------------------------------------
			if (e.Args.Length > 0)
			{
				// The comparison ignores case, so "developer" or "Desarrollador" as the first
				// argument both request developer level.
				if (e.Args[0].ToUpper() == "DEVELOPER" || e.Args[0].ToUpper() == "DESARROLLADOR")
					NivelAcceso = NivelesAcceso.Desarrollador;
			}

			// Holding Shift during launch also requests developer level, even without arguments.
			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
				NivelAcceso = NivelesAcceso.Desarrollador;


			//-------------------------------------------------------------
			//      Creación (o lectura) de ficheros y carpetas necesarios
			//-------------------------------------------------------------
			if (!System.IO.Directory.Exists(Parámetros.PathDatos))
				System.IO.Directory.CreateDirectory(Parámetros.PathDatos);

			Settings = ZALREBEX.AccesoDatosConfig.Propiedades.Lee<PropiedadesAppLite>(Parámetros.PathFicheroPropiedades);
			// On first run, the default paths are copied into the settings and saved, and the flag
			// is cleared, so later runs use the stored values.
			if (Settings.PrimeraEjecución)
			{
				Settings.PathDatos = Parámetros.PathDatos;
				Settings.PathFicherosLog = Parámetros.PathCarpetaLog;
				Settings.PathFicheroLicencia = Parámetros.PathFicheroLicencia;
				Settings.PrimeraEjecución = false;
				Settings.Guarda();
				if(!System.IO.Directory.Exists(Settings.PathFicherosLog))
					System.IO.Directory.CreateDirectory(Settings.PathFicherosLog);
			}

			Licencia = new ZALREBEX.Licencia.Licencia(Parámetros.PathFicheroLicencia, "AldeNia");
			// A value of -1 leaves Parámetros.NumMaxEquipos at its existing value; any other value
			// replaces it.
			if (Licencia.NumeroEquipos != -1)
				Parámetros.NumMaxEquipos = Licencia.NumeroEquipos;

			//-------------------------------------------------------------
			//      Creación del servicio de log a ventana
			//-------------------------------------------------------------
			if (Settings.ActivarLog)
			{
				// VLog is only created when logging is active, so VLog stays null otherwise.
				VLog = new VentanaLog();
				VLog.ViewModel.TituloVentana = Textos.NombreAplicación + " - Log";
				Logger.PathFicherosLog = Settings.PathFicherosLog;
				// Only "CSV" selects comma separation; any other value, including null, falls back
				// to tab.
				switch (Settings.LogFormato)
				{
					case "CSV": Logger.Separación = FormasSeparación.Coma; break;
					default: Logger.Separación = FormasSeparación.Tabulador; break;
				}

				Logger.TamañoMaximoFichero = Settings.LogMaxFileSize;
				// LogCaducidad is taken as a number of days, so a value of 30 gives a 30-day
				// period.
				Logger.PeriodoAGuardar = new TimeSpan(Settings.LogCaducidad, 0, 0, 0);
				Logger.NivelAGuardar = (NivelesLog)Settings.NivelLog;
				Logger.OnError += Logger_OnError;
				Logger.OnNuevaEntrada += VLog.ViewModel.NuevaLinea;
				Logger.Start();
			}
			Logger.Log(NivelesLog.Info, "Aplicación iniciada");

			//-------------------------------------------------------------
			//      Apertura del fichero de configuración
			//-------------------------------------------------------------
			DatosConfig.TituloDialogos = Textos.NombreAplicación;
			DatosConfig.PathFicheroConfig = Settings.PathDatos;
			DatosConfig.NombreFicheroConfig = Settings.NombreFicheroDatos;
			// The embedded database resource is given as the default file, used when no
			// configuration file exists yet.
			DatosConfig.FicheroConfigDefecto = App.ResourceAssembly.GetManifestResourceStream("AldeNia.AldeNia_Data.db");
			DatosConfig.Password = ClaveAcceso;
			DatosConfig.OnError += DatosConfig_OnError;
			DatosConfig.OnLog += DatosConfig_OnLog;

			DatosConfig.Abre(new VersionBaseDatos("Lite_V5"));
			if(DatosConfig.Abierta)
			{
				// If the "Idioma" parameter is missing, the empty string gives the invariant
				// culture.
				IdiomaLectura = DatosConfig.ParámetroString("Idioma", "");

				System.Threading.Thread.CurrentThread.CurrentCulture =
					new System.Globalization.CultureInfo(IdiomaLectura);
				System.Threading.Thread.CurrentThread.CurrentUICulture =
					new System.Globalization.CultureInfo(IdiomaLectura);

				//-------------------------------------------------------------
				//      Muestra la ventana de verificación de usuario
				//-------------------------------------------------------------
				// Con control de usuarios, el modo desarrollador pedido al arrancar también pasa por la clave
				if (NivelAcceso != ZALREBEX.Definiciones.NivelesAcceso.Desarrollador || ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroBool("ActivarControlUsuarios", false))
				{
					if (ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroBool("ActivarControlUsuarios", false))
					{
						VentanaAcceso V_Acceso = new VentanaAcceso();
						V_Acceso.ClaveAccesoAdmin = ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroString("PasswordAdmin", "");
						V_Acceso.ClaveAccesoUser = ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroString("PasswordUsuario", "");

						// Any stored value other than "ADMIN" (ignoring case) preselects the user
						// level in the dialog.
						switch (ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroString("UltimoAcceso", "").ToUpper())
						{
							case "ADMIN": V_Acceso.NivelAcceso = ZALREBEX.Definiciones.NivelesAcceso.Admin; break;
							default: V_Acceso.NivelAcceso = ZALREBEX.Definiciones.NivelesAcceso.Usuario; break;
						}

						// If the dialog is cancelled or closed without success, the process exits
						// with code -2.
						var R = V_Acceso.ShowDialog();
						if (R == true)
						{
							// y sólo se mantiene con la clave de administrador
							if (NivelAcceso != NivelesAcceso.Desarrollador || V_Acceso.NivelAcceso != NivelesAcceso.Admin)
								NivelAcceso = V_Acceso.NivelAcceso;
							// The level that was just used is saved as "UltimoAcceso", so the next
							// start preselects it.
							if (V_Acceso.NivelAcceso == NivelesAcceso.Admin)
								DatosConfig.GuardaParámetro("UltimoAcceso", "Admin", true);
							else
								DatosConfig.GuardaParámetro("UltimoAcceso", "User", true);
						}
						else
							Environment.Exit(-2);


					}
					else
					{
						// Without user control, every non-developer start is granted Admin, and
						// the dialog is shown without asking for a password.
						NivelAcceso = NivelesAcceso.Admin;
						VentanaAcceso V_Acceso = new VentanaAcceso() { PedirClave = false };
						V_Acceso.ShowDialog();
					}
                }

				// The base startup logic runs only when the configuration database has opened.
				base.OnStartup(e);
			}
			else
			{
				// The logger is stopped before the error message is shown and the process exits
				// with code -1.
				Logger.Log(NivelesLog.Error, "No se puede acceder al fichero de configuración");
				Logger.Stop();
				Avisador.AvisaError(Textos.msgErrFicheroConfig, false);
				Environment.Exit(-1);
			}
		}

		private void DatosConfig_OnError(string Error)
		{
			ZALREBEX.Avisos.Avisador.AvisaError("ERROR GRAVE EN ACCESO A BBDD:\r\n" + Error, false);
		}

		private void DatosConfig_OnLog(NivelesLog Nivel, string Mensaje)
		{
			Logger.Log(Nivel, "Config->" + Mensaje);
		}

		private void Logger_OnError(string Error)
		{
			ZALREBEX.Avisos.Avisador.AvisaError("ERROR GRAVE EN LOGGER:\r\n" + Error 
				+ "\r\nLogger detenido", false);
		}

		public static void MensajeError(string Origen, Exception Ex)
		{
			// Origen and the exception message are passed as the first and second format arguments
			// of the localized text.
			string Mensaje = string.Format(AldeNia.Properties.Textos.msgError, 
				Origen, Ex.Message);
			Avisador.AvisaError(Mensaje, false);
			Logger.Log(NivelesLog.Error, Mensaje);
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// Closes the configuration database when the application exits.
			ZALREBEX.AccesoDatosConfig.DatosConfig.Cierra();
		}

		public static void LogTest()
		{
			// Writes 100 numbered Info entries, 0 to 99, to exercise the logger.
			for (int i = 0; i < 100; i++)
			{
				Logger.Log(NivelesLog.Info, string.Format("Test log desde App - {0}", i));
			}
		}
	}
}
