/*
 * Reads a firmware update package, a password-protected ZIP archive. Carga first extracts the root
 * entry ZALREBEX_FWU.efubat as a Windows-1252 string. It then unpacks every file in the Ficheros
 * folder, either into MemoryStreams or into numbered temporary files, and only after that parses
 * the .efubat text. The parser fills header properties, the option, parameter and message tables
 * and the ordered command list; when EFUVERSION is above 1 it also checks each process command
 * against those tables and the unpacked files. Extraction and parse problems go to ListaErrores
 * and OnLog, and Correcto is true only when that list ends up empty.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using ZALREBEX;

namespace ZALREBEX.Equipo.FirmwareUpdate
{
    /// <summary>
    /// Callers set NombreFicheroPaquete, DescomprimirEnMemoria and, for disk mode, PathTemporal
    /// before calling Carga, then read Cargado and Correcto.
    /// </summary>
    public class PaqueteActualización
    {
        /// <summary>
        /// Matched against the full entry name, so the process file must sit at the archive root,
        /// not inside a folder.
        /// </summary>
        private const string NombreFicheroProceso = "ZALREBEX_FWU.efubat";
        /// <summary>
        /// Only entries whose directory is exactly this folder are unpacked; files in its
        /// subfolders or elsewhere in the archive are ignored.
        /// </summary>
        private const string CarpetaFicherosParaSubir = "Ficheros";
        /// <summary>
        /// Raised with the sender, a level and a message that is prefixed by the calling member's
        /// name unless an empty origin is passed explicitly.
        /// </summary>
        public event Log.OnLogEventHandler OnLog;
        public string NombreFicheroPaquete { get; set; }
        /// <summary>
        /// Si se pone a false se descomprime en temporal.
        /// En caso de que solo haya que actualizar el FPGA en imposible hacerlo en memoria.
        /// </summary>
        public bool DescomprimirEnMemoria { get; set; }
        /// <summary>
        /// Path para extraer el proceso (fichero .efubat) y los ficheros que lo necesitan
        /// </summary>
        public string PathTemporal { get; set; }
        /// <summary>
        /// Tiempo, en segundos, entre la comprobación de que el servidor está correcto.
        /// </summary>
        public int PeriodoVerificacion { get; set; } = 60;
        /// <summary>
        /// Tiempo de espera del servidor en saber si ha actualizado un equipo.
        /// </summary>
        public int TimeOutVerificacion { get; set; } = 30;
        /// <summary>
        /// Keyed by the bare file name of each Ficheros entry, so CARGA origins must use that name
        /// without the folder part.
        /// </summary>
        public Dictionary<string, MemoryStream> FicherosEnMemoria { get; set; } = new Dictionary<string, MemoryStream>();
        /// <summary>
        /// Maps each bare file name to the full path of its ZALREBEX_NNN.tmp copy under
        /// PathTemporal.
        /// </summary>
        public Dictionary<string, string> FicherosEnTemporal { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Filled by OPCION lines and looked up by the SI and SINO commands during validation.
        /// </summary>
        public Dictionary<string, OpcionBool> OpcionesBool { get; private set; } = new Dictionary<string, OpcionBool>();
        /// <summary>
        /// Filled by PARAMETROINT lines and looked up by the SICERO and SINOCERO commands during
        /// validation.
        /// </summary>
        public Dictionary<string, ParametroInt> ParametrosInt { get; private set; } = new Dictionary<string, ParametroInt>();
        /// <summary>
        /// Filled by MENSAJE lines, keyed by message identifier, and looked up by MUESTRA commands.
        /// </summary>
        public Dictionary<string, TextoLocalizable> Mensajes { get; private set; } = new Dictionary<string, TextoLocalizable>();

        /// <summary>
        /// Holds every non-empty line inside a PROCESO block except FINPROCESO, in file order,
        /// whether or not validation flagged it.
        /// </summary>
        internal List<LineaComando> Comandos { get; set; } = new List<LineaComando>();

        ////////// del fichero _bat
        /// <summary>
        /// Formato de fecha: yyyy-MM-ddTHH:mm:ss  --> 2016-09-16T19:09:37
        /// </summary>
        public string Fecha { get; set; }
        /// <summary>
        /// Split from the MODELOS value on '|'; stays null when that key is absent.
        /// </summary>
        public string[] ModelosAplicables { get; set; }
        public string[] NumerosSerieAplicalbles { get; set; }
        public VersiónFirmwareEquipo VersionMinima { get; set; }
        public VersiónFirmwareEquipo VersionMaxima { get; set; }
        public VersiónFirmwareEquipo Version { get; set; }
        public List<string> ListaErrores { get; private set; } = new List<string>();
        /// <summary>
        /// Stays 1 unless EFUVERSION sets it; values above 1 turn on command validation, but only
        /// for PROCESO lines read after it.
        /// </summary>
        public int EfuVersion { get; private set; } = 1;

        /// <summary>
        /// True when the .efubat text was found and the Ficheros entries were unpacked without an
        /// exception.
        /// </summary>
        public bool Cargado { get; private set; }
        /// <summary>
        /// Set only at the end of parsing, so it stays false whenever extraction fails and parsing
        /// is skipped.
        /// </summary>
        public bool Correcto { get; private set; }
        public string Error
        {
            get
            {
                // With one error 'A' this returns 'A'; with 'A' and 'B' it returns 'A', CRLF, 'B'.
                if (ListaErrores.Count == 0) return "";
                return string.Join("\r\n", ListaErrores);
            }
        }

        public PaqueteActualización()
        {
        }
        /// <summary>
        /// Only ListaErrores is reset here; the file maps, the option, parameter and message tables
        /// and the command list keep any entries added by an earlier call.
        /// </summary>
        public void Carga()
        {
            // Both flags start false so a failed or partial load never leaves the result of a
            // previous load visible.
            Correcto = false;
            Cargado = false;
            this.ListaErrores.Clear();
            // An empty result, from a missing entry or a failed read, ends Carga with nothing
            // logged here; a read error is already in ListaErrores.
            string ProcesoEnString = ExtraeFicheroAString(NombreFicheroPaquete, NombreFicheroProceso);
            if (!string.IsNullOrEmpty(ProcesoEnString))
            {
                // Files are unpacked before parsing because CARGA validation checks each origin
                // against the unpacked file map.
                if (DescomprimirEnMemoria) Cargado = DescomprimeFicherosEnMemoria();
                else Cargado = DescomprimeFicherosEnDisco();
                if (Cargado)
                {
                    // Parsing runs only after a successful unpack, and Correcto is decided inside
                    // it.
                    CargaFicheroEfuBat(ProcesoEnString);
                }
                // Si ha ido bien la carga de ficheros y la validación del proceso, marco que ha ido bien todo
                if (Cargado && Correcto) LanzaOnLog(ZALREBEX.Log.NivelesLog.Info, "Paquete actualización " + NombreFicheroPaquete + " leído correctamente", "");
                else LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, "Paquete actualización " + NombreFicheroPaquete + " no leído correctamente", "");
            }
        }
        /// <summary>
        /// Reads key=value header lines until PROCESO, then command lines until FINPROCESO, then
        /// header lines again. Header order matters: EFUVERSION, OPCION, PARAMETROINT and MENSAJE
        /// must come before the PROCESO line whose commands refer to them, or the checks will not
        /// find them.
        /// </summary>
        private void CargaFicheroEfuBat(string Definiciones)
        {
            string[] CamposDeLinea;
            string Linea = "";
            string LineaSinComentarios;
            // True between a PROCESO line and its FINPROCESO line.
            bool EstoyProcesando = false;
            // Set when PROCESO is read with EfuVersion above 1 and never cleared, so any later
            // PROCESO block is validated too.
            bool EstoyEnBloqueProceso = false;
            try
            {
                // Only CRLF breaks lines; text with bare LF endings arrives here as one long line.
                string[] arrayDefiniciones = Definiciones.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                for (int i = 0; i < arrayDefiniciones.Length; i++)
                {
                    Linea = arrayDefiniciones[i];
                    // Elimino los comentarios y los espacios blancos
                    int comment_pos = Linea.IndexOf('#');
                    if (comment_pos != -1) LineaSinComentarios = Linea.Substring(0, comment_pos).Trim();
                    else LineaSinComentarios = Linea.Trim();
                    if (!EstoyProcesando)
                    {
                        // Divido la línea
                        CamposDeLinea = LineaSinComentarios.Split('=');
                        // Si no hay campos vacío o si no está definida la opción, me salto la línea
                        if (CamposDeLinea.Length == 0) continue;
                        // Keys match case-insensitively after ToUpper. The value is field 1, the
                        // text between the first and second '='. A key with no '=' has no field 1,
                        // so indexing it throws and the catch below ends parsing.
                        switch (CamposDeLinea[0].ToUpper())
                        {
                            // Blank and comment-only lines reduce to an empty key and are skipped.
                            case "":
                                // No hacer nada
                                break;
                            // This key and REVISION are accepted and ignored.
                            case "TIEMPOACTUALIZACION":
                                // No hacer nada
                                break;
                            case "REVISION":
                                // No hacer nada
                                break;
                            // A non-numeric value is skipped without an error, and EfuVersion
                            // keeps its previous value.
                            case "EFUVERSION":
                                int vefu;
                                // La versión del formato de paquete de actualización EFUVERSION se ha de definir antes que PROCESO
                                if (int.TryParse(CamposDeLinea[1], out vefu))
                                {
                                    EfuVersion = vefu;
                                }
                                break;
                            case "FECHA":
                                Fecha = CamposDeLinea[1];
                                break;
                            case "MODELOS":
                                // 'MODELOS=A|B' gives ModelosAplicables { "A", "B" }.
                                ModelosAplicables = CamposDeLinea[1].Split('|');
                                break;
                            case "VERSION":
                                Version = new VersiónFirmwareEquipo(CamposDeLinea[1]);
                                break;
                            case "MINVERSION":
                                VersionMinima = new VersiónFirmwareEquipo(CamposDeLinea[1]);
                                break;
                            case "MAXVERSION":
                                VersionMaxima = new VersiónFirmwareEquipo(CamposDeLinea[1]);
                                break;
                            case "NUMSSERIE":
                                NumerosSerieAplicalbles = CamposDeLinea[1].Split('|');
                                break;
                            case "PERIODOVERIFICACION":
                                int sTemporal = -1;
                                // A non-numeric value keeps the default of 60 and records an
                                // error; no range check is made, so 0 or negative numbers are
                                // stored as given.
                                if (int.TryParse(CamposDeLinea[1], out sTemporal))
                                {
                                    PeriodoVerificacion = sTemporal;
                                }
                                else
                                {
                                    NotificaErrorEfuBat(LineaSinComentarios, "El valor debe ser un entero");
                                }
                                break;
                            case "TIMEOUTVERIFICACION":
                                int toTemporal = -1;
                                // Same rule as PERIODOVERIFICACION, with the default of 30 kept
                                // when parsing fails.
                                if (int.TryParse(CamposDeLinea[1], out toTemporal))
                                {
                                    TimeOutVerificacion = toTemporal;
                                }
                                else
                                {
                                    NotificaErrorEfuBat(LineaSinComentarios, "El valor debe ser un entero");
                                }
                                break;
                            case "OPCION":
                                // The value goes to OpcionBool. A second option with the same
                                // Nombre makes Add throw, and the outer catch turns that into one
                                // error and stops reading the remaining lines.
                                OpcionBool Opcion = new OpcionBool(CamposDeLinea[1]);
                                if (Opcion != null)
                                {
                                    OpcionesBool.Add(Opcion.Nombre, Opcion);
                                }
                                else
                                {
                                    NotificaErrorEfuBat(LineaSinComentarios, "Error en definición de opción booleana");
                                }
                                break;
                            case "PARAMETROINT":
                                // Same duplicate rule as OPCION, keyed by the parameter's Nombre.
                                ParametroInt pint = new ParametroInt(CamposDeLinea[1]);
                                if (pint != null)
                                {
                                    ParametrosInt.Add(pint.Nombre, pint);
                                }
                                else
                                {
                                    NotificaErrorEfuBat(LineaSinComentarios, "Error en definición de parámetro entero");
                                }
                                break;
                            case "MENSAJE":
                                // Without tooltips the value reads as
                                // identifier|language|text|language|text. 'M1|es|Hola|en|Hello'
                                // gives es→Hola and en→Hello, with es as the fallback when the UI
                                // language is missing. An empty value makes the constructor throw,
                                // which ends parsing through the catch.
                                TextoLocalizable tl = new TextoLocalizable(CamposDeLinea[1], false);
                                if (tl != null)
                                {
                                    Mensajes.Add(tl.Identificador, tl);
                                }
                                else
                                {
                                    NotificaErrorEfuBat(LineaSinComentarios, "Error en definición de mensaje");
                                }
                                break;
                            case "PROCESO":
                                // From the next line on, lines are read as commands. Validation is
                                // chosen here, so an EFUVERSION line must come before this line to
                                // enable the checks.
                                EstoyProcesando = true;
                                if (EfuVersion > 1)
                                {
                                    EstoyEnBloqueProceso = true;
                                    LanzaOnLog(ZALREBEX.Log.NivelesLog.Debug, "Se inicia la verificación de la sintaxis del proceso");
                                }
                                break;
                            default:
                                // Opción desconocida
                                NotificaErrorEfuBat(LineaSinComentarios, "Opción no contemplada");
                                break;
                        }
                    }
                    else
                    {
                        // Estamos procesando el proceso de actualización
                        if (!string.IsNullOrEmpty(LineaSinComentarios))
                        {
                            // Leemos la línea en dos campos (si procede)
                            LineaComando lineaComando = new LineaComando(LineaSinComentarios);
                            // FINPROCESO is consumed here and never stored, switching back to
                            // header lines; a later PROCESO line opens another block that appends
                            // to the same list.
                            if (lineaComando.Comando.ToUpper() == "FINPROCESO")
                            {
                                // Damos fin al proceso, ya no se procesan más líneas
                                EstoyProcesando = false;
                                continue;
                            }
                            // The command is stored before validation, so Comandos also holds
                            // lines that produced errors.
                            this.Comandos.Add(lineaComando);
                            if (EstoyEnBloqueProceso)
                            {
                                switch (lineaComando.Comando.ToUpper())
                                {
                                    case "CARGA":
                                        // Needs exactly an origin and a destination. The origin is
                                        // looked up by bare file name in whichever map the chosen
                                        // unpack mode filled.
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length == 2)
                                        {
                                            string Origen = lineaComando.Parametros[0];
                                            string Destino = lineaComando.Parametros[1];
                                            bool Existe;
                                            if (this.DescomprimirEnMemoria) Existe = this.FicherosEnMemoria.ContainsKey(Origen);
                                            else Existe = this.FicherosEnTemporal.ContainsKey(Origen);
                                            if (!Existe)
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "No existe el fichero de origen '" + Origen + "'");
                                            }
                                            if (string.IsNullOrEmpty(Destino))
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "El fichero de destino está vacío");
                                            }
                                        }
                                        else
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "Número de parámetros incorrecto. Sintaxis correcta: Carga (Fichero),(Destino)");
                                        }
                                        break;
                                    case "EJECUTA":
                                    case "EJECUTAYESPERA":
                                        // Both forms need one or more parameters; nothing further
                                        // is checked about them.
                                        if (lineaComando.Parametros == null || lineaComando.Parametros.Length == 0)
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "Al menos ha de haber un parámetro. Sintaxis correcta: EjecutaYEspera (comando)");
                                        }
                                        break;
                                    case "MUESTRA":
                                        // Takes a message identifier and an optional whole number
                                        // of seconds, so one or two parameters. The identifier
                                        // must already be in Mensajes from a MENSAJE line read
                                        // earlier.
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length > 0 && lineaComando.Parametros.Length < 3)
                                        {
                                            // Tenemos que buscar el mensaje en la tabla de mensajes
                                            if (!this.Mensajes.ContainsKey(lineaComando.Parametros[0]))
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "El mensaje '" + lineaComando.Parametros[0] + "' no está definido");
                                            }
                                            int numero;
                                            // A second parameter that does not parse as int, such
                                            // as 'x', is flagged; with one parameter this check is
                                            // skipped.
                                            if (lineaComando.Parametros.Length > 1 && !int.TryParse(lineaComando.Parametros[1], out numero))
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "El segundo parámetro (segundos de duracíon) ha de ser un número entero");
                                            }
                                        }
                                        else
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "Número incorrecto de parámetros. sintaxis correcta: Muestra (Mensaje), [(Tiempo barra progreso)]");
                                        }
                                        break;
                                    case "SI":
                                    case "SINO":
                                        // Needs exactly one parameter, which must name an option
                                        // from an earlier OPCION line.
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length == 1)
                                        {
                                            // Comprobamos que la opción existe en la lista de opciones
                                            if (!this.OpcionesBool.ContainsKey(lineaComando.Parametros[0]))
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "La opción '" + lineaComando.Parametros[0] + "' no está definida");
                                            }
                                        }
                                        else
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "Falta el nombre de la opción a comprobar.");
                                        }
                                        break;
                                    case "SICERO":
                                    case "SINOCERO":
                                        // Same shape as SI, but the name must be an entry from an
                                        // earlier PARAMETROINT line.
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length == 1)
                                        {
                                            // Comprobamos que la opción existe en la lista de opciones
                                            if (!this.ParametrosInt.ContainsKey(lineaComando.Parametros[0]))
                                            {
                                                NotificaErrorEfuBat(LineaSinComentarios, "La opción '" + lineaComando.Parametros[0] + "' no está definida");
                                            }
                                        }
                                        else
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "Falta el nombre de la opción a comprobar.");
                                        }
                                        break;
                                    case "FINSI":
                                    case "FINSINO":
                                    case "VERIFICARVERSION":
                                        // These block markers and VERIFICARVERSION take no
                                        // parameters.
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length > 0)
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "No se aceptan parámetros");
                                        }
                                        break;
                                    case "FINPROCESO":
                                        EstoyProcesando = false;
                                        if (lineaComando.Parametros != null && lineaComando.Parametros.Length > 0)
                                        {
                                            NotificaErrorEfuBat(LineaSinComentarios, "No se aceptan parámetros");
                                        }
                                        break;
                                    // Any other command name in a validated block is reported as
                                    // unknown, although it is already in Comandos.
                                    default:
                                        NotificaErrorEfuBat(LineaSinComentarios, string.Format("Comando no reconocido '{0}'", lineaComando));
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string MensajeError = "Error parseando línea '" + Linea + "': " + exc.Message;
                LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, MensajeError);
                NotificaErrorEfuBat(Linea, MensajeError);
            }
            // Counts every error on the list, including any added while the .efubat text was
            // extracted earlier in Carga.
            this.Correcto = (ListaErrores.Count == 0);
        }


        /// <summary>
        /// No carga el fichero _bat
        /// </summary>
        private bool DescomprimeFicherosEnMemoria()
        {
            bool ret = false;
            ZipFile zf = null;
            try
            {
                // The file stream is handed to ZipFile and closed together with it in the finally
                // block.
                zf = new ZipFile(File.OpenRead(NombreFicheroPaquete));
                zf.Password = SEC2.P2b();
                // Entries are visited in archive order, and folder entries are skipped by the
                // IsFile test.
                foreach (ZipEntry zipEntry in zf)
                {
                    if (zipEntry.IsFile)
                    {
                        string nombreFichero = Path.GetFileName(zipEntry.Name);
                        // For 'Ficheros/fw.bin' the directory is 'Ficheros' and the key is
                        // 'fw.bin'; 'Ficheros/sub/fw.bin' does not match and is skipped.
                        string directorio = Path.GetDirectoryName(zipEntry.Name);
                        if (directorio == CarpetaFicherosParaSubir)
                        {
                            byte[] buffer = new byte[4096];         // 4K es óptimo
                            Stream FicheroComprimido = zf.GetInputStream(zipEntry);
                            // The copy leaves each MemoryStream positioned at its end, so a reader
                            // must seek back to zero before reading.
                            MemoryStream FicheroDescomprimido = new MemoryStream();
                            StreamUtils.Copy(FicheroComprimido, FicheroDescomprimido, buffer);
                            // Two entries with the same file name make Add throw, and the catch
                            // then reports failure for the whole unpack.
                            FicherosEnMemoria.Add(nombreFichero, FicheroDescomprimido);
                        }
                    }
                }
                // A package with no Ficheros entries still succeeds, with an empty map.
                ret = true;
            }
            catch (Exception exc)
            {
                LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, "Excepción: " + exc.Message);
                ListaErrores.Add("Error descomprimiendo:" + exc.Message);
                ret = false;
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
            return ret;
        }


        /// <summary>
        /// No carga el fichero _bat
        /// </summary>
        private bool DescomprimeFicherosEnDisco()
        {
            bool ret = false;
            // Counts only the files actually written and gives each its numbered temporary name.
            int i = 0;
            ZipFile zf = null;
            try
            {
                // Nos aseguramos de que la carpeta Temporal está vacía
                BorraCarpetaTemporal();

                // Descomprimimos en la carpeta Temporal
                zf = new ZipFile(File.OpenRead(NombreFicheroPaquete));
                zf.Password = SEC2.P2b();
                foreach (ZipEntry zipEntry in zf)
                {
                    if (zipEntry.IsFile)
                    {
                        string nombreFichero = Path.GetFileName(zipEntry.Name);
                        string directorio = Path.GetDirectoryName(zipEntry.Name);
                        if (directorio == CarpetaFicherosParaSubir)
                        {
                            Stream FicheroComprimido = zf.GetInputStream(zipEntry);
                            byte[] buffer = new byte[4096];
                            // Operaciones sobre el fichero comprimido
                            string NombreTemporal = string.Format("ZALREBEX_{0:D3}.tmp", i);
                            // The path is checked per entry, so a missing PathTemporal fails only
                            // when at least one Ficheros entry exists.
                            if (!string.IsNullOrEmpty(this.PathTemporal))
                            {
                                string fullname = Path.Combine(this.PathTemporal, NombreTemporal);
                                string directoryname = Path.GetDirectoryName(fullname);
                                // Recreates the folder that BorraCarpetaTemporal may have just
                                // removed.
                                if (directoryname.Length > 0)
                                    Directory.CreateDirectory(directoryname);

                                using (FileStream streamWriter = File.Create(fullname))
                                {
                                    StreamUtils.Copy(FicheroComprimido, streamWriter, buffer);
                                }
                                // Keyed by the original file name so that CARGA origins resolve to
                                // the temporary path; a duplicate name throws as in memory mode.
                                FicherosEnTemporal.Add(nombreFichero, fullname);
                                i++;
                            }
                            else
                            {
                                // Caught below, so the unpack returns false with this message in
                                // ListaErrores.
                                throw new Exception("No se ha definido el path temporal");
                            }
                        }
                    }
                }
                ret = true;
            }
            catch (Exception exc)
            {
                LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, "Excepción: " + exc.Message);
                ListaErrores.Add("Error descomprimiendo ficheros: " + exc.Message);
                ret = false;
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
            return ret;
        }
        /// <summary>
        /// Deletes PathTemporal and all its contents, so it must point to a folder used only for
        /// this package. A failure is logged but not added to ListaErrores, and unpacking goes on.
        /// </summary>
        private void BorraCarpetaTemporal()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.PathTemporal) && Directory.Exists(this.PathTemporal))
                {
                    Directory.Delete(this.PathTemporal, true);
                }
            }
            catch (Exception exc)
            {
                LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, "Excepción: " + exc.Message);
            }
        }
        /// <summary>
        /// Extraigo un fichero del paquete y lo almaceno en un string.
        /// </summary>
        /// <param name="FicheroComprimido">Ruta al paquete de actualización</param>
        /// <param name="FicheroAExtraer">Fichero a buscar</param>
        /// <returns> El fichero en formato string</returns>
        public string ExtraeFicheroAString(string FicheroComprimido, string FicheroAExtraer)
        {
            // Stays empty when no entry matches, so Carga treats a missing process file the same
            // as a read failure.
            string ret = "";
            ZipFile zf = null;
            try
            {
                zf = new ZipFile(File.OpenRead(FicheroComprimido));
                zf.Password = SEC2.P2b();
                foreach (ZipEntry zipEntry in zf)
                {
                    // The name must equal the full entry path; if several entries match, the last
                    // one decoded wins.
                    if (zipEntry.IsFile && zipEntry.Name == FicheroAExtraer)
                    {
                        byte[] buffer = new byte[4096];         // 4K es óptimo
                        Stream FicheroComprimido1 = zf.GetInputStream(zipEntry);
                        using (MemoryStream FicheroDescomprimidoEnMemoria = new MemoryStream())
                        {
                            StreamUtils.Copy(FicheroComprimido1, FicheroDescomprimidoEnMemoria, buffer);
                            // Bytes are decoded with code page 1252, one byte per character.
                            ret = System.Text.Encoding.GetEncoding(1252).GetString(FicheroDescomprimidoEnMemoria.ToArray());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, "Excepción: " + exc.Message);
                ListaErrores.Add("Error extrayendo fichero .efubat:" + exc.Message);
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
            return ret;
        }
        /// <summary>
        /// Removes the extraction folder and every ZALREBEX_NNN.tmp file in it; when PathTemporal
        /// is empty nothing is deleted.
        /// </summary>
        public void Dispose()
        {
            this.BorraCarpetaTemporal();
        }
        #region funciones privadas
        /// <summary>
        /// Formats every parse error the same way and adds it to ListaErrores, which decides
        /// Correcto. It logs with an empty origin, so no member prefix is added.
        /// </summary>
        private void NotificaErrorEfuBat(string LineaConError, string Error)
        {
            string sError = "Error en línea fichero .efubat: '" + LineaConError + "': " + Error;
            ListaErrores.Add(sError);
            LanzaOnLog(ZALREBEX.Log.NivelesLog.Error, sError, "");
        }
        private void LanzaOnLog(ZALREBEX.Log.NivelesLog Nivel, string Mensaje, [CallerMemberName]string Origen = "")
        {
            // Origen defaults to the calling member's name, so the PROCESO debug message logs as
            // 'CargaFicheroEfuBat-->Se inicia la verificación…', while an explicit "" leaves the
            // text alone.
            string MensajeTotal = (Origen == "") ? Mensaje : Origen + "-->" + Mensaje;
            // Nothing is sent when no handler is attached.
            OnLog?.Invoke(this, Nivel, MensajeTotal);
        }
        #endregion
    }
}
