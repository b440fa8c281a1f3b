/*
 * Loads a scheduler UCI configuration into two observable lists, calendars and events, lets the
 * user edit, duplicate, delete, export and import their items through modal dialogs, and rebuilds
 * a UCI file from those lists whenever FicheroUCI is read. Assigning FicheroUCI runs CargaDatos.
 * It builds the calendars first and numbers them from 1, so that each event's calendar reference
 * can then be resolved against that list, by position or by name. The commands are created on
 * first read and call private methods that work on CalendarioSeleccionado or EventoSeleccionado
 * and use View as the dialog owner. The methods that change either list set DatosCambiados, and
 * the getter copies that flag onto the file it builds.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZALREBEX.Commands;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Equipo.Config.Calendarios;
using ZALREBEX.Equipo.Config.Eventos;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Log;
using ZALREBEX.Equipo.Config.View;
using ZALREBEX.Avisos;
using System.Globalization;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    public class DialogoConfigProgramadorEventosViewModel : DialogoConfigServicioBaseViewModel
    {

        // ----------------------------------------
        // ---------- DEFINICIONES --------------
        // ----------------------------------------

        public override string NombreFicheroUCI
        {
            // Fixed name of the UCI configuration file handled by this view model. It overrides
            // the base class value.
            get;
        } = "scheduler";

        public override string LogId
        {
            get;
        } = "DialProgEvents";

        // ========= Dias de la semana de los calendarios =========
        public DayOfWeek PrimerDiaSemana
        {
            // Read once from the current thread's culture when the object is created. It is passed
            // to every CalendarioEventos that is built from a section here.
            get;
            set;
        } = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        
        // ========================================================
        // ---------- FICHERO DE CONFIGURACIÓN DEL OBJETO ---------
        // ========================================================
        public override UCI_ConfigFile FicheroUCI
        {
            // Builds a new file object on every read, with all calendar sections first and then
            // all event sections, each in list order. For example, two calendars and one event
            // give three sections in the order cal1, cal2, ev1. This matches the 1-based calendar
            // positions given out in CargaDatos and EditaCalendarioSeleccionado.
            get
            {
                UCI_ConfigFile FichOrig = new UCI_ConfigFile();
                FichOrig.Path = PathFicheroUCI;
                foreach (CalendarioEventos C in Calendarios)
                    FichOrig.Sections.Add(C.ToUCI_Section());
                foreach (Evento EV in Eventos)
                    FichOrig.Sections.Add(EV.ToUCI_Section());
                // Carries the view model's pending-changes flag over to the built file, so whoever
                // saves it knows it differs from what was loaded.
                if (DatosCambiados)
                    FichOrig.SetDatosCambiados();
                // Protección por si se crea un fichero sin secciones ni opciones en sección, evitar que forze el desactivar un servicio
                if ((FichOrig.Sections.Count == 0) && DatosCambiados)
                {
                    // Placeholder section of type "empty" with an "empty" option set on. For
                    // example, deleting the last calendar and the last event leaves zero sections
                    // with DatosCambiados true, so the file gets this single section instead of
                    // none.
                    UCI_Section SecEmpty = new UCI_Section();
                    SecEmpty.Type = "empty";
                    FichOrig.AñadeSeccion(SecEmpty);
                    FichOrig.SetOpcionOnOff(SecEmpty.Type, "empty", true);
                }
                return FichOrig;

            }
            // Replaces both lists completely with the contents of the given file, then notifies
            // bindings. A null value throws instead of clearing the lists.
            internal set
            {
                if (value != null)
                {
                    CargaDatos(value);
                    NotifyPropertyChanged(nameof(FicheroUCI));
                }
                else throw new Exception("El fichero no puede ser nulo");
            }
        }

        // ========================================================
        // ---------- PROPIEDADES NOTABLES DEL OBJETO ---------
        // ========================================================

        // ========= Calendarios =========
        ObservableCollection<CalendarioEventos> mCalendarios;
        /// <summary>
        /// Only CargaDatos assigns a new collection. Later additions and removals go through the
        /// ObservableCollection itself, so bound views see them without this setter being called.
        /// </summary>
        public ObservableCollection<CalendarioEventos> Calendarios
        {
            get => mCalendarios;
            private set
            {
                if (mCalendarios != value)
                {
                    mCalendarios = value;
                    NotifyPropertyChanged(nameof(Calendarios));
                }
            }
        }

        // ========= Calendario seleccionado =========
        CalendarioEventos mCalendarioSeleccionado;
        /// <summary>
        /// Two-way target for the UI selection. The calendar edit, export and duplicate commands
        /// act on this item and do nothing while it is null.
        /// </summary>
        public CalendarioEventos CalendarioSeleccionado
        {
            get => mCalendarioSeleccionado;
            set
            {
                if (mCalendarioSeleccionado != value)
                {
                    mCalendarioSeleccionado = value;
                    NotifyPropertyChanged(nameof(CalendarioSeleccionado));
                }
            }
        }

        
        // ========= Eventos =========
        ObservableCollection<Evento> mEventos;
        /// <summary>
        /// Only CargaDatos assigns a new collection. Every event added to it elsewhere is first
        /// subscribed to Evento_PropertyChanged.
        /// </summary>
        public ObservableCollection<Evento> Eventos
        {
            get => mEventos;
            private set
            {
                if (mEventos != value)
                {
                    mEventos = value;
                    NotifyPropertyChanged(nameof(Eventos));
                }
            }
        }
        
        // ========= Evento seleccionado =========
        Evento mEventoSeleccionado;
        /// <summary>
        /// Selection used by the event edit, export and duplicate commands. The new, import and
        /// edit paths set it to the event they add.
        /// </summary>
        public Evento EventoSeleccionado
        {
            get => mEventoSeleccionado;
            set
            {
                if (mEventoSeleccionado != value)
                {
                    mEventoSeleccionado = value;
                    NotifyPropertyChanged(nameof(EventoSeleccionado));
                }
            }
        }



        // ========= Parámetros de carga y guardado de fichero UCI =========
        private string PathFicheroUCI;


        // ----------------------------------------
        // ---------- VARIABLES COMANDOS --------------
        // ----------------------------------------

        RelayCommand mCmdEditarCalendario;

        /// <summary>
        /// The command fields stay null until the matching property is first read. After that the
        /// same RelayCommand instance is returned every time.
        /// </summary>
        RelayCommand mCmdGuardarCalendario;

        RelayCommand mCmdDuplicarCalendario;

        RelayCommand mCmdBorrarCalendarios;

        RelayCommand mCmdNuevoCalendario;

        RelayCommand mCmdImportarCalendario;



        RelayCommand mCmdEditarEvento;

        RelayCommand mCmdGuardarEvento;

        RelayCommand mCmdDuplicarEvento;

        RelayCommand mCmdBorrarEventos;

        RelayCommand mCmdNuevoEvento;

        RelayCommand mCmdImportarEvento;


        // ----------------------------------------
        // ---------- COMANDOS --------------
        // ----------------------------------------
        
        /// <summary>
        /// Comando que edita el calendario seleccionado para su configuración
        /// </summary>
        public RelayCommand CmdEditarCalendario
        {
            get
            {
                // Created once and cached, so every binding that reads this property gets the same
                // command object.
                if (mCmdEditarCalendario == null)
                    mCmdEditarCalendario = new RelayCommand(
                        (o) =>
                        {
                            EditaCalendarioSeleccionado();
                        });
                return mCmdEditarCalendario;
            }
        }


        /// <summary>
        /// Comando que guarda el calendario seleccionado
        /// </summary>
        public RelayCommand CmdGuardarCalendario
        {
            get
            {
                if (mCmdGuardarCalendario == null)
                    mCmdGuardarCalendario = new RelayCommand(
                        (o) =>
                        {
                            GuardaCalendarioSeleccionado();
                        });
                return mCmdGuardarCalendario;
            }
        }

        /// <summary>
        /// Comando que duplica un elemento
        /// </summary>
        public RelayCommand CmdDuplicarCalendario
        {
            get
            {
                if (mCmdDuplicarCalendario == null)
                    mCmdDuplicarCalendario = new RelayCommand(
                        (o) =>
                        {
                            DuplicaCalendarioSeleccionado();
                        });
                return mCmdDuplicarCalendario;
            }
        }

        /// <summary>
        /// Comando que borra los calendarios seleccionados 
        /// </summary>
        public RelayCommand CmdBorrarCalendarios
        {
            get
            {
                // The can-execute check expects the UI's selected-items IList as parameter. The
                // command is disabled when that list is null or empty, so
                // BorrarCalendariosSeleccionados is reached only with a non-empty list.
                if (mCmdBorrarCalendarios == null)
                    mCmdBorrarCalendarios = new RelayCommand(
                        (o) =>
                        {
                            BorrarCalendariosSeleccionados(o);
                        }, (o) => { return ((o!= null)&&(((System.Collections.IList)o).Count !=0)); });
                        
                return mCmdBorrarCalendarios;
            }
        }

        /// <summary>
        /// Comando que crea un nuevo calendario
        /// </summary>
        public RelayCommand CmdNuevoCalendario
        {
            get
            {
                if (mCmdNuevoCalendario == null)
                    mCmdNuevoCalendario = new RelayCommand(
                        (o) =>
                        {
                            NuevoCalendario();
                        });
                return mCmdNuevoCalendario;
            }
        }


        /// <summary>
        /// Comando que importa el calendario desde un fichero
        /// </summary>
        public RelayCommand CmdImportarCalendario
        {
            get
            {
                if (mCmdImportarCalendario == null)
                    mCmdImportarCalendario = new RelayCommand(
                        (o) =>
                        {
                            ImportarCalendario();
                        });
                return mCmdImportarCalendario;
            }
        }

        // ---------- EVENTOS

        
        /// <summary>
        /// Comando que edita el evento seleccionado para su configuración
        /// </summary>
        public RelayCommand CmdEditarEvento
        {
            get
            {
                if (mCmdEditarEvento == null)
                    mCmdEditarEvento = new RelayCommand(
                        (o) =>
                        {
                            EditaEventoSeleccionado();
                        });
                return mCmdEditarEvento;
            }
        }


        /// <summary>
        /// Comando que guarda el evento seleccionado
        /// </summary>
        public RelayCommand CmdGuardarEvento
        {
            get
            {
                if (mCmdGuardarEvento == null)
                    mCmdGuardarEvento = new RelayCommand(
                        (o) =>
                        {
                            GuardaEventoSeleccionado();
                        });
                return mCmdGuardarEvento;
            }
        }

        /// <summary>
        /// Comando que duplica un elemento
        /// </summary>
        public RelayCommand CmdDuplicarEvento
        {
            get
            {
                if (mCmdDuplicarEvento == null)
                    mCmdDuplicarEvento = new RelayCommand(
                        (o) =>
                        {
                            DuplicaEventoSeleccionado();
                        });
                return mCmdDuplicarEvento;
            }
        }

        /// <summary>
        /// Comando que borra los eventos seleccionados 
        /// </summary>
        public RelayCommand CmdBorrarEventos
        {
            get
            {
                // Same pattern as the calendar delete: the parameter is the selected-items IList,
                // and the command is disabled for a null or empty selection.
                if (mCmdBorrarEventos == null)
                    mCmdBorrarEventos = new RelayCommand(
                        (o) =>
                        {
                            BorrarEventosSeleccionados(o);
                        }, (o) => { return ((o != null) && (((System.Collections.IList)o).Count != 0)); });

                return mCmdBorrarEventos;
            }
        }
        
        /// <summary>
        /// Comando que crea un nuevo evento
        /// </summary>
        public RelayCommand CmdNuevoEvento
        {
            get
            {
                if (mCmdNuevoEvento == null)
                    mCmdNuevoEvento = new RelayCommand(
                        (o) =>
                        {
                            NuevoEvento();
                        });
                return mCmdNuevoEvento;
            }
        }


        /// <summary>
        /// Comando que importa el evento desde un fichero
        /// </summary>
        public RelayCommand CmdImportarEvento
        {
            get
            {
                if (mCmdImportarEvento == null)
                    mCmdImportarEvento = new RelayCommand(
                        (o) =>
                        {
                            ImportarEvento();
                        });
                return mCmdImportarEvento;
            }
        }



        // ----------------------------------------
        // ---------- CONSTRUCTORES --------------
        // ----------------------------------------
        public DialogoConfigProgramadorEventosViewModel() : base()
        {
        }

        /// <summary>
        /// Passes the parent dialog to the base. CargaDatos and the event methods read
        /// VMPadre.Equipo for the model id and mode they give each Evento.
        /// </summary>
        public DialogoConfigProgramadorEventosViewModel(DialogoConfigEquipoViewModel VMPadre) : base(VMPadre)
        {
           
        }

        // ----------------------------------------
        // ---------- MÉTODOS PÚBLICOS --------------
        // ----------------------------------------

        // ========================================================
        // ---------- CARGA DE FICHERO ------------------------
        // ========================================================

        private void CargaDatos(UCI_ConfigFile FichScheduler)
        {
            // Kept so that the FicheroUCI getter writes the rebuilt file to the same path it was
            // loaded from.
            this.PathFicheroUCI = FichScheduler.Path;

            // Primero los calendarios
            List<UCI_Section> ListaSecCalendarios = new List<UCI_Section>(FichScheduler.Sections.Where(s => s.Type == "calendar"));
            // Calendars must exist before events are read, because event references are resolved
            // by indexing into this list.
            Calendarios = new ObservableCollection<CalendarioEventos>();
            // Only sections of type "calendar" are counted. For example, the section order
            // calendar A, sequence X, calendar B gives A the Idx 1 and B the Idx 2.
            Int32 IdxCalendario = 1;
            foreach (UCI_Section Sec in ListaSecCalendarios)
            {
                CalendarioEventos TmpCalendario = new CalendarioEventos(Sec, PrimerDiaSemana);
                TmpCalendario.Idx = IdxCalendario++;        // A lo largo de todo el fichero, el calendario referenciado en cada evento es su posición absoluta dentro del fichero
                Calendarios.Add(TmpCalendario);
            }

            // Ahora los eventos, van unidos a calendario. Si no encuentro el calendario correspondiente se le quita la asignación de calendario
            List<UCI_Section> ListaSecEventos = new List<UCI_Section>(FichScheduler.Sections.Where(s => s.Type == "sequence"));
            Eventos = new ObservableCollection<Evento>();
            foreach (UCI_Section Sec in ListaSecEventos)
            {
                // Each event is built from its section together with the parent equipment's model
                // id and mode.
                Evento TmpEvento = new Evento(VMPadre.Equipo.Modelo.IdModelo, VMPadre.Equipo.Modo, Sec);
                // Subscribed so that toggling the event's Enabled property later marks the
                // configuration as changed.
                TmpEvento.PropertyChanged += Evento_PropertyChanged;
                // Valid references run from 1 to Calendarios.Count. For example, with two
                // calendars an IdxCalendario of 3, 0 or null falls to the name search below.
                if ((TmpEvento.IdxCalendario != null) && (TmpEvento.IdxCalendario > 0) && (TmpEvento.IdxCalendario <= Calendarios.Count)) // Tenemos referencia al índice del calendario al que hace referencia
                {
                    // Le asigno, en caso de no tenerlo, el nombre del calendario
                    if (String.IsNullOrEmpty(TmpEvento.NombreCalendario))
                    {
                        // The position is 1-based, hence the -1. The filled-in name marks the data
                        // as changed so the completed reference is written back.
                        TmpEvento.NombreCalendario = Calendarios[(Int32)TmpEvento.IdxCalendario - 1].Nombre;
                        TmpEvento.Calendario = Calendarios[(Int32)TmpEvento.IdxCalendario - 1];
                        DatosCambiados = true;
                    }
                    else if (TmpEvento.NombreCalendario!= Calendarios[(Int32)TmpEvento.IdxCalendario - 1].Nombre) // Si tenemos nombre pero no se corresponde con el calendario
                    {
                        // When the position and the name disagree, the position wins and the name
                        // is overwritten to match it.
                        Log(NivelesLog.Warning, "Error de asignación de calendario en el evento '" + TmpEvento.Nombre + "'. Se corrige.", nameof(CargaDatos));
                        TmpEvento.NombreCalendario = Calendarios[(Int32)TmpEvento.IdxCalendario - 1].Nombre;
                        TmpEvento.Calendario = Calendarios[(Int32)TmpEvento.IdxCalendario - 1];
                        DatosCambiados = true;
                    }
                }
                else // No tenemos índice válido, debemos buscar
                {
                    // Si hay nombre, buscamos
                    if (!String.IsNullOrEmpty(TmpEvento.NombreCalendario))
                    {
                        // With no usable position, the first calendar whose name matches exactly
                        // is taken. If found, only the object link is set and the data stays
                        // unchanged.
                        CalendarioEventos Cal = Calendarios.FirstOrDefault(c => c.Nombre == TmpEvento.NombreCalendario);
                        if (Cal != null)
                            TmpEvento.Calendario = Cal;
                        else // No lo hemos encontrado. Se quita la asignación
                        {
                            // An unknown calendar name removes the assignment and marks the data
                            // as changed. An event with neither a valid position nor a name is
                            // added as it is, with no calendar.
                            Log(NivelesLog.Error, "No se encuentra el calendario '" + TmpEvento.NombreCalendario + "' asignado en el evento '" + TmpEvento.Nombre + "'", nameof(CargaDatos));
                            TmpEvento.NombreCalendario = null;
                            TmpEvento.Calendario = null;
                            DatosCambiados = true;
                        }
                    }
                }
                Eventos.Add(TmpEvento);
            }
           
        }



        // ========================================================
        // ---------- METODOS DE CONTROL DE CALENDARIOS ------------------------
        // ========================================================
        /// <summary>
        /// Edita el calendario seleccionado
        /// </summary>
        private void EditaCalendarioSeleccionado()
        {
            if (CalendarioSeleccionado != null)
            {
                // Kept so that a rename made in the dialog can be carried to the events that refer
                // to the old name.
                String NombreAnterior = CalendarioSeleccionado.Nombre;
                DialogoConfigCalendarioViewModel VM = new DialogoConfigCalendarioViewModel();
                // The dialog works on a section produced from the calendar, so the list item stays
                // as it was unless the user saves.
                VM.DefCalUCI = CalendarioSeleccionado.ToUCI_Section();
                VM.Inicializa(false); // El cal actual sólo se carga si estamos editando cal existente

                DialogoConfigCalendario Dialogo = new DialogoConfigCalendario();
                Dialogo.Title = DatosConfig.TituloDialogos;
                Dialogo.Owner = View;
                Dialogo.DataContext = VM;
                Dialogo.ShowDialog();

                if (VM.GuardarDatos == true)
                {
                    // The calendar is replaced in the same position by a new object rebuilt from
                    // the dialog's section. Its Idx is the position plus one; for example, editing
                    // the third calendar gives position 2 and Idx 3.
                    Int32 Idx = Calendarios.IndexOf(CalendarioSeleccionado);
                    Calendarios.Remove(CalendarioSeleccionado);
                    CalendarioEventos TmpCal = new CalendarioEventos(VM.DefCalUCI, PrimerDiaSemana);
                    TmpCal.Idx = Idx + 1;
                    Calendarios.Insert(Idx, TmpCal);
                    // Si han cambiado el nombre, tendré que hacerlo en los eventos que lo usaban
                    if (TmpCal.Nombre != NombreAnterior)
                    {
                        // Events are linked to calendars by name here. Each one that used the old
                        // name gets the new one. ToList takes a snapshot of the matches before
                        // they are changed.
                        foreach (Evento Ev in  Eventos.Where(E => E.NombreCalendario == NombreAnterior).ToList())
                        {
                            Ev.NombreCalendario = TmpCal.Nombre;
                            DatosCambiados = true;
                        }
                    }
                    DatosCambiados = true;
                }
            }
        }

        /// <summary>
        /// Borrar una lista de calendarios seleccionada desde la interfaz
        /// </summary>
        /// <param name="Items"></param>
        private void BorrarCalendariosSeleccionados(Object Items)
        {
            // Casts every selected item to CalendarioEventos; an item of another type throws here.
            List<CalendarioEventos> DS = Enumerable.ToList(System.Linq.Enumerable.Cast<CalendarioEventos>((System.Collections.IList)Items));
            // One overall confirmation, defaulting to yes, is asked before anything is removed.
            if ((DS != null) && (DS.Count > 0) &&
                Avisador.PreguntaBool(Properties.DialogoConfigProgramadorEventos.msgBorrarCalendarios, true, this.View))
            {
                // The removals iterate over a separate list, not the UI selection object.
                List<CalendarioEventos> ListaBorrar = new System.Collections.Generic.List<CalendarioEventos>();
                ListaBorrar.AddRange(DS);
                foreach (CalendarioEventos Cal in ListaBorrar)
                {
                    // Primero miramos a ver si alguien lo usa
                    List<Evento> EventosUsan = this.Eventos.Where(E => E.NombreCalendario == Cal.Nombre).ToList();
                    if ((EventosUsan != null) && (EventosUsan.Count > 0))
                    {
                        // A calendar in use needs a second confirmation of its own, defaulting to
                        // no. Declining keeps that calendar but does not stop the remaining
                        // deletions.
                        if (Avisador.PreguntaBool(String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgConfirmarBorradoCalendarioUsado, Cal.Nombre), false, View))
                        {
                            foreach (Evento Ev in EventosUsan)
                            {
                                // Clears both the name and the position in every event that used
                                // the calendar, so none keeps a dangling reference.
                                Ev.NombreCalendario = null;
                                Ev.IdxCalendario = null;
                            }
                            Calendarios.Remove(Cal);
                            DatosCambiados = true;
                        }
                    }
                    else // Nadie lo usa
                    {
                        Calendarios.Remove(Cal);
                        DatosCambiados = true;
                    }
                }
            }
        }

        /// <summary>
        /// Guarda el calendario seleccionado
        /// </summary>
        private void GuardaCalendarioSeleccionado()
        {
            if (CalendarioSeleccionado != null)
            {
                SaveFileDialog Dialogo = new SaveFileDialog();
                Dialogo.Title = Properties.DialogoConfigProgramadorEventos.titGuardarCalendario;
                Dialogo.Filter = Properties.DialogoConfigProgramadorEventos.txtFiltroCalendarios;
                Dialogo.OverwritePrompt = true;
                // The calendar name plus ".cal" is offered as the default file name. An empty name
                // leaves the file name blank.
                String NombreLimpiado = CalendarioSeleccionado.Nombre;
                if (!String.IsNullOrEmpty(NombreLimpiado))
                {
                    Dialogo.FileName = NombreLimpiado + ".cal";
                }
                if (Dialogo.ShowDialog() == true)
                {
                    // Guardamos el fichero
                    try
                    {
                        // Writes the text form of the calendar's single UCI section. A write
                        // failure is logged and shown to the user, and is not rethrown.
                        System.IO.File.WriteAllText(Dialogo.FileName, CalendarioSeleccionado.ToUCI_Section().ToString());
                        Avisador.AvisaInfo(View, Properties.DialogoConfigProgramadorEventos.msgCalendarioGuardadoOK);
                    }
                    catch (Exception Ex)
                    {
                        // With no origin given, CallerMemberName fills in this method's name as
                        // the log prefix.
                        Log(NivelesLog.Error, Ex.Message);
                        Avisador.AvisaError(View, String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgErrorSalvarCalendario, Ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Duplica el calendario seleccionado
        /// </summary>
        private void DuplicaCalendarioSeleccionado()
        {
            if (CalendarioSeleccionado != null)
            {
                // The copy is made by going through a UCI section, so it does not share state with
                // the original.
                CalendarioEventos CalCopia = new CalendarioEventos(CalendarioSeleccionado.ToUCI_Section(), PrimerDiaSemana);
                // For example, duplicating "Base" while "Base" exists produces "Base (1)", or
                // "Base (2)" if that name is taken too.
                CalCopia.Nombre = NombreCalendarioSinDuplicar(CalendarioSeleccionado.Nombre, 0);
                Calendarios.Add(CalCopia);
                DatosCambiados = true;
            }
        }


        /// <summary>
        /// Comprueba si existe un calendario con el nombre pedido y genera uno nuevo añadiendo (x) hasta que encuentre un nombre libre, que es el que devuelve
        /// </summary>
        /// <param name="NombreDeseado"></param>
        /// <returns></returns>
        private String NombreCalendarioSinDuplicar(String NombreDeseado, Int32 VecesEncontrado = 0)
        {
            // Compares names exactly, case included, against every calendar. It recurses with the
            // next counter until a free name is found, one level per taken suffix.
            Boolean Encontrado = false;
            // A counter of 0 tries the bare name; for example, "Cal" then "Cal (1)", "Cal (2)" and
            // so on.
            String NombreProbado = (VecesEncontrado == 0) ? NombreDeseado : NombreDeseado + String.Format(" ({0})", VecesEncontrado);
            foreach (CalendarioEventos Cal in Calendarios)
            {
                if (Cal.Nombre == NombreProbado)
                {
                    Encontrado = true;
                    break;
                }
            }
            if (!Encontrado)
                return NombreProbado;
            else return NombreCalendarioSinDuplicar(NombreDeseado, ++VecesEncontrado);
        }

        /// <summary>
        /// Interactúa con el usuario para crear un nuevo calendario. Devuelve el nombre del calendario creado
        /// </summary>
        /// <returns>Nombre del nuevo calendario</returns>
        public String NuevoCalendario(Window Owner = null)
        {
            // Starts from the resource's default name made unique, with the first day of the week
            // read from the current culture at this moment.
            CalendarioEventos Cal = new CalendarioEventos(NombreCalendarioSinDuplicar(Properties.DialogoConfigProgramadorEventos.txtNombreNuevoCalendario), System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
            DialogoConfigCalendarioViewModel VM = new DialogoConfigCalendarioViewModel();
            VM.DefCalUCI = Cal.ToUCI_Section();
            VM.Inicializa(true); // Estamos creando uno nuevo

            DialogoConfigCalendario Dialogo = new DialogoConfigCalendario();
            Dialogo.Title = DatosConfig.TituloDialogos;
            Dialogo.DataContext = VM;
            // Callers can pass their own owner window; without one, the dialog is owned by this
            // view model's View.
            if (Owner==null)
                Dialogo.Owner = View;
            else Dialogo.Owner = Owner;
            Dialogo.ShowDialog();

            if (VM.GuardarDatos == true)
            { 
                // What is added is the dialog's calendar object, not the seed created above.
                Calendarios.Add(VM.Cal);
                CalendarioSeleccionado = VM.Cal;
                DatosCambiados = true;
                return VM.Cal.Nombre;
            }
            // An empty string means the dialog was cancelled, so no calendar was added.
            return "";
        }


        /// <summary>
        /// Importa el calendario desde un fichero
        /// </summary>
        private void ImportarCalendario()
        {
            // Every failure path below only sets this flag, so the user sees a single error
            // message at the end.
            Boolean Error = false;
            OpenFileDialog Dialogo = new OpenFileDialog();
            Dialogo.Title = Properties.DialogoConfigProgramadorEventos.titImportarCalendario;
            Dialogo.Filter = Properties.DialogoConfigProgramadorEventos.txtFiltroCalendarios;
            if (Dialogo.ShowDialog() == true)
            {
                try
                {
                    // Any exception while reading or building the calendar is caught below and
                    // counted as an error.
                    UCI_ConfigFile FCal = new UCI_ConfigFile(Dialogo.FileName);
                    // The file must hold exactly one section, and it must be of type "calendar".
                    if ((FCal == null) || (FCal.Sections.Count != 1))
                    {
                        Error = true;
                        Log(NivelesLog.Error, "Fichero de calendario no existe o con varias secciones", nameof(ImportarCalendario));
                    }
                    else
                    {
                        UCI_Section SecCal = FCal.Sections[0];
                        if (SecCal.Type != "calendar")
                        {
                            Error = true;
                            Log(NivelesLog.Error, "Primera sección fichero calendario no es 'calendar'", nameof(ImportarCalendario));
                        }
                        else // Todo ok
                        {
                            // The name is made unique before the calendar is built, so an import
                            // never clashes with an existing calendar.
                            SecCal.Options["name"].Value = NombreCalendarioSinDuplicar(SecCal.Options["name"].Value, 0);
                            CalendarioEventos Cal = new CalendarioEventos(SecCal, PrimerDiaSemana);
                            Calendarios.Add(Cal); 
                            CalendarioSeleccionado = Cal;
                            DatosCambiados = true;
                            // The confirmation shows the name after any renaming.
                            Avisador.AvisaInfo(View, String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgCalendarioImportadoOK, SecCal.GetValorOpcion("name")));
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Error = true;
                    Log(NivelesLog.Error, Ex.Message, nameof(ImportarCalendario));
                }
                // One error dialog naming the chosen file covers all failure cases.
                if (Error)
                    Avisador.AvisaError(View, String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgErrImportarCalendario, Dialogo.FileName), nameof(ImportarCalendario));
            }
        }



        // ========================================================
        // ---------- METODOS DE CONTROL DE EVENTOS ------------------------
        // ========================================================
        /// <summary>
        /// Edita el evento seleccionado
        /// </summary>
        private void EditaEventoSeleccionado()
        {
            if (EventoSeleccionado != null)
            {
                DialogoConfigEventoViewModel VMEvento = new DialogoConfigEventoViewModel();
                // Gives the event dialog a reference back to this view model.
                VMEvento.VMPadre = this;

                // The dialog receives the parent equipment and a section copy of the event. False
                // means an existing event is being edited.
                VMEvento.Inicializa(VMPadre.Equipo, EventoSeleccionado.ToUCI_Section(), false);

                DialogoConfigEvento Dialogo = new DialogoConfigEvento();
                Dialogo.Owner = View;
                Dialogo.DataContext = VMEvento;
                Dialogo.ShowDialog();

                if (VMEvento.DatosGuardados)
                {
                    // The dialog's TmpEvento replaces the old event in the same position. The new
                    // object is subscribed before it is inserted and then selected.
                    Int32 Idx = Eventos.IndexOf(EventoSeleccionado);
                    Eventos.Remove(EventoSeleccionado);
                    VMEvento.TmpEvento.PropertyChanged += Evento_PropertyChanged;
                    Eventos.Insert(Idx, VMEvento.TmpEvento);
                    EventoSeleccionado = VMEvento.TmpEvento;
                    DatosCambiados = true;
                }
            }
        }

        /// <summary>
        /// Borrar una lista de eventos seleccionada desde la interfaz
        /// </summary>
        /// <param name="Items"></param>
        private void BorrarEventosSeleccionados(Object Items)
        {
            // Casts every selected item to Evento; an item of another type throws here.
            List<Evento> DS = Enumerable.ToList(System.Linq.Enumerable.Cast<Evento>((System.Collections.IList)Items));
            if ((DS != null) && (DS.Count > 0) &&
                Avisador.PreguntaBool(Properties.DialogoConfigProgramadorEventos.msgBorrarEventos, true, this.View))
            {
                List<Evento> ListaBorrar = new System.Collections.Generic.List<Evento>();
                ListaBorrar.AddRange(DS);
                foreach (Evento Ev in ListaBorrar)
                {
                    // Unsubscribed before removal, so a removed event no longer marks the data as
                    // changed.
                    Ev.PropertyChanged -= Evento_PropertyChanged;
                    Eventos.Remove(Ev);
                }
                // Set once after the loop, since removing events does not raise the per-event
                // handler.
                DatosCambiados = true;
            }
        }

        /// <summary>
        /// Guarda el evento seleccionado
        /// </summary>
        private void GuardaEventoSeleccionado()
        {
            if (EventoSeleccionado != null)
            {
                SaveFileDialog Dialogo = new SaveFileDialog();
                Dialogo.Title = Properties.DialogoConfigProgramadorEventos.titGuardarEvento;
                Dialogo.Filter = Properties.DialogoConfigProgramadorEventos.txtFiltroEventos;
                Dialogo.OverwritePrompt = true;
                // The event name plus ".eve" is offered as the default file name. An empty name
                // leaves it blank.
                String NombreLimpiado = EventoSeleccionado.Nombre;
                if (!String.IsNullOrEmpty(NombreLimpiado))
                {
                    Dialogo.FileName = NombreLimpiado + ".eve";
                }
                if (Dialogo.ShowDialog() == true)
                {
                    // Guardamos el fichero
                    try
                    {
                        // Writes the event's single UCI section as text. Failures are logged and
                        // shown, and are not rethrown.
                        System.IO.File.WriteAllText(Dialogo.FileName, EventoSeleccionado.ToUCI_Section().ToString());
                        Avisador.AvisaInfo(View, Properties.DialogoConfigProgramadorEventos.msgEventoGuardadoOK);
                    }
                    catch (Exception Ex)
                    {
                        Log(NivelesLog.Error, Ex.Message);
                        Avisador.AvisaError(View, String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgErrorSalvarEvento, Ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Duplica el evento seleccionado
        /// </summary>
        private void DuplicaEventoSeleccionado()
        {
            if (EventoSeleccionado != null)
            {
                // The copy is rebuilt from a section with the parent equipment's model id and
                // mode, so it is independent of the original.
                Evento EventoCopia = new Evento(VMPadre.Equipo.Modelo.IdModelo, VMPadre.Equipo.Modo, EventoSeleccionado.ToUCI_Section());
                // Gives the copy a unique name with a " (n)" suffix, in the same way as for
                // calendars.
                EventoCopia.Nombre = NombreEventoSinDuplicar(EventoSeleccionado.Nombre, 0);
                EventoCopia.PropertyChanged += Evento_PropertyChanged;
                Eventos.Add(EventoCopia);
                DatosCambiados = true;
            }
        }


        /// <summary>
        /// Comprueba si existe un evento con el nombre pedido y genera uno nuevo añadiendo (x) hasta que encuentre un nombre libre, que es el que devuelve
        /// </summary>
        /// <param name="NombreDeseado"></param>
        /// <returns></returns>
        private String NombreEventoSinDuplicar(String NombreDeseado, Int32 VecesEncontrado = 0)
        {
            // Same search as NombreCalendarioSinDuplicar, run over Eventos: the bare name first,
            // then " (1)", " (2)" and so on until no event has the name.
            Boolean Encontrado = false;
            String NombreProbado = (VecesEncontrado == 0)? NombreDeseado : NombreDeseado + String.Format(" ({0})", VecesEncontrado);
            foreach (Evento Ev in Eventos)
            {
                if (Ev.Nombre == NombreProbado)
                {
                    Encontrado = true;
                    break;
                }
            }
            if (!Encontrado)
                return NombreProbado;
            else return NombreEventoSinDuplicar(NombreDeseado, ++VecesEncontrado);
        }

        /// <summary>
        /// Interactúa con el usuario para crear un nuevo evento
        /// </summary>
        private void NuevoEvento()
        {
            // A blank event with a unique default name provides the starting section for the
            // dialog.
            Evento Ev = new Evento();
            Ev.Nombre = NombreEventoSinDuplicar(Properties.DialogoConfigEvento.txtNuevoEvento);
            Ev.PropertyChanged += Evento_PropertyChanged;
            DialogoConfigEventoViewModel VMEvento = new DialogoConfigEventoViewModel();
            VMEvento.VMPadre = this;
            // True means a new event is being created, not an existing one edited.
            VMEvento.Inicializa(VMPadre.Equipo, Ev.ToUCI_Section(), true);

            DialogoConfigEvento Dialogo = new DialogoConfigEvento();
            Dialogo.Owner = View;
            Dialogo.DataContext = VMEvento;
            Dialogo.ShowDialog();

            if (VMEvento.DatosGuardados)
            {
                // Only the event returned by the dialog is added to the list, subscribed and
                // selected.
                VMEvento.TmpEvento.PropertyChanged += Evento_PropertyChanged;
                Eventos.Add(VMEvento.TmpEvento);
                EventoSeleccionado = VMEvento.TmpEvento;
                DatosCambiados = true;
            }
        }


        /// <summary>
        /// Importa el evento desde un fichero
        /// </summary>
        private void ImportarEvento()
        {
            OpenFileDialog Dialogo = new OpenFileDialog();
            Dialogo.Title = Properties.DialogoConfigProgramadorEventos.titImportarEvento;
            Dialogo.Filter = Properties.DialogoConfigProgramadorEventos.txtFiltroEventos;
            if (Dialogo.ShowDialog() == true)
            {
                try
                {
                    // Every validation failure throws, so all errors end in the single catch
                    // below, which logs the message and shows the file name.
                    UCI_ConfigFile FicheroEvento = new UCI_ConfigFile(Dialogo.FileName);
                    if ((FicheroEvento == null) || (FicheroEvento.Sections.Count != 1))
                        throw new Exception("Fichero de evento no existe o con varias secciones");
                    UCI_Section SecEvento = FicheroEvento.Sections[0];
                    if (SecEvento.Type != "sequence")
                        throw new Exception("Primera sección fichero evento no es 'sequence'");
                    // The name is made unique before the event is built, so an imported event
                    // never clashes with an existing one.
                    SecEvento.Options["name"].Value = NombreEventoSinDuplicar(SecEvento.Options["name"].Value, 0);
                    Evento TmpEvento = new Evento(VMPadre.Equipo.Modelo.IdModelo, VMPadre.Equipo.Modo, SecEvento);
                    TmpEvento.PropertyChanged += Evento_PropertyChanged;
                    Eventos.Add(TmpEvento);
                    EventoSeleccionado = TmpEvento;
                    DatosCambiados = true;
                    Avisador.AvisaInfo(View, String.Format(CultureInfo.InvariantCulture,Properties.DialogoConfigProgramadorEventos.msgEventoImportadoOK, SecEvento.GetValorOpcion("name")));
                }
                catch (Exception Ex)
                {
                    Log(NivelesLog.Error, Ex.Message);
                    Avisador.AvisaError(View, String.Format(CultureInfo.InvariantCulture, Properties.DialogoConfigProgramadorEventos.msgErrImportarEvento, Dialogo.FileName), nameof(ImportarEvento));
                }
            }
        }


        /// <summary>
        /// En caso de cambio en alguno de los parámetros del evento, indico que se han cambiado los datos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Evento_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Enabled count as changes here. Other event edits mark the data as
            // changed through the dialog paths that replace the event.
            if (e.PropertyName == "Enabled")
                DatosCambiados = true;
        }



        // ========================================================
        // ---------- CONTROL --------------
        // ========================================================


        /// <summary>
        /// Incorpora una entrada en el sistema de log
        /// </summary>
        /// <param name="Nivel"></param>
        /// <param name="Mensaje"></param>
        /// <param name="Origen"></param>
        private void Log(NivelesLog Nivel, string Mensaje, [CallerMemberName] String Origen = "")
        {
            // For example, an origin of "CargaDatos" and a message "x" give "CargaDatos-->x". An
            // empty origin logs the message alone.
            String MensajeLog = String.IsNullOrEmpty(Origen) ? Mensaje : Origen + "-->" + Mensaje;
            Logger.Log(this, Nivel, MensajeLog);
        }


        // ========================================================
        // ---------- FIN CLASE --------------
        // ========================================================
    
    }
}
