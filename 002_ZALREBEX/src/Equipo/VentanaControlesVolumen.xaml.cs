using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZALREBEX;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo
{
	/// <summary>
	/// Lógica de interacción para VentanaControlesVolumen.xaml
	/// </summary>
	public partial class VentanaControlesVolumen : Window, INotifyPropertyChanged
	{
		#region Variables internas

		private string mTitulo;

		#endregion

		#region Propiedades
		/// <summary>
		/// Equipo para el que se está ajustando el volumen
		/// </summary>
		public EquipoBase Equipo { get; set; }

		/// <summary>
		/// Título de la ventana
		/// </summary>
		public string Titulo
		{
			get { return mTitulo; }
			set
			{
				// A notification is raised only on a real change, so setting the same title again
				// does not refresh the bindings.
				if (mTitulo != value)
				{
					mTitulo = value;
					NotifyPropertyChanged();
				}
			}
		}

        #endregion

        #region Eventos públicos
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notificación de que una propiedad ha cambiado
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad cambiada</param>
        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Indica que desde la clase se quiere emitir un evento Log
		/// </summary>
		public event OnLogEventHandler OnLog;

		#endregion

        /// <summary>
        /// Lista de ViewModels de volumenes
        /// </summary>
        public ObservableCollection<VolumenViewModel> ListaViewModelsVolumenes { get; } = new ObservableCollection<VolumenViewModel>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Equipo"></param>
        public VentanaControlesVolumen(EquipoBase Equipo)
		{
			// Checked before InitializeComponent, so no visual tree is built for a null device.
			if (Equipo == null)
			{
				throw new ArgumentNullException(nameof(Equipo));
			}

			InitializeComponent();

			String AliasParaMostrar;
			Int32 Contador = 0;

			try
			{
				this.Equipo = Equipo;
				this.Equipo.PropertyChanged += Equipo_PropertyChanged;
				this.Closed += (s, args) => Equipo.PropertyChanged -= Equipo_PropertyChanged;

				// Establecemos el título
				if (!String.IsNullOrEmpty(this.Equipo.Alias))
				{
					AliasParaMostrar = this.Equipo.Alias;
				}
				else
				{
					// With no alias, the name is shown in square brackets so it can be told apart
					// from an alias.
					AliasParaMostrar = "[" + Definiciones.Conversiones.NombreOVacío(this.Equipo.Nombre) + "]";
				}

				Titulo = string.Format(Properties.TextosVentanaControlesVolumen.TituloVentana, AliasParaMostrar);

				// Miramos si se han definido gestores de volumen
				if (this.Equipo.GestoresVolumen != null)
				{
					// Rellenamos la lista de gestores de volumen para que se muestra en la ventana
					foreach (GestorVolumen GV in this.Equipo.GestoresVolumen.Values)
					{
						if (GV.Habilitado)
						{
							Contador++;
							VolumenViewModel Volumen = new VolumenViewModel(GV);

							// The control named General is flagged so the view can treat it
							// separately from the other volumes.
							if (GV.NombreVolumen == Definiciones.NombresVolumen.General)
							{
								Volumen.General = true;
							}

							ListaViewModelsVolumenes.Add(Volumen);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LanzaOnLog(NivelesLog.Error, "Error inesperado: " + ex.Message);
			}

			// Contador counts only enabled volume controls, so a device whose controls are all
			// disabled fails the same way as one with none. An exception inside the try block is
			// logged and swallowed, so this check still runs afterwards.
			if (Contador == 0)
			{
				LanzaOnLog(NivelesLog.Warning, "No hay controles de volumen creados en el equipo.");
				Equipo.PropertyChanged -= Equipo_PropertyChanged;
				throw new SinGestoresVolumenExcepcion();
			}
		}

		private void Equipo_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Equipo.ServicioAudioActivo))
			{
				// Ha cambiado el servicio de audio activo
				if (Equipo.ServicioAudioActivo != null)
				{
					// Hemos pasado a un servicio activo, marcamos el que corresponda
					foreach (VolumenViewModel Viewmodel in ListaViewModelsVolumenes)
					{
						// Exactly the controls whose NombreVolumen equals the active service's
						// VolumenAsociado are marked, and all others are cleared. This runs only
						// when ServicioAudioActivo changes.
						Viewmodel.Activo = (Viewmodel.Gestor.NombreVolumen == Equipo.ServicioAudioActivo.VolumenAsociado);
					}
				}
				else
				{
					// Hemos dejado de tener un servicio activo
					foreach (VolumenViewModel Viewmodel in ListaViewModelsVolumenes)
					{
						Viewmodel.Activo = false;
					}
				}
			}
		}

		private void BtnCancelar_Click(Object sender, RoutedEventArgs e)
		{
			Close();
			return;
		}

		private void Window_Closing(Object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Lanza un evento OnLog indicando que se quiere emitir el evento
		/// </summary>
		/// <param name="Nivel">Gravedad del mensaje</param>
		/// <param name="Mensaje">Texto descriptivo del evento</param>
		/// <param name="Origen">Método que emite el evento</param>
		private void LanzaOnLog(NivelesLog Nivel, String Mensaje, [CallerMemberName] String Origen = "")
		{
			String Cadena;

			// With an empty Origen the message goes out alone; otherwise a call from
			// BtnCancelar_Click with "Texto" yields "BtnCancelar_Click-->Texto".
			if (Origen == "")
			{
				Cadena = Mensaje;
			}
			else
			{
				Cadena = Origen + "-->" + Mensaje;
			}

			OnLog?.Invoke(this, Nivel, Cadena);
		}

        /// <summary>
        /// Excepción controlada que indica que no hay gestores de volumen definidos para el equipo
        /// </summary>
        public class SinGestoresVolumenExcepcion : Exception
        {
            public SinGestoresVolumenExcepcion() : base("No hay gestores de volumen definidos en el equipo") { }
        }
    }
}
