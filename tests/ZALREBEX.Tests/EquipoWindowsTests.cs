using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.ViewModels;

// El stand-in del equipo escucha en puertos fijos (12010, 80): las clases que lo arrancan no pueden correr a la vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Ventanas de equipos: lo que hacen los botones de la miniatura por debajo de la vista, contra el
    /// stand-in del equipo en 127.0.0.1.
    /// </summary>
    public class EquipoWindowsTests
    {
        private static async Task<bool> EsperaAsync(Func<bool> Condicion)
        {
            for (int i = 0; i < 100 && !Condicion(); i++)
            {
                await Task.Delay(100);
            }
            return Condicion();
        }

        [Fact]
        public async Task Miniatura_AccionesLleganAlEquipo()
        {
            using (var Dispositivo = new DispositivoIP.Dispositivo() { Versión = "1.0" })
            {
                Dispositivo.Arranca();
                var Equipo = new EquipoIP(new DatosEquipoBD() { NumeroSerie = Dispositivo.NúmeroSerie, Nombre = Dispositivo.Nombre, DirIp = "127.0.0.1", Modelo = IdsModelo.Mod_1601, Modo = ModosTrabajo.Cliente, VersionFirmware = Dispositivo.Versión });
                var VM = new EquipoViewModelV2(Equipo);
                VM.Start();
                Assert.True(await EsperaAsync(() => Equipo.Conectado));

                // Test de altavoz 160X
                await VM.EnviaTestAltavoz160XAsync();
                Assert.Contains(Dispositivo.Órdenes, o => o.StartsWith("general;test"));

                // Silencio: apaga la zona del equipo
                await VM.CambiaMuteAsync();
                Assert.Equal("OFF", Dispositivo.Salidas["ZONE"]);

                // On/Off: el volumen general va a cero y vuelve a su valor
                GestorVolumen General = Equipo.GestoresVolumen[NombresVolumen.General];
                await General.ActualizaValorAsync(50, true);
                Assert.Equal(40, Dispositivo.Volúmenes["Gen"]);
                await VM.CambiaOnOffAsync();
                Assert.Equal(0, Dispositivo.Volúmenes["Gen"]);
                await VM.CambiaOnOffAsync();
                Assert.Equal(40, Dispositivo.Volúmenes["Gen"]);

                Assert.True(await Equipo.ReiniciarEquipoAsync());
                Assert.Equal(1, Dispositivo.Reinicios);
                VM.Dispose();
                Equipo.Dispose();
            }
        }

        [Fact]
        public void ConfigRed_LeeYCambiaLosDatosDeRedDelEquipo()
        {
            using (var Dispositivo = new DispositivoIP.Dispositivo())
            using (var Finder = new BusquedaEquipos.UDPFinder() { DirIpEnvío = "127.0.0.1" })
            {
                Dispositivo.Arranca();
                // Lo que hacen VentanaConfigRed y VentanaDatosConexionEquipo con el número de serie del equipo
                BusquedaEquipos.DatosEquipoUdpFinder Datos = Finder.ConsultaEquipo(Dispositivo.NúmeroSerie);
                Assert.Equal("dhcp", Datos.Protocolo);
                Assert.Null(Finder.ConsultaEquipo("30FFFF"));

                Assert.True(Finder.CambiaDatosRedEquipo(Dispositivo.NúmeroSerie, new BusquedaEquipos.DatosEquipoUdpFinder() { Protocolo = "static", DirIP = "127.0.0.1", MáscaraSubred = "255.255.255.0", Gateway = "127.0.0.1", DNSServer = "" }));
                Assert.Equal("static", Dispositivo.Protocolo);
                Assert.Equal("255.255.255.0", Dispositivo.Máscara);
            }
        }
    }
}
