/*
 * Opens the raylib window for the simulation, loads the UI fonts and sets a window icon, and later
 * frees the fonts and closes the window. Initialize has to run before anything else because the
 * fonts and the icon need the window it creates. The icon comes from an Assets/icon.png file when
 * one is found and loads. Otherwise it is drawn procedurally. Shutdown frees the fonts before the
 * window goes away.
 */
using System;
using System.IO;
using Evolution.Config;
using Raylib_cs;

namespace Evolution.Rendering
{
    /// <summary>
    /// Gerenciador centralizado de criação de janela, carregamento das fontes
    /// e configuração do ícone da aplicação.
    /// </summary>
    public static class AppWindowManager
    {
        public static void Initialize(SimulationConfig config, string title = "Abyssal Learning")
        {
            // Flags: ResizableWindow | VSyncHint | AlwaysRunWindow | MaximizedWindow | HighDpiWindow
            Raylib.SetConfigFlags(ConfigFlags.ResizableWindow | ConfigFlags.VSyncHint | ConfigFlags.AlwaysRunWindow |
                                  ConfigFlags.MaximizedWindow | ConfigFlags.HighDpiWindow);
            Raylib.InitWindow(config.ScreenWidth, config.ScreenHeight, title);
            // Passing the Null key turns off raylib's exit key, so pressing Escape no longer ends
            // the window loop.
            Raylib.SetExitKey(Raylib_cs.KeyboardKey.Null);

            // Maximiza a janela
            Raylib.MaximizeWindow();
            Raylib.SetTargetFPS(config.TargetFPS);

            // Carrega as fontes
            UITheme.InitializeFonts();

            // Configura o ícone
            ConfigureApplicationIcon();
        }

        public static void ConfigureApplicationIcon()
        {
            // Looks next to the executable first, then falls back to Assets/icon.png relative to
            // the current working directory.
            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "icon.png");
            if (!File.Exists(iconPath))
            {
                // Try relative path from working directory
                iconPath = Path.Combine("Assets", "icon.png");
            }

            if (File.Exists(iconPath))
            {
                try
                {
                    var img = Raylib.LoadImage(iconPath);
                    // An image with zero width or height is not set as the icon, and this branch
                    // does not fall back to the procedural icon.
                    if (img.Width > 0 && img.Height > 0)
                    {
                        Raylib.SetWindowIcon(img);
                    }

                    // Runs whether or not the image became the icon, so the loaded pixels are
                    // freed on both paths.
                    Raylib.UnloadImage(img);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[AppWindowManager] Falha ao carregar ícone de arquivo: " + ex.Message);
                    GenerateProceduralWindowIcon();
                }
            }
            else
            {
                GenerateProceduralWindowIcon();
            }
        }

        /// <summary>
        /// Draws on a fully transparent 64x64 canvas. The ImageDraw calls take the image by
        /// pointer, which is why the method is unsafe. Later shapes paint over earlier ones: a dark
        /// disc, a cyan rim, a golden core, four small circles 12 pixels off the centre on each
        /// axis, and then two diagonal lines through them.
        /// </summary>
        private static unsafe void GenerateProceduralWindowIcon()
        {
            try
            {
                var img = Raylib.GenImageColor(64, 64, new Color(0, 0, 0, 0));
                Raylib.ImageDrawCircle(&img, 32, 32, 30, new Color(10, 18, 32, 255));
                Raylib.ImageDrawCircleLines(&img, 32, 32, 30, new Color(0, 229, 255, 255)); // Cyan
                Raylib.ImageDrawCircle(&img, 32, 32, 7, new Color(255, 184, 0, 255));       // Ochre / Golden core

                // Flagelos radiais
                Raylib.ImageDrawCircle(&img, 20, 20, 5, new Color(0, 240, 255, 255));
                Raylib.ImageDrawCircle(&img, 44, 20, 5, new Color(0, 240, 255, 255));
                Raylib.ImageDrawCircle(&img, 20, 44, 5, new Color(0, 240, 255, 255));
                Raylib.ImageDrawCircle(&img, 44, 44, 5, new Color(0, 240, 255, 255));

                Raylib.ImageDrawLine(&img, 20, 20, 44, 44, new Color(200, 240, 255, 200));
                Raylib.ImageDrawLine(&img, 20, 44, 44, 20, new Color(200, 240, 255, 200));

                Raylib.SetWindowIcon(img);
                Raylib.UnloadImage(img);
            }
            catch (Exception ex)
            {
                // This failure is only logged, so this code sets no icon on the window.
                Console.WriteLine("[AppWindowManager] Fallback de ícone procedural falhou: " + ex.Message);
            }
        }


        public static void Shutdown()
        {
            // Fonts are freed before CloseWindow because their textures belong to the graphics
            // context that the window owns.
            UITheme.UnloadFonts();
            Raylib.CloseWindow();
        }
    }
}
