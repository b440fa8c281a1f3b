/*
 * Draws and edits one closed polygon on a CapaVisual layer, with an optional name label and a
 * state icon, and persists its settings through XmlSerializer attributes. Estado and
 * EstadoVisualizacion feed RedibujaPoligono and ActualizaIcono, which choose the brushes and
 * bitmaps. EstadoEdicion decides what the handlers on the polygon, label, icon, vertex marks and
 * layer container do. Creation, vertex drags and moves share IdxVerticeSeleccionado and
 * ReferenciaDesplazamiento between the press and mouse-move handlers. Capa must be set before
 * mouse editing, and Padre before selecting. Design edits raise OnDiseñoModificado, and view-mode
 * clicks become OnClicked or OnDobleClick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using ZALREBEX.Avisos;
using ZALREBEX.Log;

namespace ZALREBEX.Sinoptico
{
    public class Indicador : INotifyPropertyChanged
    {
        #region PROPIEDADES ACCESIBLES

        /// <summary>
        /// Identificador
        /// </summary>
        [XmlAttribute]
        public string Identificador
        {
            get => mIdentificador;
            set
            {
                if (mIdentificador != value)
                {
                    // Each proposed id goes to the OnIdCambiado handlers before it is stored. A
                    // handler rejects it by setting Valido to false; the old id then stays and no
                    // notification or design change is raised. With no handler attached, Valido
                    // keeps its default of true, so any different value is accepted.
                    ComprobacionIdEventArgs args = new ComprobacionIdEventArgs { IdPropuesto = value };
                    OnIdCambiado?.Invoke(this, args);
                    if (args.Valido)
                    {
                        mIdentificador = value;
                        NotifyPropertyChanged();
                        DiseñoModificado = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enlace a página al hacer clic
        /// </summary>
        [XmlAttribute]
        public string Link { get; set; }

        /// <summary>
        /// Estado lógico del indicador (reposo, activo, error)
        /// </summary>
        [XmlIgnore]
        public EstadosIndicador Estado
        {
            get => mEstado;
            set
            {
                if (mEstado != value)
                {
                    // Estado is XmlIgnore runtime data. A change redraws the polygon brushes and
                    // swaps the icon image, but it does not set DiseñoModificado.
                    mEstado = value;
                    RedibujaPoligono();
                    ActualizaIcono();
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Página sinóptico que contiene el indicador
        /// </summary>
        [XmlIgnore]
        public PaginaSinoptico Padre { get; set; }

        /// <summary>
        /// Archivo de fototeca asociado al indicador
        /// </summary>
        [XmlIgnore]
        public Fototeca Fototeca
        {
            get => mFototeca;
            set
            {
                if (mFototeca != value)
                {
                    // When MostrarIcono is on, ActualizaIcono reads the lazy BitmapIcono getters.
                    // Assigning a library is therefore what turns icon paths stored while Fototeca
                    // was null into loaded images.
                    mFototeca = value;
                    ActualizaIcono();
                }
            }
        }

        /// <summary>
        /// Nombre del indicador
        /// </summary>
        [XmlAttribute]
        public string Nombre
        {
            get => mNombre;
            set
            {
                if (mNombre != value)
                {
                    // ActualizaEtiqueta re-evaluates whether the label is shown and has mouse
                    // handlers. An empty or null name leaves the label with no handlers and no
                    // centring.
                    mNombre = value;
                    ActualizaEtiqueta();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Muestra nombre del indicador
        /// </summary>
        public bool MostrarNombre
        {
            get => mMostrarNombre;
            set
            {
                if (mMostrarNombre != value)
                {
                    mMostrarNombre = value;
                    ActualizaEtiqueta();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Tamaño del texto del nombre del indicador
        /// </summary>
        public int TamañoNombre
        {
            get => mTamañoNombre;
            set
            {
                if (mTamañoNombre != value)
                {
                    // The size goes to Label.FontSize in WPF device-independent units. The label
                    // is rebuilt and re-centred on PosicionNombre because its measured size
                    // changes with the font.
                    mTamañoNombre = value;
                    ActualizaEtiqueta();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Etiqueta gráfica del nombre
        /// </summary>
        private Label LblNombre { get; set; } = new Label();

        /// <summary>
        /// Posición del nombre del polígono
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlPoint))]
        public Point PosicionNombre
        {
            get => mPosicionNombre;
            set
            {
                if (mPosicionNombre != value)
                {
                    // Only the label margin is recomputed here; the content and colours stay as
                    // they are.
                    mPosicionNombre = value;
                    PosicionaEtiquetaNombre();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color de la etiqueta
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorNombre
        {
            get => mColorNombre;
            set
            {
                if (mColorNombre != value)
                {
                    mColorNombre = value;
                    ActualizaEtiqueta();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color del fondo de la etiqueta
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorFondoNombre
        {
            get => mColorFondoNombre;
            set
            {
                if (mColorFondoNombre != value)
                {
                    mColorFondoNombre = value;
                    ActualizaEtiqueta();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Muestra polígono del indicador
        /// </summary>
        public bool MostrarPolígono
        {
            get => mMostrarPolígono;
            set
            {
                if (mMostrarPolígono != value)
                {
                    // Hiding the polygon does not take it off the layer. RedibujaPoligono switches
                    // it to transparent brushes, or to dashed ones while editing.
                    mMostrarPolígono = value;
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Modo de mostrar el relleno de selección del polígono
        /// </summary>
        [XmlIgnore]
        public ModosMostrarSelección ModoMostrarSelección { get; set; } = ModosMostrarSelección.SoloEnEdición;

        /// <summary>
        /// Coordenadas del polígono
        /// </summary>
        [XmlArrayItem(Type = typeof(XmlSerHelper.XmlPoint), ElementName = "Vertice")]
        public PointCollection Vertices { get; } = new PointCollection();

        /// <summary>
        /// Centro del polígono del indicador
        /// </summary>
        [XmlIgnore]
        public Point CentroPoligono
        {
            // The centre is not stored. Each read recomputes it from the current Vertices through
            // Mates.PuntoMedio, so it follows every vertex edit.
            get => Mates.PuntoMedio(Vertices);
            set
            {
                // Setting the centre reuses the drag code: the reference is set to the current
                // centre, and MueveIndicador shifts everything by the difference. With the centre
                // at (10,10) and a new value of (15,20), the vertices, label and icon all move by
                // (5,10). ReferenciaDesplazamiento is left at the new value afterwards.
                ReferenciaDesplazamiento = CentroPoligono;
                MueveIndicador(value);
            }
        }

        /// <summary>
        /// Marcas gráficas de los vertices del polígono
        /// </summary>
        [XmlIgnore]
        public List<Ellipse> MarcasVertices { get; } = new List<Ellipse>();

        /// <summary>
        /// Color del contorno del polígono en reposo
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorBordeReposo
        {
            get => BrushContornoReposo.Color;
            set
            {
                if (BrushContornoReposo.Color != value)
                {
                    // A new brush is created instead of changing the current one, so
                    // Poligono.Stroke keeps the old brush object until RedibujaPoligono assigns
                    // the new one. The other border and fill colour setters follow the same
                    // pattern.
                    BrushContornoReposo = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color del contorno del polígono en activo
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorBordeActivo
        {
            get => BrushContornoActivo.Color;
            set
            {
                if (BrushContornoActivo.Color != value)
                {
                    BrushContornoActivo = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color del contorno del polígono con error
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorBordeError
        {
            get => BrushContornoError.Color;
            set
            {
                if (BrushContornoError.Color != value)
                {
                    BrushContornoError = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Grosor del contorno del polígono en reposo
        /// </summary>
        public double GrosorBordeReposo
        {
            get => mGrosorBordeReposo;
            set
            {
                if (mGrosorBordeReposo != value)
                {
                    // Thicknesses are in device-independent units and are applied by
                    // RedibujaPoligono only for the state that uses them. For example,
                    // GrosorBordeActivo is used only while the view follows the state and Estado
                    // is Activo.
                    mGrosorBordeReposo = value;
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Grosor del contorno del polígono en activo
        /// </summary>
        public double GrosorBordeActivo
        {
            get => mGrosorBordeActivo;
            set
            {
                if (mGrosorBordeActivo != value)
                {
                    mGrosorBordeActivo = value;
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Grosor del contorno del polígono con error
        /// </summary>
        public double GrosorBordeError
        {
            get => mGrosorBordeError;
            set
            {
                if (mGrosorBordeError != value)
                {
                    mGrosorBordeError = value;
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color de relleno del polígono en reposo
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorReposo
        {
            get => BrushRellenoReposo.Color;
            set
            {
                if (BrushRellenoReposo.Color != value)
                {
                    // The reposo fill also serves the creation view, and the selected view when
                    // ModoMostrarSelección keeps the selection fill off.
                    BrushRellenoReposo = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color de relleno del polígono en activo
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorActivo
        {
            get => BrushRellenoActivo.Color;
            set
            {
                if (BrushRellenoActivo.Color != value)
                {
                    BrushRellenoActivo = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color de relleno del polígono con error
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorError
        {
            get => BrushRellenoError.Color;
            set
            {
                if (BrushRellenoError.Color != value)
                {
                    BrushRellenoError = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Color de relleno del polígono en seleccionado
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorSeleccion
        {
            get => BrushRellenoSeleccion.Color;
            set
            {
                if (BrushRellenoSeleccion.Color != value)
                {
                    BrushRellenoSeleccion = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Color de relleno del polígono con resaltado
        /// </summary>
        [XmlElement(Type = typeof(XmlSerHelper.XmlColor))]
        public Color ColorResaltado
        {
            get => BrushRellenoResaltado.Color;
            set
            {
                if (BrushRellenoResaltado.Color != value)
                {
                    BrushRellenoResaltado = new SolidColorBrush(value);
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Coordenadas del polígono, en formato de texto equivalente al atributo "Data" de Path. 
        /// </summary>
        [XmlIgnore]
        public string DatosPath
        {
            // The text is rebuilt from Vertices on every read; for example, vertices (0,0),
            // (10,0), (10,5) give "M0,0L10,0L10,5z".
            get => VerticesToDatosPath();
            // Assigning replaces every vertex and vertex mark from the text and sets the polygon
            // geometry from it. XmlSerializer skips this property because the vertices are stored
            // through Vertices.
            set => DatosPathToVertices(value);
        }

        /// <summary>
        /// Representación gráfica del polígono del indicador
        /// </summary>
        private Path Poligono { get; set; }

        /// <summary>
        /// Path del icono del indicador en reposo
        /// </summary>
        public string PathIconoReposo
        {
            get => mPathIconoReposo;
            set
            {
                if (mPathIconoReposo != value)
                {
                    // The path text is stored first. The image is loaded at once only when a
                    // Fototeca is set; otherwise the BitmapIconoReposo getter loads it later.
                    mPathIconoReposo = value;
                    if (Fototeca != null)
                    {
                        try
                        {
                            BitmapIconoReposo = Fototeca.Bitmap(mPathIconoReposo);
                        }
                        catch (Exception ex)
                        {
                            Log(NivelesLog.Error, ex.Message);
                            AvisaError(ex.Message);
                            // A path that Fototeca.Bitmap cannot load is logged, reported to the
                            // user and reset to empty. The change notification and
                            // DiseñoModificado below still run.
                            mPathIconoReposo = "";
                        }
                        ActualizaIcono();
                    }
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Path del icono del indicador en activo
        /// </summary>
        public string PathIconoActivo
        {
            get => mPathIconoActivo;
            set
            {
                if (mPathIconoActivo != value)
                {
                    mPathIconoActivo = value;
                    // The same loading rules as PathIconoReposo apply, for the image shown while
                    // Estado is Activo.
                    if (Fototeca != null)
                    {
                        try
                        {
                            BitmapIconoActivo = Fototeca.Bitmap(mPathIconoActivo);
                        }
                        catch (Exception ex)
                        {
                            Log(NivelesLog.Error, ex.Message);
                            AvisaError(ex.Message);
                            mPathIconoActivo = "";
                        }
                        ActualizaIcono();
                    }
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Path del icono del indicador en error
        /// </summary>
        public string PathIconoError
        {
            get => mPathIconoError;
            set
            {
                if (mPathIconoError != value)
                {
                    mPathIconoError = value;
                    // The same loading rules as PathIconoReposo apply, for the image shown while
                    // Estado is Error.
                    if (Fototeca != null)
                    {
                        try
                        {
                            BitmapIconoError = Fototeca.Bitmap(mPathIconoError);
                        }
                        catch (Exception ex)
                        {
                            Log(NivelesLog.Error, ex.Message);
                            AvisaError(ex.Message);
                            mPathIconoError = "";
                        }
                        ActualizaIcono();
                    }
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Archivo png del icono en reposo cargado
        /// </summary>
        [XmlIgnore]
        private System.Windows.Media.Imaging.BitmapImage mBitmapIconoReposo;

        [XmlIgnore]
        public System.Windows.Media.Imaging.BitmapImage BitmapIconoReposo
        {
            get
            {
                // Lazy load: the first read with a Fototeca set loads the image for the stored
                // path and caches it. Later reads return the cache until a path setter replaces
                // it.
                if (mBitmapIconoReposo == null && Fototeca != null)
                {
                    mBitmapIconoReposo = Fototeca.Bitmap(mPathIconoReposo);
                }
                return mBitmapIconoReposo;
            }

            private set
            {
                if (mBitmapIconoReposo != value)
                {
                    mBitmapIconoReposo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Archivo png del icono en activo cargado
        /// </summary>
        [XmlIgnore]
        private System.Windows.Media.Imaging.BitmapImage mBitmapIconoActivo;

        [XmlIgnore]
        public System.Windows.Media.Imaging.BitmapImage BitmapIconoActivo
        {
            get
            {
                if (mBitmapIconoActivo == null && Fototeca != null)
                {
                    // The same lazy load applies, for the Activo image.
                    mBitmapIconoActivo = Fototeca.Bitmap(mPathIconoActivo);
                }
                return mBitmapIconoActivo;
            }

            private set
            {
                if (mBitmapIconoActivo != value)
                {
                    mBitmapIconoActivo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Archivo png del icono en error cargado
        /// </summary>
        [XmlIgnore]
        private System.Windows.Media.Imaging.BitmapImage mBitmapIconoError;

        [XmlIgnore]
        public System.Windows.Media.Imaging.BitmapImage BitmapIconoError
        {
            get
            {
                if (mBitmapIconoError == null && Fototeca != null)
                {
                    // The same lazy load applies, for the Error image.
                    mBitmapIconoError = Fototeca.Bitmap(mPathIconoError);
                }
                return mBitmapIconoError;
            }

            private set
            {
                if (mBitmapIconoError != value)
                {
                    mBitmapIconoError = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Muestra el icono del indicador
        /// </summary>
        public bool MostrarIcono
        {
            get => mMostrarIcono;
            set
            {
                if (mMostrarIcono != value)
                {
                    mMostrarIcono = value;
                    ActualizaIcono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Ancho del icono del indicador
        /// </summary>
        public double AnchoIcono
        {
            get => mAnchoIcono;
            set
            {
                if (mAnchoIcono != value)
                {
                    // With a square icon the height follows the width. The field is written
                    // directly, not through AltoIcono, so the two setters never call each other,
                    // and the height change is announced by name.
                    mAnchoIcono = value;
                    if (IconoCuadrado)
                    {
                        mAltoIcono = value;
                        NotifyPropertyChanged("AltoIcono");
                    }
                    ActualizaIcono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Alto del icono del indicador
        /// </summary>
        public double AltoIcono
        {
            get => mAltoIcono;
            set
            {
                if (mAltoIcono != value)
                {
                    mAltoIcono = value;
                    if (IconoCuadrado)
                    {
                        // This mirrors AnchoIcono: for a square icon, setting the height to 64
                        // also sets the width to 64 and announces AnchoIcono.
                        mAnchoIcono = value;
                        NotifyPropertyChanged("AnchoIcono");
                    }
                    ActualizaIcono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// Define si el icono de este indicador es cuadrado
        /// </summary>
        public bool IconoCuadrado
        {
            get => mIconoCuadrado;
            set
            {
                if (mIconoCuadrado != value)
                {
                    mIconoCuadrado = value;
                    if (mIconoCuadrado)
                    {
                        // Turning the flag on squares the icon on its larger side, so 48 wide by
                        // 32 high becomes 48 by 48. Because the flag is already true here, the
                        // AltoIcono assignment also syncs the width. Turning the flag off keeps
                        // the current sizes.
                        double Lado = Math.Max(AnchoIcono, AltoIcono);
                        AnchoIcono = Lado;
                        AltoIcono = Lado;
                    }
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        [XmlElement(Type = typeof(XmlSerHelper.XmlPoint))]
        public Point PosicionIcono
        {
            get => mPosicionIcono;

            set
            {
                if (mPosicionIcono != value)
                {
                    // PosicionIcono is the icon centre. PosicionaIcono turns it into a top-left
                    // margin using the current width and height.
                    mPosicionIcono = value;
                    PosicionaIcono();
                    NotifyPropertyChanged();
                    DiseñoModificado = true;
                }
            }
        }

        /// <summary>
        /// The Image control is created with the indicator and is not replaced in this class. It is
        /// only added to or removed from the layer, so its handlers are attached and detached
        /// through EventosIconoAsociados.
        /// </summary>
        private System.Windows.Controls.Image ImgIcono = new Image();

        #endregion PROPIEDADES ACCESIBLES

        #region PROPIEDADES OCULTAS

        /// <summary>
        /// An empty id makes LogId leave out the bracketed id part.
        /// </summary>
        private string mIdentificador = "";
        private EstadosIndicador mEstado = EstadosIndicador.Reposo;
        private Fototeca mFototeca;
        private string mNombre;
        /// <summary>
        /// Double.MinValue in either coordinate means the label has not been placed yet.
        /// PosicionaEtiquetaNombre then skips it, and ActualizaEtiqueta moves it to the polygon
        /// centre the first time the label is shown.
        /// </summary>
        private Point mPosicionNombre = new Point(Double.MinValue, Double.MinValue);
        private Color mColorNombre = Colors.Black;
        private Color mColorFondoNombre = Colors.White;
        private bool mMostrarPolígono = true;
        private string mPathIconoReposo = "";
        private string mPathIconoActivo = "";
        private string mPathIconoError = "";
        private bool mMostrarIcono = true;
        private double mAnchoIcono = 48;
        private double mAltoIcono = 48;
        private bool mIconoCuadrado = true;
        /// <summary>
        /// This is the same "not placed" marker, for the icon. ActualizaIcono replaces it through
        /// the PosicionIcono property, so unlike the label, this first placement raises
        /// notifications and sets DiseñoModificado.
        /// </summary>
        private Point mPosicionIcono = new Point(Double.MinValue, Double.MinValue);
        private bool mMostrarNombre = true;
        private int mTamañoNombre = 10;
        /// <summary>
        /// These flags record whether the mouse handlers are attached right now, so repeated
        /// updates attach each handler once and detach it once.
        /// </summary>
        private bool mEventosEtiquetaAsociados = false;
        private bool mEventosIconoAsociados = false;

        /// <summary>
        /// Punto de referencia para los desplazamientos con el ratón
        /// </summary>
        private Point ReferenciaDesplazamiento;

        /// <summary>
        /// Handlers are added or removed only when the flag actually changes. ActualizaEtiqueta can
        /// therefore set it on every call without stacking duplicate subscriptions.
        /// </summary>
        private bool EventosEtiquetaAsociados
        {
            get => mEventosEtiquetaAsociados;
            set
            {
                if (mEventosEtiquetaAsociados != value)
                {
                    mEventosEtiquetaAsociados = value;
                    if (mEventosEtiquetaAsociados)
                    {
                        LblNombre.MouseEnter += LblNombre_MouseEnter;
                        LblNombre.MouseLeave += LblNombre_MouseLeave;
                        LblNombre.MouseLeftButtonDown += LblNombre_MouseLeftButtonDown;
                        LblNombre.MouseRightButtonDown += LblNombre_MouseRightButtonDown;
                    }
                    else
                    {
                        LblNombre.MouseEnter -= LblNombre_MouseEnter;
                        LblNombre.MouseLeave -= LblNombre_MouseLeave;
                        LblNombre.MouseLeftButtonDown -= LblNombre_MouseLeftButtonDown;
                        LblNombre.MouseRightButtonDown -= LblNombre_MouseRightButtonDown;
                    }
                }
            }
        }

        /// <summary>
        /// This is the same guard for the icon image. ActualizaIcono turns it on when the icon is
        /// shown and off when it is hidden.
        /// </summary>
        private bool EventosIconoAsociados
        {
            get => mEventosIconoAsociados;
            set
            {
                if (mEventosIconoAsociados != value)
                {
                    mEventosIconoAsociados = value;
                    if (mEventosIconoAsociados)
                    {
                        ImgIcono.MouseEnter += ImgIcono_MouseEnter;
                        ImgIcono.MouseLeave += ImgIcono_MouseLeave;
                        ImgIcono.MouseLeftButtonDown += ImgIcono_MouseLeftButtonDown;
                        ImgIcono.MouseRightButtonDown += ImgIcono_MouseRightButtonDown;
                    }
                    else
                    {
                        ImgIcono.MouseEnter -= ImgIcono_MouseEnter;
                        ImgIcono.MouseLeave -= ImgIcono_MouseLeave;
                        ImgIcono.MouseLeftButtonDown -= ImgIcono_MouseLeftButtonDown;
                        ImgIcono.MouseRightButtonDown -= ImgIcono_MouseRightButtonDown;
                    }
                }
            }
        }

        private SolidColorBrush BrushContornoReposo = new SolidColorBrush(Colors.Black);
        private SolidColorBrush BrushContornoActivo = new SolidColorBrush(Colors.Black);
        private SolidColorBrush BrushContornoError = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// This outline is used while the polygon is hidden but the indicator is being edited, so
        /// the shape can still be seen and clicked.
        /// </summary>
        private SolidColorBrush BrushContornoInvisibleEdición = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Brushes.Transparent is a shared frozen brush. A transparent fill, unlike a null one,
        /// still takes part in WPF hit testing, so a hidden polygon keeps receiving mouse events.
        /// </summary>
        private SolidColorBrush BrushRellenoInvisibleEdición = Brushes.Transparent;

        private double mGrosorBordeReposo = 4;
        private double mGrosorBordeActivo = 4;
        private double mGrosorBordeError = 4;
        /// <summary>
        /// This is the dashed-outline thickness used for a hidden polygon during editing; it is not
        /// exposed or serialized.
        /// </summary>
        private double GrosorBordeInvisibleEdición = 4;

        private SolidColorBrush BrushRellenoReposo = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// The default fills use alpha 127 of 255, about half opacity, so the background shows
        /// through the active, error, selection and highlight colours.
        /// </summary>
        private SolidColorBrush BrushRellenoActivo = new SolidColorBrush(Color.FromArgb(127, 0, 255, 0));
        private SolidColorBrush BrushRellenoError = new SolidColorBrush(Color.FromArgb(127, 255, 0, 0));
        private SolidColorBrush BrushRellenoSeleccion = new SolidColorBrush(Color.FromArgb(127, 255, 255, 0));
        private SolidColorBrush BrushRellenoResaltado = new SolidColorBrush(Color.FromArgb(127, 0, 255, 255));

        /// <summary>
        /// Capa ligada al indicador
        /// </summary>
        [XmlIgnore]
        public CapaVisual Capa
        {
            get => mCapa;
            set
            {
                if (mCapa != value)
                {
                    if (mCapa != null)
                    {
                        // Quita los posibles graficos anteriores de la capa previa
                        if (Poligono != null)
                        {
                            // The old layer is cleaned up first: every visual this indicator added
                            // is removed and the container handlers are detached. Capa still
                            // returns the old layer here because mCapa changes only after this
                            // block.
                            mCapa.Quita(Poligono);
                        }
                        foreach (Ellipse e in MarcasVertices)
                        {
                            mCapa.Quita(e);
                        }
                        if (LblNombre != null)
                        {
                            mCapa.Quita(LblNombre);
                        }
                        if (ImgIcono != null)
                        {
                            mCapa.Quita(ImgIcono);
                        }

                        // Quita los eventos para gestion de cursores en capa
                        Capa.Contenedor.MouseLeftButtonDown -= Capa_MouseLeftButtonDown;
                        Capa.Contenedor.MouseLeftButtonUp -= Capa_MouseLeftButtonUp;
                        Capa.Contenedor.MouseMove -= Capa_MouseMove;
                    }
                    mCapa = value;
                    if (mCapa != null)
                    {
                        // Añade el path de la silueta a la capa
                        if (Poligono != null)
                        {
                            // Vertex marks are added only when MostrarMarcasVertices is true. The
                            // polygon, label and icon are added whenever they exist, whatever
                            // their visibility flags say.
                            mCapa.Añade(Poligono);
                        }

                        // Añade las marcas de vertice si procede
                        if (MostrarMarcasVertices)
                        {
                            foreach (Shape e in MarcasVertices)
                            {
                                mCapa.Añade(e);
                            }
                        }

                        // Añade la etiqueta del nombre si procede
                        if (LblNombre != null)
                        {
                            Capa.Añade(LblNombre);
                        }

                        // Añade la imagen del icono si procede
                        if (ImgIcono != null)
                        {
                            mCapa.Añade(ImgIcono);
                        }

                        // Añade eventos para gestion de cursores en capa
                        Capa.Contenedor.MouseLeftButtonDown += Capa_MouseLeftButtonDown;
                        // The container handlers let the indicator react to presses and moves
                        // anywhere on the layer, not only over its own shapes. This drives
                        // creation, dragging and deselection, and every indicator on the layer
                        // subscribes its own set.
                        Capa.Contenedor.MouseLeftButtonUp += Capa_MouseLeftButtonUp;
                        Capa.Contenedor.MouseMove += Capa_MouseMove;
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        private CapaVisual mCapa;


        /// <summary>
        /// Capa de trabajos adicionales
        /// </summary>
        [XmlIgnore]
        public CapaVisual CapaDebug { get; set; }

        private bool mSeleccionado;

        /// <summary>
        /// Control del sistema de seleccion del indicador
        /// </summary>
        [XmlIgnore]
        public bool Seleccionado
        {
            get => mSeleccionado;

            set
            {
                if (mSeleccionado != value)
                {
                    mSeleccionado = value;

                    if (mSeleccionado)
                    {
                        // Hace aparecer marcas de vertices y permite edición
                        EstadoVisualizacion = EstadosVisualizacion.Seleccionado;
                        // Selecting needs Padre, because the page is told which indicator is
                        // selected. OnSeleccionado fires after the view state has changed.
                        Padre.IndicadorSeleccionado = this;

                        // Evento de indicador seleccionado
                        OnSeleccionado?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // Hace desaparecer marcas de vertices y no permite edición
                        EstadoVisualizacion = EstadosVisualizacion.SegunEstado;
                        // Deselecting hides the vertex marks. Both finishing calls set
                        // EstadoEdicion to Reposo, so Capa_MouseMove stops dragging anything.
                        OcultaVertices();
                        FinalizaDesplazamientoNombre();
                        FinalizaDesplazamientoIndicador();

                        // Evento de indicador descelecionado
                        OnDeseleccionado?.Invoke(this, EventArgs.Empty);
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        private bool mCursorDentro;

        /// <summary>
        /// Control de la situación del cursor del ratón dentro del poligono del indicador
        /// </summary>
        [XmlIgnore]
        public bool CursorDentro
        {
            get => mCursorDentro;
            private set
            {
                if (mCursorDentro != value)
                {
                    mCursorDentro = value;
                    // Automatic highlighting is skipped while the indicator is selected, so
                    // hovering cannot replace the selection look.
                    if (!Seleccionado && ResaltarAutomáticamente)
                    {
                        Resaltado = mCursorDentro;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        private bool mCursorEnEtiqueta;

        /// <summary>
        /// Control de la situación del cursor del ratón dentro de la etiqueta del nombre
        /// </summary>
        [XmlIgnore]
        public bool CursorEnEtiqueta
        {
            get => mCursorEnEtiqueta;
            private set
            {
                if (mCursorEnEtiqueta != value)
                {
                    mCursorEnEtiqueta = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool mCursorEnIcono;

        /// <summary>
        /// Control de la situación del cursor del ratón dentro del icono del indicador
        /// </summary>
        [XmlIgnore]
        public bool CursorEnIcono
        {
            get => mCursorEnIcono;
            private set
            {
                if (mCursorEnIcono != value)
                {
                    mCursorEnIcono = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Indica si se ha de resaltar el indicador al situar el cursor sobre él
        /// </summary>
        [XmlIgnore]
        public bool ResaltarAutomáticamente { get; set; }

        private bool mResaltado;

        /// <summary>
        /// Forzar marca de resaltado dentro del proceso habitual del indicador
        /// </summary>
        [XmlIgnore]
        public bool Resaltado
        {
            get => mResaltado;
            set
            {
                if (mResaltado != value)
                {
                    mResaltado = value;
                    // Removing the highlight returns to the state-driven look, not to the selected
                    // one. Seleccionado sets its own view when it changes.
                    EstadoVisualizacion = mResaltado ? EstadosVisualizacion.Resaltado : EstadosVisualizacion.SegunEstado;
                    NotifyPropertyChanged();
                }
            }
        }

        private EstadosVisualizacion mEstadoVisualizacion;

        /// <summary>
        /// Estado a mostrar en la edición del indicador
        /// </summary>
        [XmlIgnore]
        public EstadosVisualizacion EstadoVisualizacion
        {
            get => mEstadoVisualizacion;

            set
            {
                if (mEstadoVisualizacion != value)
                {
                    mEstadoVisualizacion = value;
                    // Every view change redraws the polygon. The name Poligono is also announced
                    // for listeners that follow the drawn shape.
                    RedibujaPoligono();
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("Poligono");
                }
            }
        }

        private bool mMostrarMarcasVertices;

        /// <summary>
        /// -1 means no vertex is picked. Any other value indexes both Vertices and MarcasVertices,
        /// whose Tag values hold the same index.
        /// </summary>
        private int mIdxVerticeSeleccionado = -1;

        /// <summary>
        /// Índice del vértice siendo arrastrado
        /// </summary>
        [XmlIgnore]
        public int IdxVerticeSeleccionado
        {
            get => mIdxVerticeSeleccionado;
            private set
            {
                if (mIdxVerticeSeleccionado != value)
                {
                    mIdxVerticeSeleccionado = value;
                }
            }
        }

        /// <summary>
        /// Muestra las marcas graficas de los vertices
        /// </summary>
        [XmlIgnore]
        public bool MostrarMarcasVertices
        {
            get => mMostrarMarcasVertices;
            set
            {
                if (mMostrarMarcasVertices != value)
                {
                    mMostrarMarcasVertices = value;
                    // Without a layer only the flag changes; the Capa setter adds the marks later
                    // if the flag is on.
                    if (Capa != null)
                    {
                        if (mMostrarMarcasVertices)
                        {
                            foreach (Ellipse e in MarcasVertices)
                            {
                                Capa.Añade(e);
                            }
                        }
                        else
                        {
                            foreach (Ellipse e in MarcasVertices)
                            {
                                Capa.Quita(e);
                            }
                        }
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Marks are circles 12 units across, so each one is placed with a margin of half the
        /// diameter (6) up and left of its vertex.
        /// </summary>
        private const double DiametroMarcaVertice = 12;
        private const double AnchoTrazoMarcaVertice = 2;
        private Color ColorRellenoMarcaVertice = Colors.White;
        private Color ColorBordeMarcaVertice = Colors.Black;

        /// <summary>
        /// Estado actual de la ediciin del indicador
        /// </summary>
        [XmlIgnore]
        private AccionesEdicion EstadoEdicion
        {
            // The edit action decides what every mouse handler does. It is private, so only this
            // class changes it.
            get => mEstadoEdicion;
            set
            {
                if (mEstadoEdicion != value)
                {
                    mEstadoEdicion = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private AccionesEdicion mEstadoEdicion;

        /// <summary>
        /// Menú contextual a mostrar con boton derecho de ratón, aparte de menú estandar publicado por el sinóptico
        /// </summary>
        [XmlIgnore]
        public ContextMenu MenuContexto { get; set; }


        /// <summary>
        /// Indica si la última versión del indicador ha sido guardada
        /// </summary>
        private bool mDiseñoModificado;
        public bool DiseñoModificado
        {
            get => mDiseñoModificado;
            set
            {
                if (mDiseñoModificado != value)
                {
                    mDiseñoModificado = value;
                    // OnDiseñoModificado fires only on the change from false to true, so edits
                    // made while the flag is already set do not raise it again. Clearing the flag
                    // only notifies the property.
                    if (DiseñoModificado)
                    {
                        OnDiseñoModificado?.Invoke(this, EventArgs.Empty);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion PROPIEDADES OCULTAS

        #region PROPIEDADES CAMBIADAS

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments. Other members pass the name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        #endregion PROPIEDADES CAMBIADAS

        #region EVENTOS

        public event EventHandler OnSeleccionado;
        public event EventHandler OnDeseleccionado;
        public event EventHandler OnDefiniciónTerminada;
        public event EventHandler OnClicked;
        public event EventHandler OnDobleClick;
        /// <summary>
        /// This is raised before a new Identificador is stored; ComprobacionIdEventArgs carries the
        /// verdict.
        /// </summary>
        public event EventHandler<ComprobacionIdEventArgs> OnIdCambiado;
        public event EventHandler OnDiseñoModificado;


        #endregion EVENTOS


        /// <summary>
        /// Control asociado al timer del doble click para saber si un Clicked debe ser Doblecick o no
        /// </summary>
        private bool EsperandoDobleClick = false;
        /// <summary>
        /// The timer interval is the system double-click time. A first click arms the timer, and
        /// its tick turns the pending click into OnClicked.
        /// </summary>
        private DispatcherTimer TimerDobleClick = new DispatcherTimer();

        /// <summary>
        /// Obtiene el tiempo de doble click de windows
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern int GetDoubleClickTime();

        /// <summary>
        /// Rutina asociada al evento de tick del temporizador del doble click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerDobleClick_Tick(object sender, EventArgs e)
        {
            // No second click came within the double-click time, so the pending click is reported
            // as a single click and the wait ends.
            EsperandoDobleClick = false;
            TimerDobleClick.Stop();
            OnClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Distingue entre click y doble click según el temporizador de doble click
        /// </summary>
        private void CheckEventosClickDobleClick()
        {
            // The first click only starts the wait. A second click before the tick cancels it and
            // raises OnDobleClick instead, so a double click never also raises OnClicked. With a
            // 500 ms interval, clicks at 0 and 300 ms give one OnDobleClick, while a lone click
            // gives OnClicked at about 500 ms.
            if (!EsperandoDobleClick)
            {
                EsperandoDobleClick = true;
                TimerDobleClick.Start();
            }
            else
            {
                EsperandoDobleClick = false;
                TimerDobleClick.Stop();
                OnDobleClick?.Invoke(this, EventArgs.Empty);
            }
        }

        #region CONSTRUCTORES

        public Indicador()
        {
            // The Path is created once and is not replaced later. Its Tag refers back to this
            // indicator, so code holding the Path can reach its owner.
            Poligono = new Path
            {
                Tag = this,
                Stroke = new SolidColorBrush(ColorBordeReposo),
                StrokeThickness = GrosorBordeReposo,
                StrokeLineJoin = PenLineJoin.Round
            };
            // The polygon handlers are attached once here. The label and icon handlers, by
            // contrast, follow their visibility.
            Poligono.MouseEnter += Poligono_MouseEnter;
            Poligono.MouseLeave += Poligono_MouseLeave;
            Poligono.MouseLeftButtonDown += Poligono_MouseLeftButtonDown;
            Poligono.MouseRightButtonDown += Poligono_MouseRightButtonDown;
            ActualizaEtiqueta();
            ActualizaIcono();
            // Vertex list changes rebuild the geometry and marks only while no edit is in
            // progress; see Vertices_Changed.
            Vertices.Changed += Vertices_Changed;
            // GetDoubleClickTime returns milliseconds. It is read once here, so a later change to
            // the system setting does not reach this indicator.
            TimerDobleClick.Interval = TimeSpan.FromMilliseconds(GetDoubleClickTime());
            TimerDobleClick.Tick += TimerDobleClick_Tick;
        }

        #endregion CONSTRUCTORES

        #region METODOS

        /// <summary>
        /// Copia un indicador completo a otro nuevo
        /// </summary>
        public Indicador Clone(bool CopiarCapas = false)
        {
            // Every value goes through its property setter, so the copy redraws, and values that
            // differ from the defaults set DiseñoModificado on it. Fototeca and Padre come last,
            // so the icon path setters only store text; the images load once Fototeca is assigned
            // and ActualizaIcono runs. Selection and event subscribers are not copied. The fresh
            // copy has no OnIdCambiado handler, so the same Identificador is accepted.
            Indicador copia = new Indicador
            {
                Identificador = Identificador,
                Nombre = Nombre,
                Link = Link,

                // The square flag goes before the sizes, so a non-square icon keeps both sides.
                IconoCuadrado = IconoCuadrado,
                AltoIcono = AltoIcono,
                AnchoIcono = AnchoIcono,
                ColorActivo = ColorActivo,
                ColorBordeActivo = ColorBordeActivo,
                ColorBordeError = ColorBordeError,
                ColorBordeReposo = ColorBordeReposo,
                ColorError = ColorError,
                ColorFondoNombre = ColorFondoNombre,
                ColorNombre = ColorNombre,
                ColorReposo = ColorReposo,
                ColorResaltado = ColorResaltado,
                ColorSeleccion = ColorSeleccion,
                DatosPath = DatosPath,
                Estado = Estado,
                EstadoEdicion = EstadoEdicion,
                EstadoVisualizacion = EstadoVisualizacion,
                GrosorBordeActivo = GrosorBordeActivo,
                GrosorBordeError = GrosorBordeError,
                GrosorBordeReposo = GrosorBordeReposo,
                MenuContexto = MenuContexto,
                ModoMostrarSelección = ModoMostrarSelección,
                MostrarIcono = MostrarIcono,
                MostrarMarcasVertices = MostrarMarcasVertices,
                MostrarNombre = MostrarNombre,
                MostrarPolígono = MostrarPolígono,
                PathIconoActivo = PathIconoActivo,
                PathIconoError = PathIconoError,
                PathIconoReposo = PathIconoReposo,
                PosicionNombre = PosicionNombre,
                PosicionIcono = PosicionIcono,
                ResaltarAutomáticamente = ResaltarAutomáticamente,
                TamañoNombre = TamañoNombre,

                Fototeca = Fototeca,
                Padre = Padre
            };

            // With CopiarCapas, the copy goes onto the same layer at once, adding its own shapes
            // and container handlers there. Without it, the copy draws nothing until a Capa is
            // assigned.
            if (CopiarCapas)
            {
                copia.Capa = Capa;
                copia.CapaDebug = CapaDebug;
            }

            return copia;
        }

        public void CopiaA(Indicador Destino, bool CopiarCapas = false)
        {
            // The order matches Clone. However, Destino may have OnIdCambiado handlers that reject
            // the id, and if Destino already has a Fototeca, the icon paths load immediately.
            Destino.Identificador = Identificador;
            Destino.Nombre = Nombre;
            Destino.Link = Link;

            Destino.IconoCuadrado = IconoCuadrado;
            Destino.AltoIcono = AltoIcono;
            Destino.AnchoIcono = AnchoIcono;
            Destino.ColorActivo = ColorActivo;
            Destino.ColorBordeActivo = ColorBordeActivo;
            Destino.ColorBordeError = ColorBordeError;
            Destino.ColorBordeReposo = ColorBordeReposo;
            Destino.ColorError = ColorError;
            Destino.ColorFondoNombre = ColorFondoNombre;
            Destino.ColorNombre = ColorNombre;
            Destino.ColorReposo = ColorReposo;
            Destino.ColorResaltado = ColorResaltado;
            Destino.ColorSeleccion = ColorSeleccion;
            Destino.DatosPath = DatosPath;
            Destino.Estado = Estado;
            Destino.EstadoEdicion = EstadoEdicion;
            Destino.EstadoVisualizacion = EstadoVisualizacion;
            Destino.GrosorBordeActivo = GrosorBordeActivo;
            Destino.GrosorBordeError = GrosorBordeError;
            Destino.GrosorBordeReposo = GrosorBordeReposo;
            Destino.MenuContexto = MenuContexto;
            Destino.ModoMostrarSelección = ModoMostrarSelección;
            Destino.MostrarIcono = MostrarIcono;
            Destino.MostrarMarcasVertices = MostrarMarcasVertices;
            Destino.MostrarNombre = MostrarNombre;
            Destino.MostrarPolígono = MostrarPolígono;
            Destino.PathIconoActivo = PathIconoActivo;
            Destino.PathIconoError = PathIconoError;
            Destino.PathIconoReposo = PathIconoReposo;
            Destino.PosicionNombre = PosicionNombre;
            Destino.PosicionIcono = PosicionIcono;
            Destino.ResaltarAutomáticamente = ResaltarAutomáticamente;
            Destino.TamañoNombre = TamañoNombre;

            // Padre and Fototeca are copied by reference, and MenuContexto above is shared in the
            // same way.
            Destino.Fototeca = Fototeca;
            Destino.Padre = Padre;

            if (CopiarCapas)
            {
                Destino.Capa = Capa;
                Destino.CapaDebug = CapaDebug;
            }
        }

        /// <summary>
        /// Quita todos los elementos gráficos asociados al indicador de la capa de visualización
        /// </summary>
        public void Borra()
        {
            // Quita todos los graficos asociados de la capa gráfica
            if (Capa != null)
            {
                // Only the visuals leave the layer. Capa and the container handlers stay in place
                // until Capa is set to null.
                foreach (Ellipse e in MarcasVertices)
                {
                    Capa.Quita(e);
                }
                Capa.Quita(Poligono);
                if (LblNombre != null)
                {
                    Capa.Quita(LblNombre);
                }
                if (ImgIcono != null)
                {
                    Capa.Quita(ImgIcono);
                }
            }
        }

        /// <summary>
        /// Prepara los eventos de arrastre de vertices
        /// </summary>
        public void IniciaEdiciónVértices()
        {
            // The edit state is set before the marks are shown, so marks rebuilt later through
            // NuevaMarcaVertice get the handlers too. Marks that already exist are wired in the
            // loop below.
            EstadoEdicion = AccionesEdicion.EditandoVertices;
            MostrarMarcasVertices = true;
            foreach (Ellipse MarcaVertice in MarcasVertices)
            {
                AñadeEventosMarcaVertice(MarcaVertice);
            }
        }

        /// <summary>
        /// Evento de arrastre del vertice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarcaVertice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EstadoEdicion == AccionesEdicion.EditandoVertices)
            {
                // Memoriza el vertice capturado
                Ellipse ell = sender as Ellipse;
                // Tag holds the index given when the mark was built. It must match the vertex
                // position, which is why the marks are rebuilt after an insertion or a deletion.
                IdxVerticeSeleccionado = (int)ell.Tag;

                // Interceptar ctrl+click para borrar el vértice
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+click deletes the vertex under the cursor. A plain click only sets the
                    // move cursor; the drag itself is done by Capa_MouseMove while the button
                    // stays down.
                    EliminaVerticeSeleccionado();
                    Mouse.OverrideCursor = null;
                }
                else // Click
                {
                    Mouse.OverrideCursor = Cursores.CurVerticeMover;
                }
                // Marking the press handled stops it from reaching handlers further up the element
                // tree, such as the container's Capa_MouseLeftButtonDown, which could deselect the
                // indicator when the cursor is outside the polygon.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Evento de soltar el vertice en su posición
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarcaVertice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EstadoEdicion == AccionesEdicion.EditandoVertices)
            {
                e.Handled = true;
                // After a release the cursor returns to the hover form while it is still over the
                // mark.
                Mouse.OverrideCursor = Cursores.CurVertice;
            }
        }

        /// <summary>
        /// Evento de salida del cursor de la marca del vertice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarcaVertice_MouseLeave(object sender, MouseEventArgs e)
        {
            // This runs only with the button up: during a fast drag the cursor can outrun the
            // mark, and clearing the index then would drop the vertex.
            if (EstadoEdicion == AccionesEdicion.EditandoVertices && e.LeftButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;
                IdxVerticeSeleccionado = -1;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Evento de entrada del cursor en la marca del vertice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MarcaVertice_MouseEnter(object sender, MouseEventArgs e)
        {
            if (EstadoEdicion == AccionesEdicion.EditandoVertices && e.LeftButton == MouseButtonState.Released)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Holding Ctrl while entering a mark shows the delete cursor, matching what a
                    // press would do.
                    Mouse.OverrideCursor = Cursores.CurVerticeBorrar;
                }
                else
                {
                    Mouse.OverrideCursor = Cursores.CurVertice;
                }
                // Hovering already picks the vertex, so a following press or Ctrl+click acts on it
                // without another hit test.
                IdxVerticeSeleccionado = (int)((Ellipse)sender).Tag;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Finaliza la posibilidad de arrastre de vertices
        /// </summary>
        public void FinalizaEdiciónVértices()
        {
            MostrarMarcasVertices = true;
            foreach (Ellipse MarcaVertice in MarcasVertices)
            {
                QuitaEventosMarcaVertice(MarcaVertice);
            }
        }

        /// <summary>
        /// Handlers are attached per mark. Marks rebuilt during vertex editing get them from
        /// NuevaMarcaVertice, and IniciaEdiciónVértices uses this for marks that already exist.
        /// </summary>
        private void AñadeEventosMarcaVertice(Ellipse MarcaVertice)
        {
            MarcaVertice.MouseEnter += MarcaVertice_MouseEnter;
            MarcaVertice.MouseLeave += MarcaVertice_MouseLeave;
            MarcaVertice.MouseLeftButtonDown += MarcaVertice_MouseLeftButtonDown;
            MarcaVertice.MouseLeftButtonUp += MarcaVertice_MouseLeftButtonUp;
        }

        /// <summary>
        /// This is the counterpart of AñadeEventosMarcaVertice, used by FinalizaEdiciónVértices.
        /// </summary>
        private void QuitaEventosMarcaVertice(Ellipse MarcaVertice)
        {
            MarcaVertice.MouseEnter -= MarcaVertice_MouseEnter;
            MarcaVertice.MouseLeave -= MarcaVertice_MouseLeave;
            MarcaVertice.MouseLeftButtonDown -= MarcaVertice_MouseLeftButtonDown;
            MarcaVertice.MouseLeftButtonUp -= MarcaVertice_MouseLeftButtonUp;
        }

        /// <summary>
        /// Muestra las marcas de los vertices como ayuda visual a la edición
        /// </summary>
        public void MuestraVertices()
        {
            MostrarMarcasVertices = true;
        }

        /// <summary>
        /// Oculta las marcas de los vertices
        /// </summary>
        public void OcultaVertices()
        {
            MostrarMarcasVertices = false;
        }

        /// <summary>
        /// Elimina el vértice indicado por el índice
        /// </summary>
        public void EliminaVerticeSeleccionado()
        {
            if (IdxVerticeSeleccionado != -1)
            {
                // The list change raises Vertices_Changed, which does nothing during vertex
                // editing, so the marks and geometry are rebuilt here. Rebuilding renumbers the
                // Tags: removing index 1 of four vertices turns the old index 2 into 1.
                Vertices.RemoveAt(IdxVerticeSeleccionado);
                RecalculaMarcasVertices();
                IdxVerticeSeleccionado = -1;
                RecalculaPoligono();
            }
        }

        /// <summary>
        /// Mueve el vertice seleccionado hasta la posición indicada en el parámetro P
        /// </summary>
        /// <param name="P"></param>
        public void MueveVerticeSeleccionado(Point P)
        {
            // IdxVerticeSeleccionado must be a valid index here. Callers either check that it is
            // not -1 or set it just before the call.
            Vertices[IdxVerticeSeleccionado] = P;
            if (MarcasVertices.Count > IdxVerticeSeleccionado)
            {
                // Only the dragged mark is moved, not rebuilt; a vertex at (100,50) puts its
                // mark's top-left corner at (94,44). The count check covers a mark list shorter
                // than Vertices.
                MarcasVertices[IdxVerticeSeleccionado].Margin = new Thickness(P.X - DiametroMarcaVertice / 2, P.Y - DiametroMarcaVertice / 2, 0, 0);
            }
            RecalculaPoligono();
        }

        /// <summary>
        /// Evento al cambiar de vertices, la lista de vertices o su posición
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Vertices_Changed(object sender, EventArgs e)
        {
            // During creation, moves and vertex editing, the handlers update the geometry
            // themselves. At rest, changes made from outside, such as loading DatosPath, rebuild
            // the polygon and marks here.
            if (EstadoEdicion == AccionesEdicion.Reposo)
            {
                RecalculaPoligono();
                RecalculaMarcasVertices();
            }
        }

        /// <summary>
        /// Crea una nueva marca de vertice
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Indice"></param>
        /// <returns></returns>
        private Ellipse NuevaMarcaVertice(Point P, int Indice)
        {
            Ellipse mv = Dibujo.CreaCirculo(P, DiametroMarcaVertice, ColorRellenoMarcaVertice, ColorBordeMarcaVertice, AnchoTrazoMarcaVertice);
            // The index stored in Tag is how the mark handlers find their vertex.
            mv.Tag = Indice;
            if (EstadoEdicion == AccionesEdicion.EditandoVertices)
            {
                AñadeEventosMarcaVertice(mv);
            }
            return mv;
        }

        /// <summary>
        /// Añade un nuevo vertice con sus marcas al poligono
        /// </summary>
        private void NuevoVertice(Point P)
        {
            // Adding the vertex fires Vertices.Changed, which does nothing during creation, so the
            // mark and geometry are updated directly below.
            Vertices.Add(P);

            Ellipse mv = NuevaMarcaVertice(P, Vertices.Count - 1);
            MarcasVertices.Add(mv);
            if (MostrarMarcasVertices)
            {
                // Capa must be set whenever marks are shown, because the new mark goes straight
                // onto it.
                Capa.Añade(mv);
            }

            // The whole path is reparsed, including the closing "z", so the polygon appears closed
            // after every click of the creation.
            Poligono.Data = Geometry.Parse(DatosPath);

            NotifyPropertyChanged("Vertices");
            NotifyPropertyChanged("MarcasVertices");
            NotifyPropertyChanged("DatosPath");
            NotifyPropertyChanged("Poligono");
        }

        /// <summary>
        /// Inserta el nuevo vértice en el punto más próximo del polígono
        /// </summary>
        /// <param name="P"></param>
        private void InsertaNuevoVértice(Point P)
        {
            IdxVerticeSeleccionado = -1;
            // Each edge runs from vertex n to n+1, and the last edge wraps back to vertex 0. The
            // distance to P is kept only when Mates.ProyeccionEnSegmento accepts P for that edge;
            // other edges get double.MaxValue so they lose the comparison.
            double[] Distancias = new double[Vertices.Count];
            for (int n = 0; n < Vertices.Count; n++)
            {
                Point PVA = Vertices[n];
                Point PVS;
                if (n < Vertices.Count - 1)
                {
                    PVS = Vertices[n + 1];
                }
                else
                {
                    PVS = Vertices[0];
                }

                if (Mates.ProyeccionEnSegmento(PVA, PVS, P, out _))
                {
                    Distancias[n] = Mates.DistanciaPuntoRecta(PVA, PVS, P);
                }
                else
                {
                    Distancias[n] = double.MaxValue;
                }
            }
            // IndexOf returns the first edge with the smallest distance. For edge distances {1, 5,
            // MaxValue, 5} that is edge 0, and P becomes vertex 1. When no edge accepts P, every
            // entry is MaxValue and edge 0 is chosen.
            int Idx = Array.IndexOf(Distancias, Distancias.Min());

            // Edge n ends at vertex n+1, so P is inserted there. The closing edge (n = Count-1) is
            // handled by appending, which places P between the last vertex and the first.
            if (Idx < Vertices.Count - 1)
            {
                Vertices.Insert(Idx + 1, P);
                RecalculaMarcasVertices();
                Poligono.Data = Geometry.Parse(DatosPath);
                // The new vertex becomes the picked one, so a drag that continues with the button
                // held moves it in Capa_MouseMove.
                IdxVerticeSeleccionado = Idx + 1;
            }
            else
            {
                Vertices.Add(P);
                RecalculaMarcasVertices();
                Poligono.Data = Geometry.Parse(DatosPath);
                IdxVerticeSeleccionado = Vertices.Count - 1;
            }
        }

        /// <summary>
        /// Prepara el indicador para crear un nuevo polígono
        /// </summary>
        public void IniciaCreaciónPolígono()
        {
            // Creation starts from an empty vertex list. Setting Seleccionado below needs Padre
            // and raises OnSeleccionado.
            Vertices.Clear();
            Estado = EstadosIndicador.Editando;
            EstadoEdicion = AccionesEdicion.Creando;
            EstadoVisualizacion = EstadosVisualizacion.Creando;
            Seleccionado = true;
            // An empty string parses to empty geometry, so nothing is drawn until clicks add
            // vertices.
            Poligono.Data = Geometry.Parse("");
            Poligono.StrokeLineJoin = PenLineJoin.Round;
            Poligono.Stroke = new SolidColorBrush(ColorBordeReposo);
            Poligono.StrokeThickness = GrosorBordeReposo;
            NotifyPropertyChanged("Vertices");
            NotifyPropertyChanged("DatosPath");
            NotifyPropertyChanged("Poligono");
        }

        /// <summary>
        /// Cuando se ha terminado de definir un poligono (sea cual sea su método) ejecuta esta función para acabarlo
        /// </summary>
        public void CreaciónPoligonoTerminada(Point P)
        {
            // The view and edit state are reset before deselecting. The label and icon are placed
            // afterwards, when a centre can be computed from the finished vertices.
            EstadoVisualizacion = EstadosVisualizacion.SegunEstado;
            EstadoEdicion = AccionesEdicion.Reposo;
            Seleccionado = false;
            ActualizaEtiqueta();
            ActualizaIcono();

            OnDefiniciónTerminada?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recalcula el poligono a partir de sus vertices
        /// </summary>
        private void RecalculaPoligono()
        {
            try
            {
                // Parse errors are logged and not rethrown, so the previous geometry stays on
                // screen. A successful rebuild marks the design as modified.
                Poligono.Data = Geometry.Parse(VerticesToDatosPath());
                DiseñoModificado = true;
            }
            catch(Exception ex)
            {
                Logger.Log(this, NivelesLog.Error, ex.Message);
            }
        }

        /// <summary>
        /// Actualiza la etiqueta grafica con el nombre del indicador
        /// </summary>

        private void ActualizaEtiqueta()
        {
            // Asocia o desasocia eventos a la etiqueta del nombre del indicador si procede
            EventosEtiquetaAsociados = MostrarNombre && !string.IsNullOrEmpty(Nombre);

            // Si la etiqueta esté creada
            if (LblNombre != null)
            {
                // Si se muestra el nombre
                if (MostrarNombre)
                {
                    // Si la posición del nombre no está definida aún la coloca en la posición de inicio
                    if (mPosicionNombre.X == Double.MinValue || mPosicionNombre.Y == Double.MinValue) // para que no se envíe el evento de cambio.
                    {
                        // The centre is copied only when neither of its coordinates is
                        // Double.MinValue; otherwise the "not placed" marker stays.
                        if (CentroPoligono.X != Double.MinValue)
                        {
                            if (CentroPoligono.Y != Double.MinValue)
                            {
                                mPosicionNombre = this.CentroPoligono;
                            }
                        }
                    }
                    // Contenido nombre
                    LblNombre.Content = Nombre;

                    // Tamaño de letra
                    LblNombre.FontSize = TamañoNombre;
                    LblNombre.FontWeight = FontWeights.Bold;

                    // Colores
                    LblNombre.Foreground = new SolidColorBrush(ColorNombre);
                    LblNombre.Background = new SolidColorBrush(ColorFondoNombre);

                    // Posición en la visualización
                    LblNombre.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    LblNombre.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    // Padding interior
                    LblNombre.Padding = new Thickness(3);
                    LblNombre.VerticalContentAlignment = VerticalAlignment.Center;

                    // Posicionamiento
                    PosicionaEtiquetaNombre();

                    // Añade la etiqueta del nombre a la capa actual
                    if (Capa != null)
                    {
                        Capa.Añade(LblNombre);
                    }
                }
                else
                {
                    // Retira la etiqueta del nombre si existe
                    if (Capa != null)
                    {
                        Capa.Quita(LblNombre);
                    }
                }
            }
        }

        /// <summary>
        /// Posicionamiento de la etiqueta
        /// </summary>
        private void PosicionaEtiquetaNombre()
        {
            if (MostrarNombre && !string.IsNullOrEmpty(Nombre))
            {
                if (PosicionNombre.X > Double.MinValue)
                {
                    if (PosicionNombre.Y > Double.MinValue)
                    {
                        // Calcula dimensiones para representar el nombre centrado
                        LblNombre.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        // Measuring with unlimited space gives a DesiredSize even before layout.
                        // DesiredSize includes the current margin, so the margin is subtracted. A
                        // 60x20 label with margin (100,50) measures 160x70, giving Lx 60 and Ly
                        // 20. With PosicionNombre at (200,100), the new margin is (170,90), which
                        // centres the label on that point.
                        double Lx = LblNombre.DesiredSize.Width - LblNombre.Margin.Left;
                        double Ly = LblNombre.DesiredSize.Height - LblNombre.Margin.Top;
                        LblNombre.Margin = new Thickness(PosicionNombre.X - Lx / 2, PosicionNombre.Y - Ly / 2, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Recalcula el icono a partir de la información de estado
        /// </summary>
        private void ActualizaIcono()
        {
            // Dispatcher.Invoke runs the update synchronously on the thread that owns the image,
            // so Estado may be changed from another thread.
            ImgIcono.Dispatcher.Invoke(() =>
            {
                // Reading the three BitmapIcono getters loads any image not loaded yet. One image
                // is enough to show the icon; a state whose image is null then shows no picture.
                bool Mostrar = MostrarIcono && (BitmapIconoReposo != null || BitmapIconoActivo != null || BitmapIconoError != null);
                EventosIconoAsociados = Mostrar;
                if (Mostrar)
                {
                    // On first display the icon is placed on the polygon centre through the
                    // property, which also sets DiseñoModificado.
                    if (PosicionIcono.X == Double.MinValue || PosicionIcono.Y == Double.MinValue)
                    {
                        if (CentroPoligono.X > Double.MinValue)
                        {
                            PosicionIcono = CentroPoligono;
                        }
                    }

                    // Selecciona la fuente de la imagen
                    switch (Estado)
                    {
                        // The unknown and editing states use the reposo image.
                        case EstadosIndicador.Desconocido:
                        case EstadosIndicador.Editando:
                        case EstadosIndicador.Reposo:
                            ImgIcono.Source = BitmapIconoReposo;
                            break;
                        case EstadosIndicador.Activo:
                            ImgIcono.Source = BitmapIconoActivo;
                            break;
                        case EstadosIndicador.Error:
                            ImgIcono.Source = BitmapIconoError;
                            break;
                    }

                    // Dimensiones
                    ImgIcono.Width = AnchoIcono;
                    ImgIcono.Height = AltoIcono;

                    // Posición en la visualización
                    ImgIcono.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    ImgIcono.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    ImgIcono.Stretch = Stretch.Uniform;

                    // Posicionamiento
                    PosicionaIcono();

                    if (Capa != null)
                    {
                        // Añade el icono a la capa actual
                        Capa.Añade(ImgIcono);
                    }
                }
                else
                {
                    if (Capa != null)
                    {
                        // Retira el icono si existe
                        Capa.Quita(ImgIcono);
                    }
                }
            });
        }

        /// <summary>
        /// Posiciona la imagen del icono del polígono
        /// </summary>
        private void PosicionaIcono()
        {
            // PosicionIcono is the centre, so a 48x48 icon centred at (200,100) gets the margin
            // (176,76).
            ImgIcono.Margin = new Thickness(PosicionIcono.X - AnchoIcono / 2, PosicionIcono.Y - AltoIcono / 2, 0, 0);
        }

        private void RedibujaPoligono()
        {
            if (Poligono != null)
            {
                // This runs on the Path's own thread for the same reason as in ActualizaIcono.
                Poligono.Dispatcher.Invoke(() =>
                {
                    if (MostrarPolígono)
                    {
                        // Dashes from the hidden editing look are cleared before any visible style
                        // is applied.
                        Poligono.StrokeDashArray = null;
                        Poligono.StrokeDashCap = PenLineCap.Flat;
                        switch (EstadoVisualizacion)
                        {
                            // Highlighting only swaps the fill; the stroke keeps whatever the last
                            // state set.
                            case EstadosVisualizacion.Resaltado:
                                Poligono.Fill = BrushRellenoResaltado;
                                break;
                            // Selection uses the reposo border. ModoMostrarSelección decides
                            // whether the selection fill shows, and SoloEnEdición shows it only
                            // while Estado is Editando.
                            case EstadosVisualizacion.Seleccionado:
                                Poligono.StrokeThickness = GrosorBordeReposo;
                                Poligono.Stroke = BrushContornoReposo;
                                switch (ModoMostrarSelección)
                                {
                                    case ModosMostrarSelección.Nunca:
                                        Poligono.Fill = BrushRellenoReposo;
                                        break;
                                    case ModosMostrarSelección.Siempre:
                                        Poligono.Fill = BrushRellenoSeleccion;
                                        break;
                                    case ModosMostrarSelección.SoloEnEdición:
                                        if (Estado == EstadosIndicador.Editando)
                                        {
                                            Poligono.Fill = BrushRellenoSeleccion;
                                        }
                                        else
                                        {
                                            Poligono.Fill = BrushRellenoReposo;
                                        }
                                        break;
                                }
                                break;
                            case EstadosVisualizacion.Creando:
                                Poligono.Fill = BrushRellenoReposo;
                                break;
                            case EstadosVisualizacion.SegunEstado:
                                switch (Estado)
                                {
                                    case EstadosIndicador.Editando:
                                        Poligono.StrokeThickness = GrosorBordeReposo;
                                        Poligono.Stroke = BrushContornoReposo;
                                        Poligono.Fill = BrushRellenoReposo;
                                        break;
                                    case EstadosIndicador.Desconocido:
                                    case EstadosIndicador.Reposo:
                                        Poligono.StrokeThickness = GrosorBordeReposo;
                                        Poligono.Stroke = BrushContornoReposo;
                                        Poligono.Fill = BrushRellenoReposo;
                                        break;
                                    case EstadosIndicador.Activo:
                                        Poligono.StrokeThickness = GrosorBordeActivo;
                                        Poligono.Stroke = BrushContornoActivo;
                                        Poligono.Fill = BrushRellenoActivo;
                                        break;
                                    case EstadosIndicador.Error:
                                        Poligono.StrokeThickness = GrosorBordeError;
                                        Poligono.Stroke = BrushContornoError;
                                        Poligono.Fill = BrushRellenoError;
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        if (Estado == EstadosIndicador.Editando)
                        {
                            // A dash array of {3} makes the dashes and gaps three stroke
                            // thicknesses long, which is 12 units at the default thickness of 4.
                            Poligono.StrokeDashArray = new DoubleCollection { 3 };
                            Poligono.StrokeDashCap = PenLineCap.Round;
                            Poligono.StrokeThickness = GrosorBordeInvisibleEdición;
                            Poligono.Stroke = BrushContornoInvisibleEdición;
                            Poligono.Fill = BrushRellenoInvisibleEdición;
                        }
                        else
                        {
                            // Outside editing, a hidden polygon has no visible stroke or fill, but
                            // its transparent fill still receives mouse events.
                            Poligono.StrokeThickness = 0;
                            Poligono.Stroke = Brushes.Transparent;
                            Poligono.Fill = Brushes.Transparent;
                        }
                        // Highlight and selection fills still apply to a hidden polygon, so
                        // hovering over it or selecting it remains visible.
                        switch (EstadoVisualizacion)
                        {
                            case EstadosVisualizacion.Resaltado:
                                Poligono.Fill = BrushRellenoResaltado;
                                break;
                            case EstadosVisualizacion.Seleccionado:
                                Poligono.Fill = BrushRellenoSeleccion;
                                break;
                            case EstadosVisualizacion.SegunEstado:
                                break;
                            case EstadosVisualizacion.Creando:
                                break;
                        }
                    }
                    if (Capa != null)
                    {
                        // The container is asked to redraw after the brushes change.
                        Capa.Contenedor.InvalidateVisual();
                    }
                });
            }
        }


        /// <summary>
        /// Recalcula las marcas de vertice del poligono
        /// </summary>
        private void RecalculaMarcasVertices()
        {
            // Old marks are taken off the layer only while they are shown on one. With no layer
            // (a copy not yet placed) the marks are only rebuilt, and the Capa setter adds them.
            if (MostrarMarcasVertices && Capa != null)
            {
                foreach (Ellipse MarcaVertice in MarcasVertices)
                {
                    if (Capa.Contiene(MarcaVertice))
                    {
                        Capa.Quita(MarcaVertice);
                    }
                }
            }
            // The old marks are dropped whether or not they were on a layer, and new ones are
            // built with fresh indices in Tag.
            MarcasVertices.Clear();

            // Actualiza marcas de poligono si hay almenos un vertice
            if (Vertices.Count > 0)
            {
                for (int n = 0; n < Vertices.Count; n++)
                {
                    // NuevaMarcaVertice wires the edit handlers while EstadoEdicion is
                    // EditandoVertices, so rebuilt marks stay draggable.
                    Ellipse mv = NuevaMarcaVertice(Vertices[n], n);
                    MarcasVertices.Add(mv);
                    if (MostrarMarcasVertices && Capa != null)
                    {
                        Capa.Añade(mv);
                    }
                }
            }
        }


        /// <summary>
        /// Convierte las coordenadas de los vertices del polígono en xaml de datos de path
        /// </summary>
        /// <returns></returns>
        private string VerticesToDatosPath()
        {
            string xaml = "";
            if (Vertices.Count > 0)
            {
                for (int n = 0; n < Vertices.Count; n++)
                {
                    // InvariantCulture keeps "." as the decimal mark, so the "," between X and Y
                    // stays unambiguous on any locale. For example, (10.5,0) is written as
                    // "10.5,0".
                    xaml += (n == 0 ? "M" : "L") + Vertices[n].X.ToString(CultureInfo.InvariantCulture) + "," + Vertices[n].Y.ToString(CultureInfo.InvariantCulture);
                }
                // The closing "z" draws the last edge back to the first vertex. With no vertices
                // the result is "", which parses to empty geometry.
                xaml += "z";
            }
            return xaml;
        }

        /// <summary>
        /// Convierte un texto con sintaxis de datos de path en valores accesibles en la clase
        /// </summary>
        /// <param name="PathData"></param>
        /// <returns></returns>
        private void DatosPathToVertices(string PathData)
        {
            Vertices.Clear();
            MarcasVertices.Clear();

            string txt = PathData.Trim();
            if (!string.IsNullOrEmpty(txt))
            {
                // Splitting on the command letters leaves one "x,y" piece per vertex, plus empty
                // pieces at the ends. For "M0,0L10,0z" the pieces are "", "0,0", "10,0" and "",
                // which give two vertices.
                string[] instrs = txt.Split(new[] { 'M', 'L', 'Z', 'm', 'l', 'z' });
                foreach (string instr in instrs)
                {
                    if (instr != "")
                    {
                        string[] coords = instr.Split(',');
                        // NumberStyles.Float reads what VerticesToDatosPath writes: a sign, a
                        // decimal point and an exponent. The text must follow its format: a
                        // command letter, then "x,y". A value that fails to parse is stored as 0.
                        double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                        double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
                        Point v = new Point(x, y);
                        Vertices.Add(v);
                        MarcasVertices.Add(NuevaMarcaVertice(v, Vertices.Count - 1));
                    }
                }
            }

            // The geometry is parsed from the text as given, not rebuilt from the vertices that
            // were read.
            Poligono.Data = Geometry.Parse(PathData);
            NotifyPropertyChanged("Poligono");
        }

        /// <summary>
        /// Cursor fuera del rea de dibujo del indicador, se da el caso cuando se arrastra un punto de control fuera del área
        /// </summary>
        private void Poligono_MouseLeave(object sender, MouseEventArgs e)
        {
            // The hover state changes only with the button up, so a drag that leaves the shape
            // keeps CursorDentro and the move cursor.
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorDentro = false;
                if (EstadoEdicion == AccionesEdicion.MoviendoIndicador)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Cursor dentro del área de dibujo del indicador, se da el caso cuando se arrastra un punto de control fuera del área
        /// </summary>
        private void Poligono_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorDentro = true;
                if (EstadoEdicion == AccionesEdicion.MoviendoIndicador)
                {
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                }
            }
        }

        /// <summary>
        /// Click derecho en el área del indicador
        /// </summary>
        private void Poligono_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Si el indicador es editable
            if (Estado == EstadosIndicador.Editando)
            {
                if (EstadoEdicion == AccionesEdicion.Creando)
                {
                    // A right click during creation finishes the polygon; Capa must be set to read
                    // the position.
                    Point P = e.GetPosition(Capa.Contenedor);
                    CreaciónPoligonoTerminada(P);
                    Mouse.OverrideCursor = null;
                    Seleccionado = false;
                    e.Handled = true;
                }
                else
                {
                    // In edit mode outside creation, a right click selects the indicator and opens
                    // the menu with its move items adjusted.
                    Seleccionado = true;
                    AbreMenuContextual();
                }
            }
            else if (MenuContexto != null)
            {
                // Outside edit mode, only the custom menu opens, if one is set, and the indicator
                // is not selected.
                MenuContexto.IsOpen = true;
            }
            e.Handled = true;
        }

        private void Poligono_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                // The first left click only selects; later clicks act according to the current
                // edit action.
                if (!Seleccionado)
                {
                    Seleccionado = true;
                }
                else
                {
                    switch (EstadoEdicion)
                    {
                        case AccionesEdicion.MoviendoIndicador:
                            // The press sets the drag start, so the first Capa_MouseMove delta is
                            // measured from here and not from an older point.
                            ReferenciaDesplazamiento = e.GetPosition(Capa.Contenedor);
                            break;
                        case AccionesEdicion.EditandoVertices:
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // Ctrl+click on the polygon inserts a vertex on the nearest edge
                                // and picks it for dragging.
                                InsertaNuevoVértice(e.GetPosition(Capa.Contenedor));
                            }
                            break;
                        case AccionesEdicion.Creando:
                            // The first click adds the vertex twice; the second copy is the
                            // trailing vertex that Capa_MouseMove moves with the cursor. Each
                            // later click fixes the trailing vertex where it is and adds a new
                            // one. For clicks at A and then B, the list goes from [A, A] to [A,
                            // B', B], where B' is where the trailing vertex had been moved.
                            Point P = e.GetPosition(Capa.Contenedor);
                            NuevoVertice(P);
                            if (Vertices.Count == 1)
                            {
                                // Añade dos vertices en el evento del primer click
                                NuevoVertice(P);
                            }
                            e.Handled = true;
                            break;
                    }
                }
            }
            else
            {
                // El indicador está en modo visualizar
                CheckEventosClickDobleClick();
            }
            // Marking the press handled stops it from reaching the container's
            // Capa_MouseLeftButtonDown, which would otherwise add the same creation vertex again
            // or deselect.
            e.Handled = true;
        }

        private void AbreMenuContextual()
        {
            // detiene cualquier desplazameintos activo
            SeleccionaAcciónEdición(AccionesEdicion.Reposo);
            Seleccionado = true;
            Mouse.OverrideCursor = null;
            if (MenuContexto != null)
            {
                foreach (Object elm in MenuContexto.Items)
                {
                    // Deshabilitar moves si no tienen texto de etiqueta i/o icono
                    if (elm is MenuItem mi)
                    {

                        // Items named MEI_MoverNombre and MEI_MoverIcono are enabled only while
                        // the name or the icon is shown; other items are left unchanged.
                        if (mi.Name == "MEI_MoverNombre")
                        {
                            mi.IsEnabled = MostrarNombre;
                        }

                        if (mi.Name == "MEI_MoverIcono")
                        {
                            mi.IsEnabled = MostrarIcono;
                        }
                    }
                }
                MenuContexto.IsOpen = true;
            }
        }

        /// <summary>
        /// Click derecho en el área de la etiqueta del indicador
        /// </summary>
        private void LblNombre_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                if (EstadoEdicion == AccionesEdicion.Creando)
                {
                    // During creation, a right click on the label also finishes the polygon.
                    CreaciónPoligonoTerminada(e.GetPosition(Capa.Contenedor));
                }
                else
                {
                    AbreMenuContextual();
                }
            }
            else if (MenuContexto != null)
            {
                MenuContexto.IsOpen = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Click derecho en el icono del indicador
        /// </summary>
        private void ImgIcono_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                // Right clicks on the icon follow the same rules as on the polygon, except that
                // there is no creation case.
                AbreMenuContextual();
            }
            else if (MenuContexto != null)
            {
                MenuContexto.IsOpen = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Inicia el proceso de desplazamiento del indicador
        /// </summary>
        public void IniciaDesplazamientoIndicador()
        {
            // Any other edit in progress is closed first, so only one action is active at a time.
            FinalizaEdiciones();
            // The move takes effect only after a left press on the polygon sets
            // ReferenciaDesplazamiento; Capa_MouseMove then drags while the button is held.
            EstadoEdicion = AccionesEdicion.MoviendoIndicador;
        }

        /// <summary>
        /// Finaliza el proceso de desplazamientp del indicador
        /// </summary>
        public void FinalizaDesplazamientoIndicador()
        {
            EstadoEdicion = AccionesEdicion.Reposo;
        }

        /// <summary>
        /// Mueve el indicador a la nueva posición, relativa a la posición de referencia del desplazamiento
        /// </summary>
        /// <param name="P"></param>
        public void MueveIndicador(Point P)
        {
            // Desplazamiento
            double Dx = P.X - ReferenciaDesplazamiento.X;
            // The move is incremental: the reference advances to P after each call. Going from
            // (100,100) to (110,95) shifts everything by (10,-5).
            double Dy = P.Y - ReferenciaDesplazamiento.Y;
            ReferenciaDesplazamiento = P;

            // Mueve el área del poligono
            for (int n = 0; n < Vertices.Count; n++)
            {
                // Point is a struct, so a copy is changed and written back. Each write fires
                // Vertices.Changed, which does nothing during the move, hence the explicit rebuild
                // below.
                Point PV = Vertices[n];
                PV.X += Dx;
                PV.Y += Dy;
                Vertices[n] = PV;
            }

            // Reposiciona las marcas de los vertices
            RecalculaPoligono();
            RecalculaMarcasVertices();

            // Reposiciona la etiqueta del nombre si procede
            Point Pn = PosicionNombre;
            // An unplaced position stays at Double.MinValue, because adding any ordinary offset to
            // that value rounds back to it, and the setter then sees no change.
            Pn.Offset(Dx, Dy);
            PosicionNombre = Pn;

            // Reposiciona el icono
            Point Pi = PosicionIcono;
            Pi.Offset(Dx, Dy);
            PosicionIcono = Pi;
        }

        /// <summary>
        /// Inicia el proceso de desplazamiento del nombre del indicador
        /// </summary>
        public void IniciaDesplazamientoNombre()
        {
            FinalizaEdiciones();
            if (LblNombre != null)
            {
                EstadoEdicion = AccionesEdicion.MoviendoNombre;
            }
        }

        /// <summary>
        /// Mueve etiuqeta del nombre del indicador
        /// </summary>
        /// <param name="P"></param>
        public void MueveNombre(Point P)
        {
            // This uses the same incremental delta as MueveIndicador, measured from the press on
            // the label.
            double Dx = P.X - ReferenciaDesplazamiento.X;
            double Dy = P.Y - ReferenciaDesplazamiento.Y;
            ReferenciaDesplazamiento = P;
            PosicionNombre = new Point(PosicionNombre.X + Dx, PosicionNombre.Y + Dy);
            // After the PosicionNombre setter has placed the label, the margin is set again from
            // its rendered ActualWidth and ActualHeight.
            LblNombre.Margin = new Thickness(PosicionNombre.X - LblNombre.ActualWidth / 2, PosicionNombre.Y - LblNombre.ActualHeight / 2, 0, 0);
        }

        /// <summary>
        /// Finaliza el proceso de desplazamientp de la etiqueta del nombre
        /// </summary>
        public void FinalizaDesplazamientoNombre()
        {
            if (LblNombre != null)
            {
                EstadoEdicion = AccionesEdicion.Reposo;
            }
        }

        /// <summary>
        /// Cursor fuera del rea de dibujo de la etiqueta del nombre el indicador, se da el caso cuando se arrastra un punto de control fuera del área
        /// </summary>
        private void LblNombre_MouseLeave(object sender, MouseEventArgs e)
        {
            // As with the polygon, the hover state changes only with the button up, so a label
            // drag that outruns the cursor keeps going.
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorEnEtiqueta = false;
                if (EstadoEdicion == AccionesEdicion.MoviendoNombre)
                {
                    Mouse.OverrideCursor = null;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cursor dentro del área de dibujo de la etiqueta del nombre indicador, se da el caso cuando se arrastra un punto de control dentro del área
        /// </summary>
        private void LblNombre_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorEnEtiqueta = true;
                if (EstadoEdicion == AccionesEdicion.MoviendoNombre)
                {
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Click en el área de la etiqueta del nombre
        /// </summary>
        private void LblNombre_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                if (EstadoEdicion == AccionesEdicion.MoviendoNombre)
                {
                    // The press on the label sets the drag start for MueveNombre. In view mode the
                    // click goes to the click and double-click logic instead.
                    ReferenciaDesplazamiento = e.GetPosition(Capa.Contenedor);
                }
            }
            else
            {
                // El indicador está en modo visualizar
                CheckEventosClickDobleClick();
            }
            e.Handled = true;
        }

        #endregion METODOS

        /// <summary>
        /// Inicia el proceso de desplazamiento del icono del indicador
        /// </summary>
        public void IniciaDesplazamientoIcono()
        {
            FinalizaEdiciones();
            if (LblNombre != null)
            {
                EstadoEdicion = AccionesEdicion.MoviendoIcono;
            }
        }

        /// <summary>
        /// Mueve icono del indicador
        /// </summary>
        /// <param name="P"></param>
        public void MueveIcono(Point P)
        {
            // The move is incremental, like the others: going from (50,50) to (53,48) shifts the
            // icon centre by (3,-2), and the setter repositions the image.
            double Dx = P.X - ReferenciaDesplazamiento.X;
            double Dy = P.Y - ReferenciaDesplazamiento.Y;
            ReferenciaDesplazamiento = P;
            Point P1 = PosicionIcono;
            P1.Offset(Dx, Dy);
            PosicionIcono = P1;
        }

        /// <summary>
        /// Finaliza el proceso de desplazamiento del icono
        /// </summary>
        public void FinalizaDesplazamientoIcono()
        {
            if (LblNombre != null)
            {
                EstadoEdicion = AccionesEdicion.Reposo;
            }
        }

        /// <summary>
        /// Cursor fuera del área del icono del indicador
        /// </summary>
        private void ImgIcono_MouseLeave(object sender, MouseEventArgs e)
        {
            // The icon hover state also changes only with the button up, so an icon drag survives
            // the cursor leaving the image.
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorEnIcono = false;
                if (EstadoEdicion == AccionesEdicion.MoviendoIcono)
                {
                    Mouse.OverrideCursor = null;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cursor dentro del área del icono del indicador
        /// </summary>
        private void ImgIcono_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                CursorEnIcono = true;
                if (EstadoEdicion == AccionesEdicion.MoviendoIcono)
                {
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Click en el área del icono
        /// </summary>
        private void ImgIcono_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                if (EstadoEdicion == AccionesEdicion.MoviendoIcono)
                {
                    // The press on the icon sets the drag start for MueveIcono.
                    ReferenciaDesplazamiento = e.GetPosition(Capa.Contenedor);
                }
            }
            else
            {
                CheckEventosClickDobleClick();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Click en el área de dibujo y el indicador seleccionado
        /// </summary>
        private void Capa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // El indicador sólo se habilita cuando sea seleccionado
            if (Seleccionado)
            {
                // Every indicator on the layer receives the container's clicks, so only the
                // selected one reacts; presses already handled by its shapes or marks do not get
                // here.
                Point P = e.GetPosition(Capa.Contenedor);

                // Si el indicador es editable
                if (Estado == EstadosIndicador.Editando)
                {
                    switch (EstadoEdicion)
                    {
                        case AccionesEdicion.Creando:
                            // Creation clicks that land outside the growing polygon are handled
                            // here, with the same doubled first vertex as in
                            // Poligono_MouseLeftButtonDown.
                            NuevoVertice(P);
                            if (Vertices.Count == 1)
                            {
                                // Añade dos vertices en el evento del primer click
                                NuevoVertice(P);
                            }
                            e.Handled = true;
                            break;
                        case AccionesEdicion.EditandoVertices:
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                InsertaNuevoVértice(P);
                            }
                            else
                            {
                                // A plain click outside the polygon ends vertex editing and
                                // deselects the indicator.
                                if (!CursorDentro)
                                {
                                    Seleccionado = false;
                                    SeleccionaAcciónEdición(AccionesEdicion.Reposo);
                                }
                            }
                            e.Handled = true;
                            break;
                        case AccionesEdicion.MoviendoIndicador:
                        case AccionesEdicion.MoviendoNombre:
                        case AccionesEdicion.MoviendoIcono:
                            // A click that reaches the container during a move, rather than
                            // landing on the moved shape, ends the move and deselects.
                            SeleccionaAcciónEdición(AccionesEdicion.Reposo);
                            Seleccionado = false;
                            break;
                        case AccionesEdicion.Reposo:
                            // At rest, any container click that reaches this handler deselects the
                            // indicator.
                            Seleccionado = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Movimiento del ratón en el área de dibujo cuando el indicaodr está seleccionado
        /// </summary>
        private void Capa_MouseMove(object sender, MouseEventArgs e)
        {
            if (Estado == EstadosIndicador.Editando)
            {
                // Moves are handled on the container rather than on the shapes, so a drag
                // continues after the cursor leaves the shape.
                Point P = e.GetPosition(Capa.Contenedor);
                switch (EstadoEdicion)
                {
                    case AccionesEdicion.Creando:
                        // During creation, the trailing vertex follows the cursor while the button
                        // is up, drawing the next edge live.
                        if (e.LeftButton != MouseButtonState.Pressed && Vertices.Count > 0)
                        {
                            IdxVerticeSeleccionado = Vertices.Count - 1;
                            MueveVerticeSeleccionado(P);
                            e.Handled = true;
                        }
                        break;
                    case AccionesEdicion.EditandoVertices:
                        // A vertex is dragged only while one is picked and the button is down.
                        if (IdxVerticeSeleccionado != -1 && e.LeftButton == MouseButtonState.Pressed)
                        {
                            MueveVerticeSeleccionado(P);
                            e.Handled = true;
                        }
                        break;
                    case AccionesEdicion.MoviendoIndicador:
                        // Indicator, name and icon moves all require the button to be held; each
                        // call feeds the new position to its incremental move method.
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            MueveIndicador(P);
                            e.Handled = true;
                        }
                        break;
                    case AccionesEdicion.MoviendoNombre:
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            MueveNombre(P);
                            e.Handled = true;
                        }
                        break;
                    case AccionesEdicion.MoviendoIcono:
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            MueveIcono(P);
                            e.Handled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Evento al soltar el botón izquierdo del ratón encima del área del indicador
        /// </summary>
        private void Capa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EstadoEdicion == AccionesEdicion.EditandoVertices)
            {
                // Releasing the button over the container drops the picked vertex. A release over
                // a mark is handled by the mark itself, and the index then stays set until the
                // cursor leaves the mark.
                IdxVerticeSeleccionado = -1;
            }
        }



        #region ACCIONES DE EDICIÓN

        /// <summary>
        /// Prepara los diversos eventos de los componentes del indicador según la acción de edición a realizar
        /// </summary>
        /// <param name="Accion"></param>
        public void SeleccionaAcciónEdición(AccionesEdicion Accion)
        {
            // The current action is closed first. Reposo and Creando start nothing here; creation
            // begins with IniciaCreaciónPolígono.
            FinalizaEdiciones();
            switch (Accion)
            {
                case AccionesEdicion.MoviendoNombre:
                    IniciaDesplazamientoNombre();
                    break;
                case AccionesEdicion.MoviendoIcono:
                    IniciaDesplazamientoIcono();
                    break;
                case AccionesEdicion.MoviendoIndicador:
                    IniciaDesplazamientoIndicador();
                    break;
                case AccionesEdicion.EditandoVertices:
                    IniciaEdiciónVértices();
                    break;
                case AccionesEdicion.Reposo:
                    break;
                case AccionesEdicion.Creando:
                    break;
            }
        }

        /// <summary>
        /// Finaliza edciones sea cual sea su tipo
        /// </summary>
        private void FinalizaEdiciones()
        {
            // Cierra la acción de edición en curso si existe
            switch (EstadoEdicion)
            {
                case AccionesEdicion.MoviendoIndicador:
                    FinalizaDesplazamientoIndicador();
                    break;
                case AccionesEdicion.MoviendoNombre:
                    FinalizaDesplazamientoNombre();
                    break;
                case AccionesEdicion.MoviendoIcono:
                    FinalizaDesplazamientoIcono();
                    break;
                case AccionesEdicion.EditandoVertices:
                    FinalizaEdiciónVértices();
                    break;
            }
            // The state is set to Reposo even for actions with no finishing step, such as Creando.
            EstadoEdicion = AccionesEdicion.Reposo;
        }
        #endregion ACCIONES DE EDICIÓN


        #region LOG

        /// <summary>
        /// Proporciona la identificación para log y avisos
        /// </summary>
        private string LogId => GetType().Name + (Identificador != "" ? "[" + Identificador + "]" : "");

        /// <summary>
        /// Genera log
        /// </summary>
        /// <param name="Nivel"></param>
        /// <param name="Mensaje"></param>
        /// <param name="Origen"></param>
        private void Log(NivelesLog Nivel, String Mensaje, [System.Runtime.CompilerServices.CallerMemberName] String Origen = "")
        {
            // CallerMemberName supplies the calling member, producing for example
            // "Indicador[Id1]-->PathIconoReposo-->message". The bracketed part is left out when
            // Identificador is empty.
            string MsgLog = "";
            if (Origen == "")
            {
                MsgLog = LogId + "-->" + Mensaje;
            }
            else
            {
                MsgLog = LogId + "-->" + Origen + "-->" + Mensaje;
            }
            Logger.Log(Nivel, MsgLog);
        }
        #endregion LOG

        #region MENSAJES

        /// <summary>
        /// Genera aviso de forma unificada
        /// </summary>
        /// <param name="Mensaje"></param>
        /// <param name="Origen"></param>
        private void AvisaError(String Mensaje, [System.Runtime.CompilerServices.CallerMemberName] String Origen = "")
        {
            // This uses the same prefix as Log, with a line break after the id so the message sits
            // on its own line in the warning.
            string msg = "";
            if (Origen == "")
            {
                msg = LogId + ":\r\n" + Mensaje;
            }
            else
            {
                msg = LogId + ":\r\n" + Origen + "-->" + Mensaje;
            }
            Avisador.AvisaError(msg, false);
        }
        #endregion MENSAJES


        public class ComprobacionIdEventArgs : EventArgs
        {
            public string IdPropuesto { get; set; }
            /// <summary>
            /// Valido starts as true. All OnIdCambiado handlers share one instance, so the value
            /// left after the last handler decides whether the id is kept.
            /// </summary>
            public bool Valido { get; set; } = true;
        }

    }
}
