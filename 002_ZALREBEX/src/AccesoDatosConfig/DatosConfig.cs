/*
 * Keeps a program's configuration in one SQLite file, opened through a shared static connection
 * and mirrored into static in-memory tables. Abre copies a default file on first run, then opens
 * and checks the connection and loads the parameter table. It then upgrades the schema step by
 * step toward the requested version and, only when the versions match, loads devices, synoptic
 * data and remote events. Each Lee method replaces its public collection, and each Guarda method
 * writes one back by emptying the table and inserting every item again. Most errors are reported
 * through OnLog and OnError rather than thrown.
 */
using ZALREBEX.Definiciones;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;

namespace ZALREBEX.AccesoDatosConfig
{
    /// <summary>
    /// All state is static, so every caller shares one connection and one set of cached tables;
    /// Abre must run before any other member touches BdConfig.
    /// </summary>
    public static class DatosConfig
    {
        /// <summary>
        /// Shared connection used by every query here; it stays null until Abre creates it and is
        /// disposed by Cierra.
        /// </summary>
        public static SQLiteConnection BdConfig;

        public delegate void OnErrorEvenHandler(string Error);

        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscriber does not
        /// throw.
        /// </summary>
        public static event OnErrorEvenHandler OnError = (a)=>{ };

        public static event Log.OnLogStaticEventHandler OnLog = (a,c)=>{ };

        /// <summary>
        /// One row of the Parámetros table held in memory; ValorPorDefecto is what
        /// RevierteParámetro and RevierteTodosParámetros copy back into Valor.
        /// </summary>
        public class Parámetro
        {
            public string Nombre { get; set; } = "";

            public string Valor { get; set; } = "";

            public string ValorPorDefecto { get; set; } = "";
        }

        /// <summary>
        /// Cache of the Parámetros table keyed by name, rebuilt by LeeTablaParámetros; every
        /// parameter getter reads only from it, and it is null before the first Abre.
        /// </summary>
        private static Dictionary<string, Parámetro> TablaParámetros;
        /// <summary>
        /// The table-name constants are used only to build the DELETE statements that empty a table
        /// before it is saved again.
        /// </summary>
        private const string TablaAccionesSinoptico = "AccionesSinoptico";
        /// <summary>
        /// Filled by the Lee methods and written back by the Guarda methods; a read assigns a new
        /// list, so references taken earlier keep the old contents.
        /// </summary>
        public static List<DatosAccionSinopticoBD> AccionesSinoptico = new List<DatosAccionSinopticoBD>();
        private const string TablaActivadoresSinoptico = "ActivadoresSinoptico";
        public static List<DatosActivadorSinopticoBD> ActivadoresSinoptico = new List<DatosActivadorSinopticoBD>();
        /// <summary>
        /// Devices keyed by serial number; null until LeeEquipos runs, and AñadeTodosEquipos reads
        /// it on every save.
        /// </summary>
        public static Dictionary<string, DatosEquipoBD> Equipos;
        /// <summary>
        /// Starts signalled so the first GuardaEquipos call passes at once; later calls wait for
        /// the previous save to set it again.
        /// </summary>
        private static AutoResetEvent PermisoGuardarEquipos = new AutoResetEvent(true);
        private const string TablaEventosRemotos = "EventosRemotos";
        /// <summary>
        /// Null until Abre reads it, which happens only for versions that have remote events.
        /// </summary>
        public static List<DatosEventoRemotoBD> EventosRemotos;

        /// <summary>
        /// Version found in the file, possibly raised by the upgrades in Abre; it is compared with
        /// the requested version before the data tables are read.
        /// </summary>
        public static VersionBaseDatos Version { get; private set; }

        public static string TituloDialogos { get; set; } = "ZALREBEX";

        /// <summary>
        /// Source of the default file content, copied and then closed by Abre when the
        /// configuration file does not exist.
        /// </summary>
        public static System.IO.Stream FicheroConfigDefecto { get; set; }

        /// <summary>
        /// Plain concatenation, so PathFicheroConfig must end with a separator; with the defaults
        /// the result is ..\..\ZALREBEX_Lite_Data.db.
        /// </summary>
        public static string FicheroConfig
        {
            get
            {
                return PathFicheroConfig + NombreFicheroConfig;
            }
        }

        public static string PathFicheroConfig { get; set; } = "..\\..\\";

        public static string NombreFicheroConfig { get; set; } = "ZALREBEX_Lite_Data.db";
        
        /// <summary>
        /// Goes into the connection string in Abre and is also used to key a freshly copied default
        /// file.
        /// </summary>
        public static string Password { get; set; }

