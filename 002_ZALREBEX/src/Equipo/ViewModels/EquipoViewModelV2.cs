using ZALREBEX.Properties;

namespace ZALREBEX.Equipo.ViewModels
{
    /// <summary>
    /// ViewModel de la miniatura de un equipo IP (MiniaturaEquipoV2): el de EquipoViewModel más el aviso de firmware pendiente de actualizar
    /// </summary>
    public class EquipoViewModelV2 : EquipoViewModel
    {
        private bool mActualizado = true;

        /// <summary>
        /// Indica si el firmware del equipo es el último publicado
        /// </summary>
        public bool Actualizado
        {
            get => mActualizado;
            set
            {
                if (mActualizado != value)
                {
                    mActualizado = value;
                    NotifyPropertyChanged(nameof(Actualizado));
                    NotifyPropertyChanged(nameof(ToolTipActualizacion));
                }
            }
        }

        public string ToolTipActualizacion => Actualizado ? null : TextosMiniaturaEquipo.tltpActualizacionFirmware;

        public EquipoViewModelV2(EquipoIP Equipo) : base(Equipo)
        {
        }
    }
}
