using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using ICSharpCode.SharpZipLib.Core;
using ZALREBEX.Log;

namespace ZALREBEX.Sinoptico
{
    /// <summary>
    /// Clase que almacena un archivo de imagen en memoria.
    /// </summary>
    public class ImagenEnMemoria
    {
        #region Constructores
        /// <summary>
        /// Crea un objeto de la clase ImagenEnMemoria.
        /// </summary>
        public ImagenEnMemoria()
        {
        }

        /// <summary>
        /// Crea un objeto de la clase ImagenEnMemoria a partir del archivo de imagen indicado.
        /// </summary>
        /// <param name="ArchivoImagen">Ruta del archivo de imagen</param>
        public ImagenEnMemoria(string ArchivoImagen)
        {
            try
            {
                // se guarda tanto la ubicación como el nombre del archivo
                this.Carpeta = Path.GetFullPath(ArchivoImagen);
                // Carpeta holds the full path including the file name, not only the folder.
                this.NombreArchivo = Path.GetFileName(ArchivoImagen);
                // se abre el archivo
                using (FileStream origen = File.OpenRead(ArchivoImagen))
                {
                    // se crea un byte[] del mismo tamaño que el archivo
                    MemoryStreamImagen.SetLength(origen.Length);
                    // se escribe el contenido del archivo sobre el byte[]
                    origen.Read(MemoryStreamImagen.GetBuffer(), 0, (int)origen.Length);
                }
                // Any failure while opening or reading ends up in the catch below, leaving Cargada
                // false instead of throwing out of the constructor.
                this.Cargada = CreaBitMapDesdeMemoryStream();
            }
            catch (Exception ex)
            {
                Logger.Log(this, NivelesLog.Error, ex.Message, ".ctor");
                this.Cargada = false;
            }
        }

        /// <summary>
        /// Crea un objeto de la clase ImagenEnMemoria a partir de la imagen almacenada en un archivo comprimido.
        /// </summary>
        /// <param name="Archivo">Nombre y ruta del archivo comprimido.</param>
        /// <param name="ImgStream">Stream de lectura de datos del archivo.</param>
        /// <param name="Tamaño">Tamaño de la imagen almacenada en el archivo.</param>
        public ImagenEnMemoria(string Archivo, Stream ImgStream, long Tamaño)
        {
            // With an empty name nothing is read and Cargada stays false, so Guarda will refuse to
            // write.
            if (!string.IsNullOrEmpty(Archivo))
            {
                byte[] buffer = new byte[4096];
                // SetLength does not move the position, so the copy writes from 0 onward and may
                // grow the stream beyond Tamaño.
                MemoryStreamImagen.SetLength(Tamaño);
                StreamUtils.Copy(ImgStream, MemoryStreamImagen, buffer);
                //Ponemos el puntero al inicio del memort stream.
                MemoryStreamImagen.Position = 0;
                this.NombreArchivo = Archivo;
                this.Cargada = CreaBitMapDesdeMemoryStream();
            }
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Nombre del archivo de imagen.
        /// </summary>
        [XmlAttribute]
        public string NombreArchivo { get; private set; }
        /// <summary>
        /// Carpeta del archivo de imagen.
        /// </summary>
        [XmlIgnore]
        public string Carpeta { get; private set; }
        /// <summary>
        /// Memory Stream que contiene la información de la imagen.
        /// </summary>
        [XmlIgnore]
        public MemoryStream MemoryStreamImagen { get; set; } = new MemoryStream();
        /// <summary>
        /// Bitmap creado a partir del Memory Stream de la imagen editada.
        /// </summary>
        [XmlIgnore]
        public BitmapImage Bitmap { get; } = new BitmapImage();
        /// <summary>
        /// Indica si la imagen se ha cargado bien o no.
        /// </summary>
        [XmlIgnore]
        public bool Cargada { get; private set; }
        #endregion

        #region Métodos
        /// <summary>
        /// Crea el BitmapImage a partir del contenido del MemoryStream
        /// </summary>
        private bool CreaBitMapDesdeMemoryStream()
        {
            try
            {
                // BeginInit and EndInit can run only once per BitmapImage, so a given object can
                // be loaded a single time.
                Bitmap.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the bitmap does not depend on
                // the stream afterwards and decoding errors surface here rather than later.
                Bitmap.CacheOption = BitmapCacheOption.OnLoad;
                Bitmap.StreamSource = MemoryStreamImagen;
                Bitmap.EndInit();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(this, NivelesLog.Error, ex.Message, nameof(CreaBitMapDesdeMemoryStream));
                Cargada = false;
                return false;
            }
        }

        /// <summary>
        /// Crea un nuevo archivo a partir de la imagen del objeto.
        /// </summary>
        /// <param name="ArchivoDestino">Nombre del archivo destino a crear.</param>
        /// <returns></returns>
        public bool Guarda(string ArchivoDestino)
        {
            // An image that never decoded is not written out, even if its bytes are in memory.
            if (Cargada)
            {
                try
                {
                    FileStream fs = new FileStream(ArchivoDestino, FileMode.Create);
                    // WriteTo writes the whole stream contents regardless of Position;
                    // FileMode.Create overwrites any existing file.
                    MemoryStreamImagen.WriteTo(fs);
                    fs.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Log(this, NivelesLog.Error, ex.Message, nameof(Guarda));
                    return false;
                }
            }
            else
                return false;
        }
        #endregion
    }
}
