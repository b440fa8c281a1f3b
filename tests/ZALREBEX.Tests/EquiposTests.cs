/*
 * Exercises the device drivers, discovery and the client/server link against one DispositivoIP
 * device on loopback, plus pure rules: firmware versions, RFC 2822 dates, XML messages and UCI
 * files. RedPruebas is set up by a module initializer before any test code runs, which points
 * discovery at 127.0.0.1. It lazily starts one shared device whose fixed ports stay bound for the
 * whole run. Tests change that device's properties (Nombre, Filtros, Mudo) and static settings of
 * BuscadorEquipos, ServidorTCP and DatosConfig, and put them back afterwards. EsperaAsync polls a
 * condition so that asynchronous effects can be asserted without fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.CliSer.Comunicacion;
using ZALREBEX.CliSer.Mensajes;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.Config;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.NTP;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declaring this attribute in its framework namespace lets the C# compiler honour
    /// [ModuleInitializer] where the runtime library does not provide the type; the compiler
    /// matches it by full name only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Red de las pruebas: sólo 127.0.0.1. Se fija una vez, al cargar el ensamblado de pruebas, antes de cualquier búsqueda.
    /// </summary>
    internal static class RedPruebas
    {
        /// <summary>
        /// One value serves both as the device's mDNS port and as the ZeroConf destination port, so
        /// the two always agree.
        /// </summary>
        public const int PuertoMdns = 15353;

        /// <summary>
        /// Runs once, when the test assembly loads, so every discovery setting below is in place
        /// before the first search.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Fija()
        {
            // Uses the same loopback address and port that the shared device is given in the Lazy
            // factory below.
            Environment.SetEnvironmentVariable("ZEROCONF_DESTINO", "127.0.0.1:" + PuertoMdns);
            BuscadorEquipos.DirEnvioUDPFInder = "127.0.0.1";
            BuscadorEquipos.TiempoEsperaUDPFinder = 1000;
            BuscadorEquipos.TiempoEsperaZeroConf = 1;
        }

        /// <summary>
        /// Lazy starts the device on the first read of Equipo and shares it across both test
        /// classes; its default thread-safe mode runs the factory only once.
        /// </summary>
        private static readonly Lazy<DispositivoIP.Dispositivo> mEquipo = new Lazy<DispositivoIP.Dispositivo>(() =>
        {
            // Sus puertos son los fijos del equipo: si otra ejecución los tiene, se espera a que los suelte
            var D = new DispositivoIP.Dispositivo { PuertoMdns = PuertoMdns };
            // Retries every 500 ms for up to 60 s; the loop has no exit condition and leaves only
            // by the return or by an exception.
            for (DateTime Fin = DateTime.UtcNow.AddSeconds(60); ; System.Threading.Thread.Sleep(500))
            {
                // The filter catches only before the deadline; after it, the exception escapes the
                // factory, and Lazy caches it, so every later read of Equipo rethrows it.
                try
                {
                    D.Arranca();
                    return D;
                }
                catch (Exception) when (DateTime.UtcNow < Fin)
                {
                    // Releases whatever the failed Arranca had taken before the next attempt on
                    // the same object.
                    D.Dispose();
                }
            }
        });

        /// <summary>El stand-in del equipo, uno para toda la ejecución (sus puertos son fijos)</summary>
        public static DispositivoIP.Dispositivo Equipo => mEquipo.Value;

        /// <summary>
        /// Polls every 50 ms until the condition holds or Milisegundos (default 10000) pass, then
        /// asserts once more; a timeout shows as a failed Assert.True.
        /// </summary>
        public static async Task EsperaAsync(Func<bool> Condición, int Milisegundos = 10000)
        {
            for (DateTime Fin = DateTime.UtcNow.AddMilliseconds(Milisegundos); !Condición() && DateTime.UtcNow < Fin;)
            {
                await Task.Delay(50);
            }
            // Checked again rather than trusting the loop exit, since the loop may have ended by
            // time.
            Assert.True(Condición());
        }
    }

    /// <summary>
    /// Equipos contra el stand-in DispositivoIP: drivers UDP y JSON-RPC, búsqueda y enlace cliente/servidor.
    /// Usan DatosConfig (estático), así que van en la colección DatosConfig.
    /// </summary>
    [Collection("DatosConfig")]
    public class EquiposTests
    {
        /// <summary>
        /// Every test talks to the same device instance, so anything a test changes on it must be
        /// undone.
        /// </summary>
        private static DispositivoIP.Dispositivo D => RedPruebas.Equipo;

        /// <summary>
        /// Client-mode Mod_1601 at loopback with the device's serial; these tests expect version
        /// "1.8.2" to give UDP and "1.2" to give JSON-RPC.
        /// </summary>
        private EquipoIP CreaEquipo(string Versión)
        {
            return new EquipoIP(D.NúmeroSerie, "127.0.0.1", "Sin nombre", "", true, IdsModelo.Mod_1601, ModosTrabajo.Cliente, "", Versión);
        }

        [Fact]
        public async Task EquipoIP_PorUdp_SeConectaLeeEstadoYEnviaEventoVirtual()
        {
            // Saved so the name can be restored at the end of the test.
            string NombreAntes = D.Nombre;
            // An accented name checks that non-ASCII text reaches the driver intact.
            D.Nombre = "Recepción";
            using (EquipoIP E = CreaEquipo("1.8.2"))
            {
                E.Start();
                // Name and player volume must match as well as Conectado, so the first state read
                // has fully arrived before the asserts.
                await RedPruebas.EsperaAsync(() => E.Conectado && E.Nombre == D.Nombre && E.GestoresVolumen[NombresVolumen.Player].Valor == D.Volúmenes["player"]);
                Assert.Equal(ProtocolosComunicacion.UDP, E.Protocolo);
                Assert.Equal(NivelesAlarma.SinAlarma, E.EstadoInterno);
                Assert.False(E.Silenciado);

                // Event 3 is accepted and shows up on the device as "EVENT_3".
                Assert.True(await E.EnviaEventoVirtualAsync(3));
                Assert.Contains("EVENT_3", D.Eventos);

                // Baseline count of output orders, so the rejected event below can be shown to
                // send nothing.
                int Órdenes = D.Órdenes.Count(o => o.StartsWith("general;output"));
                // Event 9 returns false, and the unchanged count proves no output order reached
                // the device.
                Assert.False(await E.EnviaEventoVirtualAsync(9));
                Assert.Equal(Órdenes, D.Órdenes.Count(o => o.StartsWith("general;output")));

                // La hora va y vuelve en RFC 2822 con el desfase horario del equipo
                DateTime Nueva = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                // The set time is read back; the 0–5 s window allows for the device clock moving
                // on between the two calls.
                Assert.True(await E.SetDateAsync(Nueva));
                Assert.InRange((await E.GetHoraUtcAsync() - Nueva).TotalSeconds, 0, 5);
            }
            D.Nombre = NombreAntes;
        }

        [Fact]
        public async Task EquipoIP_PorJsonRpc_HaceLoginConsultaYTrasUn403VuelveAEntrar()
        {
            using (EquipoIP E = CreaEquipo("1.2"))
            {
                E.Start();
                // Los volúmenes llegan al final de la primera consulta de estado
                await RedPruebas.EsperaAsync(() => E.Conectado && E.Nombre == D.Nombre && E.GestoresVolumen[NombresVolumen.Player].Valor == D.Volúmenes["player"]);
                Assert.Equal(ProtocolosComunicacion.JsonRPC, E.Protocolo);

                // Expires the device sessions, so the next call is answered with 403 and must log
                // in again to succeed.
                D.CaducaSesiones();
                int Antes = D.Volúmenes["player"];
                // Succeeds only if the re-login happened; the device then holds the old volume
                // plus 5.
                Assert.True(await E.CambiaVolumenAsync(NombresVolumen.Player, Antes + 5, false));
                Assert.Equal(Antes + 5, D.Volúmenes["player"]);
                Assert.True(await E.ActivaWebPlayerAsync());
            }
        }

        [Fact]
        public async Task UDPFinder_EncuentraElEquipo_YBuscadorActualizaLaBaseDeDatos()
        {
            // Sends the finder query only to loopback and waits 500 for replies.
            using (var F = new UDPFinder { DirIpEnvío = "127.0.0.1", TiempoEsperaQueryAll = 500 })
            {
                await F.ConsultaEquiposAsync();
                // Exactly one entry must carry this serial; duplicates from several replies would
                // fail here.
                DatosEquipoUdpFinder Hallado = Assert.Single(F.Equipos, e => e.NúmeroSerie == D.NúmeroSerie);
                Assert.Equal(("127.0.0.1", IdsModelo.Mod_1601, "1.8.2"), (Hallado.DirIP, Hallado.Modelo, Hallado.VersiónFirmware.ToString()));
                // An unknown serial gives null rather than throwing.
                Assert.Null(F.ConsultaEquipo("NO-EXISTE"));
            }

            // A fresh folder per run keeps the copied database apart from others; it ends with a
            // separator because PathFicheroConfig is given a folder here.
            string Carpeta = Path.Combine(Path.GetTempPath(), "Equipos_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Carpeta);
            DatosConfig.PathFicheroConfig = Carpeta;
            DatosConfig.NombreFicheroConfig = "Datos.db";
            DatosConfig.Password = "";
            // Starts from the repository's Lite database so the search writes to a private copy.
            File.Copy(DatosConfigTests.RutaRepo(DatosConfigTests.BdLite), DatosConfig.FicheroConfig);
            try
            {
                DatosConfig.Abre("Lite_V5");
                // A stale record (name "Viejo", empty IP, firmware "1.0") gives the search three
                // fields to correct.
                DatosConfig.Equipos[D.NúmeroSerie] = new DatosEquipoBD { NumeroSerie = D.NúmeroSerie, Nombre = "Viejo", DirIp = "", Modelo = IdsModelo.Mod_1601, Modo = ModosTrabajo.Cliente, VersionFirmware = "1.0" };

                await BuscadorEquipos.CompruebaEquiposAsync();

                // Exactly one database record was updated, namely this device.
                Assert.Equal(1, BuscadorEquipos.EnBDActualizados);
                // Closing and reopening proves the update was written to the file, not only held
                // in memory.
                DatosConfig.Cierra();
                DatosConfig.Abre("Lite_V5");
                DatosEquipoBD E = DatosConfig.Equipos[D.NúmeroSerie];
                Assert.Equal((D.Nombre, "127.0.0.1", "1.8.2"), (E.Nombre, E.DirIp, E.VersionFirmware));
            }
            finally
            {
                // Runs even when an assert fails, so the temporary database does not outlive the
                // test.
                DatosConfigTests.CierraYBorra(Carpeta);
            }
        }

        [Fact]
        public async Task BuscaEquipos_HalladoPorZeroConfYUDPFinder_LlevaLosFiltrosDelFinder()
        {
            // Filters set on the device must survive merging the ZeroConf and UDP finder results
            // into one list entry.
            D.Filtros = "Planta1,Sala";
            try
            {
                await BuscadorEquipos.BuscaEquiposAsync();
                Assert.Equal("Planta1,Sala", Assert.Single(BuscadorEquipos.ListaEquipos, e => e.NúmeroSerie == D.NúmeroSerie).Filtros);
            }
            finally
            {
                // Restored to empty because the device is shared with later tests.
                D.Filtros = "";
            }
        }

        [Fact]
        public async Task BuscaEquipos_SóloLanzaLasBúsquedasActivas()
        {
            // Baseline count of finder queries seen by the device.
            int Consultas = D.Órdenes.Count(o => o.StartsWith("finder;query_all"));
            try
            {
                // Sin UDPFinder lo halla ZeroConf sin que salga la consulta del buscador
                BuscadorEquipos.BuscarPorUDPFinder = false;
                await BuscadorEquipos.BuscaEquiposAsync();
                Assert.Single(BuscadorEquipos.ListaEquipos, e => e.NúmeroSerie == D.NúmeroSerie);
                Assert.Equal(Consultas, D.Órdenes.Count(o => o.StartsWith("finder;query_all")));

                // With both searches off the list comes back empty.
                BuscadorEquipos.BuscarPorZeroConf = false;
                await BuscadorEquipos.BuscaEquiposAsync();
                Assert.Empty(BuscadorEquipos.ListaEquipos);
            }
            finally
            {
                // Both switches are static, so they are re-enabled whatever the outcome.
                BuscadorEquipos.BuscarPorZeroConf = true;
                BuscadorEquipos.BuscarPorUDPFinder = true;
            }
        }

        [Fact]
        public async Task CliSer_ElClienteConectaYUnaPeticionRecibeSuRespuesta()
        {
            DateTime Hora = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // Answers only hour requests, copying Id and serial so the client can match the reply
            // to its request.
            ServidorTCP.EventoClienteMsg Contesta = (C, Msg) =>
            {
                if (Msg is MCS_GetHoraUTC P)
                {
                    C.Envia(new MCS_RtaHoraUTC { Id = P.Id, NumSerieEquipo = P.NumSerieEquipo, Hora = Hora });
                }
            };
            // Each server test uses its own port, so one test's listener never shares a port with
            // the next.
            ServidorTCP.PuertoEscucha = 32417;
            ServidorTCP.MensajeEquipoClienteRecibido += Contesta;
            ServidorTCP.Start();
            var Enlace = new EnlaceServidor("127.0.0.1", ServidorTCP.PuertoEscucha) { Nombre = "Cliente", Usuario = "Operador" };
            try
            {
                // Gives the listener time to start before the client connects.
                await Task.Delay(200);
                Assert.True(Enlace.Start());
                var E = new EquipoCli() { NúmeroSerie = "SN9" };
                // Wires the client device to the link: outgoing messages go out through Enlace,
                // and incoming ones are cast and handed to the device.
                E.EnviarMensaje += (S, M) => Enlace.Envia(M);
                Enlace.MensajeRecibido += (S, M) => E.MensajeRecibido((MsgCliSrvEquipo)M);

                Assert.Equal(Hora, await E.GetHoraUtcAsync());
                // A second request must also be answered, showing the first reply did not leave
                // the request matching stuck.
                Assert.Equal(Hora, await E.GetHoraUtcAsync());
            }
            finally
            {
                Enlace.Stop();
                // The event is static, so unsubscribing keeps this handler out of later server
                // tests.
                ServidorTCP.MensajeEquipoClienteRecibido -= Contesta;
                ServidorTCP.Stop();
            }
        }

        [Fact]
        public async Task CliSer_SiElServidorRechazaLaConexiónStartDevuelveFalse()
        {
            ServidorTCP.PuertoEscucha = 32418;
            ServidorTCP.Start();
            // Sin usuario el servidor rechaza la conexión
            var Enlace = new EnlaceServidor("127.0.0.1", ServidorTCP.PuertoEscucha) { Nombre = "Cliente", Usuario = "" };
            try
            {
                await Task.Delay(200);
                // Start reports the rejection as false instead of throwing.
                Assert.False(Enlace.Start());
            }
            finally
            {
                Enlace.Stop();
                ServidorTCP.Stop();
            }
        }

        [Fact]
        public async Task CliSer_ElServidorRecibeElUsuarioYElNombreConAcentos()
        {
            // El servidor los anota al validar la conexión, antes de contestar
            string Recibido = null;
            // The ?? keeps the first value seen; it reads the last listed client as
            // Usuario@Nombre.
            EventHandler Anota = (S, E) => Recibido = Recibido ?? ServidorTCP.ListaClientes.Select(C => C.Usuario + "@" + C.Nombre).LastOrDefault();
            ServidorTCP.PuertoEscucha = 32419;
            ServidorTCP.NumClientesCambiado += Anota;
            ServidorTCP.Start();
            // Accented name and user check that the text survives the trip to the server.
            var Enlace = new EnlaceServidor("127.0.0.1", ServidorTCP.PuertoEscucha) { Nombre = "Recepción", Usuario = "Begoña" };
            try
            {
                await Task.Delay(200);
                Enlace.Start();
                await RedPruebas.EsperaAsync(() => Recibido != null);
                Assert.Equal("Begoña@Recepción", Recibido);
            }
            finally
            {
                Enlace.Stop();
                ServidorTCP.NumClientesCambiado -= Anota;
                ServidorTCP.Stop();
            }
        }

        [Fact]
        public async Task CliSer_UnClienteQueCortaSinEnviarNadaNoTiraElServidor()
        {
            bool Cerrado = false;
            EventHandler Anota = (S, E) => Cerrado = true;
            ServidorTCP.PuertoEscucha = 32420;
            ServidorTCP.NumClientesCambiado += Anota;
            ServidorTCP.Start();
            try
            {
                await Task.Delay(200);
                // A raw socket that connects and sends nothing, bypassing EnlaceServidor entirely.
                var Cliente = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Cliente.Connect("127.0.0.1", ServidorTCP.PuertoEscucha);
                // Sin espera al cerrar, la conexión se corta con un reset
                Cliente.LingerState = new LingerOption(true, 0);
                Cliente.Close();
                // El servidor cierra su enlace con ese cliente y sigue en marcha
                await RedPruebas.EsperaAsync(() => Cerrado);
            }
            finally
            {
                ServidorTCP.NumClientesCambiado -= Anota;
                ServidorTCP.Stop();
            }
        }
    }

    /// <summary>
    /// Reglas bajo los trabajos de equipos: versiones, fechas, mensajes CliSer, UCI y servicios afectados.
    /// </summary>
    public class EquiposReglasTests
    {
        [Fact]
        public async Task DriverUDP_ElTimeoutCambiadoLlegaALaConexión()
        {
            // Un equipo que no contesta: la espera es la del driver, no la de 1500 ms con que se creó
            RedPruebas.Equipo.Mudo = true;
            try
            {
                // The timeout is changed after construction; the test checks that the connection
                // uses this value.
                var Driver = new ZALREBEX.Equipo.Drivers.DriverUDP("Mudo", "127.0.0.1") { MiliSegundosTimeout = 200 };
                var Reloj = System.Diagnostics.Stopwatch.StartNew();
                await Driver.ConectaAsync();
                // 150–1000 ms shows the 200 ms value was applied, not the construction-time wait.
                Assert.InRange(Reloj.ElapsedMilliseconds, 150, 1000);
                // Accepts any value of Conectado other than true.
                Assert.NotEqual(true, Driver.Conectado);
                Driver.Dispose();
            }
            finally
            {
                RedPruebas.Equipo.Mudo = false;
            }
        }

        [Fact]
        public async Task EquipoCli_UnEnvioQueFallaNoHaceFallarLosSiguientes()
        {
            var E = new EquipoCli() { NúmeroSerie = "SN7" };
            int Envíos = 0;
            // Only the first send throws, imitating a link that drops once.
            E.EnviarMensaje += (S, M) => { if (Envíos++ == 0) throw new InvalidOperationException("Enlace caído"); };
            // The failure reaches the caller as the same exception type.
            await Assert.ThrowsAsync<InvalidOperationException>(() => E.EnviaEventoVirtualAsync(1));
            Assert.True(await E.EnviaEventoVirtualAsync(2));
            // Both sends reached the handler, so the failed one left nothing blocking the next.
            Assert.Equal(2, Envíos);
        }

        [Fact]
        public void EstadoEquipo_UnFalloDeAltavozNoRebajaUnError()
        {
            // Modo cliente sin supervisor ni mixer (error interno) y además el altavoz en fallo
            var E = new EquipoCli("SN1", "127.0.0.1", "Bocina", "", true, IdsModelo.Mod_1601, ModosTrabajo.Cliente, "", "1.8.2");
            E.MensajeRecibido(new MCS_Estado { Conectado = true, Accesible = true, Estado = "speaker:ERROR;" });
            // The speaker failure adds to that error and does not lower the level.
            Assert.Equal(NivelesAlarma.Error, E.EstadoInterno);
            Assert.True(E.FalloGeneral);
        }

        [Fact]
        public void VersiónFirmware_ComparaNúmeroANúmero()
        {
            // Parts compare as numbers: 10 > 9, where a string comparison would say otherwise.
            Assert.True(new VersiónFirmwareEquipo("0.5.10") > new VersiónFirmwareEquipo("0.5.9"));
            // Missing parts count as zero, so "1" equals "1.0.0".
            Assert.True(new VersiónFirmwareEquipo("1") == new VersiónFirmwareEquipo("1.0.0"));
            // The leading "S" and the trailing newline are stripped before parsing, as ToString on
            // the next line shows.
            Assert.True(new VersiónFirmwareEquipo("S1.7.2\n") >= new VersiónFirmwareEquipo("1.7"));
            Assert.Equal("1.7.2", new VersiónFirmwareEquipo("S1.7.2\n").ToString());
            Assert.Equal((1, 7), (new VersiónFirmwareEquipo("1.7.2").Mayor, new VersiónFirmwareEquipo("1.7.2").Menor));
            // A null string gives version "0.0".
            Assert.Equal("0.0", new VersiónFirmwareEquipo(null).ToString());
            Assert.True(new VersiónFirmwareEquipo("0.0") < VersiónFirmwareEquipo.VersionMinimaProtocoloUDP(IdsModelo.Mod_1601));
            // Both "0.0" and a null version are rejected as invalid.
            Assert.False(VersiónFirmwareEquipo.VersiónVálida(new VersiónFirmwareEquipo("0.0"), IdsModelo.Mod_1601, TiposAplicacion.Lite));
            Assert.False(VersiónFirmwareEquipo.VersiónVálida(null, IdsModelo.Mod_1601, TiposAplicacion.Lite));
        }

        [Fact]
        public void RFC2822_DaLaHoraUtcYElDesfase()
        {
            // The +0100 offset is subtracted: 14:03:09 local gives 13:03:09 UTC.
            Assert.Equal(new DateTime(2024, 3, 5, 13, 3, 9), RFC2822DateTime.ParseRfc2822Date("Tue, 05 Mar 2024 14:03:09 +0100"));
            // The weekday is optional, and the trailing newline is tolerated; "-0500" gives −5 h.
            Assert.Equal(TimeSpan.FromHours(-5), RFC2822DateTime.OffsetFromRfc2822Date("5 Mar 2024 09:03:09 -0500\n"));
            // "GMT" means zero offset, so the time is kept as written.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 3, 9), RFC2822DateTime.ParseRfc2822Date("Tue, 05 Mar 2024 14:03:09 GMT"));
            // Text that is not a date gives DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, RFC2822DateTime.ParseRfc2822Date("OK"));
            Assert.Equal(TimeSpan.Zero, RFC2822DateTime.OffsetFromRfc2822Date(""));
        }

        [Fact]
        public void MsgCliSrv_IdaYVueltaEnXml()
        {
            string Xml = MsgCliSrv.ToXml(new MCS_LeeEstadoIO { Id = 7, NumSerieEquipo = "SN1", IO = TiposIO.OUT_3, EstadoAnterior = true });
            // The serialized text ends with the end-of-transmission byte that marks a message
            // boundary.
            Assert.Equal(MsgCliSrv.EndOfTransmission, (byte)Xml[Xml.Length - 1]);
            var M = Assert.IsType<MCS_LeeEstadoIO>(MsgCliSrv.FromXml(Xml));
            Assert.Equal((7, "SN1", TiposIO.OUT_3, true), (M.Id, M.NumSerieEquipo, M.IO, M.EstadoAnterior));
            // RespuestaRecibida returns the same instance on every read.
            Assert.Same(M.RespuestaRecibida, M.RespuestaRecibida);
            // An unknown root element yields null.
            Assert.Null(MsgCliSrv.FromXml("<NoExiste/>"));
        }

        /// <summary>
        /// Each section lists its init service and the services it affects: supervisor affects
        /// mixer and player, and system only has init led.
        /// </summary>
        private const string Ucitrack = "config network\n\toption init network\n\tlist affects dhcp\n\nconfig supervisor\n\toption init supervisor\n\tlist affects mixer\n\tlist affects player\n\nconfig system\n\toption init led\n";

        [Fact]
        public void UCI_TextoIdaYVuelta_YCambiosMarcados()
        {
            // Covers a trailing comment, a quoted value with spaces, a repeated list option and a
            // named section 'lan'.
            string Texto = "package system\nconfig system # comentario\n\toption hostname 'Sala de actos'\n\tlist ntp '0.pool'\n\tlist ntp '1.pool'\n\nconfig interface 'lan'\n\toption proto static\n";
            var F = new UCI_ConfigFile(Texto, "/etc/config/system");
            Assert.Empty(F.Errores);
            // Parsing alone never marks the file as changed.
            Assert.False(F.DatosCambiados);
            Assert.Equal("Sala de actos", F.GetValorOpcion("system", "hostname"));
            Assert.Equal(new List<string> { "0.pool", "1.pool" }, F.GetLista("system", "ntp"));

            // Reparsing ToString must reproduce the same text.
            var Copia = new UCI_ConfigFile(F.ToString(), F.Path);
            Assert.Equal(F.ToString(), Copia.ToString());
            // The three-argument form addresses the section named "lan" of type interface.
            Assert.Equal("static", Copia.GetValorOpcion("interface", "lan", "proto"));

            Copia.GetSeccion("system").AñadeElementoLista("ntp", "2.pool");
            Assert.True(Copia.DatosCambiados);
            // Each kind of change is tried on a fresh parse, so each DatosCambiados result has one
            // cause.
            var Otra = new UCI_ConfigFile(Texto, "/etc/config/system");
            Otra.GetSeccion("system").QuitaElementoLista("ntp", "0.pool");
            Assert.True(Otra.DatosCambiados);
            var Tercera = new UCI_ConfigFile(Texto, "/etc/config/system");
            Tercera.SetValorOpcion("system", "hostname", "Hall");
            Assert.True(Tercera.DatosCambiados);
            // Written values come out quoted.
            Assert.Contains("option hostname 'Hall'", Tercera.ToString());
        }

        [Fact]
        public async Task ConfigEquipo_ServiciosAfectadosSegúnUcitrack_YSinSshNoHayConfig()
        {
            var C = new ConfigEquipo(new EquipoCli() { DirIP = "127.0.0.1" });
            // Sin la clave de root (ZALREBEX_SEC2) no hay conexión SSH: la lectura lo anota y no da la configuración por leída
            await C.LeeConfiguraciónAsync(true, true);
            // Without SSH, the read records exactly one error and leaves ConfigLeida false.
            Assert.False(C.ConfigLeida);
            Assert.Single(C.ErroresConfiguración);
            // With no ucitrack file loaded, no services are affected.
            Assert.Empty(C.ServiciosAfectados("supervisor"));
            C.FicherosConfig.Add(new UCI_ConfigFile(Ucitrack, "/etc/config/ucitrack"));
            // The result is the section's init service followed by its affects list, in file
            // order.
            Assert.Equal(new List<string> { "supervisor", "mixer", "player" }, C.ServiciosAfectados("supervisor"));
            // For "system" the result is its init value "led", not the section name.
            Assert.Equal(new List<string> { "led" }, C.ServiciosAfectados("system"));
            // A name with no ucitrack section gives an empty list.
            Assert.Empty(C.ServiciosAfectados("ipconsole"));
        }
    }
}
