/*
 * Lets the user edit the activation times of an event in a dialog and write them back to that
 * event. Horas holds one HoraViewModel per time, and the view shows it through HorasColView,
 * sorted by hour and then minute. Adding to Horas hooks each new item, so later edits to any time
 * set DatosCambiados and recompute HayErroresEnDialogo. GuardaDatos copies the times back into the
 * event, which only the constructor that takes an event provides.
 */
using ZALREBEX.Commands;
using ZALREBEX.Equipo.Config.Eventos;
using ZALREBEX.Equipo.Config.View;
using ZALREBEX.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;

namespace ZALREBEX.Equipo.Config.ViewModel
{
	public class DialogoConfigEventoHorasViewModel : DialogoConfigBaseViewModel
	{
		#region Atributos de la clase
		/// <summary>
		/// Event whose HorasActivación are edited. It stays null with the parameterless
		/// constructor, so GuardaDatos then has no target.
		/// </summary>
		private Eventos.Evento Evento;
		private ObservableCollection<HoraViewModel> mHoras;
		private CollectionView mHorasColView;
		public override string LogId { get; } = "DialogoConfigEventoHorasViewModel";
		private string mNombreEvento = "";
		private RelayCommand mCmdBorrarHoras;
		private RelayCommand mCmdGenerarHoras;
		#endregion

		#region Propiedades
		/// <summary> Título de la ventana</summary>
		public string Titulo
		{
			get { return string.Format(Properties.DialogoConfigEvento.TituloEditorHoras, NombreEvento); }
		}

		/// <summary> Nombre del evento </summary>
		public string NombreEvento
		{
			get { return mNombreEvento; }
			set
			{
				if (mNombreEvento != value)
				{
					mNombreEvento = value;
					NotifyPropertyChanged("NombreEvento");
					NotifyPropertyChanged("Titulo");
				}
			}
		}

		public static List<string> ListaHoras
		{
			// Builds a new list on every read, "00" to "23", padded to two digits, so 7 becomes
			// "07".
			get { return Enumerable.Range(0, 24).Select(x => x.ToString("00")).ToList(); }
		}

		public static List<string> ListaMinutos
		{
			// Same as ListaHoras, "00" to "59", rebuilt on every read.
			get { return Enumerable.Range(0, 60).Select(x => x.ToString("00")).ToList(); }
		}

		/// <summary> Horas de activación del evento </summary>
		public ObservableCollection<HoraViewModel> Horas
		{
			get { return mHoras; }
			private set
			{
				if (mHoras != value)
				{
					mHoras = value;
					NotifyPropertyChanged("Horas");
				}
			}
		}

		public CollectionView HorasColView
		{
			get
			{
				// The default view is the one WPF keeps for the Horas collection. Sorting by Hora
				// and then Minuto puts 09:30 before 10:05, and the sort is only added while the
				// view is not in use.
				mHorasColView = (CollectionView)CollectionViewSource.GetDefaultView(Horas);
				if (mHorasColView != null && !mHorasColView.IsInUse)
				{
					mHorasColView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Hora", System.ComponentModel.ListSortDirection.Ascending));
					mHorasColView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Minuto", System.ComponentModel.ListSortDirection.Ascending));
				}
				return mHorasColView;
			}
		}
		#endregion

		#region Comandos
		/// <summary>Comando borrar todos horas</summary>
		public RelayCommand CmdBorrarHoras
		{
			get
			{
				if (mCmdBorrarHoras == null)
				{
					mCmdBorrarHoras = new RelayCommand(o =>
					{
						// Clear raises a Reset, not an Add, so the collection handler only marks
						// the data as changed.
						Horas.Clear();
					});
				}

				return mCmdBorrarHoras;
			}
		}

		/// <summary>Comando generar horas</summary>
		public RelayCommand CmdGenerarHoras
		{
			get
			{
				if (mCmdGenerarHoras == null)
				{
					mCmdGenerarHoras = new RelayCommand(o =>
					{
						GenerarHoras();
					});
				}

				return mCmdGenerarHoras;
			}
		}
		#endregion

