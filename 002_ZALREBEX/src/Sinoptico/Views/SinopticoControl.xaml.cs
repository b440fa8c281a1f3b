/*
 * Shows a Sinoptico's pages in a tab control and drives them through one menu command: each
 * AccionesMenu value goes through CmdAccionMenu, whose can-execute check enables or disables it
 * and whose execute routes it to file, page, indicator or test handlers. Assigning Sinoptico
 * rebuilds one tab and one PaginaSinopticoControl per page, keeping ControlesPaginas in the same
 * order as the tabs. It then calls CreaInteracción, which builds indicator actions and state
 * calculators from the host's Equipos. A one-second DispatcherTimer recalculates indicator states
 * only while ModoEdicion is Inactiva. ModoEdicion is pushed to every page control whenever it is
 * set, and test mode switches it among three test modes.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Equipo.ViewModels;
using ZALREBEX.Sinoptico;
using ZALREBEX.Sinoptico.Interaccion.Acciones;
using ZALREBEX.Sinoptico.Interaccion.Estados;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
 
namespace ZALREBEX.Sinoptico.Views
{
    public partial class SinopticoControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no argument the caller's member name is used, so a setter can notify itself without
        /// naming it, while derived properties are passed explicitly with nameof.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        /// <summary>
        /// Path of the file last opened or saved; empty means none, which disables Guardar in
        /// PuedeEjeccutarComando and makes GuardaSinoptico do nothing.
        /// </summary>
        public string UltimoFichero { get; set; } = "";
        /// <summary>
        /// Raised by CierraAplicación once the user accepts losing unsaved changes; the control
        /// closes nothing itself, the subscriber decides what to do.
        /// </summary>
        public event EventHandler CerrarAplicacion;

        private RelayCommand<AccionesMenu> mCmdAccionMenu;
        private bool mMostrarMenu = true;
        /// <summary>
        /// Starts true without going through the setter, so construction does not force ModoEdicion
        /// to Activa; only a later change to true does.
        /// </summary>
        private bool mModoAutonomo = true;
        private Sinoptico mSinoptico;
        private ModosEdicion mModoEdicion;
        private bool mCambiosPendientesSalvar;
        private bool mModoPruebas;
        private bool mProbandoEstadoReposo;
        private bool mProbandoEstadoActivo;
        private bool mProbandoEstadoError;

        public RelayCommand<AccionesMenu> CmdAccionMenu
        {
            get
            {
                // The command is created on first read and then reused, so every menu item bound
                // to it shares one instance and passes its AccionesMenu value as parameter.
                if(mCmdAccionMenu == null)
                {
                    mCmdAccionMenu = new RelayCommand<AccionesMenu>((o) => { EjecutaComando(o); }, (o) => { return PuedeEjeccutarComando(o);});
                }
                return mCmdAccionMenu;
            }
        }

        public Sinoptico Sinoptico
        {
            get { return mSinoptico; }
            // Assigning a different Sinoptico discards all tabs and page controls and rebuilds
            // them from its pages in order, selects the first page if there is one, refreshes
            // bindings on the derived properties and rebuilds indicator interaction for the new
            // pages.
            set
            {
                if(mSinoptico != value)
                {
                    mSinoptico = value;
                    // Keeps CambiosPendientesSalvar in step with the model through
                    // Sinoptico_OnDiseñoModificado.
                    mSinoptico.OnDiseñoModificado += Sinoptico_OnDiseñoModificado;
                    Tabs.Items.Clear();
                    ControlesPaginas.Clear();
                    foreach (var pag in mSinoptico.Paginas)
                    {
                        NuevaTabPágina(pag);
                    }
                    Tabs.Focus();
                    if (Tabs.Items.Count > 0)
                    {
                        Tabs.SelectedIndex = 0;
                    }
                    NotifyPropertyChanged(nameof(HaySinóptico));
                    NotifyPropertyChanged(nameof(NombreSinoptico));
                    NotifyPropertyChanged(nameof(HayPáginaSeleccionada));
                    CreaInteracción();
                }
            }
        }

        /// <summary>
        /// Equipos que da el programa anfitrión. Sus condiciones dan el estado de los indicadores
        /// (DatosConfig.ActivadoresSinoptico) y sobre ellos actúan los clics (DatosConfig.AccionesSinoptico)
        /// </summary>
        public ObservableCollection<EquipoViewModelV2> Equipos
        {
            get { return GestorAccionesIndicador.ListaViewModelsEquipos; }
            // The list is stored in GestorAccionesIndicador, not in this control; replacing it
            // rebuilds the interaction so actions and state calculators use the new equipment.
            set
            {
                GestorAccionesIndicador.ListaViewModelsEquipos = value;
                CreaInteracción();
            }
        }

        /// <summary>
        /// One calculator per indicator of every page, rebuilt from scratch by each CreaInteracción
        /// call; for example two pages with 3 and 2 indicators give 5 calculators.
        /// </summary>
        private List<CalculadorEstadoIndicador> CalculadoresEstado = new List<CalculadorEstadoIndicador>();
        /// <summary>
        /// Created by the first CreaInteracción call that finds both Sinoptico and Equipos, and
        /// never recreated afterwards.
        /// </summary>
        private DispatcherTimer TimerEstados;

        /// <summary>
        /// Crea las acciones y los calculadores de estado de los indicadores del sinóptico con los equipos
        /// del anfitrión. Hay que llamarla cada vez que cambie la configuración de la BD.
        /// </summary>
        public void CreaInteracción()
        {
            // Actions are rebuilt before the null checks, so GestorAccionesIndicador is refreshed
            // with the current Sinoptico even when no equipment has been given.
            GestorAccionesIndicador.Sinoptico = Sinoptico;
            GestorAccionesIndicador.CreaAccionesIndicadores();
            // Clearing first means an early return leaves no calculators, so the timer then
            // updates nothing.
            CalculadoresEstado.Clear();
            if (Sinoptico == null || Equipos == null)
                return;
            // The calculators receive the Equipo models taken from the view models, in the same
            // order.
            var ListaEquipos = Equipos.Select(VM => VM.Equipo).ToList();
            foreach (var Pag in Sinoptico.Paginas)
            {
                foreach (var Ind in Pag.Indicadores)
                {
                    CalculadoresEstado.Add(new CalculadorEstadoIndicador(Ind, DatosConfig.ActivadoresSinoptico, ListaEquipos));
                }
            }
            // A DispatcherTimer ticks on the dispatcher thread, so Tick can change indicators
            // directly; later calls keep the one existing timer running.
            if (TimerEstados == null)
            {
                TimerEstados = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                TimerEstados.Tick += TimerEstados_Tick;
                TimerEstados.Start();
            }
        }

        /// <summary>
        /// Tarea de comprobación: fuera de la edición y de las pruebas, el estado de cada indicador
        /// sale de las condiciones de sus equipos
        /// </summary>
        private void TimerEstados_Tick(object sender, EventArgs e)
        {
            // Every mode but Inactiva counts as EdicionActiva, test modes included, so a state set
            // for a test is not overwritten every second.
            if (!EdicionActiva)
            {
                foreach (var C in CalculadoresEstado)
                {
                    C.ActualizaEstadoIndicador();
                }
            }
        }

        /// <summary>
        /// Read straight from the model on each access, without any change notification.
        /// </summary>
        public bool CambiosPendientes => (Sinoptico != null) ? Sinoptico.CambiosPendientesSalvar : false;

        /// <summary>
        /// Indica si se muestra el menú o no. 
        /// (Lo utilizan los creadores de esta unidad, para ocultar el menú cuando integran el sinóptico en otra aplicación)
        /// </summary>
        public bool MostrarMenu
        {
            get { return mMostrarMenu; }
            set 
            { 
                // Only a real change notifies, and it also refreshes the two menu visibility
                // properties that depend on this flag.
                if(mMostrarMenu != value)
                {
                    mMostrarMenu = value;
                    NotifyPropertyChanged(nameof(MostrarMenu));
                    NotifyPropertyChanged(nameof(MenuInicialVisible));
                    NotifyPropertyChanged(nameof(MenuEdicionVisible));
                }
            }
        }

        /// <summary>
        /// Lo utiliza el creador, para indicar si este control debe utilizar la barra de tareas o la de edicion
        /// </summary>
        public bool ModoAutonomo
        {
            get { return mModoAutonomo; }
            set
            {
                if (mModoAutonomo != value)
                {
                    mModoAutonomo = value;
                    // Turning autonomous mode on forces editing to Activa, which through the
                    // ModoEdicion setter updates every page control; turning it off keeps the
                    // current mode.
                    if (value) ModoEdicion = ModosEdicion.Activa;
                    NotifyPropertyChanged(nameof(ModoAutonomo));
                    NotifyPropertyChanged(nameof(MenuInicialVisible));
                    NotifyPropertyChanged(nameof(MenuEdicionVisible));
                }
            }
        }

        /// <summary>
        /// Example: MostrarMenu true, ModoAutonomo false and ModoEdicion Inactiva hides both menus;
        /// with ModoEdicion Activa only the edit menu shows, whatever ModoAutonomo is.
        /// </summary>
        public bool MenuInicialVisible => mMostrarMenu && mModoAutonomo && ModoEdicion == ModosEdicion.Inactiva;
        public bool MenuEdicionVisible => mMostrarMenu && ModoEdicion != ModosEdicion.Inactiva;

        public ModosEdicion ModoEdicion
        {
            get { return mModoEdicion; }
            set
            {
                // There is no equality check: every assignment, even of the same mode, is pushed
                // to all page controls, raises all dependent notifications and returns focus to
                // the tabs.
                mModoEdicion = value;
                AdaptaSegúnModoEdición();
                NotifyPropertyChanged(nameof(ModoEdicion));
                NotifyPropertyChanged(nameof(EdicionActiva));
                NotifyPropertyChanged(nameof(HayPáginaSeleccionada));
                NotifyPropertyChanged(nameof(MenuInicialVisible));
                NotifyPropertyChanged(nameof(MenuEdicionVisible));
                Tabs.Focus();
            }
        }

        /// <summary>
        /// Creo esta propiedad, porque necesito que notifique que hay cambios pendientes, 
        /// y la propiedad equivalente del dato no me notifica
        /// </summary>
        public bool CambiosPendientesSalvar
        {
            get { return mCambiosPendientesSalvar; }
            set
            {
                if(mCambiosPendientesSalvar != value)
                {
                    mCambiosPendientesSalvar = value;
                    NotifyPropertyChanged(nameof(CambiosPendientesSalvar));
                }
            }
        }

        /// <summary>
        /// Only a flag; what the pages show comes from ModoEdicion, which ConmutarModoPruebas and
        /// ConmutaEstadoPruebas set together with it.
        /// </summary>
        public bool ModoPruebas
        {
            get { return mModoPruebas; }
            set
            {
                if (mModoPruebas != value)
                {
                    mModoPruebas = value;
                    NotifyPropertyChanged(nameof(ModoPruebas));
                }
            }
        }

        /// <summary>
        /// Añado estas propiedades que notifican el estado que se está probando, para que la tarea de comprobación
        /// compruebe ese estado, en vez de la combinación de modo edicion y estado pruebas
        /// </summary>
        public bool ProbandoEstadoReposo
        {
            get { return mProbandoEstadoReposo; }
            set
            {
                if (mProbandoEstadoReposo != value)
                {
                    mProbandoEstadoReposo = value;
                    NotifyPropertyChanged(nameof(ProbandoEstadoReposo));
                }
            }
        }
        /// <summary>
        /// ConmutaEstadoPruebas clears all three of these flags before setting one, so at most one
        /// of them is true.
        /// </summary>
        public bool ProbandoEstadoActivo
        {
            get { return mProbandoEstadoActivo; }
            set
            {
                if (mProbandoEstadoActivo != value)
                {
                    mProbandoEstadoActivo = value;
                    NotifyPropertyChanged(nameof(ProbandoEstadoActivo));
                }
            }
        }
        public bool ProbandoEstadoError
        {
            get { return mProbandoEstadoError; }
            set
            {
                if (mProbandoEstadoError != value)
                {
                    mProbandoEstadoError = value;
                    NotifyPropertyChanged(nameof(ProbandoEstadoError));
                }
            }
        }

        /// <summary>
        /// Gives "(Sin nombre)" when no Sinoptico is loaded.
        /// </summary>
        public string NombreSinoptico => Sinoptico != null ? Sinoptico.Nombre : "(Sin nombre)";
        public bool HaySinóptico => Sinoptico != null;
        /// <summary>
        /// An empty tab control has SelectedIndex -1, so this is false while the Sinoptico has no
        /// pages.
        /// </summary>
        public bool HayPáginaSeleccionada => ((Tabs != null) && (Tabs.SelectedIndex > -1));
        /// <summary>
        /// True for Activa and for each of the three test modes; only Inactiva counts as not
        /// editing.
        /// </summary>
        public bool EdicionActiva => (mModoEdicion != ModosEdicion.Inactiva);

        /// <summary>
        /// El control de página que se está mostrando actualmente
        /// </summary>
        private PaginaSinopticoControl ControlPaginaSeleccionado
        {
            get
            {
                if (Tabs != null && Tabs.SelectedIndex != -1)
                {
                    // Correct only because ControlesPaginas is kept in tab order by
                    // NuevaTabPágina, BorrarPáginaSeleccionada and CambiarOrdenPáginaSeleccionada.
                    return ControlesPaginas[Tabs.SelectedIndex];
                } else
                {
                    return null;
                }
            }
        }

        public SinopticoControl()
        {
            // InitializeComponent creates Tabs and MenuEdicion from the XAML, which the Sinoptico
            // setter and most handlers use.
            InitializeComponent();
        }

        /// <summary>
        /// Comprueba la acción del menú, y llama a la correspondiente función
        /// La llamada se hace por un comando, lo que permite activar o desactivar las opciones de menú según
        /// el momento y el modo en que se están.
        /// </summary>
        private void EjecutaComando(AccionesMenu Accion)
        {
            // pág is the selected tab's content, the same object as ControlPaginaSeleccionado; it
            // stays null with no selected tab, which the indicator cases check for.
            PaginaSinopticoControl pág = null;
            if (Tabs != null && Tabs.SelectedIndex != -1)
            {
                var item = Tabs.Items[Tabs.SelectedIndex] as TabItem;
                pág = item.Content as PaginaSinopticoControl;
            }
            switch (Accion)
            {
                case AccionesMenu.ArchivoNombreSinóptico:
                    CambiaNombreSinóptico();
                    break;
                case AccionesMenu.ArchivoNuevo:
                    NuevoSinóptico();
                    break;
                case AccionesMenu.ArchivoAbrir:
                    AbreSinoptico();
                    break;
                case AccionesMenu.ArchivoGuardar:
                    GuardaSinoptico();
                    break;
                case AccionesMenu.ArchivoGuardarComo:
                    GuardaSinopticoComo();
                    break;
                case AccionesMenu.ArchivoEditar:
                    ModoEdicion = ModosEdicion.Activa;
                    break;
                case AccionesMenu.ArchivoFinEdición:
                    ModoEdicion = ModosEdicion.Inactiva;
                    // Los indicadores añadidos o cambiados en la edición pasan a tener sus estados y acciones
                    CreaInteracción();
                    break;
                case AccionesMenu.ArchivoSalir:
                    CierraAplicación();
                    break;

                case AccionesMenu.PaginaBorrar:
                    BorrarPáginaSeleccionada();
                    break;
                case AccionesMenu.PaginaFondo:
                    // The dialog title is built from the current page name; this action is enabled
                    // only with a selected page control, so ControlPaginaSeleccionado is not null
                    // here.
                    CambiarFondoPáginaSeleccionada(string.Format(Properties.TextosSinoptico.msgSelFondoPagina, ControlPaginaSeleccionado.Pagina.Nombre));
                    break;
                case AccionesMenu.PaginaNombre:
                    CambiarNombrePáginaSeleccionada();
                    break;
                case AccionesMenu.PaginaNueva:
                    NuevaPágina();
                    break;
                case AccionesMenu.PaginaOrdenMas:
                    CambiarOrdenPáginaSeleccionada(true);
                    break;
                case AccionesMenu.PaginaOrdenMenos:
                    CambiarOrdenPáginaSeleccionada(false);
                    break;

                case AccionesMenu.FototecaAbrir:
                    AbreFototeca();
                    break;

                case AccionesMenu.IndicadorEditarVertices:
                    pág?.EditaVerticesIndicadorSeleccionado();
                    break;
                case AccionesMenu.IndicadorMover:
                    if(pág != null)
                    {
                        if (pág.IndicadorSeleccionado != null)
                        {
                            // The scroll cursor is shown only if the mouse is already over the
                            // indicator when the move starts; the page control carries out the
                            // move.
                            if (pág.IndicadorSeleccionado.CursorDentro)
                                Mouse.OverrideCursor = Cursors.ScrollAll;
                            pág.MueveIndicadorSeleccionado();
                        }
                    }
                    break;
                case AccionesMenu.IndicadorMoverEtiqueta:
                    if (pág != null)
                    {
                        if (pág.IndicadorSeleccionado != null)
                        {
                            if (pág.IndicadorSeleccionado.CursorEnEtiqueta)
                                Mouse.OverrideCursor = Cursors.ScrollAll;
                            pág.MueveNombreIndicadorSeleccionado();
                        }
                    }
                    break;
                case AccionesMenu.IndicadorNuevo:
                    // IniciaDibujoNuevoIndicador works on ControlPaginaSeleccionado rather than on
                    // pág.
                    if(pág != null) IniciaDibujoNuevoIndicador();
                    break;
                case AccionesMenu.IndicadorBorrar:
                    if (pág != null) pág.BorraIndicadorSeleccionado();
                    break;
                case AccionesMenu.IndicadorEditar:
                    if (pág != null) pág.AbreEdicionIndicadorSeleccionado();
                    break;
                case AccionesMenu.IndicadorMoverIcono:
                    if (pág != null)
                    {
                        if (pág.IndicadorSeleccionado != null)
                        {
                            if (pág.IndicadorSeleccionado.CursorEnIcono)
                                Mouse.OverrideCursor = Cursors.ScrollAll;
                            pág.MueveIconoIndicadorSeleccionado();
                        }
                    }
                    break;
                case AccionesMenu.IndicadorCopiar:
                    pág?.CopiaIndicadorSeleccionado();
                    break;
                case AccionesMenu.IndicadorPegar:
                    pág?.PegaIndicadorCopiadoAsync(false);
                    break;

                case AccionesMenu.PruebasActivar:
                    ConmutarModoPruebas();
                    break;
                case AccionesMenu.PruebasEstadoReposo:
                case AccionesMenu.PruebasEstadoActivo:
                case AccionesMenu.PruebasEstadoError:
                    // The three test-state actions share one handler that tells them apart by the
                    // action value.
                    ConmutaEstadoPruebas(Accion);
                    break;
                default:
                    // Any action not handled above is reported as an error; PuedeEjeccutarComando
                    // returns false for the same unlisted values.
                    Avisador.AvisaError("Comando no implementado!!",false);
                    break;
            }
        }

        /// <summary>
        /// Indica si un comando está habilitado o no
        /// </summary>
        private bool PuedeEjeccutarComando(AccionesMenu Accion)
        {
            // Each case mirrors what the matching handler needs, such as a loaded Sinoptico, a
            // selected page, or a selected indicator on that page.
            switch (Accion)
            {
                case AccionesMenu.ArchivoNuevo:
                case AccionesMenu.ArchivoAbrir:
                case AccionesMenu.ArchivoSalir:
                    return true;
                case AccionesMenu.ArchivoGuardarComo:
                    return (HaySinóptico);
                case AccionesMenu.ArchivoGuardar:
                    // Both a known file and pending changes are needed, so a new Sinoptico that
                    // was never saved can only be saved through Guardar como.
                    return !string.IsNullOrEmpty(UltimoFichero) && this.Sinoptico.CambiosPendientesSalvar;
                case AccionesMenu.ArchivoNombreSinóptico:
                    return (HaySinóptico);
                case AccionesMenu.ArchivoEditar:
                    return (Sinoptico != null);
                case AccionesMenu.ArchivoFinEdición:
                    return (EdicionActiva);
                case AccionesMenu.PaginaNueva:
                    return (HaySinóptico);
                case AccionesMenu.PaginaNombre:
                case AccionesMenu.PaginaFondo:
                case AccionesMenu.PaginaBorrar:
                    return ControlPaginaSeleccionado != null;
                case AccionesMenu.PaginaOrdenMas:
                    // Moving right needs a tab that is not the last: with 3 tabs only indexes 0
                    // and 1 qualify, so the target index in CambiarOrdenPáginaSeleccionada stays
                    // within the list.
                    return ((Tabs != null) && (Tabs.SelectedIndex >= 0) && (Tabs.SelectedIndex < Tabs.Items.Count - 1));
                case AccionesMenu.PaginaOrdenMenos:
                    // Moving left needs index 1 or more, so the target is never below 0.
                    return ((Tabs != null) && (Tabs.SelectedIndex >= 1));
                case AccionesMenu.FototecaAbrir:
                    return (HaySinóptico);
                case AccionesMenu.IndicadorNuevo:
                    return ControlPaginaSeleccionado != null;
                case AccionesMenu.IndicadorPegar:
                    // Pasting needs an indicator copied earlier into the Sinoptico's
                    // IndicadorCopiado and a page to paste it into.
                    return ControlPaginaSeleccionado != null && Sinoptico.IndicadorCopiado != null;
                case AccionesMenu.IndicadorBorrar:
                case AccionesMenu.IndicadorEditar:
                case AccionesMenu.IndicadorEditarVertices:
                case AccionesMenu.IndicadorMover:
                case AccionesMenu.IndicadorMoverEtiqueta:
                case AccionesMenu.IndicadorMoverIcono:
                case AccionesMenu.IndicadorCopiar:
                    return ControlPaginaSeleccionado != null && ControlPaginaSeleccionado.IndicadorSeleccionado != null;
                case AccionesMenu.PruebasActivar:
                    return true;
                case AccionesMenu.PruebasEstadoReposo:
                case AccionesMenu.PruebasEstadoActivo:
                case AccionesMenu.PruebasEstadoError:
                    return ModoPruebas;
                default:
                    return false;
            }
        }

        private void Sinoptico_OnDiseñoModificado(object sender, EventArgs e)
        {
            // Copies the model flag into the notifying property, so bindings on
            // CambiosPendientesSalvar update whenever the design changes.
            CambiosPendientesSalvar = Sinoptico.CambiosPendientesSalvar;
        }

        /// <summary>
        /// One control per tab, in tab order: index i here is the control inside tab i.
        /// </summary>
        private List<PaginaSinopticoControl> ControlesPaginas = new List<PaginaSinopticoControl>();

        /// <summary>
        /// Agrega una página a las TabPaginas
        /// </summary>
        private void NuevaTabPágina(PaginaSinoptico Pag)
        {
            TabItem tab = new TabItem();
            // The header holds a copy of the name, so a later rename has to set it again, as
            // CambiarNombrePáginaSeleccionada does.
            tab.Header = Pag.Nombre;
            PaginaSinopticoControl control = new PaginaSinopticoControl();
            control.Pagina = Pag;
            // A new page control starts in the current edit mode, so pages added while editing can
            // be edited at once.
            control.ModoEdicion = ModoEdicion;
            // This event re-enables the edit menu that IniciaDibujoNuevoIndicador disables.
            control.OnNuevoIndicadorCreado += ControlPagina_NuevoIndicadorCreado;
            ControlesPaginas.Add(control);
            tab.Content = control;
            Tabs.Items.Add(tab); 
        }

        /// <summary>
        /// Crea un nuevo indicador, lo manda a definir a la página seleccionada
        /// </summary>
        private void IniciaDibujoNuevoIndicador()
        {
            // The new indicator gets the Sinoptico's Fototeca before the page starts defining it.
            var ind = new Indicador() { Fototeca = Sinoptico.Fototeca };
            // The edit menu stays disabled while the indicator is drawn; if the page does not
            // start the definition it is enabled again at once, otherwise
            // ControlPagina_NuevoIndicadorCreado enables it.
            MenuEdicion.IsEnabled = false;
            if (!ControlPaginaSeleccionado.IniciaDefiniciónNuevoIndicador(ind))
            {
                MenuEdicion.IsEnabled = true;
            }
        }

        private void AdaptaSegúnModoEdición()
        {
            // Only existing page controls are updated here; controls created later take the mode
            // in NuevaTabPágina.
            foreach (var control in ControlesPaginas)
            {
                control.ModoEdicion = ModoEdicion;
            }
        }


        #region Eventos
        private void ControlPagina_NuevoIndicadorCreado(object sender, EventArgs e)
        {
            // Ends the drawing state begun in IniciaDibujoNuevoIndicador and gives focus back to
            // the tabs.
            MenuEdicion.IsEnabled = true;
            Tabs.Focus();
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Lets bindings on page-dependent items refresh on every tab change.
            NotifyPropertyChanged(nameof(HayPáginaSeleccionada));
        }
        #endregion

        #region Archivo
        public void NuevoSinóptico()
        {
            // Unsaved changes are replaced only with the user's consent; with none pending the
            // step goes ahead directly.
            bool confirmar = true;
            if (Sinoptico != null && Sinoptico.CambiosPendientesSalvar)
            {
                confirmar = AceptaPerderCambios();
            }
            if (confirmar)
            {
                var nombre = Avisador.PreguntaString(Properties.TextosSinoptico.msgNombreNuevoSinoptico, "", Window.GetWindow(this));
                // A null answer ends the step silently; a blank or whitespace-only name is
                // rejected with an error.
                if (nombre != null)
                {
                    if (nombre.Trim() != "")
                    {
                        var sinop = new Sinoptico() { Nombre = nombre };
                        // The setter rebuilds tabs and interaction; UltimoFichero is cleared so
                        // Guardar stays disabled until Guardar como picks a file, and editing
                        // starts straight away.
                        Sinoptico = sinop;
                        UltimoFichero = "";
                        ModoEdicion = ModosEdicion.Activa;
                    } else
                    {
                        Avisador.AvisaError(Properties.TextosSinoptico.msgErrorNoNombre);
                    }
                }
            }
        }

        private void AbreSinoptico()
        {
            bool confirmar = true;
            if (Sinoptico != null && Sinoptico.CambiosPendientesSalvar)
            {
                confirmar = AceptaPerderCambios();
            }
            if (confirmar)
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Title = Properties.TextosSinoptico.TituloDlgFicheroSinoptico;
                ofd.Filter = Properties.TextosSinoptico.txtFiltroFicherosSinoptico;
                bool? abrirfichero = ofd.ShowDialog();
                // ShowDialog returns a nullable bool; only true goes on to load.
                if (abrirfichero == true)
                {
                    // When Carga yields null the current Sinoptico stays loaded, but UltimoFichero
                    // is cleared, which disables Guardar.
                    var sinop = ZALREBEX.Sinoptico.Sinoptico.Carga(ofd.FileName);
                    if (sinop != null)
                    {
                        Sinoptico = sinop;
                        // The edit mode is kept as it was and applied to the page controls the
                        // setter has just created.
                        AdaptaSegúnModoEdición();
                        UltimoFichero = ofd.FileName;
                    } else
                    {
                        UltimoFichero = "";
                    }
                }
            }
        }

        /// <summary>
        /// Lanza el control sinóptico con un sinoptico ya abierto y directamente en modo edición. Para utilizar el control 
        /// desde código, si no lo hubiéramos abierto desde la barra de herramientas.
        /// </summary>
        /// <param name="NombreFichero">fichero que se quiere abrir en edición</param>
        public void AbreSinopticoEnEdicion(string NombreFichero)
        {
            // Same loading path as AbreSinoptico without dialog or confirmation; a successful load
            // always ends in Activa, while a failed one keeps the mode and clears UltimoFichero.
            var sinop = ZALREBEX.Sinoptico.Sinoptico.Carga(NombreFichero);
            if (sinop != null)
            {
                Sinoptico = sinop;
                ModoEdicion = ModosEdicion.Activa;
                AdaptaSegúnModoEdición();
                UltimoFichero = NombreFichero;
            }
            else
            {
                UltimoFichero = "";
            }
        }

        private void GuardaSinoptico()
        {
            if (!string.IsNullOrEmpty(UltimoFichero))
            {
                // Guarda reports success as a bool; on false nothing is shown here.
                if (Sinoptico.Guarda(UltimoFichero))
                {
                    Avisador.AvisaInfo(Properties.TextosSinoptico.msgGuardadoOk);
                }
            }
        }

        private void GuardaSinopticoComo()
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = Properties.TextosSinoptico.txtFiltroFicherosSinoptico;
            // The dialog asks before overwriting an existing file.
            sfd.OverwritePrompt = true;
            bool? guardarcomo = sfd.ShowDialog();
            if (guardarcomo == true)
            {
                if (Sinoptico.Guarda(sfd.FileName))
                {
                    // The new path is kept only after a successful save, so a later Guardar writes
                    // to it.
                    UltimoFichero = sfd.FileName;
                    Avisador.AvisaInfo(Properties.TextosSinoptico.msgGuardadoOk);
                }
            }
        }

        private void CambiaNombreSinóptico()
        {
            // The current name is offered as the default answer; null ends without change and a
            // blank name is rejected.
            string resultado = Avisador.PreguntaString(Properties.TextosSinoptico.msgNombreSinoptico, Sinoptico.Nombre, Window.GetWindow(this));
            if (resultado != null)
            {
                if (resultado.Trim() != "")
                {
                    Sinoptico.Nombre = resultado;
                    // NombreSinoptico is derived from the model, so it is notified by hand for
                    // bindings to see the new name.
                    NotifyPropertyChanged(nameof(NombreSinoptico));
                } else
                {
                    Avisador.AvisaError(Properties.TextosSinoptico.msgErrorNoNombre);
                }
            }
        }

        private void CierraAplicación()
        {
            bool confirmar = true;
            if (Sinoptico != null && Sinoptico.CambiosPendientesSalvar)
            {
                confirmar = AceptaPerderCambios();
            }
            if (confirmar)
            {
                // With no subscriber nothing happens.
                CerrarAplicacion?.Invoke(this,EventArgs.Empty);
            }

        }

        /// <summary>
        /// Confirma que se pierden los cambios pendietes
        /// </summary>
        public bool AceptaPerderCambios()
        {
            // Returns the user's yes or no; every caller goes on only on true.
            return (Avisador.PreguntaBool(Properties.TextosSinoptico.msgPerderCambios, true));
        }
        #endregion

        #region Edición
        private void AbreFototeca()
        {
            // Opens the library for browsing only: the first image is preselected, there is no
            // cancel button and the dialog result is not used.
            var vm = new FototecaViewModel(Sinoptico.Fototeca);
            vm.SeleccionaPrimeraImagen();
            vm.MostrarBotonCancelar = false;
            var diag = new DialogoFototeca() { DataContext = vm, Owner = Window.GetWindow(this) };
            diag.ShowDialog();
        }
        #endregion

        #region Páginas
        private void NuevaPágina()
        {
            string nombre = Avisador.PreguntaString(Properties.TextosSinoptico.msgNombreNuevaPagina, "", Window.GetWindow(this));
            if (nombre != null)
            {
                if (nombre.Trim() != "")
                {
                    // The page is created with an empty name and named afterwards; its tab is
                    // added last and selected, so ControlPaginaSeleccionado is the new page when
                    // the background dialog opens.
                    var pag = Sinoptico.NuevaPagina("");
                    pag.Nombre = nombre;
                    NuevaTabPágina(pag); ;
                    Tabs.SelectedIndex = Tabs.Items.Count - 1;
                    NotifyPropertyChanged(nameof(HayPáginaSeleccionada));

                    CambiarFondoPáginaSeleccionada(Properties.TextosSinoptico.msgFondoNuevaPagina);
                } else
                {
                    Avisador.AvisaError(Properties.TextosSinoptico.msgErrorNoNombrePagina);
                }
            }
        }

        private void BorrarPáginaSeleccionada()
        {
            // Nothing is removed unless the user confirms.
            if (Avisador.PreguntaBool(Properties.TextosSinoptico.msgBorrarPagina, false))
            {
                // The control is read before the tab goes, since removing the tab changes
                // SelectedIndex and so what ControlPaginaSeleccionado returns.
                var control = ControlPaginaSeleccionado;
                Sinoptico.BorraPagina(control.Pagina);
                Tabs.Items.Remove(Tabs.SelectedItem);
                // Model, tabs and control list each lose the same page, so index i still matches
                // in all of them.
                ControlesPaginas.Remove(control);
                NotifyPropertyChanged(nameof(HayPáginaSeleccionada));
            }
        }

        private void CambiarOrdenPáginaSeleccionada(bool Aumentar)
        {
            // Example: tabs A, B, C with B selected, moving right gives origen 1 and destino 2; B
            // is removed leaving A, C, reinserted at 2 giving A, C, B, and stays selected; the
            // control list and the model are reordered the same way.
            int origen = Tabs.SelectedIndex;
            int destino = Aumentar ? origen + 1 : origen - 1;
            object href = Tabs.Items[origen];
            Tabs.Items.Remove(href);
            Tabs.Items.Insert(destino, href);
            Tabs.SelectedIndex = destino;
            var control = ControlesPaginas[origen];
            ControlesPaginas.RemoveAt(origen);
            ControlesPaginas.Insert(destino, control);
            Sinoptico.CambiarOrdenPágina(origen, destino);
        }

        /// <summary>
        /// Selecciona el fondo de la página seleccionada
        /// </summary>
        private void CambiarFondoPáginaSeleccionada(string TítuloVentana)
        {
            var vm = new FototecaViewModel(Sinoptico.Fototeca);
            var diag = new DialogoFototeca() { DataContext = vm };
            // The page's current background is preselected in the dialog.
            vm.SeleccionaImagen(ControlPaginaSeleccionado.Pagina.ArchivoFondo);
            vm.TítuloVentana = TítuloVentana;
            diag.Owner = Window.GetWindow(this);
            diag.ShowDialog();
            // Only an accepted dialog changes the background; the page control then redraws it.
            if (diag.DialogResult == true)
            {
                ControlPaginaSeleccionado.Pagina.ArchivoFondo = vm.ArchivoSeleccionado;
                ControlPaginaSeleccionado.ActualizaFondo();
            }
        }

        private void CambiarNombrePáginaSeleccionada()
        {
            string resultado = Avisador.PreguntaString(Properties.TextosSinoptico.msgNombrePagina, ControlPaginaSeleccionado.Pagina.Nombre, Window.GetWindow(this));
            if (resultado != null)
            {
                if (resultado.Trim() != "")
                {
                    // Both the model name and the tab header are set, since the header holds a
                    // copy of the old name.
                    ControlPaginaSeleccionado.Pagina.Nombre = resultado;
                    ((TabItem)Tabs.SelectedItem).Header = resultado;
                }
                else
                {
                    Avisador.AvisaError(Properties.TextosSinoptico.msgErrorNoNombrePagina);
                }
            }
        }
        #endregion

        #region Pruebas
        public void ConmutarModoPruebas()
        {
            // Entering test mode starts in the rest state; leaving it returns to plain editing and
            // clears all three test flags.
            ModoPruebas = !ModoPruebas;
            if (ModoPruebas)
            {
                ConmutaEstadoPruebas(AccionesMenu.PruebasEstadoReposo);       // establece por defecto reposo
            }
            else
            {
                ModoEdicion = ModosEdicion.Activa;
                ProbandoEstadoReposo = false;
                ProbandoEstadoActivo = false;
                ProbandoEstadoError = false;
            }
        }

        public void ConmutaEstadoPruebas(AccionesMenu Accion)
        {
            ProbandoEstadoReposo = false;
            ProbandoEstadoActivo = false;
            ProbandoEstadoError = false;
            // After the reset exactly one flag is set for the three test actions; any other action
            // leaves all three false and ModoEdicion unchanged.
            switch (Accion)
            {
                case AccionesMenu.PruebasEstadoReposo:
                    ProbandoEstadoReposo = true;
                    ModoEdicion = ModosEdicion.ActivaPruebaEstadoReposo;
                    break;
                case AccionesMenu.PruebasEstadoActivo:
                    ProbandoEstadoActivo = true;
                    ModoEdicion = ModosEdicion.ActivaPruebaEstadoActivo;
                    break;
                case AccionesMenu.PruebasEstadoError:
                    ProbandoEstadoError = true;
                    ModoEdicion = ModosEdicion.ActivaPruebaEstadoError;
                    break;
            }
            // Pushes the current mode to every page control once more.
            AdaptaSegúnModoEdición();
        }
        #endregion

      
    }
}
