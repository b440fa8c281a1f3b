using ZALREBEX.Controles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZALREBEX.Sinoptico.Views
{
    public partial class PaginaSinopticoControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Definiciones 

        public enum Estados
        {
            Reposo,
            DibujandoIndicador,
            EditandoVertices,
            MoviendoVertice,
            MoviendoNombre,
            MoviendoIcono,
            MoviendoIndicador,
            BorrandoIndicador,
            PidiendoPosicion
        }
        #endregion

        #region Propiedades

        private ModosEdicion mModoEdicion;
        public ModosEdicion ModoEdicion
        {
            get { return this.mModoEdicion; }
            set
            {
                if (this.mModoEdicion != value)
                {
                    // The previous selection is unmarked before the indicators switch to the new
                    // mode, so no selection highlight carries over into it. AdaptaSegunModoEdicion
                    // then resets the menu, state and auto-highlight of every indicator.
                    this.mModoEdicion = value;
                    if (this.IndicadorSeleccionado != null)
                    {
                        this.IndicadorSeleccionado.Seleccionado = false;
                    }
                    this.AdaptaSegunModoEdicion();

                    NotifyPropertyChanged("ModoEdicion");
                }
            }
        }

        public Estados Estado { get; private set; } = Estados.Reposo;

        private Brush mColorFondo = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// This brush is bound to the ZonaVisible background through ElementName=Myself, so the
        /// change notification is what updates the display.
        /// </summary>
        public Brush ColorFondo
        {
            get { return this.mColorFondo; }
            set
            {
                if (this.mColorFondo != value)
                {
                    this.mColorFondo = value;

                    NotifyPropertyChanged("ColorFondo");
                }
            }
        }

        private Brush mColorBordeFondo = new SolidColorBrush(Colors.Black);
        public Brush ColorBordeFondo
        {
            get { return this.mColorBordeFondo; }
            set
            {
                if (this.mColorBordeFondo != value)
                {
                    this.mColorBordeFondo = value;

                    NotifyPropertyChanged("ColorBordeFondo");
                }
            }
        }

        private PaginaSinoptico mPaginaSinoptico;
        public PaginaSinoptico Pagina
        {
            get { return this.mPaginaSinoptico; }
            set
            {
                if (this.mPaginaSinoptico != value)
                {
                    // The value must not be null. CargaDatos reads its background and its
                    // indicators straight away, and change notification comes only after the
                    // reload.
                    this.mPaginaSinoptico = value;
                    this.CargaDatos();

                    NotifyPropertyChanged("Pagina");
                }
            }
        }

        public Indicador IndicadorSeleccionado { get; private set; }

        /// <summary>
        /// Diccionario de capas
        /// </summary>
        public Dictionary<string, CapaVisual> Capas { get; } = new Dictionary<string, CapaVisual>();

        private double mZoomMin = 0.1;
        ///<summary>Zoom mínimo permitido</summary>
        public double ZoomMin
        {
            get { return this.mZoomMin; }
            set
            {
                this.mZoomMin = value;
                // Both the slider and the zoom container receive the limit so they stay the same.
                this.sldZoom.ZoomMin = value;
                this.ContenedorZoom.EscalaMin = value;
            }
        }

        private double mZoomMax = 10;
        ///<summary>Zoom máximo permitido</summary>
        public double ZoomMax
        {
            get { return this.mZoomMax; }
            set
            {
                this.mZoomMax = value;
                this.sldZoom.ZoomMax = value;
                this.ContenedorZoom.EscalaMax = value;
            }
        }

        /// <summary>
        /// Semáforo para permitir la obtención de un clic del usuario
        /// </summary>
        private SemaphoreSlim ClickUsuario = new SemaphoreSlim(0, 1);

        /// <summary>
        /// Almacena la posición del clic
        /// </summary>
        private Point PosiciónObtenida = new Point(double.MinValue, double.MinValue);
        #endregion

        #region Eventos

        //Propiedades estandard de los controles de entrada

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String Propiedad = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        /// <summary>
        /// Evento lanzado cuando se ha creado un nuevo indicador
        /// </summary>
        public event EventHandler OnNuevoIndicadorCreado;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public PaginaSinopticoControl()
        {
            this.InitializeComponent();

            //Creamos las capas y las guardamos en el diccionario
            Capas.Add("Fondo", new CapaVisual() { Nombre = "Fondo", Orden = 0, Contenedor = this.ContenedorSinoptico });
            // The layer keys "Fondo", "Indicadores" and "Debug" are looked up by string throughout
            // this class. Renaming one here breaks every lookup that uses it.
            Capas.Add("Indicadores", new CapaVisual() { Nombre = "Indicadores", Orden = 1, Contenedor = this.ContenedorSinoptico });
            Capas.Add("Debug", new CapaVisual() { Nombre = "Debug", Orden = 99, Contenedor = this.ContenedorSinoptico });
        }

        private void Myself_Loaded(object sender, RoutedEventArgs e)
        {
            //Capturamos el teclado en el nivel superior
            try
            {
                // GetWindow returns null when the control is not hosted in a Window. The empty
                // catch then skips keyboard capture instead of failing the load. The Preview
                // events tunnel from the window, so Ctrl is seen wherever the focus is.
                Window Padre = Window.GetWindow(this);
                Padre.PreviewKeyDown += new KeyEventHandler(this.Padre_PreviewKeyDown);
                Padre.PreviewKeyUp += new KeyEventHandler(this.Padre_PreviewKeyUp);
            }
            catch { }

            //Buscamos el control para el menú contextual
            this.MenuContextual = (ContextMenu)FindResource("MenuFondoEdicion");

            //Capturamos el click derecho en el fondo del sinóptico
            this.ContenedorSinoptico.MouseRightButtonDown += new MouseButtonEventHandler(this.ContenedorSinoptico_MouseRightButtonDown);


            // Keeps the slider showing the container's current scale. SldZoom_ValorCambiado covers
            // the opposite direction.
            this.ContenedorZoom.OnEscalaCambiadanInternamente += new EventHandler(this.ContenedorZoom_OnEscalaCambiada);

            // The limits are pushed again here so the default values of 0.1 and 10 reach the
            // slider and the zoom container even if the setters are never called.
            this.sldZoom.ZoomMax = this.ZoomMax;
            this.sldZoom.ZoomMin = this.ZoomMin;

            this.ContenedorZoom.EscalaMax = this.ZoomMax;
            this.ContenedorZoom.EscalaMin = this.ZoomMin;


        }

        #endregion

        #region Creación de nuevos indicadores

        /// <summary>
        /// Inicia la definición de un nuevo indicador
        /// </summary>
        /// <param name="NuevoIndicador">Indicador que se está definiendo</param>
        /// <returns>Devuelve VERDADERO o FALSO si la operación ha tenido éxito o no</returns>
        public bool IniciaDefiniciónNuevoIndicador(Indicador NuevoIndicador)
        {
            bool Retorno = false;
            // New indicators may only be created in Activa mode; any other mode shows an error and
            // returns false. If the dialog is cancelled, the state stays Reposo and nothing is
            // attached.
            if (this.ModoEdicion == ModosEdicion.Activa)
            {
                //Asociamos el indicador a la página actual
                NuevoIndicador.Padre = this.Pagina;

                //Lanzamos la ventana de configuración
                DialogoPropsIndicador Dlg = new DialogoPropsIndicador(NuevoIndicador);
                Dlg.Owner = Window.GetWindow(this);
                Dlg.ShowDialog();
                if (Dlg.DialogResult == true)
                {
                    //Guardamos el estado actual
                    this.Estado = Estados.DibujandoIndicador;

                    //Guardamos la referencia al nuevo indicador
                    this.NuevoIndicador = NuevoIndicador;
                    // Padre was set before the dialog so it can see the page. From here, Capa and
                    // the end-of-definition handler must be in place before IniciaCreaciónPolígono
                    // starts drawing.
                    this.NuevoIndicador.Estado = EstadosIndicador.Editando;

                    //Le asociamos sus capas
                    this.NuevoIndicador.Capa = Capas["Indicadores"];
                    this.NuevoIndicador.CapaDebug = Capas["Debug"];

                    //Capturamos el evento para conocer cuando ha terminado
                    this.NuevoIndicador.OnDefiniciónTerminada += new EventHandler(this.NuevoIndicador_OnDefinicionTerminada);

                    //Ordenamos que comience la definición del polígono            
                    this.NuevoIndicador.IniciaCreaciónPolígono();

                    //Cambiamos el cursos para que el usuario sepa lo que tiene que hacer
                    Mouse.OverrideCursor = Cursors.Cross;

                    // The cross cursor set above stays until NuevoIndicador_OnDefinicionTerminada
                    // clears it.
                    Retorno = true;
                }
            }
            else
            {
                //Hubo un intento de crear un nuevo indicador fuera del modo edición => lanzamos un aviso de información.
                Avisos.Avisador.AvisaError(Properties.TextosPaginaSinoptico.msgErrorAñadirIndicador, false);
            }

            return Retorno;
        }


        /// <summary>
        /// Indicador que se está definiendo
        /// </summary>
        private Indicador NuevoIndicador;

        /// <summary>
        /// Método que es llamado cuando el usuario termina de definir un nuevo Indicador
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NuevoIndicador_OnDefinicionTerminada(object sender, EventArgs e)
        {
            Indicador I = sender as Indicador;
            // The order is: add to the page, hook selection events, then apply the current mode to
            // all indicators, including this one, which is still in the Editando state. The
            // created event fires only after the indicator is part of the page.
            this.Pagina.AñadeIndicador(I);
            this.CargaIndicador(I);
            this.AdaptaSegunModoEdicion();
            this.OnNuevoIndicadorCreado?.Invoke(this, EventArgs.Empty);
            Mouse.OverrideCursor = null;
            this.Estado = Estados.Reposo;
        }


        #endregion

        #region Menús contextuales de indicadores

        /// <summary>
        /// Referencia al menú contextual actual
        /// </summary>
        private ContextMenu MenuContextual;

        /// <summary>
        /// Adapta el menú contextual de los indicadores en función del modo de edición actual
        /// </summary>
        private void AdaptaSegunModoEdicion()
        {
            ContextMenu MenuIndicadores = null;
            EstadosIndicador EstadoPruebaIndicador = EstadosIndicador.Reposo;

            // Only Activa gives indicators a context menu. All other modes set it to null, so
            // right-clicking an indicator shows nothing. The three test modes show the matching
            // state on every indicator without touching the page data.
            switch (this.ModoEdicion)
            {
                case ModosEdicion.Activa:
                    MenuIndicadores = (ContextMenu)FindResource("MenuEdicionIndicador");
                    EstadoPruebaIndicador = EstadosIndicador.Editando;
                    break;
                case ModosEdicion.Inactiva:
                    EstadoPruebaIndicador = EstadosIndicador.Reposo;
                    break;
                case ModosEdicion.ActivaPruebaEstadoReposo:
                    EstadoPruebaIndicador = EstadosIndicador.Reposo;
                    break;
                case ModosEdicion.ActivaPruebaEstadoActivo:
                    EstadoPruebaIndicador = EstadosIndicador.Activo;
                    break;
                case ModosEdicion.ActivaPruebaEstadoError:
                    EstadoPruebaIndicador = EstadosIndicador.Error;
                    break;
            }
            foreach (Indicador I in this.Pagina.Indicadores)
            {
                I.MenuContexto = MenuIndicadores;
                I.Estado = EstadoPruebaIndicador;
                // Hover highlighting is on only while editing is active, and every preview mode
                // turns it off.
                I.ResaltarAutomáticamente = ModoEdicion == ModosEdicion.Activa;
            }
        }


        /// <summary>
        /// Selecciona el indicador
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Indicador_OnSeleccionado(object sender, EventArgs e)
        {
            Indicador MiIndicador = sender as Indicador;

            //Desmarcamos el indicador seleccionado anteriormente
            if (this.IndicadorSeleccionado != null
            && this.IndicadorSeleccionado != MiIndicador)
            {
                this.IndicadorSeleccionado.Seleccionado = false;
            }
            // The field is assigned after the previous indicator is unmarked. If clearing
            // Seleccionado raises OnDeseleccionado, the null that handler writes is overwritten
            // here. Selecting the same indicator again leaves it marked instead of toggling it
            // off.
            this.IndicadorSeleccionado = MiIndicador;
            this.IndicadorSeleccionado.Seleccionado = true;
        }

        /// <summary>
        /// Indica que el indicador ha pasado a no seleccionado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Indicador_OnDeseleccionado(object sender, EventArgs e)
        {
            this.IndicadorSeleccionado = null;
        }
        #endregion

        #region Carga de datos

        /// <summary>
        /// Carga en pantalla los datos del modelo
        /// </summary>
        private void CargaDatos()
        {
            CargaFondo();
            CargaIndicadores();
            this.MuestraDatos();
        }


        /// <summary>
        /// Carga los indicadores en sus capas correspondientes
        /// </summary>
        private void CargaIndicadores()
        {
            CapaVisual CapaDestino;
            
            CapaDestino = this.Capas["Indicadores"];
            // The layer is emptied first so that reloading a page does not leave the previous
            // page's indicators drawn.
            CapaDestino.Borra();

            foreach (Indicador I in this.Pagina.Indicadores)
            {
                this.CargaIndicador(I);
            }

            AdaptaSegunModoEdicion();
        }

        /// <summary>
        /// Carga un indicador y lo sitúa a su capa correspondiente
        /// </summary>
        /// <param name="I"></param>
        private void CargaIndicador(Indicador I)
        {
            I.Capa = this.Capas["Indicadores"];
            I.CapaDebug = this.Capas["Debug"];

            // Each call adds another pair of handlers, so this must run once per indicator
            // instance.
            I.OnSeleccionado += new EventHandler(Indicador_OnSeleccionado);
            I.OnDeseleccionado += new EventHandler(Indicador_OnDeseleccionado);
        }


        /// <summary>
        /// Carga la imagen de fondo del sinóptico
        /// </summary>
        private void CargaFondo()
        {
            //Creamos una imagen 
            System.Windows.Controls.Image NuevaImagen = new System.Windows.Controls.Image();

            NuevaImagen.Source = this.Pagina.Fondo;

            NuevaImagen.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            NuevaImagen.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            NuevaImagen.Width = this.Pagina.AnchoFondo;
            NuevaImagen.Height = this.Pagina.AltoFondo;
            NuevaImagen.Margin = new Thickness(0, 0, 0, 0);

            // ActualizaFondo finds the background by this name, so the two must stay the same.
            NuevaImagen.Name = "Fondo";

            //Borramos la imagen de fondo si es que hay alguna
            this.Capas["Fondo"].Borra();
            //Añadimos la nueva imagen
            this.Capas["Fondo"].Añade(NuevaImagen);
        }

        /// <summary>
        /// Actualiza el fondo del sinóptico
        /// </summary>
        public void ActualizaFondo()
        {
            foreach (UIElement E in this.Capas["Fondo"].Objetos)
            {
                if (E is Image)
                {
                    Image I = E as Image;
                    if (I.Name == "Fondo")
                    {
                        // The existing image is updated in place instead of being rebuilt, so the
                        // layer keeps its current contents.
                        I.Source = this.Pagina.Fondo;
                        I.Width = this.Pagina.AnchoFondo;
                        I.Height = this.Pagina.AltoFondo;
                    }
                }
            }
        }
        /// <summary>
        /// Muestra en pantalla los datos actualizados de la página
        /// </summary>
        private void MuestraDatos()
        {
            //Ahora le decimos a cada capa que se muestre
            foreach (CapaVisual C in this.Capas.Values)
            {
                C.Muestra();
            }
            this.InvalidateVisual();
        } 
        #endregion


        #region Modificación de indicadores

        /// <summary>
        /// Selecciona un indicador y lo marca como tal
        /// </summary>
        /// <param name="I"></param>
        public void SeleccionaIndicador(Indicador I)
        {
            if (this.IndicadorSeleccionado != null)
            {
                this.IndicadorSeleccionado.Seleccionado = false;
            }

            // An indicator not on this page is ignored, but the previous selection is still
            // unmarked.
            if (this.Pagina.Indicadores.Contains(I))
            {
                this.IndicadorSeleccionado = I;
                this.IndicadorSeleccionado.Seleccionado = true;
            }
        }

        public void EditaVerticesIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                //Indicamos al indicador que pase a modo edición
                this.Estado = Estados.EditandoVertices;
                this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.EditandoVertices);
            }
        }

        public void MueveIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                //Indicamos al indicador que pase a modo edición
                this.Estado = Estados.MoviendoIndicador;
                this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.MoviendoIndicador);
            }

        }

        public void BorraIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                //Indicamos al indicador que pase a modo reposo para desactivar la edición si estuviera activada
                this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.Reposo);

                //Le decimos al indicador que se autoelimine
                if (Avisos.Avisador.PreguntaBool(ZALREBEX.Properties.TextosPaginaSinoptico.msgBorrarIndicador, true))
                {
                    // The order is: remove the drawing, take it out of the model, mark the design
                    // as modified, then clear the selection.
                    this.IndicadorSeleccionado.Borra();
                    this.Pagina.Indicadores.Remove(this.IndicadorSeleccionado);
                    this.Pagina.DiseñoModificado = true;
                    this.IndicadorSeleccionado = null;
                }
            }
        }

        public void AbreEdicionIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                //Indicamos al indicador que pase a modo reposo para desactivar la edición si estuviera activada
                this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.Reposo);

                DialogoPropsIndicador Dlg = new DialogoPropsIndicador(this.IndicadorSeleccionado);
                Dlg.Owner = Window.GetWindow(this);
                Dlg.ShowDialog();
            }
        }

        public void MueveNombreIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                //Indicamos al indicador que pase a modo edición del nombre
                this.Estado = Estados.MoviendoNombre;
                this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.MoviendoNombre);
            }
        }

        public void MueveIconoIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                // With no icon shown, the request is ignored and Estado does not change.
                if (this.IndicadorSeleccionado.MostrarIcono)
                {
                    //Indicamos al indicador que pase a modo edición del icono
                    this.Estado = Estados.MoviendoIcono;
                    this.IndicadorSeleccionado.SeleccionaAcciónEdición(AccionesEdicion.MoviendoIcono);
                }
            }
        }

        public void CopiaIndicadorSeleccionado()
        {
            if (this.IndicadorSeleccionado != null)
            {
                // Only a reference is stored, and the clone is made at paste time. Any change to
                // the source indicator between copying and pasting therefore shows up in the
                // pasted one.
                this.Pagina.Sinoptico.IndicadorCopiado = this.IndicadorSeleccionado;
            }
        }

        public async Task PegaIndicadorCopiadoAsync(bool DesdeMenuContextual)
        {
            Point NuevaPosicionCentro = new Point(0, 0);

            bool Cancelar = false;
            if (this.Pagina.Sinoptico.IndicadorCopiado != null)
            {
                // The identifier and name are cleared so the dialog starts with them empty for the
                // new indicator. The position values are still the source's until the offset below
                // replaces them.
                Indicador NuevoIndicador = this.Pagina.Sinoptico.IndicadorCopiado.Clone(false); //Copia todo menos el identificador
                NuevoIndicador.Identificador = "";
                NuevoIndicador.Nombre = "";


                DialogoPropsIndicador Dlg = new DialogoPropsIndicador(NuevoIndicador);
                Dlg.Owner = Window.GetWindow(this);
                Dlg.ShowDialog();

                if (Dlg.DialogResult == true)
                {
                    //el usuario aceptó la nueva definición
                    if (DesdeMenuContextual)
                    {
                        // This position was taken from ContenedorSinoptico coordinates at the
                        // right-click. Clicks in PidePosicionAsync use the same coordinates, so
                        // both paths place the indicator in the same space.
                        NuevaPosicionCentro = this.PosicionLlamadaMenuContextual;
                    }
                    else
                    {
                        //el usuario ha pulsado del menú principal o usando teclas de acceso rápido => le preguntamos la posición
                        await this.PidePosicionAsync();

                        // A real click always gives an X greater than double.MinValue. The
                        // MinValue left by PidePosicionAsync means no click arrived within the 10
                        // seconds.
                        if (this.PosiciónObtenida.X > double.MinValue)
                        {
                            NuevaPosicionCentro = this.PosiciónObtenida;
                        }
                        else
                        {
                            //El usuario ha cancelado la operación
                            Cancelar = true;
                        }
                    }
                    if (!Cancelar)
                    {
                        //Calculamos la nueva posición
                        double Offset_X = NuevaPosicionCentro.X - this.Pagina.Sinoptico.IndicadorCopiado.CentroPoligono.X;
                        // The new centre is placed where the user clicked. The name and icon are
                        // shifted by the same offset, so they keep their place relative to the
                        // polygon. Example: a copied centre of (100,50) and a click at (300,200)
                        // give an offset of (200,150). A name at (120,30) then moves to (320,180).
                        double Offset_Y = NuevaPosicionCentro.Y - this.Pagina.Sinoptico.IndicadorCopiado.CentroPoligono.Y;

                        Point NuevaPosicionNombre = new Point(this.Pagina.Sinoptico.IndicadorCopiado.PosicionNombre.X + Offset_X, this.Pagina.Sinoptico.IndicadorCopiado.PosicionNombre.Y + Offset_Y);
                        Point NuevaPosicionIcono = new Point(this.Pagina.Sinoptico.IndicadorCopiado.PosicionIcono.X + Offset_X, this.Pagina.Sinoptico.IndicadorCopiado.PosicionIcono.Y + Offset_Y);

                        NuevoIndicador.CentroPoligono = NuevaPosicionCentro;
                        NuevoIndicador.PosicionNombre = NuevaPosicionNombre;
                        NuevoIndicador.PosicionIcono = NuevaPosicionIcono;

                        //Lo añadimos a la página
                        Pagina.AñadeIndicador(NuevoIndicador);

                        //Pintamos el indicador
                        CargaIndicador(NuevoIndicador);


                        this.AdaptaSegunModoEdicion();

                    }

                    // This runs whenever the dialog was accepted, including after a cancelled
                    // position request. A following paste then starts from this clone and its new
                    // properties instead of the first source.
                    this.Pagina.Sinoptico.IndicadorCopiado = NuevoIndicador;
                }
            }
            else
            {
                Avisos.Avisador.AvisaError(ZALREBEX.Properties.TextosPaginaSinoptico.msgErrorIndicadorNoCopiado, false);
            }
        }
        #endregion

        #region Obtención de puntos del usuario

        /// <summary>
        /// Solicita al usuario que pulse (si es posible) en el punto indicado
        /// </summary>
        /// <returns></returns>
        private async Task PidePosicionAsync()
        {
            // Asks for a click on the page and waits up to 10 seconds. PosiciónObtenida is reset
            // to double.MinValue before the click handler is attached. If the wait times out, the
            // caller still sees that value and treats it as a cancel. The semaphore starts at
            // zero, so the wait ends only when the click handler releases it or the time runs out.
            // The handler is attached only for the length of this wait.
            this.Estado = Estados.PidiendoPosicion;

            //Cambiamos el cursor del ratón
            Mouse.OverrideCursor = Cursors.Cross;

            //Inicializamos la posición a devolver.
            this.PosiciónObtenida = new Point(double.MinValue, double.MinValue);

            //Ponemos el evento que nos indicará el click del usuario
            this.ContenedorSinoptico.MouseLeftButtonDown += new MouseButtonEventHandler(ContenedorSinoptico_MouseLeftButtonDown);

            //Lanzamos la cuenta atrás de 10 segundos. En caso contrario, la espera se cancela
            await ClickUsuario.WaitAsync(10000);

            //Eliminamos el evento
            ContenedorSinoptico.MouseLeftButtonDown -= ContenedorSinoptico_MouseLeftButtonDown;

            //Devolvemos el cursor del ratón al modo normal
            Mouse.OverrideCursor = null;

            this.Estado = Estados.Reposo;
        }

        /// <summary>
        /// Método que captura los clics realizados sobre el fondo de la página
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContenedorSinoptico_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Estado == Estados.PidiendoPosicion)
            {
                this.PosiciónObtenida = e.GetPosition(this.ContenedorSinoptico);
                // Releases the wait in PidePosicionAsync. Clicks in any other state are ignored,
                // so this handler only ever answers a pending position request.
                ClickUsuario.Release();
            }
        }
        #endregion      

        #region Eventos sobre el fondo del sinóptico

        private void ContenedorSinoptico_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ModoEdicion == ModosEdicion.Activa)
            {
                //Comprobamos si hay indicador copiado para activar o no la opción de pegar
                //Atención!!, recorremos en lugar de acceder directamente por si se reordena en el futuro
                for (int i = 0; i < this.MenuContextual.Items.Count; i++)
                {
                    if (this.MenuContextual.Items[i] is MenuItem)
                    {
                        MenuItem M = this.MenuContextual.Items[i] as MenuItem;
                        if (M.Name == "MFE_Pegar")
                        {
                            // Paste is enabled only while a copied indicator exists. The item is
                            // found by name so that reordering the menu does not break this.
                            M.IsEnabled = (this.Pagina.Sinoptico.IndicadorCopiado != null);
                        }
                    }
                }

                //Guardamos la posición actual
                this.PosicionLlamadaMenuContextual = e.GetPosition(this.ContenedorSinoptico);

                //Abrimos el menu
                this.MenuContextual.IsOpen = true;

                //Damos por tratado el evento, porque si no, le llega al padre y se abre también el menú contextual de este
                e.Handled = true;
            }
        }
        #endregion

        #region Métodos ligados a eventos de los menus

        private void MEI_EditarVertices_Click(object sender, RoutedEventArgs e)
        {
            this.EditaVerticesIndicadorSeleccionado();
        }
        private void MEI_Mover_Click(object sender, RoutedEventArgs e)
        {
            MueveIndicadorSeleccionado();
        }

        private void MEI_Borrar_Click(object sender, RoutedEventArgs e)
        {
            BorraIndicadorSeleccionado();
        }

        private void MEI_Editar_Click(object sender, RoutedEventArgs e)
        {
            AbreEdicionIndicadorSeleccionado();
        }

        private void MEI_MoverNombre_Click(object sender, RoutedEventArgs e)
        {
            MueveNombreIndicadorSeleccionado();
        }

        private void MEI_MoverIcono_Click(object sender, RoutedEventArgs e)
        {
            MueveIconoIndicadorSeleccionado();
        }

        private void MEI_Copiar_Click(object sender, RoutedEventArgs e)
        {
            CopiaIndicadorSeleccionado();
        }

        private void MI_Abrir_Click(object sender, RoutedEventArgs e)
        {
            // Abre la miniatura del equipo que enlaza el indicador seleccionado
            var Enlace = AccesoDatosConfig.DatosConfig.ActivadoresSinoptico.Find(E => E.IdIndicador == this.IndicadorSeleccionado.Identificador);
            if (Enlace != null)
            {
                Interaccion.Acciones.GestorAccionesIndicador.AbrirMiniaturaEquipo(Enlace.NumeroSerieEquipo);
            }
        }

        private void MFE_Pegar_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded on purpose. With DesdeMenuContextual set to true, the paste
            // uses the stored right-click position and never waits for a click.
            _ = this.PegaIndicadorCopiadoAsync(true);
        }

        #endregion

        //Punto en que se dispara una edición por menú contextual
        private Point PosicionLlamadaMenuContextual;

        #region Captura del teclado y el ratón sobre el control


        private void Padre_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.Estado == Estados.EditandoVertices)
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    // This reads the page's selected indicator, not this control's field. With no
                    // vertex selected (-1), Ctrl shows the add-vertex cursor; otherwise it shows
                    // the delete-vertex cursor.
                    if (this.Pagina.IndicadorSeleccionado.IdxVerticeSeleccionado == -1)
                    {
                        Mouse.OverrideCursor = ZALREBEX.Sinoptico.Cursores.CurVerticeAñadir;
                    }
                    else
                    {
                        Mouse.OverrideCursor = ZALREBEX.Sinoptico.Cursores.CurVerticeBorrar;
                    }
                }
            }
        }

        private void Padre_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (this.Estado == Estados.EditandoVertices)
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    // The override is cleared only while vertices are being edited. A cursor set
                    // by another state, such as the cross used when asking for a position, is left
                    // alone.
                    Mouse.OverrideCursor = null;
                }
            }
        }
        #endregion            

        #region Soporte para teclas de acceso rápido (a través de comandos)
        private System.Windows.Input.ICommand mZoomfit;
        public System.Windows.Input.ICommand ZoomFit
        {
            get
            {
                if (this.mZoomfit == null)
                {
                    // The command is created on first use and the same instance is returned
                    // afterwards.
                    this.mZoomfit = new ZALREBEX.Commands.RelayCommand(o =>
                    {
                        // Fits the page to the current size of the visible border, not to the size
                        // of the whole control.
                        this.ContenedorZoom.Fit(new Size(this.ZonaVisible.ActualWidth, this.ZonaVisible.ActualHeight));
                    });
                }
                return this.mZoomfit;
            }
        }

        private System.Windows.Input.ICommand mZoomReset;
        public System.Windows.Input.ICommand ZoomReset
        {
            get
            {
                if (this.mZoomReset == null)
                {
                    this.mZoomReset = new ZALREBEX.Commands.RelayCommand(o =>
                    {
                        this.ContenedorZoom.Reset();
                    });
                }
                return this.mZoomReset;
            }
        }
        #endregion


        private void ContenedorZoom_OnEscalaCambiada(object sender, EventArgs e)
        {
            this.sldZoom.ValorZoom = this.ContenedorZoom.Escala;
        }

        private void SldZoom_ValorCambiado(object sender, EventArgs e)
        {
            this.ContenedorZoom.Escala = this.sldZoom.ValorZoom;
        }
    }
}
