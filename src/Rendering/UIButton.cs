using System;
using Raylib_cs;
using System.Numerics;

namespace Evolution.Rendering;

/// <summary>
/// Componente de Botão modular integrado ao UITheme do Bioma Abissal.
/// Suporta estados dinâmicos de Hover, Pressed, Active, Disabled e botões apenas de ícone com Tooltips.
/// </summary>
public static class UIButton
{
    /// <summary>
    /// There is a single slot, so when several buttons queue a tooltip in one frame, the last one
    /// wins.
    /// </summary>
    private static string? _deferredTooltipText;
    private static Vector2 _deferredTooltipMousePos;

    /// <summary>
    /// While set, buttons are drawn but neither hover nor click: a box drawn over them later in
    /// the frame (the credits over the pause menu) holds the input.
    /// </summary>
    public static bool InputBlocked { get; set; }

    /// <summary>
    /// Desenha um botão customizado com fonte Decker, ícones vetoriais e base arredondada.
    /// </summary>
    /// <param name="bounds">Área retangular do botão na tela.</param>
    /// <param name="text">Texto descritivo opcional (pode ser nulo ou vazio para botões "Icon-Only").</param>
    /// <param name="icon">Ícone vetorial opcional (IconType.None para omitir).</param>
    /// <param name="isActive">Indica se o estado está ativo (ex: tema claro selecionado).</param>
    /// <param name="isDisabled">Indica se está desabilitado (ex: Undo sem histórico).</param>
    /// <param name="customAccent">Cor de destaque customizada opcional.</param>
    /// <param name="tooltip">Hint descritivo exibido ao passar o mouse por cima.</param>
    /// <param name="fontSize">Tamanho customizado da fonte opcional.</param>
    /// <param name="layout">Modo de layout (ícone + texto ou apenas ícone quadrado).</param>
    /// <returns>True se o botão foi clicado com o mouse.</returns>
    public static bool Draw(
        Rectangle bounds,
        string text,
        IconType icon = IconType.None,
        bool isActive = false,
        bool isDisabled = false,
        Color? customAccent = null,
        string? tooltip = null,
        int fontSize = 0,
        ButtonLayout layout = ButtonLayout.IconAndText)
    {
        bool isMobile = OperatingSystem.IsAndroid();

        // Tamanho efetivo da fonte
        int finalFontSize;
        // An explicit size is raised by 3 on Android. The theme default is already platform-sized,
        // so it is used as is.
        if (fontSize > 0)
        {
            finalFontSize = isMobile ? fontSize + 3 : fontSize;
        }
        else
        {
            finalFontSize = UITheme.FontSizeRegular;
        }

        // Área expandida de toque para melhor UX em dispositivos touch
        Rectangle hitBounds = bounds;
        // In touch mode only the hit area grows to the minimum touch size; the drawn button keeps
        // its bounds. For example, a 40x30 button on a phone expands by 12 px and 17 px per side
        // into a centered 64x64 target. Dimensions already above the minimum are not expanded.
        if (InputState.EffectiveInputMode == InputMode.Touch)
        {
            float minTouchSize = isMobile ? 64f : 56f;
            float expansionX = Math.Max(0, (minTouchSize - bounds.Width) * 0.5f);
            float expansionY = Math.Max(0, (minTouchSize - bounds.Height) * 0.5f);
            hitBounds = new Rectangle(
                bounds.X - expansionX,
                bounds.Y - expansionY,
                bounds.Width + expansionX * 2f,
                bounds.Height + expansionY * 2f);
        }

        Vector2 mousePos = InputState.PointerPosition;
        // A disabled button never counts as hovered. It therefore never looks pressed, never glows
        // and never queues a tooltip.
        bool isMouseOver = Raylib.CheckCollisionPointRec(mousePos, hitBounds) && !isDisabled && !InputBlocked;
        bool isPressed = isMouseOver && (Raylib.IsMouseButtonDown(MouseButton.Left) || InputState.IsPrimaryDown);
        
        bool isClicked;
        if (InputState.EffectiveInputMode == InputMode.Touch)
        {
            // In touch mode, a click is either a tap landing inside, or a primary release while
            // the pointer is inside. The tap is tested at its own recorded position, since the
            // pointer may have moved by now. && binds tighter than ||, so each alternative pairs
            // its own event with its own position.
            isClicked = (InputState.IsTapOccurred && Raylib.CheckCollisionPointRec(InputState.TapPosition, hitBounds) ||
                         (InputState.IsPrimaryReleased && Raylib.CheckCollisionPointRec(mousePos, hitBounds))) && !isDisabled && !InputBlocked;
        }
        else
        {
            // With mouse input, a click fires on release rather than on press. Holding the button
            // only shows the pressed look.
            isClicked = isMouseOver && (Raylib.IsMouseButtonReleased(MouseButton.Left) || InputState.IsPrimaryReleased);
        }

        Color accent = customAccent ?? UITheme.AccentCyan;
        Color currentBg;
        Color currentBorder;
        Color currentTextColor;
        Color currentIconColor;

        // The visual state has a fixed precedence: disabled, then active, then pressed, then
        // hover, then normal. An active button therefore never shows the pressed or hover colours.
        if (isDisabled)
        {
            currentBg = UITheme.ButtonDisabledBg;
            currentBorder = UITheme.BorderSubtle;
            currentTextColor = UITheme.TextMuted;
            currentIconColor = UITheme.TextMuted;
        }
        else if (isActive)
        {
            currentBg = UITheme.ColorAlpha(accent, 0.85f);
            currentBorder = UITheme.TextPrimary;
            currentTextColor = UITheme.BgAbyssal;
            currentIconColor = UITheme.BgAbyssal;
        }
        else if (isPressed)
        {
            currentBg = UITheme.ButtonPressedBg;
            currentBorder = accent;
            currentTextColor = UITheme.TextPrimary;
            currentIconColor = accent;
        }
        else if (isMouseOver)
        {
            currentBg = UITheme.ButtonHoverBg;
            currentBorder = accent;
            currentTextColor = UITheme.TextPrimary;
            currentIconColor = accent;
        }
        else
        {
            currentBg = UITheme.ButtonNormalBg;
            currentBorder = UITheme.BorderSubtle;
            currentTextColor = UITheme.TextPrimary;
            currentIconColor = accent;
        }

        // The 1 px drop while pressed moves only the drawing. Hit testing used the original
        // bounds.
        float yOffset = isPressed ? 1.0f : 0.0f;
        Rectangle renderRect = new Rectangle(bounds.X, bounds.Y + yOffset, bounds.Width, bounds.Height);

        // Bordas arredondadas suaves
        float roundness = 0.25f;
        int segments = 8;

        // Desenhar backplate
        Raylib.DrawRectangleRounded(renderRect, roundness, segments, currentBg);
        Raylib.DrawRectangleRoundedLines(renderRect, roundness, segments, 1.2f, currentBorder);

        // Brilho interno/anel ciano em foco
        if ((isMouseOver || isActive) && !isDisabled)
        {
            // This second, wider ring draws over the border to give the glow on hover or when
            // active.
            Raylib.DrawRectangleRoundedLines(renderRect, roundness, segments, 1.8f, UITheme.ColorAlpha(accent, 0.6f));
        }

        bool hasIcon = icon != IconType.None;
        bool hasText = !string.IsNullOrEmpty(text);

        // Escala máxima para os ícones
        float maxIconSize = isMobile ? 34f : 18f;

        // Layout IconOnly (ou botões de ícone gerais sem texto)
        if (hasIcon && !hasText)
        {
            // The icon is 58% of the button height, capped by platform. For example, a 40 px
            // desktop button gives 23.2 px, capped to 18 px.
            float iconSize = Math.Min(renderRect.Height * 0.58f, maxIconSize);
            Vector2 iconCenter = new Vector2(renderRect.X + renderRect.Width * 0.5f, renderRect.Y + renderRect.Height * 0.5f);
            IconSystem.DrawIcon(icon, iconCenter, iconSize, currentIconColor, 2.0f);
        }
        // Layout Icon + Text
        else if (hasIcon && hasText)
        {
            int calculatedTextSize = finalFontSize;
            float iconSize = Math.Min(renderRect.Height * (isMobile ? 0.50f : 0.52f), maxIconSize);
            float iconSpacing = isMobile ? 5f : 3.5f;

            int textWidth = UITheme.MeasureTextBold(text, calculatedTextSize);
            float totalWidth = iconSize + iconSpacing + textWidth;
            float maxWidth = renderRect.Width - (isMobile ? 8f : 4f);

            int safeMinFontSize = isMobile ? 11 : 10;
            // The font shrinks one step at a time and is re-measured until the content fits or
            // reaches the minimum size, so very long text can still overflow at the minimum. After
            // the first shrink, the icon tracks the font size and the spacing tightens.
            while (totalWidth > maxWidth && calculatedTextSize > safeMinFontSize)
            {
                calculatedTextSize--;
                iconSize = Math.Min(renderRect.Height * (isMobile ? 0.46f : 0.46f), calculatedTextSize * 1.15f);
                iconSpacing = isMobile ? 3.5f : 2.5f;
                textWidth = UITheme.MeasureTextBold(text, calculatedTextSize);
                totalWidth = iconSize + iconSpacing + textWidth;
            }

            // The left inset never drops below 2 px. Content that is wider than the button
            // overflows past the right edge instead of the left.
            float startX = renderRect.X + Math.Max(2f, (renderRect.Width - totalWidth) * 0.5f);

            Vector2 iconCenter = new Vector2(startX + iconSize * 0.5f, renderRect.Y + renderRect.Height * 0.5f);
            IconSystem.DrawIcon(icon, iconCenter, iconSize, currentIconColor, 2.0f);

            float textX = startX + iconSize + iconSpacing;
            // Vertical centering treats the font size as the text height.
            float textY = renderRect.Y + (renderRect.Height - calculatedTextSize) * 0.5f;

            UITheme.DrawTextBold(text, (int)textX, (int)textY, calculatedTextSize, currentTextColor);
        }
        // Layout Text only
        else if (hasText)
        {
            int calculatedTextSize = finalFontSize;
            int textWidth = UITheme.MeasureTextBold(text, calculatedTextSize);
            float maxWidth = renderRect.Width - (isMobile ? 8f : 4f);
            int safeMinFontSize = isMobile ? 11 : 10;

            while (textWidth > maxWidth && calculatedTextSize > safeMinFontSize)
            {
                calculatedTextSize--;
                textWidth = UITheme.MeasureTextBold(text, calculatedTextSize);
            }

            // Same as the icon layout: the text is centered, but never starts closer than 2 px to
            // the left edge.
            float textX = renderRect.X + Math.Max(2f, (renderRect.Width - textWidth) * 0.5f);
            float textY = renderRect.Y + (renderRect.Height - calculatedTextSize) * 0.5f;

            UITheme.DrawTextBold(text, (int)textX, (int)textY, calculatedTextSize, currentTextColor);
        }

        // Tooltip
        if (isMouseOver && !string.IsNullOrEmpty(tooltip))
        {
            // The tooltip is queued rather than drawn here, so that panels drawn later in the
            // frame cannot cover it.
            QueueTooltip(tooltip, mousePos);
        }

        return isClicked;
    }

