/*
 * Keeps a set of images in memory, keyed by file name, and writes only the list of names to XML.
 * On load the names come back through ListaArchivos, and each file is read from UbicacionArchivos
 * joined directly to the name. UbicacionArchivos must therefore be set first and must end in a
 * path separator. Images can also be added from a stream, removed by name, and written out to a
 * folder one at a time or all together.
 */
using ZALREBEX.Log;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace ZALREBEX.Sinoptico
{
    public class Fototeca
    {
        [XmlIgnore]
        public string UbicacionArchivos { get; set; }
        [XmlArray("Archivos")]
        [XmlArrayItem("Archivo")]
        public List<string> ListaArchivos
        {
            // Each get returns a new copy, kept in mListaArchivos: changing it does not change Imagenes,
            // and the names the serializer adds to it are the ones Importa() loads.
            get { mListaArchivos = Imagenes.Keys.ToList(); return mListaArchivos; }
            set
            {
                mListaArchivos = new List<string>(value);
                foreach (var archivo in value)
                {
                    Importa(UbicacionArchivos + archivo);
                }
            }
        }

        [XmlIgnore]
        public Dictionary<string,ImagenEnMemoria> Imagenes { get; } = new Dictionary<string, ImagenEnMemoria>();

        [XmlIgnore]
        public bool Cargado { get; set; }

        [XmlIgnore]
        public object Padre { get; set; }

        public BitmapImage Bitmap(string NombreArchivo)
        {
            // A null, empty or unknown name returns null rather than throwing.
            if (!string.IsNullOrEmpty(NombreArchivo) && Imagenes.ContainsKey(NombreArchivo))
            {
                return Imagenes[NombreArchivo].Bitmap;
            }
            return null;
        }

        public MemoryStream MemoryStreamImagen(string NombreArchivo)
        {
            if (!string.IsNullOrEmpty(NombreArchivo) && Imagenes.ContainsKey(NombreArchivo))
            {
                return Imagenes[NombreArchivo].MemoryStreamImagen;
            }
            return null;
        }

        public void NuevaImagenDesdeStream(string ArchivoImagen, Stream ImgStream, long Tamaño)
        {
            ImagenEnMemoria imagenEnMemoria = new ImagenEnMemoria(ArchivoImagen, ImgStream, Tamaño);
            // Dictionary.Add throws ArgumentException if an image with this name is already
            // present, whereas Importa(string) replaces the existing entry.
            Imagenes.Add(ArchivoImagen, imagenEnMemoria);
        }

        public bool Importa(string Archivo)
        {
            ImagenEnMemoria imagenEnMemoria = new ImagenEnMemoria(Archivo);
            if (imagenEnMemoria.Cargada)
            {
                // The key is the loaded image's own NombreArchivo rather than the Archivo
                // argument, and any entry already under that key is replaced.
                if (Imagenes.ContainsKey(imagenEnMemoria.NombreArchivo))
                    Imagenes.Remove(imagenEnMemoria.NombreArchivo);
                Imagenes.Add(imagenEnMemoria.NombreArchivo, imagenEnMemoria);
            }
            else
                return false;

            return true;
        }

        List<string> mListaArchivos = new List<string>();

        public void Importa()
        {
            bool Error = false;
            if (mListaArchivos != null)
            {
                if (!string.IsNullOrEmpty(UbicacionArchivos))
                {
                    // All current images are dropped before reloading, so a file that fails to
                    // load leaves no stale copy behind.
                    Imagenes.Clear();
                    foreach (var archivo in mListaArchivos)
                    {
                        // The |= operator keeps the loop going after a failure, so every file is
                        // tried and Cargado ends true only if all of them loaded; an empty list
                        // gives true.
                        Error |= !Importa(UbicacionArchivos + archivo);
                    }
                    Cargado = !Error;
                }
                else
                   Logger.Log(this, NivelesLog.Error, "No se ha definido la ubicación de los archivos");
            }
        }

        public void Quita(ImagenEnMemoria Imagen)
        {
            if (Imagenes.ContainsKey(Imagen.NombreArchivo))
                Imagenes.Remove(Imagen.NombreArchivo);
        }

        public void Quita(string NombreImagen)
        {
            if (Imagenes.ContainsKey(NombreImagen))
                Imagenes.Remove(NombreImagen);
        }

        public bool Exporta(string NombreArchivo, string CarpetaDestino)
        {
            if (Imagenes.ContainsKey(NombreArchivo))
                return Imagenes[NombreArchivo].Guarda(CarpetaDestino);
            else
                return false;
        }

        public bool Exporta(string CarpetaDestino)
        {
            bool Error = false;
            foreach (var imagen in Imagenes.Values)
            {
                // Every image is exported even after one fails, and an empty library returns true.
                Error |= !Exporta(imagen.NombreArchivo, CarpetaDestino);
            }
            return !Error;
        }
    }
}
