using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AldeNia;
using Xunit;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.Config;
using ZALREBEX.Equipo.Config.UCI;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// AldeNia: lo que corre sin WPF del arranque de App, de la carga de equipos de la ventana principal
    /// y de la copia de seguridad de la ventana de instalación. Ninguna prueba manda la difusión de test/reinicio.
    /// </summary>
    [Collection("DatosConfig")]
    public class AldeniaTests : IDisposable
    {
        private readonly string Carpeta = Path.Combine(Path.GetTempPath(), "AldeNia_" + Guid.NewGuid().ToString("N"));

        public AldeniaTests()
        {
            Directory.CreateDirectory(Carpeta);
        }

        public void Dispose()
        {
            DatosConfigTests.CierraYBorra(Carpeta);
        }

        /// <summary>
        /// Como App.OnStartup tras leer los ajustes (Propiedades.Lee avisa con WPF, que no carga aquí):
        /// base de datos en la carpeta de datos, sembrada desde el recurso del programa la primera vez
        /// </summary>
        private void Arranca()
        {
            DatosConfig.PathFicheroConfig = Carpeta + Path.DirectorySeparatorChar;
            DatosConfig.NombreFicheroConfig = new PropiedadesAppLite().NombreFicheroDatos;
            DatosConfig.FicheroConfigDefecto = typeof(PropiedadesAppLite).Assembly.GetManifestResourceStream("AldeNia.AldeNia_Data.db");
            DatosConfig.Password = "";
            DatosConfig.Abre(new VersionBaseDatos("Lite_V5"));
        }

        /// <summary>
        /// Equipos sin versión de firmware conocida: EquipoIP.Start no abre conexión con ellos
        /// </summary>
        private static void AñadeEquipos(int Número, Func<int, string> Filtros)
        {
            for (int i = 0; i < Número; i++)
            {
                string NS = "AN" + i.ToString("000");
                DatosConfig.Equipos.Add(NS, new DatosEquipoBD
                {
                    NumeroSerie = NS, Nombre = "Sala" + i, Modo = ModosTrabajo.Cliente, Modelo = IdsModelo.Mod_1601,
                    DirIp = "127.0.0.1", VersionFirmware = "", Filtros = Filtros(i)
                });
            }
            DatosConfig.GuardaEquipos();
        }

        [Fact]
        public void Arranque_SiembraLaBaseLite_V5_YLeeElControlDeAcceso()
        {
            Arranca();
            DatosConfig.GuardaParámetro("UltimoAcceso", "Admin", true);
            DatosConfig.Cierra();

            // Segundo arranque: se abre la base guardada, no la de defecto
            Arranca();

            Assert.True(DatosConfig.Abierta);
            Assert.True(File.Exists(Path.Combine(Carpeta, "AldeNia_Data.db")));
            Assert.Equal(new VersionBaseDatos("Lite_V5"), DatosConfig.Version);
            Assert.False(DatosConfig.ParámetroBool("ActivarControlUsuarios", true));
            Assert.Equal(("1234", "1234", "Admin"), (DatosConfig.ParámetroString("PasswordAdmin", ""),
                DatosConfig.ParámetroString("PasswordUsuario", ""), DatosConfig.ParámetroString("UltimoAcceso", "")));
            Assert.True(DatosConfig.ParámetroBool("BuscarEquiposAlArrancar", false));
        }

        [Fact]
        public async Task CargaEquipos_ComprobaciónPorFiltroYPágina_CuentaSóloLosDeLaPágina()
        {
            Arranca();
            // 50 equipos: los pares en "Planta1,Sala", los impares en "Planta10" (que el filtro "Planta1" no coge)
            AñadeEquipos(50, i => i % 2 == 0 ? "Planta1,Sala" : "Planta10");
            DatosConfig.Cierra();
            Arranca();
            DatosConfig.GuardaParámetro("UDPFinder_DirIpEnvío", "127.0.0.1");
            BuscadorEquipos.TiempoEsperaUDPFinder = 300;
            BuscadorEquipos.ReintentosZeroConf = 1;
            BuscadorEquipos.TiempoReintentosZeroConf = 1;

            Assert.Equal(50, DatosConfig.Equipos.Count);
            Assert.Equal(25, DatosConfig.Equipos.Values.Count(e => e.Filtros.Contains("Sala")));

            // Sin filtro, segunda página de 40: los 10 últimos
            await BuscadorEquipos.CompruebaEquiposAsync(40, 40);
            Assert.Equal(10, BuscadorEquipos.EnBDNoEncontrados);

            // Con filtro, página 2 de 20: los 5 últimos de los 25 de la Planta1
            await BuscadorEquipos.CompruebaEquiposAsync("Planta1", 2, 20);
            Assert.Equal(5, BuscadorEquipos.EnBDNoEncontrados);
        }

        [Fact]
        public async Task CopiaDeSeguridad_CopiaLaBaseYUnPaquetePorEquipo()
        {
            Arranca();
            AñadeEquipos(2, i => "");
            string Destino = Path.Combine(Carpeta, "Copia");
            Directory.CreateDirectory(Destino);

            // Los pasos de VentanaInstalacion.CargayExportaEquiposAsync
            File.Copy(DatosConfig.FicheroConfig, Path.Combine(Destino, DatosConfig.NombreFicheroConfig), true);
            foreach (DatosEquipoBD DatosEquipo in DatosConfig.Equipos.Values)
            {
                EquipoIP Equipo = new EquipoIP((DatosEquipoBD)DatosEquipo.Clone());
                Equipo.Start();
                await Equipo.Configurador.LeeConfiguraciónAsync(false, true);
                List<UCI_ConfigFile> Config = Equipo.Configurador.FicherosConfig.Where(f => f.Path != "/etc/config/ucitrack").ToList();
                PaqueteConfiguracion.CreaPaquete(Equipo.Modelo.IdModelo, Equipo.Modo, Equipo.VersionFirmware, Config)
                    .SalvaEnDisco(Path.Combine(Destino, Equipo.Nombre + ".edc"));
                Equipo.Dispose();
            }

            Assert.Equal(new[] { "AldeNia_Data.db", "Sala0.edc", "Sala1.edc" }, Directory.GetFiles(Destino).Select(Path.GetFileName).OrderBy(n => n));
            using (SQLiteConnection C = new SQLiteConnection("data source=" + Path.Combine(Destino, "AldeNia_Data.db") + ";Password=;"))
            {
                C.Open();
                Assert.Equal(2L, new SQLiteCommand("SELECT COUNT(*) FROM Equipos", C).ExecuteScalar());
            }
        }
    }
}
