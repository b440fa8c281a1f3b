using System.Diagnostics;

namespace ZALREBEX.Equipo.Config.UCI
{
    /// <summary>
    /// Línea "option nombre 'valor'" de una sección UCI. Cambiar el valor marca el cambio de datos
    /// </summary>
    [DebuggerDisplay("{Name}={Value}")]
    public class UCI_Option : DeteccionCambioDatosBase
    {
        private string mValue;

        public string Name { get; set; }

        public string Value
        {
            get { return mValue; }
            set
            {
                if (mValue != value)
                {
                    mValue = value;
                    SetDatosCambiados();
                }
            }
        }
    }
}
