using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// Base de los diálogos de configuración de un servicio del equipo. Trabaja sobre una copia del fichero UCI
    /// del servicio (NombreFicheroUCI) que le pasa el diálogo del equipo (VMPadre); al aceptar, el padre toma
    /// FicheroUCI y lo guarda entre sus ficheros temporales.
    /// </summary>
    public abstract class DialogoConfigServicioBaseViewModel : DialogoConfigBaseViewModel
    {
        /// <summary>
        /// Diálogo de configuración del equipo que abrió este
        /// </summary>
        public DialogoConfigEquipoViewModel VMPadre { get; set; }

        /// <summary>
        /// Nombre del fichero UCI del servicio (en /etc/config)
        /// </summary>
        public abstract string NombreFicheroUCI { get; }

        /// <summary>
        /// Copia del fichero UCI que se edita
        /// </summary>
        public virtual UCI_ConfigFile FicheroUCI { get; internal set; }

        public DialogoConfigServicioBaseViewModel() : base() { }

        public DialogoConfigServicioBaseViewModel(DialogoConfigEquipoViewModel VMPadre) : base()
        {
            this.VMPadre = VMPadre;
        }

        /// <summary>
        /// Valor de una opción de la primera sección del tipo indicado, o el valor por defecto si no está
        /// </summary>
        public string GetValorFicheroUCI(string TipoSeccion, string Opcion, string ValorDefecto)
        {
            string Valor = FicheroUCI?.GetValorOpcion(TipoSeccion, Opcion);
            return string.IsNullOrEmpty(Valor) ? ValorDefecto : Valor;
        }

        public void SetValorFicheroUCI(string TipoSeccion, string Opcion, string Valor)
        {
            if (FicheroUCI != null && FicheroUCI.SetValorOpcion(TipoSeccion, Opcion, Valor, true))
            {
                DatosCambiados = true;
            }
        }

        public int GetValorIntFicheroUCI(string TipoSeccion, string Opcion, int ValorDefecto)
        {
            return int.TryParse(GetValorFicheroUCI(TipoSeccion, Opcion, ""), out int Valor) ? Valor : ValorDefecto;
        }

        public void SetValorIntFicheroUCI(string TipoSeccion, string Opcion, int Valor)
        {
            SetValorFicheroUCI(TipoSeccion, Opcion, Valor.ToString());
        }
    }
}
