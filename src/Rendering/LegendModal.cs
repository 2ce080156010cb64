/*
 * Draws a full-screen help overlay with a title bar, two fixed-layout cards of legend entries and
 * a close button, redrawn from scratch on each visible frame. HandleInput flips IsVisible. Render
 * must be called every frame, hidden or not, so that the hidden branch can reset the
 * open-detection state. The _prevVisible and _justOpenedFrames fields give a short grace period
 * after opening, so the press that opened the overlay is not read as an outside click that closes
 * it. The overlay closes on a click outside it, on the close button, or through the HandleInput
 * toggle.
 */
using System;
using System.Numerics;
using Raylib_cs;
using Evolution.Config;

namespace Evolution.Rendering;

/// <summary>
/// Holds only visibility and grace-period state; every position is recomputed each frame from the
/// current screen size.
/// </summary>
public sealed class LegendModal
{
    /// <summary>
    /// Written by HandleInput, the close button and the outside-click check, and public so callers
    /// can open or close the overlay directly.
    /// </summary>
    public bool IsVisible { get; set; } = false;

    /// <summary>
    /// Remembers whether the previous Render call saw the overlay visible, so the hidden-to-visible
    /// transition is caught here whatever set IsVisible.
    /// </summary>
    private bool _prevVisible = false;
    /// <summary>
    /// Frames left during which clicks outside the modal are ignored; 0 means outside clicks close
    /// it.
    /// </summary>
    private int _justOpenedFrames = 0;

    /// <summary>
    /// The config argument is not read; all content comes from localized literals.
    /// </summary>
    public void Render(SimulationConfig config)
    {
        // Resetting here is what re-arms the grace period. If Render were skipped while hidden,
        // _prevVisible would stay true and a later reopen would get no grace frames.
        if (!IsVisible)
        {
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }

        if (!_prevVisible)
        {
            _prevVisible = true;
            // The grace period covers four frames, counting the opening one. On opening frame N
            // the count goes 4→3, then 2, 1 and 0 by frame N+3, so an outside click first closes
            // the overlay on frame N+4.
            _justOpenedFrames = 4;
        }

        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        // On a 1280x720 desktop window, w = min(880, 1240) = 880 and h = min(640, 680) = 640, so x
        // = 200 and y = 40. Android subtracts a 20 px total margin instead of 40, and smaller
        // screens shrink the modal below its 880x640 cap.
        int w = Math.Min(880, screenW - (OperatingSystem.IsAndroid() ? 20 : 40));
        int h = Math.Min(640, screenH - (OperatingSystem.IsAndroid() ? 20 : 40));
        int x = (screenW - w) / 2;
        int y = (screenH - h) / 2;

        // The backdrop is drawn before the dismissal check, so it still appears on the frame an
        // outside click closes the overlay.
        Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.BgBackdrop);
        Rectangle modalRect = new Rectangle(x, y, w, h);

        Vector2 mousePos = InputState.PointerPosition;
        // The decrement and the click test are exclusive, so no click can close the overlay in a
        // frame that uses up a grace frame.
        if (_justOpenedFrames > 0)
        {
            _justOpenedFrames--;
        }
        else if (InputState.IsPrimaryPressed && !Raylib.CheckCollisionPointRec(mousePos, modalRect))
        {
            IsVisible = false;
            // Returning here skips drawing the panel for the closing frame. The next Render call
            // takes the hidden branch and clears the state.
            return;
        }

