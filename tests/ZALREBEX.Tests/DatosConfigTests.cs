/*
 * Exercises the static DatosConfig store against SQLite files in a temporary folder. Most tests
 * open a database that DatosConfig copies from a default database in the repository, which is
 * supplied through FicheroConfigDefecto. They then check the version, parameters, devices and
 * remote events it reads back. Because DatosConfig keeps its connection and settings in static
 * fields, the constructor resets path, file name and password before every test. Dispose closes
 * the connection, clears the SQLite pools and deletes the folder. RutaRepo finds repository files
 * by walking up from the test binaries to the solution file.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// DatosConfig es estático: estas pruebas abren bases de datos en una carpeta temporal propia
    /// y no corren a la vez que otras de la misma colección.
    /// </summary>
    [Collection("DatosConfig")]
    public class DatosConfigTests : IDisposable
    {
        /// <summary>
        /// Repository-relative paths of the default databases, resolved through RutaRepo; BdLite is
        /// internal, so other classes in this assembly can use it too.
        /// </summary>
        private const string BdRES = "001_ZENMEDEX/src/ZALREBEX_RES_Data.db";
        internal const string BdLite = "003_AldeNia/src/AldeNia_Data.db";

        /// <summary>
        /// The GUID in "N" format gives each test instance its own folder name, and the value ends
        /// with a directory separator. The folder is not created here;
        /// LiteV1_SeActualizaEnCadenaAV5 creates it itself before copying a file into it.
        /// </summary>
        private readonly string Carpeta = Path.Combine(Path.GetTempPath(), "DatosConfig_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each test and undoes static
        /// settings a previous test changed, such as the password set by the encryption test.
        /// </summary>
        public DatosConfigTests()
        {
            DatosConfig.PathFicheroConfig = Carpeta;
            DatosConfig.NombreFicheroConfig = "Datos.db";
            DatosConfig.Password = "";
        }

        /// <summary>
        /// xUnit calls Dispose after each test, including one whose assertions failed, so the
        /// folder is removed either way.
        /// </summary>
        public void Dispose()
        {
            CierraYBorra(Carpeta);
        }

        /// <summary>
        /// Cierra la base de datos abierta por una prueba y borra su carpeta temporal
        /// </summary>
        internal static void CierraYBorra(string Carpeta)
        {
            // Close only if a connection object exists, then clear BdConfig so the next test does
            // not see this test's connection.
            if (DatosConfig.BdConfig != null)
            {
                DatosConfig.Cierra();
                DatosConfig.BdConfig = null;
            }
            // Pooled SQLite connections can keep the database file open, which would make the
            // recursive delete fail on a locked file.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(Carpeta, true);
        }

        /// <summary>
        /// Walks parent folders from the test assembly's base directory until one contains
        /// ZALREBEX.sln. If no ancestor has it, D becomes null and the loop throws
        /// NullReferenceException.
        /// </summary>
        internal static string RutaRepo(string Relativa)
        {
            DirectoryInfo D = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(D.FullName, "ZALREBEX.sln")))
            {
                D = D.Parent;
            }
            return Path.Combine(D.FullName, Relativa);
        }

        /// <summary>
        /// Abre como lo hace App: el fichero no existe y se crea desde el canal de la base por defecto.
        /// </summary>
        private static void AbreDesdeDefecto(string BdDefecto, string Version)
        {
            // The whole default database is read into a MemoryStream, so DatosConfig receives an
            // in-memory copy rather than the repository file.
            DatosConfig.FicheroConfigDefecto = new MemoryStream(File.ReadAllBytes(RutaRepo(BdDefecto)));
            DatosConfig.Abre(Version);
        }

        /// <summary>
        /// The theory runs once per InlineData pair: a default database and the version string it
        /// must open as.
        /// </summary>
        [Theory]
        [InlineData(BdRES, "RES_V1")]
        [InlineData(BdLite, "Lite_V5")]
        public void FicheroAusente_SeCreaDesdeLaBasePorDefecto_YAbreEnSuVersion(string BdDefecto, string Version)
        {
            AbreDesdeDefecto(BdDefecto, Version);

            // The file must now exist in the temp folder with no devices stored. ParámetroBool
            // returns false even though the default passed is true, because the stored value takes
            // precedence over the default.
            Assert.True(File.Exists(DatosConfig.FicheroConfig));
            Assert.True(DatosConfig.Abierta);
            Assert.Equal(new VersionBaseDatos(Version), DatosConfig.Version);
            Assert.Empty(DatosConfig.Equipos);
            Assert.Equal("255.255.255.255", DatosConfig.ParámetroString("UDPFinder_DirIpEnvío"));
            Assert.Equal(20, DatosConfig.ParámetroInt("JsonRPC_Timeout"));
            Assert.False(DatosConfig.ParámetroBool("ActivarControlUsuarios", true));
        }

        [Fact]
        public void ParámetrosEquiposYEventos_SeGuardanYSeLeenTrasReabrir()
        {
            AbreDesdeDefecto(BdRES, "RES_V1");
            Assert.Empty(DatosConfig.EventosRemotos);

            // This overwrites an existing parameter (JsonRPC_Timeout, 20 to 30) and adds one the
            // default database lacks; both must survive Cierra and Abre.
            DatosConfig.GuardaParámetro("JsonRPC_Timeout", "30");
            DatosConfig.GuardaParámetro("ParámetroNuevo", "valor");
            // Equipos is keyed by serial number. GuardaEquipos persists the dictionary, and every
            // field is compared after reopening.
            DatosConfig.Equipos.Add("SN1", new DatosEquipoBD
            {
                NumeroSerie = "SN1", Nombre = "Altavoz", Modo = ModosTrabajo.Servidor, Modelo = IdsModelo.Mod_1211,
                DirIp = "127.0.0.1", Alias = "Hall", Orden = 3, Comentario = "c", VersionFirmware = "2.1", Simulado = true, Filtros = "f1"
            });
            DatosConfig.GuardaEquipos();
            // The whole list is replaced and saved; the second event has empty action text.
            DatosConfig.EventosRemotos = new List<DatosEventoRemotoBD>
            {
                new DatosEventoRemotoBD { NumSerieEquipo = "SN1", NumEvento = 7, TextoAcción = "Abrir", Confirmar = true },
                new DatosEventoRemotoBD { NumSerieEquipo = "SN1", NumEvento = 2, TextoAcción = "" }
            };
            DatosConfig.GuardaEventosRemotos();
            DatosConfig.Cierra();

            DatosConfig.Abre("RES_V1");

            Assert.True(DatosConfig.Abierta);
            Assert.Equal(30, DatosConfig.ParámetroInt("JsonRPC_Timeout"));
            Assert.Equal("valor", DatosConfig.ParámetroString("ParámetroNuevo"));
            // Un parámetro que no existe da su valor por defecto, también el booleano
            Assert.True(DatosConfig.ParámetroBool("NoExiste", true));
            DatosEquipoBD E = Assert.Single(DatosConfig.Equipos.Values);
            Assert.Equal(("SN1", "Altavoz", ModosTrabajo.Servidor, IdsModelo.Mod_1211, "127.0.0.1", "Hall", 3, "c", "2.1", true, "f1"),
                (E.NumeroSerie, E.Nombre, E.Modo, E.Modelo, E.DirIp, E.Alias, E.Orden, E.Comentario, E.VersionFirmware, E.Simulado, E.Filtros));
            Assert.Equal(2, DatosConfig.EventosRemotos.Count);
            DatosEventoRemotoBD Ev = DatosConfig.EventosRemotos.Find(x => x.NumEvento == 7);
            // Neither event set Usado before saving, yet the test expects it true for the event
            // with action text "Abrir" and false for the one with empty text.
            Assert.Equal(("SN1", "Abrir", true, true), (Ev.NumSerieEquipo, Ev.TextoAcción, Ev.Usado, Ev.Confirmar));
            Assert.False(DatosConfig.EventosRemotos.Find(x => x.NumEvento == 2).Usado);
        }

        [Fact]
        public void FicheroAusente_ConPassword_LaCopiaQuedaCifradaConEsaClave()
        {
            // The password is set before the first open, so the copy made from the default
            // database is expected to be encrypted with it.
            DatosConfig.Password = "clave";
            AbreDesdeDefecto(BdLite, "Lite_V5");

            Assert.True(DatosConfig.Abierta);
            Assert.Equal(new VersionBaseDatos("Lite_V5"), DatosConfig.Version);
            // Closing and clearing the pools forces the next Abre onto a new connection rather
            // than a pooled one that was opened with the password.
            DatosConfig.Cierra();
            SQLiteConnection.ClearAllPools();

            // With an empty password the encrypted file must fail to open, so Abierta is false
            // rather than an exception.
            DatosConfig.Password = "";
            DatosConfig.Abre("Lite_V5");
            Assert.False(DatosConfig.Abierta);
        }

        [Fact]
        public void LiteV1_SeActualizaEnCadenaAV5()
        {
            // Simulates a V1 file by hand: copy the Lite default, drop the Filtros and Simulado
            // columns, and delete the VersionBD row. Clearing FicheroConfigDefecto leaves Abre
            // only this file to work with.
            Directory.CreateDirectory(Carpeta);
            File.Copy(RutaRepo(BdLite), DatosConfig.FicheroConfig);
            // The empty Password matches DatosConfig.Password, so the file stays unencrypted.
            using (SQLiteConnection C = new SQLiteConnection("data source=" + DatosConfig.FicheroConfig + ";Password=;"))
            {
                C.Open();
                new SQLiteCommand("ALTER TABLE Equipos DROP COLUMN Filtros; ALTER TABLE Equipos DROP COLUMN Simulado; DELETE FROM Parámetros WHERE Parámetro='VersionBD';", C).ExecuteNonQuery();
            }
            DatosConfig.FicheroConfigDefecto = null;

            // Abre is expected to upgrade the file step by step to Lite_V5 and write VersionBD
            // back.
            DatosConfig.Abre("Lite_V5");

            Assert.True(DatosConfig.Abierta);
            Assert.Equal(new VersionBaseDatos("Lite_V5"), DatosConfig.Version);
            Assert.Equal("Lite_V5", DatosConfig.ParámetroString("VersionBD"));
            // The SELECT throws if either column is missing, so returning 0 (a long from
            // ExecuteScalar) shows both columns were re-added with no non-null values.
            Assert.Equal(0L, new SQLiteCommand("SELECT COUNT(Filtros) + COUNT(Simulado) FROM Equipos", DatosConfig.BdConfig).ExecuteScalar());
        }

        [Fact]
        public void VersionDistinta_DejaLaBaseCerrada()
        {
            // The RES default is opened while Lite_V5 is requested. The base stays closed, but
            // Version still reports what the file holds, RES_V1.
            AbreDesdeDefecto(BdRES, "Lite_V5");

            Assert.False(DatosConfig.Abierta);
            Assert.Equal(new VersionBaseDatos("RES_V1"), DatosConfig.Version);
        }
    }
}
