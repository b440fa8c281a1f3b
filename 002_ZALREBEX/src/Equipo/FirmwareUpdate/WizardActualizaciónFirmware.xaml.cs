using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using Microsoft.VisualStudio.Threading;
using System.Runtime.CompilerServices;

using System.Windows.Threading;

using ZALREBEX.Avisos;
using ZALREBEX.Log;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Equipo.SSH_SCP;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config.UCI;
using Conversiones = ZALREBEX.Definiciones.Conversiones;
using ZALREBEX.Codigo_fuente.Actualizador;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Web;
using System.Threading;


namespace ZALREBEX.Equipo.FirmwareUpdate
{
	/// <summary>
	/// Lógica de interacción para Wizard.xaml
	/// </summary>
	public partial class WizardActualización : Window, INotifyPropertyChanged
	{
		//------------------------------------------------------------
		// Props
		//------------------------------------------------------------

		public event Log.OnLogEventHandler OnLog;
		PaqueteActualización Paquete { get; set; }
		public string MensajeProgreso { get => mMensajeProgreso; set { mMensajeProgreso = value; NotifyPropertyChanged(); } }
		public string TextoBotonCerrar { get => mTextoBotonCerrar; set { mTextoBotonCerrar = value; NotifyPropertyChanged(); } }
		int PaginaAnterior;
		public bool MostrarBotonNueva { get => mMostrarBotonNueva; set { mMostrarBotonNueva = value; NotifyPropertyChanged(); } }


		//------------------------------------------------------------
		// Implementación de INotifyPropertyChanged
		//------------------------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String Propiedad = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(Propiedad));
		}

		//------------------------------------------------------------
		// Variables
		//------------------------------------------------------------
		public string PathTemporal { get; set; } = @"C:\Temp\ActFirmw\";
		List<FirmwareUpdater> ListaUpdaters = new List<FirmwareUpdater>();
		//Esta variable representa el indice de columna de la página activa. Columna 0==Pagina1.
		int Pagina = 1;

		bool Actualizando;
		bool Descargando;
		const int NumPaginas = 3; //Número de páginas que tiene el wizard
		bool EquiposBuscados = false;
		int NumEquiposActualizar = 0; //Número de equipos de la lista de equipos a actualizar
		int NumActualizados = 0; //Número de equipos actualizados y terminados el proceso
		List<FirmwareUpdater> PendientesVerificar = new List<FirmwareUpdater>();
		DispatcherTimer TimerVerificacion = new DispatcherTimer();
		int PeriodoVerificacion = 60; //Periodo de verificación en segundos. Valor es sobreescrito por el paquete
		TimeSpan TimeOutVerificacion = TimeSpan.FromMinutes(30); //Tiempo tras el que se aborta el proceso de verificación. Valor es sobreescrito por el paquete
		DateTime InicioVerificacion;

		//Maximo número de actualizaciones en paralelo a efectuar. Nunca recibir un valor <1. Es compartido para todos los updaters
		const int NumUpdatersSimultaneos = 10;
		SemaphoreSlim SemaforoActsParalelas = new SemaphoreSlim(NumUpdatersSimultaneos, NumUpdatersSimultaneos);
		//
		CancellationTokenSource CanceladorEsperas = new CancellationTokenSource();
		CancellationToken TokenCanceladorEsperas;
		//
		JoinableTaskContext joinableTaskContext = new JoinableTaskContext();
		string mTextoBotonCerrar = Properties.TextosWizardFirmwareUpdate.btnCerrar;
		ActualizadorFirmware actualizadorFirmware;
		static List<StackPanel> downloadsPanel;
		string mMensajeProgreso;
		bool mMostrarBotonNueva;
		//------------------------------------------------------------
		// Constructores
		//------------------------------------------------------------

		public WizardActualización()
		{
			InitializeComponent();
			this.DataContext = this;

			ContPropiedades.Visibility = Visibility.Hidden;
			GridPropiedadesPaquete.Children.Clear();

			Pagina = 1;
			MuestraPaginaActiva();

			actualizadorFirmware = new ActualizadorFirmware();
			GestionaFirmwares();

		}

