using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALREBEX
{
    /// <summary>
    /// Base de los objetos que avisan a la vista de sus cambios de propiedades.
    /// NotifyPropertyChanged es público para que otro objeto pueda pedir el refresco (con "" se refrescan todas);
    /// sin argumento avisa de la propiedad desde la que se llama.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] string NombrePropiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(NombrePropiedad));
        }
    }
}
