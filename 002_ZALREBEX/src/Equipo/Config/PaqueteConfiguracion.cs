using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Log;
using ZALREBEX.Properties;

using ICSharpCode.SharpZipLib.Zip;


namespace ZALREBEX.Equipo.Config
{
    // Aquí se guardarán los datos extraídos de un fichero Zip de configuración
    public class PaqueteConfiguracion
    {
        #region Mensajes

        public IdsModelo ModeloOrigen { get; set; }
        public ModosTrabajo ModoTrabajoOrigen { get; set; }
        public VersiónFirmwareEquipo VersionFirmware { get; set; } = null;
        public DateTime FechaCreacion { get; set; } = DateTime.MinValue;

        public string ErrorCreacion { get; private set; } = "";

        public List<UCI_ConfigFile> FicherosConfig { get; } = new List<UCI_ConfigFile>();

        #endregion
        #region Métodos Públicos

        /// <summary>
        /// Constructor interno.
        /// </summary>
        internal PaqueteConfiguracion()
        {
        }

        /// <summary>
        /// Construye un paquete cuando ya disponemos de los datos por separado.
        /// Estos datos son los recibidos desde un equipo.
        /// </summary>
        /// <param name="Modelo">El modelo del equipo origen</param>
        /// <param name="ModoTrabajo">El modo en que operaba el equipo origen</param>
        /// <param name="VersionFirmware">La versión de Firmware del equipo origen</param>
        /// <param name="FicherosConfig">La lista de ficheros de configuración</param>
        public static PaqueteConfiguracion CreaPaquete(IdsModelo Modelo, ModosTrabajo ModoTrabajo, VersiónFirmwareEquipo VersionFirmware, List<UCI_ConfigFile> FicherosConfig)
        {
            // A null list yields no package at all, whereas an empty list yields a package with no
            // files.
            if (FicherosConfig == null) return null;

            PaqueteConfiguracion NuevoPaquete = new PaqueteConfiguracion();

            NuevoPaquete.ModeloOrigen = Modelo;
            NuevoPaquete.ModoTrabajoOrigen = ModoTrabajo;
            NuevoPaquete.VersionFirmware = VersionFirmware;
            NuevoPaquete.FechaCreacion = DateTime.Now;

            foreach (var item in FicherosConfig)
            {
                // Each file is cloned, so later edits to the caller's list do not change the
                // package.
                NuevoPaquete.FicherosConfig.Add((UCI_ConfigFile)item.Clone());
            }

            return NuevoPaquete;
        }