		#region Constructor
		public DialogoConfigEventoHorasViewModel()
		{
			NombreEvento = "¿?";

			Horas = new ObservableCollection<HoraViewModel>();
			// Subscribed before any item is added, so every later Add, from the UI or from
			// GenerarHoras, hooks the new hour.
			Horas.CollectionChanged += Horas_CollectionChanged;
			Inicializado = true;
		}

		public DialogoConfigEventoHorasViewModel(Eventos.Evento Evento)
		{
			if (Evento == null)
			{
				// An event is required because GuardaDatos writes into it.
				throw new Exception("El evento no puede ser nulo");
			}

			this.Evento = Evento;
			NombreEvento = Evento.Nombre;

			Horas = new ObservableCollection<HoraViewModel>();
			Horas.CollectionChanged += Horas_CollectionChanged;

			if (Evento.HorasActivación != null)
			{
				foreach (DateTime hora in Evento.HorasActivación)
				{
					HoraViewModel horaVM = new HoraViewModel(hora);
					horaVM.ListaHoras = Horas;
					horaVM.PropertyChanged += HoraViewModel_PropertyChanged;

					Horas.Add(new HoraViewModel(hora));
				}
			}

			NotifyPropertyChanged("HorasColView");
			// The Adds above raised CollectionChanged and set DatosCambiados, so it is reset here
			// and the loaded times count as unchanged.
			DatosCambiados = false;
			Inicializado = true;
		}
		#endregion

		#region Eventos
		/// <summary>
		/// Se ha cambiado un HoraViewModel
		/// </summary>
		private void HoraViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			DatosCambiados = true;

			// The error flag reflects every hour in the list, not only the hour that raised this
			// change.
			HayErroresEnDialogo = Horas.Any(h => !string.IsNullOrEmpty(h.Error));
		}

		/// <summary>
		/// Se ha añadido o eliminado horas
		/// </summary>
		private void Horas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			DatosCambiados = true;

			// Only added items are hooked. Removals and resets leave their handlers as they are.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (HoraViewModel nuevaHora in e.NewItems)
				{
					nuevaHora.PropertyChanged += HoraViewModel_PropertyChanged;
					// Each hour gets a reference to the whole list it belongs to.
					nuevaHora.ListaHoras = Horas;
				}
			}
		}

		/// <summary>
		/// Generar horas, tras abrir ventana de dialogo de configuración
		/// </summary>
		private void GenerarHoras()
		{
			DialogoConfigEventoHorasGenerar dialogo = new DialogoConfigEventoHorasGenerar();
			dialogo.Owner = View;
			dialogo.ShowDialog();

			// The times are replaced only if the dialog was accepted, both times parse and the
			// start is not after the end; otherwise the list stays as it was. The end is
			// inclusive: start 08:00, end 09:00 and Periodo 20 give 08:00, 08:20, 08:40 and 09:00.
			if (dialogo.Aceptado && DateTime.TryParse(dialogo.HoraInicio, out DateTime startTime) && DateTime.TryParse(dialogo.HoraFinal, out DateTime endTime) && startTime <= endTime)
			{
				// Existing times are dropped before generating, so the result holds only the
				// generated series.
				Horas.Clear();

				DateTime currentDateTime = startTime;
				while (currentDateTime <= endTime)
				{
					Horas.Add(new HoraViewModel(currentDateTime));

					currentDateTime = currentDateTime + TimeSpan.FromMinutes(dialogo.Periodo);
				}
			}
		}
		#endregion

		#region Funciones
		/// <summary>
		/// Guarda los datos introducidos en el diálogo
		/// </summary>
		public override void GuardaDatos()
		{
			if (Evento.HorasActivación == null)
			{
				Evento.HorasActivación = new List<DateTime>();
			}

			// The event's list is rebuilt from scratch, so hours removed in the dialog disappear
			// from the event.
			Evento.HorasActivación.Clear();
			foreach (HoraViewModel item in Horas)
			{
				Evento.HorasActivación.Add(item.ToDateTime());
			}

			// Stores the times in ascending DateTime order, whatever order Horas held them in.
			Evento.HorasActivación.Sort();
		}
		#endregion
	}
}
