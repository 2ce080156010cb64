using Raylib_cs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace Evolution.Rendering;

/// <summary>
/// Centraliza fontes, cores, espaços, raios e helpers de texto da UI do simulador Evolution.
/// Todos os painéis devem consumir esta camada em vez de hardcodar fontSize, cores e raios,
/// garantindo unidade visual: tipografia DEcker, paleta "Bioma Abissal" e gradiente animado.
/// </summary>
public static class UITheme
{
    public const float CornerRadiusSmall = 4f;
    public const float CornerRadiusMedium = 6f;

    // --- System Colors (Bioma Abissal Vibrant Palette) ---
    public static readonly Color BgAbyssal = new(8, 12, 20, 255);              // Fundo principal escuro profundo
    public static readonly Color BgPanel = new(14, 22, 36, 245);               // Fundo de painéis e modais
    public static readonly Color BgPanelAlt = new(20, 30, 48, 245);            // Fundo de barras de título/header
    public static readonly Color BgCard = new(16, 24, 40, 230);               // Fundo de cards e linhas de lista
    public static readonly Color BgBackdrop = new(4, 6, 12, 225);             // Backdrop translúcido de modais

    public static readonly Color AccentCyan = new(0, 229, 255, 255);          // Destaque primário Neon Cyan
    public static readonly Color AccentCyanGlow = new(0, 229, 255, 120);        // Brilho de Cyan translúcido para hover/glow
    public static readonly Color AccentCyanDark = new(0, 144, 176, 255);        // Cyan escuro para sombras
    
    public static readonly Color AccentGold = new(255, 184, 0, 255);          // Recursos / Faces Primitivas
    public static readonly Color AccentGreen = new(0, 230, 118, 255);         // Vida saudável / Worms-B / Brilho verde
    public static readonly Color AccentCrimson = new(255, 61, 87, 255);        // Ameaças / Predators-A / Mutação extrema
    public static readonly Color AccentViolet = new(179, 136, 255, 255);       // Complexidade / Fungi-C / Brilho roxo
    public static readonly Color AccentOrange = new(255, 138, 0, 255);        // Calor / Calor do chão / Geração

    public static readonly Color TextPrimary = new(255, 255, 255, 255);        // Branco puro
    public static readonly Color TextSecondary = new(210, 225, 245, 255);      // Cinza-azulado claro
    public static readonly Color TextMuted = new(165, 185, 210, 255);          // Cinza médio azulado
    public static readonly Color TextDark = new(20, 28, 40, 255);             // Texto escuro p/ botões ativos

    public static readonly Color BorderSubtle = new(30, 45, 68, 255);           // Bordas de painéis
    public static readonly Color BorderHighlight = new(56, 82, 120, 255);        // Bordas ativas/hover
    public static readonly Color BorderCyan = new(0, 229, 255, 180);          // Borda neon para foco

    // --- Play Mode & Reproduction Interactive Colors ---
    public static readonly Color ButtonNormalBg = new(22, 32, 50, 255);       // Fundo de botões não selecionados
    public static readonly Color ButtonHoverBg = new(34, 50, 78, 255);        // Fundo de botões ao passar o mouse
    public static readonly Color ButtonPressedBg = new(14, 20, 32, 255);       // Fundo de botões ao pressionar
    public static readonly Color ButtonActiveBg = new(0, 150, 180, 255);      // Fundo de botões ativos
    public static readonly Color ButtonDisabledBg = new(16, 22, 32, 160);     // Fundo e opacidade reduzida para botões desabilitados

    // --- Fonts ---
    public static Font FontRegular { get; private set; }
    public static Font FontBold { get; private set; }
    public static bool IsFontLoaded { get; private set; } = false;

    private static int[] BuildCodepointArray()
    {
        // The capacity is only a sizing hint. The ranges below add well over 1024 entries, and the
        // list simply grows.
        var codepoints = new List<int>(1024);
        // Codepoints 32 to 600 cover printable ASCII, Latin-1 and the Latin Extended letters,
        // which includes the Portuguese accents used in labels. The next three ranges are the
        // Unicode blocks for general punctuation, super/subscripts and currency, letterlike
        // symbols, number forms and arrows, and mathematical operators.
        for (int i = 32; i <= 600; i++) codepoints.Add(i);
        for (int i = 0x2000; i <= 0x20CF; i++) codepoints.Add(i);
        for (int i = 0x2100; i <= 0x219D; i++) codepoints.Add(i);
        for (int i = 0x2200; i <= 0x22FF; i++) codepoints.Add(i);

        int[] commonSymbols = [
            0x00B0, 0x00B1, 0x00B5, 0x00B6, 0x00B7, 0x00D7, 0x00F7,
            0x2022, 0x2026, 0x2014, 0x2013, 0x201C, 0x201D, 0x2018, 0x2019,
            0x2190, 0x2191, 0x2192, 0x2193, 0x2194, 0x2195, 0x2196, 0x2197, 0x2198, 0x2199,
            0x221E, 0x2248, 0x2260, 0x2264, 0x2265, 0x25A0, 0x25A1, 0x25B6, 0x25C0, 0x25C6, 0x25CF, 0x25CB,
            0x2605, 0x2606, 0x26A0
        ];
        // Many of these symbols already fall inside the ranges above, so the Contains check
        // prevents duplicate glyphs. Only the geometric-shape and miscellaneous-symbol entries are
        // actually new.
        foreach (int cp in commonSymbols) if (!codepoints.Contains(cp)) codepoints.Add(cp);

        return codepoints.ToArray();
    }

