using Xunit;
namespace ZALREBEX.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Modelo() { Assert.True(new ZALREBEX.Definiciones.clsModelo(ZALREBEX.Definiciones.IdsModelo.Mod_1212).EsMando); }
    }
}