        /// <summary>
        /// True only after Abre finds the requested version and reads the data tables; Cierra and a
        /// version mismatch set it to false.
        /// </summary>
        public static bool Abierta { get; private set; }

        /// <summary>
        /// Parses the text into a VersionBaseDatos and runs the full open sequence with it.
        /// </summary>
        public static void Abre(string VersionDeseada)
        {
            Abre(new VersionBaseDatos(VersionDeseada));
        }

        /// <summary>
        /// Opens the file, upgrades it toward VersionDeseada and loads the data. Failures are
        /// logged and raised through OnError instead of being thrown, and an exception leaves
        /// Abierta with whatever value it had before.
        /// </summary>
        public static void Abre(VersionBaseDatos VersionDeseada)
        {
            try
            {
                //Compruebo si hay que crear el fichero de configuración por ser la primera vez que se ejecuta
                if (!System.IO.File.Exists(FicheroConfig))
                {
                    //Si no existe la carpeta la creo para poder copiar el archivo
                    if (!Directory.Exists(PathFicheroConfig))
                    {
                        System.IO.Directory.CreateDirectory(PathFicheroConfig);
                        LanzaOnLog(Log.NivelesLog.Warning, "No existe la carpeta '" + PathFicheroConfig + "'. Se ha creado");
                    }

                    //y copio el archivo
                    if (FicheroConfigDefecto != null)
                    {                    
                        // The default stream is closed after the copy, so it cannot be read again
                        // for a later creation in the same process.
                        Stream canalDestino = System.IO.File.OpenWrite(FicheroConfig);                        
                        FicheroConfigDefecto.CopyTo(canalDestino);
                        FicheroConfigDefecto.Close();
                        canalDestino.Close();                                 
                        // The default copy is a plain file: it is keyed with Password before it is opened.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            using (SQLiteConnection copia = new SQLiteConnection("data source=" + FicheroConfig + ";"))
                            {
                                copia.Open();
                                copia.ChangePassword(Password);
                            }
                        }
                        LanzaOnLog(Log.NivelesLog.Warning, "No se ha encontrado el archivo de configuración '" + FicheroConfig + "'. Se crea con los valores por defecto. Esto es normal en la primera ejecución.");
                    }
                }

                // This connection serves every later query in the class until Cierra disposes it.
                BdConfig = new SQLiteConnection("data source=" + FicheroConfig + ";Password="+Password + ";");
                BdConfig.Open();
                // A wrong Password reads as "file is not a database": it stops here, not as a Lite_V1 file to upgrade.
                new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master", BdConfig).ExecuteScalar();

                // Parameters are loaded first because the stored version lives among them as the
                // VersionBD row.
                LeeTablaParámetros();

                //Leo la versión actual del fichero de configuración
                if (TablaParámetros.ContainsKey("VersionBD"))
                {
                    // The stored text is parsed into the application type and number that pick the
                    // upgrade branch below.
                    Version = new VersionBaseDatos(ParámetroString("VersionBD"));
                }
                else
                {
                    //la primera versión de LITE no tenía este parámero en la BD
                    Version = new VersionBaseDatos("LITE_V1");
                }         

                // Upgrades run as a chain, and each block checks the version the previous one may
                // have just set. A Lite_V1 file asked for version 5 goes from V1 to V2, then V2 to
                // V3, then V3 to V5; asked for 4, it stops at V4 instead.
                if (Version.TipoAplicacion == Definiciones.TiposAplicacion.Lite)
                {
                    if (Version.Version == 1)
                    {
                        if (VersionDeseada.Version > 1)
                        {
                            // VersionBD is created here because V1 files have no such row; later
                            // steps only update it with GuardaParámetro.
                            CreaParámetro("VersionBD", "Lite_V2", "Version de la base de datos", "Lite_V2");
                            CreaParámetro("TiempoRefrescoEstadoUDP", "2000", "Periodo (ms) de refresco de estado para protocolo UDP", "2000");
                            CreaParámetro("DriverUDP_Timeout", "1000", "Time-out para protocolo comunicaciones UDP", "1000");
                            // CreaParámetro inserts rows without adding them to TablaParámetros,
                            // so the table is read again to make the new parameters visible.
                            LeeTablaParámetros();
                            Version = new VersionBaseDatos("LITE_V2");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'Lite_V1' a 'Lite_V2'");
                        }
                    }

                    if (Version.Version == 2)
                    {
                        if (VersionDeseada.Version > 2)
                        {
                            AñadeCampoATabla("Equipos", "Simulado", "INTEGER", "0");
                            Version = new VersionBaseDatos("LITE_V3");
                            GuardaParámetro("VersionBD", "Lite_V3");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'Lite_V2' a 'Lite_V3'");
                        }
                    }

                    if (Version.Version == 3)
                    {
                        // Only an exact request for 4 takes this step; a request for 5 skips it
                        // and falls to the next block, which still sees version 3.
                        if (VersionDeseada.Version == 4)
                        {
                            AñadeCampoATabla("Equipos", "ForzarHTTP", "INTEGER", "0");
                            Version = new VersionBaseDatos("LITE_V4");
                            GuardaParámetro("VersionBD", "Lite_V4");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'Lite_V3' a 'Lite_V4'");
                        }
                    }

                    if (Version.Version == 3)
                    {
                        if (VersionDeseada.Version == 5)
                        {
                            // The default is passed already quoted because AñadeCampoATabla puts
                            // it into the SQL text as it is, giving DEFAULT('').
                            AñadeCampoATabla("Equipos", "Filtros", "TEXT", "''");
                            Version = new VersionBaseDatos("LITE_V5");
                            GuardaParámetro("VersionBD", "Lite_V5");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'Lite_V3' a 'Lite_V5'");
                        }
                    }
                }

                // Pro files have their own single upgrade step, taken only on an exact request for
                // version 2.
                if (Version.TipoAplicacion == Definiciones.TiposAplicacion.ProVieja)
                {
                    if (Version.Version == 1)
                    {
                        if (VersionDeseada.Version == 2)
                        {
                            AñadeCampoATabla("Equipos", "Simulado", "INTEGER", "0");
                            Version = new VersionBaseDatos("Pro_V2");
                            GuardaParámetro("VersionBD", "Pro_V2");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'Pro_V1' a 'Pro_V2'");
                        }
                    }
                }

                if (Version.TipoAplicacion == Definiciones.TiposAplicacion.ProServer)
                {
                    if (Version.Version == 1)
                    {
                        if (VersionDeseada.Version==2)
                        {
                            AñadeCampoATabla("Equipos", "ForzarHTTP", "INTEGER", "0");
                            Version = new VersionBaseDatos("ProServer_V2");
                            GuardaParámetro("VersionBD", "ProServer_V2");
                            LanzaOnLog(Log.NivelesLog.Info, "Base datos configuración actualizada de 'ProServer_V1' a 'ProServer_V2'");
                        }                        
                    }
                }

                //Comprobamos si la versión leida coincide con la que queremos
                if (VersionDeseada == Version)
                {
                    // Data tables are read only when the upgraded version equals the requested
                    // one, since their columns depend on it; synoptic and remote-event tables are
                    // read only for versions that have them.
                    LeeEquipos();
                    if (Version.TieneSinoptico)
                    {
                        LeeActivadoresSinoptico();
                        LeeAccionesSinoptico();
                    }

                    if (Version.TieneEventosRemotos)
                    {
                        LeeEventosRemotos();
                    }
                    Abierta = true;                    
                    LanzaOnLog(Log.NivelesLog.Info, "Configuración leída correctamente");
                }
                else
                {
                    // On a mismatch the connection stays open, but Abierta is false and no device
                    // or synoptic data is loaded.
                    Abierta = false;
                    LanzaOnLog(Log.NivelesLog.Error, "La versión de la base de datos de configuración (" + Version.ToString() + ") no es la esperada (" + VersionDeseada.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here; upgrade statements that already
                // ran stay in the file, because each one runs on its own.
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError(ex.Message);
            }

        }

        /// <summary>
        /// Marks the configuration closed and disposes the shared connection; Abre must run again,
        /// building a new connection, before further use.
        /// </summary>
        public static void Cierra()
        {
            Abierta = false;
            BdConfig.Close();
            BdConfig.Dispose();
        }

        //Funciones para actualización de tablas en nuevas versiones 
        private static void AñadeCampoATabla(string NombreTabla, string NombreCampo, string TipoCampo, string ValorDefecto, bool PuedeTenerNull= true)
        {
            // Names and type are joined into the SQL text, so empty names and types outside
            // SQLite's five storage classes are rejected before anything is built.
            if (string.IsNullOrEmpty(NombreTabla))
            {
                throw new ArgumentNullException(nameof(NombreTabla));
            }

            if (string.IsNullOrEmpty(NombreCampo))
            {
                throw new ArgumentNullException(nameof(NombreCampo));
            }

            List<string> TiposCamponValidos = new List<string> { "BLOB", "INTEGER", "NUMERIC", "REAL", "TEXT" };
            if (!TiposCamponValidos.Contains(TipoCampo.ToUpper()))
            {
                throw new ArgumentException("El tipo de campo " + TipoCampo + " no es válido");
            }

            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(BdConfig))
                {
                    // For Equipos, Simulado, INTEGER and 0 the statement reads ALTER
                    // TABLE[Equipos] ADD COLUMN[Simulado] INTEGER DEFAULT(0) NULL; the default is
                    // inserted verbatim, so text defaults must arrive quoted.
                    string comando = "ALTER TABLE[" + NombreTabla + "] ADD COLUMN[" + NombreCampo + "] " + TipoCampo.ToUpper() + " DEFAULT(" + ValorDefecto + ") ";
                    comando += PuedeTenerNull ? "NULL;" : "NOT NULL;";
                    cmd.CommandText = comando;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                // Sin el campo la actualización no sigue: Abre no guarda la versión nueva y la base queda cerrada
                throw;
            }
        }