		//---------------------------------------------------------------------------
		// Muestra la página nº Pagina(variable)
		//---------------------------------------------------------------------------
		private void MuestraPaginaActiva()
		{

			Pagina1.Visibility = (Pagina == 1) ? Visibility.Visible : Visibility.Collapsed;
			Pagina2.Visibility = (Pagina == 2) ? Visibility.Visible : Visibility.Collapsed;
			Pagina3.Visibility = (Pagina == 3) ? Visibility.Visible : Visibility.Collapsed;

			if (Pagina == 2 && PaginaAnterior == 1)
			{
				//Entramos en la página del listado de equipos. Aún no se han buscado. Las busco y las añado a la lista
				BuscaEquiposYCreaListaAsync();
			}

			if (Pagina == 3)
			{
				//Entramos en la página de resumen de actualización. Filtramos sólo equipos aplicabales y que queramos actualizar
				FiltraListaEquiposActualizables();
			}


			//Activo botones
			btnAnterior.IsEnabled = !Actualizando && Pagina > 1;
			btnSiguiente.IsEnabled = ((Paquete!=null && Paquete.Correcto) && Pagina < NumPaginas && !Actualizando);

			PaginaAnterior = Pagina;
		}
		//---------------------------------------------------------------------------
		// Buca los equipos en la red y crea la lista de equipos a mostrar
		//---------------------------------------------------------------------------
		private async Task BuscaEquiposYCreaListaAsync()
		{
			Mouse.OverrideCursor = Cursors.Wait;

			//Borro lista de actualizadores
			ListaActualizadoresPag2.Children.Clear();
			ListaActualizadoresPag3.Children.Clear();
			ListaUpdaters.Clear();

			//Busco equipos
			await BuscadorEquipos.BuscaEquiposAsync();

			if (BuscadorEquipos.ListaEquipos.Count > 0)
			{
				List<DatosBasicosEquipo> ListaEqipages = BuscadorEquipos.ListaEquipos.OrderBy(e => e.Nombre).ToList();

				//Muestro lista, oculto mensaje de sin equipos
				ContActualizadoresPag2.Visibility = Visibility.Visible;
				ContActualizadoresPag3.Visibility = Visibility.Visible;
				lblSinEquiposPg2.Visibility = Visibility.Hidden;
				lblSinEquiposPg3.Visibility = Visibility.Hidden;


				//Creo lista de actualizadores
				for (int i = 0; i < ListaEqipages.Count; i++)
				{

					//Creo controles actualizadores firmware y los añado a las dos listas
					FirmwareUpdater FWU = new FirmwareUpdater();
					FWU.Paquete = Paquete;
					FWU.DatosEquipo = ListaEqipages[i];
					FWU.AccederPorIP = true;
					//Me suscribo a eventos de este FWU
					FWU.OnError += FWU_OnError;
					FWU.OnLog += FWU_OnLog;
					FWU.OnTerminado += FWU_OnTerminado;
					FWU.OnVerificarVersion += FWU_OnVerificarVersion;
					//
					ListaUpdaters.Add(FWU);
					//
					CtrlActualizadorFirmware CAF1 = new CtrlActualizadorFirmware();
					CAF1.FWU = FWU;
					CAF1.Visibility = System.Windows.Visibility.Visible;
					CAF1.VerConfig = true;
					CAF1.VerEstado = false;
					ListaActualizadoresPag2.Children.Add(CAF1);
					//
					CtrlActualizadorFirmware CAF2 = new CtrlActualizadorFirmware();
					CAF2.FWU = FWU;
					CAF2.Visibility = System.Windows.Visibility.Visible;
					CAF2.VerConfig = false;
					CAF2.VerEstado = true;
					ListaActualizadoresPag3.Children.Add(CAF2);
				}
			}
			else
			{
				//Muestro mensaje de sin equipos, oculto lista
				ContActualizadoresPag2.Visibility = Visibility.Hidden;
				lblSinEquiposPg2.Visibility = Visibility.Visible;
				ContActualizadoresPag3.Visibility = Visibility.Hidden;
				lblSinEquiposPg3.Visibility = Visibility.Visible;
			}

			EquiposBuscados = true;
			FiltraVerEquiposCompatibles();

			Mouse.OverrideCursor = null;
		}
		//---------------------------------------------------------------------------
		// 2019-03-26: Añadir equipo e IP manualmente
		//---------------------------------------------------------------------------
		private async void btnAñadirManualmente_Click(object sender, RoutedEventArgs e)
		{
			bool Encontrado = false;
			DatosBasicosEquipo DatosEquipo = new DatosBasicosEquipo();
			AvisadorProgeso Espera = null;
			try
			{
				//Prompt para añadir manualmente la IP
				InputBoxDirIP DialIP = new InputBoxDirIP();
				DialIP.Prompt = Properties.TextosWizardFirmwareUpdate.lblDialogEntradaIP;
				DialIP.Owner = this;
				DialIP.ShowDialog();
				if (DialIP.DialogResult == true)
				{
					string IP = DialIP.DirIP;
					//Muestro ventana espera
					Espera = new AvisadorProgeso(this, Properties.TextosWizardFirmwareUpdate.txtEsperaConectando, -1);
					await Espera.MuestraAsync();

					Mouse.OverrideCursor = Cursors.Wait;

					//Compruebo si la IP existe en la red haciendo conexión, coger datos equipo y añadir a la lista
					using (ClienteSshScp Cli = new ClienteSshScp(IP, false))
					{
						//Intento conexión
						await Cli.ConectaAsync();

						if (Cli.Conectado)
						{
							Encontrado = true;
							DatosEquipo.DirIP = IP;

							//Consulta de datos y añadir a la lista
							// -->Versión firmware
							string Fichero = await Cli.DescargaFicheroComoTextoAsync("/etc/fw_version");
							if (!string.IsNullOrEmpty(Fichero))
							{
								DatosEquipo.VersiónFirmware = new VersiónFirmwareEquipo(Fichero);
							}

							// -->Nombre, num serie
							Fichero = await Cli.DescargaFicheroComoTextoAsync("/etc/config/system");
							if (!string.IsNullOrEmpty(Fichero))
							{
								UCI_ConfigFile Config = new UCI_ConfigFile(Fichero, "System");
								DatosEquipo.Nombre = Config.GetValorOpcion("system", "hostname");
								DatosEquipo.NúmeroSerie = Config.GetValorOpcion("system", "serialnumber");
							}

							// -->Modo trabajo
							Fichero = await Cli.DescargaFicheroComoTextoAsync("/etc/config/supervisor");
							if (!string.IsNullOrEmpty(Fichero))
							{
								UCI_ConfigFile Config = new UCI_ConfigFile(Fichero, "supervisor");
								string Modo = Config.GetValorOpcion("services", "mode");
								DatosEquipo.Modo = Conversiones.ParseModoTrabajo(Modo);
							}

							// -->Modelo
							Fichero = await Cli.DescargaFicheroComoTextoAsync("/usr/share/norveza/egiref");
							DatosEquipo.Modelo = DefModelos.StringToIdModelo(Fichero);
						}

					}
					if (Encontrado)
					{
						//Si ya existe en la lista, no añadirlo. Comprobar por num serie
						bool Existente = false;
						foreach (object U in ListaActualizadoresPag2.Children)
						{
							if (U.GetType() == typeof(CtrlActualizadorFirmware) && (U as CtrlActualizadorFirmware).FWU.DatosEquipo.NúmeroSerie == DatosEquipo.NúmeroSerie)
							{
								Existente = true;
								break;
							}
						}
						if (Existente)
						{
							Espera.Close();
							Mouse.OverrideCursor = null;

							string Mensaje = string.Format(Properties.TextosWizardFirmwareUpdate.msrErrorEquipoRepe, IP, DatosEquipo.Nombre, DatosEquipo.NúmeroSerie);

							Avisador.AvisaError(this,Mensaje,"btnAñadirManualmente_Click");
						}
						else //Si no existe en la lista, añadir a ambas listas
						{
							//
							FirmwareUpdater FWU = new FirmwareUpdater();
							FWU.Paquete = Paquete;
							FWU.DatosEquipo = DatosEquipo;
							FWU.AccederPorIP = true;
							//Me suscribo a eventos de este FWU
							FWU.OnError += FWU_OnError;
							FWU.OnLog += FWU_OnLog;
							FWU.OnTerminado += FWU_OnTerminado;
							FWU.OnVerificarVersion += FWU_OnVerificarVersion;
							//
							ListaUpdaters.Add(FWU);
							//
							CtrlActualizadorFirmware CAF1 = new CtrlActualizadorFirmware();
							CAF1.FWU = FWU;
							CAF1.Visibility = System.Windows.Visibility.Visible;
							CAF1.VerConfig = true;
							CAF1.VerEstado = false;
							ListaActualizadoresPag2.Children.Add(CAF1);
							//
							CtrlActualizadorFirmware CAF2 = new CtrlActualizadorFirmware();
							CAF2.FWU = FWU;
							CAF2.Visibility = System.Windows.Visibility.Visible;
							CAF2.VerConfig = false;
							CAF2.VerEstado = true;
							ListaActualizadoresPag3.Children.Add(CAF2);

							FiltraVerEquiposCompatibles();

							//Oculto ventana espera
							Espera.Close();
							Mouse.OverrideCursor = null;

							Avisador.AvisaInfo(this,string.Format(Properties.TextosWizardFirmwareUpdate.msgEquipoAñadidoOk, DatosEquipo.Nombre, DatosEquipo.DirIP));

							ContActualizadoresPag2.Visibility = Visibility.Visible;
							lblSinEquiposPg2.Visibility = Visibility.Hidden;

							ContActualizadoresPag3.Visibility = Visibility.Visible;
							lblSinEquiposPg3.Visibility = Visibility.Hidden;
						}
					}
					else
					{
						//Oculto ventana espera
						Espera.Close();
						Mouse.OverrideCursor = null;
						Avisador.AvisaError(this, string.Format(Properties.TextosWizardFirmwareUpdate.msgErrorConexion, IP), "btnAñadirManualmente_Click");
					}
				}
			}
			catch (Exception Exc)
			{
				if (Espera != null)
				{
					Espera.Close();
				}
				Mouse.OverrideCursor = null;
				Log.Logger.Log(NivelesLog.Error, Exc.Message, "WizardActualizacionFirmware->btnAñadirManualmente()");
			}
		}
		//---------------------------------------------------------------------------
		// Filtrar lista de equipos actualizables en la página 3
		// En esta página sólo existen los equipos aplicables(filtrado o no por el cliente en la página2).
		// Fitra los equpos que el usuario ha checkeado aplicar en página 2
		//---------------------------------------------------------------------------
		void FiltraListaEquiposActualizables()
		{
			NumEquiposActualizar = 0;
			foreach (CtrlActualizadorFirmware U in ListaActualizadoresPag3.Children)
			{
				if (U.FWU.Aplicable && U.FWU.UsuarioQuiereAplicar)
				{
					//Quiere aplicar la actualización y es aplicable. Mostrar en la lista
					U.Visibility = Visibility.Visible;
					NumEquiposActualizar++;
				}
				else
				{
					U.Visibility = Visibility.Collapsed;
				}
			}

			lblSinEquiposPg3.Visibility =NumEquiposActualizar >0 ?  Visibility.Collapsed: Visibility.Visible; //Oculta mensaje de "sin equipos" en caso de que El lista de equipos;
			ListaActualizadoresPag3.Visibility = NumEquiposActualizar > 0 ? Visibility.Visible : Visibility.Collapsed; //Muestra la lista si existen equipos a actualizar

			//Compruebo si hay algún equipo pendiente de actualizar, desactivo el botón Iniciar de no haber equipos
			btnIniciar.IsEnabled = (NumEquiposActualizar == 0) ? false : true;
		}
		//---------------------------------------------------------------------------
		// Asigna el paquete actual a todos los actualizadores de la lista.
		//---------------------------------------------------------------------------
		void ActualizaPaqueteEnControles()
		{
			foreach (FirmwareUpdater U in ListaUpdaters)
			{
				U.Paquete = Paquete;
			}
		}
		//--------------------------------------------------------------------------------------------------
		// Actualiza el mensaje de progreso de la actualización y controla el momento en el que se termina
		//--------------------------------------------------------------------------------------------------
		void ActualizaMensajeProgreso()
		{
			//Actualiza mensaje de actualización
			if (NumActualizados < NumEquiposActualizar)
			{
				MensajeProgreso = string.Format(Properties.TextosWizardFirmwareUpdate.msgEstadoActualizacion, NumActualizados, NumEquiposActualizar);
				return;
			}

			//Se han actualizado todos los equipos. Compruebo proceso de verificación de versión
			if (PendientesVerificar.Count == 0)
			{
				//Termina el proceso
				MensajeProgreso = Properties.TextosWizardFirmwareUpdate.msgFinActualizacion;
				TextoBotonCerrar = Properties.TextosWizardFirmwareUpdate.btnCerrar;
				Actualizando = false;
				LanzaOnLog(NivelesLog.Info, "Proceso terminado para todos", "");
				MostrarBotonNueva = true;

				Avisador.AvisaInfo(Properties.TextosWizardFirmwareUpdate.msgfinal);
			}
			else
			{
				//Espera a verificar las versiones
				MensajeProgreso = Properties.TextosWizardFirmwareUpdate.msgEsperaVerificacion;
			}
		}
		//---------------------------------------------------------------------------
		// Muestra las propiedades del paquete en la página 1
		//---------------------------------------------------------------------------

