/*
 * Draws the pause overlay each frame and acts on clicks in the same calls that draw its buttons,
 * so drawing and input handling are one pass. Render lays out a dimmed backdrop, a header with a
 * language toggle, three tabs (speed and graphics, audio, input), then link buttons, a credits
 * button and resume/reset actions. HandleInput covers the keyboard and gamepad shortcuts: it
 * toggles visibility together with the ecosystem pause flag and steps the shared stepsPerFrame,
 * which both methods take by ref. IsVisible, the open-frame countdown and the nested credits box
 * are state shared by both methods. While the credits box is open, it takes the input of both
 * methods.
 */
using System;
using System.Linq;
using Raylib_cs;
using Evolution.Config;
using Evolution.Ecosystem;

namespace Evolution.Rendering;

/// <summary>
/// Holds only UI state. The simulation objects, settings and speed value are passed in on every
/// call and changed in place.
/// </summary>
public sealed class PauseMenuModal
{
    /// <summary>
    /// Both methods read and write this flag. Render only clears per-opening state when it is
    /// false, so the pause flag on the ecosystem is kept in step by the code that flips it.
    /// </summary>
    public bool IsVisible { get; set; }
    /// <summary>
    /// Visibility seen on the previous Render call. Render uses it to detect the frame on which the
    /// menu went from hidden to shown.
    /// </summary>
    private bool _prevVisible;
    /// <summary>
    /// Countdown of frames after opening during which a click outside the panel does not close the
    /// menu.
    /// </summary>
    private int _justOpenedFrames;

    /// <summary>
    /// Owned by this menu and closed whenever the menu is hidden. While it is open, the menu's
    /// buttons are blocked and HandleInput forwards all input to it.
    /// </summary>
    public readonly CreditsModal CreditsModal = new CreditsModal();
    /// <summary>
    /// 0 selects visuals, 1 selects audio, and any other value falls to the input tab. It is never
    /// reset, so the menu reopens on the last tab used.
    /// </summary>
    private int _activeTab;

