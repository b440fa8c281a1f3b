/*
 * View model for one volume control, kept in step with a GestorVolumen. It copies the gestor's
 * translated name and value when built, and listens to its ValorCambiado event so later changes
 * reach Valor. The command sends a new value through the gestor asynchronously. ColorFondo is
 * derived from General and Activo, and it is announced whenever either of them changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALREBEX.Commands;
using ZALREBEX.Avisos;
using ZALREBEX.Properties;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo
{
    public class VolumenViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Static, so one brush of each colour is shared by all instances.
        /// </summary>
        private static SolidColorBrush ColorFondoActivo = new SolidColorBrush(Color.FromRgb(180, 185, 199));
        private static SolidColorBrush ColorFondoInactivo = new SolidColorBrush(Colors.LightGray);
        private static SolidColorBrush ColorFondoGeneral = new SolidColorBrush(Colors.DarkGray);
        public GestorVolumen Gestor { get; set; }


        private string mNombre = "";
        public string Nombre
        {
            get { return mNombre; }
            set
            {
                if (mNombre != value)
                {
                    mNombre = value;
                    this.NotifyPropertyChanged("Nombre");
                }
            }
        }
        private decimal mValor;
        public decimal Valor
        {
            get { return mValor; }
            set
            {
                if (mValor != value)
                {
                    mValor= value;
                    this.NotifyPropertyChanged("Valor");
                }
            }
        }
        private bool mActivo = false;
        public bool Activo
        {
            get { return mActivo; }
            set
            {
                if (mActivo != value)
                {
                    mActivo = value;
                    this.NotifyPropertyChanged("Activo");
                    // ColorFondo has no setter of its own, so the binding only refreshes it
                    // through this extra notification.
                    this.NotifyPropertyChanged("ColorFondo");
                }
            }
        }

        private bool mGeneral = false;
        public bool General
        {
            get { return mGeneral; }
            set
            {
                if (mGeneral != value)
                {
                    mGeneral = value;
                    this.NotifyPropertyChanged("General");
                    this.NotifyPropertyChanged("ColorFondo");
                }
            }
        }

        public SolidColorBrush ColorFondo
        {
            get
            {
                // General takes precedence: a general control is dark grey even when it is also
                // active.
                if (General) return ColorFondoGeneral;
                else if (Activo) return ColorFondoActivo;
                else return ColorFondoInactivo;
            }
        }


        private RelayCommand<int> mCmdCambiarVolumen = null;
        public RelayCommand<int> CmdCambiarVolumen
        {
            get
            {
                // Created lazily on first access. The lambda discards the Task, so any failure
                // must be handled inside CambiaValorAsync.
                if (mCmdCambiarVolumen == null) mCmdCambiarVolumen = new RelayCommand<int>((int v) => { this.CambiaValorAsync(v); });
                return mCmdCambiarVolumen;
            }
        }

        private bool mEsperandoACK = false;
        public bool EsperandoACK
        {
            get
            {
                return mEsperandoACK;
            }
            set
            {
                if (mEsperandoACK != value)
                {
                    mEsperandoACK = value;
                    this.NotifyPropertyChanged("EsperandoACK");
                }
            }
        }

        /// <summary>
        /// Leaves Gestor null and subscribes to no event; Gestor must be assigned before the
        /// command is used.
        /// </summary>
        public VolumenViewModel() { }

        public VolumenViewModel(GestorVolumen Gestor)
        {
            this.Gestor = Gestor;
            this.Nombre = Gestor.NombreTraducido;
            this.Valor = Gestor.Valor;
            Gestor.ValorCambiado += Gestor_ValorCambiado;
        }

        private async System.Threading.Tasks.Task CambiaValorAsync(int NuevoValor)
        {
            try
            {
                // The second argument is passed as true. EsperandoACK is cleared only when the
                // gestor reports success, and a false result leaves it as it was.
                if (await this.Gestor.ActualizaValorAsync(NuevoValor, true)) this.EsperandoACK = false;
            }
            catch (Exception e) { Logger.Log(this, NivelesLog.Error, "Error inesperado: " + e.Message, "CambiaValorAsync"); }
        }

        private void Gestor_ValorCambiado(GestorVolumen sender, int NuevoValor, bool DesdeUI)
        {
            // The int becomes a decimal. DesdeUI is not looked at, and the setter's equality check
            // skips the notification when the value has not changed.
            this.Valor = NuevoValor;
        }
    }
}
