/*
 * A volume slider control whose user changes wait for an acknowledgement before the control
 * accepts new input. A user move on the slider (ValorCursor) raises OnValorCambiado and runs
 * CmdCambioValorUsuario, then sets EsperandoACK, which disables the control, shows the wait cursor
 * and starts a timer. Valor, bound two-way, carries the applied value back. A new Valor updates
 * ValorCursor only when it was not caused by the user and no acknowledgement is pending. If the
 * timer fires first, the cursor returns to its previous position. The flags CambioValorUsuario and
 * CambioValorAplicacion keep these programmatic writes from being sent back out as user changes.
 */
using ZALREBEX.Commands;
using ZALREBEX.Log;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZALREBEX.Controles
{
    /// <summary>
    /// Lógica de interacción para ControlVolumen.xaml
    /// </summary>
    public partial class ControlVolumen : UserControl
    {
        public Orientation Orientacion
        {
            get { return (Orientation)GetValue(OrientacionProperty); }
            set { SetValue(OrientacionProperty, value); }
        }
        /// <summary>
        /// Changing the orientation invalidates measure, arrange and render of this control and of
        /// its parent.
        /// </summary>
        public static readonly DependencyProperty OrientacionProperty =
            DependencyProperty.Register("Orientacion", typeof(Orientation), typeof(ControlVolumen),
                new FrameworkPropertyMetadata(System.Windows.Controls.Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public SolidColorBrush ColorFondo
        {
            get { return (SolidColorBrush)GetValue(ColorFondoProperty); }
            set { SetValue(ColorFondoProperty, value); }
        }
        public static readonly DependencyProperty ColorFondoProperty =
           DependencyProperty.Register("ColorFondo", typeof(SolidColorBrush), typeof(ControlVolumen), new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        public String TextoEtiqueta
        {
            get { return (String)GetValue(TextoEtiquetaProperty); }
            set { SetValue(TextoEtiquetaProperty, value); }
        }
        private static readonly DependencyProperty TextoEtiquetaProperty =
            DependencyProperty.Register("TextoEtiqueta", typeof(string), typeof(ControlVolumen),
                new FrameworkPropertyMetadata("(Etiqueta)"));

        public int Valor
        {
            get { return (int)GetValue(ValorProperty); }
            set { SetValue(ValorProperty, value); }
        }
        /// <summary>
        /// Every change, including the clamping writes in ActualizaValor, passes through
        /// ValorChanged.
        /// </summary>
        public static readonly DependencyProperty ValorProperty =
            DependencyProperty.Register("Valor", typeof(int), typeof(ControlVolumen),
            new FrameworkPropertyMetadata((int)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
              new PropertyChangedCallback(ValorChanged)));
        private static void ValorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlVolumen).ActualizaValor((int)e.NewValue);
        }

        public int ValorMaximo
        {
            get { return (int)GetValue(ValorMaximoProperty); }
            set { SetValue(ValorMaximoProperty, value); }
        }
        public static readonly DependencyProperty ValorMaximoProperty =
            DependencyProperty.Register("ValorMaximo", typeof(int), typeof(ControlVolumen), new PropertyMetadata((int)100));

        public int ValorMinimo
        {
            get { return (int)GetValue(ValorMinimoProperty); }
            set { SetValue(ValorMinimoProperty, value); }
        }
        public static readonly DependencyProperty ValorMinimoProperty =
            DependencyProperty.Register("ValorMinimo", typeof(int), typeof(ControlVolumen), new PropertyMetadata((int)0));

        public bool EsperandoACK
        {
            get { return (bool)GetValue(EsperandoAckProperty); }
            set { SetValue(EsperandoAckProperty, value); }
        }
        public static readonly DependencyProperty EsperandoAckProperty =
            DependencyProperty.Register("EsperandoACK", typeof(bool), typeof(ControlVolumen),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(EsperandoAckChanged)));
        /// <summary>
        /// Setting the property to false from outside ends the wait early, before the timer fires.
        /// </summary>
        private static void EsperandoAckChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlVolumen).ProcesaCambioEsperandoAck((bool)e.NewValue);
        }
        public int TimeOutRespuesta
        {
            get { return (int)GetValue(TimeOutRespuestaProperty); }
            set { SetValue(TimeOutRespuestaProperty, value); }
        }
        /// <summary>
        /// Read as seconds by TimeSpan.FromSeconds in the constructor.
        /// </summary>
        public static readonly DependencyProperty TimeOutRespuestaProperty =
            DependencyProperty.Register("TimeOutRespuesta", typeof(int), typeof(ControlVolumen), new PropertyMetadata((int)10));

        public event EventHandler OnValorCambiado;

        public RelayCommand<int> CmdCambioValorUsuario
        {
            get { return (RelayCommand<int>)GetValue(CmdCambioValorUsuarioProperty); }
            set { SetValue(CmdCambioValorUsuarioProperty, value); }
        }

        public static readonly DependencyProperty CmdCambioValorUsuarioProperty =
            DependencyProperty.Register("CmdCambioValorUsuario", typeof(ICommand), typeof(ControlVolumen),new PropertyMetadata(null));

        /// <summary>
        /// Slider position, kept apart from Valor so that a user move is not treated as the applied
        /// value until it comes back through Valor.
        /// </summary>
        private int ValorCursor
        {
            get { return (int)GetValue(ValorCursorProperty); }
            set { SetValue(ValorCursorProperty, value); }
        }
        private static readonly DependencyProperty ValorCursorProperty =
            DependencyProperty.Register("ValorCursor", typeof(int), typeof(ControlVolumen), new PropertyMetadata((int)0));

        private DispatcherTimer TimerEsperaACK;
        /// <summary>
        /// True between DragStarted and DragCompleted, so that a drag is reported once, on release.
        /// </summary>
        private bool MoviendoCursor = false;
        private bool CambioValorUsuario = false;
        private bool CambioValorAplicacion = false;
        /// <summary>
        /// Cursor position to restore if the acknowledgement times out.
        /// </summary>
        private int ValorCursorAnterior;
        public ControlVolumen()
        {
            InitializeComponent();
            TimerEsperaACK = new DispatcherTimer();
            // The interval is taken from TimeOutRespuesta only here, so it uses the value the
            // property has at construction (10 by default).
            TimerEsperaACK.Interval = TimeSpan.FromSeconds(TimeOutRespuesta);
            TimerEsperaACK.Tick += TimerEsperaACK_Tick;
        }
        /// <summary>
        /// Clamps out-of-range values by writing Valor again, which re-enters this method with a
        /// value in range. With ValorMaximo 100, a value of 120 logs a warning, sets Valor to 100,
        /// and the nested call then takes the else branch.
        /// </summary>
        private void ActualizaValor(int NuevoValor)
        {
            if(NuevoValor > ValorMaximo)
            {
                LanzaOnLog(NivelesLog.Warning, String.Format("Valor de volumen ({0}) por encima del límite superior ({1})", 
                            NuevoValor, ValorMaximo));
                this.Valor = ValorMaximo;
            }
            else if (NuevoValor < ValorMinimo)
            {
                LanzaOnLog(NivelesLog.Warning, String.Format("Valor de volumen ({0}) por debajo del límite inferior ({1})", 
                            NuevoValor, ValorMinimo));
                this.Valor = ValorMinimo;
            }
            else
            {
                // A Valor that follows a user move leaves the cursor where the user put it. While
                // an acknowledgement is pending, incoming values are also not shown.
                if (!CambioValorUsuario)
                {
                    if (!EsperandoACK)
                    {
                        // Raised around the write so that the slider events it triggers skip
                        // ProcesaCambioValorSlider.
                        CambioValorAplicacion = true;
                        ValorCursor = Valor;
                        CambioValorAplicacion = false;
                    }
                }
                // Consumes the user-change mark, so only the first Valor after a user move is
                // skipped.
                CambioValorUsuario = false;
            }

        }

        private void TimerEsperaACK_Tick(object sender, EventArgs e)
        {
            // Reached only while EsperandoACK is true, because the timer is stopped whenever it
            // turns false.
            LanzaOnLog(NivelesLog.Warning, "Tiempo espera ACK cambio volumen expirado");
            // Clearing this stops the timer, re-enables the control and removes the wait cursor
            // through ProcesaCambioEsperandoAck.
            EsperandoACK = false;
            CambioValorAplicacion = true;
            CambioValorUsuario = false;
            // Restores the position from before the unacknowledged move. The surrounding flag
            // keeps the restore from being sent again.
            ValorCursor = ValorCursorAnterior;
            CambioValorAplicacion = false;
        }

        private void ProcesaCambioEsperandoAck(bool NuevoValor)
        {
            if(NuevoValor)
            {
                // Stop followed by Start restarts the countdown from zero.
                TimerEsperaACK.Stop();
                TimerEsperaACK.Start();
                // OverrideCursor applies to the whole application, not just this control, until it
                // is reset to null.
                Mouse.OverrideCursor = Cursors.Wait;
                this.IsEnabled = false;
            }
            else
            {
                TimerEsperaACK.Stop();
                this.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        private void SliderVolumen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Clicks and keyboard moves are sent immediately. During a drag this is skipped, and
            // DragCompleted sends once.
            if(!MoviendoCursor)
            {
                ValorCursorAnterior = ValorCursor;
                ProcesaCambioValorSlider();
            }
        }

        private void SliderVolumen_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MoviendoCursor = false;
            ProcesaCambioValorSlider();
        }

        private void SliderVolumen_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            MoviendoCursor = true;
            // Saves the position from before the drag so that a timeout can return to it.
            ValorCursorAnterior = ValorCursor;
        }

        private void ProcesaCambioValorSlider()
        {
            // Changes written by the application itself are ignored here. That way, only real user
            // moves start a round trip.
            if (!CambioValorAplicacion)
            {
                CambioValorUsuario = true;
                // Set before the event and the command run, so the control is already locked while
                // they execute.
                EsperandoACK = true;
                if (OnValorCambiado != null)
                {
                    OnValorCambiado(this, EventArgs.Empty);
                }
                if (CmdCambioValorUsuario != null)
                {
                    // Adding 0.5 and truncating rounds to the nearest integer. Because ValorCursor
                    // is already an int, 37 becomes 37.5 and then 37 again.
                    CmdCambioValorUsuario.Execute((int)((double)ValorCursor + 0.5));
                }
            }
        }
        /// <summary>
        /// Rutina privada, que en lugar de usar Debugger.Log hace una petición OnLog
        /// </summary>
        /// <param name="Nivel">Nivel del mensaje</param>
        /// <param name="Mensaje">Texto del mensaje</param>
        private void LanzaOnLog(NivelesLog Nivel, String Mensaje,[CallerMemberName] String Origen = "")
        {
            String FinalOrigen;
            if (String.IsNullOrEmpty(Origen))
            {
                FinalOrigen = Mensaje;
            }
            else
            {
                // Origen is filled by CallerMemberName with the calling method's name, so a clamp
                // warning is logged as "ActualizaValor->Valor de volumen (120) por encima...".
                FinalOrigen = Origen + "->" + Mensaje;
            }
            Logger.Log(this, Nivel, FinalOrigen);
        }
    }
}