    /// <summary>
    /// Must be called every frame, because hiding is only observed here. When the menu is visible
    /// it draws everything, and button clicks write straight into eco, config, graphics and
    /// stepsPerFrame.
    /// </summary>
    public void Render(EcosystemManager eco, Evolution.Config.SimulationConfig config, GraphicsSettings graphics, ref int stepsPerFrame)
    {
        if (!IsVisible)
        {
            // Clearing the flag makes the next opening count as a fresh edge. Closing the credits
            // box stops it from reappearing when the menu opens again.
            _prevVisible = false;
            _justOpenedFrames = 0;
            CreditsModal.IsVisible = false;
            return;
        }

        if (!_prevVisible)
        {
            _prevVisible = true;
            // Four frames of grace, so a click that opened the menu is not taken as a click
            // outside the panel.
            _justOpenedFrames = 4;
        }

        int sw = Raylib.GetScreenWidth();
        int sh = Raylib.GetScreenHeight();

        // The panel is capped at a fixed size, or at the screen size minus a margin, whichever is
        // smaller. On a 1280×720 desktop window the width is min(740, 1240) = 740 and the height
        // min(640, 680) = 640. That gives mx = 270 and my = 40, which centres the panel.
        int modalWidth = Math.Min(SimulationConfig.IsAndroidRuntime ? 900 : 740, sw - (SimulationConfig.IsAndroidRuntime ? 20 : 40));
        int modalHeight = Math.Min(SimulationConfig.IsAndroidRuntime ? 850 : 640, sh - (SimulationConfig.IsAndroidRuntime ? 20 : 40));
        int mx = (sw - modalWidth) / 2;
        int my = (sh - modalHeight) / 2;

        // The full-screen backdrop is drawn first so the panel sits on top of the dimmed scene.
        Raylib.DrawRectangle(0, 0, sw, sh, UITheme.BgBackdrop);

        Rectangle modalRect = new Rectangle(mx, my, modalWidth, modalHeight);

        var pointer = InputState.PointerPosition;

        // Skip input detection on the first few visible frames to prevent stale touch/click propagation
        if (_justOpenedFrames > 0)
        {
            // During the grace frames the close-on-outside-click check is skipped entirely.
            // Buttons inside the panel still respond.
            _justOpenedFrames--;
        }
        else if (!CreditsModal.IsVisible && InputState.IsPrimaryPressed && !Raylib.CheckCollisionPointRec(pointer, modalRect))
        {
            // A click outside the panel closes the menu and resumes the simulation, but only while
            // the credits box is closed. Returning early skips drawing for this frame.
            IsVisible = false;
            eco.IsPaused = false;
            return;
        }

        // While the credits box is open it takes the input: the menu is drawn under it, but its
        // buttons do not act.
        UIButton.InputBlocked = CreditsModal.IsVisible;

        // Main Modal Panel
        Raylib.DrawRectangleRounded(modalRect, 0.04f, 8, UITheme.BgPanel);
        // Outline drawn over the filled panel with the same roundness, so the two shapes line up.
        Raylib.DrawRectangleRoundedLines(modalRect, 0.04f, 8, 1.5f, UITheme.AccentCyan);

        // Header bar
        Rectangle headerRect = new Rectangle(mx, my, modalWidth, 48);
        Raylib.DrawRectangleRounded(headerRect, 0.04f, 8, UITheme.BgPanelAlt);

        // Icon centre at my + 24, which is half the 48-pixel header height, so it sits vertically
        // centred in the header bar.
        IconSystem.DrawIcon(IconType.Pause, new System.Numerics.Vector2(mx + 28, my + 24), SimulationConfig.IsAndroidRuntime ? UITheme.IconSizeLarge : UITheme.IconSizeMedium, UITheme.AccentGold, SimulationConfig.IsAndroidRuntime ? 3f : 2f);
        UITheme.DrawText(Evolution.Localization.Loc.T("SIMULAÇÃO PAUSADA — OPÇÕES E AJUSTES", "SIMULATION PAUSED — SETTINGS & OPTIONS"), mx + 46, my + (SimulationConfig.IsAndroidRuntime ? 15 : 17), SimulationConfig.IsAndroidRuntime ? UITheme.FontSizeMedium : 15, UITheme.AccentGold);

        // Language Toggle Button
        int btnLangW = SimulationConfig.IsAndroidRuntime ? 76 : 56;
        int btnLangH = SimulationConfig.IsAndroidRuntime ? 34 : 28;
        // Right-aligned with a 14-pixel margin and vertically centred in the header. On desktop
        // the y offset is (48 − 28) / 2 = 10.
        int btnLangX = mx + modalWidth - btnLangW - 14;
        // The label shows the current language code, and a click flips it.
        int btnLangY = my + (48 - btnLangH) / 2;
        string langText = Evolution.Localization.Loc.IsEnglish ? "EN" : "PT";
        if (UIButton.Draw(new Rectangle(btnLangX, btnLangY, btnLangW, btnLangH), langText, IconType.None, false, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Mudar Idioma (Português / Inglês)", "Change Language (English / Portuguese)")))
        {
            Evolution.Localization.Loc.ToggleLanguage();
        }

        // Modal Tabs
        int tabX = mx + 24;
        int tabY = my + 56;
        // Three tabs share the content width (modalWidth − 48) with two 8-pixel gaps between them.
        // For a 740-pixel panel each tab is (692 − 16) / 3 = 225 pixels wide.
        int tabWidth = ((modalWidth - 48) - 16) / 3;
        if (UIButton.Draw(new Rectangle(tabX, tabY, tabWidth, (SimulationConfig.IsAndroidRuntime ? 36 : 30)), Evolution.Localization.Loc.T("VISUAL & VELOCIDADE", "VISUALS & SPEED"), IconType.Speed, _activeTab == 0, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Ajustar velocidade da simulação e gráficos", "Adjust simulation speed and graphics")))
        {
            _activeTab = 0;
        }
        if (UIButton.Draw(new Rectangle(tabX + tabWidth + 8, tabY, tabWidth, (SimulationConfig.IsAndroidRuntime ? 36 : 30)), Evolution.Localization.Loc.T("SOM & MÚSICA", "AUDIO & MUSIC"), IconType.Sound, _activeTab == 1, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Ajustar volume de música, efeitos e som geral", "Adjust music, SFX and master volume")))
        {
            _activeTab = 1;
        }
        if (UIButton.Draw(new Rectangle(tabX + (tabWidth + 8) * 2, tabY, tabWidth, (SimulationConfig.IsAndroidRuntime ? 36 : 30)), Evolution.Localization.Loc.T("CONTROLES & ENTRADA", "CONTROLS & INPUT"), IconType.Gamepad, _activeTab == 2, false, UITheme.AccentViolet, Evolution.Localization.Loc.T("Configurar Gamepad, Touchscreen e Teclado/Mouse", "Configure Gamepad, Touchscreen and Keyboard/Mouse")))
        {
            _activeTab = 2;
        }

        // Content starts below the tab row. On desktop this is my + 94, and on Android my + 118.
        int currentY = my + (SimulationConfig.IsAndroidRuntime ? 72 : 56) + (SimulationConfig.IsAndroidRuntime ? 46 : 38);
        int leftCol = mx + 24;
        int contentWidth = modalWidth - 48;

        if (_activeTab == 0)
        {
            // ==========================================
            // TAB 0: VISUAL & VELOCIDADE
            // ==========================================
            UITheme.DrawText(Evolution.Localization.Loc.T("VELOCIDADE DA SIMULAÇÃO (TICKS / FRAME):", "SIMULATION SPEED (TICKS / FRAME):"), leftCol, currentY + 4, UITheme.FontSizeSmall, UITheme.AccentGold);
            // A speed button is highlighted only when stepsPerFrame equals its value exactly. A
            // value set elsewhere that is not in this list, such as 3, leaves none highlighted.
            int[] speeds = { 1, 2, 4, 8, 16, 20 };
            // Buttons start at a fixed 280-pixel offset from the column, after the label, and
            // advance 52 pixels each on desktop (46 wide plus a 6-pixel gap).
            int speedX = leftCol + 280;
            foreach (int s in speeds)
            {
                bool active = stepsPerFrame == s;
                if (UIButton.Draw(new Rectangle(speedX, currentY, 46, (SimulationConfig.IsAndroidRuntime ? 36 : 26)), $"{s}x", IconType.None, active, false, UITheme.AccentGold, Evolution.Localization.Loc.T($"Simular {s} ticks a cada frame renderizado", $"Simulate {s} ticks per rendered frame")))
                {
                    stepsPerFrame = s;
                }
                speedX += (SimulationConfig.IsAndroidRuntime ? 60 : 52);
            }

            currentY += SimulationConfig.IsAndroidRuntime ? 50 : 34;

            UITheme.DrawText(Evolution.Localization.Loc.T("PRESETS DE DESEMPENHO VISUAL:", "VISUAL PERFORMANCE PRESETS:"), leftCol, currentY + 4, UITheme.FontSizeSmall, UITheme.AccentCyan);
            currentY += SimulationConfig.IsAndroidRuntime ? 34 : 22;

            // Three preset buttons share the row with two 8-pixel gaps.
            int presetW = (contentWidth - 16) / 3;
            if (UIButton.Draw(new Rectangle(leftCol, currentY, presetW, (SimulationConfig.IsAndroidRuntime ? 40 : 28)), Evolution.Localization.Loc.T("Leve (Max FPS)", "Low (Max FPS)"), IconType.Speed, false, false, UITheme.AccentGreen, Evolution.Localization.Loc.T("Desativa partículas e efeitos para máxima performance", "Disables particles and effects for maximum performance")))
            {
                // Preset buttons are never drawn as active, because no single settings field
                // records which preset was applied last.
                graphics.ApplyPresetLow();
            }
            if (UIButton.Draw(new Rectangle(leftCol + presetW + 8, currentY, presetW, (SimulationConfig.IsAndroidRuntime ? 40 : 28)), Evolution.Localization.Loc.T("Equilibrado", "Balanced"), IconType.Check, false, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Partículas ativas com hidrodinâmica simplificada", "Active particles with simplified hydrodynamics")))
            {
                graphics.ApplyPresetMedium();
            }
            if (UIButton.Draw(new Rectangle(leftCol + (presetW + 8) * 2, currentY, presetW, (SimulationConfig.IsAndroidRuntime ? 40 : 28)), Evolution.Localization.Loc.T("Ultra / Completo", "Ultra / Full"), IconType.Eye, false, false, UITheme.AccentViolet, Evolution.Localization.Loc.T("Todos os efeitos visuais, auras e vórtices ativos", "All visual effects, auras, and vortices active")))
            {
                graphics.ApplyPresetUltra();
            }

            currentY += SimulationConfig.IsAndroidRuntime ? 48 : 36;

            // Sized to hold the six toggles. On desktop that is 8 + 6 × (24 + 6) = 188 pixels
            // within 195, and on Android 8 + 6 × (30 + 8) = 236 within 240.
            int togglesCardH = SimulationConfig.IsAndroidRuntime ? 240 : 195;
            Rectangle fxPanel = new Rectangle(leftCol, currentY, contentWidth, togglesCardH);
            Raylib.DrawRectangleRounded(fxPanel, 0.05f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(fxPanel, 0.05f, 6, 1, UITheme.BorderSubtle);

            int fxY = currentY + 8;
            int fxH = SimulationConfig.IsAndroidRuntime ? 30 : 24;
            int fxGap = SimulationConfig.IsAndroidRuntime ? 8 : 6;

            string partLabel = graphics.RenderParticles ? Evolution.Localization.Loc.T("[ON] Partículas de Sangue e Desmembramento", "[ON] Blood & Dismemberment Particles") : Evolution.Localization.Loc.T("[OFF] Partículas de Sangue (Desativado)", "[OFF] Blood Particles (Disabled)");
            // Each toggle flips one flag. The label and the highlight were chosen from the value
            // before the click, so the change shows on the next frame.
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), partLabel, IconType.Skull, graphics.RenderParticles, false, UITheme.AccentCrimson))
                graphics.RenderParticles = !graphics.RenderParticles;
            fxY += fxH + fxGap;

            string ciliaLabel = graphics.RenderCilia ? Evolution.Localization.Loc.T("[ON] Micro-Cílios e Apêndices com Ondas RFT", "[ON] Micro-Cilia & Appendages with RFT Waves") : Evolution.Localization.Loc.T("[OFF] Micro-Cílios (Desativado)", "[OFF] Micro-Cilia (Disabled)");
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), ciliaLabel, IconType.Model, graphics.RenderCilia, false, UITheme.AccentCyan))
                graphics.RenderCilia = !graphics.RenderCilia;
            fxY += fxH + fxGap;

            string sensorLabel = graphics.ShowSensorOverlays ? Evolution.Localization.Loc.T("[ON] Cones de Visão e Sensores em Tempo Real", "[ON] Real-time Vision Cones & Sensors") : Evolution.Localization.Loc.T("[OFF] Cones de Visão (Ocultos)", "[OFF] Vision Cones (Hidden)");
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), sensorLabel, IconType.Eye, graphics.ShowSensorOverlays, false, UITheme.AccentGold))
                graphics.ShowSensorOverlays = !graphics.ShowSensorOverlays;
            fxY += fxH + fxGap;

            string auraLabel = graphics.RenderAurasAndGlow ? Evolution.Localization.Loc.T("[ON] Auras Bioluminescentes e Halos de Cortejo", "[ON] Bioluminescent Auras & Courtship Halos") : Evolution.Localization.Loc.T("[OFF] Auras Bioluminescentes (Ocultas)", "[OFF] Bioluminescent Auras (Hidden)");
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), auraLabel, IconType.Sparkle, graphics.RenderAurasAndGlow, false, UITheme.AccentViolet))
                graphics.RenderAurasAndGlow = !graphics.RenderAurasAndGlow;
            fxY += fxH + fxGap;

            string oceanLabel = graphics.RenderOceanStimuli ? Evolution.Localization.Loc.T("[ON] Vórtices e Ondas Térmicas de Fundo", "[ON] Background Thermal Vortices & Waves") : Evolution.Localization.Loc.T("[OFF] Vórtices Térmicos (Desativados)", "[OFF] Thermal Vortices (Disabled)");
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), oceanLabel, IconType.Reset, graphics.RenderOceanStimuli, false, UITheme.AccentCyan))
                graphics.RenderOceanStimuli = !graphics.RenderOceanStimuli;
            fxY += fxH + fxGap;

            string foodLabel = graphics.RenderFoodPulsing ? Evolution.Localization.Loc.T("[ON] Pulsação Orgânica de Fitoplâncton", "[ON] Organic Phytoplankton Pulsing") : Evolution.Localization.Loc.T("[OFF] Pulsação de Alimento (Desativada)", "[OFF] Food Pulsing (Disabled)");
            if (UIButton.Draw(new Rectangle(leftCol + 12, fxY, contentWidth - 24, fxH), foodLabel, IconType.Food, graphics.RenderFoodPulsing, false, UITheme.AccentGreen))
                graphics.RenderFoodPulsing = !graphics.RenderFoodPulsing;

            // Moves past the card plus a 12-pixel gap, so the next row starts below it.
            currentY += togglesCardH + 12;

            // FPS Cap Selection
            UITheme.DrawText(Evolution.Localization.Loc.T("TAXA DE QUADROS ALVO (FPS):", "TARGET FRAME RATE (FPS):"), leftCol, currentY + 4, UITheme.FontSizeSmall, UITheme.AccentGold);
            // Highlight is by exact match with graphics.TargetFPS, so a target not in this list
            // leaves no button active.
            int[] fpsOptions = { 30, 60, 120, 144, 240 };
            int fpsBtnX = leftCol + 240;
            foreach (int f in fpsOptions)
            {
                bool active = graphics.TargetFPS == f;
                if (UIButton.Draw(new Rectangle(fpsBtnX, currentY, (SimulationConfig.IsAndroidRuntime ? 56 : 48), (SimulationConfig.IsAndroidRuntime ? 36 : 24)), $"{f}", IconType.None, active, false, UITheme.AccentCyan, Evolution.Localization.Loc.T($"Fixar taxa de quadros em {f} FPS", $"Cap framerate at {f} FPS")))
                {
                    graphics.TargetFPS = f;
                    // Stores the choice and applies it to raylib right away, so the cap changes
                    // without a restart.
                    Raylib.SetTargetFPS(f);
                }
                fpsBtnX += (SimulationConfig.IsAndroidRuntime ? 64 : 54);
            }

            // Fullscreen Toggle
            if (Evolution.Config.Platform.PlatformProfile.Current.SupportsWindowToggling)
            {
                // Treated as fullscreen if either the stored flag or the platform's own query says
                // so, so the label stays right after a switch made outside these settings.
                bool isFs = graphics.IsFullscreen || Evolution.Config.Platform.PlatformProfile.Current.QueryFullscreenState();
                string fsLabel = isFs ? Evolution.Localization.Loc.T("Janela (F11)", "Windowed (F11)") : Evolution.Localization.Loc.T("Tela Cheia (F11)", "Fullscreen (F11)");
                // Right-aligned on the same row as the FPS buttons. Its label names the mode a
                // click would switch to, not the current mode.
                if (UIButton.Draw(new Rectangle(leftCol + contentWidth - (SimulationConfig.IsAndroidRuntime ? 150 : 130), currentY, (SimulationConfig.IsAndroidRuntime ? 150 : 130), (SimulationConfig.IsAndroidRuntime ? 36 : 24)), fsLabel, IconType.Fullscreen, isFs, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Alternar modo tela cheia [F11]", "Toggle fullscreen mode [F11]")))
                {
                    graphics.ToggleFullscreen();
                }
            }

            // Moves past the FPS row, so the shared rows below start under this tab's content.
            currentY += SimulationConfig.IsAndroidRuntime ? 54 : 36;
        }
        else if (_activeTab == 1)
        {
            // ==========================================
            // TAB 1: SOM & MÚSICA
            // ==========================================
            int audioH = SimulationConfig.IsAndroidRuntime ? 460 : 320;
            Rectangle audioPanel = new Rectangle(leftCol, currentY, contentWidth, audioH);
            Raylib.DrawRectangleRounded(audioPanel, 0.05f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(audioPanel, 0.05f, 6, 1, UITheme.BorderSubtle);

            int audioY = currentY + (SimulationConfig.IsAndroidRuntime ? 16 : 12);

            // Master Audio Toggle
            string muteLabel = config.EnableAudio ? Evolution.Localization.Loc.T("[ON] Dispositivo de Áudio Ativado", "[ON] Audio Device Enabled") : Evolution.Localization.Loc.T("[OFF] Todos os Sons Desativados (Mudo Geral)", "[OFF] All Sounds Disabled (Muted)");
            Color muteAccent = config.EnableAudio ? UITheme.AccentGreen : UITheme.AccentCrimson;
            if (UIButton.Draw(new Rectangle(leftCol + 14, audioY, contentWidth - 28, (SimulationConfig.IsAndroidRuntime ? 40 : 28)), muteLabel, IconType.Sound, config.EnableAudio, false, muteAccent, Evolution.Localization.Loc.T("Ligar ou desligar globalmente a saída de áudio", "Toggle audio output globally")))
            {
                // Only flips the config flag. The volume values below are left as they are, so
                // unmuting restores the previous levels.
                config.EnableAudio = !config.EnableAudio;
            }
            audioY += SimulationConfig.IsAndroidRuntime ? 58 : 40;

            // Master Volume
            double master = config.MasterVolume;
            // Each slider call advances audioY by 48 pixels (18 for the label row, 30 for the
            // control row), which stacks the three sliders.
            DrawAudioSlider(Evolution.Localization.Loc.T("VOLUME GERAL (MASTER):", "MASTER VOLUME:"), ref master, leftCol + 14, ref audioY, contentWidth - 28, UITheme.AccentGold);
            config.MasterVolume = master;

            // Music Volume
            double music = config.MusicVolume;
            DrawAudioSlider(Evolution.Localization.Loc.T("VOLUME DA MÚSICA (TRILHA AMBIENTE):", "MUSIC VOLUME (AMBIENT TRACK):"), ref music, leftCol + 14, ref audioY, contentWidth - 28, UITheme.AccentCyan);
            config.MusicVolume = music;

            // SFX Volume
            double sfx = config.SfxVolume;
            DrawAudioSlider(Evolution.Localization.Loc.T("EFEITOS SONOROS (MORDIDAS, GERAÇÃO, DISRUPÇÃO):", "SOUND EFFECTS (BITES, GENERATION, DISRUPTION):"), ref sfx, leftCol + 14, ref audioY, contentWidth - 28, UITheme.AccentGreen);
            config.SfxVolume = sfx;

            // Shows the current track name on the row below the sliders. The test button sits
            // right-aligned on the same row.
            UITheme.DrawText(Evolution.Localization.Loc.T($"Trilha Atual: {AudioManager.CurrentTrack} (Streaming Ativo)", $"Current Track: {AudioManager.CurrentTrack} (Streaming Active)"), leftCol + 14, audioY + 6, UITheme.FontSizeSmall, UITheme.TextSecondary);
            if (UIButton.Draw(new Rectangle(leftCol + contentWidth - 170, audioY, 156, (SimulationConfig.IsAndroidRuntime ? 36 : 26)), Evolution.Localization.Loc.T("Testar Efeito SFX", "Test SFX Effect"), IconType.Sound, false, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Tocar som para verificar o nível de volume", "Play sound to verify volume level")))
            {
                // Plays a sample effect through the current config, so it can be used to hear the
                // chosen levels.
                AudioManager.Play(SoundEffectType.CourtshipStart, config);
            }
            currentY += audioH + 10;
        }
        else
        {
            // ==========================================
            // TAB 2: CONTROLES & ENTRADA
            // ==========================================
            int inputH = SimulationConfig.IsAndroidRuntime ? 450 : 320;
            Rectangle inputPanel = new Rectangle(leftCol, currentY, contentWidth, inputH);
            Raylib.DrawRectangleRounded(inputPanel, 0.05f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(inputPanel, 0.05f, 6, 1, UITheme.BorderSubtle);

            int inY = currentY + (SimulationConfig.IsAndroidRuntime ? 16 : 12);

            // Show detected device
            string devStatus = InputState.DetectedInputMode == InputMode.Gamepad ? Evolution.Localization.Loc.T("DISPOSITIVO DETECTADO: CONTROLE XBOX / GAMEPAD (XInput Ativo)", "DETECTED DEVICE: XBOX CONTROLLER / GAMEPAD (XInput Active)") :
                               InputState.DetectedInputMode == InputMode.Touch ? Evolution.Localization.Loc.T("DISPOSITIVO DETECTADO: TOUCHSCREEN (Toque Direto)", "DETECTED DEVICE: TOUCHSCREEN (Direct Touch)") :
                               Evolution.Localization.Loc.T("DISPOSITIVO DETECTADO: TECLADO & MOUSE (Padrão Desktop)", "DETECTED DEVICE: KEYBOARD & MOUSE (Desktop Default)");
            Color devAccent = InputState.DetectedInputMode == InputMode.Gamepad ? UITheme.AccentGold :
                              InputState.DetectedInputMode == InputMode.Touch ? UITheme.AccentCyan : UITheme.AccentGreen;
            IconType devIcon = InputState.DetectedInputMode == InputMode.Gamepad ? IconType.Gamepad :
                               InputState.DetectedInputMode == InputMode.Touch ? IconType.Touch : IconType.Eye;

            IconSystem.DrawIcon(devIcon, new System.Numerics.Vector2(leftCol + 26, inY + 10), (SimulationConfig.IsAndroidRuntime ? UITheme.IconSizeMedium : 16), devAccent, SimulationConfig.IsAndroidRuntime ? 3f : 2f);
            UITheme.DrawText(devStatus, (leftCol + 42), inY + (SimulationConfig.IsAndroidRuntime ? 8 : 4), UITheme.FontSizeSmall, devAccent);
            inY += SimulationConfig.IsAndroidRuntime ? 38 : 32;

            UITheme.DrawText(Evolution.Localization.Loc.T("MODO DE ENTRADA (OVERRIDE MANUAL):", "INPUT MODE (MANUAL OVERRIDE):"), leftCol + 14, inY, UITheme.FontSizeSmall, UITheme.TextPrimary);
            inY += SimulationConfig.IsAndroidRuntime ? 24 : 20;

            // Four buttons with three 8-pixel gaps and 14-pixel side margins take 44 pixels. For a
            // 692-pixel content width each button is (692 − 44) / 4 = 162.
            int inBtnW = ((contentWidth - 44) / 4);
            int inBtnH = SimulationConfig.IsAndroidRuntime ? 36 : 26;

            // The mode buttons set InputState.OverrideMode to a fixed value, and the one matching
            // the current override is highlighted.
            bool isAuto = InputState.OverrideMode == InputOverrideMode.Auto;
            if (UIButton.Draw(new Rectangle(leftCol + 14, inY, inBtnW, inBtnH), Evolution.Localization.Loc.T("Automático", "Automatic"), IconType.None, isAuto, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Detectar automaticamente o último dispositivo ativo", "Automatically detect last active device")))
            {
                InputState.OverrideMode = InputOverrideMode.Auto;
            }
            if (UIButton.Draw(new Rectangle(leftCol + 14 + (inBtnW + 8), inY, inBtnW, inBtnH), Evolution.Localization.Loc.T("Teclado/Mouse", "Keyboard/Mouse"), IconType.None, InputState.OverrideMode == InputOverrideMode.ForceKeyboardMouse, false, UITheme.AccentGreen, Evolution.Localization.Loc.T("Forçar uso de Teclado e Mouse", "Force Keyboard and Mouse usage")))
            {
                InputState.OverrideMode = InputOverrideMode.ForceKeyboardMouse;
            }
            if (UIButton.Draw(new Rectangle(leftCol + 14 + (inBtnW + 8) * 2, inY, inBtnW, inBtnH), Evolution.Localization.Loc.T("Controle Xbox", "Xbox Controller"), IconType.Gamepad, InputState.OverrideMode == InputOverrideMode.ForceGamepad, false, UITheme.AccentViolet, Evolution.Localization.Loc.T("Forçar uso de Gamepad", "Force Gamepad usage")))
            {
                InputState.OverrideMode = InputOverrideMode.ForceGamepad;
            }
            if (UIButton.Draw(new Rectangle(leftCol + 14 + (inBtnW + 8) * 3, inY, inBtnW, inBtnH), Evolution.Localization.Loc.T("Touchscreen", "Touchscreen"), IconType.Touch, InputState.OverrideMode == InputOverrideMode.ForceTouch, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Forçar uso de Touchscreen", "Force Touchscreen usage")))
            {
                InputState.OverrideMode = InputOverrideMode.ForceTouch;
            }
            inY += SimulationConfig.IsAndroidRuntime ? 48 : 38;

            UITheme.DrawText(Evolution.Localization.Loc.T("OPÇÕES DE TELA E ACESSIBILIDADE:", "DISPLAY & ACCESSIBILITY OPTIONS:"), leftCol + 14, inY, UITheme.FontSizeSmall, UITheme.TextPrimary);
            inY += SimulationConfig.IsAndroidRuntime ? 24 : 20;

            string touchOverlayLbl = InputState.ShowTouchOverlay ? Evolution.Localization.Loc.T("[ON] Exibir Botões de Atalho Tátil na Tela", "[ON] Show Touch Shortcut Buttons on Screen") : Evolution.Localization.Loc.T("[OFF] Botões de Atalho Tátil (Automático / Ocultos)", "[OFF] Touch Shortcut Buttons (Auto / Hidden)");
            if (UIButton.Draw(new Rectangle(leftCol + 14, inY, contentWidth - 28, (SimulationConfig.IsAndroidRuntime ? 36 : 26)), touchOverlayLbl, IconType.Touch, InputState.ShowTouchOverlay, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Exibir barra de botões virtuais de pausa, velocidade e reset na tela", "Show virtual pause, speed, and reset buttons on screen")))
            {
                InputState.ShowTouchOverlay = !InputState.ShowTouchOverlay;
            }
            inY += SimulationConfig.IsAndroidRuntime ? 44 : 32;

            string gglyLbl = InputState.ShowGamepadGlyphs ? Evolution.Localization.Loc.T("[ON] Exibir Glifos de Botões Xbox (A, B, X, Y) na Tela", "[ON] Show Xbox Button Glyphs (A, B, X, Y) on Screen") : Evolution.Localization.Loc.T("[OFF] Glifos de Botões Xbox (Ocultos)", "[OFF] Xbox Button Glyphs (Hidden)");
            if (UIButton.Draw(new Rectangle(leftCol + 14, inY, contentWidth - 28, (SimulationConfig.IsAndroidRuntime ? 36 : 26)), gglyLbl, IconType.Gamepad, InputState.ShowGamepadGlyphs, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Exibir barra de atalhos e botões de controle na parte inferior", "Show bottom shortcuts bar and controller button glyphs")))
            {
                InputState.ShowGamepadGlyphs = !InputState.ShowGamepadGlyphs;
            }
            inY += SimulationConfig.IsAndroidRuntime ? 48 : 38;

            // On desktop the help line uses a 10-point font so the long text fits one row.
            UITheme.DrawText(Evolution.Localization.Loc.T("Xbox: Stick E (Navegar) | Stick D/Triggers (Zoom) | A (Confirmar) | B (Voltar) | LB/RB (Velocidade)", "Xbox: L-Stick (Pan) | R-Stick/Triggers (Zoom) | A (Confirm) | B (Back) | LB/RB (Speed)"), leftCol + 14, inY + 6, SimulationConfig.IsAndroidRuntime ? UITheme.FontSizeSmall : 10, UITheme.TextSecondary);

            currentY += inputH + 10;
        }

        // Creator links row
        int socialBtnW = (contentWidth - 16) / 3;
        int socialBtnH = SimulationConfig.IsAndroidRuntime ? 40 : 30;

        if (UIButton.Draw(new Rectangle(leftCol, currentY, socialBtnW, socialBtnH), "Patreon", IconType.Sparkle, false, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Apoiar o desenvolvimento no Patreon", "Support development on Patreon")))
        {
            // Hands the address to the platform layer to open outside the app.
            PlatformInput.OpenURL("https://patreon.example/samplestudio");
        }
        if (UIButton.Draw(new Rectangle(leftCol + socialBtnW + 8, currentY, socialBtnW, socialBtnH), "Apoia.se", IconType.Sparkle, false, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Apoiar o projeto no Apoia.se", "Support the project on Apoia.se")))
        {
            PlatformInput.OpenURL("https://apoia.example/samplestudio");
        }
        if (UIButton.Draw(new Rectangle(leftCol + (socialBtnW + 8) * 2, currentY, socialBtnW, socialBtnH), Evolution.Localization.Loc.T("Site oficial", "Official website"), IconType.Info, false, false, UITheme.AccentCyan, Evolution.Localization.Loc.T("Acessar o site oficial do Sample Studio", "Visit the official Sample Studio website")))
        {
            PlatformInput.OpenURL("https://samplestudio.example");
        }
        currentY += socialBtnH + 8;

        // Credits & Lineage Button (centered, 50% width)
        int crButtonWidth = (int)(contentWidth * 0.5f);
        int crButtonHeight = (SimulationConfig.IsAndroidRuntime ? 36 : 28);
        int crX = leftCol + (contentWidth - crButtonWidth) / 2;
        if (UIButton.Draw(new Rectangle(crX, currentY, crButtonWidth, crButtonHeight), Evolution.Localization.Loc.T("Registro Fóssil", "Fossil Record"), IconType.Dna, false, false, UITheme.AccentGold, Evolution.Localization.Loc.T("Créditos", "Credits")))
        {
            // The credits box is rendered at the end of this same Render call. The menu's buttons
            // are blocked from the next frame on.
            CreditsModal.IsVisible = true;
        }
        currentY += crButtonHeight + 10;

        // Resume & Reset Action Buttons
        int actionButtonWidth = (contentWidth - 16) / 2;
        int actionButtonHeight = SimulationConfig.IsAndroidRuntime ? 48 : 36;
        if (UIButton.Draw(new Rectangle(leftCol, currentY, actionButtonWidth, actionButtonHeight), Evolution.Localization.Loc.T("CONTINUAR SIMULAÇÃO [ESC]", "RESUME SIMULATION [ESC]"), IconType.Play, false, false, UITheme.AccentGreen, Evolution.Localization.Loc.T("Despausar simulação e voltar ao oceano", "Unpause simulation and return to ocean")))
        {
            // Resuming hides the menu and unpauses together. No return follows, so the remaining
            // buttons are still drawn this frame and the menu disappears on the next one.
            IsVisible = false;
            eco.IsPaused = false;
        }

        if (UIButton.Draw(new Rectangle(leftCol + actionButtonWidth + 16, currentY, actionButtonWidth, actionButtonHeight), Evolution.Localization.Loc.T("REINICIAR POPULAÇÃO", "RESET POPULATION"), IconType.Reset, false, false, UITheme.AccentCrimson, Evolution.Localization.Loc.T("Reiniciar todos os espécimes e relógio evolutivo", "Reset all specimens and evolutionary clock")))
        {
            // The population is reset first, then the menu closes and the simulation resumes, so
            // the fresh population starts running at once.
            eco.ResetPopulation();
            IsVisible = false;
            eco.IsPaused = false;
        }

        // Cleared before the credits box is drawn, so buttons drawn after this point, including
        // any in that box, are not left blocked.
        UIButton.InputBlocked = false;
        if (CreditsModal.IsVisible)
        {
            // Drawn last, so it appears above the menu panel.
            CreditsModal.Render();
        }
    }

    /// <summary>
    /// Draws a labelled volume control for a value between 0 and 1. It has a minus button, a
    /// clickable track, a plus button and 0/50/100% presets, and changes the value through ref. It
    /// advances y by 48 pixels in total.
    /// </summary>
    private static void DrawAudioSlider(string label, ref double volume, int x, ref int y, int width, Color accent)
    {
        UITheme.DrawText(label, x, y, UITheme.FontSizeSmall, UITheme.TextSecondary);
        // Rounds to a whole percent for display. For example, 0.73 shows as 73%.
        int pct = (int)Math.Round(volume * 100);
        UITheme.DrawText($"{pct}%", x + width - 42, y, UITheme.FontSizeSmall, accent);

        y += 18;
        // Minus button
        if (UIButton.Draw(new Rectangle(x, y, 26, 22), "-", IconType.None, false, false, accent, Evolution.Localization.Loc.T("Reduzir 10%", "Decrease 10%")))
        {
            // Steps down by 0.1 and snaps to the nearest tenth, clamped to 0–1. For example, 0.73
            // becomes 0.63, then 6.3, rounded to 6, giving 0.6.
            volume = Math.Clamp(Math.Round((volume - 0.1) * 10.0) / 10.0, 0.0, 1.0);
        }

        // Slider track
        int trackX = x + 32;
        // The 175 pixels outside the track cover the controls: 32 before the track, 6 to the plus
        // button, 32 to the presets and 104 for the three presets. That is 174 in all, so the row
        // fits inside width.
        int trackW = width - 175;
        int trackH = 22;
        Rectangle sliderTrack = new Rectangle(trackX, y, trackW, trackH);
        Raylib.DrawRectangleRounded(sliderTrack, 0.2f, 4, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(sliderTrack, 0.2f, 4, 1f, UITheme.BorderSubtle);

        // The clamp keeps the fill inside the track even if a stored volume is out of range.
        int fillW = (int)(trackW * Math.Clamp(volume, 0.0, 1.0));
        if (fillW > 0)
        {
            // Inset 2 pixels on each side, with a minimum width of 4, so a small nonzero volume
            // still shows a visible sliver.
            Raylib.DrawRectangleRounded(new Rectangle(trackX + 2, y + 2, Math.Max(4, fillW - 4), trackH - 4), 0.2f, 4, UITheme.ColorAlpha(accent, 0.8f));
        }

        // Clicking inside track to set volume
        if (Raylib.CheckCollisionPointRec(InputState.PointerPosition, sliderTrack) && InputState.IsPrimaryDown && !UIButton.InputBlocked)
        {
            float relativeX = InputState.PointerPosition.X - trackX;
            // Snaps to 5% steps. With a 489-pixel track, a pointer at 245 pixels gives 0.501,
            // times 20 is 10.02, rounded to 10, giving 0.5.
            volume = Math.Clamp(Math.Round((relativeX / trackW) * 20.0) / 20.0, 0.0, 1.0);
        }

        // Plus button
        int plusX = trackX + trackW + 6;
        if (UIButton.Draw(new Rectangle(plusX, y, 26, 22), "+", IconType.None, false, false, accent, Evolution.Localization.Loc.T("Aumentar 10%", "Increase 10%")))
        {
            // Steps up by 0.1 and snaps to the nearest tenth, clamped to 0–1, mirroring the minus
            // button.
            volume = Math.Clamp(Math.Round((volume + 0.1) * 10.0) / 10.0, 0.0, 1.0);
        }

        // Preset buttons
        int presetX = plusX + 32;
        double[] options = { 0.0, 0.5, 1.0 };
        string[] labels = { "0%", "50%", "100%" };
        for (int i = 0; i < options.Length; i++)
        {
            double opt = options[i];
            // Within 0.04 counts as the preset. A value of 0.45 or 0.55 is 0.05 away, so it does
            // not highlight 50%.
            bool active = Math.Abs(volume - opt) < 0.04;
            if (UIButton.Draw(new Rectangle(presetX, y, 32, 22), labels[i], IconType.None, active, false, accent))
            {
                volume = opt;
            }
            presetX += 36;
        }

        // Moves y below the control row, so the caller's next slider starts beneath this one.
        y += 30;
    }

    /// <summary>
    /// Runs the shortcuts whether or not the menu is visible, so speed keys and F11 work during
    /// play too. While credits are open, only the credits box gets input.
    /// </summary>
    public void HandleInput(EcosystemManager eco, GraphicsSettings graphics, ref int stepsPerFrame)
    {
        if (CreditsModal.IsVisible)
        {
            CreditsModal.HandleInput();
            // Returning here stops Escape or the gamepad cancel from also closing the pause menu
            // underneath.
            return;
        }

        if (Raylib.IsKeyPressed(KeyboardKey.Escape) || InputState.GamepadCancel || InputState.GamepadPause)
        {
            // The pause flag follows visibility: opening pauses the simulation and closing resumes
            // it.
            IsVisible = !IsVisible;
            eco.IsPaused = IsVisible;
        }
        if (Raylib.IsKeyPressed(KeyboardKey.F11))
        {
            graphics.ToggleFullscreen();
        }
        // Keys One to Five map to 1, 2, 4, 8 and 16 steps. The 20× speed is reachable only by
        // button or gamepad.
        if (Raylib.IsKeyPressed(KeyboardKey.One))
        {
            stepsPerFrame = 1;
        }
        if (Raylib.IsKeyPressed(KeyboardKey.Two))
        {
            stepsPerFrame = 2;
        }
        if (Raylib.IsKeyPressed(KeyboardKey.Three))
        {
            stepsPerFrame = 4;
        }
        if (Raylib.IsKeyPressed(KeyboardKey.Four))
        {
            stepsPerFrame = 8;
        }
        if (Raylib.IsKeyPressed(KeyboardKey.Five))
        {
            stepsPerFrame = 16;
        }
        if (InputState.GamepadSpeedUp)
        {
            // Climbs the ladder 1, 2, 4, 8, 16, 20, capped by the physics maximum. A value off the
            // ladder, such as 3, steps by one to 4. A value above 20 also steps by one and stops
            // at the cap.
            stepsPerFrame = Math.Min(Evolution.Physics2D.PhysicsTimeStepManager.MaxSubStepsPerFrame, stepsPerFrame switch
            {
                1 => 2,
                2 => 4,
                4 => 8,
                8 => 16,
                16 => 20,
                _ => stepsPerFrame + 1,
            });
        }
        if (InputState.GamepadSpeedDown)
        {
            // Descends the same ladder with a floor of 1. A value off the ladder steps down by
            // one, so 12 becomes 11 and 3 becomes 2.
            stepsPerFrame = Math.Max(1, stepsPerFrame switch
            {
                20 => 16,
                16 => 8,
                8 => 4,
                4 => 2,
                2 => 1,
                _ => stepsPerFrame - 1,
            });
        }
    }
}
