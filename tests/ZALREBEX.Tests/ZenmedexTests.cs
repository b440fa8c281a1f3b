/*
 * Tests the ZENMEDEX start-up path against the shared static DatosConfig. Each test gets its own
 * temporary folder, points the configuration file there and opens the embedded default database at
 * RES_V1. The tests check the default parameters, that devices and remote events survive a close
 * and reopen, that surplus devices are pruned, and that event definitions round-trip as text. The
 * constructor and Dispose bracket every test, so no test reuses another's database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using DispositivoIP;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZENMEDEX;
using ZENMEDEX.ViewModels;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// ZENMEDEX: arranque (propiedades y base de datos por defecto incrustada), envío de eventos remotos a un equipo
    /// (stand-in en 127.0.0.1) y definiciones de eventos en texto. DatosConfig es estático: colección "DatosConfig".
    /// </summary>
    [Collection("DatosConfig")]
    public class ZenmedexTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance gives every test a fresh database file, because xunit
        /// builds a new class instance for each test.
        /// </summary>
        private readonly string Carpeta = Path.Combine(Path.GetTempPath(), "Zenmedex_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public ZenmedexTests()
        {
            Directory.CreateDirectory(Carpeta);
            // These must be set before any Abre call. The file name comes from the app's own
            // properties, so the test opens the same file name the application would.
            DatosConfig.PathFicheroConfig = Carpeta;
            DatosConfig.NombreFicheroConfig = new PropiedadesAppRES().NombreFicheroDatos;
            DatosConfig.Password = "";
        }

        public void Dispose()
        {
            // Closes the shared configuration and deletes the folder, so the next test starts from
            // the embedded defaults.
            DatosConfigTests.CierraYBorra(Carpeta);
        }

        /// <summary>
        /// Como App: la base de datos por defecto es el recurso incrustado en ZENMEDEX, abierta en RES_V1
        /// </summary>
        private static void AbreComoApp()
        {
            // The open test expects this stream to result in a database file inside Carpeta.
            DatosConfig.FicheroConfigDefecto = typeof(PropiedadesAppRES).Assembly.GetManifestResourceStream("ZENMEDEX.ZALREBEX_RES_Data.db");
            DatosConfig.Abre(new VersionBaseDatos("RES_V1"));
        }

        [Fact]
        public void Arranque_BaseDeDatosPorDefectoIncrustada_IdiomaYControlDeUsuarios()
        {
            AbreComoApp();

            Assert.True(DatosConfig.Abierta);
            Assert.True(File.Exists(Path.Combine(Carpeta, "ZALREBEX_RES_Data.db")));
            // Only the two-letter code is compared, so any regional variant of Spanish passes.
            Assert.Equal("es", new System.Globalization.CultureInfo(DatosConfig.ParámetroString("Idioma", "")).TwoLetterISOLanguageName);
            // The fallback is true, so false proves that the stored value was read.
            Assert.False(DatosConfig.ParámetroBool("ActivarControlUsuarios", true));
            Assert.Equal(("1234", "1234", "User"), (DatosConfig.ParámetroString("PasswordAdmin", ""), DatosConfig.ParámetroString("PasswordUsuario", ""), DatosConfig.ParámetroString("UltimoAcceso", "")));
        }

        [Fact]
        public async Task EnviarEvento_UnBotonPorEventoUsado_ElEquipoRecibeElEvento()
        {
            Dispositivo D = RedPruebas.Equipo;
            AbreComoApp();
            DatosConfig.Equipos.Add(D.NúmeroSerie, new DatosEquipoBD
            {
                NumeroSerie = D.NúmeroSerie, Nombre = D.Nombre, Modelo = IdsModelo.Mod_1601, Modo = ModosTrabajo.Cliente, DirIp = "127.0.0.1", VersionFirmware = D.Versión, Orden = 1
            });
            DatosConfig.GuardaEquipos();
            // Two used events for this device, one unused, and one for another serial number. The
            // view model must keep only events 2 and 5, ordered by number.
            DatosConfig.EventosRemotos = new List<DatosEventoRemotoBD>
            {
                new DatosEventoRemotoBD { NumSerieEquipo = D.NúmeroSerie, NumEvento = 5, Usado = true, TextoAcción = "Alarma", Confirmar = true },
                new DatosEventoRemotoBD { NumSerieEquipo = D.NúmeroSerie, NumEvento = 3, Usado = false, TextoAcción = "" },
                new DatosEventoRemotoBD { NumSerieEquipo = D.NúmeroSerie, NumEvento = 2, Usado = true, TextoAcción = "Abrir", Confirmar = false },
                new DatosEventoRemotoBD { NumSerieEquipo = "OTRO", NumEvento = 1, Usado = true, TextoAcción = "Otro" }
            };
            DatosConfig.GuardaEventosRemotos();
            // Closing and reopening makes the view model read the stored rows rather than this
            // in-memory list.
            DatosConfig.Cierra();
            AbreComoApp();

            // Como VentanaPrincipal.AgregaNuevoEquipo
            using (EquipoIP Equipo = new EquipoIP(DatosConfig.Equipos[D.NúmeroSerie]))
            using (ControlEquipoEventosViewModel VM = new ControlEquipoEventosViewModel(Equipo))
            {
                // Botones en orden de número de evento, sólo los usados de este equipo; el 5 pide confirmación
                Assert.Equal(new[] { (2, "Abrir", false), (5, "Alarma", true) }, VM.EventosRemotos.Select(E => (E.NumEvento, E.TextoBoton, E.Confirmar)));

                // Start begins the connection. EsperaAsync then waits until Conectado is true
                // before anything is sent.
                VM.Start();
                await RedPruebas.EsperaAsync(() => Equipo.Conectado);
                // After ordering, index 0 is event 2, so the device should record "EVENT_2".
                Assert.True(await Equipo.EnviaEventoVirtualAsync(VM.EventosRemotos[0].NumEvento));
                Assert.Contains("EVENT_2", D.Eventos);
            }
        }

        [Fact]
        public void BorraEquiposSobrantes_ElSiguienteGuardadoNoLosDevuelve()
        {
            AbreComoApp();
            for (int n = 1; n <= 3; n++)
            {
                DatosConfig.Equipos.Add("SN" + n, new DatosEquipoBD { NumeroSerie = "SN" + n, Nombre = "Equipo" + n, DirIp = "127.0.0.1", Orden = n });
            }
            DatosConfig.GuardaEquipos();

            // With Orden 1 to 3 and a limit of 2, the assertion expects SN3 to go. Saving and
            // reopening proves the removal is persisted.
            DatosConfig.BorraEquiposSobrantes(2);
            DatosConfig.GuardaEquipos();
            DatosConfig.Cierra();
            AbreComoApp();

            Assert.Equal(new[] { "SN1", "SN2" }, DatosConfig.Equipos.Keys.OrderBy(k => k));
        }

        [Fact]
        public void DefinicionEventos_ExportarEImportar_CopiaLosEventos()
        {
            DatosEquipoBDConEventos Origen = new DatosEquipoBDConEventos { NumeroSerie = "SN1" };
            Origen.Eventos[0].TextoBoton = "Abrir";
            Origen.Eventos[0].Confirmar = false;
            Origen.Eventos[6].TextoBoton = "Alarma";
            DatosEquipoBDConEventos Destino = new DatosEquipoBDConEventos { NumeroSerie = "SN2" };
            // Destino has a text the origin lacks. The later checks show that import replaces its
            // events instead of merging them.
            Destino.Eventos[3].TextoBoton = "Anterior";

            string Texto = Origen.EventosToString();
            Assert.True(DatosEquipoBDConEventos.DefEventosValida(Texto));
            Destino.ImportaEventos(Texto);

            // Null origin texts are compared as "", since the imported side holds empty strings
            // for them.
            Assert.Equal(Origen.Eventos.Select(E => (E.NumEvento, E.TextoBoton ?? "", E.Confirmar, E.Usado)), Destino.Eventos.Select(E => (E.NumEvento, E.TextoBoton, E.Confirmar, E.Usado)));
            Assert.False(Destino.Eventos[3].Usado);
            Assert.True(Destino.TieneEventos);
        }

        /// <summary>
        /// Three rejected inputs: a wrong header, a line missing the Con and Txt fields, and event
        /// number 9.
        /// </summary>
        [Theory]
        [InlineData("OTRA_CABECERA\r\nSN1\r\nNum=1;Act=1;Con=0;Txt=Abrir\r\n")]
        [InlineData("ZALREBEX_RES_DefEv\r\nSN1\r\nNum=1;Act=1\r\n")]
        [InlineData("ZALREBEX_RES_DefEv\r\nSN1\r\nNum=9;Act=1;Con=0;Txt=Abrir\r\n")]
        public void DefinicionEventos_NoValida_SeRechazaSinTocarLosEventos(string Texto)
        {
            DatosEquipoBDConEventos E = new DatosEquipoBDConEventos { NumeroSerie = "SN1" };
            E.Eventos[1].TextoBoton = "Abrir";

            Assert.False(DatosEquipoBDConEventos.DefEventosValida(Texto));
            // A rejected import throws ArgumentException, and the check after it shows that the
            // existing texts stay unchanged.
            Assert.Throws<ArgumentException>(() => E.ImportaEventos(Texto));
            Assert.Equal("Abrir", E.Eventos[1].TextoBoton);
        }
    }
}