        /// <summary>
        /// CallerMemberName fills Origen with the calling member, so a message sent from Abre
        /// reaches OnLog as Abre-&gt;text.
        /// </summary>
        private static void LanzaOnLog(Log.NivelesLog Nivel, string Mensaje, [CallerMemberName]string Origen = "")
        {
            OnLog?.Invoke(Nivel, Origen+ "->" + Mensaje);
        }

        private static void LeeTablaParámetros()
        {
            // The dictionary is replaced before the query runs, so a failed read leaves it empty
            // rather than null.
            TablaParámetros = new Dictionary<string, Parámetro>();
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(BdConfig))
                {
                    cmd.CommandText = "SELECT * FROM Parámetros";
                    SQLiteDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        Parámetro P = new Parámetro {Nombre = dr["Parámetro"].ToString(), Valor = dr["Valor"].ToString(), ValorPorDefecto = dr["ValorDefecto"].ToString() };
                        // Add throws on a repeated name; the catch then ends the read and keeps
                        // the rows added so far.
                        TablaParámetros.Add(P.Nombre, P);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks the name up only in the in-memory cache; a missing name, or a cache not yet
        /// loaded, logs an error and returns the given default.
        /// </summary>
        public static string ParámetroString(string NombreParámetro, string ValorPorDefecto="")
        {
            if (TablaParámetros != null)
            {
                if (TablaParámetros.ContainsKey(NombreParámetro))
                {
                    return TablaParámetros[NombreParámetro].Valor;
                }
            }

            LanzaOnLog(Log.NivelesLog.Error, "El parámetro solicitado [" + NombreParámetro + "] no existe");
            return ValorPorDefecto;

        }

        public static int ParámetroInt(string NombreParámetro, int ValorPorDefecto = -1)
        {
            // ParámetroString returns an empty string for a missing name, and that fails TryParse,
            // so missing and non-numeric values both give ValorPorDefecto. For example, "2000"
            // gives 2000, while "abc" gives -1 unless another default is passed.
            string aux = ParámetroString(NombreParámetro);
            int retorno = ValorPorDefecto;
                       
            if (aux != null)
            {
                if (!int.TryParse(aux, out retorno))
                {
                    retorno = ValorPorDefecto;
                }
            }

            return retorno;
        }

        public static bool ParámetroBool(string NombreParámetro, bool ValorPorDefecto = false)
        {
            // Passing null as the fallback lets a missing parameter be told apart and return
            // ValorPorDefecto. A value that is present is true only for TRUE, SI, YES or -1 in any
            // letter case, so "si" gives true while "1" or an empty value gives false.
            string aux = ParámetroString(NombreParámetro, null);
            bool retorno = ValorPorDefecto;

            if (aux != null)
            {
                aux = aux.ToUpper();
                retorno = aux == "TRUE" || aux == "SI" || aux == "YES" || aux == "-1";
            }

            return retorno;
        }

        /// <summary>
        /// Changes only the in-memory value; SalvaTodosParámetros or GuardaParámetro is needed to
        /// write it to the database.
        /// </summary>
        public static void RevierteParámetro(string NombreParámetro)
        {
            if (TablaParámetros.ContainsKey(NombreParámetro))
            {
                TablaParámetros[NombreParámetro].Valor = TablaParámetros[NombreParámetro].ValorPorDefecto;
            }
            else
            {
                LanzaOnLog(Log.NivelesLog.Error, "El parámetro '" + NombreParámetro + "' no existe");
            }
        }

        /// <summary>
        /// Resets every cached parameter to its default in memory only; nothing is written until
        /// SalvaTodosParámetros runs.
        /// </summary>
        public static void RevierteTodosParámetros()
        {
            foreach(Parámetro P in TablaParámetros.Values)
            {
                P.Valor = P.ValorPorDefecto;
            }
        }

        /// <summary>
        /// An existing name is handled as an update of its value, and Comentario and ValorDefecto
        /// are ignored. A new name is inserted into the database only, not into TablaParámetros, so
        /// LeeTablaParámetros must run before the getters can see it. Returns false when the insert
        /// fails.
        /// </summary>
        public static bool CreaParámetro(string NombreParámetro, string Valor, string Comentario, string ValorDefecto)
        {
            /** Crea un parámetro en la BD */
            if (TablaParámetros.ContainsKey(NombreParámetro))
            {
                return GuardaParámetro(NombreParámetro, Valor);
            }

            try
            {
                SQLiteCommand sqlite_cmd = new SQLiteCommand(BdConfig);
                sqlite_cmd.CommandText = "INSERT INTO Parámetros( Parámetro,Valor,Comentario,ValorDefecto) VALUES(@Parametro,@Valor,@Comentario,@ValorDefecto); ";
                sqlite_cmd.Parameters.AddWithValue("@Parametro", NombreParámetro ?? "");
                sqlite_cmd.Parameters.AddWithValue("@Valor", Valor ?? "");
                sqlite_cmd.Parameters.AddWithValue("@Comentario", Comentario ?? "");
                sqlite_cmd.Parameters.AddWithValue("@ValorDefecto", ValorDefecto ?? "");
                sqlite_cmd.ExecuteScalar();
                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepcion: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Updates the cached value and, when Salvar is true, the database row. A name not in the
        /// cache goes to CreaParámetro instead, which inserts it whatever Salvar says and leaves
        /// the cache unchanged. That path returns true whatever CreaParámetro returned.
        /// </summary>
        public static bool GuardaParámetro(string NombreParámetro, string Valor, bool Salvar= true)
        {            
            try
            {
                //se guarda en memoria
                if (!TablaParámetros.ContainsKey(NombreParámetro))
                {
                    CreaParámetro(NombreParámetro, Valor, "", "");
                }
                else
                {
                    TablaParámetros[NombreParámetro].Valor = Valor;
                    
                    //y en la BD
                    if (Salvar)
                    {
                        SQLiteCommand sqlite_cmd = new SQLiteCommand(BdConfig);
                        sqlite_cmd.CommandText = "UPDATE Parámetros SET Valor=@Valor WHERE Parámetro=@Parametro";
                        sqlite_cmd.Parameters.AddWithValue("@Valor", Valor ?? "");
                        sqlite_cmd.Parameters.AddWithValue("@Parametro", NombreParámetro ?? "");
                        sqlite_cmd.ExecuteScalar();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepcion: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes every cached value back with one UPDATE per parameter and no transaction, so a
        /// failure stops the loop, keeps the earlier updates and returns false.
        /// </summary>
        public static bool SalvaTodosParámetros()
        {
            try
            {
                foreach (Parámetro P in TablaParámetros.Values)
                {
                    SQLiteCommand sqlite_cmd = new SQLiteCommand(BdConfig);
                    sqlite_cmd.CommandText = "UPDATE Parámetros SET Valor=@Valor WHERE Parámetro=@Parametro";
                    sqlite_cmd.Parameters.AddWithValue("@Valor", P.Valor ?? "");
                    sqlite_cmd.Parameters.AddWithValue("@Parametro", P.Nombre ?? "");
                    sqlite_cmd.ExecuteScalar();
                }
                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepcion: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The list is replaced before reading, so a failure leaves only the rows read so far.
        /// GeneradoAuto is stored as S or N, and only S, in either case, reads as true.
        /// </summary>
        private static bool LeeAccionesSinoptico()
        {
            try
            {
                AccionesSinoptico = new List<DatosAccionSinopticoBD>();
                SQLiteDataReader lector = new SQLiteCommand(BdConfig) { CommandText = "SELECT * FROM AccionesSinoptico" }.ExecuteReader();
                while (lector.Read())
                {
                    DatosAccionSinopticoBD D = new DatosAccionSinopticoBD();
                    D.IdIndicador = lector.GetString("IdIndicador", "");
                    D.TipoEvento = lector.GetString("TipoEvento", "");
                    D.TipoAccion = lector.GetString("Accion", "");
                    D.Parametro = lector.GetString("Parametro", "");
                    D.GeneradoAuto = lector.GetString("GeneradoAuto", "").ToUpper() == "S";
                    AccionesSinoptico.Add(D);
                }
                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error leyendo tabla AccionesSinoptico. Mensaje interno de error:\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rewrites the table from the list by deleting all rows and then inserting each item. Each
        /// step catches and reports its own error, so a failed delete still lets the inserts run,
        /// and one failed insert does not stop the others.
        /// </summary>
        public static void GuardaAccionesSinoptico()
        {
            BorraTablaAccionesSinoptico();
            if (AccionesSinoptico != null)
            {
                foreach (DatosAccionSinopticoBD D in AccionesSinoptico)
                {
                    AgregaAccionSinoptico(D);
                }
            }
        }

        private static void BorraTablaAccionesSinoptico()
        {
            string SQL = "DELETE FROM " + TablaAccionesSinoptico;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error borrando tabla AccionesSinoptico. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        private static void AgregaAccionSinoptico(DatosAccionSinopticoBD A)
        {
            string SQL;
            // The flag is stored as S or N, matching what LeeAccionesSinoptico reads back.
            string aux = A.GeneradoAuto ? "S" : "N";
            SQL="INSERT INTO AccionesSinoptico (IdIndicador,TipoEvento,Accion,Parametro,GeneradoAuto) ";
            SQL += "VALUES (@IdIndicador,@TipoEvento,@Accion,@Parametro,@GeneradoAuto);";
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.Parameters.AddWithValue("@IdIndicador", A.IdIndicador ?? "");
                    cmd.Parameters.AddWithValue("@TipoEvento", A.TipoEvento ?? "");
                    cmd.Parameters.AddWithValue("@Accion", A.TipoAccion ?? "");
                    cmd.Parameters.AddWithValue("@Parametro", A.Parametro ?? "");
                    cmd.Parameters.AddWithValue("@GeneradoAuto", aux);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error guardando tabla AccionesSinoptico. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as LeeAccionesSinoptico: the list is replaced and then filled row by row,
        /// with GeneradoAuto true only for S or s.
        /// </summary>
        private static bool LeeActivadoresSinoptico()
        {
            try
            {
                ActivadoresSinoptico = new List<DatosActivadorSinopticoBD>();
                SQLiteDataReader lector = new SQLiteCommand(BdConfig) { CommandText = "SELECT * FROM ActivadoresSinoptico" }.ExecuteReader();
                while (lector.Read())
                {
                    DatosActivadorSinopticoBD E = new DatosActivadorSinopticoBD();
                    E.NumeroSerieEquipo = lector.GetString("NumSerEquipo", "");
                    E.IdIndicador = lector.GetString("IdIndicador", "");
                    E.EstadoIndicador = lector.GetString("EstadoIndicador", "");
                    E.CondicionActivacion = lector.GetString("CondicionActivacion", "");
                    E.GeneradoAuto = lector.GetString("GeneradoAuto", "").ToUpper() == "S";
                    ActivadoresSinoptico.Add(E);
                }
                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error leyendo tabla ActivadoresSinoptico. Mensaje interno de error:\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Empties the table and inserts each item in list order, with errors reported per
        /// statement. A null item throws ArgumentNullException out of this method after the table
        /// has already been emptied.
        /// </summary>
        public static void GuardaActivadoresSinoptico()
        {
            BorraTablaActivadoresSinoptico();
            if (ActivadoresSinoptico != null)
            {
                foreach (DatosActivadorSinopticoBD E in ActivadoresSinoptico)
                {
                    AgregaActivadorSinoptico(E);
                }
            }
        }

        private static void BorraTablaActivadoresSinoptico()
        {
            string SQL = "DELETE FROM " + TablaActivadoresSinoptico;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error borrando tabla ActivadoresSinoptico. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        private static void AgregaActivadorSinoptico(DatosActivadorSinopticoBD E)
        {
            if (E == null)
            {
                throw new ArgumentNullException(nameof(E));
            }

            string SQL;
            string aux = E.GeneradoAuto ? "S" : "N";
            SQL = "INSERT INTO ActivadoresSinoptico (NumSerEquipo, IdIndicador, EstadoIndicador, CondicionActivacion,GeneradoAuto) ";
            SQL += "VALUES (@NumSerEquipo,@IdIndicador,@EstadoIndicador,@CondicionActivacion,@GeneradoAuto);";
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.Parameters.AddWithValue("@NumSerEquipo", E.NumeroSerieEquipo ?? "");
                    cmd.Parameters.AddWithValue("@IdIndicador", E.IdIndicador ?? "");
                    cmd.Parameters.AddWithValue("@EstadoIndicador", E.EstadoIndicador ?? "");
                    cmd.Parameters.AddWithValue("@CondicionActivacion", E.CondicionActivacion ?? "");
                    cmd.Parameters.AddWithValue("@GeneradoAuto", aux);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Excepción: " + ex.Message);
                OnError("Error guardando tabla ActivadoresSinoptico. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Fills Equipos keyed by serial number; a repeated serial makes Add throw, which ends the
        /// read with the devices added so far. Missing values fall back to the defaults given, such
        /// as Client for Modo and int.MinValue for Orden.
        /// </summary>
        private static void LeeEquipos()
        {            
            try
            {
                Equipos = new Dictionary<string, DatosEquipoBD>();
                SQLiteDataReader lector = new SQLiteCommand(BdConfig) { CommandText = "SELECT * FROM Equipos" }.ExecuteReader();
                while (lector.Read())
                {
                    DatosEquipoBD D = new DatosEquipoBD();
                    D.NumeroSerie = lector.GetString("NumSerie", "");
                    D.Nombre = lector.GetString("Nombre", "");
                    D.Modo = Conversiones.ParseModoTrabajo(lector.GetString("Modo", "Client"));
                    D.Modelo = DefModelos.StringToIdModelo(lector.GetString("Modelo", ""));
                    D.DirIp = lector.GetString("DirIp", "");
                    D.Alias = lector.GetString("Alias", "");
                    D.Orden = lector.GetInt32("Orden", int.MinValue);
                    D.Comentario = lector.GetString("Comentario", "");
                    D.VersionFirmware = lector.GetString("VersionFirmware", "");
                    D.Simulado = lector.GetBoolean("Simulado", false);
                    D.Filtros = lector.GetString("Filtros", "");
                    D.IdIndicador = lector.GetString("IdIndicador", "");
                    Equipos.Add(D.NumeroSerie, D);
                }

            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error leyendo tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error leyendo tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Waits up to 60 seconds for the previous save to finish; on timeout it returns without
        /// saving and without reporting. Otherwise the table is emptied and refilled from Equipos.
        /// </summary>
        public static void GuardaEquipos()
        {
            //Se pone un semáforo para evitar que se guarden 
            //simultáneamente los datos de los equipos 
            if (PermisoGuardarEquipos.WaitOne(TimeSpan.FromSeconds(60)))
            {
                //bloqueo el semáforo
                PermisoGuardarEquipos.Reset();

                BorraTablaEquipos();
                AñadeTodosEquipos();

                //desbloqieo el semáforo
                PermisoGuardarEquipos.Set();               
            }
        }

        /// <summary>
        /// Failures are reported, not thrown, so the inserts that follow in GuardaEquipos still
        /// run.
        /// </summary>
        private static void BorraTablaEquipos()
        {
            SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Equipos", BdConfig);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error borrando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error borrando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the rows whose Id is among the first CuantosDejar returned by the subquery and
        /// deletes the rest; with 3, three rows stay. A value of 0 deletes every row, while a
        /// negative LIMIT means no limit in SQLite, so nothing is deleted.
        /// </summary>
        public static void BorraEquiposSobrantes(int CuantosDejar)
        {
            /** Esta consulta no borra todos los equipos, sino solo dejando los indicados */
            string SQL = string.Format("DELETE FROM Equipos WHERE Id NOT IN (SELECT Id FROM Equipos LIMIT {0})", CuantosDejar);            
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.ExecuteNonQuery();
                }
                //La lista en memoria queda igual que la tabla, para que el siguiente guardado no devuelva los borrados
                LeeEquipos();
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error borrando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error borrando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        private static void AgregaEquipo(DatosEquipoBD E)
        {
            string SQL;
            if (Version.TieneSinoptico)
            {
                SQL = "INSERT INTO Equipos (Numserie, Nombre, Modo, Modelo, DirIp, Alias, Orden, Comentario, VersionFirmware, Simulado, IdIndicador) VALUES (";
            }
            else
            {
                SQL = "INSERT INTO Equipos (Numserie, Nombre, Modo, Modelo, DirIp, Alias, Orden, Comentario, VersionFirmware, Simulado, Filtros) VALUES (";
            }
            SQL += "@NumSerie,@Nombre,@Modo,@Modelo,@DirIp,@Alias,@Orden,@Comentario,@VersionFirmware,";

            if (E.Simulado)
            {
                SQL += "1";
            }
            else
            {
                SQL += "0";
            }

            if (Version.TieneSinoptico)
            {
                SQL += ",@IdIndicador);";
            }
            else
            {
                SQL += ",@Filtros";
                SQL += ");";
            }

            // Modo and Modelo are stored in the text forms produced by the same conversion classes
            // that LeeEquipos uses to parse them back.
            SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig);        
            cmd.Parameters.AddWithValue("@NumSerie", E.NumeroSerie ?? "");
            cmd.Parameters.AddWithValue("@Nombre", E.Nombre ?? "");
            cmd.Parameters.AddWithValue("@Modo", Conversiones.ModoTrabajoToString(E.Modo) ?? "");
            cmd.Parameters.AddWithValue("@Modelo", DefModelos.IdModeloToString(E.Modelo) ?? "");
            cmd.Parameters.AddWithValue("@DirIp", E.DirIp ?? "");
            cmd.Parameters.AddWithValue("@Alias", E.Alias ?? "");
            cmd.Parameters.AddWithValue("@Orden", E.Orden);
            cmd.Parameters.AddWithValue("@Comentario", E.Comentario ?? "");
            cmd.Parameters.AddWithValue("@VersionFirmware", E.VersionFirmware ?? "");
            if (Version.TieneSinoptico)
            {
                cmd.Parameters.AddWithValue("@IdIndicador", E.IdIndicador ?? "");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Filtros", E.Filtros ?? "");
            }
            try
            {                
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error guardando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error guardando tabla EQUIPOS. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Inserts in ascending Orden, so rows holding int.MinValue from a missing value go first;
        /// OrderBy is stable, so equal Orden values keep the dictionary's enumeration order.
        /// </summary>
        private static void AñadeTodosEquipos()
        {
            if (Equipos.Count == 0)
            {
                return;
            }
            List<DatosEquipoBD> equipos = Equipos.Values.OrderBy(x => x.Orden).ToList();           
            foreach(DatosEquipoBD E in equipos)
            {
                AgregaEquipo(E);
            }
        }

        /// <summary>
        /// Usado is not read from its column but derived from the text, so a row with an empty
        /// TextoAccion loads as unused.
        /// </summary>
        private static bool LeeEventosRemotos()
        {
            try
            {
                EventosRemotos = new List<DatosEventoRemotoBD>();
                SQLiteDataReader lector = new SQLiteCommand(BdConfig) { CommandText = "SELECT * FROM EventosRemotos" }.ExecuteReader();
                while (lector.Read())
                {
                    DatosEventoRemotoBD E = new DatosEventoRemotoBD();
                    E.NumSerieEquipo = lector.GetString("NumSerieEquipo", "");
                    E.NumEvento = lector.GetInt32("NumEvento", int.MinValue);
                    E.TextoAcción = lector.GetString("TextoAccion","");
                    E.Usado = !string.IsNullOrEmpty(E.TextoAcción);
                    E.Confirmar = lector.GetBoolean("Confirmar", false);
                    EventosRemotos.Add(E);
                }
                return true;
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error leyendo tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error leyendo tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rewrites EventosRemotos from the list with the same delete-then-insert sequence as the
        /// other Guarda methods.
        /// </summary>
        public static void GuardaEventosRemotos()
        {
            BorraTablaEventosRemotos();
            if (EventosRemotos != null)
            {
                foreach (DatosEventoRemotoBD E in EventosRemotos)
                {
                    AgregaEventoRemoto(E);
                }
            }
        }

        private static void BorraTablaEventosRemotos()
        {
            string SQL = "DELETE FROM " + TablaEventosRemotos;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error borrando tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error borrando tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Usado and Confirmar are written as literal 1 or 0. Usado follows whether TextoAcción is
        /// non-empty, not the Usado property, which keeps it consistent with LeeEventosRemotos.
        /// NumEvento is bound as text.
        /// </summary>
        private static void AgregaEventoRemoto(DatosEventoRemotoBD Evento)
        {            
            string SQL = "INSERT INTO EventosRemotos (NumSerieEquipo,NumEvento,Usado,Confirmar,TextoAccion) ";
            SQL += "VALUES (@NumSerieEquipo,@NumEvento,";
            SQL += string.IsNullOrEmpty(Evento.TextoAcción) ? "0," : "1,";
            SQL += (Evento.Confirmar) ? "1," : "0,";
            SQL += "@TextoAccion);";
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, BdConfig))
                {
                    cmd.Parameters.AddWithValue("@NumSerieEquipo", Evento.NumSerieEquipo ?? "");
                    cmd.Parameters.AddWithValue("@NumEvento", Evento.NumEvento.ToString());
                    cmd.Parameters.AddWithValue("@TextoAccion", Evento.TextoAcción ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(Log.NivelesLog.Error, "Error guardando tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
                OnError("Error guardando tabla EventosRemotos. Mensaje interno de error:\r\n" + ex.Message);
            }
        }

    }
}
