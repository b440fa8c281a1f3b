/*
 * Edits a station's name and URL on private copies and writes them to the Radio only in
 * GuardaDatos; IDataErrorInfo checks the name against a length of 50 and its characters, and
 * checks the URL.
 */
using System.ComponentModel;

using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo de edición de una emisora: nombre y URI; al aceptar se copian a la emisora
    /// </summary>
    public class DialogoConfigRadioViewModel : DialogoConfigBaseViewModel, IDataErrorInfo
    {
        public override string LogId { get; } = "DiagCfgRadio";

        public Radio Radio { get; }

        private string mNombre;
        public string Nombre
        {
            get => mNombre;
            // Only a real change marks the dialog changed; the constructor writes the fields
            // directly, so opening the dialog does not.
            set { if (mNombre != value) { mNombre = value; DatosCambiados = true; NotifyPropertyChanged(nameof(Nombre)); } }
        }

        private string mURL;
        public string URL
        {
            get => mURL;
            set { if (mURL != value) { mURL = value; DatosCambiados = true; NotifyPropertyChanged(nameof(URL)); } }
        }

        public DialogoConfigRadioViewModel(Radio Radio)
        {
            this.Radio = Radio;
            mNombre = Radio.Nombre;
            mURL = Radio.URL;
            Inicializado = true;
        }

        public override void GuardaDatos()
        {
            Radio.Nombre = Nombre;
            Radio.URL = URL;
        }

        public string Error => Validacion.ValidaLongitudYCaracteres(Nombre, 50, false) + Validacion.ValidaURL(URL);

        public string this[string NombrePropiedad]
        {
            get
            {
                // Each per-field check also refreshes the dialog-wide error flag from both checks
                // together.
                HayErroresEnDialogo = !string.IsNullOrEmpty(Error);
                return NombrePropiedad == nameof(Nombre) ? Validacion.ValidaLongitudYCaracteres(Nombre, 50, false)
                    : NombrePropiedad == nameof(URL) ? Validacion.ValidaURL(URL) : "";
            }
        }
    }
}
