using System;

namespace ZALREBEX
{
    /// <summary>
    /// Base for data objects that must tell their owner once that their settings were modified.
    /// </summary>
    public abstract class DeteccionCambioDatosBase
    {
        public bool DatosCambiados
        {
            get 
            {
                return mDatosCambiados;
            }
            private set
            {
                if (mDatosCambiados != value)
                {
                    mDatosCambiados = value;
                }
                // The event fires only on the first change after construction or after
                // ClearDatosCambiados; later SetDatosCambiados calls stay silent.
                if (!DatosCambiadosNotificados)
                {
                    if (value)
                    {
                        // Vierne aquí si hemos invocado a SetDatosCambiados por primera vez, es decir, la primera vez que se han modificado nuestros datos
                        // ¡¡Modificación: Avisar de que nuestros datos han cambiado!!
                        OnDatosCambiados?.Invoke(this, EventArgs.Empty);
                        // Set after invoking, so a handler that throws leaves the flag unset and
                        // the next change raises the event again.
                        DatosCambiadosNotificados = true;
                    }
                }
            }
        }

		private bool mDatosCambiados;
		private bool DatosCambiadosNotificados = false; // False si esta instancia de DB no ha notificado que sus datos han cambiado y True si ya lo ha notificado

        public event EventHandler OnDatosCambiados;

		public void SetDatosCambiados() 
        {
			DatosCambiados = true;
        }

		public void ClearDatosCambiados()
		{
			DatosCambiados = false;
			// Resetting this flag rearms the one-shot notification for the next change.
			DatosCambiadosNotificados = false;
		}
	}
}
