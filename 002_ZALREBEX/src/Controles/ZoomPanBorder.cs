/*
 * A Border that zooms and pans its one child through a TransformGroup of a ScaleTransform followed
 * by a TranslateTransform, so a child point p lands at p*scale+translate. The wheel zooms about
 * the cursor, left-drag pans, right-click resets, and Fit scales the child to a given area. Escala
 * clamps to EscalaMin..EscalaMax. An outside set rescales about the child's centre, while internal
 * callers raise CambioEscalaInterno first and place the transform themselves. Initialize, run by
 * the Child setter, must precede Reset, Fit and drags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace ZALREBEX.Controles {
    public class ZoomPanBorder : Border {
        /// <summary>
        /// Only the sign of the wheel delta is used: each event moves Escala by this step, e.g. 1
        /// to 1.2.
        /// </summary>
        public double PasoZoom { get; set; } = 0.2;
        public double EscalaMax { get; set; } = 10; 
        public double EscalaMin { get; set; } = 0.1;
        
        /// <summary>
        /// Raised when a flagged set's raw value differs from the old scale, even if clamping
        /// leaves it the same, e.g. 10.2 at a maximum of 10.
        /// </summary>
        public event EventHandler OnEscalaCambiadanInternamente;
        private double mEscala = 1;

        public double Escala {
            get { return mEscala; }
            set {
                if (mEscala != value) {
                    if (value > EscalaMax) {
                        mEscala = EscalaMax;
                    } 
                    else if (value < EscalaMin) {
                        mEscala = EscalaMin;
                    } 
                    else {
                        mEscala = value;
                    }                    

                    if (!CambioEscalaInterno) {
                        AjustaEscala();                    
                    } else {
                        OnEscalaCambiadanInternamente?.Invoke(this, EventArgs.Empty);                        
                    }
                }
                // The flag is cleared whatever the value, so an internal set to the same value
                // does not leave it true for the next set.
                CambioEscalaInterno = false;
            }
        }

        /// <summary>
        /// Throws if RenderTransform is not a TransformGroup, as before Initialize, or if it holds
        /// no TranslateTransform.
        /// </summary>
        TranslateTransform GetTranslateTransform(UIElement element) {
            return (TranslateTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is TranslateTransform);
        }

        ScaleTransform GetScaleTransform(UIElement element) {
            return (ScaleTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is ScaleTransform);
        }

        /// <summary>
        /// Initialize runs only for a new non-null child, so assigning the same child again adds no
        /// transforms or handlers.
        /// </summary>
        public override UIElement Child {
            get { return base.Child; }
            set {
                if (value != null && value != Child)
                    Initialize(value);
                base.Child = value;
            }
        }

        /// <summary>
        /// Origin (0,0) makes scaling pivot on the child's top-left, leaving centring to the
        /// translate; handlers go on the Border itself, so presses anywhere inside it act.
        /// </summary>
        public void Initialize(UIElement element) {
            this.child = element;
            if (child != null) {
                TransformGroup group = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                group.Children.Add(st);
                TranslateTransform tt = new TranslateTransform();
                group.Children.Add(tt);
                child.RenderTransform = group;
                child.RenderTransformOrigin = new Point(0.0, 0.0);
                this.MouseWheel += child_MouseWheel;
                this.MouseLeftButtonDown += child_MouseLeftButtonDown;
                this.MouseLeftButtonUp += child_MouseLeftButtonUp;
                this.MouseMove += child_MouseMove;
                this.MouseRightButtonDown += child_MouseRightButtonDown;
            }
        }

        public void Reset() {
            if (child != null) {
                // reset zoom                
                var st = GetScaleTransform(child);
                st.ScaleX = 1.0;
                st.ScaleY = 1.0;

                // The flag keeps the setter from calling AjustaEscala and shifting the translate
                // before it is zeroed.
                CambioEscalaInterno = true;
                Escala = 1;

                // reset pan
                var tt = GetTranslateTransform(child);
                tt.X = 0.0;
                tt.Y = 0.0;
            }
        }

        /// <summary>
        /// Hace que el elemento hijo se adapte a la zona visible del borde actual
        /// </summary>
        /// <param name="ZonaVisible"></param>
        public void Fit(Size ZonaVisible) {
            // RenderSize is the layout size, which the render transform does not change, so the
            // ratios use the unscaled child.
            double ancho = Child.RenderSize.Width;
            double alto = Child.RenderSize.Height;

            double anchoZonaVisible = ZonaVisible.Width;
            double altoZonaVisible = ZonaVisible.Height;

            double relAncho = anchoZonaVisible / ancho;
            double relAlto = altoZonaVisible / alto;

            // The smaller ratio fits both sides: a 400x200 child in 800x800 gives relAncho 2 and
            // relAlto 4, so Escala 2; a zero child side gives an infinite ratio, clamped to
            // EscalaMax.
            CambioEscalaInterno = true;
            if (relAncho < relAlto) {                
                Escala = relAncho;
            }
            else{                
                Escala = relAlto;                
            }                    

            // Called explicitly because the flag kept the setter from applying the scale; its
            // translate is overwritten below.
            AjustaEscala();

            var tt = GetTranslateTransform(child);
            // Centres with the clamped Escala: for the example, X = (800-800)/2 = 0 and Y =
            // (800-400)/2 = 200.
            double desplazamientoX = (anchoZonaVisible-ancho*Escala)/2;
            double desplazamientoY = (altoZonaVisible-alto*Escala)/2;
            
            tt.X = desplazamientoX;
            tt.Y = desplazamientoY;
        }

        /// <summary>
        /// Modifica el Zoom en función de la posición del cursor
        /// </summary>
        /// <param name="Relativo">Posición relativa del cursor con respecto al control</param>
        ///
        private void AjustaEscala(Point Relativo)
        {
            double x = 0.0;
            double y = 0.0;

            if (child != null) {
                var st = GetScaleTransform(child);
                var tt = GetTranslateTransform(child);

                // Screen position of Relativo under the old scale, kept fixed by the new
                // translate: Relativo (100,50), scale 1 and translate 0 give x 100; at 1.2, tt.X =
                // 100-120 = -20.
                x = Relativo.X * st.ScaleX + tt.X;
                y = Relativo.Y * st.ScaleY + tt.Y;

                // Ajusta la escala
                st.ScaleX = Escala;
                st.ScaleY = Escala;
                
                // y ajusta hacia dónde nos desplazamos
                tt.X = x-Relativo.X*st.ScaleX;
                tt.Y = y-Relativo.Y*st.ScaleY;
            }
        }

        private void AjustaEscala() {
            // Calcula el centro de escalado
            if (child != null) {
                Point Relativo;
                Relativo = new Point();
                // Toma el centro real del objeto
                child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Relativo.X = child.DesiredSize.Width / 2;
                Relativo.Y = child.DesiredSize.Height / 2;
                AjustaEscala(Relativo);                
            }
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e) {
            // The flag stops a centre zoom so zoom happens only about the cursor, read in the
            // child's untransformed coordinates; at a bound the translate stays put.
            CambioEscalaInterno = true;
            Escala += e.Delta > 0 ? PasoZoom : -PasoZoom;
            AjustaEscala(e.GetPosition(child));
        }

        private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (child != null) {
                var tt = GetTranslateTransform(child);
                // Start is read relative to the Border, so it does not move with the child;
                // capture keeps moves arriving outside the child.
                start = e.GetPosition(this);
                origin = new Point(tt.X, tt.Y);
                this.Cursor = Cursors.Hand;
                child.CaptureMouse();
            }
        }

        private void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (child != null && child.IsMouseCaptured) {
                child.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
            }
        }

        private void child_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            Reset();
        }

        void child_MouseMove(object sender, MouseEventArgs e) {
            if (child != null) {
                if (child.IsMouseCaptured) {
                    var tt = GetTranslateTransform(child);
                    Vector v = start - e.GetPosition(this);
                    // Translate is the saved origin plus the cursor's travel: start (10,10), now
                    // (30,15), origin (0,0) gives (20,5).
                    tt.X = origin.X - v.X;
                    tt.Y = origin.Y - v.Y;
                }
            }
        }

        UIElement child = null;
        Point origin;
        Point start;
        /// <summary>
        /// One-shot flag read and cleared by the Escala setter; raise it just before an internal
        /// set.
        /// </summary>
        bool CambioEscalaInterno = false;
    }
}
