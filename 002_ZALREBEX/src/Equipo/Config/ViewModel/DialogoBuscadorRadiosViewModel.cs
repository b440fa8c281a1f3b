using System.Collections.ObjectModel;
using System.ComponentModel;

using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del buscador de emisoras. El directorio de emisoras en el que buscaba no está en el código,
    /// así que la lista queda vacía (ver README)
    /// </summary>
    public class DialogoBuscadorRadiosViewModel : DialogoConfigBaseViewModel
    {
        public override string LogId { get; } = "DiagBuscadorRadios";

        public ObservableCollection<Radio> Emisoras { get; } = new ObservableCollection<Radio>();

        public Radio EmisoraSeleccionada { get; set; }

        public void Custom_View_Closing(object sender, CancelEventArgs e)
        {
            View_Closing(sender, e);
        }
    }
}
