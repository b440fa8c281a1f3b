/*
 * Stores application settings in an XML file and loads them back. Lee builds a default instance of
 * the requested subclass and then checks the file. If the file is missing, Lee writes the defaults
 * to it; otherwise Lee deserializes it and records where it came from. Guarda serializes the
 * object's actual runtime type to whatever path Fichero holds. Failures in either direction go to
 * Avisador instead of being thrown. The three data classes that follow are plain property bags,
 * and only NumEvento validates its input.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ZALREBEX.Avisos;
using ZALREBEX.Log;

namespace ZALREBEX.AccesoDatosConfig
{
    /// <summary>
    /// Subclasses need a public parameterless constructor, because Lee's new() constraint requires
    /// one and XmlSerializer does too.
    /// </summary>
    public abstract class Propiedades
    {
        /// <summary>
        /// XmlIgnore keeps the path out of the file, so a freshly deserialized object holds this
        /// default until Lee overwrites it. A relative path resolves against the process's current
        /// directory.
        /// </summary>
        [XmlIgnore] public string Fichero { get; set; } = "Config.xml";
        /// <summary>
        /// Only Lee sets this. It is true only after the file has been deserialized; the
        /// missing-file path leaves it false.
        /// </summary>
        [XmlIgnore] public bool LeidoOk { get; private set; }

        //====================================================================

        /// <summary>
        /// Guarda la configuración en el fichero asociado a la propiedad Fichero
        /// </summary>
        public void Guarda()
        {
            try
            {
                // GetType() serializes the concrete subclass with all its properties, not only the
                // base members.
                var SerX = new XmlSerializer(GetType());
                // File.Create truncates any existing file, so a failure during Serialize can leave
                // the previous settings lost.
                var F = File.Create(Fichero);
                SerX.Serialize(F, this);
                F.Close();
            }
            catch (Exception E)
            {
                // The exception is swallowed after the warning, so callers of Guarda cannot tell
                // that the save failed.
                Avisador.AvisaError("Error fatal guardando la configuración de la aplicación. " +
                                    $"\r\nFichero='{Fichero}'\r\nExcepción:{E.Message}\r\n", false);
            }
        }

        //-------------------------------------------------------

        /// <summary>
        /// Lee la configuración del fichero indicado
        /// </summary>
        /// <typeparam name="ClasePropiedades">Clase derivada de AccesoDatosConfig.Propiedades</typeparam>
        /// <param name="FicheroOrigen">Nombre del fichero desde el que se lee la configuración</param>
        /// <returns>La clase del tipo indicado con la configuración cargada</returns>
        public static ClasePropiedades Lee<ClasePropiedades>(string FicheroOrigen)
            where ClasePropiedades : Propiedades, new()
        {
            var P = new ClasePropiedades();
            try
            {
                // A missing file is not an error. Defaults are written out and returned with
                // LeidoOk false, and a failed write is only reported by Guarda itself.
                if (!File.Exists(FicheroOrigen))
                {
                    P.Fichero = FicheroOrigen;
                    P.Guarda();
                    P.LeidoOk = false;
                    return P;
                }

                using (var F = File.OpenRead(FicheroOrigen))
                {
                    var SerX = new XmlSerializer(typeof(ClasePropiedades));
                    // Deserialize returns a new object that replaces the default P. That is why
                    // Fichero and LeidoOk, both ignored by the serializer, are set again
                    // afterwards.
                    P = (ClasePropiedades) SerX.Deserialize(F);
                    P.Fichero = FicheroOrigen;
                    P.LeidoOk = true;
                }

                return P;
            }
            catch (Exception E)
            {
                Avisador.AvisaError("ERROR FATAL leyendo la configuración de la aplicación. " +
                                    $"\r\n LA APLICACIÓN NO PUEDE CONTINUAR\r\nFichero='{FicheroOrigen}'" +
                                    $"\r\nExcepción:{E.Message}", false);
                // Callers get null, not defaults, when the file exists but cannot be read or
                // parsed.
                return null;
            }
        }
    }

    //--------------------------------------------------
    // EVENTOS REMOTOS
    //-------------------------------------------------

    public class DatosEventoRemotoBD
    {
        public string NumSerieEquipo { get; set; }

        private int mNumEvento;

        public int NumEvento
        {
            get => mNumEvento;
            set
            {
                // Accepts 1 to 8 inclusive; for example, 0 or 9 throws. The backing field still
                // starts at 0, so an unset instance reports 0.
                if (value < 1 || value > 8)
                    throw new ArgumentException("El número de evento ha de estar entre 1 y 8");
                mNumEvento = value;
            }
        }

        public bool Usado { get; set; }
        public string TextoAcción { get; set; }
        public bool Confirmar { get; set; }
    }

    //--------------------------------------------------
    // SINÓPTICO
    //-------------------------------------------------

    public class DatosActivadorSinopticoBD
    {
        public string NumeroSerieEquipo { get; set; }
        public string IdIndicador { get; set; }
        public string EstadoIndicador { get; set; }
        public string CondicionActivacion { get; set; }
        public bool GeneradoAuto { get; set; }
    }

    public class DatosAccionSinopticoBD
    {
        public string IdIndicador { get; set; }
        public string TipoEvento { get; set; }
        public string TipoAccion { get; set; }
        public string Parametro { get; set; }
        public bool GeneradoAuto { get; set; }
    }
}
