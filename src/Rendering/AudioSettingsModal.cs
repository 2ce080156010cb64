/*
 * Draws a centered modal overlay that lets the user toggle audio and adjust master, music and
 * sound effect volumes, writing every change straight back into the supplied config. Render is
 * meant to run each frame; it tracks when the panel turns visible so that outside presses are
 * ignored for a few frames right after opening. Each volume row is drawn by one shared helper that
 * edits the value by reference and also advances the vertical layout cursor. HandleInput runs
 * separately and closes the panel on Escape.
 */
using System;
using System.Numerics;
using Evolution.Config;
using Evolution.Localization;
using Raylib_cs;

namespace Evolution.Rendering;

/// <summary>
/// Glass-modal overlay panel for configuring audio master, music, and sound effect volumes.
/// </summary>
public sealed class AudioSettingsModal
{
    /// <summary>
    /// Whether the previous Render call found the panel visible; a false-to-true change marks the
    /// frame it opened.
    /// </summary>
    private bool _prevVisible;
    /// <summary>
    /// Frames left during which outside presses cannot close the panel; set to 4 on opening and
    /// cleared whenever the panel is hidden.
    /// </summary>
    private int _justOpenedFrames;

    public bool IsVisible { get; set; }

    public void Render(SimulationConfig config)
    {
        if (!IsVisible)
        {
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }

        if (!_prevVisible)
        {
            _prevVisible = true;
            _justOpenedFrames = 4;
        }

        int sw = Raylib.GetScreenWidth();
        int sh = Raylib.GetScreenHeight();

        // On Android the panel aims for 640x440 but shrinks to keep a 20-pixel margin on each
        // side, e.g. a 600-pixel-wide screen gives w = 560; elsewhere it is fixed at 530x370.
        int w = OperatingSystem.IsAndroid() ? Math.Min(640, sw - 40) : 530;
        int h = OperatingSystem.IsAndroid() ? Math.Min(440, sh - 40) : 370;
        int x = (sw - w) / 2;
        int y = (sh - h) / 2;

        Raylib.DrawRectangle(0, 0, sw, sh, UITheme.BgBackdrop);

        Rectangle modalRect = new Rectangle(x, y, w, h);
        Vector2 mouse = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
        bool tapOutside = InputState.EffectiveInputMode == InputMode.Touch 
            ? InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, modalRect)
            : Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mouse, modalRect);

        // While the countdown runs it only decrements and outside presses are ignored; after that
        // an outside press hides the panel and skips drawing the rest of this frame.
        if (_justOpenedFrames > 0)
        {
            _justOpenedFrames--;
        }
        else if (tapOutside)
        {
            IsVisible = false;
            return;
        }

        Raylib.DrawRectangleRounded(modalRect, 0.04f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(modalRect, 0.04f, 8, 1.5f, UITheme.AccentCyan);

        Raylib.DrawRectangleRounded(new Rectangle(x, y, w, 46), 0.04f, 8, UITheme.BgPanelAlt);

        IconSystem.DrawIcon(IconType.Sound, new Vector2(x + 26, y + 23), UITheme.IconSizeMedium, UITheme.AccentGold, 2f);
        UITheme.DrawText(Loc.T("CONFIGURAÇÕES DE SOM & MÚSICA", "AUDIO & MUSIC SETTINGS"),
                         x + 44, y + 15, UITheme.FontSizeMedium, UITheme.AccentGold);

        // This only hides the panel; the remaining controls are still drawn and processed in this
        // frame.
        if (UIButton.Draw(new Rectangle(x + w - 38, y + 9, 28, 28), "",
                          IconType.Close, false, false, UITheme.AccentCrimson))
        {
            IsVisible = false;
        }

        int cx = x + 24;
        int cy = y + 56;
        int cw = w - 48;

        // 1. Master Switch
        string masterLabel = config.EnableAudio ? Loc.T("[ON] Áudio Ativado", "[ON] Audio Enabled") : Loc.T("[OFF] Áudio Desativado (Mudo)", "[OFF] Audio Disabled (Muted)");
        Color masterColor = config.EnableAudio ? UITheme.AccentGreen : UITheme.AccentCrimson;
        if (UIButton.Draw(new Rectangle(cx, cy, cw, 28), masterLabel, IconType.Sound,
                          config.EnableAudio, false, masterColor, Loc.T("Ativar ou silenciar todos os sons e músicas", "Enable or mute all sounds and music")))
        {
            config.EnableAudio = !config.EnableAudio;
        }
        cy += 38;

        // 2. MASTER VOLUME SLIDER
        double tempMaster = config.MasterVolume;
        // Config properties cannot be passed by ref, so each volume is copied to a local, edited
        // by the helper and written back; each call also moves cy down by 46 pixels.
        DrawVolumeControl(Loc.T("VOLUME GERAL (MASTER):", "MASTER VOLUME:"), ref tempMaster, cx, ref cy, cw, UITheme.AccentGold);
        config.MasterVolume = tempMaster;

        // 3. MUSIC VOLUME SLIDER
        double tempMusic = config.MusicVolume;
        DrawVolumeControl(Loc.T("VOLUME DA MÚSICA:", "MUSIC VOLUME:"), ref tempMusic, cx, ref cy, cw, UITheme.AccentCyan);
        config.MusicVolume = tempMusic;

        // 4. SFX VOLUME SLIDER
        double tempSfx = config.SfxVolume;
        DrawVolumeControl(Loc.T("EFEITOS SONOROS (SFX):", "SOUND EFFECTS (SFX):"), ref tempSfx, cx, ref cy, cw, UITheme.AccentGreen);
        config.SfxVolume = tempSfx;

        cy += 8;

        // Close Button
        if (UIButton.Draw(new Rectangle(cx, cy, cw, 32), Loc.T("CONCLUIR [ESC]", "DONE [ESC]"),
                          IconType.Check, false, false, UITheme.AccentCyan, Loc.T("Salvar preferências e fechar painel", "Save preferences and close panel")))
        {
            IsVisible = false;
        }
    }

    private static void DrawVolumeControl(string label, ref double volume, int x, ref int y, int width, Color accent)
    {
        UITheme.DrawText(label, x, y, UITheme.FontSizeSmall, UITheme.TextSecondary);
        int pct = (int)Math.Round(volume * 100);
        UITheme.DrawText($"{pct}%", x + width - 38, y, UITheme.FontSizeSmall, accent);
        y += 18;

        // Decrement button
        if (UIButton.Draw(new Rectangle(x, y, 26, 22), "-", IconType.None, false, false, accent, Loc.T("Reduzir 10%", "Decrease 10%")))
        {
            // Steps down by 0.1 and snaps to the nearest tenth, so an off-grid value such as 0.57
            // becomes round(4.7) / 10 = 0.5.
            volume = Math.Clamp(Math.Round((volume - 0.1) * 10) / 10.0, 0.0, 1.0);
        }

        int trackX = x + 32;
        // The track leaves 170 pixels for the plus button and the three presets to its right; with
        // the desktop width, cw = 482 and trackW = 312.
        int trackW = width - 170;
        int trackH = 22;

        Rectangle trackBg = new Rectangle(trackX, y, trackW, trackH);
        Raylib.DrawRectangleRounded(trackBg, 0.2f, 4, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(trackBg, 0.2f, 4, 1f, UITheme.BorderSubtle);

        int fillW = (int)(trackW * Math.Clamp(volume, 0.0, 1.0));
        if (fillW > 0)
        {
            // Math.Max keeps the bar at least 4 pixels wide so very small non-zero volumes stay
            // visible.
            Raylib.DrawRectangleRounded(new Rectangle(trackX + 2, y + 2, Math.Max(4, fillW - 4), trackH - 4), 0.2f, 4, UITheme.ColorAlpha(accent, 0.75f));
        }

        // Drag detection
        bool isDown = InputState.EffectiveInputMode == InputMode.Touch 
            ? InputState.IsPrimaryDown && Raylib.CheckCollisionPointRec(InputState.PointerPosition, trackBg)
            : Raylib.IsMouseButtonDown(MouseButton.Left) && Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), trackBg);

        if (isDown)
        {
            float dragX = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition.X : Raylib.GetMousePosition().X;
            float pos = dragX - trackX;
            // Dragging snaps to 5% steps from the pointer's offset along the track, e.g. 100
            // pixels into a 312-pixel track gives round(6.41) / 20 = 0.30; positions past either
            // end clamp to 0 or 1.
            volume = Math.Clamp(Math.Round((pos / trackW) * 20.0) / 20.0, 0.0, 1.0);
        }

        int px = trackX + trackW + 6;

        // Increment button
        if (UIButton.Draw(new Rectangle(px, y, 26, 22), "+", IconType.None, false, false, accent, Loc.T("Aumentar 10%", "Increase 10%")))
        {
            volume = Math.Clamp(Math.Round((volume + 0.1) * 10) / 10.0, 0.0, 1.0);
        }

        // Presets
        int px2 = px + 32;
        double[] presets = { 0.0, 0.5, 1.0 };
        string[] pLabels = { "0%", "50%", "100%" };
        for (int i = 0; i < presets.Length; i++)
        {
            double p = presets[i];
            // A preset is highlighted when the volume lies within 0.04 of it, so 0.5 also lights
            // up for 0.47.
            bool isSet = Math.Abs(volume - p) < 0.04;
            Rectangle presetRect = new Rectangle(px2, y, 30, 22);
            if (UIButton.Draw(presetRect, pLabels[i], IconType.None, isSet, false, accent))
            {
                volume = p;
            }
            px2 += 34;
        }

        // Each row takes 46 pixels in total, 18 for the label and 28 for the controls, reported
        // back through y.
        y += 28;
    }

    /// <summary>
    /// Handle keyboard escape to close the panel.
    /// </summary>
    public void HandleInput()
    {
        // This check is separate from Render, so Escape only closes the panel if the caller
        // invokes HandleInput.
        if (IsVisible && Raylib.IsKeyPressed(KeyboardKey.Escape))
        {
            IsVisible = false;
        }
    }
}
