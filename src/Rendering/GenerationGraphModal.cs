/*
 * Draws a centred modal panel that plots per-generation statistics from the phase manager's
 * history as three stacked line charts. The current view mode picks one of three chart sets.
 * Footer buttons and keys cycle the mode, export the history as CSV, save a screenshot as PNG and
 * open the telemetry folder. Render runs once per frame during drawing; while hidden it only
 * resets its open-state bookkeeping. Six chart methods scale to the largest value in the whole
 * history, three plot rates on a fixed 0 to 1 scale, and all share one grid helper. Clicks and
 * keys become flags applied after drawing, so a screenshot holds the whole panel, while
 * HandleInput reads the V, Escape and E keys even while Render is idle.
 */
using Raylib_cs;
using System;
using System.IO;
using System.Collections.Generic;
using System.Numerics;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Localization;
using RColor = Raylib_cs.Color;
using RRect = Raylib_cs.Rectangle;

namespace Evolution.Rendering
{
    /// <summary>
    /// Holds the panel's visibility, view mode, per-open click guard and footer status message, all
    /// of which persist between frames. The chart methods are static, take the history list as an
    /// argument and keep no state of their own.
    /// </summary>
    public sealed class GenerationGraphModal
    {
        /// <summary>
        /// Toggled by HandleInput's V key and public, so callers may set it too. Render clears it
        /// on an outside click, on the close button and on Escape; the panel disappears on the next
        /// Render call, which then resets the open tracking.
        /// </summary>
        public bool IsVisible { get; set; }
        /// <summary>
        /// Nothing resets this on close, so the panel reopens on the chart set last viewed.
        /// </summary>
        public GraphViewMode ViewMode { get; set; } = GraphViewMode.FitnessAndGenetics;

        /// <summary>
        /// Whether the previous Render call saw the panel visible; a false here while IsVisible is
        /// true marks the first frame after opening.
        /// </summary>
        private bool _prevVisible;
        /// <summary>
        /// Frames left during which outside clicks are ignored; armed on opening and counted down
        /// once per visible frame.
        /// </summary>
        private int _justOpenedFrames;
        /// <summary>
        /// Shown in the footer instead of the default line while _statusTimer is positive; it is
        /// never cleared, only hidden once the timer runs out.
        /// </summary>
        private string _statusMessage = "";
        /// <summary>
        /// Seconds left to show the status message; it may end slightly below zero, which still
        /// counts as expired.
        /// </summary>
        private float _statusTimer;

        /// <summary>
        /// Draws the whole panel for one frame, then applies the actions collected from buttons and
        /// keys. phaseManager supplies the history list, the current generation number and the CSV
        /// export.
        /// </summary>
        public void Render(GenerationPhaseManager phaseManager, SimulationConfig config)
        {
            // Resetting here re-arms the click guard the next time the panel becomes visible.
            if (!IsVisible)
            {
                _prevVisible = false;
                _justOpenedFrames = 0;
                return;
            }

            // Trace on opening: the counter is set to 4 and decremented in this same frame, so
            // this frame and the next three ignore outside clicks; from the fifth visible frame
            // on, a click outside the panel closes it.
            if (!_prevVisible)
            {
                _prevVisible = true;
                _justOpenedFrames = 4;
            }

            // Frame time is subtracted only while the panel is visible, so a status message's
            // countdown pauses while the panel is hidden.
            if (_statusTimer > 0f) _statusTimer -= Raylib.GetFrameTime();

            int screenW = Raylib.GetScreenWidth();
            int screenH = Raylib.GetScreenHeight();

            // The panel is at most 960 by 640 pixels and keeps a 30 px margin per side on desktop,
            // 10 px on Android. Example: a 1280x720 window gives 960x640 at (160, 40); an 800x480
            // Android screen gives 780x460 at (10, 10).
            int modalW = Math.Min(960, screenW - (OperatingSystem.IsAndroid() ? 20 : 60));
            int modalH = Math.Min(640, screenH - (OperatingSystem.IsAndroid() ? 20 : 60));
            int modalX = (screenW - modalW) / 2;
            int modalY = (screenH - modalH) / 2;

            // The backdrop is drawn before the outside-click check, so the frame that closes the
            // panel is still shown dimmed.
            Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.BgBackdrop);
            RRect modalBounds = new RRect(modalX, modalY, modalW, modalH);

