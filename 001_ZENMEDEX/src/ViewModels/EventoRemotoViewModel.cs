/*
 * Holds one remote event's number, button text, confirmation flag and sending state. Each setter
 * raises a notification only when the value actually changes.
 */
using ZALREBEX;

namespace ZENMEDEX.ViewModels
{
    public class EventoRemotoViewModel : NotifyPropertyChangedBase
    {
        private string mTextoBoton;
        private bool mEnviando;
        /// <summary>
        /// New events require confirmation unless this is set to false.
        /// </summary>
        private bool mConfirmar = true;

        public int NumEvento { get; set; }
        /// <summary>
        /// Usado is derived from TextoBoton rather than stored, so the TextoBoton setter also
        /// raises the notification for Usado.
        /// </summary>
        public bool Usado { get => !string.IsNullOrEmpty(TextoBoton); }
        public string TextoBoton
        {
            get => mTextoBoton;
            set
            {
                if (mTextoBoton != value)
                {
                    mTextoBoton = value;
                    NotifyPropertyChanged(nameof(TextoBoton));
                    NotifyPropertyChanged(nameof(Usado));
                }
            }
        }
        public bool Confirmar
        {
            get => mConfirmar;
            set
            {
                if (mConfirmar != value)
                {
                    mConfirmar = value;
                    NotifyPropertyChanged(nameof(Confirmar));
                }
            }
        }
        public bool Enviando
        {
            get => mEnviando;
            set
            {
                if (mEnviando != value)
                {
                    mEnviando = value;
                    NotifyPropertyChanged(nameof(Enviando));
                }
            }
        }
    }
}
