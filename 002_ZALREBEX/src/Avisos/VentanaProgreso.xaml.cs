/*
 * Shows a progress or countdown window whose content comes from an AvisadorProgeso set as its
 * DataContext. When SegundosEspera is above zero, MuestraAsync opens the window modally, and a
 * timed loop updates the percentage, the remaining seconds and the text on each tick before
 * closing it. Otherwise the window opens modeless, and the caller changes its text with
 * CambiaTexto and ends it with Close. Mensaje is a format string whose {0} receives the remaining
 * seconds, formatted with FormatoMuestraTiempo.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace ZALREBEX.Avisos
{
    /// <summary>
    /// Interaction logic for VentanaProgreso.xaml
    /// </summary>
    internal partial class VentanaProgreso : Window
    {
        public VentanaProgreso()
        {
            InitializeComponent();
        }
    }
    public class AvisadorProgeso : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        /// <summary>
        /// Tick length in milliseconds. It divides SegundosEspera * 1000 to give the number of
        /// steps, so it must not be zero.
        /// </summary>
        public int TiempoRefresco { get; set; } = 1000;
        public string FormatoMuestraTiempo { get; set; } = "0";

        public string Mensaje { get; set; } = "";
        public Window VentanaPadre { get; set; }


        string mTituloVentana = "ZALREBEX";
        public string TituloVentana
        {
            get { return mTituloVentana; }
            set {
                if (mTituloVentana != value)
                {
                    mTituloVentana = value;
                    NotifyPropertyChanged();
                }
            }
        }

        string mTextoAMostrar = "";
        public string TextoAMostrar
        {
            get { return mTextoAMostrar; }
            set {
                if (mTextoAMostrar != value)
                {
                    mTextoAMostrar = value;
                    NotifyPropertyChanged();
                }
            }
        }

        double mSegundosRestantes;
        public double SegundosRestantes
        {
            get { return mSegundosRestantes; }
            private set {
                if (mSegundosRestantes != value)
                {
                    mSegundosRestantes = value;
                    NotifyPropertyChanged();
                }
            }
        }

        double mPorcentaje;
        public double PorcentajePasado
        {
            get { return mPorcentaje; }
            set {
                if (mPorcentaje != value)
                {
                    mPorcentaje = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A value of zero or less means no countdown: the window opens modeless and the progress
        /// bar is collapsed.
        /// </summary>
        int mSegundosEspera = -1;
        public int SegundosEspera
        {
            get { return mSegundosEspera; }
            set {
                if (mSegundosEspera!=value)
                {
                    mSegundosEspera = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("VisibilidadBarraProgreso");
                }
            }
        }

        /// <summary>
        /// Derived from SegundosEspera, whose setter also raises the change for this property.
        /// </summary>
        public Visibility VisibilidadBarraProgreso
        {
            get
            {
                if (SegundosEspera <= 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Ventana is set by the Muestra methods; calling Close before either of them finds it
        /// null.
        /// </summary>
        VentanaProgreso Ventana;
        int TotalPasos;
        int Pasos;

        public AvisadorProgeso()
        {
        }
        public AvisadorProgeso(string TituloVentana, string Mensaje, int SegundosEspera = -1)
        {
            this.TituloVentana = TituloVentana;
            this.SegundosEspera = SegundosEspera;
            this.Mensaje = Mensaje;
        }
        public AvisadorProgeso(Window Padre, string TituloVentana,  string Mensaje, int SegundosEspera = -1)
        {
            VentanaPadre = Padre;
            this.TituloVentana = TituloVentana;
            this.SegundosEspera = SegundosEspera;
            this.Mensaje = Mensaje;
        }
        public AvisadorProgeso(Window Padre, string Mensaje, int SegundosEspera = -1)
        {
            this.VentanaPadre = Padre;
            this.TituloVentana = Avisador.NombreAplicacion;
            this.SegundosEspera = SegundosEspera;
            this.Mensaje = Mensaje;
        }

        public async Task MuestraAsync()
        {
            Ventana = new VentanaProgreso();
            Ventana.DataContext = this;
            // An owner that is not yet loaded is not used; the window is centered on the screen
            // instead.
            if (VentanaPadre != null && VentanaPadre.IsLoaded)
                Ventana.Owner = VentanaPadre;
            else
                Ventana.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Before the countdown runs, SegundosRestantes still holds its last value, which is 0
            // on first use, so the first text shows that value.
            TextoAMostrar = string.Format(Mensaje, SegundosRestantes.ToString(FormatoMuestraTiempo));
            if (SegundosEspera>0)
            {
                // Integer division truncates: 5 s at 1000 ms gives 5 steps, and 3 s at 700 ms
                // gives 3000 / 700 = 4.
                TotalPasos = (SegundosEspera * 1000) / TiempoRefresco;
                Pasos = 0;
                // The loop starts before ShowDialog because ShowDialog blocks until the window
                // closes. The loop's continuations run on this UI thread inside the dialog's
                // message loop, and the loop's final Close is what lets ShowDialog return.
                Task t=TareaEsperaAsync();
                Ventana.ShowDialog();
                await t;
            } else
            {
                Ventana.Show();
            }
        }
        public void MuestraSinEspera()
        {
            Ventana = new VentanaProgreso();
            Ventana.DataContext = this;
            if (VentanaPadre != null && VentanaPadre.IsLoaded)
                Ventana.Owner = VentanaPadre;
            else
                Ventana.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            TextoAMostrar = string.Format(Mensaje, SegundosRestantes.ToString(FormatoMuestraTiempo));
            Ventana.Show();
        }

        public void CambiaTexto(string NuevoTexto)
        {
            TextoAMostrar = NuevoTexto;
        }

        public void Close()
        {
            Ventana.Close();
        }

        private async Task TareaEsperaAsync()
        {
            // For 5 steps of 1000 ms, the loop shows 0, 20, 40, 60 and 80 percent with 5, 4, 3, 2
            // and 1 seconds left. The window closes after the last delay without ever showing 100.
            while (Pasos<TotalPasos)
            {
                PorcentajePasado = 100.0d * ((1.0d*Pasos) / TotalPasos);
                SegundosRestantes = SegundosEspera-(Pasos*(TiempoRefresco/ 1000.0d));
                TextoAMostrar = string.Format(Mensaje, SegundosRestantes.ToString(FormatoMuestraTiempo));
                await Task.Delay(TiempoRefresco);
                Pasos++;
            }
            Ventana.Close();
        }

    }
}
