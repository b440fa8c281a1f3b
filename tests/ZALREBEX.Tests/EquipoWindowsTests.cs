using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.ViewModels;

// El stand-in del equipo (RedPruebas.Equipo, puertos fijos 12010 y 80) es uno para toda la ejecución y guarda estado: las pruebas no corren a la vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Ventanas de equipos: lo que hacen los botones de la miniatura por debajo de la vista, contra el
    /// stand-in del equipo en 127.0.0.1.
    /// </summary>
    public class EquipoWindowsTests
    {
        [Fact]
        public async Task Miniatura_AccionesLleganAlEquipo()
        {
            var Dispositivo = RedPruebas.Equipo;
            string Versión = Dispositivo.Versión, Zona = Dispositivo.Zona;
            Dispositivo.Versión = "1.0";
            try
            {
                int Reinicios = Dispositivo.Reinicios;
                var Equipo = new EquipoIP(new DatosEquipoBD() { NumeroSerie = Dispositivo.NúmeroSerie, Nombre = Dispositivo.Nombre, DirIp = "127.0.0.1", Modelo = IdsModelo.Mod_1601, Modo = ModosTrabajo.Cliente, VersionFirmware = Dispositivo.Versión });
                var VM = new EquipoViewModelV2(Equipo);
                VM.Start();
                await RedPruebas.EsperaAsync(() => Equipo.Conectado);

                // Test de altavoz 160X
                await VM.EnviaTestAltavoz160XAsync();
                Assert.Contains(Dispositivo.Órdenes, o => o.StartsWith("general;test"));

                // Silencio: apaga la zona del equipo, la miniatura lo lee de su estado y la segunda pulsación la enciende
                await VM.CambiaMuteAsync();
                await RedPruebas.EsperaAsync(() => VM.Silenciado);
                await VM.CambiaMuteAsync();
                await RedPruebas.EsperaAsync(() => !VM.Silenciado);

                // On/Off: el volumen general va a cero y vuelve a su valor
                GestorVolumen General = Equipo.GestoresVolumen[NombresVolumen.General];
                await General.ActualizaValorAsync(50, true);
                Assert.Equal(40, Dispositivo.Volúmenes["Gen"]);
                await VM.CambiaOnOffAsync();
                Assert.Equal(0, Dispositivo.Volúmenes["Gen"]);
                await VM.CambiaOnOffAsync();
                Assert.Equal(40, Dispositivo.Volúmenes["Gen"]);

                Assert.True(await Equipo.ReiniciarEquipoAsync());
                Assert.Equal(Reinicios + 1, Dispositivo.Reinicios);
                VM.Dispose();
                Equipo.Dispose();
            }
            finally
            {
                Dispositivo.Versión = Versión;
                Dispositivo.Zona = Zona;
            }
        }

        [Fact]
        public void ConfigRed_LeeYCambiaLosDatosDeRedDelEquipo()
        {
            var Dispositivo = RedPruebas.Equipo;
            string Protocolo = Dispositivo.Protocolo, Máscara = Dispositivo.Máscara;
            try
            {
                using (var Finder = new BusquedaEquipos.UDPFinder() { DirIpEnvío = "127.0.0.1" })
                {
                    // Lo que hacen VentanaConfigRed y VentanaDatosConexionEquipo con el número de serie del equipo
                    BusquedaEquipos.DatosEquipoUdpFinder Datos = Finder.ConsultaEquipo(Dispositivo.NúmeroSerie);
                    Assert.Equal("dhcp", Datos.Protocolo);
                    Assert.Null(Finder.ConsultaEquipo("30FFFF"));

                    Assert.True(Finder.CambiaDatosRedEquipo(Dispositivo.NúmeroSerie, new BusquedaEquipos.DatosEquipoUdpFinder() { Protocolo = "static", DirIP = "127.0.0.1", MáscaraSubred = "255.255.255.0", Gateway = "127.0.0.1", DNSServer = "" }));
                    Assert.Equal("static", Dispositivo.Protocolo);
                    Assert.Equal("255.255.255.0", Dispositivo.Máscara);
                }
            }
            finally
            {
                Dispositivo.Protocolo = Protocolo;
                Dispositivo.Máscara = Máscara;
            }
        }
    }
}
