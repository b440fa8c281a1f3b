/*
 * Checks configuration round trips without a device. UCI text is parsed into calendars, events,
 * radios and packages, then edited or serialised back and parsed again to confirm nothing is lost.
 * The Scheduler text holds a March 2026 calendar and a message sequence that names it, so the
 * calendar, event and simulation tests share one fixture. Other tests cover the UCI parser's
 * comment handling, packages saved to and reopened from temporary files, page scraping against a
 * local HttpListener, and view-model validation and defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.Config;
using ZALREBEX.Equipo.Config.Calendarios;
using ZALREBEX.Equipo.Config.Eventos;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Equipo.Config.ViewModel;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Configuración de equipos: calendarios y eventos del programador, paquetes de configuración,
    /// página web del equipo y view models que se pueden cargar sin WPF.
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// March 1, 2026 is a Sunday. So the 9th is a Monday, the excluded 10th a Tuesday, the
        /// included 14th a Saturday and the 15th a Sunday.
        /// </summary>
        private const string Scheduler =
            "config calendar\n\toption name 'Laboral'\n\toption start_date '2026-03-01'\n\toption stop_date '2026-03-31'\n" +
            "\tlist weekday 'mon'\n\tlist weekday 'tue'\n\tlist weekday 'wed'\n\tlist weekday 'thu'\n\tlist weekday 'fri'\n" +
            "\tlist excluded_dates '2026-03-10'\n\tlist included_dates '2026-03-14'\n" +
            "config sequence\n\toption name 'Timbre'\n\toption enabled '1'\n\toption type 'MESSAGE'\n\toption priority '3'\n" +
            "\toption start_logic 'ONLY_TIME'\n\toption calendar_name 'Laboral'\n\tlist start_weekday 'mon'\n\tlist start_weekday 'wed'\n" +
            "\tlist start_day '09'\n\tlist start_day '11'\n\tlist start_day '16'\n\tlist start_day '18'\n\tlist start_time '08:00'\n\tlist start_time '17:30'\n" +
            "\toption message_1 'aviso #1.wav'\n\tlist zone_out '2'\n\tlist zone_out '3'\n";

        /// <summary>
        /// Finds the one included calendar day equal to the given March date. Single throws if
        /// there are none or several, which also fails the test.
        /// </summary>
        private static Dia DiaDe(CalendarioEventos Cal, int DiaMarzo) => Cal.Dias.Single(d => d.Incluido && d.IgualA(new DateTime(2026, 3, DiaMarzo)));

        [Fact]
        public void Calendario_EditadoYVueltoASeccionConservaDiasSemanaExcluidosEIncluidos()
        {
            UCI_ConfigFile F = new UCI_ConfigFile(Scheduler, "/etc/config/scheduler");
            CalendarioEventos Cal = new CalendarioEventos(F.GetSeccion("calendar"), DayOfWeek.Monday);
            // Monday the 9th is a listed weekday, the 10th is excluded, Saturday the 14th is
            // active only through included_dates, and Sunday the 15th is not listed.
            Assert.True(DiaDe(Cal, 9).Activado);
            Assert.False(DiaDe(Cal, 10).Activado);     // excluida
            Assert.True(DiaDe(Cal, 14).Activado);      // sábado incluido
            Assert.False(DiaDe(Cal, 15).Activado);     // domingo

            // Edición: se excluye el día 11 y se activan los domingos
            DiaDe(Cal, 11).ActivadoPorUsuario = false;
            Cal.CambiarActivacionDiaSemana(Cal.PosEnSemana(DayOfWeek.Sunday), false);
            UCI_Section Sec = Cal.ToUCI_Section();
            Assert.Equal(new[] { "sun", "mon", "tue", "wed", "thu", "fri" }, Sec.GetList("weekday"));
            // The excluded 10th and the newly excluded 11th are next to each other, so they are
            // written as one range.
            Assert.Equal(new[] { "2026-03-10/2026-03-11" }, Sec.GetList("excluded_dates"));
            Assert.Equal(new[] { "2026-03-14" }, Sec.GetList("included_dates"));

            // Read back with Sunday as the first weekday, so the written order does not depend on
            // the week start used when reading.
            CalendarioEventos Leido = new CalendarioEventos(new UCI_ConfigFile(Sec.ToString(), null).Sections[0], DayOfWeek.Sunday);
            // The 10th and 11th are excluded, Thursday the 12th is a weekday, Saturday the 14th is
            // included, Saturday the 21st is not listed, Sunday the 22nd is now active, and
            // Saturday the 28th is not listed.
            Assert.Equal(new[] { false, false, true, true, false, true, false },
                new[] { 10, 11, 12, 14, 21, 22, 28 }.Select(d => DiaDe(Leido, d).Activado));
            Assert.Equal(new DateTime(2026, 3, 31), Leido.FechaFin);
        }

        [Fact]
        public void Calendario_SinListaDiasSemanaYConRangoQueEmpiezaAntes()
        {
            // Sin lista weekday todos los días de la semana están activos; el rango excluido empieza antes del calendario
            CalendarioEventos Cal = new CalendarioEventos(new UCI_ConfigFile("config calendar\n\toption name 'Libre'\n\toption start_date '2026-03-01'\n" +
                "\toption stop_date '2026-03-31'\n\tlist excluded_dates '2026-02-20/2026-03-03'\n", null).Sections[0], DayOfWeek.Monday);
            // The excluded range begins in February and is cut to the calendar: the 3rd is still
            // off and Wednesday the 4th is on.
            Assert.False(DiaDe(Cal, 3).Activado);
            Assert.True(DiaDe(Cal, 4).Activado);

            // Al desactivar los domingos se guardan los demás días de la semana
            Cal.CambiarActivacionDiaSemana(Cal.PosEnSemana(DayOfWeek.Sunday), true);
            // Sunday is left out of the weekday list written for the other six days.
            Assert.Equal(new[] { "mon", "tue", "wed", "thu", "fri", "sat" }, Cal.ToUCI_Section().GetList("weekday"));
        }

        [Fact]
        public void Evento_SeccionIdaYVueltaYSimulacionConFiltros()
        {
            UCI_ConfigFile F = new UCI_ConfigFile(Scheduler, "/etc/config/scheduler");
            Evento Ev = new Evento(IdsModelo.Mod_1601, ModosTrabajo.Cliente, F.Sections.Single(s => s.Type == "sequence"));
            // The event is serialised to UCI text and parsed again, so every assertion below
            // checks the round trip rather than the first parse.
            Evento Vuelta = new Evento(IdsModelo.Mod_1601, ModosTrabajo.Cliente, new UCI_ConfigFile(Ev.ToUCI_Section().ToString(), null).Sections[0]);
            Assert.Equal("Timbre", Vuelta.Nombre);
            Assert.Equal(TiposEvento.MESSAGE, Vuelta.Tipo);
            Assert.Equal(3, Vuelta.PrioridadMensaje);
            Assert.Equal(LogicasActivacion.ONLY_TIME, Vuelta.LogicaActivacion);
            Assert.Equal("Laboral", Vuelta.NombreCalendario);
            // The array starts at Sunday: mon and wed land at indices 1 and 3.
            Assert.Equal(new[] { false, true, false, true, false, false, false }, Vuelta.DiasSemana);
            // Zero-padded values such as "09" are read as plain numbers.
            Assert.Equal(new[] { 9, 11, 16, 18 }, Vuelta.DiasMes);
            Assert.Equal(new[] { "08:00", "17:30" }, Vuelta.HorasActivación.Select(h => h.ToString("HH:mm")));
            Assert.Equal("aviso #1.wav", Vuelta.Mensajes[0]);
            // zone_out values 2 and 3 are one-based, so they set indices 1 and 2 of the eight
            // outputs.
            Assert.Equal(new[] { false, true, true, false, false, false, false, false }, Vuelta.SalidasActivasTipoMensaje);

            // Lunes y miércoles de los días 9, 11, 16 y 18, salvo el 11 que el calendario excluye
            CalendarioEventos Cal = new CalendarioEventos(F.GetSeccion("calendar"), DayOfWeek.Monday);
            DiaDe(Cal, 11).ActivadoPorUsuario = false;
            Vuelta.Calendario = Cal;
            List<DateTime> Act = Vuelta.SimulaActivaciones(new DateTime(2026, 3, 1), 60, 100);
            // The listed days of the month that fall on a Monday or Wednesday are the 9th (Mon),
            // 11th (Wed), 16th (Mon) and 18th (Wed). The 11th is dropped by the calendar, and each
            // remaining day fires at 08:00 and 17:30.
            Assert.Equal(new[] { "09 08:00", "09 17:30", "16 08:00", "16 17:30", "18 08:00", "18 17:30" }, Act.Select(a => a.ToString("dd HH:mm")));
        }

        [Fact]
        public void TiposEvento_LaListaDelDialogoOfreceRadio()
        {
            // The dialog's event-type list includes the radio type text.
            Assert.Contains(Properties.TextosEquipoConfig.TipoEventoRadio, (string[])new EnumeradorTiposEventoExtension().ProvideValue(null));
        }

        [Fact]
        public void UCI_AlmohadillaEntreComillasNoEsComentario()
        {
            // A # inside single quotes stays part of the value, and a # after an unquoted value
            // starts a comment. Double quotes and apostrophes inside a single-quoted value are
            // kept.
            UCI_ConfigFile F = new UCI_ConfigFile("config general # comentario\n\toption name 'Sala #2' # otro\n\toption it it's#no\n" +
                "\toption horario 'Horario \"verano\" 2024'\n\toption bar 'Bar d'Ana #2'\n", null);
            Assert.Equal("Sala #2", F.GetValorOpcion("general", "name"));
            // The unquoted value it's#no keeps the apostrophe and stops at the #.
            Assert.Equal("it's", F.GetValorOpcion("general", "it"));
            Assert.Equal("Horario \"verano\" 2024", F.GetValorOpcion("general", "horario"));
            Assert.Equal("Bar d'Ana #2", F.GetValorOpcion("general", "bar"));
        }

        [Fact]
        public void Paquete_GuardadoYLeidoDevuelveModeloModoFechaYFicheros()
        {
            var Ficheros = new List<UCI_ConfigFile>
            {
                new UCI_ConfigFile(Scheduler, "/etc/config/scheduler"),
                new UCI_ConfigFile("config timeserver 'ntp'\n\tlist server '127.0.0.1'\n", "/etc/config/system"),
            };
            PaqueteConfiguracion P = PaqueteConfiguracion.CreaPaquete(IdsModelo.Mod_1601, ModosTrabajo.Cliente, new VersiónFirmwareEquipo("1.8.2"), Ficheros);
            // A random name in the temp folder keeps runs from colliding. The file is deleted at
            // the end.
            string Archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".edc");
            Assert.True(P.SalvaEnDisco(Archivo));

            PaqueteConfiguracion Leido = PaqueteConfiguracion.CreaPaquete(Archivo);
            Assert.Equal("", Leido.ErrorCreacion);
            Assert.Equal(IdsModelo.Mod_1601, Leido.ModeloOrigen);
            Assert.Equal(ModosTrabajo.Cliente, Leido.ModoTrabajoOrigen);
            Assert.Equal("1.8.2", Leido.VersionFirmware.ToString());
            // The creation date is stored as the day only, so it equals today's date.
            Assert.Equal(DateTime.Today, Leido.FechaCreacion);
            // Each file is compared by path plus full text, in the same order.
            Assert.Equal(Ficheros.Select(f => f.Path + "|" + f), Leido.FicherosConfig.Select(f => f.Path + "|" + f));
            File.Delete(Archivo);
        }

        [Fact]
        public void Paquete_ArchivoSinDefinicionesDaError()
        {
            string Archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".edc");
            // A package with no configuration files saves, but reading it back reports a creation
            // error.
            PaqueteConfiguracion.CreaPaquete(IdsModelo.Mod_1601, ModosTrabajo.Cliente, new VersiónFirmwareEquipo("1.8"), new List<UCI_ConfigFile>()).SalvaEnDisco(Archivo);
            Assert.NotEqual("", PaqueteConfiguracion.CreaPaquete(Archivo).ErrorCreacion);
            File.Delete(Archivo);
        }

        [Fact]
        public async Task AccesoWebServer_LeePaginaYExtraeSerieYVersion()
        {
            // Binding to port 0 and stopping at once picks a free port number for the
            // HttpListener.
            TcpListener L = new TcpListener(IPAddress.Loopback, 0);
            L.Start();
            int Puerto = ((IPEndPoint)L.LocalEndpoint).Port;
            L.Stop();
            using (HttpListener Http = new HttpListener())
            {
                Http.Prefixes.Add("http://127.0.0.1:" + Puerto + "/");
                Http.Start();
                // The server answers exactly three requests. The root path and /cgi-bin/luci get
                // short pages, and any other path gets the page holding the serial-number and
                // version blocks.
                var Servidor = Task.Run(async () =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext Ctx = await Http.GetContextAsync();
                        string Html = Ctx.Request.Url.AbsolutePath == "/" ? "<title>EGI - Load Configuration Interface</title>"
                            : Ctx.Request.Url.AbsolutePath == "/cgi-bin/luci" ? "<html/>"
                            : "<div id=\"cbi-system-system-serialnumber\"><div class=\"\">\n\t000123456789 </div></div>" +
                              "<div id=\"cbi-system-system-_version\"><div class=\"\">S22.03.07.02</div></div>";
                        byte[] B = Encoding.UTF8.GetBytes(Html);
                        Ctx.Response.OutputStream.Write(B, 0, B.Length);
                        Ctx.Response.Close();
                    }
                });
                Task<string> Lectura = AccesoWebServer.LeePaginaWebAsync("127.0.0.1:" + Puerto, "/cgi-bin/luci//norveza/system/index");
                // WhenAny against a 10-second delay fails the test instead of hanging it if the
                // read never finishes.
                Assert.Same(Lectura, await Task.WhenAny(Lectura, Task.Delay(10000)));
                string Pagina = Lectura.Result;
                Assert.Equal("000123456789", AccesoWebServer.ExtraeNumeroSerie(Pagina));
                // The serial number is trimmed of surrounding whitespace. The version loses its
                // leading S.
                Assert.Equal("22.03.07.02", AccesoWebServer.ExtraeVersionFirmware(Pagina));
                Assert.Equal("", AccesoWebServer.ExtraeNumeroSerie("<html/>"));
            }
        }

        [Fact]
        public void HoraViewModel_RechazaHoraRepetida()
        {
            // Both entries resolve to 08:00 and share one list, so the second one is a duplicate.
            var Horas = new List<HoraViewModel> { new HoraViewModel(new DateTime(2026, 1, 1, 8, 0, 0)), new HoraViewModel { Hora = "8", Minuto = "0" } };
            Horas.ForEach(h => h.ListaHoras = Horas);
            Assert.Equal(Properties.Validacion.msgErrorNoDuplicados, Horas[1][nameof(HoraViewModel.Hora)]);
            Horas[1].Minuto = "30";
            Assert.Equal("", Horas[1][nameof(HoraViewModel.Minuto)]);
            // After the minute changes to 30 the entry is valid and converts to 08:30.
            Assert.Equal(new DateTime(1, 1, 1, 8, 30, 0).TimeOfDay, Horas[1].ToDateTime().TimeOfDay);
        }

        [Fact]
        public void Radio_SeccionIdaYVuelta()
        {
            // A # inside the URL survives serialising and parsing back.
            Radio R = new Radio(new UCI_ConfigFile(new Radio("Clásica", "http://127.0.0.1/stream#a").ToUCI_Section().ToString(), null).Sections[0]);
            Assert.Equal("Clásica", R.Nombre);
            Assert.Equal("http://127.0.0.1/stream#a", R.URL);
        }

        [Fact]
        public void GrupoConsolaNuevo_SeEscribeConElTipoQueSeLee()
        {
            var G = new DialogoConfigConsolaViewModel.GrupoViewModel();
            // A newly created console group is written with the Physical type.
            Assert.Equal("Physical", G.SeccGrupo.GetValorOpcion("type"));
        }
    }
}
