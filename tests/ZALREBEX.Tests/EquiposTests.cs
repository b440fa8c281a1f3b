using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALREBEX.Equipo.Drivers;

namespace ZALREBEX.Tests
{
    public class EquiposTests
    {
        [Fact]
        public async Task Exp()
        {
            using (var D = new DispositivoIP.Dispositivo())
            {
                D.Arranca();
                var Dr = new DriverUDP("x", "127.0.0.1");
                await Dr.ConectaAsync();
                Assert.True(Dr.Conectado);
                Assert.True(await Dr.EnviaEventoVirtualAsync(3));
                Assert.Contains("EVENT_3", D.Eventos);
            }
        }
    }
}
