/*
 * Tests core library pieces that need no device: Logger writing to files, an unlicensed Licencia,
 * parsing of VersionBaseDatos, and the Validacion rules, which return an empty string when valid
 * and a message otherwise. It also covers text round trips through Conversiones and DefModelos.
 * CarpetaTemporal gives a test its own new folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Núcleo de la biblioteca: log, licencia, versión de base de datos, validación y conversiones.
    /// </summary>
    public class NucleoTests
    {
        private static string CarpetaTemporal()
        {
            // The folder name is unique and is created at once. No test here deletes it.
            string Carpeta = Path.Combine(Path.GetTempPath(), "zalrebex_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Carpeta);
            return Carpeta;
        }

        [Fact]
        public void Logger_EscribeFicheroYDescartaNivelesInferiores()
        {
            string Carpeta = CarpetaTemporal();
            // Logger settings are static and are set before Start.
            Logger.PathFicherosLog = Carpeta;
            Logger.NivelAGuardar = NivelesLog.Warning;
            Logger.Start();
            Assert.True(Logger.Abierto);

            // The test waits up to 5 s for OnNuevaLineaEscrita to report the error line before
            // stopping and reading the file. The handler is removed afterwards because the static
            // event would keep it.
            var Escrita = new ManualResetEventSlim();
            Logger.OnNuevaLineaEscritaEventHandler Manejador = l => { if (l.Contains("linea-error")) Escrita.Set(); };
            Logger.OnNuevaLineaEscrita += Manejador;
            // With NivelAGuardar at Warning, Info is below that level and must not reach the file,
            // while Error must.
            Logger.Log(NivelesLog.Info, "linea-info");
            Logger.Log(NivelesLog.Error, "linea-error");
            Assert.True(Escrita.Wait(5000));
            Logger.OnNuevaLineaEscrita -= Manejador;
            Logger.Stop();

            // Single also checks that the folder holds exactly one log file.
            string Texto = File.ReadAllText(Directory.GetFiles(Carpeta).Single());
            Assert.Contains("linea-error", Texto);
            Assert.DoesNotContain("linea-info", Texto);
        }

        [Fact]
        public void Licencia_SinFicheroQuedaInvalidaEnModoDemo()
        {
            // With no licence file, the licence is invalid but the demo has not expired, and at
            // most MinutosModoDemo minutes remain.
            var L = new Licencia.Licencia(CarpetaTemporal() + "NoExiste.lic", "ZALREBEX_Lite");
            Assert.False(L.Valida);
            Assert.False(L.TiempoDemoExpirado);
            Assert.True(L.TiempoRestante <= TimeSpan.FromMinutes(Licencia.Licencia.MinutosModoDemo));
        }

        [Fact]
        public void VersionBaseDatos_InterpretaTipoYNumero()
        {
            // The test expects the application type before the underscore and the number after
            // "V". Comparison ignores case, and a missing "_V", a non-numeric number or an unknown
            // type throws ArgumentException.
            var V = new VersionBaseDatos("Lite_V5");
            Assert.Equal(TiposAplicacion.Lite, V.TipoAplicacion);
            Assert.Equal(5, V.Version);
            Assert.Equal(TiposAplicacion.RemoteEventSender, new VersionBaseDatos("RES_V1").TipoAplicacion);
            Assert.True(new VersionBaseDatos("LITE_V5") == V);
            Assert.Throws<ArgumentException>(() => new VersionBaseDatos("Lite5"));
            Assert.Throws<ArgumentException>(() => new VersionBaseDatos("Lite_Vx"));
            Assert.Throws<ArgumentException>(() => new VersionBaseDatos("OTRA_V1"));
        }

        [Fact]
        public void Validacion_Reglas()
        {
            // 11 falls outside the range 1 to 10, and "x" is not an integer.
            Assert.Equal("", Validacion.ValidaEntero("7", 1, 10));
            Assert.NotEqual("", Validacion.ValidaEntero("11", 1, 10));
            Assert.NotEqual("", Validacion.ValidaEntero("x"));
            // Empty text fails when the third argument is false, and "123456" exceeds the limit of
            // 5. A comma passes ValidaCaracteresEspeciales but fails ValidaLongitudYCaracteres.
            Assert.NotEqual("", Validacion.ValidaLongitudTexto("", 5, false));
            Assert.NotEqual("", Validacion.ValidaLongitudTexto("123456", 5));
            Assert.NotEqual("", Validacion.ValidaLongitudYCaracteres("a,b", 5));
            Assert.Equal("", Validacion.ValidaCaracteresEspeciales("a,b"));
            Assert.Equal("", Validacion.ValidaDirIP("192.168.1.20"));
            Assert.NotEqual("", Validacion.ValidaDirIP("256.1.1.1"));
            Assert.Equal("", Validacion.ValidaDirIPMultiCast("239.192.0.1"));
            Assert.NotEqual("", Validacion.ValidaDirIPMultiCast("192.168.1.1"));
            Assert.Equal("", Validacion.ValidaDirIPMultiCastYUnicast("0.0.0.0"));
            Assert.NotEqual("", Validacion.ValidaHoraMinutos("24:00"));
            Assert.NotEqual("", Validacion.ValidaURL("ftp://equipo"));
        }

        [Fact]
        public void Validacion_HoraMinutosExigeElTextoEntero()
        {
            Assert.Equal("", Validacion.ValidaHoraMinutos("12:30"));
            // Una hora válida dentro de un texto más largo no vale como HH:mm
            Assert.NotEqual("", Validacion.ValidaHoraMinutos("12:305"));
            // A three-digit hour also fails, so digits before a valid HH:mm are rejected as well
            // as digits after it.
            Assert.NotEqual("", Validacion.ValidaHoraMinutos("112:30"));
        }

        [Fact]
        public void Conversiones_TextosIdaYVuelta()
        {
            // Every enum value must come back unchanged from its text form, and ModosTrabajo from
            // its translated text too.
            foreach (ModosTrabajo M in Enum.GetValues(typeof(ModosTrabajo)))
            {
                Assert.Equal(M, Conversiones.ParseModoTrabajo(Conversiones.ModoTrabajoToString(M)));
                Assert.Equal(M, Conversiones.ModoTrabajoDeTraducción(Conversiones.ModoTrabajoTraducido(M)));
            }
            foreach (NombresVolumen N in Enum.GetValues(typeof(NombresVolumen)))
            {
                // Volume names with a null text form are skipped; the others are parsed back after
                // "Vol" is appended.
                if (Conversiones.NombreVolumenToString(N) != null)
                    Assert.Equal(N, Conversiones.ToNombreVolumen(Conversiones.NombreVolumenToString(N) + "Vol"));
            }
            foreach (NivelesAcceso N in Enum.GetValues(typeof(NivelesAcceso)))
            {
                Assert.Equal(N, Conversiones.StringToNivelAcceso(Conversiones.NivelAccesoToString(N)));
            }
            foreach (IdsModelo Id in Enum.GetValues(typeof(IdsModelo)))
            {
                Assert.Equal(Id, DefModelos.StringToIdModelo(DefModelos.IdModeloToString(Id)));
            }
            // Mod_1211 is among the consoles, and Mod_1212 is not among the models with a
            // programmer.
            Assert.Contains(IdsModelo.Mod_1211, DefModelos.Consolas);
            Assert.DoesNotContain(IdsModelo.Mod_1212, DefModelos.ConProgramador);
        }
    }
}
