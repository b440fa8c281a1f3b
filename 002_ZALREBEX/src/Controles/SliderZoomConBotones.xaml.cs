/*
 * Keeps a ValorZoom dependency property in step with an inner zoom slider, sldZoom, and also
 * exposes label, tooltip and visibility settings plus fit and reset commands. A value set on
 * ValorZoom flows down to sldZoom through the ValorZoomChanged callback. SldZoom_ValorCambiado
 * copies the inner value back up whenever the two differ. The zoom limits have no storage here and
 * are forwarded to sldZoom.
 */
using ZALREBEX.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Controles
{
    /// <summary>
    /// Lógica de interacción para SliderZoomConBotones.xaml
    /// </summary>
    public partial class SliderZoomConBotones : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The label and button settings are plain fields that raise PropertyChanged on every set,
        /// even when the new value equals the old one.
        /// </summary>
        public string TextoEtiqueta
        {
            get { return mTextoEtiqueta; }
            set { mTextoEtiqueta = value; NotifyPropertyChanged(); }
        }

        public bool EtiquetaVisible
        {
            get { return mEtiquetaVisible; }
            set { mEtiquetaVisible = value; NotifyPropertyChanged(); }
        }

        public string ToolTipBotonFit
        {
            get { return mToolTipBotonfit; }
            set { mToolTipBotonfit = value; NotifyPropertyChanged(); }
        }

        public bool BotonFitVisible
        {
            get { return mBotonFitVisible; }
            set { mBotonFitVisible = value; NotifyPropertyChanged(); }
        }

        public string ToolTipBotonReset
        {
            get { return mToolTipBotonReset; }
            set { mToolTipBotonReset = value; NotifyPropertyChanged(); }
        }

        public bool BotonResetVisible
        {
            get { return mBotonResetVisible; }
            set { mBotonResetVisible = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The default of 1.0 is the same value that ZoomReset restores. WPF runs the change
        /// callback only when the stored value actually changes.
        /// </summary>
        public static DependencyProperty ValorZoomProperty =
            DependencyProperty.Register("ValorZoom", typeof(double), typeof(SliderZoomConBotones),
            new PropertyMetadata(1.0d, ValorZoomChanged));

        public double ValorZoom
        {
            get { return (double)GetValue(ValorZoomProperty); }
            // ValorCambiado is raised only when code goes through this wrapper, and it fires on
            // every such set. Bindings call SetValue directly, so they skip this event.
            set { SetValue(ValorZoomProperty, value); ValorCambiado?.Invoke(this, EventArgs.Empty); }
        }

        private static void ValorZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderZoomConBotones myself = (SliderZoomConBotones)d;
            // Pushing the new value down to the inner slider is the downward half of the sync.
            myself.sldZoom.ValorZoom = (double)e.NewValue;
        }

        /// <summary>
        /// The limits are read from and written to sldZoom, so they always report what the inner
        /// slider holds.
        /// </summary>
        public double ZoomMin
        {
            get { return sldZoom.ZoomMin; }
            set { sldZoom.ZoomMin = value; NotifyPropertyChanged(); }
        }

        public double ZoomMax
        {
            get { return sldZoom.ZoomMax; }
            set { sldZoom.ZoomMax = value; NotifyPropertyChanged(); }
        }
        bool CambioValorInterno;

        public static readonly DependencyProperty mZoomFit =
            DependencyProperty.Register("ZoomFit", typeof(ICommand), typeof(SliderZoomConBotones));

        public ICommand ZoomFit
        {
            get { return (ICommand)GetValue(mZoomFit); }
            set { SetValue(mZoomFit, value); }

        }

        public static readonly DependencyProperty mZoomReset =
            DependencyProperty.Register("ZoomReset", typeof(RelayCommand), typeof(SliderZoomConBotones));

        public RelayCommand ZoomReset
        {
            get { return (RelayCommand)GetValue(mZoomReset); }
            set { SetValue(mZoomReset, value); }

        }

        public event EventHandler ValorCambiado;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



        private string mTextoEtiqueta = "";
        private bool mEtiquetaVisible=true;
        private string mToolTipBotonfit = "";
        private bool mBotonFitVisible=true;
        private string mToolTipBotonReset = "";
        private bool mBotonResetVisible=true;

        public SliderZoomConBotones()
        {
            InitializeComponent();
            // Reset uses the CLR setter, so ValorCambiado fires. If the zoom was not already 1,
            // ValorZoomChanged also moves the inner slider.
            ZoomReset = new RelayCommand((o) => { this.ValorZoom = 1; });
            ZoomFit = new RelayCommand((o) => { throw new Exception("No se ha asignado el comando al botón de encajar en pantalla."); });
            

        }

        private void SldZoom_ValorCambiado(object sender, EventArgs e)
        {
            // The check stops an echo. After ValorZoomChanged pushes 2.0 into sldZoom, it reports
            // back 2.0, the values match, and nothing is set again.
            if (ValorZoom != sldZoom.ValorZoom)
            {
                CambioValorInterno = true;
                ValorZoom = sldZoom.ValorZoom;
                CambioValorInterno = false;
            }
        }
    }
}
