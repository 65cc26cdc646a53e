/*
 * Runs Motor.Silencioso with setup switches against fresh temp folders and checks the exit code,
 * the installed files, the log and that temp is left clean.
 */
using System;
using System.Diagnostics;
using System.IO;
using HippoSetup;
using Xunit;

namespace HippoSetup.Tests
{
    // Una sola clase: Extraer escribe una ruta por proceso, así que van una tras otra.
    public class MotorPruebas
    {
        static string Temporal()
        {
            // A GUID keeps each folder unique, and the space puts a space in every /DIR and /LOG
            // path passed.
            string c = Path.Combine(Path.GetTempPath(), "hippo prueba " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(c);
            return c;
        }

        [Fact]
        public void Silencioso_InstalaEnLaCarpetaDada()
        {
            string raiz = Temporal();
            string destino = Path.Combine(raiz, "Hippo 3D");
            string registro = Path.Combine(raiz, "install.log");

            int codigo = Motor.Silencioso(new[] { "/VERYSILENT", "/DIR=" + destino, "/LOG=" + registro });

            Assert.Equal(0, codigo);
            Assert.True(File.Exists(Path.Combine(destino, "Hippo.exe")));
            // The expected count comes from the embedded archivos.txt and is compared with every
            // file under the target, subfolders included.
            Assert.Equal(int.Parse(Recursos.Texto("archivos.txt").Trim()),
                         Directory.GetFiles(destino, "*", SearchOption.AllDirectories).Length);
            Assert.True(File.Exists(registro));
            // La copia extraída del instalador no queda en temp.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(),
                "HippoSetup-" + Process.GetCurrentProcess().Id)));
        }

        [Fact]
        public void Silencioso_DevuelveElCodigoDelInstalador()
        {
            // The target lies under an ordinary file, so its folder cannot be created and the run
            // must return nonzero.
            string archivo = Path.Combine(Temporal(), "archivo");
            File.WriteAllText(archivo, "");

            int codigo = Motor.Silencioso(new[] { "/SILENT", "/DIR=" + Path.Combine(archivo, "Hippo 3D") });

            Assert.NotEqual(0, codigo);
        }
    }
}
