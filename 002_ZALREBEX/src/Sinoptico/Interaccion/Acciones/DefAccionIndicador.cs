using ZALREBEX.Definiciones;
using System.Collections.Generic;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    /// <summary>
    /// Define una tipo de acción. Las acciones definidas
    /// forman una lista que se usará para interpretar los datos
    /// guardados en la BD. Cada configuración de sinóptico tendrá
    /// la lista de acciones permitidas en su interior.
    /// </summary>
    public class DefAccionIndicador
    {
        /// <summary>
        /// Tipo de acción al que corresponde este tipo de acción
        /// </summary>
        public TiposAccion TipoAccion { get; set; }
        /// <summary>
        /// Lista de eventos posibles para la acción. Por defecto todos los
        /// </summary>
        public List<TiposEventosIndicador> EventosValidos { get; set; } = GruposEventosIndicador.Todos;
        /// <summary>
        /// Lista de modelos con los que se puede realizar la acción.
        /// Por defecto, todos los posibles
        /// </summary>
        public List<IdsModelo> ModelosValidos { get; set; } = DefModelos.Todos;
        /// <summary>
        /// Clave que se utilizará para guardar la acción en la BD
        /// </summary>
        public string ClaveBD { get; set; }
        /// <summary>
        /// Clave del texto a mostrar en la interfaz para definir la acción
        /// </summary>
        public string NombreEnPantalla { get; set; }
        /// <summary>
        /// Función a ejecutar para la acción. Recibe como parámetro opcional una cadena
        /// </summary>
        public CallbackAccionIndicador_del Callback { get; set; }


    }
}
