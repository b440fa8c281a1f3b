using System.Windows.Controls;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Página de fecha, hora y NTP de los diálogos de configuración de equipo
    /// </summary>
    public partial class SistemaEquipo : UserControl
    {
        public SistemaEquipo()
        {
            InitializeComponent();
        }
    }
}