        Raylib.DrawRectangleRounded(modalRect, 0.04f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(modalRect, 0.04f, 8, 1.5f, UITheme.AccentGold);

        // The header strip is 48 px tall, and the icon and title sit near its vertical middle
        // (y+24 and y+17).
        Raylib.DrawRectangleRounded(new Rectangle(x, y, w, 48), 0.04f, 8, UITheme.BgPanelAlt);
        IconSystem.DrawIcon(IconType.Info, new Vector2(x + 28, y + 24), UITheme.IconSizeMedium, UITheme.AccentGold, 2);
        UITheme.DrawText(Localization.Loc.T("GUIA & LEGENDA DO ECOSSISTEMA AQUÁTICO", "AQUATIC ECOSYSTEM GUIDE & LEGEND"), x + 48, y + 17, UITheme.FontSizeMedium, UITheme.AccentGold);

        // With w = 880: colW = (880 − 64) / 2 = 408, col1X = x+24 and col2X = x+24+408+16 = x+448.
        // Column 2 then ends at x+856, leaving the same 24 px margin on the right as on the left.
        int col1X = x + 24;
        int col2X = x + 24 + (w - 64) / 2 + 16;
        int contentY = y + 60;
        int colW = (w - 64) / 2;
        // The card height is fixed at 500 and does not follow h. With h = 640 the cards span y+60
        // to y+560, above the button row at y+596.
        int cardH = 500;

        // COLUNA 1
        Rectangle card1 = new Rectangle(col1X, contentY, colW, cardH);
        Raylib.DrawRectangleRounded(card1, 0.04f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(card1, 0.04f, 6, 1f, UITheme.BorderSubtle);

        // Each entry places its icon at rowY+7, its title at rowY and a size-10 description at
        // rowY+13, then moves down by entryH + 14 = 35. The section header moves down by 26.
        int rowY = contentY + 12;
        int entryH = 21;
        int textX = col1X + 18;

        // Column 1 has eight entries. The first starts at contentY+38 and the eighth at
        // contentY+38+7·35 = contentY+283, well inside the 500 px card.
        IconSystem.DrawIcon(IconType.Dna, new Vector2(col1X + 20, rowY + 8), 15, UITheme.AccentCyan, 2);
        UITheme.DrawText(Localization.Loc.T("SERES, ANATOMIA & RECURSOS", "ORGANISMS, ANATOMY & RESOURCES"), col1X + 34, rowY, UITheme.FontSizeRegular, UITheme.AccentCyan);
        rowY += 26;

        IconSystem.DrawIcon(IconType.Eye, new Vector2(textX, rowY + 7), 13, UITheme.AccentCyan, 2);
        UITheme.DrawText(Localization.Loc.T("Criatura do Jogador:", "Player Creature:"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentCyan);
        UITheme.DrawText(Localization.Loc.T("Aura ciano bioluminescente + chevron dourado no zoom.", "Bioluminescent cyan aura + golden chevron on zoom."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Model, new Vector2(textX, rowY + 7), 13, UITheme.AccentGreen, 2);
        UITheme.DrawText(Localization.Loc.T("Fauna Nativa Autônoma:", "Autonomous Native Fauna:"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGreen);
        UITheme.DrawText(Localization.Loc.T("8 espécies naturais que coexistem e disputam recursos.", "8 natural species coexisting and competing for resources."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Plant, new Vector2(textX, rowY + 7), 13, UITheme.AccentGreen, 2);
        UITheme.DrawText(Localization.Loc.T("Boca Herbívora (Círculo Verde):", "Herbivore Mouth (Green Circle):"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGreen);
        UITheme.DrawText(Localization.Loc.T("Consome fitoplâncton flutuante para restaurar energia.", "Consumes floating phytoplankton to restore energy."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Meat, new Vector2(textX, rowY + 7), 13, UITheme.AccentCrimson, 2);
        UITheme.DrawText(Localization.Loc.T("Boca Carnívora (Triângulo Vermelho):", "Carnivore Mouth (Red Triangle):"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentCrimson);
        UITheme.DrawText(Localization.Loc.T("Morde ossos de presas, decepa membros e drena biomassa.", "Bites prey bones, severs limbs, and drains biomass."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Dna, new Vector2(textX, rowY + 7), 13, UITheme.AccentGold, 2);
        UITheme.DrawText(Localization.Loc.T("Músculos Ativos (CPG):", "Active Muscles (CPG):"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGold);
        UITheme.DrawText(Localization.Loc.T("Vermelho = Contração ativa  |  Azul = Extensão / Relax.", "Red = Active contraction  |  Blue = Extension / Relax."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Plus, new Vector2(textX, rowY + 7), 13, UITheme.TextPrimary, 2);
        UITheme.DrawText(Localization.Loc.T("Integridade Óssea (HP de Verlet):", "Bone Integrity (Verlet HP):"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.TextPrimary);
        UITheme.DrawText(Localization.Loc.T("Ossos escurecem com dano até amputar e dropar comida.", "Bones darken with damage until severed into food."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Food, new Vector2(textX, rowY + 7), 13, UITheme.AccentGreen, 2);
        UITheme.DrawText(Localization.Loc.T("Plâncton & Biomassa Decepada:", "Phytoplankton & Severed Biomass:"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGreen);
        UITheme.DrawText(Localization.Loc.T("Verde = Plâncton  |  Vermelho/Amarelo = Carne decepada.", "Green = Plankton  |  Red/Yellow = Severed meat."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Eye, new Vector2(textX, rowY + 7), 13, UITheme.AccentGold, 2);
        UITheme.DrawText(Localization.Loc.T("Órgãos Sensoriais & Reflexos:", "Sensory Organs & Reflexes:"), col1X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGold);
        // The last entry of the column does not advance rowY, because column 2 resets it.
        UITheme.DrawText(Localization.Loc.T("Olhos (cones raycast), Antenas táteis e Cílios de fluxo.", "Eyes (raycast cones), Tactile antennae, and Flow cilia."), col1X + 32, rowY + 13, 10, UITheme.TextSecondary);

        // COLUNA 2
        Rectangle card2 = new Rectangle(col2X, contentY, colW, cardH);
        Raylib.DrawRectangleRounded(card2, 0.04f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(card2, 0.04f, 6, 1f, UITheme.BorderSubtle);

        // Column 2 restarts at the same top offset, so its rows line up with column 1, and it
        // reuses entryH.
        rowY = contentY + 12;
        int text2X = col2X + 18;

        IconSystem.DrawIcon(IconType.Gamepad, new Vector2(col2X + 20, rowY + 8), 15, UITheme.AccentGold, 2);
        UITheme.DrawText(Localization.Loc.T("ESQUEMA MULTI-ENTRADA & CONTROLES", "MULTI-INPUT SCHEME & CONTROLS"), col2X + 34, rowY, UITheme.FontSizeRegular, UITheme.AccentGold);
        rowY += 26;

        // Column 2 holds six entries with the same icon, title and description offsets as column
        // 1.
        IconSystem.DrawIcon(IconType.Gamepad, new Vector2(text2X, rowY + 7), 13, UITheme.AccentGold, 2);
        UITheme.DrawText(Localization.Loc.T("Controle Xbox / XInput:", "Xbox Controller / XInput:"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGold);
        UITheme.DrawText(Localization.Loc.T("Stick E: Mover/Navegar | Stick D/Gatilhos: Zoom | A: Confirmar | B: Voltar", "L-Stick: Pan | R-Stick/Triggers: Zoom | A: Confirm | B: Back"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.ButtonX, new Vector2(text2X, rowY + 7), 13, UITheme.AccentCyan, 2);
        UITheme.DrawText(Localization.Loc.T("Atalhos Xbox Rápidos:", "Quick Xbox Shortcuts:"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentCyan);
        UITheme.DrawText(Localization.Loc.T("X: Inspetor | Y: Seguir | LB/RB: Velocidade | DPad: Menus | Start: Pausa", "X: Inspector | Y: Follow | LB/RB: Speed | DPad: Menus | Start: Pause"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Touch, new Vector2(text2X, rowY + 7), 13, UITheme.AccentCyan, 2);
        UITheme.DrawText(Localization.Loc.T("Touchscreen (Toque e Gestos):", "Touchscreen (Touch & Gestures):"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentCyan);
        UITheme.DrawText(Localization.Loc.T("1 Dedo: Arrastar Câmera / Tocar Selecionar | 2 Dedos: Pinch Zoom", "1 Finger: Drag Camera / Tap Select | 2 Fingers: Pinch Zoom"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Target, new Vector2(text2X, rowY + 7), 13, UITheme.AccentGreen, 2);
        UITheme.DrawText(Localization.Loc.T("Teclado & Mouse (Navegação):", "Keyboard & Mouse (Navigation):"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGreen);
        UITheme.DrawText(Localization.Loc.T("WASD / Setas ou Botão Direito: Pan | Scroll: Zoom no cursor | [R]: Reset", "WASD / Arrows or Right Click: Pan | Scroll: Zoom | [R]: Reset"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Eye, new Vector2(text2X, rowY + 7), 13, UITheme.AccentCyan, 2);
        UITheme.DrawText(Localization.Loc.T("Seleção de Espécimes & Foco [F]:", "Specimen Selection & Focus [F]:"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentCyan);
        UITheme.DrawText(Localization.Loc.T("Clique esquerdo para inspecionar | [F] Seguir | Clique direito desmarca", "Left click to inspect | [F] Follow | Right click deselects"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Config, new Vector2(text2X, rowY + 7), 13, UITheme.AccentViolet, 2);
        UITheme.DrawText(Localization.Loc.T("Atalhos Essenciais de Teclado:", "Essential Keyboard Shortcuts:"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentViolet);
        UITheme.DrawText(Localization.Loc.T("[Space] Pausa | [Tab/I] Inspetor | [F11] Tela Cheia | [1..5/+] Velocidade", "[Space] Pause | [Tab/I] Inspector | [F11] Fullscreen | [1..5/+] Speed"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);
        rowY += entryH + 14;

        IconSystem.DrawIcon(IconType.Dna, new Vector2(text2X, rowY + 7), 13, UITheme.AccentGreen, 2);
        UITheme.DrawText(Localization.Loc.T("Controle Evolutivo & Sessões:", "Evolutionary Control & Sessions:"), col2X + 32, rowY, UITheme.FontSizeSmall, UITheme.AccentGreen);
        // Last row of column 2; as in column 1, rowY is not advanced afterwards.
        UITheme.DrawText(Localization.Loc.T("[N] Nova Época | [G] Alternar Modo | [F5] QuickSave | [F9] QuickLoad", "[N] Next Epoch | [G] Toggle Mode | [F5] QuickSave | [F9] QuickLoad"), col2X + 32, rowY + 13, 10, UITheme.TextSecondary);

        // The button sits 44 px above the modal's bottom edge. It is 220 px wide and centred
        // horizontally, so with w = 880 its left edge is x+330.
        int btnY = y + h - 44;
        // When the button reports a press, IsVisible is cleared but the current frame still
        // finishes drawing. The state reset happens on the next Render call.
        if (UIButton.Draw(new Rectangle(x + (w - 220) / 2, btnY, 220, 32),
            Localization.Loc.T("ENTENDI / FECHAR [H]", "GOT IT / CLOSE [H]"), IconType.Check, false, false, UITheme.AccentCyan, Localization.Loc.T("Fechar menu de legendas", "Close legend guide"), 0, ButtonLayout.IconAndText))
        {
            IsVisible = false;
        }
    }

    /// <summary>
    /// H, gamepad cancel and D-pad up all toggle visibility, so each of them both opens and closes
    /// the overlay. Grace frames are armed by Render on the next visible frame, not here.
    /// </summary>
    public void HandleInput()
    {
        if (Raylib.IsKeyPressed(KeyboardKey.H) || InputState.GamepadCancel || InputState.GamepadDPadUp)
            IsVisible = !IsVisible;
    }
}
