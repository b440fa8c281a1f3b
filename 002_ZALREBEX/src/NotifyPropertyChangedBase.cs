using System.ComponentModel;

namespace ZALREBEX
{
    /// <summary>
    /// Base de los objetos que avisan a la vista de sus cambios de propiedades.
    /// NotifyPropertyChanged es público para que otro objeto pueda pedir el refresco (con "" se refrescan todas).
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string NombrePropiedad)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(NombrePropiedad));
        }
    }
}
