using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ZALREBEX.Log;

namespace ZALREBEX.CliSer.Mensajes {
    /// <summary>
    /// Base of every message; the root XML element name must match the class name for FromXml to
    /// find the type.
    /// </summary>
    public abstract class MsgCliSrv {
        /// <summary>
        /// Frame terminator appended by ToXml and removed by FromXml when present.
        /// </summary>
        public const char FinMensaje = '\x003';
        public const byte EndOfTransmission = (byte)FinMensaje;   //El terminador como byte, para buscarlo en el buffer de recepción
        public int Id { get; set; } = -1;                   //Identificador del mensaje
        /// <summary>
        /// The XmlIgnore members below are never sent; each side takes them from its own class
        /// definition.
        /// </summary>
        [XmlIgnore]
        public virtual bool EsRespuesta {
            get { return false; }                            //Indica si el mensaje es una respuesta o una pregunta            
        }
        [XmlIgnore]
        public virtual bool EsperarRespuesta {
            get { return false; }                           //Indica si se está esperando a que el otro extremo responda      
        }
        [XmlIgnore] public virtual Type TipoRespuesta {
            get { return null; }                            //Indica el tipo de mensaje de respuesta
        }
        [XmlIgnore]
        public virtual SemaphoreSlim RespuestaRecibida {
            get { return null; }                            //Indica que ya se ha recibido la respuesta si este semáforo está libre
        }
        [XmlIgnore]
        public MsgCliSrv Respuesta { get; set; }            //Almacena la respuesta recibida por parte del otro extremo

        public static String ToXml(MsgCliSrv Msg) {
            XmlSerializerNamespaces xmlNamespace = new XmlSerializerNamespaces(new[] {
                XmlQualifiedName.Empty
            });
            // The runtime type is used so that subclass fields are written and the root element
            // carries the class name.
            XmlSerializer serializer = new XmlSerializer(Msg.GetType());
            // Leaving out the declaration makes the payload begin with the root tag, which FromXml
            // needs.
            XmlWriterSettings settings = new XmlWriterSettings() {
                Indent = false,
                OmitXmlDeclaration = true
            };

            using (StringWriter output = new StringWriter()) {
                using (XmlWriter writer = XmlWriter.Create(output, settings)) {
                    serializer.Serialize(writer, Msg, xmlNamespace);
                    // The returned string always ends with the terminator, so it is ready to be
                    // written to the stream.
                    return output.ToString()+FinMensaje;                    
                }                
            }            
        }
        public static MsgCliSrv FromXml(String Xml) {
            //Extraemos el nombre de la clase que ha definido el mensaje
            try {
                // The class name is read from the root tag; an attribute on that tag would make
                // the lookup fail and return null.
                String NombreClase = Xml.Substring(1, Xml.IndexOf('>') - 1);
                Type Tipo = null;
                // Only types in this namespace can be deserialized; an unknown name gives null.
                Tipo = Type.GetType(typeof(MsgCliSrv).Namespace+"."+NombreClase);
                if(Tipo!=null) {
                    string XmlPar;
                    // Strips one trailing terminator, so framed and bare XML are both accepted.
                    if (Xml[Xml.Length - 1] == 0x03) {
                        XmlPar = Xml.Substring(0, Xml.Length - 1);
                    } else {
                        XmlPar = Xml;
                    }
                    MsgCliSrv Mensaje=null;
                    using (StringReader textReader = new StringReader(XmlPar)) {
                        XmlSerializer xmlSerializer = new XmlSerializer(Tipo);
                        XmlReaderSettings readerSettings = new XmlReaderSettings() {
                            DtdProcessing = DtdProcessing.Prohibit,
                            XmlResolver = null
                        };
                        using (XmlReader xmlReader = XmlReader.Create(textReader, readerSettings)) {
                            Mensaje = (MsgCliSrv)xmlSerializer.Deserialize(xmlReader);
                        }
                    }
                    return Mensaje;
                }
                return null;
            } catch (Exception e) {
                Logger.Log(NivelesLog.Error, "MsgCliSrv.FromXml()-> Excepción:"+e.Message);
                return null;
            }
            
        }
    }
}