            // In touch mode the pointer comes from InputState, and an outside press is a tap whose
            // recorded tap position lies outside the panel; otherwise a left mouse press at the
            // cursor outside the panel counts.
            Vector2 mousePos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
            bool outsideClicked = InputState.EffectiveInputMode == InputMode.Touch 
                ? (InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, modalBounds))
                : (Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mousePos, modalBounds));

            // While the guard counts down, outside clicks are not checked at all. Once it is zero,
            // an outside click hides the panel and returns at once, skipping the panel, charts,
            // buttons and key shortcuts for this frame.
            if (_justOpenedFrames > 0) _justOpenedFrames--;
            else if (outsideClicked)
            {
                IsVisible = false;
                return;
            }

            Raylib.DrawRectangleRounded(modalBounds, 0.03f, 8, UITheme.BgPanel);
            Raylib.DrawRectangleRoundedLines(modalBounds, 0.03f, 8, 1.5f, UITheme.AccentCyan);

            // The header strip is 46 px tall; the icon centre at y + 23 sits halfway down it.
            RRect headerRect = new RRect(modalX, modalY, modalW, 46);
            Raylib.DrawRectangleRounded(headerRect, 0.03f, 8, UITheme.BgPanelAlt);

            IconSystem.DrawIcon(IconType.Dna, new Vector2(modalX + 26, modalY + 23), UITheme.IconSizeMedium, UITheme.AccentCyan);
            // The title follows ViewMode as it stands at the start of the frame; the last arm
            // covers any value not matched above.
            string graphTitle = ViewMode switch
            {
                GraphViewMode.FitnessAndGenetics => Loc.T("HISTÓRICO EVOLUTIVO & CURVAS DE APTIDÃO", "EVOLUTIONARY HISTORY & FITNESS CURVES"),
                GraphViewMode.LocomotionAndHydrodynamics => Loc.T("DINÂMICA DE LOCOMOÇÃO, HIDRODINÂMICA & ONDULAÇÃO (KURAMOTO)", "LOCOMOTION DYNAMICS, HYDRODYNAMICS & UNDULATION (KURAMOTO)"),
                GraphViewMode.PredatorPreyArmsRace => Loc.T("CORRIDA ARMAMENTISTA (ARMS RACE) PREDADOR x PRESA & NICHOS QD", "PREDATOR-PREY ARMS RACE & QD NICHES"),
                _ => Loc.T("HISTÓRICO EVOLUTIVO", "EVOLUTIONARY HISTORY")
            };
            UITheme.DrawText(graphTitle, modalX + 46, modalY + 15, UITheme.FontSizeMedium, UITheme.AccentCyan);

            var history = phaseManager.History;

            // The chart area is inset 20 px on each side and starts 10 px below the header. It
            // ends 120 px above the panel's bottom, which leaves room for the footer row at modalY
            // + modalH - 50.
            int chartX = modalX + 20;
            int chartY = modalY + 56;
            int chartW = modalW - 40;
            int chartH = modalH - 120;

            // With no records a placeholder card fills the chart area instead. The fixed offsets
            // of 190 and 250 px place the two text lines around the card's centre.
            if (history.Count == 0)
            {
                RRect emptyRect = new RRect(chartX, chartY, chartW, chartH);
                Raylib.DrawRectangleRounded(emptyRect, 0.03f, 6, UITheme.BgCard);
                Raylib.DrawRectangleRoundedLines(emptyRect, 0.03f, 6, 1, UITheme.BorderSubtle);

                int emptyY = chartY + chartH / 2 - 30;
                IconSystem.DrawIcon(IconType.Clock, new Vector2(chartX + chartW / 2, emptyY), 24, UITheme.AccentGold);
                UITheme.DrawText(Loc.T("Nenhuma época geracional concluída até o momento.", "No generational epoch completed so far."), chartX + chartW / 2 - 190, emptyY + 24, UITheme.FontSizeRegular, UITheme.TextSecondary);
                UITheme.DrawText(Loc.T("Aguarde a primeira transição de época ou pressione [N] para forçar uma transição.", "Wait for first epoch transition or press [N] to force a transition."), chartX + chartW / 2 - 250, emptyY + 50, UITheme.FontSizeSmall, UITheme.TextMuted);
            }
            else
            {
                // The height splits into 40 %, 28 % and the rest, less two 8 px gaps. Example:
                // chartH 520 gives 208, 145 and 151 px. The second chart starts 216 px down and
                // the third 369 px down, ending exactly at 520.
                int chartH1 = (int)(chartH * 0.40f);
                int chartH2 = (int)(chartH * 0.28f);
                int chartH3 = chartH - chartH1 - chartH2 - 16;

                // Every mode fills the same three slots. ViewMode is read here before this frame's
                // toggle is applied, so a mode switch appears on the next frame.
                if (ViewMode == GraphViewMode.FitnessAndGenetics)
                {
                    DrawFitnessChart(new RRect(chartX, chartY, chartW, chartH1), history);
                    DrawDiversityChart(new RRect(chartX, chartY + chartH1 + 8, chartW, chartH2), history);
                    DrawGeneticDistanceChart(new RRect(chartX, chartY + chartH1 + chartH2 + 16, chartW, chartH3), history);
                }
                else if (ViewMode == GraphViewMode.LocomotionAndHydrodynamics)
                {
                    DrawHydrodynamicsChart(new RRect(chartX, chartY, chartW, chartH1), history);
                    DrawKuramotoChart(new RRect(chartX, chartY + chartH1 + 8, chartW, chartH2), history);
                    DrawMotorExplorationChart(new RRect(chartX, chartY + chartH1 + chartH2 + 16, chartW, chartH3), history);
                }
                else
                {
                    DrawArmsRaceChart(new RRect(chartX, chartY, chartW, chartH1), history);
                    DrawPredationVolumeChart(new RRect(chartX, chartY + chartH1 + 8, chartW, chartH2), history);
                    DrawQDNichesChart(new RRect(chartX, chartY + chartH1 + chartH2 + 16, chartW, chartH3), history);
                }
            }

            int footerY = modalY + modalH - 50;
            // An active status message replaces the default footer line until its timer expires.
            if (!string.IsNullOrEmpty(_statusMessage) && _statusTimer > 0f)
            {
                UITheme.DrawText(_statusMessage, chartX + 10, footerY + 8, UITheme.FontSizeSmall, UITheme.AccentGreen);
            }
            else
            {
                // The default line shows how many records exist and the current generation number,
                // and points to the Tab shortcut.
                UITheme.DrawText(Loc.T($"Épocas: {history.Count} | Geração: #{phaseManager.CurrentGeneration} | [TAB] Alternar Modo Gráficos", $"Epochs: {history.Count} | Generation: #{phaseManager.CurrentGeneration} | [TAB] Switch Graph Mode"), chartX + 10, footerY + 8, UITheme.FontSizeSmall, UITheme.TextSecondary);
            }

            int btnH = 34;
            // On Android the PNG and folder buttons are left out and the remaining buttons are
            // narrower.
            bool compact = OperatingSystem.IsAndroid();
            int btnViewWidth = compact ? 110 : 145;
            int btnExportCsvW = compact ? 110 : 140;
            int btnExportPngW = 140;
            int btnOpenFolderW = compact ? 125 : 125;
            int btnCloseW = compact ? 90 : 105;

            // The desktop row sums all five widths plus 35 for the four 8 px gaps. Example: 145 +
            // 140 + 140 + 125 + 105 + 35 = 690, so a 960 px panel starts the row 255 px in, and
            // the close button ends at 942. Compact counts only the buttons it draws: 110 + 110 +
            // 8 + 90 + 8 = 326 with records, 208 without.
            int totalFooterW = compact ? (btnViewWidth + (history.Count > 0 ? btnExportCsvW + 8 : 0) + btnCloseW + 8) : (btnViewWidth + btnExportCsvW + btnExportPngW + btnOpenFolderW + btnCloseW + 35);
            int btnViewX = modalX + modalW - totalFooterW - 15;
            // Positions chain left to right with 8 px gaps. On desktop the slots stay fixed when
            // history is empty and the export buttons are skipped, so the toggle and close buttons
            // do not move.
            int btnExportCsvX = btnViewX + btnViewWidth + 8;
            int btnExportPngX = btnExportCsvX + btnExportCsvW + 8;
            int btnOpenFolderX = btnExportPngX + btnExportPngW + 8;
            // In compact mode close sits after the CSV button when that button is shown, and after
            // the toggle otherwise.
            int btnCloseX = compact ? (history.Count > 0 ? btnExportCsvX + btnExportCsvW + 8 : btnViewX + btnViewWidth + 8) : (btnOpenFolderX + btnOpenFolderW + 8);

            // A button click and its shortcut key set the same flag, so pressing both in one frame
            // triggers the action only once.
            bool clickedToggleView = false;
            bool clickedExportCsv = false;
            bool clickedExportPng = false;
            bool clickedOpenFolder = false;

            // The label names the mode the toggle moves to, not the current one. In fitness mode
            // it reads GAIT, the locomotion set that the cycle below switches to next.
            string viewToggleLabel;
            if (compact)
            {
                viewToggleLabel = ViewMode switch
                {
                    GraphViewMode.FitnessAndGenetics => Loc.T("MARCHA", "GAIT"),
                    GraphViewMode.LocomotionAndHydrodynamics => Loc.T("ARMS RACE", "ARMS RACE"),
                    GraphViewMode.PredatorPreyArmsRace => Loc.T("APTIDÃO", "FITNESS"),
                    _ => Loc.T("MARCHA", "GAIT")
                };
            }
            else
            {
                viewToggleLabel = ViewMode switch
                {
                    GraphViewMode.FitnessAndGenetics => Loc.T("MODO: MARCHA [TAB]", "MODE: GAIT [TAB]"),
                    GraphViewMode.LocomotionAndHydrodynamics => Loc.T("MODO: ARMS RACE [TAB]", "MODE: ARMS RACE [TAB]"),
                    GraphViewMode.PredatorPreyArmsRace => Loc.T("MODO: APTIDÃO [TAB]", "MODE: FITNESS [TAB]"),
                    _ => Loc.T("MODO: MARCHA [TAB]", "MODE: GAIT [TAB]")
                };
            }

            // A true result from UIButton.Draw is taken as a click in this frame.
            if (UIButton.Draw(new RRect(btnViewX, footerY, btnViewWidth, btnH),
                viewToggleLabel, IconType.Speed, false, false,
                UITheme.AccentCyan, Loc.T("Alternar entre Aptidão Geral, Hidrodinâmica/Kuramoto e Corrida Armamentista", "Switch between General Fitness, Hydrodynamics/Kuramoto, and Arms Race")))
            {
                clickedToggleView = true;
            }

            // Both export buttons need at least one record; the E and P shortcuts below apply the
            // same rule.
            if (history.Count > 0)
            {
                string csvLabel = compact ? "CSV" : Loc.T("EXPORTAR CSV [E]", "EXPORT CSV [E]");
                if (UIButton.Draw(new RRect(btnExportCsvX, footerY, btnExportCsvW, btnH),
                    csvLabel, IconType.Save, false, false,
                    UITheme.AccentGold, Loc.T("Salvar histórico em arquivo CSV na pasta Telemetry (raiz do jogo)", "Save history to CSV file in Telemetry folder (game root)")))
                {
                    clickedExportCsv = true;
                }

                if (!compact)
                {
                    if (UIButton.Draw(new RRect(btnExportPngX, footerY, btnExportPngW, btnH),
                        Loc.T("EXPORTAR PNG [P]", "EXPORT PNG [P]"), IconType.Play, false, false,
                        UITheme.AccentCyan, Loc.T("Capturar e salvar imagem dos gráficos na pasta Exports/Graphs (raiz do jogo)", "Capture and save graph image to Exports/Graphs folder (game root)")))
                    {
                        clickedExportPng = true;
                    }

                    // The folder button appears only with records, but its O key below works even
                    // with an empty history.
                    if (UIButton.Draw(new RRect(btnOpenFolderX, footerY, btnOpenFolderW, btnH),
                        Loc.T("ABRIR PASTA [O]", "OPEN FOLDER [O]"), IconType.List, false, false,
                        UITheme.AccentGreen, Loc.T("Abrir pasta de telemetria no Explorador de Arquivos do Windows", "Open telemetry folder in Windows File Explorer")))
                    {
                        clickedOpenFolder = true;
                    }
                }
            }

            // The Escape hint is dropped from the compact label.
            string closeLabel = compact ? Loc.T("FECHAR", "CLOSE") : Loc.T("FECHAR [ESC]", "CLOSE [ESC]");
            if (UIButton.Draw(new RRect(btnCloseX, footerY, btnCloseW, btnH),
                closeLabel, IconType.Check, false, false, UITheme.TextSecondary, Loc.T("Fechar painel de gráficos", "Close graph panel")))
            {
                // Hiding here still lets this frame's other flags run below, but the shortcut
                // block is then skipped.
                IsVisible = false;
            }

            // Shortcut keys are read only if the close button did not already hide the panel this
            // frame. Escape closes the panel here (V is toggled by HandleInput, so the press that
            // opened it does not close it again); the CSV and PNG shortcuts also require at least
            // one record.
            if (IsVisible)
            {
                if (Raylib.IsKeyPressed(KeyboardKey.Tab) || Raylib.IsKeyPressed(KeyboardKey.M))
                {
                    clickedToggleView = true;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.E) && history.Count > 0)
                {
                    clickedExportCsv = true;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.P) && history.Count > 0)
                {
                    clickedExportPng = true;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.O))
                {
                    clickedOpenFolder = true;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.Escape))
                {
                    IsVisible = false;
                }
            }

            // The cycle runs fitness, then locomotion, then arms race, then back to fitness; any
            // unmatched value restarts at fitness.
            if (clickedToggleView)
            {
                ViewMode = ViewMode switch
                {
                    GraphViewMode.FitnessAndGenetics => GraphViewMode.LocomotionAndHydrodynamics,
                    GraphViewMode.LocomotionAndHydrodynamics => GraphViewMode.PredatorPreyArmsRace,
                    GraphViewMode.PredatorPreyArmsRace => GraphViewMode.FitnessAndGenetics,
                    _ => GraphViewMode.FitnessAndGenetics
                };
            }

            if (clickedExportCsv)
            {
                // The returned path is the file written. A null or empty result leaves the
                // previous status message unchanged, and the message shows only the file name for
                // 6 seconds.
                string savedPath = phaseManager.ExportHistoryCsv();
                if (!string.IsNullOrEmpty(savedPath))
                {
                    _statusMessage = Loc.T("CSV salvo na raiz: Telemetry/" + Path.GetFileName(savedPath), "CSV saved to root: Telemetry/" + Path.GetFileName(savedPath));
                    _statusTimer = 6f;
                }
            }

            if (clickedExportPng)
            {
                // The name combines the current generation with the local time down to the second,
                // for example graph_gen_12_ followed by date and time. Two exports for the same
                // generation within one second produce the same name.
                string pngPath = Path.Combine(GamePathHelper.GetExportsDirectory("Graphs"), $"graph_gen_{phaseManager.CurrentGeneration}_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                // The screenshot captures the frame as it stands at this point, with the panel and
                // its charts drawn: the batch is flushed first, since raylib still holds them.
                Rlgl.DrawRenderBatchActive();
                // The screen is copied into a CPU-side image, written to disk and freed. The
                // unload is needed each time, or every export would keep its copy in memory.
                Image shot = Raylib.LoadImageFromScreen();
                Raylib.ExportImage(shot, pngPath);
                Raylib.UnloadImage(shot);
                _statusMessage = Loc.T("Gráfico salvo em: Exports/Graphs/" + Path.GetFileName(pngPath), "Graph saved to: Exports/Graphs/" + Path.GetFileName(pngPath));
                _statusTimer = 6f;
            }

            if (clickedOpenFolder)
            {
                // This opens the telemetry directory, not the PNG exports directory. The status
                // shows the full path for 4 seconds.
                string telDir = GamePathHelper.GetTelemetryDirectory();
                GamePathHelper.OpenFolderInExplorer(telDir);
                _statusMessage = Loc.T("Pasta aberta no Windows: " + telDir, "Folder opened in Windows: " + telDir);
                _statusTimer = 4f;
            }
        }

        /// <summary>
        /// Plots best and mean fitness per record on one vertical scale from 0 to a padded maximum
        /// taken from best fitness only.
        /// </summary>
        private static void DrawFitnessChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            // The 60 px left padding holds the axis labels, and the 32 px top padding holds the
            // title and legend.
            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 32;
            int paddingBottom = 28;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Aptidão NEAT ao Longo das Gerações", "NEAT Fitness Over Generations"), (int)bounds.X + 16, (int)bounds.Y + 10, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            // The legend is anchored 230 px from the card's right edge, so it moves with the
            // card's width.
            int legX = (int)bounds.X + (int)bounds.Width - 230;
            Raylib.DrawCircle(legX, (int)bounds.Y + 16, 4, UITheme.AccentGold);
            UITheme.DrawText(Loc.T("Melhor Aptidão", "Best Fitness"), legX + 8, (int)bounds.Y + 11, 11, UITheme.AccentGold);
            Raylib.DrawCircle(legX + 115, (int)bounds.Y + 16, 4, UITheme.AccentCyan);
            UITheme.DrawText(Loc.T("Média da População", "Population Mean"), legX + 123, (int)bounds.Y + 11, 11, UITheme.AccentCyan);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The scale starts at 10 so small values do not fill the plot. The largest best
            // fitness is raised by 15 % and rounded up. Example: best never above 10 gives
            // ceil(11.5) = 12; best 40 gives 46.
            double maxFit = 10.0;
            foreach (var rec in history)
            {
                if (rec.BestFitness > maxFit) maxFit = rec.BestFitness;
            }
            maxFit = Math.Ceiling(maxFit * 1.15);

            // The labels mark the top, the midpoint and zero; the midpoint uses plotH / 2, the
            // same row as the grid's midline.
            UITheme.DrawText($"{maxFit:F0}", (int)bounds.X + 8, plotY - 6, 10, UITheme.TextMuted);
            UITheme.DrawText($"{maxFit * 0.5:F0}", (int)bounds.X + 8, plotY + plotH / 2 - 6, 10, UITheme.TextMuted);
            UITheme.DrawText("0", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            // A lone record cannot go through the loop below: t = 0 / 0 would be NaN. It is drawn
            // at the horizontal centre, labelled with a literal G1.
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float pyBest = plotY + plotH - (float)(history[0].BestFitness / maxFit * plotH);
                float pyMean = plotY + plotH - (float)(history[0].MeanFitness / maxFit * plotH);
                Raylib.DrawCircleV(new Vector2(px, pyBest), 5, UITheme.AccentGold);
                Raylib.DrawCircleV(new Vector2(px, pyMean), 4, UITheme.AccentCyan);
                UITheme.DrawText("G1", (int)px - 6, plotY + plotH + 6, 10, UITheme.TextMuted);
                return;
            }

            Vector2? prevBest = null;
            Vector2? prevMean = null;

            for (int i = 0; i < count; i++)
            {
                // The first record sits at the left edge and the last at the right. Example: with
                // 5 records, i = 2 gives t = 0.5, the middle.
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                // The value's share of maxFit is measured up from the bottom. Example: bounds 208
                // tall give plotH 148; with maxFit 46, a best of 23 sits 74 px above the bottom.
                float pyBest = plotY + plotH - (float)(history[i].BestFitness / maxFit * plotH);
                float pyMean = plotY + plotH - (float)(history[i].MeanFitness / maxFit * plotH);

                // Clamping keeps a negative value or one above the scale on the plot border rather
                // than drawing outside the card.
                pyBest = Math.Clamp(pyBest, plotY, plotY + plotH);
                pyMean = Math.Clamp(pyMean, plotY, plotY + plotH);

                Vector2 currBest = new Vector2(px, pyBest);
                Vector2 currMean = new Vector2(px, pyMean);

                // Nothing is drawn back to a previous point on the first record; line segments
                // start at the second.
                if (prevBest.HasValue && prevMean.HasValue)
                {
                    Raylib.DrawLineEx(prevBest.Value, currBest, 2.5f, UITheme.AccentGold);
                    Raylib.DrawLineEx(prevMean.Value, currMean, 1.8f, UITheme.AccentCyan);
                }

                // With 30 records or fewer every point gets a marker. Beyond that only the first,
                // the last and every count / 10-th do. Example: 45 records give step 4, so markers
                // fall on 0, 4, …, 44, twelve in all. 100 records give 0, 10, …, 90 plus 99.
                // Generation labels follow the markers, which keeps them spaced out.
                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currBest, 3.5f, UITheme.AccentGold);
                    Raylib.DrawCircleV(currMean, 2.5f, UITheme.AccentCyan);
                    UITheme.DrawText($"G{history[i].Generation}", (int)px - 8, plotY + plotH + 6, 10, UITheme.TextMuted);
                }

                prevBest = currBest;
                prevMean = currMean;
            }
        }

        /// <summary>
        /// Plots live species and survivors on one shared integer scale.
        /// </summary>
        private static void DrawDiversityChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 30;
            int paddingBottom = 22;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Espécies & Sobreviventes", "Species & Survivors"), (int)bounds.X + 16, (int)bounds.Y + 8, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 230;
            Raylib.DrawCircle(legX, (int)bounds.Y + 14, 4, UITheme.AccentViolet);
            UITheme.DrawText(Loc.T("Espécies Vivas", "Live Species"), legX + 8, (int)bounds.Y + 9, 11, UITheme.AccentViolet);
            Raylib.DrawCircle(legX + 115, (int)bounds.Y + 14, 4, UITheme.AccentGreen);
            UITheme.DrawText(Loc.T("Sobreviventes", "Survivors"), legX + 123, (int)bounds.Y + 9, 11, UITheme.AccentGreen);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The scale starts at 5, takes the larger of both series, adds 20 % and rounds up.
            // Example: a peak of 12 gives 14.4, then 15; the smallest possible scale is 6.
            int maxVal = 5;
            foreach (var rec in history)
            {
                if (rec.TotalSpecies > maxVal) maxVal = rec.TotalSpecies;
                if (rec.SurvivorsCount > maxVal) maxVal = rec.SurvivorsCount;
            }
            maxVal = (int)Math.Ceiling(maxVal * 1.2);

            UITheme.DrawText($"{maxVal}", (int)bounds.X + 14, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                // Only the numerator is cast to float, which makes the division floating point.
                // Integer division would truncate every ratio below 1 to zero.
                float pySpecies = plotY + plotH - (float)history[0].TotalSpecies / maxVal * plotH;
                float pySurvivors = plotY + plotH - (float)history[0].SurvivorsCount / maxVal * plotH;
                Raylib.DrawCircleV(new Vector2(px, pySpecies), 4, UITheme.AccentViolet);
                Raylib.DrawCircleV(new Vector2(px, pySurvivors), 4, UITheme.AccentGreen);
                return;
            }

            Vector2? prevSpecies = null;
            Vector2? prevSurvivors = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                float pySpecies = plotY + plotH - (float)history[i].TotalSpecies / maxVal * plotH;
                float pySurvivors = plotY + plotH - (float)history[i].SurvivorsCount / maxVal * plotH;

                pySpecies = Math.Clamp(pySpecies, plotY, plotY + plotH);
                pySurvivors = Math.Clamp(pySurvivors, plotY, plotY + plotH);

                Vector2 currSpecies = new Vector2(px, pySpecies);
                Vector2 currSurvivors = new Vector2(px, pySurvivors);

                if (prevSpecies.HasValue && prevSurvivors.HasValue)
                {
                    Raylib.DrawLineEx(prevSpecies.Value, currSpecies, 2.0f, UITheme.AccentViolet);
                    Raylib.DrawLineEx(prevSurvivors.Value, currSurvivors, 2.0f, UITheme.AccentGreen);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currSpecies, 3, UITheme.AccentViolet);
                    Raylib.DrawCircleV(currSurvivors, 3, UITheme.AccentGreen);
                }

                prevSpecies = currSpecies;
                prevSurvivors = currSurvivors;
            }
        }

        /// <summary>
        /// Plots the mean genetic distance per record as a single line.
        /// </summary>
        private static void DrawGeneticDistanceChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 28;
            int paddingBottom = 20;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Diversidade Genética (Distância Média NEAT δ)", "Genetic Diversity (Mean NEAT Distance δ)"), (int)bounds.X + 16, (int)bounds.Y + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 230;
            Raylib.DrawCircle(legX, (int)bounds.Y + 12, 4, UITheme.AccentOrange);
            UITheme.DrawText(Loc.T("Distância Genômica δ", "Genomic Distance δ"), legX + 8, (int)bounds.Y + 7, 11, UITheme.AccentOrange);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The floor is 2.0, and the scaled maximum is rounded up to one decimal. Example: 2.0
            // becomes 2.4; a peak of 3.13 gives 3.756, then 37.56 is raised to 38, so 3.8.
            double maxDist = 2.0;
            foreach (var rec in history)
            {
                if (rec.MeanGeneticDistance > maxDist) maxDist = rec.MeanGeneticDistance;
            }
            maxDist = Math.Ceiling(maxDist * 1.2 * 10.0) / 10.0;

            UITheme.DrawText($"{maxDist:F1}", (int)bounds.X + 14, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0.0", (int)bounds.X + 14, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float py = plotY + plotH - (float)(history[0].MeanGeneticDistance / maxDist * plotH);
                Raylib.DrawCircleV(new Vector2(px, py), 4, UITheme.AccentOrange);
                return;
            }

            Vector2? prevPoint = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                float py = plotY + plotH - (float)(history[i].MeanGeneticDistance / maxDist * plotH);

                py = Math.Clamp(py, plotY, plotY + plotH);
                Vector2 curr = new Vector2(px, py);

                if (prevPoint.HasValue)
                {
                    Raylib.DrawLineEx(prevPoint.Value, curr, 2.0f, UITheme.AccentOrange);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(curr, 3, UITheme.AccentOrange);
                }

                prevPoint = curr;
            }
        }

        /// <summary>
        /// Plots overall, worm-type and fish-type thrust efficiency on a fixed 0 to 1 scale
        /// labelled as percentages, with no scan of the history.
        /// </summary>
        private static void DrawHydrodynamicsChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 32;
            int paddingBottom = 28;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Eficiência Média de Propulsão Hidrodinâmica (η = v_fwd / |v|)", "Mean Hydrodynamic Thrust Efficiency (η = v_fwd / |v|)"), (int)bounds.X + 16, (int)bounds.Y + 10, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            // The three-item legend needs more room, so it is anchored 320 px from the right edge.
            int legX = (int)bounds.X + (int)bounds.Width - 320;
            Raylib.DrawCircle(legX, (int)bounds.Y + 16, 4, UITheme.AccentCyan);
            UITheme.DrawText(Loc.T("População Geral", "General Pop."), legX + 8, (int)bounds.Y + 11, 11, UITheme.AccentCyan);
            Raylib.DrawCircle(legX + 110, (int)bounds.Y + 16, 4, UITheme.AccentGreen);
            UITheme.DrawText(Loc.T("Cadeia/Verme", "Chain/Worm"), legX + 118, (int)bounds.Y + 11, 11, UITheme.AccentGreen);
            Raylib.DrawCircle(legX + 215, (int)bounds.Y + 16, 4, UITheme.AccentGold);
            UITheme.DrawText(Loc.T("Peixe/Carang.", "Fish/Crab"), legX + 223, (int)bounds.Y + 11, 11, UITheme.AccentGold);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            double maxEff = 1.0;
            UITheme.DrawText("100%", (int)bounds.X + 14, plotY - 6, 10, UITheme.TextMuted);
            UITheme.DrawText("50%", (int)bounds.X + 20, plotY + plotH / 2 - 6, 10, UITheme.TextMuted);
            UITheme.DrawText("0%", (int)bounds.X + 26, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            // A lone record shows only the overall efficiency point.
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float pyEff = plotY + plotH - (float)(history[0].MeanThrustEfficiency / maxEff * plotH);
                Raylib.DrawCircleV(new Vector2(px, pyEff), 5, UITheme.AccentCyan);
                UITheme.DrawText("G1", (int)px - 6, plotY + plotH + 6, 10, UITheme.TextMuted);
                return;
            }

            Vector2? prevGen = null;
            Vector2? prevWorm = null;
            Vector2? prevFish = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                
                // All three series use the same fixed scale; values outside 0 to 1 are clamped to
                // the border below.
                float pyGen = plotY + plotH - (float)(history[i].MeanThrustEfficiency / maxEff * plotH);
                float pyWorm = plotY + plotH - (float)(history[i].MeanThrustEffWorm / maxEff * plotH);
                float pyFish = plotY + plotH - (float)(history[i].MeanThrustEffFish / maxEff * plotH);

                pyGen = Math.Clamp(pyGen, plotY, plotY + plotH);
                pyWorm = Math.Clamp(pyWorm, plotY, plotY + plotH);
                pyFish = Math.Clamp(pyFish, plotY, plotY + plotH);

                Vector2 currGen = new Vector2(px, pyGen);
                Vector2 currWorm = new Vector2(px, pyWorm);
                Vector2 currFish = new Vector2(px, pyFish);

                if (prevGen.HasValue && prevWorm.HasValue && prevFish.HasValue)
                {
                    Raylib.DrawLineEx(prevGen.Value, currGen, 2.5f, UITheme.AccentCyan);
                    Raylib.DrawLineEx(prevWorm.Value, currWorm, 1.8f, UITheme.AccentGreen);
                    Raylib.DrawLineEx(prevFish.Value, currFish, 1.8f, UITheme.AccentGold);
                }

                // Only the overall series gets markers and generation labels; the worm and fish
                // series are drawn as lines alone.
                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currGen, 3.5f, UITheme.AccentCyan);
                    UITheme.DrawText($"G{history[i].Generation}", (int)px - 8, plotY + plotH + 6, 10, UITheme.TextMuted);
                }

                prevGen = currGen;
                prevWorm = currWorm;
                prevFish = currFish;
            }
        }

        /// <summary>
        /// Plots overall and worm-type mean order parameter r. The values are used directly as
        /// fractions of the plot height, on a fixed scale from 0 to 1.
        /// </summary>
        private static void DrawKuramotoChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 30;
            int paddingBottom = 22;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Parâmetro de Ordem de Kuramoto (r ≈ 1.0 Sincronia / r < 0.50 Onda Viajante)", "Kuramoto Order Parameter (r ≈ 1.0 Synchrony / r < 0.50 Traveling Wave)"), (int)bounds.X + 16, (int)bounds.Y + 8, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 300;
            Raylib.DrawCircle(legX, (int)bounds.Y + 14, 4, UITheme.AccentViolet);
            UITheme.DrawText(Loc.T("Média Geral r", "General Mean r"), legX + 8, (int)bounds.Y + 9, 11, UITheme.AccentViolet);
            Raylib.DrawCircle(legX + 105, (int)bounds.Y + 14, 4, UITheme.AccentGreen);
            UITheme.DrawText(Loc.T("Verme/Cadeia r", "Worm/Chain r"), legX + 113, (int)bounds.Y + 9, 11, UITheme.AccentGreen);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // Draw threshold guideline at r = 0.5
            float thresholdY = plotY + plotH * 0.5f;
            Raylib.DrawLine(plotX, (int)thresholdY, plotX + plotW, (int)thresholdY, new RColor(50, 180, 120, 100));
            UITheme.DrawText(Loc.T("Onda Viajante (r < 0.5)", "Traveling Wave (r < 0.5)"), plotX + plotW - 140, (int)thresholdY + 3, 9, UITheme.AccentGreen);

            // Unlike the other charts, the axis labels carry words, and the left padding is filled
            // from 4 px in.
            UITheme.DrawText(Loc.T("1.0 (Bloco)", "1.0 (Block)"), (int)bounds.X + 4, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText(Loc.T("0.5 (Onda)", "0.5 (Wave)"), (int)bounds.X + 6, plotY + plotH / 2 - 6, 10, UITheme.TextMuted);
            UITheme.DrawText("0.0", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                // The lone point clamps the value to 0 to 1 before scaling; the loop clamps the
                // pixel row instead, which gives the same position.
                float py = plotY + plotH - (float)(Math.Clamp(history[0].MeanKuramotoOrder, 0, 1) * plotH);
                Raylib.DrawCircleV(new Vector2(px, py), 4, UITheme.AccentViolet);
                return;
            }

            Vector2? prevGen = null;
            Vector2? prevWorm = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                
                float pyGen = plotY + plotH - (float)(history[i].MeanKuramotoOrder * plotH);
                float pyWorm = plotY + plotH - (float)(history[i].MeanKuramotoWorm * plotH);

                pyGen = Math.Clamp(pyGen, plotY, plotY + plotH);
                pyWorm = Math.Clamp(pyWorm, plotY, plotY + plotH);

                Vector2 currGen = new Vector2(px, pyGen);
                Vector2 currWorm = new Vector2(px, pyWorm);

                if (prevGen.HasValue && prevWorm.HasValue)
                {
                    Raylib.DrawLineEx(prevGen.Value, currGen, 2.2f, UITheme.AccentViolet);
                    Raylib.DrawLineEx(prevWorm.Value, currWorm, 1.8f, UITheme.AccentGreen);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currGen, 3, UITheme.AccentViolet);
                    Raylib.DrawCircleV(currWorm, 3, UITheme.AccentGreen);
                }

                prevGen = currGen;
                prevWorm = currWorm;
            }
        }

        /// <summary>
        /// Plots the motor experiment rate per record as a single line, scaled to a padded maximum
        /// of that rate.
        /// </summary>
        private static void DrawMotorExplorationChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 28;
            int paddingBottom = 20;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Taxa de Experimentos Motores (exp/org/min) & Variância de Aptidão", "Motor Experiment Rate (exp/org/min) & Fitness Variance"), (int)bounds.X + 16, (int)bounds.Y + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 300;
            Raylib.DrawCircle(legX, (int)bounds.Y + 12, 4, UITheme.AccentOrange);
            UITheme.DrawText(Loc.T("Exp. Motores/min", "Motor Exp./min"), legX + 8, (int)bounds.Y + 7, 11, UITheme.AccentOrange);
            Raylib.DrawCircle(legX + 120, (int)bounds.Y + 12, 4, UITheme.AccentGold);
            UITheme.DrawText(Loc.T("Variância Móvel", "Moving Variance"), legX + 128, (int)bounds.Y + 7, 11, UITheme.AccentGold);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The floor is 5, and the largest rate is raised by 25 % and rounded up. Example: a
            // floor-only history gives ceil(6.25) = 7, labelled 7.0; a peak of 10 gives 12.5, then
            // 13.
            double maxExp = 5.0;
            foreach (var rec in history)
            {
                if (rec.MotorExperimentRatePerMin > maxExp) maxExp = rec.MotorExperimentRatePerMin;
            }
            maxExp = Math.Ceiling(maxExp * 1.25);

            UITheme.DrawText($"{maxExp:F1}", (int)bounds.X + 14, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0.0", (int)bounds.X + 14, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float py = plotY + plotH - (float)(history[0].MotorExperimentRatePerMin / maxExp * plotH);
                Raylib.DrawCircleV(new Vector2(px, py), 4, UITheme.AccentOrange);
                return;
            }

            Vector2? prevPoint = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                float py = plotY + plotH - (float)(history[i].MotorExperimentRatePerMin / maxExp * plotH);

                py = Math.Clamp(py, plotY, plotY + plotH);
                Vector2 curr = new Vector2(px, py);

                if (prevPoint.HasValue)
                {
                    Raylib.DrawLineEx(prevPoint.Value, curr, 2.0f, UITheme.AccentOrange);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(curr, 3, UITheme.AccentOrange);
                }

                prevPoint = curr;
            }
        }
        /// <summary>
        /// Plots predation success and prey evasion success on a fixed scale from 0 to 1, with a
        /// guideline at the midpoint.
        /// </summary>
        private static void DrawArmsRaceChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 32;
            int paddingBottom = 22;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Taxa de Sucesso: Caça Predatória (Vermelho) vs Evasão de Presa (Verde/Ciano)", "Success Rate: Predatory Hunting (Red) vs Prey Evasion (Green/Cyan)"), (int)bounds.X + 16, (int)bounds.Y + 8, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            // The two-item legend has long labels and is anchored 360 px from the right.
            int legX = (int)bounds.X + (int)bounds.Width - 360;
            Raylib.DrawCircle(legX, (int)bounds.Y + 14, 4, UITheme.AccentCrimson);
            UITheme.DrawText(Loc.T("Sucesso Predatório", "Predatory Success"), legX + 8, (int)bounds.Y + 9, 11, UITheme.AccentCrimson);
            Raylib.DrawCircle(legX + 130, (int)bounds.Y + 14, 4, UITheme.AccentGreen);
            UITheme.DrawText(Loc.T("Evasão de Presa", "Prey Evasion"), legX + 138, (int)bounds.Y + 9, 11, UITheme.AccentGreen);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // Draw equilibrium guideline at 50%
            float eqY = plotY + plotH * 0.5f;
            Raylib.DrawLine(plotX, (int)eqY, plotX + plotW, (int)eqY, new RColor(100, 100, 120, 80));

            UITheme.DrawText("50%", (int)bounds.X + 16, (int)eqY - 6, 10, UITheme.TextMuted);
            UITheme.DrawText("100%", (int)bounds.X + 12, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0%", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                // As in the Kuramoto chart, the single point clamps the value while the loop
                // clamps the pixel row.
                float pyPred = plotY + plotH - (float)(Math.Clamp(history[0].PredationSuccessRate, 0, 1) * plotH);
                float pyEvad = plotY + plotH - (float)(Math.Clamp(history[0].PreyEvasionSuccessRate, 0, 1) * plotH);
                Raylib.DrawCircleV(new Vector2(px, pyPred), 4, UITheme.AccentCrimson);
                Raylib.DrawCircleV(new Vector2(px, pyEvad), 4, UITheme.AccentGreen);
                return;
            }

            Vector2? prevPred = null;
            Vector2? prevEvad = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;

                float pyPred = plotY + plotH - (float)(history[i].PredationSuccessRate * plotH);
                float pyEvad = plotY + plotH - (float)(history[i].PreyEvasionSuccessRate * plotH);

                pyPred = Math.Clamp(pyPred, plotY, plotY + plotH);
                pyEvad = Math.Clamp(pyEvad, plotY, plotY + plotH);

                Vector2 currPred = new Vector2(px, pyPred);
                Vector2 currEvad = new Vector2(px, pyEvad);

                if (prevPred.HasValue && prevEvad.HasValue)
                {
                    Raylib.DrawLineEx(prevPred.Value, currPred, 2.2f, UITheme.AccentCrimson);
                    Raylib.DrawLineEx(prevEvad.Value, currEvad, 2.2f, UITheme.AccentGreen);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currPred, 3, UITheme.AccentCrimson);
                    Raylib.DrawCircleV(currEvad, 3, UITheme.AccentGreen);
                }

                prevPred = currPred;
                prevEvad = currEvad;
            }
        }

        /// <summary>
        /// Plots hunting pursuits and threat encounters per record on one shared scale.
        /// </summary>
        private static void DrawPredationVolumeChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 28;
            int paddingBottom = 20;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Volume de Caça: Perseguições Predatórias (Laranja) vs Encontros de Ameaça (Ciano)", "Hunting Volume: Predatory Pursuits (Orange) vs Threat Encounters (Cyan)"), (int)bounds.X + 16, (int)bounds.Y + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 320;
            Raylib.DrawCircle(legX, (int)bounds.Y + 12, 4, UITheme.AccentOrange);
            UITheme.DrawText(Loc.T("Perseguições", "Pursuits"), legX + 8, (int)bounds.Y + 7, 11, UITheme.AccentOrange);
            Raylib.DrawCircle(legX + 110, (int)bounds.Y + 12, 4, UITheme.AccentCyan);
            UITheme.DrawText(Loc.T("Encontros Ameaça", "Threat Encounters"), legX + 118, (int)bounds.Y + 7, 11, UITheme.AccentCyan);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The floor is 10, and both series raise it before 20 % is added and the result
            // rounded up. Example: a peak of 37 in either series gives 44.4, then 45.
            double maxVol = 10.0;
            foreach (var rec in history)
            {
                if (rec.TotalHuntingPursuitsThisGen > maxVol) maxVol = rec.TotalHuntingPursuitsThisGen;
                if (rec.TotalThreatEncountersThisGen > maxVol) maxVol = rec.TotalThreatEncountersThisGen;
            }
            maxVol = Math.Ceiling(maxVol * 1.2);

            UITheme.DrawText($"{maxVol:F0}", (int)bounds.X + 14, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float pyHunt = plotY + plotH - (float)(history[0].TotalHuntingPursuitsThisGen / maxVol * plotH);
                float pyThreat = plotY + plotH - (float)(history[0].TotalThreatEncountersThisGen / maxVol * plotH);
                Raylib.DrawCircleV(new Vector2(px, pyHunt), 4, UITheme.AccentOrange);
                Raylib.DrawCircleV(new Vector2(px, pyThreat), 4, UITheme.AccentCyan);
                return;
            }

            Vector2? prevHunt = null;
            Vector2? prevThreat = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;

                float pyHunt = plotY + plotH - (float)(history[i].TotalHuntingPursuitsThisGen / maxVol * plotH);
                float pyThreat = plotY + plotH - (float)(history[i].TotalThreatEncountersThisGen / maxVol * plotH);

                pyHunt = Math.Clamp(pyHunt, plotY, plotY + plotH);
                pyThreat = Math.Clamp(pyThreat, plotY, plotY + plotH);

                Vector2 currHunt = new Vector2(px, pyHunt);
                Vector2 currThreat = new Vector2(px, pyThreat);

                if (prevHunt.HasValue && prevThreat.HasValue)
                {
                    Raylib.DrawLineEx(prevHunt.Value, currHunt, 2.0f, UITheme.AccentOrange);
                    Raylib.DrawLineEx(prevThreat.Value, currThreat, 1.8f, UITheme.AccentCyan);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(currHunt, 3, UITheme.AccentOrange);
                    Raylib.DrawCircleV(currThreat, 3, UITheme.AccentCyan);
                }

                prevHunt = currHunt;
                prevThreat = currThreat;
            }
        }

        /// <summary>
        /// Plots the filled niche count per record as a single line.
        /// </summary>
        private static void DrawQDNichesChart(RRect bounds, List<GenerationRecord> history)
        {
            Raylib.DrawRectangleRounded(bounds, 0.03f, 6, UITheme.BgCard);
            Raylib.DrawRectangleRoundedLines(bounds, 0.03f, 6, 1, UITheme.BorderSubtle);

            int paddingLeft = 60;
            int paddingRight = 24;
            int paddingTop = 28;
            int paddingBottom = 20;

            int plotX = (int)bounds.X + paddingLeft;
            int plotY = (int)bounds.Y + paddingTop;
            int plotW = (int)bounds.Width - paddingLeft - paddingRight;
            int plotH = (int)bounds.Height - paddingTop - paddingBottom;

            UITheme.DrawText(Loc.T("Quality-Diversity: Nichos Comportamentais Preenchidos no MAP-Elites Grid (Retenção Permanente)", "Quality-Diversity: Filled Behavioral Niches in MAP-Elites Grid (Permanent Retention)"), (int)bounds.X + 16, (int)bounds.Y + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);
            
            int legX = (int)bounds.X + (int)bounds.Width - 250;
            Raylib.DrawCircle(legX, (int)bounds.Y + 12, 4, UITheme.AccentViolet);
            UITheme.DrawText(Loc.T("Nichos Ativos (QD)", "Active Niches (QD)"), legX + 8, (int)bounds.Y + 7, 11, UITheme.AccentViolet);

            DrawGridAxes(plotX, plotY, plotW, plotH);

            // The count starts at 27 and is never lowered by the loop. The 15 % padding therefore
            // gives at least ceil(31.05) = 32; a peak of 40 gives 46.
            double maxNiches = 27.0;
            foreach (var rec in history)
            {
                if (rec.QDFilledNichesCount > maxNiches) maxNiches = rec.QDFilledNichesCount;
            }
            maxNiches = Math.Max(27.0, Math.Ceiling(maxNiches * 1.15));

            UITheme.DrawText($"{maxNiches:F0}", (int)bounds.X + 14, plotY - 4, 10, UITheme.TextMuted);
            UITheme.DrawText("0", (int)bounds.X + 24, plotY + plotH - 6, 10, UITheme.TextMuted);

            int count = history.Count;
            if (count == 1)
            {
                float px = plotX + plotW * 0.5f;
                float py = plotY + plotH - (float)(history[0].QDFilledNichesCount / maxNiches * plotH);
                Raylib.DrawCircleV(new Vector2(px, py), 4, UITheme.AccentViolet);
                return;
            }

            Vector2? prevPoint = null;

            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                float px = plotX + t * plotW;
                float py = plotY + plotH - (float)(history[i].QDFilledNichesCount / maxNiches * plotH);

                py = Math.Clamp(py, plotY, plotY + plotH);
                Vector2 curr = new Vector2(px, py);

                if (prevPoint.HasValue)
                {
                    Raylib.DrawLineEx(prevPoint.Value, curr, 2.2f, UITheme.AccentViolet);
                }

                if (count <= 30 || i == 0 || i == count - 1 || i % Math.Max(1, count / 10) == 0)
                {
                    Raylib.DrawCircleV(curr, 3, UITheme.AccentViolet);
                }

                prevPoint = curr;
            }
        }

        /// <summary>
        /// Draws a faint top line, a fainter midline at integer h / 2, and a stronger baseline and
        /// left axis. The charts draw their labels against these lines.
        /// </summary>
        private static void DrawGridAxes(int x, int y, int w, int h)
        {
            Raylib.DrawLine(x, y, x + w, y, new RColor(40, 50, 65, 120));
            Raylib.DrawLine(x, y + h / 2, x + w, y + h / 2, new RColor(35, 45, 60, 100));
            Raylib.DrawLine(x, y + h, x + w, y + h, new RColor(60, 75, 95, 200));
            Raylib.DrawLine(x, y, x, y + h, new RColor(60, 75, 95, 200));
        }

        /// <summary>
        /// The V key toggles visibility even while the panel is hidden; Render does not read V, so
        /// the press that opened the panel does not close it. If Render also runs in the same
        /// frame, its own E check sees the same key press: E can export twice, with Render's status
        /// message replacing this one.
        /// </summary>
        public void HandleInput(GenerationPhaseManager phaseManager)
        {
            if (Raylib.IsKeyPressed(KeyboardKey.V))
            {
                IsVisible = !IsVisible;
            }

            // Escape and E act here only while the panel is visible after the V check, including
            // when V opened it this same frame.
            if (IsVisible)
            {
                if (Raylib.IsKeyPressed(KeyboardKey.Escape))
                {
                    IsVisible = false;
                }
                // Same rule as the export button: at least one record is needed.
                if (Raylib.IsKeyPressed(KeyboardKey.E) && phaseManager.History.Count > 0)
                {
                    string savedPath = phaseManager.ExportHistoryCsv();
                    // A null or empty path leaves the status untouched. This message shows the
                    // file name alone, without the folder prefix Render uses, for 5 seconds.
                    if (!string.IsNullOrEmpty(savedPath))
                    {
                        _statusMessage = Loc.T("CSV exportado: " + Path.GetFileName(savedPath), "CSV exported: " + Path.GetFileName(savedPath));
                        _statusTimer = 5f;
                    }
                }
            }
        }
    }
}
