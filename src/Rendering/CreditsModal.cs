/*
 * Draws a centred modal over a dimmed screen with a localized title, a "Coming soon" heading with
 * a subtitle, and two close buttons, and hides it on Escape or gamepad cancel. Render runs each
 * frame. It tracks the hidden-to-visible transition in _prevVisible and arms a four-frame grace
 * period in _justOpenedFrames, during which presses outside the panel are ignored. After that, a
 * click or tap outside the panel closes the modal. Render, HandleInput and both buttons share only
 * IsVisible, and they close the modal by clearing it.
 */
using System;
using System.Numerics;
using Raylib_cs;
using Evolution.Rendering;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Localization;

namespace Evolution.Rendering;

/// <summary>
/// Credits modal, currently showing a "coming soon" placeholder.
/// </summary>
public sealed class CreditsModal
{
    /// <summary>
    /// Set by callers to open the modal; Render and HandleInput only ever clear it.
    /// </summary>
    public bool IsVisible { get; set; }
    private bool _prevVisible;
    private int _justOpenedFrames;

    /// <summary>
    /// Renders the Credits modal in the center of the screen.
    /// </summary>
    public void Render()
    {
        if (!IsVisible)
        {
            // Resetting while hidden re-arms the grace period for the next opening, which relies
            // on Render still being called on frames when the modal is hidden.
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }

        if (!_prevVisible)
        {
            _prevVisible = true;
            // For four frames, presses outside the panel are ignored, so a press still reported
            // around the frame that opened the modal cannot close it at once.
            _justOpenedFrames = 4;
        }

        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        // On Android the box keeps at least a 20 px margin per side: a 480 px wide screen gives
        // Math.Min(560, 440) = 440 and boxX = 20. The desktop size is fixed at 500 x 290, placed
        // at (390, 215) on a 1280 x 720 window.
        int boxW = OperatingSystem.IsAndroid() ? Math.Min(560, screenW - 40) : 500;
        int boxH = OperatingSystem.IsAndroid() ? Math.Min(340, screenH - 40) : 290;
        int boxX = (screenW - boxW) / 2;
        int boxY = (screenH - boxH) / 2;

        // Draw dimming backdrop overlay
        Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.BgBackdrop);

        var boxRect = new Rectangle(boxX, boxY, boxW, boxH);

        // Backdrop Dismiss (Click/Tap outside the box)
        Vector2 mousePos = InputState.EffectiveInputMode == InputMode.Touch
            ? InputState.PointerPosition
            : Raylib.GetMousePosition();
        bool isBackdropPress = (InputState.EffectiveInputMode == InputMode.Touch
            ? (InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, boxRect))
            : (Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mousePos, boxRect)));
        // The countdown is checked before any dismissal, so a backdrop press during the grace
        // frames is dropped, not deferred.
        if (_justOpenedFrames > 0)
        {
            _justOpenedFrames--;
        }
        else if (isBackdropPress)
        {
            IsVisible = false;
            // Returning skips the panel, so the closing frame shows only the backdrop.
            return;
        }

        // Draw panel card
        Raylib.DrawRectangleRounded(boxRect, 0.04f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(boxRect, 0.04f, 8, 1.5f, UITheme.AccentGold);

        // Title Bar
        var titleBarRect = new Rectangle(boxX, boxY, boxW, 46);
        Raylib.DrawRectangleRounded(titleBarRect, 0.04f, 8, UITheme.BgPanelAlt);
        IconSystem.DrawIcon(IconType.Dna, new Vector2(boxX + 26, boxY + 23), UITheme.IconSizeMedium, UITheme.AccentGold, 2f);
        UITheme.DrawText(Loc.T("REGISTRO FÓSSIL", "FOSSIL RECORD"), boxX + 44, boxY + 15, UITheme.FontSizeMedium, UITheme.AccentGold);

        // Close button (X) in top-right corner
        var closeRect = new Rectangle(boxX + boxW - 38, boxY + 9, 28, 28);
        if (UIButton.Draw(closeRect, "", IconType.Close, 
            customAccent: UITheme.AccentCrimson, tooltip: Loc.T("Fechar [ESC]", "Close [ESC]")))
        {
            // Clearing the flag does not stop the rest of this frame from drawing; the modal
            // vanishes on the next Render.
            IsVisible = false;
        }

        // Content area in the middle of the modal
        int contentTopY = boxY + 46;
        // On desktop this leaves 290 - 46 - 48 = 196 px between the title bar and the footer.
        int contentHeight = boxH - 46 - 48; // space for footer buttons

        // "Em breve" heading
        string comingSoon = Loc.T("Em breve", "Coming soon");
        int comingSoonWidth = UITheme.MeasureTextBold(comingSoon, UITheme.FontSizeTitle);
        int comingSoonX = boxX + (boxW - comingSoonWidth) / 2;
        // Centres the heading vertically in that band, then lifts it 8 px so the subtitle placed
        // below it fits.
        int comingSoonY = contentTopY + (contentHeight - UITheme.FontSizeTitle) / 2 - 8;
        UITheme.DrawTextBold(comingSoon, comingSoonX, comingSoonY, UITheme.FontSizeTitle, UITheme.AccentCyan);

        // Subtitle (secondary text)
        string subText = Loc.T("Créditos e agradecimentos aos apoiadores em desenvolvimento.", "Credits and acknowledgments to supporters in development.");
        int subTextWidth = UITheme.MeasureText(subText, UITheme.FontSizeSmall);
        int subTextX = boxX + (boxW - subTextWidth) / 2;
        UITheme.DrawText(subText, subTextX, comingSoonY + UITheme.FontSizeTitle + 8, UITheme.FontSizeSmall, UITheme.TextSecondary);

        // Footer buttons
        int btnY = boxY + boxH - 42;
        int closeBtnW = 160;
        var closeBtn = new Rectangle(boxX + (boxW - closeBtnW) / 2, btnY, closeBtnW, 30);
        if (UIButton.Draw(closeBtn, Loc.T("FECHAR [ESC]", "CLOSE [ESC]"), IconType.Check, 
            customAccent: UITheme.AccentCyan, tooltip: Loc.T("Fechar registro fóssil", "Close fossil record")))
        {
            IsVisible = false;
        }
    }

    /// <summary>
    /// Handles keyboard inputs for the Credits modal (ESC to close).
    /// </summary>
    public void HandleInput()
    {
        if (!IsVisible) return;
        // Closes only while visible, on Escape or the gamepad cancel input.
        if (Raylib.IsKeyPressed(KeyboardKey.Escape) || InputState.GamepadCancel)
        {
            IsVisible = false;
        }
    }
}
