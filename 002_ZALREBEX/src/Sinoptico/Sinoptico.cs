/*
 * Models a whole synoptic, made of a name, an ordered list of pages and a shared image store, and
 * saves it to and loads it from a ZIP archive. Saving serializes the object with XmlSerializer
 * into a Sinoptico.xml entry, then adds one entry per image; the archive is built in memory before
 * the file is written. Loading deserializes the XML and relinks each page, then rebuilds the image
 * store from the image entries and assigns it, which pushes it to every page and indicator. Page
 * change events set CambiosPendientesSalvar, and clearing that flag after a save or load cascades
 * the modified flags back down to pages and indicators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using ICSharpCode.SharpZipLib.Core;

namespace ZALREBEX.Sinoptico
{
    public class Sinoptico : INotifyPropertyChanged, ZALREBEX.Log.ILoggerable
    {
        #region Eventos
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }
        public event EventHandler OnDiseñoModificado;
        #endregion

        #region Propiedades
        String mNombre;
        [XmlElement(Order = 1)]
        public string Nombre {
            get => mNombre;
            set {
                mNombre = value;
                // This setter has no equality check, so assigning the same name still marks
                // pending changes; XmlSerializer setting the name during loading does this too,
                // and Carga clears it at the end.
                CambiosPendientesSalvar = true;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The Order values lay out the XML as Nombre, then Imagenes, then Paginas.
        /// </summary>
        [XmlElement(Order = 3)]
        public List<PaginaSinoptico> Paginas { get; set; } = new List<PaginaSinoptico>();

        #region Fototeca:
        Fototeca mFototeca;
        [XmlElement(ElementName ="Imagenes", Order = 2)]
        public Fototeca Fototeca
        {
            get => mFototeca;
            set {
                if (mFototeca != value) {
                    // The store's Padre is pointed back here, and the store is handed to each
                    // page, which forwards it to its indicators.
                    mFototeca = value;
                    mFototeca.Padre = this;
                    foreach(PaginaSinoptico P in Paginas) {
                        P.Fototeca = value;
                    }
                }
            }
        }
        #endregion
        #region CambiosPendientesSalvar:
        bool mCambiosPendientesSalvar;
        [XmlIgnore]
        public bool CambiosPendientesSalvar {
            get => mCambiosPendientesSalvar;
            set {
                // Only transitions act: true raises OnDiseñoModificado once, and false clears
                // DiseñoModificado on every page and, through them, on their indicators.
                if (mCambiosPendientesSalvar != value)
                {
                    mCambiosPendientesSalvar = value;

                    if (!mCambiosPendientesSalvar) //Si está a false, todos estos también. Para evitar múltiples eventos innecesarios.
                    {
                        foreach (PaginaSinoptico P in Paginas)
                        {
                            P.DiseñoModificado = false;
                        }
                    }
                    else
                    {
                        OnDiseñoModificado?.Invoke(this, EventArgs.Empty);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        String mFicheroSalvado = "";
        [XmlIgnore]
        public string FicheroSalvado {
            get => mFicheroSalvado;
            set {
                if (mFicheroSalvado != value) {
                    mFicheroSalvado = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [XmlIgnore]
        public Indicador IndicadorCopiado { get; set; }

        [XmlIgnore]
        public string LogId { get { return "Sinoptico[" + Nombre + "]"; } }
        #endregion

        #region Constructores
        public Sinoptico()
        {
            // Each new instance starts with an empty store, including one created by
            // XmlSerializer; Carga later replaces it.
            Fototeca = new Fototeca();
            Fototeca.Padre = this;
        }
        #endregion

        #region Funciones públicas
        public PaginaSinoptico NuevaPagina(String Nombre = "") //Creo la página y la añade a la lista
        {
            // The initializer runs before the handler is attached, so a non-empty Nombre marks the
            // page modified without raising an event; CambiosPendientesSalvar is set directly
            // below instead.
            PaginaSinoptico P = new PaginaSinoptico() { Nombre = Nombre, Sinoptico = this, Fototeca = Fototeca };
            P.OnDiseñoModificado += Página_OnDiseñoModificado;
            Paginas.Add(P);
            CambiosPendientesSalvar = true;
            return P;
        }
        /// <summary>
        /// Returns false for a page not in the list, and nothing else changes.
        /// </summary>
        public bool BorraPagina(PaginaSinoptico Página)
        {
            if (Paginas.Contains(Página))
            {
                Página.OnDiseñoModificado -= Página_OnDiseñoModificado;
                Paginas.Remove(Página);
                CambiosPendientesSalvar = true;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// NewIndex counts positions after removal: for pages [A,B,C], moving 0 to 2 removes A to
        /// give [B,C], then inserts at 2 to give [B,C,A]. Out-of-range indices throw
        /// ArgumentOutOfRangeException from the List calls.
        /// </summary>
        public void CambiarOrdenPágina(int OldIndex, int NewIndex)
        {
            PaginaSinoptico P = Paginas[OldIndex];
            Paginas.Remove(P);
            Paginas.Insert(NewIndex, P);
            CambiosPendientesSalvar = true;
        }
        private void Página_OnDiseñoModificado(object sender, EventArgs e)
        {
            CambiosPendientesSalvar = true;
        }
        /// <summary>
        /// Returns true when no indicator other than Generador, on any page, already uses
        /// IdPropuesto. Excluding Generador lets an indicator keep its own id. The break leaves
        /// only the current page's loop, and Correcto stays false once set.
        /// </summary>
        public bool CompruebaIdIdentificador(Indicador Generador, string IdPropuesto)
        {
            bool Correcto = true;
            foreach (PaginaSinoptico P in this.Paginas)
                foreach (Indicador I in P.Indicadores)
                    if ((I != Generador) && (I.Identificador == IdPropuesto))
                    {
                        Correcto = false;
                        break;
                    }
            return Correcto;
        }

        public bool Guarda(string Archivo) //Si no existe el archivo lo crea
        {
            // One 4096-byte buffer is reused for every StreamUtils.Copy.
            byte[] Buffer = new byte[4096];

            // Creamos el fichero ZIP
            try
            {
                // El ZIP se construye en memoria y sólo se escribe en el fichero una vez completo,
                // así un guardado fallido deja intacto el fichero anterior.
                MemoryStream Zip = new MemoryStream();
                ZipOutputStream strm = new ZipOutputStream(Zip);
                strm.SetLevel(3); // Un valor de entre 1..9, el 0 indica almacenar sin compresión

                XmlSerializer xmlSer = new XmlSerializer(typeof(Sinoptico));
                MemoryStream SinopticoXml = new MemoryStream();
                xmlSer.Serialize(SinopticoXml, this);
                
                // La primera entrada del fichero ZIP es el Xml con los datos del Sinóptico
                ZipEntry entrySinopticoXml = new ZipEntry("Sinoptico.xml");
                strm.PutNextEntry(entrySinopticoXml);
                // Serialization leaves the stream at its end, so without this rewind the copy
                // would write an empty entry.
                SinopticoXml.Position = 0;
                StreamUtils.Copy(SinopticoXml, strm, Buffer);
                strm.CloseEntry();

                // Las siguientes entradas son las imágenes del sinóptico
                foreach (String fi in this.Fototeca.ListaArchivos)
                {
                    // Each image is stored under an "Img" folder by its store file name.
                    ZipEntry entryIMG = new ZipEntry("Img\\" + fi);
                    strm.PutNextEntry(entryIMG);
                    this.Fototeca.MemoryStreamImagen(fi).Position = 0;
                    StreamUtils.Copy(this.Fototeca.MemoryStreamImagen(fi), strm, Buffer);
                    strm.CloseEntry();
                }

                strm.IsStreamOwner = true;  // Al hacer Close también cierra el MemoryStream
                // Closing finishes the archive before its bytes are taken; MemoryStream.ToArray
                // still works on a closed stream.
                strm.Close();
                File.WriteAllBytes(Archivo, Zip.ToArray());

                // Clearing the flag cascades to pages and indicators, so the next edit raises
                // change events again.
                CambiosPendientesSalvar = false;
                FicheroSalvado = Archivo;
                ZALREBEX.Log.Logger.Log(this, ZALREBEX.Log.NivelesLog.Info, "Sinóptico guardado correctamente en " + Archivo, "");
                return true;
            }
            catch (Exception e)
            {
                ZALREBEX.Avisos.Avisador.AvisaError(this, ZALREBEX.Properties.TextosSinoptico.msgErrorGuardar + "\r\n" + e.Message, "Guarda");
                ZALREBEX.Log.Logger.Log(this, ZALREBEX.Log.NivelesLog.Error, "Error inesperado guardando sinóptico: " + e.Message, "");
                return false;
            }
        }

        /// <summary>
        /// Returns the loaded synoptic, or null after any failure, which is logged and shown to the
        /// user. Avisar only adds an info message on success.
        /// </summary>
        public static Sinoptico Carga(string Archivo, bool Avisar = false)
        {
            Sinoptico retSinoptico = new Sinoptico();

            byte[] Buffer = new byte[4096];
            ZipFile zf = null;
            // Leemos el fichero ZIP
            try
            {
                // The archive's entries are walked twice: first for the XML, then for the images.
                zf = new ZipFile(File.OpenRead(Archivo));

                foreach (ZipEntry zipEntry in zf) 
                {
                    // Without a Sinoptico.xml entry, the empty instance created above is returned
                    // with no pages; if several such entries exist, the last one wins.
                    if (zipEntry.IsFile && zipEntry.Name == "Sinoptico.xml")
                    {
                        Stream zStrm = zf.GetInputStream(zipEntry);
                        XmlSerializer xmlDeSer = new XmlSerializer(typeof(Sinoptico));
                        retSinoptico = (Sinoptico) xmlDeSer.Deserialize(zStrm);
                    }
                }
                // Pages are relinked before the store is assigned below, so the Fototeca setter
                // finds them and forwards the store to their indicators.
                foreach (PaginaSinoptico P in retSinoptico.Paginas)
                {
                    P.ActualizaTrasDeserialización(retSinoptico);
                    P.OnDiseñoModificado += retSinoptico.Página_OnDiseñoModificado;
                }
                // Las entradas de imágenes del sinóptico
                Fototeca F = new Fototeca();
                foreach (ZipEntry zipEntry in zf)
                {
                    // Only entries under "Img/" are read, and Path.GetFileName drops that folder
                    // so images are keyed by bare file name.
                    if (zipEntry.IsFile && zipEntry.Name.StartsWith("Img/"))
                    {
                        String name = Path.GetFileName(zipEntry.Name);
                        Stream zStrm = zf.GetInputStream(zipEntry);
                        F.NuevaImagenDesdeStream(name, zStrm, zipEntry.Size);
                    }
                }
                F.Cargado = true;
                // Assigning F replaces the store made by the constructor and, since F is a new
                // object, propagates it to every page and indicator.
                retSinoptico.Fototeca = F;
                retSinoptico.Fototeca.Padre = retSinoptico;
                zf.Close();
                // Clears the flags raised while XmlSerializer set properties such as Nombre, so a
                // freshly loaded synoptic shows no pending changes.
                retSinoptico.CambiosPendientesSalvar = false;
                ZALREBEX.Log.Logger.Log("Sinoptico", ZALREBEX.Log.NivelesLog.Info, "Archivo de sinóptico '" + Path.GetFileName(Archivo) + "' cargado correctamente.", "Carga");
                if (Avisar)
                {
                    ZALREBEX.Avisos.Avisador.AvisaInfo(String.Format(ZALREBEX.Properties.TextosSinoptico.msgCargaCorrecta, retSinoptico.Nombre));
                }
                return retSinoptico;
            }
            catch (Exception e)
            {
                String MsgError;
                // Two specific HResult values select the msgErrorFicheroNoValido and
                // msgErrorFicheroSinopticoNoExiste messages; any other error uses the generic
                // message with the exception text.
                if (e.HResult == -2146233088)
                {
                    MsgError = String.Format(ZALREBEX.Properties.TextosSinoptico.msgErrorFicheroNoValido, Path.GetFileName(Archivo));
                }
                else if (e.HResult == -2147024894)
                {
                    MsgError = String.Format(ZALREBEX.Properties.TextosSinoptico.msgErrorFicheroSinopticoNoExiste, Archivo);
                }
                else
                {
                    MsgError = String.Format(ZALREBEX.Properties.TextosSinoptico.msgErrorLeyendoFichero, Path.GetFileName(Archivo), e.Message);
                }
                ZALREBEX.Log.Logger.Log("Sinoptico", ZALREBEX.Log.NivelesLog.Error, MsgError, "");
                ZALREBEX.Avisos.Avisador.AvisaError(MsgError, false);
                return null;
            }
            finally
            {
                // Cierra el ZIP y su fichero también cuando la carga falla
                zf?.Close();
            }
        }
        #endregion

        #region Funciones auxiliares
        /// <summary>
        /// Searches the pages in order and returns the first indicator whose Identificador equals
        /// Id, or null when none matches.
        /// </summary>
        public Indicador BuscaIndicador(string Id)
        {
            foreach (PaginaSinoptico P in Paginas)
            {
                Indicador retInd = P.Indicadores.Find(Ind => Ind.Identificador == Id);
                if (retInd != null) return retInd;
            }
            return null;
        }
        #endregion

    }
}
