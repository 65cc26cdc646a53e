/*
 * Shows its own installer window around an installer executable that is embedded as a resource, or
 * runs that installer with no window when a silent flag is given. Main checks the arguments first:
 * /VERYSILENT or /SILENT sends everything to Motor.Silencioso, which extracts the payload,
 * forwards the arguments, waits and returns the child's exit code. Otherwise a borderless Ventana
 * rebuilds its right-hand panel for three screens in turn: the form, the progress view and the
 * finished view. Instalar starts the extracted installer with fixed silent flags, and a timer
 * polls the target folder until that process exits, comparing its file count with the number read
 * from archivos.txt. Recursos supplies the images, texts and payload from the assembly's manifest
 * resources.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace HippoSetup
{
    // Instalador con interfaz propia. El motor empaqueta el instalador original
    // dentro de este y lo ejecuta tal cual; la interfaz solo muestra el avance.
    public static class Programa
    {
        /// <summary>
        /// Single-threaded apartment is required by the WPF window and by the Windows Forms folder
        /// dialog that Examinar opens.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Instalación desatendida: pasa directa, sin mostrar la ventana.
            foreach (string a in args)
            {
                // Comparison ignores letter case, and a flag in any position counts; the whole
                // args array, flag included, is then forwarded to the embedded installer.
                string mayus = a.ToUpperInvariant();
                if (mayus == "/VERYSILENT" || mayus == "/SILENT")
                {
                    return Motor.Silencioso(args);
                }
            }

            // Closing Ventana ends Run, so the owned license window cannot keep the process alive.
            // Run returns the application exit code, which nothing here sets, so the window path
            // does not pass on the installer's exit code.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var ventana = new Ventana();
            return app.Run(ventana);
        }
    }

    // Acceso a los recursos incrustados y a su contenido de texto.
    internal static class Recursos
    {
        /// <summary>
        /// Names are used verbatim as manifest resource names, so each resource must be embedded
        /// under exactly that logical name. The caller owns the returned stream.
        /// </summary>
        public static Stream Abrir(string nombre)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(nombre);
        }

        public static BitmapImage Imagen(string nombre)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = Abrir(nombre);
            // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
            // stream afterwards; Freeze then makes the bitmap read-only.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        public static string Texto(string nombre)
        {
            // Disposing the reader also closes the resource stream; the text is decoded as UTF-8.
            using (var rd = new StreamReader(Abrir(nombre), System.Text.Encoding.UTF8))
            {
                return rd.ReadToEnd();
            }
        }
    }

    // Saca el instalador original de dentro de este y lo ejecuta sin interfaz.
    internal static class Motor
    {
        public static string Extraer()
        {
            // The folder name includes the current process id, so two installers running at once
            // extract to different folders. File.Create overwrites a payload.exe left behind by an
            // earlier process with the same id.
            string carpeta = Path.Combine(Path.GetTempPath(),
                "HippoSetup-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(carpeta);
            string destino = Path.Combine(carpeta, "payload.exe");
            using (Stream origen = Recursos.Abrir("payload.exe"))
            using (FileStream fs = File.Create(destino))
            {
                origen.CopyTo(fs);
            }
            // Borrar deletes the parent folder of this path, so the path has to stay inside its
            // own dedicated folder.
            return destino;
        }

        // Borra la carpeta que dejó Extraer cuando el instalador ya ha terminado. Si algo aún la
        // tiene abierta se queda, sin cambiar el resultado de la instalación.
        public static void Borrar(string exe)
        {
            // Deletion is recursive; exceptions other than the two caught here still propagate to
            // the caller.
            try { Directory.Delete(Path.GetDirectoryName(exe), true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// An argument that contains a space and does not already start with a quote is wrapped
        /// whole. For example, /DIR=C:\My Apps becomes "/DIR=C:\My Apps", while /SILENT passes
        /// unchanged.
        /// </summary>
        public static string Citar(string a)
        {
            if (a.Contains(" ") && !a.StartsWith("\""))
            {
                return "\"" + a + "\"";
            }
            return a;
        }

        /// <summary>
        /// Extracts the payload, quotes each argument, joins them with spaces and starts the
        /// payload directly with the shell turned off. It blocks until the child exits and removes
        /// the extracted folder. The Process object still holds ExitCode after the files are gone,
        /// and Main returns that code.
        /// </summary>
        public static int Silencioso(string[] args)
        {
            string exe = Extraer();
            var extra = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                extra[i] = Citar(args[i]);
            }
            var info = new ProcessStartInfo(exe, string.Join(" ", extra));
            info.UseShellExecute = false;
            Process p = Process.Start(info);
            p.WaitForExit();
            Borrar(exe);
            return p.ExitCode;
        }
    }

    /// <summary>
    /// Borderless installer window. The fields below are shared between the screens, and Instalar,
    /// Avance and Cancelar coordinate through proceso.
    /// </summary>
    internal class Ventana : Window
    {
        static readonly Color Marino = Color.FromRgb(0x11, 0x22, 0x33);
        static readonly Color Turquesa = Color.FromRgb(0x4C, 0xD4, 0xCB);
        static readonly Color Azul = Color.FromRgb(0x38, 0xA1, 0xF3);
        static readonly Color Tenue = Color.FromRgb(0x94, 0xA3, 0xB8);
        static readonly Color Borde = Color.FromRgb(0x2A, 0x39, 0x4A);
        static readonly FontFamily Fuente = new FontFamily("Segoe UI");

        /// <summary>
        /// Right-hand panel; Cabecera clears it, so each screen rebuilds all of its contents here.
        /// </summary>
        private StackPanel derecha;
        private TextBox ruta;
        private System.Windows.Controls.CheckBox acepto;
        private Border instalar;
        private Border barra;
        private TextBlock estado;
        /// <summary>
        /// Set by Instalar and reset to null by Avance once the child has exited; while it is
        /// non-null and running, Cancelar refuses to close.
        /// </summary>
        private Process proceso;
        private DispatcherTimer reloj;
        /// <summary>
        /// Expected number of installed files, read from archivos.txt in the constructor and used
        /// as the divisor for progress.
        /// </summary>
        private int totalArchivos = 1;

        public Ventana()
        {
            Title = "Hippo 3D Setup";
            Width = 840;
            Height = 500;
            // A window with AllowsTransparency must have WindowStyle.None. The transparent
            // background leaves only the rounded frame and its shadow visible.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = System.Windows.Media.Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            using (Stream icono = Recursos.Abrir("hippo.ico"))
            {
                // OnLoad decodes the icon before the using block disposes the stream.
                Icon = BitmapFrame.Create(icono, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            // If the text does not parse, TryParse sets totalArchivos to 0, replacing the initial
            // 1. The progress calculation then falls back to a divisor of 1, so the bar reaches
            // 0.97 after the first file.
            int.TryParse(Recursos.Texto("archivos.txt").Trim(), out totalArchivos);
            // With no title bar, the window is dragged from any point. Buttons and the license
            // text mark mouse-down as handled so that a click on them does not start a drag.
            MouseLeftButtonDown += (o, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed) DragMove();
            };

            var raiz = new Grid();
            Content = raiz;

            var caja = new Grid();
            // The 50-unit margin leaves transparent room inside the 840×500 window for the frame's
            // drop shadow, so the visible frame is 740×400.
            caja.Margin = new Thickness(50);
            raiz.Children.Add(caja);

            // Marco marino con una sombra suave.
            var marco = new Border();
            marco.CornerRadius = new CornerRadius(14);
            marco.Background = new LinearGradientBrush(Marino, Color.FromRgb(0x0D, 0x18, 0x24), 35);
            marco.Effect = new DropShadowEffect
            {
                BlurRadius = 28, ShadowDepth = 10, Opacity = 0.48,
                Direction = 270, Color = Colors.Black
            };
            caja.Children.Add(marco);

            // Parte derecha del marco: más oscura, donde vive el formulario.
            var derechaFondo = new Border();
            derechaFondo.CornerRadius = new CornerRadius(0, 14, 14, 0);
            derechaFondo.Background = new SolidColorBrush(Color.FromRgb(0x0F, 0x1C, 0x2B));
            // Starts at 281, the width of the Circuito canvas, so the darker panel covers only the
            // form side.
            derechaFondo.Margin = new Thickness(281, 0, 0, 0);
            caja.Children.Add(derechaFondo);

            // Grid children stack in the order they are added. Circuit traces and artwork sit
            // above the backgrounds, the form sits above the artwork, and the window buttons come
            // last so they stay on top and clickable.
            caja.Children.Add(Circuito());
            caja.Children.Add(Arte());

            derecha = new StackPanel();
            derecha.Margin = new Thickness(330, 36, 36, 28);
            caja.Children.Add(derecha);

            caja.Children.Add(BotonesVentana());

            Formulario();
        }

        // Dibuja las huellas de circuito: trazos tenues a la izquierda.
        private UIElement Circuito()
        {
            var lienzo = new Canvas();
            lienzo.ClipToBounds = true;
            lienzo.Width = 281;
            lienzo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Brush trazo = new SolidColorBrush(Color.FromArgb(38, 0x4C, 0xD4, 0xCB));

            // Each array holds flat x,y pairs for one polyline. The last pair is also where its
            // end dot goes; for example, the first trace ends at (230,350).
            int[][] huellas = new int[][]
            {
                new int[] { 10, 330, 90, 330, 110, 350, 230, 350 },
                new int[] { 10, 345, 70, 345, 95, 370, 200, 370 },
                new int[] { 20, 360, 60, 360, 80, 385, 150, 385 },
                new int[] { 120, 300, 170, 300, 190, 320, 270, 320 }
            };

            foreach (int[] h in huellas)
            {
                var linea = new Polyline();
                linea.Stroke = trazo;
                linea.StrokeThickness = 1.2;
                for (int i = 0; i < h.Length; i += 2)
                {
                    linea.Points.Add(new System.Windows.Point(h[i], h[i + 1]));
                }
                lienzo.Children.Add(linea);

                var punto = new Ellipse { Width = 5, Height = 5, Fill = trazo };
                // Subtracting half of the 5-unit size centres the dot; for (230,350) it is placed
                // at left 227.5, top 347.5.
                Canvas.SetLeft(punto, h[h.Length - 2] - 2.5);
                Canvas.SetTop(punto, h[h.Length - 1] - 2.5);
                lienzo.Children.Add(punto);
            }
            return lienzo;
        }

        // El emblema ocupa la parte izquierda; alrededor suyo un marco de líneas,
        // puntos y cuadrados turquesa. Debajo, como fondo.
        private UIElement Arte()
        {
            var lienzo = new Canvas();
            // The whole layer ignores the mouse, so clicks pass through it and dragging still
            // works over the artwork.
            lienzo.IsHitTestVisible = false;
            Brush trazo = new SolidColorBrush(Color.FromArgb(0xC8, 0x4C, 0xD4, 0xCB));

            // Cubo de referencia de las aristas: rectángulo vertical.
            double cx0 = -32, cy0 = -22, cx1 = 300, cy1 = 320;
            // Spans (-32,-22) to (300,320), giving 332×342. The negative origin reaches into the
            // caja margin, which this unclipped canvas allows.
            var cuadro = new Rectangle
            {
                Width = cx1 - cx0, Height = cy1 - cy0,
                Stroke = trazo, StrokeThickness = 1.4
            };
            Canvas.SetLeft(cuadro, cx0);
            Canvas.SetTop(cuadro, cy0);
            lienzo.Children.Add(cuadro);

            // Líneas interiores verticales y horizontales.
            for (int i = 1; i <= 4; i++)
            {
                var ver = new Line
                {
                    X1 = 150 + i * 30, Y1 = cy0,
                    X2 = 150 + i * 30, Y2 = 230,
                    Stroke = new SolidColorBrush(Color.FromArgb(0x3C, 0x4C, 0xD4, 0xCB)),
                    StrokeThickness = 1
                };
                lienzo.Children.Add(ver);
                var hor = new Line
                {
                    X1 = 150, Y1 = cy0 + i * 48, X2 = cx1, Y2 = cy0 + i * 48,
                    Stroke = new SolidColorBrush(Color.FromArgb(0x3C, 0x4C, 0xD4, 0xCB)),
                    StrokeThickness = 1
                };
                lienzo.Children.Add(hor);
            }

            // Added after the box and grid lines so the emblem covers them; the vertices and
            // squares added later are drawn over the emblem.
            var emblema = new Image { Source = Recursos.Imagen("isotipo.png"),
                                      Width = 340, Stretch = System.Windows.Media.Stretch.Uniform };
            RenderOptions.SetBitmapScalingMode(emblema, BitmapScalingMode.HighQuality);
            Canvas.SetLeft(emblema, -26);
            Canvas.SetTop(emblema, -18);
            lienzo.Children.Add(emblema);

            // Vértices turquesa en las esquinas del cubo.
            double[][] vert = new double[][]
            {
                new double[] { cx0, cy0 }, new double[] { cx1, cy0 },
                new double[] { cx0, cy1 }, new double[] { cx1, cy1 }
            };
            foreach (double[] v in vert)
            {
                var punto = new Ellipse { Width = 16, Height = 16,
                    Fill = new SolidColorBrush(Turquesa) };
                punto.Effect = new DropShadowEffect { BlurRadius = 14, ShadowDepth = 0,
                    Color = Turquesa, Opacity = 0.9 };
                // Offsetting by half of the 16-unit size centres each glowing dot on a corner of
                // the box.
                Canvas.SetLeft(punto, v[0] - 8);
                Canvas.SetTop(punto, v[1] - 8);
                lienzo.Children.Add(punto);
            }

            // Cuadrados en los puntos medios de las aristas.
            double[][] medios = new double[][]
            {
                new double[] { (cx0 + cx1) / 2, cy0 },
                new double[] { cx1, (cy0 + cy1) / 2 },
                new double[] { (cx0 + cx1) / 2, cy1 }
            };
            foreach (double[] m in medios)
            {
                var sq = new Rectangle { Width = 11, Height = 11,
                    Fill = new SolidColorBrush(Color.FromArgb(0xDC, 0x4C, 0xD4, 0xCB)) };
                Canvas.SetLeft(sq, m[0] - 5.5);
                Canvas.SetTop(sq, m[1] - 5.5);
                lienzo.Children.Add(sq);
            }

            return lienzo;
        }

        private UIElement BotonesVentana()
        {
            var panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            panel.Margin = new Thickness(0, 10, 14, 0);
            panel.Children.Add(BotonTexto("–", 16, () => WindowState = WindowState.Minimized));
            panel.Children.Add(BotonTexto("×", 18, () => Cancelar()));
            return panel;
        }

        /// <summary>
        /// The action runs on mouse-up. Marking mouse-down handled stops it from bubbling to the
        /// window's DragMove handler. The text colour changes on hover and is restored on leave.
        /// </summary>
        private Border BotonTexto(string texto, double tam, Action accion)
        {
            var t = new TextBlock { Text = texto, FontFamily = Fuente, FontSize = tam,
                                    Foreground = new SolidColorBrush(Tenue),
                                    Margin = new Thickness(8, 0, 8, 0) };
            var b = new Border { Child = t, Background = System.Windows.Media.Brushes.Transparent,
                                 Cursor = System.Windows.Input.Cursors.Hand };
            b.MouseEnter += (o, e) => t.Foreground = System.Windows.Media.Brushes.White;
            b.MouseLeave += (o, e) => t.Foreground = new SolidColorBrush(Tenue);
            b.MouseLeftButtonUp += (o, e) => { e.Handled = true; accion(); };
            b.MouseLeftButtonDown += (o, e) => e.Handled = true;
            return b;
        }

        // Botón redondeado; 'brillo' le añade un halo turquesa.
        private Border Boton(string texto, Color fondo, Color tinta, double ancho, Action accion, bool brillo)
        {
            var t = new TextBlock { Text = texto, FontFamily = Fuente, FontSize = 15,
                                    FontWeight = FontWeights.SemiBold,
                                    Foreground = new SolidColorBrush(tinta),
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var b = new Border { Child = t, Background = new SolidColorBrush(fondo),
                                 CornerRadius = new CornerRadius(5), Width = ancho, Height = 38,
                                 Cursor = System.Windows.Input.Cursors.Hand };
            if (brillo)
            {
                b.Effect = new DropShadowEffect { BlurRadius = 16, ShadowDepth = 0,
                    Color = Turquesa, Opacity = 0.55 };
            }
            b.MouseLeftButtonUp += (o, e) => { e.Handled = true; if (b.IsEnabled) accion(); };
            b.MouseLeftButtonDown += (o, e) => e.Handled = true;
            return b;
        }

        /// <summary>
        /// Clears the right panel and adds the logo, tagline and title, so every screen starts with
        /// the same header; whatever the caller adds afterwards belongs to that screen.
        /// </summary>
        private void Cabecera(string titulo)
        {
            derecha.Children.Clear();
            var logo = new Image { Source = Recursos.Imagen("palabra.png"), Height = 58,
                                   HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                   Stretch = System.Windows.Media.Stretch.Uniform };
            RenderOptions.SetBitmapScalingMode(logo, BitmapScalingMode.HighQuality);
            derecha.Children.Add(logo);

            // El lema ocupa el mismo ancho que el logotipo.
            var imagenLogo = (BitmapImage)logo.Source;
            // Width of the logo when drawn 58 units high; for a 400×100 bitmap this gives 58 × 400
            // / 100 = 232.
            double anchoLogo = 58.0 * imagenLogo.PixelWidth / imagenLogo.PixelHeight;
            var lema = new Image { Source = Recursos.Imagen("subtitulo.png"), Width = anchoLogo,
                                   HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                   Margin = new Thickness(2, 8, 0, 0),
                                   Stretch = System.Windows.Media.Stretch.Uniform };
            RenderOptions.SetBitmapScalingMode(lema, BitmapScalingMode.HighQuality);
            derecha.Children.Add(lema);

            derecha.Children.Add(new TextBlock { Text = titulo, FontFamily = Fuente,
                FontSize = 27, FontWeight = FontWeights.SemiBold,
                Foreground = System.Windows.Media.Brushes.White,
                Margin = new Thickness(0, 30, 0, 20) });
        }

        /// <summary>
        /// Builds the first screen: the destination path with Browse, the licence checkbox, and
        /// Install and Cancel.
        /// </summary>
        private void Formulario()
        {
            Cabecera("Install Hippo 3D Suite");

            // With LastChildFill, ruta, the last child added, takes whatever width Browse leaves.
            var dock = new System.Windows.Controls.DockPanel { LastChildFill = true };
            // Examinar queda anclado a la derecha de la ruta; así el texto y el
            // botón suman el ancho disponible y no lo desbordan.
            var examinar = Boton("Browse...", Color.FromRgb(0x1B, 0x26, 0x34),
                System.Windows.Media.Colors.White, 104, Examinar, false);
            System.Windows.Controls.DockPanel.SetDock(examinar, System.Windows.Controls.Dock.Right);
            examinar.Margin = new Thickness(10, 0, 0, 0);
            dock.Children.Add(examinar);

            ruta = new TextBox { FontFamily = Fuente, FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xCB, 0xD5, 0xE1)),
                Background = new SolidColorBrush(Color.FromRgb(0x0D, 0x17, 0x22)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x2A, 0x4A, 0x6A)),
                BorderThickness = new Thickness(1),
                Text = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "Programs", "Hippo 3D"),
                Padding = new Thickness(10, 8, 10, 8), CaretBrush = System.Windows.Media.Brushes.White,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            dock.Children.Add(ruta);
            derecha.Children.Add(dock);

            var fila = new StackPanel();
            fila.Orientation = System.Windows.Controls.Orientation.Horizontal;
            fila.Margin = new Thickness(0, 18, 0, 0);
            acepto = new System.Windows.Controls.CheckBox { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            // Both events call Habilitar so the Install button follows the checkbox in both
            // directions.
            acepto.Checked += (o, e) => Habilitar();
            acepto.Unchecked += (o, e) => Habilitar();
            fila.Children.Add(acepto);

            var texto = new TextBlock { FontFamily = Fuente, FontSize = 14,
                                        Foreground = new SolidColorBrush(Color.FromRgb(0xCB, 0xD5, 0xE1)),
                                        Margin = new Thickness(8, 0, 0, 0) };
            texto.Inlines.Add(new System.Windows.Documents.Run("I agree to the "));
            var enlace = new System.Windows.Documents.Hyperlink(
                new System.Windows.Documents.Run("License Terms and Conditions"));
            enlace.Foreground = new SolidColorBrush(Turquesa);
            enlace.Click += (o, e) => MostrarLicencia();
            texto.Inlines.Add(enlace);
            // Que el clic no arrastre la ventana.
            texto.MouseLeftButtonDown += (o, e) => e.Handled = true;
            fila.Children.Add(texto);
            derecha.Children.Add(fila);

            var acciones = new StackPanel();
            acciones.Orientation = System.Windows.Controls.Orientation.Horizontal;
            acciones.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            acciones.Margin = new Thickness(0, 46, 0, 0);

            instalar = Boton("Install", Turquesa, Marino, 130, Instalar, true);
            acciones.Children.Add(instalar);
            var cancelar = BotonTexto("Cancel", 17, Cancelar);
            cancelar.Margin = new Thickness(18, 8, 0, 0);
            acciones.Children.Add(cancelar);
            derecha.Children.Add(acciones);

            // The checkbox starts unchecked, so this first call shows Install disabled at 45%
            // opacity.
            Habilitar();
        }

        private void Habilitar()
        {
            bool ok = acepto.IsChecked == true;
            instalar.IsEnabled = ok;
            instalar.Opacity = ok ? 1 : 0.45;
        }

        private void Examinar()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Choose the folder for Hippo 3D";
            dlg.SelectedPath = ruta.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Appends the product folder name unless the chosen path already ends with it;
                // choosing D:\Apps gives D:\Apps\Hippo 3D. The check is case-sensitive.
                ruta.Text = dlg.SelectedPath.EndsWith("Hippo 3D")
                    ? dlg.SelectedPath
                    : Path.Combine(dlg.SelectedPath, "Hippo 3D");
            }
        }

        /// <summary>
        /// Opens a modal window owned by the installer, centred on it, showing LICENCIA.txt
        /// read-only; ShowDialog blocks until the user closes it.
        /// </summary>
        private void MostrarLicencia()
        {
            var ventana = new Window();
            ventana.Title = "Hippo 3D — License Terms and Conditions";
            ventana.Width = 560;
            ventana.Height = 460;
            ventana.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ventana.Owner = this;
            ventana.Background = new SolidColorBrush(Marino);
            var caja = new TextBox { Text = Recursos.Texto("LICENCIA.txt"), IsReadOnly = true,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                FontFamily = Fuente, FontSize = 13, Foreground = System.Windows.Media.Brushes.White,
                Background = new SolidColorBrush(Color.FromRgb(0x0D, 0x17, 0x22)),
                BorderThickness = new Thickness(0), Padding = new Thickness(14) };
            ventana.Content = caja;
            ventana.ShowDialog();
        }

        /// <summary>
        /// After a failed install Avance sets proceso to null, so closing is allowed again.
        /// </summary>
        private void Cancelar()
        {
            // En mitad de la instalación no se cierra.
            if (proceso != null && !proceso.HasExited) return;
            Close();
        }

        // Lanza el instalador original oculto y mira cuánto lleva copiado para
        // mover la barra. La señal de “de verdad ha terminado” es el proceso.
        private void Instalar()
        {
            // Quotes are stripped because the path is later wrapped in quotes inside /DIR, where
            // an extra quote would split the argument.
            string destino = ruta.Text.Trim().Replace("\"", "");
            // Replaces the form with the progress screen; the form cannot come back after this
            // point.
            Cabecera("Installing Hippo 3D Suite");

            var fondoBarra = new Border { Height = 8, CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(Color.FromRgb(0x0D, 0x17, 0x22)),
                BorderBrush = new SolidColorBrush(Borde),
                BorderThickness = new Thickness(1) };
            // Starts at zero width and left-aligned in the same grid as the track, so it grows
            // over the track from the left as Avance widens it.
            barra = new Border { Height = 8, Width = 0, CornerRadius = new CornerRadius(4),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = new LinearGradientBrush(Color.FromRgb(0x1F, 0xA6, 0x9E), Turquesa, 0) };
            barra.Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 0,
                Color = Turquesa, Opacity = 0.8 };

            var pista = new Grid();
            pista.Margin = new Thickness(0, 10, 0, 0);
            pista.Children.Add(fondoBarra);
            pista.Children.Add(barra);
            derecha.Children.Add(pista);

            estado = new TextBlock { Text = "Preparing…", FontFamily = Fuente, FontSize = 13,
                Foreground = new SolidColorBrush(Tenue), Margin = new Thickness(0, 14, 0, 0) };
            derecha.Children.Add(estado);

            // Extraction runs on the UI thread and finishes before the child process is started.
            string exe = Motor.Extraer();
            // The log has a fixed name in the temp folder, so each run overwrites the previous
            // log.
            string registro = Path.Combine(Path.GetTempPath(), "hippo-install.log");
            var info = new ProcessStartInfo(exe,
                "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /TASKS=\"desktopicon\" /DIR=\"" +
                destino + "\" /LOG=\"" + registro + "\"");
            info.UseShellExecute = false;
            proceso = Process.Start(info);

            // DispatcherTimer ticks on the UI thread every 200 ms, so Avance can update controls
            // directly.
            reloj = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            reloj.Tick += (o, e) => Avance(destino, registro);
            reloj.Start();
        }

        /// <summary>
        /// Runs on each tick: it estimates progress from the files present under destino and, once
        /// the child has exited, either reports failure or moves to the finished screen.
        /// </summary>
        private void Avance(string destino, string registro)
        {
            // Counts every file under destino recursively, including any that were there before,
            // so the count is only an estimate.
            int archivos = 0;
            try
            {
                if (Directory.Exists(destino))
                    archivos = Directory.GetFiles(destino, "*", SearchOption.AllDirectories).Length;
            }
            catch (IOException) { }

            // The fraction is capped at 0.97 so the bar never looks full before the process ends.
            // With 200 expected files, 50 copied gives 0.25, while 300 gives 1.5, which is capped
            // to 0.97.
            double frac = Math.Min(0.97, (double)archivos / Math.Max(totalArchivos, 1));
            // Pixel width comes from the surrounding pista grid, which the bar shares with its
            // track.
            double ancho = ((FrameworkElement)barra.Parent).ActualWidth;

            if (!proceso.HasExited)
            {
                // The 8-unit minimum keeps the rounded bar visible as a dot at zero. A fraction of
                // 0.25 shows "Copying files… 25 %".
                barra.Width = Math.Max(8, ancho * frac);
                estado.Text = archivos == 0
                    ? "Removing the previous version and preparing…"
                    : "Copying files… " + Math.Round(frac * 100) + " %";
                return;
            }

            // The timer stops before cleanup so no later tick runs against a finished process.
            // StartInfo.FileName is the extracted payload path, whose folder Borrar removes.
            reloj.Stop();
            Motor.Borrar(proceso.StartInfo.FileName);
            // A nonzero exit code shows the code and the log path in red. The bar stays where it
            // was, and clearing proceso lets Cancel and × close the window.
            if (proceso.ExitCode != 0)
            {
                estado.Text = "The installation did not finish (code " + proceso.ExitCode +
                              "). Log: " + registro;
                estado.Foreground = new SolidColorBrush(Color.FromRgb(0xE0, 0x4F, 0x5F));
                proceso = null;
                return;
            }

            // Success fills the whole track before the finished screen replaces it.
            barra.Width = ancho;
            proceso = null;
            Listo(destino);
        }

        /// <summary>
        /// Final screen: an optional launch checkbox and a Finish button that closes the installer.
        /// </summary>
        private void Listo(string destino)
        {
            Cabecera("Hippo 3D is ready");

            var abrir = new System.Windows.Controls.CheckBox { IsChecked = true,
                Content = "Launch Hippo 3D now",
                FontFamily = Fuente, FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xCB, 0xD5, 0xE1)) };
            derecha.Children.Add(abrir);

            var fin = new StackPanel();
            fin.Orientation = System.Windows.Controls.Orientation.Horizontal;
            fin.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            fin.Margin = new Thickness(0, 60, 0, 0);
            fin.Children.Add(Boton("Finish", Turquesa, Marino, 130, () =>
            {
                // Launches the installed executable through the shell only when the box is ticked
                // and the file exists; in either case the window then closes, which ends the
                // application.
                string exe = Path.Combine(destino, "Hippo.exe");
                if (abrir.IsChecked == true && File.Exists(exe))
                {
                    Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
                }
                Close();
            }, true));
            derecha.Children.Add(fin);
        }
    }
}
