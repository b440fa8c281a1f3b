/*
 * Maps a slider position to a zoom factor and back, shows it as a percentage and raises
 * PropertyChanged and ValorCambiado on each change. Position 0.5 stands for 100%: below it the
 * zoom rises linearly from ZoomMin, above it quadratically up to ZoomMax. The CambioInterno flag
 * keeps slider-driven changes from being written back into the slider.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALREBEX.Controles
{
	/// <summary>
	/// Lógica de interacción para SliderZoom.xaml
	/// </summary>
	public partial class SliderZoom : UserControl, INotifyPropertyChanged
    {
        private bool CambioInterno = false;
        public double ValorZoom
        {
            get { return mValorZoom; }
            // Equal values are ignored; a value set from outside moves the slider before
            // notifying.
            set { if (value != mValorZoom) { mValorZoom = value; if (!CambioInterno) { ActualizaSlider(); } NotifyPropertyChanged(); ValorCambiado?.Invoke(this,EventArgs.Empty); } }
        }
        public double ZoomMax { get; set; } = 4;
        public double ZoomMin { get; set; } = 0.1;
        public Brush Fondo { get { return grContenedor.Background; } set { grContenedor.Background = value; } }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler ValorCambiado;
        private double mValorZoom = 1;

        public SliderZoom()
		{
			InitializeComponent();
		}

        private void SldValor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double NuevoValor = 1;
            // Positions between 0.48 and 0.52 snap to 0.5 so exactly 100% is easy to reach; a zoom
            // set near 1, such as 1.001, ends up as exactly 1.
            if (SldValor.Value > 0.48 && SldValor.Value < 0.52)
                SldValor.Value = 0.5;
            if (SldValor.Value <= 0.5)
            {
                NuevoValor = ZoomMin + ((SldValor.Value - SldValor.Minimum) / (0.5 - SldValor.Minimum)) * (1 - ZoomMin);
            }
            else
            {
                // With ZoomMax 4, position 0.75 gives 1 + 0.0625 × 3 / 0.25 = 1.75.
                NuevoValor = 1 + Math.Pow(SldValor.Value - 0.5, 2) * (ZoomMax - 1) / 0.25;
            }
            // Without the flag the setter would call ActualizaSlider and push the computed value
            // back into the slider.
            CambioInterno = true;
            ValorZoom = NuevoValor;
            CambioInterno = false;
            if (lblValor != null)
                lblValor.Content = NuevoValor.ToString("0%");
        }
        /// <summary>
        /// Inverse of the slider mapping; it needs ZoomMin below 1 and ZoomMax above 1. Zoom 1.75
        /// with ZoomMax 4 gives 0.5 + √(0.75 × 0.25 / 3) = 0.75.
        /// </summary>
        void ActualizaSlider()
        {
            double NuevoValor = 0.5;
            if(mValorZoom<=1)
                NuevoValor = SldValor.Minimum + (mValorZoom - ZoomMin) / (1 - ZoomMin) * (0.5 - SldValor.Minimum);
            else
                NuevoValor = 0.5 +Math.Sqrt((mValorZoom - 1) *0.25 / (ZoomMax-1));

            SldValor.Value = NuevoValor;
            lblValor.Content = mValorZoom.ToString("0%");
        }

        private void BtnMenos_Click(object sender, RoutedEventArgs e)
        {
            // Steps down by SmallChange, clamping at Minimum; the ValueChanged handler then
            // updates the zoom.
            if(SldValor.Value>=SldValor.Minimum+SldValor.SmallChange)
            {
                SldValor.Value -= SldValor.SmallChange;
            }
            else
            {
                SldValor.Value = SldValor.Minimum;
            }
        }

        private void BtnMas_Click(object sender, RoutedEventArgs e)
        {
            if (SldValor.Value <= SldValor.Maximum-SldValor.SmallChange)
            {
                SldValor.Value += SldValor.SmallChange;
            }
            else
            {
                SldValor.Value = SldValor.Maximum;
            }
        }
    }
}
