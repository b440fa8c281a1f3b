using System.ComponentModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// clase para crear dialogos de configuración para el equipo
    /// </summary>
    public class DialogoConfigPagingViewModel : DialogoConfigServicioBaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// nombre de zona para el servicio
        /// </summary>
        public string NombreZona
        {
            get => GetValorFicheroUCI("general", "name", "");
            set => SetValorFicheroUCI("general", "name", value);
        }
        /// <summary>
        /// tiempo que mantendrá activo el audio en el equipo antes de dormirse
        /// </summary>
        public int TimeOut
        {
            // When the key is absent from the UCI file, 300 is returned.
            get => GetValorIntFicheroUCI("general", "timeout", 300);
            set => SetValorIntFicheroUCI("general", "timeout", value);
        }

        /// <summary>
        /// Name of the UCI configuration file this dialog reads and writes.
        /// </summary>
        public override string NombreFicheroUCI { get; } = "paging";
        public override string LogId { get; } = "DialogoConfigPagingViewModel";
        public DialogoConfigPagingViewModel() { }
        public DialogoConfigPagingViewModel(DialogoConfigEquipoViewModel VMPadre) : base(VMPadre) { }
        /// <summary>
        /// error que se produce en el diálogo
        /// </summary>
        public string Error { get; private set; }
        /// <summary>
        /// IDataErrorInfo indexer, queried by WPF binding validation per property name. Each call
        /// recomputes HayErroresEnDialogo from the zone name validation.
        /// </summary>
        public string this[string Propiedad]
        {
            get
            {
                switch (Propiedad)
                {
                    case "NombreZona":
                        // Zone name is limited to 16 characters; an empty result means it is
                        // valid.
                        Error = Validacion.ValidaLongitudYCaracteres(NombreZona, 16, false);
                        HayErroresEnDialogo = !string.IsNullOrEmpty(Error);
                        return Error;
                    default:
                        // Any other property name keeps the flag in line with the zone name.
                        HayErroresEnDialogo = !string.IsNullOrEmpty(Validacion.ValidaLongitudYCaracteres(NombreZona, 16, false));
                        return "";
                }
            }
        }
    }
}