    private static string? ResolveFontPath(string fileName)
    {
        // The first existing path wins, so order sets priority. Relative entries resolve against
        // the current working directory.
        string[] pathsToTry = [
            Path.Combine("Assets", fileName),
            Path.Combine(Directory.GetCurrentDirectory(), "Assets", fileName),
            Path.Combine(Directory.GetCurrentDirectory(), fileName),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName),
            Path.Combine(AppContext.BaseDirectory, "Assets", fileName),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Assets", fileName),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName),
            Path.Combine("G:\\evolution", "Assets", fileName)
        ];

        foreach (string p in pathsToTry) if (File.Exists(p)) return p;
        return null;
    }

    /// <summary>Inicializa e carrega fontes customizadas da fonte DEcker com suporte total a UTF-8.</summary>
    public static void InitializeFonts()
    {
        // The function is idempotent once loading succeeds. Without a ready window there is no GPU
        // context to create textures in, so it returns without setting the flag, and a later call
        // can retry.
        if (IsFontLoaded) return;
        if (!Raylib.IsWindowReady()) return;

        string? fontPathRegular = ResolveFontPath("font.ttf");
        string? fontPathBold = ResolveFontPath("font_bold.ttf");

        try
        {
            int[] codepointsSet = BuildCodepointArray();

            if (fontPathBold != null && File.Exists(fontPathBold))
            {
                // Glyphs are rasterized once at 48 px into the atlas. Smaller sizes are scaled
                // down from it at draw time, which is why bilinear filtering is set.
                FontBold = Raylib.LoadFontEx(fontPathBold, 48, codepointsSet, codepointsSet.Length);
                Raylib.SetTextureFilter(FontBold.Texture, TextureFilter.Bilinear);
            }

            if (fontPathRegular != null && File.Exists(fontPathRegular))
            {
                FontRegular = Raylib.LoadFontEx(fontPathRegular, 48, codepointsSet, codepointsSet.Length);
                Raylib.SetTextureFilter(FontRegular.Texture, TextureFilter.Bilinear);
                // IsFontLoaded becomes true only when the regular font loads, or when the bold
                // font can stand in for it.
                IsFontLoaded = true;
            }
            else if (FontBold.Texture.Id > 0)
            {
                FontRegular = FontBold;
                IsFontLoaded = true;
            }

            // If only the regular file loaded, bold becomes an alias of it. Both then share one
            // texture, which UnloadFonts accounts for.
            if (FontBold.Texture.Id == 0 && IsFontLoaded) FontBold = FontRegular;

            if (IsFontLoaded) Console.WriteLine("[UITheme] Tipografia customizada carregada com sucesso com suporte total a UTF-8!");
        }
        catch (Exception ex)
        {
            Console.WriteLine("[UITheme] Aviso: Falha ao carregar tipografia customizada: " + ex.Message + ". Utilizando fallback.");
            // On any exception the flag stays false, and every draw and measure call falls back to
            // the raylib default font.
            IsFontLoaded = false;
        }
    }

    /// <summary>Libera as fontes customizadas do sistema de memória da GPU.</summary>
    public static void UnloadFonts()
    {
        if (IsFontLoaded)
        {
            // Unloading is skipped when bold and regular share a texture, so the same font is
            // never unloaded twice.
            if (FontBold.Texture.Id != FontRegular.Texture.Id && FontBold.Texture.Id > 0) Raylib.UnloadFont(FontBold);
            if (FontRegular.Texture.Id > 0) Raylib.UnloadFont(FontRegular);
            IsFontLoaded = false;
        }
    }

    /// <summary>Desenha texto usando o estilo de fonte normal DEcker.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void DrawText(string text, int posX, int posY, int fontSize, Color color)
    {
        if (string.IsNullOrEmpty(text)) return;
        if (IsFontLoaded)
        {
            Raylib.DrawTextEx(FontBold.Texture.Id > 0 ? FontBold : FontRegular, text, new Vector2(posX, posY), fontSize, 0, color);
        }
        else
        {
            Raylib.DrawText(text, posX, posY, fontSize, color);
        }
    }

    /// <summary>Desenha texto usando o estilo de fonte normal DEcker.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void DrawText(string text, float posX, float posY, int fontSize, Color color)
    {
        if (string.IsNullOrEmpty(text)) return;
        if (IsFontLoaded)
        {
            Raylib.DrawTextEx(FontBold.Texture.Id > 0 ? FontBold : FontRegular, text, new Vector2(posX, posY), fontSize, 0, color);
        }
        else
        {
            Raylib.DrawText(text, (int)posX, (int)posY, fontSize, color);
        }
    }

    /// <summary>Desenha texto em negrito para títulos, cabeçalhos e métricas de destaque.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void DrawTextBold(string text, int posX, int posY, int fontSize, Color color)
    {
        if (string.IsNullOrEmpty(text)) return;
        if (IsFontLoaded)
        {
            Raylib.DrawTextEx(FontBold, text, new Vector2(posX, posY), fontSize, 0, color);
        }
        else
        {
            Raylib.DrawText(text, posX, posY, fontSize, color);
        }
    }

    /// <summary>Desenha texto em negrito para títulos, cabeçalhos e métricas de destaque.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void DrawTextBold(string text, float posX, float posY, int fontSize, Color color)
    {
        if (string.IsNullOrEmpty(text)) return;
        if (IsFontLoaded)
        {
            Raylib.DrawTextEx(FontBold, text, new Vector2(posX, posY), fontSize, 0, color);
        }
        else
        {
            Raylib.DrawText(text, (int)posX, (int)posY, fontSize, color);
        }
    }

    /// <summary>Mede a largura horizontal do texto na fonte normal DEcker.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int MeasureText(string text, int fontSize)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        if (IsFontLoaded)
        {
            var size = Raylib.MeasureTextEx(FontBold.Texture.Id > 0 ? FontBold : FontRegular, text, fontSize, 0);
            return (int)Math.Ceiling(size.X);
        }
        // The fallback measures with the default font, matching the fallback DrawText path so
        // layout and drawing agree.
        return Raylib.MeasureText(text, fontSize);
    }

    /// <summary>Mede a largura horizontal do texto na fonte negrito DEcker.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int MeasureTextBold(string text, int fontSize)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        if (IsFontLoaded)
        {
            var size = Raylib.MeasureTextEx(FontBold, text, fontSize, 0);
            return (int)Math.Ceiling(size.X);
        }
        return Raylib.MeasureText(text, fontSize);
    }

    /// <summary>Retorna o fator de escala de toque para Android (ancorado na resolução lógica 1280x720).</summary>
    public static float GetTouchScaleFactor()
    {
        // The factor is clamped between 1.0 and 1.5 relative to a 1280 px width. For example, a
        // width of 1600 gives 1.25, 1920 gives 1.5, and 1080 stays at 1.0.
        if (!OperatingSystem.IsAndroid()) return 1.0f;
        int w = Raylib.IsWindowReady() ? Raylib.GetScreenWidth() : 1280;
        return w > 0 ? Math.Clamp(w / 1280.0f, 1.0f, 1.5f) : 1.0f;
    }

    /// <summary>Tamanho de fonte pequeno (14px default / 18px mobile).</summary>
    public static int FontSizeSmall => OperatingSystem.IsAndroid() ? 18 : 14;

    /// <summary>Tamanho de fonte regular (16px default / 21px mobile).</summary>
    public static int FontSizeRegular => OperatingSystem.IsAndroid() ? 21 : 16;

    /// <summary>Tamanho de fonte médio (19px default / 24px mobile).</summary>
    public static int FontSizeMedium => OperatingSystem.IsAndroid() ? 24 : 19;

    /// <summary>Tamanho de fonte grande (23px default / 28px mobile).</summary>
    public static int FontSizeLarge => OperatingSystem.IsAndroid() ? 28 : 23;

    /// <summary>Tamanho de fonte de título principal (27px default / 32px mobile).</summary>
    public static int FontSizeTitle => OperatingSystem.IsAndroid() ? 32 : 27;

    /// <summary>Tamanho base de ícone pequeno (16px default / 18px mobile).</summary>
    public static float IconSizeSmall => OperatingSystem.IsAndroid() ? 18f : 16f;

    /// <summary>Tamanho base de ícone médio (20px default / 22px mobile).</summary>
    public static float IconSizeMedium => OperatingSystem.IsAndroid() ? 22f : 20f;

    /// <summary>Tamanho base de ícone grande (26px default / 28px mobile).</summary>
    public static float IconSizeLarge => OperatingSystem.IsAndroid() ? 28f : 26f;

    /// <summary>Retorna a cor com aplicação de opacidade alfa clampada entre 0.0 e 1.0.</summary>
    public static Color ColorAlpha(Color c, float alpha) => Raylib.ColorAlpha(c, Math.Clamp(alpha, 0f, 1f));
}