        /// <summary>
        /// Importa datos de un fichero y crea el paquete a partir de ellos
        /// </summary>
        public static PaqueteConfiguracion CreaPaquete(string Archivo)
        {
            // The archive is always read in two passes: first the "Defs" entry to learn each
            // file's original path, then the "Ficheros/" entries, which look up that path by name.
            PaqueteConfiguracion NuevoPaquete = new PaqueteConfiguracion();
            Dictionary<string, string> DictPaths = new Dictionary<string, string>();
            ZipFile zip = null;

            try
            {
                // Abrimos el fichero y recorremos la lista de elementos del ZIP recibido
                zip = new ZipFile(File.OpenRead(Archivo));
                foreach (ZipEntry entry in zip)
                {
                    if (entry.IsFile && entry.Name == "Defs")
                    {
                        // Este es el fichero de definición del paquete.
                        string Contenido = new StreamReader(zip.GetInputStream(entry)).ReadToEnd();
                        // Lines are split on "\r\n" only, the separator SalvaEnDisco writes; lines
                        // ending in a bare "\n" keep their terminator until Trim removes it.
                        foreach (var Renglon in Contenido.Split(new string[] { "\r\n" }, System.StringSplitOptions.None))
                        {
                            var R = Renglon.Trim();
                            // Lines starting with "*" are the header banner and are ignored.
                            if (!R.StartsWith("*", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Esta es una línea de definición de datos del paquete
                                if (R.StartsWith("Modelo=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Enum.Parse throws on an unknown name, which aborts the whole
                                    // import through the catch below.
                                    NuevoPaquete.ModeloOrigen = (IdsModelo)Enum.Parse(typeof(IdsModelo), R.Substring(7));
                                }
                                if (R.StartsWith("Modo=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    NuevoPaquete.ModoTrabajoOrigen = (ModosTrabajo)Enum.Parse(typeof(ModosTrabajo), R.Substring(5));
                                }
                                if (R.StartsWith("Version=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    NuevoPaquete.VersionFirmware = new VersiónFirmwareEquipo(R.Substring(8));
                                }
                                if (R.StartsWith("Fecha=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The date must be exactly yyyy-MM-dd, the same format
                                    // SalvaEnDisco writes, e.g. "Fecha=2019-05-14".
                                    NuevoPaquete.FechaCreacion = DateTime.ParseExact(R.Substring(6), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                }
                                if (R.StartsWith("Fichero=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Obtenemos el ID del fichero en los ficheros incorporados, y el Path que tenía en origen
                                    // La cadena de descripción cumple la estructura:
                                    //      Fichero=IDFichero.xx;Path=PathOrigen
                                    int Pos = R.IndexOf(';');
                                    // For "Fichero=network;Path=/etc/config/network", Pos is 15,
                                    // the Id is "network" and the path starts at Pos + 6, just
                                    // after ";Path=".
                                    string Id = R.Substring(8, Pos - 8);
                                    string OrigenPath = R.Substring(Pos + +6);

                                    // Añadimos el nuevo par ID Fichero-Path Origen
                                    DictPaths.Add(Id, OrigenPath);
                                }
                            }
                        }
                    }
                }

                // Ahora recorremos los elementos y vamos creando los ficheros de configuración
                foreach (ZipEntry entry in zip)
                {
                    if (entry.IsFile && entry.Name.StartsWith("Ficheros/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Removes the 9-character "Ficheros/" prefix, leaving the name used as the
                        // key into DictPaths.
                        string Nombre = entry.Name.Substring(9);
                        string Contenido = new StreamReader(zip.GetInputStream(entry)).ReadToEnd();
                        UCI_ConfigFile NuevoFicheroConfig = new UCI_ConfigFile(Contenido, Nombre);
                        
                        // Throws KeyNotFoundException if the file has no matching "Fichero=" line
                        // in Defs.
                        NuevoFicheroConfig.Path = DictPaths[Nombre];

                        NuevoPaquete.FicherosConfig.Add(NuevoFicheroConfig);
                    }
                }

                // Verificamos si los datos recibidos son coherentes
                if (NuevoPaquete.ModeloOrigen == IdsModelo.Mod_Desconocido
                    || NuevoPaquete.ModoTrabajoOrigen == ModosTrabajo.Desconocido
                    || NuevoPaquete.VersionFirmware == null
                    || NuevoPaquete.FechaCreacion == DateTime.MinValue
                    || NuevoPaquete.FicherosConfig.Count == 0)
                {
                    NuevoPaquete.ErrorCreacion = string.Format(TextosEquipoConfig.msgErrorFicheroConfigNoValido, Path.GetFileName(Archivo));
                }
            }
            catch (Exception e)
            {
                string Error;

                // The import failure is mapped by HResult; any code not matched here falls to the
                // generic read-error message, which includes the exception text.
                if (e.HResult == -2146233088)
                {
                    Error = string.Format(TextosEquipoConfig.msgErrorFicheroConfigNoValido, Path.GetFileName(Archivo));
                }
                else if (e.HResult == -2147024894)
                {
                    Error = string.Format(TextosGenerales.msgErrorFicheroNoExiste, Archivo);
                }
                else
                {
                    Error = string.Format(TextosGenerales.msgErrorLeyendoFichero, Path.GetFileName(Archivo), e.Message);
                }

                NuevoPaquete.ErrorCreacion = Error;

                Logger.Log("PaqueteConfiguracion.Importar", NivelesLog.Error, Error, "");
            }
            finally
            {
                if (zip != null) zip.Close();
            }

            // A package is returned even on failure; ErrorCreacion is the only sign that it is
            // unusable.
            return NuevoPaquete;
        }

        #endregion
        #region Métodos Públicos

        /// <summary>
        /// Exporta la estructura de datos a un fichero ZIP y lo salva en la ruta indicada.
        /// </summary>
        public bool SalvaEnDisco(string Path)
        {
            try
            {
                // File.Create overwrites an existing file at this path.
                using (FileStream fsOut = File.Create(Path))
                using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
                {
                    zipStream.SetLevel(3);

                    // Creamos este fichero de texto donde se guardarán datos generales del paquete
                    ZipEntry ItemDatos = new ZipEntry("Defs");
                    ItemDatos.DateTime = DateTime.Now;
                    zipStream.PutNextEntry(ItemDatos);

                    StringBuilder Datos = new StringBuilder();
                    Datos.Append("*****************************************\r\n");
                    Datos.Append("* Paquete de datos de configuración     *\r\n");
                    Datos.Append("* (c) Nortex S.A. 2019                  *\r\n");
                    Datos.Append("*****************************************\r\n");
                    // The order and "key=value" form of these lines must match the prefixes and
                    // offsets that CreaPaquete parses.
                    Datos.Append("Modelo=" + this.ModeloOrigen.ToString() + "\r\n");
                    Datos.Append("Modo=" + this.ModoTrabajoOrigen.ToString() + "\r\n");
                    // A null VersionFirmware throws here, and the method returns false after
                    // logging.
                    Datos.Append("Version=" + this.VersionFirmware.ToString() + "\r\n");
                    Datos.Append("Fecha=" + this.FechaCreacion.ToString("yyyy-MM-dd") + "\r\n");

                    foreach (UCI_ConfigFile item in this.FicherosConfig)
                    {
                        // Por cada fichero añadido metemos una línea en las definiciones
                        // Formato de la línea:  Fichero=Nombre;Path=PathOrigen
                        Datos.Append("Fichero=" + System.IO.Path.GetFileName(item.Path) + ";Path=" + item.Path + "\r\n");
                    }

                    // Almacenamos el fichero de datos
                    using (Stream ms = GenerateStreamFromString(Datos.ToString()))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(ms, zipStream, new byte[4096]);
                    }

                    zipStream.CloseEntry();

                    // Ahora recorremos cada uno de los ficheros y vamos agregándolos al paquete
                    foreach (UCI_ConfigFile item in this.FicherosConfig)
                    {
                        // Must use the same GetFileName as the Defs line above, because the
                        // importer joins the two by this name.
                        ZipEntry entry = new ZipEntry("Ficheros/" + System.IO.Path.GetFileName(item.Path));
                        entry.DateTime = DateTime.Now;
                        zipStream.PutNextEntry(entry);

                        using (Stream ConfigStream = GenerateStreamFromString(item.ToString()))
                        {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(ConfigStream, zipStream, new byte[4096]);
                        }
                        zipStream.CloseEntry();

                    }
                }

                // True only after the using blocks have closed the zip stream and finished the
                // archive.
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(NivelesLog.Error, e.Message, "PaqueteConfiguracion.SalvaEnDisco()");
                return false;
            }

        }

        #endregion
        #region Métodos Privados

        // Crea un Stream para almacenar los datos del fichero de definición.
        private static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed, since that would close the MemoryStream returned to the
            // caller.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so the copy into the zip starts at the first byte and not at the end.
            stream.Position = 0;

            return stream;
        }

        #endregion

    }
}