    /// <summary>Reseta a fila de tooltip para evitar representações zumbi de frames antigos.</summary>
    public static void ResetDeferredTooltip()
    {
        // This clears a queued tooltip so that text from an earlier frame is not shown when
        // nothing is hovered now.
        _deferredTooltipText = null;
    }

    /// <summary>Enfileira a renderização do tooltip para ser desenhado no final do frame (acima de todas as janelas modais).</summary>
    public static void QueueTooltip(string text, Vector2 mousePos)
    {
        _deferredTooltipText = text;
        _deferredTooltipMousePos = mousePos;
    }

    /// <summary>Renderiza o tooltip enfileirado no topo de todas as janelas modais do simulador Evolution.</summary>
    public static void RenderDeferredTooltip()
    {
        if (string.IsNullOrEmpty(_deferredTooltipText)) return;
        DrawTooltip(_deferredTooltipText, _deferredTooltipMousePos);
        // The slot is cleared after drawing, so the tooltip only stays on screen while a hovered
        // button queues it again each frame.
        _deferredTooltipText = null;
    }

    /// <summary>Desenha o tooltip de descrição na posição do mouse, garantindo que respeite os limites da tela.</summary>
    public static void DrawTooltip(string text, Vector2 mousePos)
    {
        int fontSize = UITheme.FontSizeSmall;
        int textWidth = UITheme.MeasureText(text, fontSize);
        int padX = 10;
        int padY = 6;
        int boxWidth = textWidth + padX * 2;
        int boxHeight = fontSize + padY * 2;

        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        int drawX = (int)mousePos.X + 14;
        int drawY = (int)mousePos.Y + 20;

        // If the box would cross the 8 px screen margin, it flips to the other side of the
        // pointer. For example, on an 800 px screen with a 120 px box and the pointer at x=700,
        // 714+120 exceeds 792, so the box starts at 700-128=572.
        if (drawX + boxWidth > screenW - 8)
        {
            drawX = (int)mousePos.X - boxWidth - 8;
        }
        if (drawY + boxHeight > screenH - 8)
        {
            drawY = (int)mousePos.Y - boxHeight - 8;
        }

        // The clamp keeps the box inside the margins. Max(8, ...) keeps the clamp range valid when
        // the box is wider or taller than the screen; such a box is pinned at 8 px.
        drawX = Math.Clamp(drawX, 8, Math.Max(8, screenW - boxWidth - 8));
        drawY = Math.Clamp(drawY, 8, Math.Max(8, screenH - boxHeight - 8));

        Rectangle boxRect = new Rectangle(drawX, drawY, boxWidth, boxHeight);

        // Sombra suave
        Raylib.DrawRectangle((int)boxRect.X + 2, (int)boxRect.Y + 2, (int)boxRect.Width, (int)boxRect.Height, new Color(0, 0, 0, 160));
        
        // Fundo da dica
        Raylib.DrawRectangleRounded(boxRect, 0.25f, 4, new Color(10, 16, 26, 250));
        Raylib.DrawRectangleRoundedLines(boxRect, 0.25f, 4, 1.2f, UITheme.AccentCyan);
        
        UITheme.DrawText(text, drawX + padX, drawY + padY, fontSize, UITheme.TextPrimary);
    }
}
