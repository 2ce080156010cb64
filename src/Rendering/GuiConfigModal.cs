/*
 * Draws a centered modal for tuning player and native spawn quotas, epoch length and mode,
 * plankton count and Poisson spacing, and reacts to its immediate-mode buttons inside Render.
 * HandleInput hit-tests the same rectangles against the current click or tap and applies the same
 * changes. Render keeps visibility state across frames, so an outside click can close the panel,
 * but only after a short grace period that starts when it becomes visible. Both methods rebuild
 * the layout from screen size every call, so any change to positions in one has to be copied into
 * the other for their hit areas to match.
 */
using System;
using System.Numerics;
using Raylib_cs;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Localization;

namespace Evolution.Rendering;

public sealed class GuiConfigModal {
    public bool IsVisible { get; set; }
    /// <summary>
    /// Visibility as seen on the previous Render call, used to detect the frame the modal opens.
    /// </summary>
    private bool _prevVisible;
    /// <summary>
    /// Render calls left during which outside clicks are ignored, so a press arriving in the same
    /// frames as opening is not read as a dismiss.
    /// </summary>
    private int _justOpenedFrames = 0;

    public void Render(EcosystemManager eco, SimulationConfig config) {
        // Resetting both fields while hidden re-arms the grace period for the next opening.
        if (!IsVisible) {
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }
        // Hidden-to-visible transition: start a 4-frame grace period.
        if (!_prevVisible) {
            _prevVisible = true;
            _justOpenedFrames = 4;
        }

        int sw = Raylib.GetScreenWidth();
        int sh = Raylib.GetScreenHeight();

        // Capped at 820x620, with a 20 px total margin on Android and 40 px elsewhere; e.g. a
        // 800x600 desktop screen gives w = 760, h = 560, x = 20, y = 20.
        int w = Math.Min(820, sw - (OperatingSystem.IsAndroid() ? 20 : 40));
        int h = Math.Min(620, sh - (OperatingSystem.IsAndroid() ? 20 : 40));
        int x = (sw - w) / 2;
        int y = (sh - h) / 2;

        Raylib.DrawRectangle(0, 0, sw, sh, UITheme.BgBackdrop);

        Rectangle rect = new(x, y, w, h);
        Vector2 mousePos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
        // Touch counts a tap anywhere outside the panel; mouse counts a left press outside it in
        // this frame.
        bool clickedOutside = InputState.EffectiveInputMode == InputMode.Touch
            ? InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, rect)
            : Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mousePos, rect);

        // The countdown only advances while visible, and outside clicks during it are ignored.
        if (_justOpenedFrames > 0) {
            _justOpenedFrames--;
        } else if (clickedOutside) {
            // Returning here skips drawing the panel for this frame.
            IsVisible = false;
            return;
        }

        Raylib.DrawRectangleRounded(rect, 0.04f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(rect, 0.04f, 8, 1.5f, UITheme.BorderCyan);

        // Header strip is 48 px tall; sections start 10 px below it at y + 58.
        Rectangle headerRect = new(x, y, w, 48);
        Raylib.DrawRectangleRounded(headerRect, 0.04f, 8, UITheme.BgPanelAlt);

        IconSystem.DrawIcon(IconType.Config, new Vector2(x + 28, y + 24), UITheme.IconSizeMedium, UITheme.AccentGold, 2f);
        UITheme.DrawText(Loc.T("CONFIGURAÇÃO DO ECOSSISTEMA & SPAWN DESACOPLADO", "ECOSYSTEM CONFIG & DECOUPLED SPAWN"), x + 46, y + 17, UITheme.FontSizeMedium, UITheme.AccentGold);

        // --- SECTION 1: PLAYER CREATURES ---
        int px = x + 20;
        // Sections stack with 12 px gaps: section 1 spans y+58 to y+168, section 2 y+180 to y+300,
        // section 3 y+312 to y+477, and the bottom button row sits at y + h - 46 (y+574 when h is
        // 620).
        int py = y + 58;
        int sectW = w - 40;
        int sectH1 = 110;

        Rectangle sect1 = new(px, py, sectW, sectH1);
        Raylib.DrawRectangleRounded(sect1, 0.05f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(sect1, 0.05f, 6, 1.2f, UITheme.AccentGold);

        IconSystem.DrawIcon(IconType.Dna, new Vector2(px + 22, py + 18), UITheme.IconSizeMedium, UITheme.AccentGold, 2f);
        UITheme.DrawText(Loc.T($"CRIATURAS DO JOGADOR (Modelo: '{eco.ActiveTemplate.Name}')", $"PLAYER CREATURES (Model: '{eco.ActiveTemplate.Name}')"), px + 38, py + 11, UITheme.FontSizeRegular, UITheme.AccentGold);
        UITheme.DrawText(Loc.T($"Cota a Spawnar: {config.PlayerCreaturesToSpawn} seres  |  Vivos no mar: {eco.PlayerCreaturesCount}", $"Spawn Quota: {config.PlayerCreaturesToSpawn} beings  |  Alive in sea: {eco.PlayerCreaturesCount}"), px + 38, py + 30, UITheme.FontSizeSmall, UITheme.TextSecondary);

        // Control row sits 54 px below the section top, under the two text lines.
        int cy = py + 54;
        // Buttons
        if (UIButton.Draw(new Rectangle(px + 14, cy, 42, 28), "", IconType.Minus, false, false, null, Loc.T("Diminuir -5", "Decrease -5"))) config.PlayerCreaturesToSpawn = Math.Max(0, config.PlayerCreaturesToSpawn - 5);
        // Steps of 5 clamped to 0..150; at 150, pressing + stays at 150, and at 0, pressing −
        // stays at 0.
        if (UIButton.Draw(new Rectangle(px + 60, cy, 42, 28), "", IconType.Plus, false, false, null, Loc.T("Aumentar +5", "Increase +5"))) config.PlayerCreaturesToSpawn = Math.Min(150, config.PlayerCreaturesToSpawn + 5);

        // Preset buttons are 38 px wide on a 42 px pitch from px+114, so seven of them end at
        // px+404.
        int qx = px + 114;
        int[] pQuotas = [0, 10, 20, 30, 50, 80, 100];
        foreach (int q in pQuotas) {
            // Highlighted only on an exact match, so a quota reached by +/- that is not in the
            // list lights no preset.
            bool activeQ = config.PlayerCreaturesToSpawn == q;
            if (UIButton.Draw(new Rectangle(qx, cy, 38, 28), $"{q}", IconType.None, activeQ, false, UITheme.AccentGold)) config.PlayerCreaturesToSpawn = q;
            qx += 42;
        }

        // Right-aligned, ending 13 px inside the section edge; spawns 5 at once regardless of the
        // quota.
        if (UIButton.Draw(new Rectangle(px + sectW - 175, cy, 162, 28), Loc.T("Injetar +5 Agora", "Inject +5 Now"), IconType.Plus, false, false, UITheme.AccentGold)) {
            eco.SpawnPlayerCreatures(5);
        }

        // --- SECTION 2: NATIVE CREATURES ---
        py += sectH1 + 12;
        // Native section is 10 px taller than the player one because of the extra species line, so
        // its control row sits at +68.
        int sectH2 = 120;
        Rectangle sect2 = new(px, py, sectW, sectH2);
        Raylib.DrawRectangleRounded(sect2, 0.05f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(sect2, 0.05f, 6, 1.2f, UITheme.AccentCyan);

        IconSystem.DrawIcon(IconType.Model, new Vector2(px + 22, py + 18), UITheme.IconSizeMedium, UITheme.AccentCyan, 2f);
        UITheme.DrawText(Loc.T("FAUNA NATIVA PRÉ-EXISTENTE (Ecossistema Autônomo)", "PRE-EXISTING NATIVE FAUNA (Autonomous Ecosystem)"), px + 38, py + 11, UITheme.FontSizeRegular, UITheme.AccentCyan);
        UITheme.DrawText(Loc.T("Espécies: Peixe, Serpente, Manta, Medusa, Enguia, Trilobita, Lula + Customizados", "Species: Fish, Snake, Manta, Jellyfish, Eel, Trilobite, Squid + Custom"), px + 38, py + 29, UITheme.FontSizeSmall, UITheme.TextMuted);
        UITheme.DrawText(Loc.T($"Cota a Spawnar: {config.NativeCreaturesToSpawn} seres  |  Vivos no mar: {eco.NativeCreaturesCount}", $"Spawn Quota: {config.NativeCreaturesToSpawn} beings  |  Alive in sea: {eco.NativeCreaturesCount}"), px + 38, py + 46, UITheme.FontSizeSmall, UITheme.TextSecondary);

        cy = py + 68;
        if (UIButton.Draw(new Rectangle(px + 14, cy, 42, 28), "", IconType.Minus, false, false, null, Loc.T("Diminuir -5", "Decrease -5"))) config.NativeCreaturesToSpawn = Math.Max(0, config.NativeCreaturesToSpawn - 5);
        // Native quota uses the same 5-step, but its upper clamp is 180 instead of 150.
        if (UIButton.Draw(new Rectangle(px + 60, cy, 42, 28), "", IconType.Plus, false, false, null, Loc.T("Aumentar +5", "Increase +5"))) config.NativeCreaturesToSpawn = Math.Min(180, config.NativeCreaturesToSpawn + 5);

        qx = px + 114;
        int[] nQuotas = [0, 20, 40, 50, 80, 100, 120];
        foreach (int q in nQuotas) {
            bool activeQ = config.NativeCreaturesToSpawn == q;
            if (UIButton.Draw(new Rectangle(qx, cy, 38, 28), $"{q}", IconType.None, activeQ, false, UITheme.AccentCyan)) config.NativeCreaturesToSpawn = q;
            qx += 42;
        }

        // Spawns 10 natives immediately, independent of the native quota.
        if (UIButton.Draw(new Rectangle(px + sectW - 175, cy, 162, 28), Loc.T("Injetar +10 Nativos", "Inject +10 Natives"), IconType.Plus, false, false, UITheme.AccentGreen)) {
            eco.SpawnNativeCreatures(10);
        }

        // --- SECTION 3: GLOBAL SETTINGS & LIFECYCLE ---
        py += sectH2 + 12;
        // Holds read-outs, epoch controls, and the plankton and Poisson rows.
        int sectH3 = 165;
        Rectangle sect3 = new(px, py, sectW, sectH3);
        Raylib.DrawRectangleRounded(sect3, 0.05f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(sect3, 0.05f, 6, 1.0f, UITheme.BorderSubtle);

        UITheme.DrawText(Loc.T("BALANÇO POPULACIONAL & PARÂMETROS DO OCEANO", "POPULATION BALANCE & OCEAN PARAMETERS"), px + 16, py + 12, UITheme.FontSizeRegular, UITheme.AccentGold);
        // Compares the configured target with the live counts on the next line, so the gap between
        // quota and alive population is visible.
        UITheme.DrawText(Loc.T($"• Total Alvo de Spawn: {config.TotalTargetPopulation} seres (Jogador: {config.PlayerCreaturesToSpawn} + Nativos: {config.NativeCreaturesToSpawn})", $"• Total Target Spawn: {config.TotalTargetPopulation} beings (Player: {config.PlayerCreaturesToSpawn} + Native: {config.NativeCreaturesToSpawn})"), px + 16, py + 32, UITheme.FontSizeSmall, UITheme.AccentGreen);
        UITheme.DrawText(Loc.T($"• População Viva Agora: {eco.AliveCount()} seres (Jogador: {eco.PlayerCreaturesCount} + Nativos: {eco.NativeCreaturesCount})", $"• Current Living Pop.: {eco.AliveCount()} beings (Player: {eco.PlayerCreaturesCount} + Native: {eco.NativeCreaturesCount})"), px + 16, py + 50, UITheme.FontSizeSmall, UITheme.TextSecondary);

        int ey = py + 74;
        UITheme.DrawText(Loc.T($"Duração da Época: {eco.PhaseManager.EpochDurationSeconds:F0}s", $"Epoch Duration: {eco.PhaseManager.EpochDurationSeconds:F0}s"), px + 16, ey + 5, UITheme.FontSizeSmall, UITheme.AccentCyan);
        // AdjustDuration takes a signed delta in seconds, not an absolute value.
        if (UIButton.Draw(new Rectangle(px + 175, ey, 36, 24), "-5s")) eco.PhaseManager.AdjustDuration(-5.0);
        if (UIButton.Draw(new Rectangle(px + 215, ey, 36, 24), "+5s")) eco.PhaseManager.AdjustDuration(5.0);

        int[] psDur = [15, 30, 60, 90, 120];
        int durx = px + 258;
        foreach (int d in psDur) {
            // The duration is a double, so a preset counts as active when within 0.1 s of it.
            bool ad = Math.Abs(eco.PhaseManager.EpochDurationSeconds - d) < 0.1;
            if (UIButton.Draw(new Rectangle(durx, ey, 36, 24), $"{d}s", IconType.None, ad)) {
                // A preset is requested as the difference from the current value; e.g. current 47
                // s and preset 60 s passes +13.
                eco.PhaseManager.AdjustDuration(d - eco.PhaseManager.EpochDurationSeconds);
            }
            durx += 40;
        }

        // Label, icon and color all follow the current mode, and a click toggles it.
        string modeLabel = eco.PhaseManager.IsGenerationalMode ? Loc.T("Modo: Geracional", "Mode: Generational") : Loc.T("Modo: Contínuo", "Mode: Continuous");
        IconType modeIcon = eco.PhaseManager.IsGenerationalMode ? IconType.Dna : IconType.Sim;
        Color modeColor = eco.PhaseManager.IsGenerationalMode ? UITheme.AccentGreen : UITheme.AccentCyan;
        if (UIButton.Draw(new Rectangle(px + sectW - 200, ey, 186, 24), modeLabel, modeIcon, false, false, modeColor)) {
            eco.PhaseManager.ToggleMode();
        }

        // Plankton & Radius
        int fy = py + 108;
        // Plankton row sits 108 px below section 3's top; it offers fixed presets only, with no
        // +/- steps.
        UITheme.DrawText(Loc.T($"Plâncton: {config.MaxFoodCount}", $"Plankton: {config.MaxFoodCount}"), px + 16, fy + 5, UITheme.FontSizeSmall, UITheme.AccentCyan);
        int[] pFood = [200, 350, 450, 600, 800];
        int fdx = px + 115;
        foreach (int f in pFood) {
            bool actF = config.MaxFoodCount == f;
            if (UIButton.Draw(new Rectangle(fdx, fy, 42, 24), $"{f}", IconType.None, actF)) config.MaxFoodCount = f;
            fdx += 46;
        }

        UITheme.DrawText(Loc.T($"Raio Poisson: {config.PoissonDiskMinDistance:F0}px", $"Poisson Radius: {config.PoissonDiskMinDistance:F0}px"), px + 375, fy + 5, UITheme.FontSizeSmall, UITheme.AccentCyan);
        // Poisson radius moves in 10 px steps clamped to 60..200; the 110 px preset is highlighted
        // within 1 px.
        if (UIButton.Draw(new Rectangle(px + 510, fy, 40, 24), "-10")) config.PoissonDiskMinDistance = Math.Max(60.0, config.PoissonDiskMinDistance - 10.0);
        if (UIButton.Draw(new Rectangle(px + 554, fy, 40, 24), "+10")) config.PoissonDiskMinDistance = Math.Min(200.0, config.PoissonDiskMinDistance + 10.0);
        if (UIButton.Draw(new Rectangle(px + 598, fy, 52, 24), "110px", IconType.None, Math.Abs(config.PoissonDiskMinDistance - 110.0) < 1.0)) config.PoissonDiskMinDistance = 110.0;

        // --- BOTTOM APPLY BUTTON ---
        int apY = y + h - 46;
        // Width of the apply button; the feed button starts 10 px past it at px+350.
        int halfW = 340;

        if (UIButton.Draw(new Rectangle(px, apY, halfW, 34), Loc.T("APLICAR COTAS E REINICIAR OCEANO", "APPLY QUOTAS & RESTART OCEAN"), IconType.Reset, false, false, UITheme.AccentCyan)) {
            // Rebuilds the population from the current config without picking new native species,
            // then closes the modal.
            eco.ResetPopulation(null, reselectNativeSpecies: false);
            IsVisible = false;
        }

        if (UIButton.Draw(new Rectangle(px + halfW + 10, apY, 210, 34), Loc.T("ALIMENTAR COMIDA (+25)", "FEED PLANKTON (+25)"), IconType.Food, false, false, UITheme.AccentGreen)) {
            // Center in world units from the config, not screen pixels; 25 food items are spawned
            // there.
            Physics2D.Vector2D center = new(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
            eco.SpawnFoodCluster(center, 25);
        }

        if (UIButton.Draw(new Rectangle(px + sectW - 150, apY, 150, 34), Loc.T("FECHAR [ESC]", "CLOSE [ESC]"), IconType.None, false, false, UITheme.TextSecondary)) {
            IsVisible = false;
        }
    }

    /// <summary>
    /// Checks a single click or tap against the modal's controls and applies the matching changes;
    /// there is no outside-click close or grace period here.
    /// </summary>
    public void HandleInput(EcosystemManager eco, SimulationConfig config, Vector2 mouse) {
        bool clicked = InputState.EffectiveInputMode == InputMode.Touch ? InputState.IsTapOccurred : Raylib.IsMouseButtonPressed(MouseButton.Left);
        // Does nothing while hidden or when no click or tap happened this frame.
        if (!IsVisible || !clicked) return;
        Vector2 tapPos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.TapPosition : mouse;

        int sw = Raylib.GetScreenWidth();
        int sh = Raylib.GetScreenHeight();
        // Uses a fixed 40 px margin on every platform when sizing the panel.
        int w = Math.Min(820, sw - 40);
        int h = Math.Min(620, sh - 40);
        int x = (sw - w) / 2;
        int y = (sh - h) / 2;

        int px = x + 20;
        int py = y + 58;
        int sectW = w - 40;
        int sectH1 = 110;

        // Player Creatures limits
        int ey = py + 54;
        // Same 54 px row offset and the same clamps as the player row in Render.
        if (Check(tapPos, px + 14, ey, 42, 28)) config.PlayerCreaturesToSpawn = Math.Max(0, config.PlayerCreaturesToSpawn - 5);
        if (Check(tapPos, px + 60, ey, 42, 28)) config.PlayerCreaturesToSpawn = Math.Min(150, config.PlayerCreaturesToSpawn + 5);
        int qx = px + 114;
        int[] pQuotas = [0, 10, 20, 30, 50, 80, 100];
        foreach (int q in pQuotas) {
            if (Check(tapPos, qx, ey, 38, 28)) config.PlayerCreaturesToSpawn = q;
            qx += 42;
        }
        if (Check(tapPos, px + sectW - 175, ey, 162, 28)) eco.SpawnPlayerCreatures(5);

        // Native Creatures limits
        py += sectH1 + 12;
        int sectH2 = 120;
        ey = py + 68;
        if (Check(tapPos, px + 14, ey, 42, 28)) config.NativeCreaturesToSpawn = Math.Max(0, config.NativeCreaturesToSpawn - 5);
        // Native + clamps at 180, matching Render.
        if (Check(tapPos, px + 60, ey, 42, 28)) config.NativeCreaturesToSpawn = Math.Min(180, config.NativeCreaturesToSpawn + 5);
        qx = px + 114;
        int[] nQuotas = [0, 20, 40, 50, 80, 100, 120];
        foreach (int q in nQuotas) {
            if (Check(tapPos, qx, ey, 38, 28)) config.NativeCreaturesToSpawn = q;
            qx += 42;
        }
        if (Check(tapPos, px + sectW - 175, ey, 162, 28)) eco.SpawnNativeCreatures(10);

        // Lifecycle & Settings limits
        py += sectH2 + 12;
        ey = py + 74;
        // Epoch row at section top + 74, with the same ±5 s deltas.
        if (Check(tapPos, px + 175, ey, 36, 24)) eco.PhaseManager.AdjustDuration(-5.0);
        if (Check(tapPos, px + 215, ey, 36, 24)) eco.PhaseManager.AdjustDuration(5.0);
        int[] psDur = [15, 30, 60, 90, 120];
        int durx = px + 258;
        foreach (int d in psDur) {
            if (Check(tapPos, durx, ey, 36, 24)) {
                // Same delta approach as Render: the preset minus the current duration.
                eco.PhaseManager.AdjustDuration(d - eco.PhaseManager.EpochDurationSeconds);
            }
            durx += 40;
        }
        if (Check(tapPos, px + sectW - 200, ey, 186, 24)) eco.PhaseManager.ToggleMode();

        int fy = py + 108;
        int[] pFood = [200, 350, 450, 600, 800];
        int fdx = px + 115;
        foreach (int f in pFood) {
            if (Check(tapPos, fdx, fy, 42, 24)) config.MaxFoodCount = f;
            fdx += 46;
        }
        // Same 60..200 clamp and 110 px reset as the Poisson buttons drawn by Render.
        if (Check(tapPos, px + 510, fy, 40, 24)) config.PoissonDiskMinDistance = Math.Max(60.0, config.PoissonDiskMinDistance - 10.0);
        if (Check(tapPos, px + 554, fy, 40, 24)) config.PoissonDiskMinDistance = Math.Min(200.0, config.PoissonDiskMinDistance + 10.0);
        if (Check(tapPos, px + 598, fy, 52, 24)) config.PoissonDiskMinDistance = 110.0;

        // Bottom Apply
        int apY = y + h - 46;
        // 340 and 350 here match halfW and halfW + 10 in Render.
        if (Check(tapPos, px, apY, 340, 34)) {
            eco.ResetPopulation(null, reselectNativeSpecies: false);
            IsVisible = false;
        }
        if (Check(tapPos, px + 350, apY, 210, 34)) {
            Physics2D.Vector2D center = new(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
            eco.SpawnFoodCluster(center, 25);
        }
        if (Check(tapPos, px + sectW - 150, apY, 150, 34)) {
            IsVisible = false;
        }
    }

    /// <summary>
    /// Builds the rectangle and tests whether the point lies inside it with Raylib's collision
    /// check.
    /// </summary>
    private static bool Check(Vector2 m, int x, int y, int w, int h) => Raylib.CheckCollisionPointRec(m, new Rectangle(x, y, w, h));
}
