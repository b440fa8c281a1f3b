using System.Collections.ObjectModel;
using System.Diagnostics;

namespace ZALREBEX.Equipo.Config.UCI
{
    /// <summary>
    /// Valores de las líneas "list nombre 'valor'" de una sección UCI. Añadir o quitar valores marca el cambio de datos
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class UCI_List : DeteccionCambioDatosBase
    {
        public string Name { get; set; }

        public ObservableCollection<string> Values { get; } = new ObservableCollection<string>();

        public UCI_List()
        {
            Values.CollectionChanged += (s, e) => SetDatosCambiados();
        }
    }
}
