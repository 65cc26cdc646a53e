/*
 * Opens each resource name the program uses through Recursos.Abrir, asserting a non-null stream,
 * then checks that the license text is not blank.
 */
using System.IO;
using HippoSetup;
using Xunit;

namespace HippoSetup.Tests
{
    public class RecursosPruebas
    {
        // Cada nombre que abre el programa está incrustado con ese nombre.
        [Fact]
        public void Recursos_EstanTodosLosQueAbreElPrograma()
        {
            foreach (string n in new[] { "hippo.ico", "isotipo.png", "palabra.png", "subtitulo.png",
                                         "LICENCIA.txt", "archivos.txt", "payload.exe" })
            {
                using (Stream s = Recursos.Abrir(n))
                {
                    // Passing the name as the message reports which resource is missing.
                    Assert.True(s != null, n);
                }
            }
            Assert.NotEmpty(Recursos.Texto("LICENCIA.txt").Trim());
        }
    }
}
