// Sustituto del instalador original de Hippo 3D, que una versión publicada lleva
// dentro como payload.exe; ese no se puede tener aquí. Lee /DIR= y /LOG=, pasa
// por alto los demás modificadores y deja Hippo.exe (una copia de sí mismo) en
// la carpeta.
using System;
using System.IO;
using System.Reflection;

namespace HippoSetup.Payload
{
    public static class Instalador
    {
        public static int Main(string[] args)
        {
            // Sin argumentos es el Hippo.exe instalado que arranca Finish: no instala nada.
            if (args.Length == 0) return 0;

            // Sin /DIR, la misma carpeta que ofrece la ventana.
            string carpeta = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "Programs", "Hippo 3D");
            string registro = null;
            foreach (string a in args)
            {
                if (a.StartsWith("/DIR=", StringComparison.OrdinalIgnoreCase))
                    carpeta = a.Substring(5).Trim('"');
                else if (a.StartsWith("/LOG=", StringComparison.OrdinalIgnoreCase))
                    registro = a.Substring(5).Trim('"');
            }

            try
            {
                Directory.CreateDirectory(carpeta);
                File.Copy(Assembly.GetEntryAssembly().Location, Path.Combine(carpeta, "Hippo.exe"), true);
                Anotar(registro, "Installed Hippo.exe in " + carpeta);
                return 0;
            }
            catch (Exception e)
            {
                Anotar(registro, "Install failed: " + e.Message);
                return 1;
            }
        }

        static void Anotar(string registro, string linea)
        {
            if (registro != null) File.WriteAllText(registro, linea + Environment.NewLine);
        }
    }
}
