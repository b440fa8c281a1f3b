using System;
using System.Data;

namespace ZALREBEX.AccesoDatosConfig
{
    /// <summary>
    /// Helpers that read columns by name and fall back to a default when the column is absent.
    /// </summary>
    static public  class ExtensionesDataRecord
    {
        /// <summary>
        ///   Indica si en la fila existe el campo indicado
        /// </summary>
        /// <param name="Dr">Fila</param>
        /// <param name="NombreCampo">Nombre del campo a buscar</param>
        /// <returns>TRUE si existe el campo</returns>
        public static bool TieneCampo(this IDataRecord Dr, string NombreCampo)
        { 
            // Linear scan with case-insensitive invariant comparison. Returns false when there are
            // no fields.
            for (int ContCampo = 0; ContCampo < Dr.FieldCount; ContCampo++)
            {
                var NombrePropio = Dr.GetName(ContCampo); 
                if (NombrePropio.Equals(NombreCampo, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }



        /// <summary>
        /// Obtiene el índice de la columna a partir de su nombre
        /// </summary>
        /// <param name="Dr">Datarecord</param>
        /// <param name="NombreCampo">Nombre de campo. Se ignoran las mayúsculas</param>
        /// <returns>Indice asociado al campo</returns>
        public static int GetIndex(this IDataRecord Dr, string NombreCampo)
        {
            // -1 means the column is absent. The typed getters below test for it with "> -1".
            int IndiceColumna = -1;
            try
            {
                // GetOrdinal throws IndexOutOfRangeException for an unknown name. Only that
                // exception is caught; other exceptions propagate.
                IndiceColumna = Dr.GetOrdinal(NombreCampo);
            }
            catch (IndexOutOfRangeException) // no existe la columna
            {
                
            }

            return IndiceColumna;
        }

        public static bool GetBoolean(this IDataRecord Dr, string NombreCampo, bool ValorDefecto = false)
        {
            var IndiceColumna = GetIndex(Dr, NombreCampo);
            if (IndiceColumna > -1)
                return Dr.GetBoolean(IndiceColumna);
            else
                return ValorDefecto;
        }

        public static string GetString(this IDataRecord Dr, string NombreCampo, string ValorDefecto = "")
        {
            var IndiceColumna = GetIndex(Dr, NombreCampo);
            if (IndiceColumna > -1)
                return Dr.GetString(IndiceColumna);
            return ValorDefecto;
        }

        /// <summary>
        /// The default int.MinValue acts as the "no column" value unless the caller supplies
        /// another default.
        /// </summary>
        public static int GetInt32(this IDataRecord Dr, string NombreCampo, int ValorDefecto = int.MinValue)
        {
            var IndiceColumna = GetIndex(Dr, NombreCampo);
            if (IndiceColumna > -1)
                return Dr.GetInt32(IndiceColumna);
            return ValorDefecto;
        }


    }
}
