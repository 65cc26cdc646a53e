using HippoSetup;
using Xunit;

namespace HippoSetup.Tests
{
    // La regla de comillas en la que descansa la instalación desatendida.
    public class CitarPruebas
    {
        [Theory]
        [InlineData(@"/DIR=C:\My Apps", @"""/DIR=C:\My Apps""")]
        [InlineData(@"""/DIR=C:\My Apps""", @"""/DIR=C:\My Apps""")]
        [InlineData("/VERYSILENT", "/VERYSILENT")]
        public void Citar_EnvuelveSoloLoQueLleveEspacio(string arg, string esperado)
        {
            Assert.Equal(esperado, Motor.Citar(arg));
        }
    }
}
