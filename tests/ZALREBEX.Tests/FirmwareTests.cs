/*
 * Tests the firmware update pieces. LineaComando, OpcionBool, ParametroInt and TextoLocalizable
 * parse definition strings. FirmwareUpdater runs a command list with nested conditional blocks
 * that depend on option and parameter values. ActualizadorFirmware compares installed versions
 * with a firmware list. UpdaterConProceso builds the package used by both process tests, and
 * ActualizadorConLista skips the constructor so an XML list can be injected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;
using System.Linq;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Codigo_fuente.Actualizador;
using ZALREBEX.Equipo.FirmwareUpdate;

namespace ZALREBEX.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void LineaComando_SeparaComandoYParametros()
        {
            // The first space separates the command, and the rest is split on commas. The spaces
            // and equals sign inside the uci command therefore stay in the first parameter, giving
            // "uci set a.b=1" and "2".
            var L = new LineaComando("EjecutaYEspera uci set a.b=1,2");
            Assert.Equal("EjecutaYEspera", L.Comando);
            Assert.Equal(new[] { "uci set a.b=1", "2" }, L.Parametros);

            var Fin = new LineaComando("FINSI");
            Assert.Equal("FINSI", Fin.Comando);
            // A command with no parameters gives Parametros null, not an empty array.
            Assert.Null(Fin.Parametros);
            // ToString rejoins with single commas, so the empty field is dropped: "a,,b" becomes
            // "a,b".
            Assert.Equal("CARGA a,b", new LineaComando("CARGA a,,b").ToString());
        }

        [Fact]
        public void OpcionBool_LeeDefinicionYRechazaCamposDeMenos()
        {
            // Fields are the name and the default, then language code, text and tooltip for each
            // language; "True" reads as true.
            var O = new OpcionBool("IMP.ECH|True|es|Eco|Ayuda eco|en|Echo|Echo help");
            Assert.Equal("IMP.ECH", O.Nombre);
            Assert.True(O.ValorPorDefecto);
            Assert.True(O.TextoInterfaz.TieneToolTip);
            // A "1" default yields false rather than true.
            Assert.False(new OpcionBool("X|1|es|Eco|Ayuda").ValorPorDefecto);
            // Without the tooltip field the definition is rejected with a plain Exception.
            Assert.Throws<Exception>(() => new OpcionBool("IMP.ECH|True|es|Eco"));
        }

        [Fact]
        public void ParametroInt_LeeDefinicionYRechazaMalformados()
        {
            // Fields are the name, minimum, maximum and initial value, then the localized texts.
            var P = new ParametroInt("SAE003.GLU|1|10|5|es|Ganancia|Ayuda");
            Assert.Equal("SAE003.GLU", P.Nombre);
            Assert.Equal(1, P.ValorMinimo);
            Assert.Equal(10, P.ValorMaximo);
            Assert.Equal(5, P.ValorInicial);
            // A non-numeric minimum throws FormatException, while a missing field throws a plain
            // Exception, so the two failures can be told apart.
            Assert.Throws<FormatException>(() => new ParametroInt("SAE003.GLU|uno|10|5|es|Ganancia|Ayuda"));
            Assert.Throws<Exception>(() => new ParametroInt("SAE003.GLU|1|10|5|es|Ganancia"));
        }

        [Fact]
        public void TextoLocalizable_UsaElIdiomaDelUsuarioOElPrimero()
        {
            var Cultura = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // With false as the second argument, fields are read as language/text pairs and
                // ToolTip stays empty. The trailing "fr" without text does not stop parsing.
                var T = new TextoLocalizable("M1|es|Hola|en|Hello|fr", false);
                Assert.Equal("M1", T.Identificador);
                // Texto follows CurrentUICulture: "en-US" matches "en", while "de-DE" has no entry
                // and falls back to the first language, "es".
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Hello", T.Texto);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Hola", T.Texto);
                Assert.Equal("", T.ToolTip);

                var Op = new OpcionBool("A|false|es|Eco|Ayuda|en|Echo|Help");
                // Under de-DE the option's tooltip also falls back to the first language.
                Assert.Equal("Ayuda", Op.TextoInterfaz.ToolTip);
                // An identifier with no languages gives empty text; an empty definition throws.
                Assert.Equal("", new TextoLocalizable("M2", false).Texto);
                Assert.Throws<Exception>(() => new TextoLocalizable("", false));
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread see the original.
                Thread.CurrentThread.CurrentUICulture = Cultura;
            }
        }

        /// <summary>
        /// Option A defaults to true and B to false, and N ranges from 0 to 9 starting at 0. DirIP
        /// is the loopback address.
        /// </summary>
        static FirmwareUpdater UpdaterConProceso(params string[] Lineas)
        {
            var P = new PaqueteActualización();
            P.OpcionesBool.Add("A", new OpcionBool("A|true|es|A|a"));
            P.OpcionesBool.Add("B", new OpcionBool("B|false|es|B|b"));
            P.ParametrosInt.Add("N", new ParametroInt("N|0|9|0|es|N|n"));
            P.Mensajes.Add("M1", new TextoLocalizable("M1|es|Uno", false));
            P.Mensajes.Add("M2", new TextoLocalizable("M2|es|Dos", false));
            P.Comandos = Lineas.Select(L => new LineaComando(L)).ToList();
            return new FirmwareUpdater { Paquete = P, DatosEquipo = new DatosBasicosEquipo { DirIP = "127.0.0.1" } };
        }

        [Fact]
        public async Task FirmwareUpdater_ProcesoSigueOpcionesYParametros()
        {
            // Trace with A=true, B=false, N=0. SI A enters and shows M1, and SINO B enters because
            // B is false, verifying once. SI B skips its block, including the nested SI A.
            // SINOCERO N skips because N is 0. SICERO N shows M2, so Estado is "Dos" and the count
            // is 1.
            var U = UpdaterConProceso(
                "SI A", "MUESTRA M1", "SINO B", "VERIFICARVERSION", "FINSINO", "FINSI",
                "SI B", "VERIFICARVERSION", "SI A", "VERIFICARVERSION", "FINSI", "FINSI",
                "SINOCERO N", "VERIFICARVERSION", "FINSI",
                "SICERO N", "MUESTRA M2", "FINSI");
            Assert.True(U.ValoresOpcionesBool["A"]);
            int Verificaciones = 0;
            U.OnVerificarVersion += (s, e) => Verificaciones++;
            await U.EjecutaProcesoAsync(CancellationToken.None);
            Assert.Equal(1, Verificaciones);
            Assert.Equal("Dos", U.Estado);

            // With A=false and N=3, both SI blocks are skipped and SINOCERO N verifies (total 2),
            // while SICERO N is skipped.
            U.ValoresOpcionesBool["A"] = false;
            U.ValoresParametrosInt["N"] = 3;
            await U.EjecutaProcesoAsync(CancellationToken.None);
            Assert.Equal(2, Verificaciones);
            // %name% is replaced by the parameter value and booleans by 0 or 1 (A is false here,
            // giving 0); the unknown %C% is left as it is.
            Assert.Equal("uci set x=3;y=0;z=%C%", U.SustituyeValores("uci set x=%N%;y=%A%;z=%C%"));

            // A FINSI with no open block makes the process throw.
            await Assert.ThrowsAsync<Exception>(() => UpdaterConProceso("SI A", "FINSI", "FINSI").EjecutaProcesoAsync(CancellationToken.None));
        }

        [Fact]
        public async Task FirmwareUpdater_SinConexionAvisaErrorYTermina()
        {
            var U = UpdaterConProceso("EJECUTAYESPERA reboot");
            U.AccederPorIP = true;
            var Sucesos = new List<string>();
            U.OnError += (s, Mensaje) => Sucesos.Add("error");
            U.OnTerminado += (s, e) => Sucesos.Add("terminado");
            var Semaforo = new SemaphoreSlim(1, 1);
            await U.ActualizaAsync(Semaforo, CancellationToken.None);
            Assert.Equal(new[] { "error", "terminado" }, Sucesos);
            Assert.True(U.ErrorDetectado);
            Assert.Equal(1, Semaforo.CurrentCount);
        }

        /// <summary>
        /// El constructor descarga la lista del servidor del fabricante: se crea sin él y se le da la lista.
        /// </summary>
        static ActualizadorFirmware ActualizadorConLista(string Xml)
        {
            // GetUninitializedObject creates the instance without running any constructor, so
            // every field stays at its default except LastFirmwares, which is set from the
            // deserialized XML.
            var A = (ActualizadorFirmware)FormatterServices.GetUninitializedObject(typeof(ActualizadorFirmware));
            A.LastFirmwares = (FirmwareCollection)new XmlSerializer(typeof(FirmwareCollection)).Deserialize(new StringReader(Xml));
            return A;
        }

        [Fact]
        public void ActualizadorFirmware_CompruebaSiHayFirmwareMasNuevo()
        {
            var A = ActualizadorConLista(
                "<FirmwareCollection><Firmwares><Firmware><Name>F</Name><Version>2.3</Version>" +
                "<Devices><Device>1111</Device><Device>1211</Device></Devices><Url>http://127.0.0.1/f.efu</Url></Firmware></Firmwares></FirmwareCollection>");
            Assert.Equal("http://127.0.0.1/f.efu", A.LastFirmwares.Firmwares[0].Url);
            // For a model in the Devices list ("Mod_1211" against "1211"), 2.2 counts as outdated
            // and 2.3 as current. A model not in the list counts as current.
            Assert.False(A.IsFirmwareUpdated("Mod_1211", "2.2"));
            Assert.True(A.IsFirmwareUpdated("Mod_1211", "2.3"));
            Assert.True(A.IsFirmwareUpdated("Mod_1602", "1.0"));

            Assert.True(A.IsLessThanLastVersion("1.9", "2.0"));
            Assert.False(A.IsLessThanLastVersion("3.0", "2.9"));

            // With no list at all, any device counts as up to date.
            A.LastFirmwares = null;
            Assert.True(A.IsFirmwareUpdated("Mod_1211", "0.1"));
        }
    }
}