		void MuestraPropiedadesPaquete()
		{
			GridPropiedadesPaquete.Children.Clear();
			GridPropiedadesPaquete.RowDefinitions.Clear();

			AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteVersion, Paquete.Version.ToString());
			AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteFecha, Paquete.Fecha);
			if (Paquete.ModelosAplicables != null)
			{
				AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteModelos, Paquete.ModelosAplicables.Aggregate((i, j) => i + ", " + j));
			}
			AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteVersionMinima, Paquete.VersionMinima.ToString());
			if (Paquete.VersionMaxima != null)
			{
				AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteVersionMaxima, Paquete.VersionMaxima.ToString());
			}
			if (Paquete.NumerosSerieAplicalbles != null)
			{
				AñadePropiedadPaquete(Properties.TextosWizardFirmwareUpdate.txtPaqueteNumsSerie, Paquete.NumerosSerieAplicalbles.Aggregate((i, j) => i + ", " + j));
			}

			ContPropiedades.Visibility = Visibility.Visible;

		}

		//---------------------------------------------------------------------------
		// Añadir nombre y valor de la propiedad al grid de propiedades del paquete
		//---------------------------------------------------------------------------

		void AñadePropiedadPaquete(string Nombre, string Valor)
		{
			//Añado fila al grid de propiedades
			GridPropiedadesPaquete.RowDefinitions.Add(new RowDefinition());

			Label L = new Label();
			L.Content = Nombre;
			L.FontWeight = FontWeights.SemiBold;
			L.HorizontalAlignment = HorizontalAlignment.Right;
			Grid.SetRow(L, GridPropiedadesPaquete.RowDefinitions.Count - 1);
			Grid.SetColumn(L, 0);
			GridPropiedadesPaquete.Children.Add(L);

			L = new Label();
			L.Content = Valor;
			L.HorizontalAlignment = HorizontalAlignment.Left;
			Grid.SetRow(L, GridPropiedadesPaquete.RowDefinitions.Count - 1);
			Grid.SetColumn(L, 1);
			GridPropiedadesPaquete.Children.Add(L);

		}

		/**********Nuevo código corporativo********************/
		// Popula tabla con firmwares disponibles en Servidor.
		void GestionaFirmwares()
		{
			if (actualizadorFirmware.LastFirmwares == null)
				return;
			TablaDescargas.Visibility = Visibility.Visible;
			downloadsPanel = new List<StackPanel>();
			for (int i = 0; i < actualizadorFirmware.LastFirmwares.Firmwares.Count; i++)
			{
				Codigo_fuente.Actualizador.Firmware firmware = actualizadorFirmware.LastFirmwares.Firmwares[i];
				string compatibleDevices = "v" + firmware.Version + Properties.TextosWizardFirmwareUpdate.txtEquiposCompatibles;
				bool primeraIt = true;
				foreach (string dev in firmware.Devices)
				{
					if (!primeraIt)
						compatibleDevices += ", ";
					else
						primeraIt = false;
					compatibleDevices += dev;
				}
				StackPanel actualDownload = new StackPanel();
				actualDownload.Orientation = Orientation.Horizontal;
				Button newButton = new Button();
				newButton.Name = "downloadButton" + i.ToString();
				newButton.Content = Properties.TextosWizardFirmwareUpdate.btnDescargar;
				newButton.Margin = new Thickness(5, 5, 5, 5);
				newButton.VerticalAlignment = VerticalAlignment.Center;
				this.Width = double.NaN;
				newButton.CommandParameter = firmware.Url;
				newButton.Click += BtnDescargarFirmware_Click;

				Label newLabel = new Label();
				newLabel.Name = "downloadLabel" + i.ToString();
				newLabel.Content = compatibleDevices;
				newLabel.FontWeight = FontWeights.Bold;
				newLabel.VerticalAlignment = VerticalAlignment.Center;

				ProgressBar newProgressBar = new ProgressBar();
				newProgressBar.Name = "downloadBar" + i.ToString();
				newProgressBar.Value = 0;
				newProgressBar.Height = 15;
				newProgressBar.Width = 150;
				newProgressBar.Visibility = System.Windows.Visibility.Hidden;

				actualDownload.Children.Add(newButton);
				actualDownload.Children.Add(newLabel);
				actualDownload.Children.Add(newProgressBar);
				DownloadGrid.Children.Add(actualDownload);
				downloadsPanel.Add(actualDownload);
			}
		}

		//Descarga un firmware desde el sevidor y da la opción de instalarlo.
		//downloadLink: URL de descarga del firmware.
		//indexDownload: índice de descarga entre los que hay en el servidor.
		void DownloadNewVersion(string downloadLink, int indexDownload)
		{
			try
			{
				string downloadPath = RutaDescarga(downloadLink);
				WebClient wc = new WebClient();

				Uri myUri = new Uri(downloadLink, UriKind.Absolute);

				var completed = new AutoResetEvent(false);
				bool cancelled = false;
				wc.DownloadFileAsync(myUri, downloadPath);
				wc.DownloadProgressChanged += (s, ev) =>
				{
					if (!cancelled)
					{
						if (!Descargando)
						{ //cancelar
							cancelled = true;
							wc.CancelAsync();
							return;
						}
						JoinableTaskFactory JTF = new JoinableTaskFactory(joinableTaskContext);
						JTF.Run(async () =>
						{
							await JTF.SwitchToMainThreadAsync();

							(downloadsPanel[indexDownload].Children[2] as ProgressBar).Value = ev.ProgressPercentage;
						});
					}
				};

				wc.DownloadFileCompleted += (s, ev) =>
				{
					completed.Set();
					JoinableTaskFactory JTF = new JoinableTaskFactory(joinableTaskContext);
					JTF.Run(async () =>
					{
						await JTF.SwitchToMainThreadAsync();
						if (Descargando)
						{
							Button updateImage = downloadsPanel[indexDownload].Children[0] as Button;
							updateImage.Content = Properties.TextosWizardFirmwareUpdate.btnSeleccionarDescarga;
							updateImage.Click -= BtnDescargarFirmware_Click;
							updateImage.Click += BtnInstalarFirmware_Click;
							(downloadsPanel[indexDownload].Children[2] as ProgressBar).Visibility = System.Windows.Visibility.Hidden;
						}
						Descargando = false;
					});
					LoadPackageMainThread(myUri.ToString());
				};
				completed.WaitOne();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}
		//Carga un paquete (firmware) para su posterior instalación.
		//downloadLink: URL de descarga del firmware.
		void LoadPackage(string downloadLink)
		{
			string filePath = RutaDescarga(downloadLink);
			Mouse.OverrideCursor = Cursors.Wait;

			//Si existe un paquete anterior, destruirlo
			if (Paquete != null)
			{
				Paquete.OnLog -= PaqueteActualización_OnLog;
				Paquete.Dispose();
			}


			Paquete = new PaqueteActualización();
			Paquete.OnLog += PaqueteActualización_OnLog;
			Paquete.NombreFicheroPaquete = filePath;
			Paquete.DescomprimirEnMemoria = false;
			Paquete.PathTemporal = this.PathTemporal;
			Paquete.Carga();



			if (Paquete.Correcto) //Pasa a página 2, el paquete se ha cargado correctamente
			{

				//Muestro el nuevo fichero seleccionado
				lblPaqueteSeleccionado.Content = filePath;

				//Asigno valores de verificación en función del paquete
				PeriodoVerificacion = Paquete.PeriodoVerificacion;
				TimeOutVerificacion = TimeSpan.FromMinutes(Paquete.TimeOutVerificacion);

				//Asigna el pquete actual a todos los updaters de la lista
				ActualizaPaqueteEnControles();

				//Muestro propiedades del paquete
				MuestraPropiedadesPaquete();

				//Muestra la página actual, que en este caso es la página de lista de equipos a actualizar
				MuestraPaginaActiva();
				Mouse.OverrideCursor = null;
			}
			else //No pasa a página 2
			{
				Mouse.OverrideCursor = null;
				Avisador.AvisaError(string.Format(Properties.TextosWizardFirmwareUpdate.msgErrorPaquete, Paquete.Error), true);
			}
		}
		//Ruta local (en la carpeta temporal) donde se guarda el firmware descargado.
		//downloadLink: URL de descarga del firmware.
		private static string RutaDescarga(string downloadLink)
		{
			int index = downloadLink.LastIndexOf("/") + 1;
			string fileName = System.IO.Path.GetFileName(downloadLink.Substring(index, downloadLink.Length - index));
			string basePath = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
			string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
			if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ||
				!string.Equals(System.IO.Path.GetDirectoryName(filePath).TrimEnd(System.IO.Path.DirectorySeparatorChar),
					basePath.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Nombre de fichero de descarga no válido", nameof(downloadLink));
			}
			return filePath;
		}
		//Función para cargar paquete en el hilo principal si es necesario.
		//downloadLink: URL de descarga del firmware.
		void LoadPackageMainThread(string downloadLink)
		{
			JoinableTaskFactory JTF = new JoinableTaskFactory(joinableTaskContext);
			JTF.Run(async () =>
			{
				await JTF.SwitchToMainThreadAsync();
				LoadPackage(downloadLink);
			});
		}


		//------------------------------------------------------------
		// Iniciar
		//------------------------------------------------------------
			
		private void BtnIniciar_Click(object sender, RoutedEventArgs e)
		{
			TokenCanceladorEsperas = CanceladorEsperas.Token;

			LanzaOnLog(Log.NivelesLog.Info, "Proceso iniciado", "BtnIniciar_Click");
			ActualizaMensajeProgreso();
			//Escondo el botón de iniciar y muestro el progreso
			btnIniciar.Visibility = Visibility.Hidden;
			lblEstadoProceso.Visibility = Visibility.Visible;
			ActualizaMensajeProgreso();
			btnCerrar.Content = Properties.TextosWizardFirmwareUpdate.btnCancelar;

			Actualizando = true;

			//Escondo el botón de volver atrás y siguiente
			btnAnterior.Visibility = Visibility.Hidden;
			btnSiguiente.Visibility = Visibility.Hidden;


			//Actualizo los seleccionados
			foreach (FirmwareUpdater U in ListaUpdaters)
			{
				if (U.UsuarioQuiereAplicar && U.Aplicable)
					U.ActualizaAsync(SemaforoActsParalelas, TokenCanceladorEsperas);
			}

		}
		//---------------------------------------------------------------------------
		// Busca el paquete de actualización que aplicará. Seleccionar en dialogo
		//---------------------------------------------------------------------------
		private void BtnBuscarPaquete_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.DefaultExt = ".efu"; // Required file extension 
			dlg.Filter = "NORVEZA Firmware Update (*.efu)|*.efu|Todos archivos (*.*)|*.*";  // Optional file filter

			// Show save file dialog box
			Nullable<bool> Resul = dlg.ShowDialog();

			// Process save file dialog box results
			if (Resul == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;

				//Si existe un paquete anterior, destruirlo
				if (Paquete != null)
				{
					Paquete.OnLog -= PaqueteActualización_OnLog;
					Paquete.Dispose();
				}

				//Creo un paquete y cargo el fichero desde el disco, obtengo: (1)Error/Correcto, (2)Lista Archivos a tranferir
				//Cargo el paquete y los archivos que contiene en memoria intentando guardar el máximo posible.
				//En caso que la carga no sea posible pasa/mantiene el modo antiguo (se muestra mensaje descripción error)

				Paquete = new PaqueteActualización();
				Paquete.OnLog += PaqueteActualización_OnLog;
				Paquete.NombreFicheroPaquete = dlg.FileName;
				Paquete.DescomprimirEnMemoria = false;
				Paquete.PathTemporal = this.PathTemporal;
				Paquete.Carga();

				if (Paquete.Correcto)//Pasa a página 2, el paquete se ha cargado correctamente
				{

					//Muestro el nuevo fichero seleccionado
					lblPaqueteSeleccionado.Content = dlg.FileName;

					//Asigno valores de verificación en función del paquete
					PeriodoVerificacion = Paquete.PeriodoVerificacion;
					TimeOutVerificacion = TimeSpan.FromMinutes(Paquete.TimeOutVerificacion);

					//Asigna el pquete actual a todos los updaters de la lista
					ActualizaPaqueteEnControles();

					//Muestro propiedades del paquete
					MuestraPropiedadesPaquete();

					//Muestra la página actual, que en este caso es la página de lista de equipos a actualizar
					MuestraPaginaActiva();
					Mouse.OverrideCursor = null;
				}
				else //No pasa a página 2
				{
					Mouse.OverrideCursor = null;
					Avisador.AvisaError(string.Format(Properties.TextosWizardFirmwareUpdate.msgErrorPaquete, Paquete.Error), true);

				}
			}


		}

		private void BtnDescargarFirmware_Click(object sender, RoutedEventArgs e)
		{
			if (Descargando == false)
			{
				Button actualButton = (Button)sender;
				string name = actualButton.Name;
				int downloadIndex = Int32.Parse(name.Replace("downloadButton", ""));
				string downloadLink = actualButton.CommandParameter.ToString();
				(downloadsPanel[downloadIndex].Children[2] as ProgressBar).Visibility = Visibility.Visible;
				Descargando = true;
				Task.Run(() => { DownloadNewVersion(downloadLink, downloadIndex); });
			}
		}

		private void BtnInstalarFirmware_Click(object sender, RoutedEventArgs e)
		{
			Button actualButton = (Button)sender;
			LoadPackage(actualButton.CommandParameter.ToString());
		}
		//------------------------------------------------------------
		// Anterior
		//------------------------------------------------------------
		private void BtnAnterior_Click(object sender, RoutedEventArgs e)
		{
			if (Pagina > 1)
			{
				Pagina--;
				MuestraPaginaActiva();
			}
		}
		//------------------------------------------------------------
		// Siguiente
		//------------------------------------------------------------
		private void BtnSiguiente_Click(object sender, RoutedEventArgs e)
		{
			if (Pagina < NumPaginas)
			{
				Pagina++;
				MuestraPaginaActiva();
			}
		}
		//------------------------------------------------------------
		// Inicio del proceso de cierre de la ventana
		//------------------------------------------------------------
		private void MySelf_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (Descargando == true)
			{
				if (Avisador.PreguntaBool(Properties.TextosWizardFirmwareUpdate.txtCancelarDescarga, false, null))
				{
					Descargando = false;
				}
				else
				{
					e.Cancel = true;
					return;
				}
			}
			CanceladorEsperas.Cancel();
			if (Paquete != null)
			{
				Paquete.Dispose();
			}
			//Destruye los updaters
			foreach (FirmwareUpdater U in ListaUpdaters)
			{
				U.Dispose();
			}
		}

		private void BtnNueva_Click(object sender, RoutedEventArgs e)
		{
			//Resetea datos
			ContPropiedades.Visibility = Visibility.Hidden;
			GridPropiedadesPaquete.Children.Clear();

			//Resetea datos interface gráfica
			lblPaqueteSeleccionado.Content = Properties.TextosWizardFirmwareUpdate.txtSinSeleccionarActualizacion;
			btnNueva.Visibility = Visibility.Hidden;
			btnSiguiente.Visibility = Visibility.Visible;
			btnAnterior.Visibility = Visibility.Visible;
			btnSiguiente.IsEnabled = false;
			btnAnterior.IsEnabled = false;

			//Destruye el pquete
			if (Paquete != null)
			{
				Paquete.Dispose();
				Paquete = null;
			}

			//Resetea datos de proceso de actualización
			Actualizando = false;
			EquiposBuscados = false;
			NumActualizados = 0;
			btnIniciar.Visibility = Visibility.Visible;
			lblEstadoProceso.Visibility = Visibility.Hidden;
			ListaActualizadoresPag2.Children.Clear();
			ListaActualizadoresPag3.Children.Clear();
			ListaUpdaters.Clear();

			//Ir al inicio
			Pagina = 1;
			MuestraPaginaActiva();



		}
		
		//------------------------------------------------------------
		// Cancelar sin iniciar el proceso. Botón de cancelar situado en página 1, antes de seleccionar paquete
		// desde el diálogo (antes que arranque el asistente).
		//------------------------------------------------------------
		private void BtnCerrar_Click(object sender, RoutedEventArgs e)
		{
			if (Actualizando)
			{
				//Si se esta actualización el botón cancelar realiza una pregunta de confirmación
				if (Avisador.PreguntaBool(Properties.TextosWizardFirmwareUpdate.msgConfirmacionCancelar, false,null))
				{
					//Destruye los updaters
					foreach (FirmwareUpdater U in ListaUpdaters)
					{
						U.Dispose();
					}

					LanzaOnLog(Log.NivelesLog.Info, "Proceso de actualización cancelado por el usuario", "BtnCerrar_Click");
					Close();
				}
			}
			else if (Descargando)
			{
				if (Avisador.PreguntaBool(Properties.TextosWizardFirmwareUpdate.txtCancelarDescarga, false, null))
				{
					Descargando = false;
					Close();
				}
			}
			else
			{
				this.Close();
			}
		}


		//---------------------------------------------------------------------------
		// Eventos del paquete de actualización
		//---------------------------------------------------------------------------

		private void PaqueteActualización_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
		{
			OnLog?.Invoke(this, Nivel, "PaqueteActualización->" + Mensaje);
		}

		//------------------------------------------------------------
		// Lanza OnLog añadiendo al mensaje la fuente del evento. Origen: formato método/función: función/método o únicamente función o método. Se trata de mensajes a nivel global api . No equipos aislados.
		//------------------------------------------------------------
		private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName]  string Origen = "")
		{
			string Msg = (string.IsNullOrEmpty(Origen)) ? Mensaje : Origen + "-->" + Mensaje;

			OnLog?.Invoke(this, Nivel, Msg);
		}


		//------------------------------------------------------------
		// Eventos del FirmwareUpdater
		//------------------------------------------------------------
		private void FWU_OnVerificarVersion(object sender, EventArgs e)
		{
			PendientesVerificar.Add(sender as FirmwareUpdater);
			IniciaProcesoVerificacion();
		}

		//Handler para el evento generado por los equipos al terminar el proceso, incluso tras error detectado
		private void FWU_OnTerminado(object sender, EventArgs e)
		{
			NumActualizados++;

			FirmwareUpdater Fuente = sender as FirmwareUpdater;

			//Comprobar si se encuentra en la lista de pendientes de verificación, en cuyo caso se produjo un error y no
			//se verificará nunca. Se elimina de la lista
			if (Fuente.ErrorDetectado && PendientesVerificar.Contains(Fuente))
			{
				PendientesVerificar.Remove(Fuente);
			}
			LanzaOnLog(Log.NivelesLog.Info, "Proceso terminado para equipo " + Fuente.DatosEquipo.Nombre + "[" + Fuente.DatosEquipo.DirIP + "]", "");
			ActualizaMensajeProgreso();
		}

		private void FWU_OnError(object sender, string MensajeError)
		{
			FirmwareUpdater Fuente = sender as FirmwareUpdater;

			string Msg = Fuente.DatosEquipo.Nombre + "(" + Fuente.DatosEquipo.DirIP + ")" + "-->" + MensajeError;

			//Asegurar correcto orighen en mensaje log
			LanzaOnLog(NivelesLog.Error, Msg, "");

			//Mostrar mensaje en ventana emergente en el hilo principal
			Avisador.AvisaError(Msg, false);
		}

		private void FWU_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
		{
			FirmwareUpdater Fuente = Sender as FirmwareUpdater;

			//Añadir el origen al mensaje
			string Msg = Fuente.DatosEquipo.Nombre + "[" + Fuente.DatosEquipo.DirIP + "]" + "-->" + Mensaje;

			LanzaOnLog(Nivel, Msg, "");
		}



		//------------------------------------------------------------
		// Inicio del proceso de verificación de versión de equipos actualizados. Se inicia tras la solicitud del primer equipo a realizar dicho proceso
		//------------------------------------------------------------
		void IniciaProcesoVerificacion()
		{
			if (!TimerVerificacion.IsEnabled)
			{
				TimerVerificacion.Interval = TimeSpan.FromSeconds(PeriodoVerificacion);
				TimerVerificacion.Tick -= TimerVerificacion_Tick;
				TimerVerificacion.Tick += TimerVerificacion_Tick;
				TimerVerificacion.Start();
				LanzaOnLog(NivelesLog.Info, "Iniciado proceso de verificación de versión");
			}

			InicioVerificacion = DateTime.Now;
		}

		//Proceso de verificación de versiones
		async void TimerVerificacion_Tick(object sender, EventArgs e)
		{


			if (PendientesVerificar == null || PendientesVerificar.Count == 0)
			{
				//Evitar que se eecute el evento tick siempre de presentarse lista vacía
				LanzaOnLog(NivelesLog.Debug, "Salta timer verificación versión pero no hay pendientes. Se detiene el timer", "");
				TimerVerificacion.Stop();
				if (NumActualizados >= NumEquiposActualizar)
				{
					Actualizando = false;
					MostrarBotonNueva = true;
				}
				return;
			}

			List<FirmwareUpdater> Verificados = new List<FirmwareUpdater>();

			LanzaOnLog(NivelesLog.Debug, string.Format("Verificando versión en {0} equipos", PendientesVerificar.Count), "");


			// -->Busco equipos y actualizo versión firmware en equipo deseado

			await BuscadorEquipos.BuscaEquiposAsync();

			foreach (FirmwareUpdater FWU in PendientesVerificar)
			{
				string NumSer = FWU.DatosEquipo.NúmeroSerie;
				DatosBasicosEquipo Datos = BuscadorEquipos.ListaEquipos.Find(E => E.NúmeroSerie == NumSer);
				if (Datos != null && Datos.VersiónFirmware == Paquete.Version)
				{
					//Equipo actualizado correctamente
					FWU.VersiónVerificada(true);
					Verificados.Add(FWU);
					LanzaOnLog(NivelesLog.Info, "Verificada versión de equipo con núm serie=" + FWU.DatosEquipo.NúmeroSerie, "");
				}
			}

			//Elimino de la lista pendientes a verificar los que ya se no se verifiaran más
			foreach (FirmwareUpdater FWU in Verificados)
			{
				PendientesVerificar.Remove(FWU);
			}

			//Comprueba si no quedan por verificar y se han actualizado todos
			if (PendientesVerificar.Count == 0)
			{
				if (NumActualizados >= NumEquiposActualizar)
				{
					TimerVerificacion.Stop();
					MensajeProgreso = Properties.TextosWizardFirmwareUpdate.msgVerifiacionTerminada;
					TextoBotonCerrar = Properties.TextosWizardFirmwareUpdate.btnCerrar;
					Actualizando = false;
					LanzaOnLog(NivelesLog.Info, "Proceso de verificación terminado. Todos equipos verificados", "");
					MostrarBotonNueva = true;

					Avisador.AvisaInfo(Properties.TextosWizardFirmwareUpdate.msgfinal);
				}
			}
			else
			{
				//Se aborta la verificación por timeout. Los no actualizados, dan un mensaje de error en el log y se eliminan de la lista de pendientes
				//Comprobar si se ha agotado el tiempo max de espera de verificación
				if (DateTime.Now - InicioVerificacion > TimeOutVerificacion)
				{
					//Todos los equipos que aún siguen en pendientes dan error actualización
					foreach (FirmwareUpdater FWU in PendientesVerificar)
					{
						FWU.VersiónVerificada(false);
					}

					PendientesVerificar.Clear();
					TimerVerificacion.Stop();
					LanzaOnLog(NivelesLog.Warning, "Proceso de verificación terminado por TimeOut", "");
					MensajeProgreso = Properties.TextosWizardFirmwareUpdate.msgVerificacionTimeOut;
					TextoBotonCerrar = Properties.TextosWizardFirmwareUpdate.btnCerrar;
					Actualizando = false;
					MostrarBotonNueva = true;

					Avisador.AvisaInfo(Properties.TextosWizardFirmwareUpdate.msgfinal);
				}
			}

		}
		//---------------------------------------------------------------------------
		// Selecciona/deselecciona todos aquellos que esten marcados como aplicables
		//---------------------------------------------------------------------------
		private void BtnDeseleccionarTodos_Click(object sender, RoutedEventArgs e)
		{
			foreach (FirmwareUpdater U in ListaUpdaters)
			{
				U.UsuarioQuiereAplicar = false;
			}
		}

		private void BtnSeleccionarTodos_Click(object sender, RoutedEventArgs e)
		{
			foreach (FirmwareUpdater U in ListaUpdaters)
			{
				if (U.Aplicable)
					U.UsuarioQuiereAplicar = true;
			}
		}
		//---------------------------------------------------------------------------
		// Recargar la página2
		//---------------------------------------------------------------------------
		private void BtnRecargar_Click(object sender, RoutedEventArgs e)
		{
			BuscaEquiposYCreaListaAsync();
		}

		private void CbVerSoloAplicables_Click(object sender, RoutedEventArgs e)
		{
			FiltraVerEquiposCompatibles();
		}

		void FiltraVerEquiposCompatibles()
		{
			foreach (CtrlActualizadorFirmware CFWU in ListaActualizadoresPag2.Children)
			{
				if (cbVerSoloAplicables.IsChecked == false)
					CFWU.Visibility = Visibility.Visible;
				else
					CFWU.Visibility = (CFWU.FWU.Aplicable) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
	}

}
