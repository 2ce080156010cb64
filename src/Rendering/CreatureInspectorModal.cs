/*
 * Draws a modal overlay that inspects one creature: a living agent from the ecosystem, or a dead
 * one through its phylogeny record. Render runs every frame and handles opening and closing, the
 * mode toggles and export. It then looks up the living agent and passes it to the mind-map or
 * connectome pane, the CPG ring and the genetic profile; for a dead creature it falls back to
 * RenderHistoricalView. Callers set the visibility, inspected ID, record and genome as public
 * state, and InspectHistoricalRecord sets them together. Export writes a Hall of Fame entry into
 * the phylogeny dictionary under a lock, then saves the template and a JSON genome file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Raylib_cs;
using Evolution.Ecosystem;
using Evolution.Organism;
using Evolution.NeuralMotor;
using Evolution.Physics2D;

namespace Evolution.Rendering;

/// <summary>
/// Dynamic modal overlay that renders a live window into any creature's brain (NEAT/CNS),
/// CPG phase-locked oscillators, sensory receptors, and biomechanical muscle signals in real-time.
/// Optimized for Android Touch and Mobile Layouts.
/// </summary>
public sealed class CreatureInspectorModal
{
    /// <summary>
    /// Render looks this ID up among living creatures, then among phylogeny records. When neither
    /// matches, Render overwrites it with the ID of the first living creature, so the value can
    /// change while the modal is open.
    /// </summary>
    public int InspectedCreatureId { get; set; } = -1;
    /// <summary>
    /// Render reads this every frame. It becomes false when the close button or an outside click or
    /// tap hides the modal. A change from false back to true re-arms the grace period that blocks
    /// outside-click closing.
    /// </summary>
    public bool IsVisible { get; set; }
    /// <summary>
    /// Chooses the left pane: true draws DrawFriendlyMindMap and false draws DrawNeuralGraph. The
    /// two header toggles set it.
    /// </summary>
    public bool FriendlyMode { get; set; } = true; // Default to modern, educational, clean view
    public string SelectedHofBucket { get; set; } = "";

    // Historical/dead creature inspection
    public PhylogenyRecord? InspectedRecord { get; set; }
    /// <summary>
    /// Genome drawn for a dead creature. It is also the fallback genome for export when no living
    /// agent has the inspected ID. RenderHistoricalView prefers it over the Hall of Fame copy.
    /// </summary>
    public NeatGenome? InspectedGenome { get; set; }
    public bool CompareMode { get; set; }
    /// <summary>
    /// Message drawn in the header after an export; it shows only while StatusNotificationTimer is
    /// positive.
    /// </summary>
    public string? StatusNotification;
    /// <summary>
    /// Seconds left for the notification. It counts down by frame time only on frames where the
    /// modal renders, so the countdown pauses while the modal is hidden.
    /// </summary>
    public double StatusNotificationTimer;
    /// <summary>
    /// Visibility seen on the previous Render call, used to detect the frame on which the modal
    /// opens.
    /// </summary>
    private bool _prevVisible;
    /// <summary>
    /// Number of upcoming frames in which an outside click or tap does not close the modal, so the
    /// press that opened it cannot also close it on the same frame.
    /// </summary>
    private int _justOpenedFrames;

    /// <summary>
    /// Inspect a historical/dead creature by passing its saved genome and phylogenetic record.
    /// Automatically opens the visual inspector even after the organism has perished.
    /// </summary>
    public void InspectHistoricalRecord(PhylogenyRecord record, NeatGenome? genome = null)
    {
        InspectedRecord = record;
        InspectedGenome = genome;
        // Keeps the ID in step with the record, so Render's live lookup and the export refer to
        // the same creature. If that creature is still alive, Render shows the live view instead
        // of the record.
        InspectedCreatureId = record.CreatureId;
        IsVisible = true;
        // Set here as well as on Render's opening edge. A call made while the modal is already
        // visible leaves _prevVisible true, and Render would not re-arm the grace period by
        // itself.
        _justOpenedFrames = 4;
    }

    // Visual palette matching Chromatophore body colors (8 rotating species colors)
    public static readonly Color[] SpeciesPalette = new Color[]
    {
        new Color(0, 225, 255, 255),   // Cyan
        new Color(255, 175, 40, 255),  // Orange/Gold
        new Color(60, 240, 140, 255),  // Emerald Green
        new Color(255, 75, 120, 255),  // Crimson Red
        new Color(185, 100, 255, 255), // Purple/Violet
        new Color(255, 235, 70, 255),  // Yellow
        new Color(45, 195, 255, 255),  // Azure
        new Color(255, 120, 60, 255)   // Deep Orange
    };

    /// <summary>
    /// Draws one frame of the modal and processes its input, and the order matters. The grace
    /// countdown and outside-click close run before anything inside is drawn. Header buttons and
    /// export run before the agent lookup. The live panes are drawn only once a living creature is
    /// found or substituted.
    /// </summary>
    public void Render(EcosystemManager eco, Config.SimulationConfig config)
    {
        // Hidden frames reset the edge state so the next opening gets a fresh four-frame grace
        // period.
        if (!IsVisible)
        {
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }

        // Opening edge: the first visible frame after a hidden one.
        if (!_prevVisible)
        {
            _prevVisible = true;
            _justOpenedFrames = 4;
        }

        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        // 1. Modal responsive dimensions (Android optimized layouts)
        int modalW = Math.Min(1100, screenW - (OperatingSystem.IsAndroid() ? 20 : 60));
        // Both sides are capped, and the margin is smaller on Android. A 1280x720 desktop window
        // gives a 1100x660 modal at (90, 30); an 800x480 Android screen gives 780x460 at (10, 10).
        int modalH = Math.Min(680, screenH - (OperatingSystem.IsAndroid() ? 20 : 60));

        int modalX = (screenW - modalW) / 2;
        int modalY = (screenH - modalH) / 2;

        // 2. Modal scrim backdrop
        Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.BgBackdrop);

        // Used both for drawing and as the hit area that decides whether a press counts as
        // outside.
        Rectangle modalRect = new(modalX, modalY, modalW, modalH);

        // 3. Close on outside touch/click (prevent closing on the same frame it was opened)
        Vector2 pointerPos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
        // Touch mode tests the tap position reported by InputState; mouse mode tests a fresh left
        // press at the cursor. A press inside the modal never counts as outside.
        bool outsideInteraction = InputState.EffectiveInputMode == InputMode.Touch
            ? InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, modalRect)
            : Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(pointerPos, modalRect);

        // While the grace counter is positive it is decremented and outside input is ignored.
        // After it reaches zero, an outside press hides the modal and nothing more is drawn this
        // frame.
        if (_justOpenedFrames > 0)
            _justOpenedFrames--;
        else if (outsideInteraction)
        {
            IsVisible = false;
            return;
        }

        // 4. Render Modal Window Panel
        Raylib.DrawRectangleRounded(modalRect, 0.03f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(modalRect, 0.03f, 8, 1.5f, UITheme.AccentCyan);

        // Header title
        Raylib.DrawRectangleRounded(new Rectangle(modalX, modalY, modalW, 46), 0.03f, 8, UITheme.BgPanelAlt);
        IconSystem.DrawIcon(IconType.Eye, new Vector2(modalX + 26, modalY + 23), UITheme.IconSizeMedium, UITheme.AccentCyan, 2f);
        UITheme.DrawText(Localization.Loc.T("INSPETOR NEURAL & BIOMECÂNICO", "NEURAL & BIOMECHANICAL INSPECTOR"), modalX + 46, modalY + 15, UITheme.FontSizeMedium, UITheme.AccentCyan);

        // Educational / Technical toggle
        int toggleW = 118;
        // The fourth argument marks a button as selected. Passing FriendlyMode to one and its
        // negation to the other makes exactly one toggle appear active, and a press on either sets
        // the mode directly.
        if (UIButton.Draw(new Rectangle(modalX + 355, modalY + 10, toggleW, 26), Localization.Loc.T("DIDÁTICO", "DIDACTIC"), IconType.Sparkle, FriendlyMode, false,
            UITheme.AccentCyan, Localization.Loc.T("Visão didática dos sentidos, mente e decisões", "Didactic view of senses, mind and decisions"), UITheme.FontSizeSmall, ButtonLayout.IconAndText))
        {
            FriendlyMode = true;
        }
        if (UIButton.Draw(new Rectangle(modalX + 355 + toggleW + 6, modalY + 10, toggleW, 26), Localization.Loc.T("CONECTOMA", "CONNECTOME"), IconType.Dna, !FriendlyMode, false,
            UITheme.AccentViolet, Localization.Loc.T("Grafo completo de neurônios e conexões sinápticas", "Complete graph of neurons and synaptic connections"), UITheme.FontSizeSmall, ButtonLayout.IconAndText))
        {
            FriendlyMode = false;
        }

        // Export button & feedback notification
        int exportBtnW = 230;
        // Right-aligned so it ends 46 px before the modal edge, which leaves room for the 28 px
        // close button at modalW - 38.
        Rectangle exportBtnRect = new(modalX + modalW - exportBtnW - 46, modalY + 10, exportBtnW, 26);
        if (UIButton.Draw(exportBtnRect, Localization.Loc.T("EXPORTAR PARA HALL OF FAME", "EXPORT TO HALL OF FAME"), IconType.Sparkle, false, false,
            UITheme.AccentGold, Localization.Loc.T("Consagrar e transferir organismo campeão para o Hall of Fame do Editor", "Enshrine and transfer champion organism to Editor's Hall of Fame"), UITheme.FontSizeSmall))
        {
            // Locate active agent by creature ID (or clone last known genome)
            var target = eco.Creatures.FirstOrDefault(c => c.Id == InspectedCreatureId && c.IsAlive);
            // A living agent's current genome wins. Otherwise the genome passed for a dead
            // creature is used; with neither, the button does nothing.
            var exportGenome = target?.Genome ?? InspectedGenome;
            // For a living agent the bucket is computed from the agent. For a dead one it comes
            // from the inspected record, and it is "Unknown" when there is no record.
            string speciesBucket = target != null ? PhylogenyTracker.DetermineBucket(target) : (InspectedRecord?.BodyPlanBucket ?? "Unknown");

            if (exportGenome != null)
            {
                // Template fallback chain: the living agent's anatomy template, then the template
                // of an existing Hall of Fame entry for this bucket (only if it belongs to the
                // same creature), then the ecosystem's active template. The name and flag edits
                // below apply to the clone.
                var template = target?.AnatomyTemplate.Clone()
                    ?? (eco.Phylogeny.HallOfFame.TryGetValue(speciesBucket, out var prevHof) && prevHof.CreatureId == InspectedCreatureId ? prevHof.Template?.Clone() : null)
                    ?? eco.ActiveTemplate.Clone();
                // Example: bucket "Swimmer" with ID 42 yields the name "[HOF] Swimmer #42".
                template.Name = $"[HOF] {speciesBucket} #{InspectedCreatureId}";
                template.IsHallOfFame = true;
                template.AddToNativePool = false; // Do not automatically seed new creatures of the same type

                // Generation is the phase manager's current generation at export time. The
                // timestamp is the agent's age when it is alive, and the simulation time
                // otherwise.
                var hofEntry = new HallOfFameEntry
                {
                    BodyPlanBucket = speciesBucket,
                    CreatureId = InspectedCreatureId,
                    LineageId = exportGenome.LineageId,
                    Generation = eco.PhaseManager.CurrentGeneration,
                    Fitness = exportGenome.Fitness,
                    Genome = exportGenome.Clone(),
                    Template = template,
                    AchievedTimeStamp = target?.Metabolism.Age ?? eco.SimulationTime
                };

                // The Hall of Fame dictionary itself is the lock object. The write replaces any
                // existing entry for this bucket, whatever its fitness.
                lock (eco.Phylogeny.HallOfFame)
                {
                    eco.Phylogeny.HallOfFame[speciesBucket] = hofEntry;
                }

                // Persist template, clean JSON, and notify
                new Template.CreatureRepository().Save(template);
                // Export files go under Exports/HallOfFame in the application's base directory;
                // CreateDirectory leaves an existing directory as it is.
                string exportDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exports", "HallOfFame");
                Directory.CreateDirectory(exportDir);
                // Splitting on invalid file-name characters and joining the pieces drops those
                // characters: a bucket "Fin/Tail" becomes "FinTail".
                string safeSpecies = string.Concat(speciesBucket.Split(Path.GetInvalidFileNameChars()));
                // Example: bucket "FinTail", ID 42 and generation 7 give
                // hof_FinTail_id42_gen7.json.
                string exportPath = Path.Combine(exportDir, $"hof_{safeSpecies}_id{InspectedCreatureId}_gen{eco.PhaseManager.CurrentGeneration}.json");
                Evolution.NeuralMotor.GenomeExporter.ExportToJson(exportGenome, InspectedCreatureId, speciesBucket, exportPath);

                // Logging, sound and the notification come after the template save and JSON
                // export, so they run only once both writes have returned.
                eco.EventLog.LogHallOfFameRecord(speciesBucket, InspectedCreatureId, exportGenome.Fitness, eco.SimulationTime);
                AudioManager.Play(SoundEffectType.HallOfFameRecord, eco.Config, eco.SimulationTime);
                StatusNotification = Localization.Loc.T($"★ Salvo no Hall of Fame [{Localization.Loc.TranslateSpeciesName(speciesBucket)}] e transferido p/ o Editor!", $"★ Saved to Hall of Fame [{Localization.Loc.TranslateSpeciesName(speciesBucket)}] and transferred to Editor!");
                // Shown for 3.5 seconds of visible frames; see the countdown below.
                StatusNotificationTimer = 3.5;
            }
        }

        // Render transient export notification
        if (StatusNotificationTimer > 0 && !string.IsNullOrEmpty(StatusNotification))
        {
            // The decrement happens before drawing, so the text is still drawn on the frame where
            // the timer drops to zero or below.
            StatusNotificationTimer -= Raylib.GetFrameTime();
            // Placed at modalX + 380 on the header row.
            UITheme.DrawText(StatusNotification, modalX + 380, modalY + 17, UITheme.FontSizeSmall, UITheme.AccentGold);
        }

        // Close "X" button
        var closeRect = new Rectangle(modalX + modalW - 38, modalY + 10, 28, 26);
        // Hover uses the same pointer position as the outside test; in touch mode that is
        // InputState.PointerPosition.
        bool closeHover = Raylib.CheckCollisionPointRec(pointerPos, closeRect);
        Raylib.DrawRectangleRounded(closeRect, 0.2f, 4, closeHover ? UITheme.AccentCrimson : UITheme.ButtonNormalBg);
        UITheme.DrawText("X", (int)closeRect.X + 8, (int)closeRect.Y + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);

        // Same touch-versus-mouse split as the outside test. Hiding here does not return, so the
        // rest of this frame still draws, and the next Render call sees IsVisible false.
        if (InputState.EffectiveInputMode == InputMode.Touch
            ? InputState.IsTapOccurred && Raylib.CheckCollisionPointRec(InputState.TapPosition, closeRect)
            : closeHover && Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            IsVisible = false;
        }

        // Locate inspected agent in the ecosystem
        CreatureAgent? c = null;
        // Linear scan for a living agent with the inspected ID. A dead agent still in the list is
        // skipped, which lets the historical path handle it.
        foreach (var a in eco.Creatures)
        {
            if (a.Id == InspectedCreatureId && a.IsAlive)
            {
                c = a;
                break;
            }
        }

        // The content area sits below the 46 px header with 16 px side margins. A 1100x660 modal
        // gives a 1068x590 content area.
        int contentX = modalX + 16;
        int contentY = modalY + 56;
        int contentW = modalW - 32;
        int contentH = modalH - 70;

        // No living match. An explicitly set record wins; otherwise the first phylogeny record
        // with this ID is used.
        if (c == null)
        {
            // Historical Dead Creature Inspection: find record in phylogenetic log if not explicitly set
            var record = InspectedRecord ?? eco.Phylogeny.Records.Find(r => r.CreatureId == InspectedCreatureId);
            if (record != null)
            {
                // The historical view replaces both panes and ends the frame.
                RenderHistoricalView(record, eco, contentX, contentY, contentW, contentH);
                return;
            }
            else
            {
                if (eco.Creatures.Count > 0)
                {
                    // With no record either, the modal retargets to the first living creature in
                    // list order and writes its ID back, so later frames inspect that creature
                    // directly.
                    foreach (var alt in eco.Creatures)
                    {
                        if (alt.IsAlive)
                        {
                            c = alt;
                            InspectedCreatureId = alt.Id;
                            break;
                        }
                    }
                }

                if (c == null)
                {
                    // Reached only when no creature in the list is alive.
                    UITheme.DrawText(Localization.Loc.T("Nenhuma criatura viva disponível para inspeção.", "No living creature available for inspection."), contentX + 20, contentY + 20, UITheme.FontSizeRegular, UITheme.TextMuted);
                    return;
                }
            }
        }

        // --- Inspect Content Panes ---
        int leftPaneW = 540;
        // The left pane keeps a fixed 540 px width and the right pane takes the rest. That is 512
        // px in a 1068 px content area, but only 192 px in the Android example's 748 px.
        int leftPaneH = contentH;
        Rectangle leftPane = new(contentX, contentY, leftPaneW, leftPaneH);
        Raylib.DrawRectangleRounded(leftPane, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(leftPane, 0.02f, 6, 1f, UITheme.BorderSubtle);

        if (FriendlyMode)
        {
            // --- MODERN EDUCATIONAL MIND MAP VIEW ---
            DrawFriendlyMindMap(c, contentX + 12, contentY + 12, leftPaneW - 24, leftPaneH - 24, config);
        }
        else
        {
            // --- TECHNICAL NEURAL CONNECTOME (NEAT + CTRNN) ---
            UITheme.DrawText(Localization.Loc.T("CONECTOMA NEURAL TÉCNICO (NEAT + CTRNN)", "TECHNICAL NEURAL CONNECTOME (NEAT + CTRNN)"), contentX + 14, contentY + 12, UITheme.FontSizeSmall, UITheme.AccentCyan);
            // The connectome always shows the living agent's genome, not InspectedGenome.
            DrawNeuralGraph(c.Genome, contentX + 10, contentY + 36, leftPaneW - 20, leftPaneH - 50);
        }

        // The right column starts 16 px after the left pane.
        int rightPaneX = contentX + leftPaneW + 16;
        int rightPaneW = contentW - leftPaneW - 16;

        // CPG Oscillator Plot (top right)
        int cpgH = 200;
        Rectangle cpgRect = new(rightPaneX, contentY, rightPaneW, cpgH);
        Raylib.DrawRectangleRounded(cpgRect, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(cpgRect, 0.02f, 6, 1f, UITheme.BorderSubtle);
        UITheme.DrawText(Localization.Loc.T("OSCILADORES DE FASE CPG (RITMO DE NADO)", "CPG PHASE OSCILLATORS (SWIMMING RHYTHM)"), rightPaneX + 14, contentY + 10, UITheme.FontSizeSmall, UITheme.AccentGold);
        UITheme.DrawText(Localization.Loc.T("Sincroniza os músculos em ondas contínuas de nado", "Synchronizes muscles in continuous swimming waves"), rightPaneX + 14, contentY + 26, 10, UITheme.TextMuted);

        // The ring plot gets the card minus its 40 px title area and 10 px of padding, so it is
        // 150 px tall.
        DrawCPGPhaseRing(c, rightPaneX + 10, contentY + 40, rightPaneW - 20, cpgH - 50);

        // Genetic & Realtime Vitals (bottom right)
        int vitalsY = contentY + cpgH + 12;
        // The vitals card fills the rest below the CPG card: 590 - 200 - 12 = 378 px in the
        // desktop example.
        int vitalsH = contentH - cpgH - 12;
        Rectangle vitalsRect = new(rightPaneX, vitalsY, rightPaneW, vitalsH);
        Raylib.DrawRectangleRounded(vitalsRect, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(vitalsRect, 0.02f, 6, 1f, UITheme.BorderSubtle);
        UITheme.DrawText(Localization.Loc.T("PERFIL GENÉTICO, DIETA & PERFORMANCE", "GENETIC PROFILE, DIET & PERFORMANCE"), rightPaneX + 14, vitalsY + 12, UITheme.FontSizeSmall, UITheme.AccentGreen);

        // DrawGeneticProfile receives no height; its rows simply stack downward from the given y.
        DrawGeneticProfile(c, eco, rightPaneX + 14, vitalsY + 36, rightPaneW - 28);
    }

    /// <summary>
    /// Renders a modern, educational visual representation of the creature's cognitive loop:
    /// Perception (Senses) → Affect & Drives (Neurochemistry) → Actions (Motor Output).
    /// Designed for intuitive human readability without neurobiology degree.
    /// </summary>
    private void DrawFriendlyMindMap(CreatureAgent c, int x, int y, int w, int h, Config.SimulationConfig config)
    {
        // I. Header & Current Active Decision / Mood
        UITheme.DrawText(Localization.Loc.T("MAPA MENTAL & TOMADA DE DECISÃO EM TEMPO REAL", "REAL-TIME MIND MAP & DECISION MAKING"), x + 4, y, UITheme.FontSizeSmall, UITheme.AccentCyan);
        UITheme.DrawText(Localization.Loc.T("Como os sentidos da criatura são convertidos em ações no oceano:", "How creature senses are converted into actions in the ocean:"), x + 4, y + 18, 10, UITheme.TextMuted);

        // Cards stack downward from y0, and each one advances y0 by its height plus a 10 px gap.
        // The first three have fixed heights; the last takes whatever remains.
        int y0 = y + 36;

        // A. Current Decision / Behavioral State Indicator Card
        int decisionCardH = 58;
        var decisionRect = new Rectangle(x, y0, w, decisionCardH);

        // Any state other than the four listed falls to green. The icon, label and description
        // switches below use the same four cases with the same default.
        Color decisionColor = c.CurrentState switch
        {
            AgentBehaviorState.Hunting => UITheme.AccentCrimson,
            AgentBehaviorState.Evading => UITheme.AccentGold,
            AgentBehaviorState.Courtship => UITheme.AccentViolet,
            AgentBehaviorState.Scavenging => UITheme.AccentCyan,
            _ => UITheme.AccentGreen
        };

        Raylib.DrawRectangleRounded(decisionRect, 0.12f, 4, UITheme.BgPanelAlt);
        Raylib.DrawRectangleRoundedLines(decisionRect, 0.12f, 4, 1.4f, decisionColor);

        IconType stateIcon = c.CurrentState switch
        {
            AgentBehaviorState.Hunting => IconType.Meat,
            AgentBehaviorState.Evading => IconType.Lightning,
            AgentBehaviorState.Courtship => IconType.Sparkle,
            AgentBehaviorState.Scavenging => IconType.Info,
            _ => IconType.Food
        };

        // The icon is centred vertically on the card, 22 px in from the left.
        IconSystem.DrawIcon(stateIcon, new Vector2(decisionRect.X + 22, decisionRect.Y + decisionCardH / 2), 16, decisionColor);

        string stateLabel = c.CurrentState switch
        {
            AgentBehaviorState.Hunting => Localization.Loc.T("CAÇADA ATIVA (PREDAÇÃO)", "ACTIVE HUNTING (PREDATION)"),
            AgentBehaviorState.Evading => Localization.Loc.T("FUGA DE EMERGÊNCIA (EVADINDO AMEAÇA)", "EMERGENCY FLEEING (EVADING THREAT)"),
            AgentBehaviorState.Courtship => Localization.Loc.T("CORTE REPRODUTIVA (ACASALAMENTO)", "REPRODUCTIVE COURTSHIP (MATING)"),
            AgentBehaviorState.Scavenging => Localization.Loc.T("NECROFAGIA (CONSUMINDO RESTOS)", "SCAVENGING (CONSUMING REMAINS)"),
            _ => Localization.Loc.T("FORRAGEAMENTO (BUSCA DE PLÂNCTON)", "FORAGING (SEARCHING FOR PLANKTON)")
        };

        UITheme.DrawText(stateLabel, (int)decisionRect.X + 44, (int)decisionRect.Y + 10, 13, decisionColor);

        string stateDesc = c.CurrentState switch
        {
            AgentBehaviorState.Hunting => Localization.Loc.T("Presa detectada na visão! Alinhando mandíbulas para capturar biomassa.", "Prey detected in sight! Aligning jaws to capture biomass."),
            AgentBehaviorState.Evading => Localization.Loc.T("Predador perigoso avistado! Empuxo máximo nos músculos para escapar.", "Dangerous predator sighted! Maximum muscle thrust to escape."),
            AgentBehaviorState.Courtship => Localization.Loc.T("Bioluminescência ativa buscando cruzar com parceiro coespecífico.", "Active bioluminescence seeking mate with conspecific partner."),
            AgentBehaviorState.Scavenging => Localization.Loc.T("Rastreando pedaços de carne e carcaças caídas no solo oceânico.", "Tracking meat chunks and fallen carcasses on the ocean floor."),
            _ => Localization.Loc.T("Navegando no oceano em busca de fitoplâncton para recuperar energia.", "Cruising ocean in search of phytoplankton to regain energy.")
        };

        UITheme.DrawText(stateDesc, (int)decisionRect.X + 44, (int)decisionRect.Y + 30, 10, UITheme.TextSecondary);

        // Advances past the 58 px decision card and its gap.
        y0 += decisionCardH + 10;

        // B. Layer 1: EXTERNAL PERCEPTION (Senses)
        int sensesCardH = 135;
        var sensesRect = new Rectangle(x, y0, w, sensesCardH);
        Raylib.DrawRectangleRounded(sensesRect, 0.08f, 4, UITheme.BgPanelAlt);
        Raylib.DrawRectangleRoundedLines(sensesRect, 0.08f, 4, 1f, UITheme.BorderSubtle);

        UITheme.DrawText(Localization.Loc.T("1. PERCEPÇÃO SENSORIAL (Entradas dos Órgãos)", "1. SENSORY PERCEPTION (Organ Inputs)"), x + 12, y0 + 8, 12, UITheme.AccentGold);

        int sY = y0 + 28;
        // Gauge bars start at x + 160 and get w - 180 of width. With w = 516 that is 336, of which
        // DrawSenseGauge uses 246 for the bar itself.
        int sBarW = w - 180;
        int textLabelX = x + 160;

        // Sense 1: Food / Plankton Vision
        double foodVision = Math.Clamp((c.Sensors[7] + 1.0) * 0.5, 0, 1);
        // Sensor values are treated as lying in [-1, 1] and mapped to [0, 1]. A reading of 0.2
        // becomes 0.6, which is not above 0.6, so the status reads Searching.
        DrawSenseGauge(IconType.Eye, Localization.Loc.T("Visão Plâncton/Comida", "Plankton/Food Vision"), foodVision, x + 12, textLabelX, sY, sBarW, UITheme.AccentGreen, foodVision > 0.6 ? Localization.Loc.T("Visível", "Visible") : Localization.Loc.T("Buscando", "Searching"));
        sY += 25;

        // Sense 2: Predator Warning
        double predVision = Math.Clamp((c.Sensors[11] + 1.0) * 0.5, 0, 1);
        // Same mapping with a 0.5 threshold, so any raw reading above 0 reports a threat.
        DrawSenseGauge(IconType.Skull, Localization.Loc.T("Alerta Predadores", "Predator Warning"), predVision, x + 12, textLabelX, sY, sBarW, UITheme.AccentCrimson, predVision > 0.5 ? Localization.Loc.T("Ameaça!", "Threat!") : Localization.Loc.T("Seguro", "Safe"));
        sY += 25;

        // Sense 3: Antenna / Proximity Contact
        double antennaContact = Math.Clamp(Math.Max(Math.Abs(c.Sensors[24]), Math.Abs(c.Sensors[25])), 0, 1);
        // Takes the larger magnitude of two channels, so sign is ignored: readings of -0.4 and 0.1
        // give 0.4, which is above 0.3 and reads Contact.
        DrawSenseGauge(IconType.Antenna, Localization.Loc.T("Antenas / Toque", "Antennae / Touch"), antennaContact, x + 12, textLabelX, sY, sBarW, UITheme.AccentCyan, antennaContact > 0.3 ? Localization.Loc.T("Contato", "Contact") : Localization.Loc.T("Livre", "Clear"));
        sY += 25;

        // Sense 4: Cilia Flow Shear
        double ciliaFlow = Math.Clamp(Math.Max(Math.Abs(c.Sensors[26]), Math.Abs(c.Sensors[27])), 0, 1);
        // Same larger-magnitude rule over the next two channels, with a 0.4 threshold.
        DrawSenseGauge(IconType.Cilia, Localization.Loc.T("Cílios / Correnteza", "Cilia / Current"), ciliaFlow, x + 12, textLabelX, sY, sBarW, UITheme.AccentViolet, ciliaFlow > 0.4 ? Localization.Loc.T("Corrente Forte", "Strong Current") : Localization.Loc.T("Água Calma", "Calm Water"));

        y0 += sensesCardH + 10;

        // C. Layer 2: INTERNAL AFFECT & INTEROCEPTION (Neuromodulators)
        int affectCardH = 126;
        var affectRect = new Rectangle(x, y0, w, affectCardH);
        Raylib.DrawRectangleRounded(affectRect, 0.08f, 4, UITheme.BgPanelAlt);
        Raylib.DrawRectangleRoundedLines(affectRect, 0.08f, 4, 1f, UITheme.BorderSubtle);

        UITheme.DrawText(Localization.Loc.T("2. AFETO NEUROQUÍMICO & INTEROCEPÇÃO (Camada Límbica)", "2. NEUROCHEMICAL AFFECT & INTEROCEPTION (Limbic Layer)"), x + 12, y0 + 8, 12, UITheme.AccentViolet);

        // Without a layered brain, the gauges read from default(NeuromodulationState).
        var mod = c.LayeredBrain?.Neuromodulation ?? default(NeuromodulationState);

        // Two columns split the card: w = 516 gives barW = 244, and the second column starts 4 px
        // after the first column's width.
        int barW = (w - 28) / 2;
        int labelX1 = x + 12;
        int labelX2 = x + 16 + barW;
        int emY = y0 + 28;

        // Column 1
        DrawEmotionGauge(Localization.Loc.T("Fome:", "Hunger:"), mod.Hunger, labelX1, emY, barW, UITheme.AccentGold, $"{mod.Hunger:P0}");
        // These values are passed raw. DrawEmotionGauge clamps only the bar fill, so a value
        // outside [0, 1] still prints its actual percentage.
        DrawEmotionGauge(Localization.Loc.T("Medo:", "Fear:"), mod.Fear, labelX1, emY + 23, barW, UITheme.AccentCrimson, $"{mod.Fear:P0}");
        DrawEmotionGauge(Localization.Loc.T("Tédio:", "Boredom:"), mod.Boredom, labelX1, emY + 46, barW, UITheme.TextSecondary, $"{mod.Boredom:P0}");
        // The dopamine trace is signed, so the bar uses the [-1, 1] to [0, 1] mapping while the
        // label keeps the sign: a trace of 0.5 fills 75% and reads +0.5.
        double dopNormalized = Math.Clamp((mod.DopamineTrace + 1.0) * 0.5, 0, 1);
        DrawEmotionGauge(Localization.Loc.T("Dopamina:", "Dopamine:"), dopNormalized, labelX1, emY + 69, barW, UITheme.AccentCyan, $"{mod.DopamineTrace:+0.0;-0.0;0.0}");

        // Column 2
        DrawEmotionGauge(Localization.Loc.T("Contentamento:", "Contentment:"), mod.Contentment, labelX2, emY, barW, UITheme.AccentGreen, $"{mod.Contentment:P0}");
        DrawEmotionGauge(Localization.Loc.T("Agressividade:", "Aggression:"), mod.Aggression, labelX2, emY + 23, barW, UITheme.AccentCrimson, $"{mod.Aggression:P0}");
        DrawEmotionGauge(Localization.Loc.T("Familiaridade:", "Familiarity:"), mod.Familiarity, labelX2, emY + 46, barW, UITheme.AccentViolet, $"{mod.Familiarity:P0}");
        DrawEmotionGauge(Localization.Loc.T("Coesão Social:", "Social Cohesion:"), mod.SocialCohesion, labelX2, emY + 69, barW, UITheme.AccentGold, $"{mod.SocialCohesion:P0}");

        y0 += affectCardH + 10;

        // D. Layer 3: MOTOR ACTIONS & BIOMECHANICAL MUSCLES (Actions Output)
        int outputsCardH = h - (y0 - y);
        // The motor card gets the remaining height. Here y0 - y is 385, so h = 566 in the desktop
        // layout leaves 181 px. The Android example's h = 366 leaves a negative height, and the
        // card is skipped entirely.
        if (outputsCardH <= 70) return;

        var outputsRect = new Rectangle(x, y0, w, outputsCardH);
        Raylib.DrawRectangleRounded(outputsRect, 0.08f, 4, UITheme.BgPanelAlt);
        Raylib.DrawRectangleRoundedLines(outputsRect, 0.08f, 4, 1f, UITheme.BorderSubtle);

        UITheme.DrawText(Localization.Loc.T("3. AÇÕES MOTORAS & BIOMECÂNICA (Saídas)", "3. MOTOR ACTIONS & BIOMECHANICS (Outputs)"), x + 12, y0 + 8, 12, UITheme.AccentGreen);

        int outY = y0 + 28;

        // Muscle flexion levels
        double avgMusclePower = c.Muscles.Count > 0 ? c.Muscles.Average(m => Math.Abs(m.NeuralSignal)) : 0;
        // Thrust is the mean absolute neural signal over all muscles, or zero with no muscles. The
        // label prints it unclamped as a percentage, while the bar stops at full.
        DrawSenseGauge(IconType.Speed, Localization.Loc.T("Empuxo dos Músculos", "Muscle Thrust"), avgMusclePower, x + 12, textLabelX, outY, sBarW, UITheme.AccentCyan, $"{avgMusclePower:P0} {Localization.Loc.T("Força", "Force")}");
        outY += 26;

        // Mouth strike / jaw active?
        bool hasMouth = c.Mouth != null;
        // Mouth presence and type come from the living agent's Mouth here, whereas
        // DrawGeneticProfile decides diet from the anatomy template's joints; the two panes read
        // different sources.
        bool isCarnivore = c.Mouth?.Type == MouthType.Carnivore;
        string mouthAction = hasMouth ? (isCarnivore ? Localization.Loc.T("Ativa (Mandíbula Carnívora / Predação)", "Active (Carnivore Jaws / Predation)") : Localization.Loc.T("Ativa (Sifão Herbívoro / Filtração)", "Active (Herbivore Siphon / Filtration)")) : Localization.Loc.T("Ausente", "Absent");
        Color mouthColor = hasMouth ? (isCarnivore ? UITheme.AccentCrimson : UITheme.AccentGreen) : UITheme.TextMuted;

        IconSystem.DrawIcon(hasMouth ? (isCarnivore ? IconType.Meat : IconType.Food) : IconType.Mouth, new Vector2(x + 19, outY + 8), 12, mouthColor);
        UITheme.DrawText(Localization.Loc.T("Mandíbula / Boca:", "Jaws / Mouth:"), x + 31, outY + 2, 11, UITheme.TextSecondary);
        UITheme.DrawText(mouthAction, textLabelX, outY + 2, 11, mouthColor);
        outY += 20;

        // Reproductive action
        double courtshipDisplay = c.Genome.CPG?.DisplayIntensity ?? 0;
        bool isReceptiveToMating = c.Metabolism.IsReceptiveToMating(config);
        // Priority order: a courtship display above 0.25 shows its intensity and bond count, else
        // mating receptivity per metabolism and config, else inactive. The icon and text colours
        // below repeat the same three-way test.
        string reproActionStatus = courtshipDisplay > 0.25 ? $"{courtshipDisplay:P0} ({Localization.Loc.T("Cortejando | Vínculos:", "Courting | Bonds:")} {c.TotalLiveMatingBondsFormed})" : (isReceptiveToMating ? $"{Localization.Loc.T("Receptiva (Vínculos:", "Receptive (Bonds:")} {c.TotalLiveMatingBondsFormed})"
            : Localization.Loc.T("Inativa / Imatura", "Inactive / Immature"));

        IconSystem.DrawIcon(IconType.Sparkle, new Vector2(x + 19, outY + 8), 12, courtshipDisplay > 0.25 ? UITheme.AccentGold : (isReceptiveToMating ? UITheme.AccentGreen : UITheme.TextMuted));
        UITheme.DrawText(Localization.Loc.T("Exibição & Corte:", "Display & Courtship:"), x + 31, outY + 2, 11, UITheme.TextSecondary);
        UITheme.DrawText(reproActionStatus, textLabelX, outY + 2, 11, courtshipDisplay > 0.25 ? UITheme.AccentGold : (isReceptiveToMating ? UITheme.AccentGreen : UITheme.TextMuted));
        outY += 22;

        // Neural Capacity Summary Line
        int memoryNodes = c.Genome.Nodes.Count(n => n.Type == NodeType.Memory);
        // Only enabled connections are counted, and a weight of exactly zero counts as excitatory.
        int activeSynapses = c.Genome.Connections.Count(cn => cn.Enabled && cn.Weight >= 0);
        int inhibitedSynapses = c.Genome.Connections.Count(cn => cn.Enabled && cn.Weight < 0);

        // The sensor count is SensoryArray.SensorCount and is not derived from the genome.
        UITheme.DrawText(Localization.Loc.T($"Cérebro NEAT: {c.Genome.Nodes.Count} nós ({memoryNodes} memórias CTRNN, {SensoryArray.SensorCount} sensores) | {activeSynapses} (+) / {inhibitedSynapses} (-)", $"NEAT Brain: {c.Genome.Nodes.Count} nodes ({memoryNodes} CTRNN memories, {SensoryArray.SensorCount} sensors) | {activeSynapses} (+) / {inhibitedSynapses} (-)"),
            x + 12, outY, 10, UITheme.TextMuted);
    }

    // Helper: simple high-contrast bar gauge for emotional neuromodulators
    private static void DrawEmotionGauge(string label, double val, int gx, int gy, int gw, Color accent, string status)
    {
        UITheme.DrawText(label, gx, gy + 1, 10, UITheme.TextSecondary);
        int barX = gx + 95;
        // The bar starts 95 px after the label and is gw - 145 wide, never under 40. gw = 244
        // gives 99 px, and the status text goes 6 px after the bar's end.
        int usableW = Math.Max(40, gw - 145);

        // Gauge background
        Raylib.DrawRectangleRounded(new Rectangle(barX, gy + 2, usableW, 9), 0.3f, 3, UITheme.ButtonNormalBg);

        // Filled portion
        float fillW = (float)(usableW * Math.Clamp(val, 0, 1));
        // The fill width uses the value clamped to [0, 1], so the bar never overruns its
        // background.
        Raylib.DrawRectangleRounded(new Rectangle(barX, gy + 2, fillW, 9), 0.3f, 3, accent);

        // Status indicator label
        UITheme.DrawText(status, barX + usableW + 6, gy + 1, 9, accent);
    }

    // Helper: simple high-contrast bar visualizer for raw sensory values
    private static void DrawSenseGauge(IconType icon, string label, double value, int labelX, int barX, int y, int barW, Color accent, string statusText)
    {
        // With an icon, the label shifts 19 px right of labelX; IconType.None draws the label at
        // labelX itself.
        if (icon != IconType.None)
        {
            // Draw the icon first, then the text offset slightly to the right
            IconSystem.DrawIcon(icon, new Vector2(labelX + 8, y + 8), 12, accent);
            UITheme.DrawText(label, labelX + 19, y + 2, 11, UITheme.TextSecondary);
        }
        else
        {
            // Directly left-align text without adding any padding gap
            UITheme.DrawText(label, labelX, y + 2, 11, UITheme.TextSecondary);
        }

        // Bar background
        Raylib.DrawRectangleRounded(new Rectangle(barX, y + 3, (barW - 90), 11), 0.3f, 4, UITheme.ButtonNormalBg);

        // Bar fill
        float fillW = (float)((barW - 90) * Math.Clamp(value, 0, 1));
        // The bar is barW - 90 wide, and the status text starts at barX + barW - 80, 10 px past
        // the bar's end.
        Raylib.DrawRectangleRounded(new Rectangle(barX, y + 3, fillW, 11), 0.3f, 4, accent);

        // Label on the right end
        UITheme.DrawText(statusText, barX + barW - 80, y + 2, 10, accent);
    }

    // --- NEURAL GRAPH PLOTTING ---

    private void DrawNeuralGraph(NeatGenome genome, int x, int y, int w, int h)
    {
        // A genome with no nodes draws nothing, not even the column labels or legend.
        if (genome.Nodes.Count == 0) return;

        // Group nodes by depth layers (Inputs at 0.0, Hidden at 0.5, Outputs at 1.0)
        var inputs = new List<NeatNodeGene>();
        var hidden = new List<NeatNodeGene>();
        var outputs = new List<NeatNodeGene>();

        foreach (var n in genome.Nodes)
        {
            // The column is chosen from Layer: at most 0.05 is input, at least 0.95 is output,
            // anything between is hidden. Colour later comes from Type, so a node's column and
            // colour are decided separately.
            if (n.Layer <= 0.05) inputs.Add(n);
            else if (n.Layer >= 0.95) outputs.Add(n);
            else hidden.Add(n);
        }

        // Layout coordinates
        int colInX = x + 35;
        // Input and output columns sit 35 px in from each side, hidden nodes at the centre.
        int colHidX = x + w / 2;
        int colOutX = x + w - 35;

        // Draw column labels
        UITheme.DrawText(Localization.Loc.T("SENSORES (Entrada)", "SENSORS (Input)"), colInX - 25, y + 2, 10, UITheme.AccentGold);
        UITheme.DrawText(Localization.Loc.T("INTERNEURÔNIOS", "INTERNEURONS"), colHidX - 35, y + 2, 10, UITheme.AccentViolet);
        UITheme.DrawText(Localization.Loc.T("MOTORES (Saída)", "MOTORS (Output)"), colOutX - 35, y + 2, 10, UITheme.AccentGreen);

        // Subsample nodes if too many to prevent CPU rendering bottlenecks
        // Max 16 inputs, 12 hidden, 12 outputs
        int sampleIn = Math.Min(16, inputs.Count);
        // Only the first nodes of each list, in genome order, are placed: up to 16, 12 and 12.
        // Nodes past those limits get no position.
        int sampleHid = Math.Min(12, hidden.Count);
        int sampleOut = Math.Min(12, outputs.Count);

        // Maps node ID to screen position, and it also serves as the set of drawn nodes, so
        // connections touching an unplaced node are skipped below.
        var drawnNodeCoords = new Dictionary<int, Vector2>();

        // Plot Input Nodes
        for (int i = 0; i < sampleIn; i++)
        {
            // Rows spread evenly over h - 60 px: 16 inputs in a 540 px tall area are 32 px apart.
            // Math.Max avoids dividing by zero for a single node and puts it on the top row.
            float nodeY = y + 28 + i * ((h - 60f) / Math.Max(1, sampleIn - 1));
            drawnNodeCoords[inputs[i].Id] = new Vector2(colInX, nodeY);
        }

        // Plot Hidden Nodes
        for (int i = 0; i < sampleHid; i++)
        {
            // Hidden rows start 8 px lower and span h - 75, so they sit offset from the input and
            // output rows.
            float nodeY = y + 36 + i * ((h - 75f) / Math.Max(1, sampleHid - 1));
            drawnNodeCoords[hidden[i].Id] = new Vector2(colHidX, nodeY);
        }

        // Plot Output Nodes
        for (int i = 0; i < sampleOut; i++)
        {
            float nodeY = y + 28 + i * ((h - 60f) / Math.Max(1, sampleOut - 1));
            drawnNodeCoords[outputs[i].Id] = new Vector2(colOutX, nodeY);
        }

        // Draw Synapses first (so nodes are drawn on top)
        foreach (var conn in genome.Connections)
        {
            // Disabled connections are never drawn. An enabled one is drawn only if both of its
            // endpoints were placed.
            if (!conn.Enabled) continue;
            if (drawnNodeCoords.TryGetValue(conn.InNodeId, out var p1) &&
                drawnNodeCoords.TryGetValue(conn.OutNodeId, out var p2))
            {
                // Excitatory = teal, Inhibitory = red
                var color = conn.Weight >= 0
                    ? new Color(0, 220, 160, 140)
                    : new Color(255, 60, 80, 140);
                // Thickness is |weight| x 1.5 clamped to 0.8..3.5: weight 2 draws 3.0 px, and
                // weight -0.3 draws the 0.8 px minimum.
                float thick = (float)Math.Clamp(Math.Abs(conn.Weight) * 1.5f, 0.8f, 3.5f);
                Raylib.DrawLineEx(p1, p2, thick, color);
            }
        }

        // Draw Nodes
        Vector2 mousePos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
        foreach (var kvp in drawnNodeCoords)
        {
            var pos = kvp.Value;
            // Looks up the gene by ID with a linear Find for each placed node, at most 40 per
            // frame.
            NeatNodeGene? nodeGene = genome.Nodes.Find(n => n.Id == kvp.Key);

            // These defaults stay when the gene is not found or its Type is none of Memory, Output
            // or Input.
            Color nodeColor = UITheme.AccentCyan;
            string typeAlt = Localization.Loc.T("Interneurônio", "Interneuron");
            if (nodeGene != null)
            {
                if (nodeGene.Type == NodeType.Memory)
                {
                    nodeColor = UITheme.AccentGold;
                    typeAlt = Localization.Loc.T("Memória Recorrente CTRNN", "CTRNN Recurrent Memory");
                }
                else if (nodeGene.Type == NodeType.Output)
                {
                    nodeColor = UITheme.AccentGreen;
                    typeAlt = Localization.Loc.T("Saída Motora / Ação", "Motor Output / Action");
                }
                else if (nodeGene.Type == NodeType.Input)
                {
                    nodeColor = UITheme.TextSecondary;
                    typeAlt = Localization.Loc.T("Sensor Ambiental", "Environmental Sensor");
                }
            }

            // Hover is a 7 px radius around the node centre. A hovered node is enlarged, gets a
            // bright outline and has a tooltip queued through UIButton.
            bool nodeHover = Vector2.Distance(mousePos, pos) <= 7f;
            Raylib.DrawCircleV(pos, nodeHover ? 7.5f : 5.5f, nodeColor);
            Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, nodeHover ? 7.5f : 5.5f, nodeHover ? UITheme.TextPrimary : UITheme.BorderSubtle);

            // Node hover tooltip
            if (nodeHover && nodeGene != null)
            {
                UIButton.QueueTooltip($"{typeAlt} #{nodeGene.Id} | {Localization.Loc.T("Ativação", "Activation")}: {nodeGene.Activation:F2}", mousePos);
            }
        }

        // Legend footer
        int legendY = y + h - 16;
        // Legend counts are the full list sizes, not the sampled counts drawn above.
        UITheme.DrawText(Localization.Loc.T($"Nós: {inputs.Count} Entradas | {hidden.Count} Ocultos | {outputs.Count} Saídas", $"Nodes: {inputs.Count} Inputs | {hidden.Count} Hidden | {outputs.Count} Outputs"), x + 10, legendY, 10, UITheme.TextMuted);

        // Legend items start 240 px from the right edge and step rightward by 88, then 78 px.
        int legX = x + w - 240;
        Raylib.DrawCircle(legX + 4, legendY + 5, 4f, new Color(0, 220, 160, 255));
        UITheme.DrawText(Localization.Loc.T("Excitatório (+)", "Excitatory (+)"), legX + 12, legendY, 10, UITheme.TextSecondary);
        legX += 88;
        Raylib.DrawCircle(legX + 4, legendY + 5, 4f, new Color(255, 60, 80, 255));
        UITheme.DrawText(Localization.Loc.T("Inibitório (-)", "Inhibitory (-)"), legX + 12, legendY, 10, UITheme.TextSecondary);
        legX += 78;
        Raylib.DrawCircle(legX + 4, legendY + 5, 4f, UITheme.AccentGold);
        UITheme.DrawText(Localization.Loc.T("Memória", "Memory"), legX + 12, legendY, 10, UITheme.TextSecondary);
    }

    // --- CPG OSCILLATOR PHASE RING PLOT ---

    private void DrawCPGPhaseRing(CreatureAgent c, int x, int y, int w, int h)
    {
        // Falls back to a text notice when the agent has no CPG or the CPG drives no muscles.
        if (c.CPG == null || c.CPG.MuscleCount == 0)
        {
            UITheme.DrawText(Localization.Loc.T("Nenhum oscilador CPG ativo.", "No active CPG oscillator."), x + 20, y + 20, 12, UITheme.TextMuted);
            return;
        }

        // The ring centre sits 75 px into the area and is vertically centred, so it is 75 px down
        // in the 150 px area of the desktop layout.
        Vector2 center = new Vector2(x + 75, y + h / 2);
        float ringRadius = 50f;

        // Draw background reference ring
        Raylib.DrawCircleLines((int)center.X, (int)center.Y, ringRadius, UITheme.BorderSubtle);
        Raylib.DrawCircleLines((int)center.X, (int)center.Y, ringRadius * 0.5f, new Color(40, 50, 70, 255));
        UITheme.DrawText(Localization.Loc.T("Onda (0°-360°)", "Wave (0°-360°)"), (int)center.X - 35, (int)center.Y - 5, 9, UITheme.TextMuted);

        int mCount = c.CPG.MuscleCount;
        // Each muscle's phase is used as radians on the 50 px ring, drawn as a marker with a spoke
        // from the centre. Phase 0 lies to the right and π/2 below, because screen y grows
        // downward.
        for (int mIdx = 0; mIdx < mCount; mIdx++)
        {
            double phase = c.CPG.GetPhase(mIdx);
            float markerX = center.X + (float)Math.Cos(phase) * ringRadius;
            float markerY = center.Y + (float)Math.Sin(phase) * ringRadius;

            // Colours repeat every eight muscles, since the index is taken modulo the palette
            // length.
            var markerColor = SpeciesPalette[mIdx % SpeciesPalette.Length];
            Raylib.DrawCircleV(new Vector2(markerX, markerY), 4.5f, markerColor);
            Raylib.DrawLineV(center, new Vector2(markerX, markerY), Raylib.ColorAlpha(markerColor, 0.4f));
        }

        // Live Muscle Activation Metrics Panel (right side)
        int metricsX = x + 160;
        int metricsY = y + 6;
        // In the desktop right pane this area is 492 px wide, giving metricsW = 322 and 212 px
        // bars that start 75 px after each name.
        int metricsW = w - 170;

        // At most six muscles get bars, and c.Muscles is read by the same index as the CPG phases.
        int shown = Math.Min(6, mCount);
        for (int i = 0; i < shown; i++)
        {
            // The signal is mapped from [-1, 1] to [0, 1]: -0.5 gives 0.25 and prints 25%. Only
            // the bar is clamped, not the percentage text.
            double signal = (c.Muscles[i].NeuralSignal + 1.0) * 0.5; // 0 to 1
            // The first three indices get fixed names; the rest get a generic numbered label.
            string muscName = i switch
            {
                0 => Localization.Loc.T("M#1 Cauda", "M#1 Tail"),
                1 => Localization.Loc.T("M#2 Flanco E", "M#2 L-Flank"),
                2 => Localization.Loc.T("M#3 Flanco D", "M#3 R-Flank"),
                _ => Localization.Loc.T($"M#{i + 1} Músculo", $"M#{i + 1} Muscle")
            };

            UITheme.DrawText(muscName, metricsX, metricsY + i * 22, 10, UITheme.TextSecondary);

            // Muscle Bar
            Raylib.DrawRectangleRounded(new Rectangle(metricsX + 75, metricsY + i * 22, metricsW - 110, 12), 0.2f, 4, UITheme.ButtonNormalBg);
            Raylib.DrawRectangleRounded(new Rectangle(metricsX + 75, metricsY + i * 22, (float)((metricsW - 110) * Math.Clamp(signal, 0, 1)), 12), 0.2f, 4, SpeciesPalette[i % SpeciesPalette.Length]);
            UITheme.DrawText($"{(int)(signal * 100)}%", metricsX + metricsW - 28, metricsY + i * 22, 10, UITheme.TextMuted);
        }
    }

    // --- GENETIC VITALS PLOT ---

    private void DrawGeneticProfile(CreatureAgent c, EcosystemManager eco, int x, int y, int w)
    {
        bool android = OperatingSystem.IsAndroid();
        // On Android rows are 26 px apart instead of 20, and several rows switch from an 11 px
        // font to FontSizeSmall.
        int spacing = android ? 26 : 20;
        int cy = y;

        // 1. Morphology & Species ID
        IconSystem.DrawIcon(IconType.Dna, new Vector2(x + 7, cy + 7), 12, UITheme.AccentCyan);
        UITheme.DrawText($"{Localization.Loc.T("Morfologia", "Morphology")}: {Localization.Loc.TranslateSpeciesName(c.AnatomyTemplate.Name)} | {Localization.Loc.T("Espécie", "Species")}: #{c.SpeciesId}", x + 18, cy, UITheme.FontSizeSmall, UITheme.AccentCyan);
        cy += spacing;

        // 2. Diet / Strategy
        bool isCarnivore = c.AnatomyTemplate.Joints.Exists(j => j.HasMouth && j.MouthType == MouthType.Carnivore);
        // Carnivore here means at least one anatomy-template joint has a carnivore mouth.
        // Otherwise the row reports herbivore, including for a body with no mouth at all.
        IconSystem.DrawIcon(isCarnivore ? IconType.Meat : IconType.Food, new Vector2(x + 7, cy + 7), 12, isCarnivore ? UITheme.AccentCrimson : UITheme.AccentGreen);
        UITheme.DrawText(Localization.Loc.T("Dieta / Hábito:", "Diet / Habit:") + " " + (isCarnivore ? Localization.Loc.T("Carnívora (Predador Ativo)", "Carnivore (Active Predator)") : Localization.Loc.T("Herbívora (Filtrador de Plâncton)", "Herbivore (Plankton Filterer)")), x + 18, cy, UITheme.FontSizeSmall, isCarnivore ? UITheme.AccentCrimson : UITheme.AccentGreen);
        cy += spacing;

        // 3. Energy Vitals
        double eFrac = c.Metabolism.Energy / Math.Max(1.0, c.Metabolism.MaxEnergy);
        // The divisor is at least 1, so a zero maximum cannot divide by zero: 300 of 400 J shows
        // 75%.
        IconSystem.DrawIcon(IconType.Lightning, new Vector2(x + 7, cy + 7), 12, UITheme.AccentGold);
        UITheme.DrawText($"{Localization.Loc.T("Reserva Vital:", "Vital Energy:")} {c.Metabolism.Energy:F0} / {c.Metabolism.MaxEnergy:F0} J ({eFrac:P0} {Localization.Loc.T("Saciedade", "Satiation")})", x + 18, cy, UITheme.FontSizeSmall, UITheme.AccentGold);
        cy += spacing;

        // 4. Fitness & Ancestry
        IconSystem.DrawIcon(IconType.Check, new Vector2(x + 7, cy + 7), 12, UITheme.AccentGreen);
        // Fitness comes from the living genome, so it changes as the agent keeps scoring.
        UITheme.DrawText($"{Localization.Loc.T("Aptidão Evolutiva (Fitness):", "Evolutionary Fitness:")} {c.Genome.Fitness:F1} pts", x + 18, cy, UITheme.FontSizeSmall, UITheme.AccentGreen);
        cy += spacing;

        IconSystem.DrawIcon(IconType.Model, new Vector2(x + 7, cy + 7), 12, UITheme.TextSecondary);
        UITheme.DrawText($"{Localization.Loc.T("Ancestrais: Progenitor A=", "Ancestors: Parent A=")}#{c.Genome.ParentAId}, {Localization.Loc.T("Progenitor B=", "Parent B=")}#{c.Genome.ParentBId}", x + 18, cy, android ? UITheme.FontSizeSmall : 11, UITheme.TextSecondary);
        cy += spacing;

        IconSystem.DrawIcon(IconType.Speed, new Vector2(x + 7, cy + 7), 12, UITheme.TextSecondary);
        UITheme.DrawText($"{Localization.Loc.T("Deslocamento:", "Traveled:")} {c.Metabolism.TotalDistanceTraveled:F0} px | {Localization.Loc.T("Biomassa:", "Biomass:")} {c.Metabolism.TotalBiomassGained:F0} J", x + 18, cy, android ? UITheme.FontSizeSmall : 11, UITheme.TextSecondary);
        cy += spacing;

        // 5. Neural network topology stats
        IconSystem.DrawIcon(IconType.Brain, new Vector2(x + 7, cy + 7), 12, UITheme.TextPrimary);
        // This synapse count includes disabled connections, unlike the mind map's line, which
        // counts only enabled ones.
        UITheme.DrawText(Localization.Loc.T($"Cérebro NEAT: {c.Genome.Nodes.Count} Nós ({c.Genome.Nodes.Count(n => n.Type == NodeType.Memory)} Memórias CTRNN), {c.Genome.Connections.Count} Sinapses", $"NEAT Brain: {c.Genome.Nodes.Count} Nodes ({c.Genome.Nodes.Count(n => n.Type == NodeType.Memory)} CTRNN Memories), {c.Genome.Connections.Count} Synapses"), x + 18, cy, android ? UITheme.FontSizeSmall : 11, UITheme.TextPrimary);
    }

    // --- HISTORICAL RECORD RENDERING ---

    private void RenderHistoricalView(PhylogenyRecord rec, EcosystemManager eco, int cx, int cy, int contentW, int contentH)
    {
        // Uses the same fixed 540 px left pane as the live layout, but the right side is a single
        // card of record fields instead of the CPG and vitals cards.
        int leftPaneW = 540;
        int leftPaneH = contentH;
        Rectangle leftPane = new(cx, cy, leftPaneW, leftPaneH);
        Raylib.DrawRectangleRounded(leftPane, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(leftPane, 0.02f, 6, 1f, UITheme.BorderSubtle);

        UITheme.DrawText(Localization.Loc.T($"CONECTOMA HISTÓRICO (Organismo #{rec.CreatureId})", $"HISTORICAL CONNECTOME (Organism #{rec.CreatureId})"), cx + 14, cy + 12, UITheme.FontSizeSmall, UITheme.AccentCyan);

        var hofGenome = InspectedGenome;
        // Genome priority: the genome passed to InspectHistoricalRecord, otherwise the current
        // Hall of Fame genome for the record's bucket, but only when that entry belongs to this
        // creature.
        if (hofGenome == null && eco.Phylogeny.HallOfFame.TryGetValue(rec.BodyPlanBucket, out var entry) && entry.CreatureId == rec.CreatureId)
        {
            hofGenome = entry.Genome;
        }

        // With a genome the connectome is drawn exactly as for a living creature, so its node
        // activations are whatever values the stored genes hold.
        if (hofGenome != null)
        {
            DrawNeuralGraph(hofGenome, cx + 10, cy + 36, leftPaneW - 20, leftPaneH - 50);
        }
        else
        {
            // Without any genome, the pane shows the record's stored fitness instead of a graph.
            UITheme.DrawText(Localization.Loc.T("Genoma arquivado em log filogenético.", "Genome archived in phylogenetic log."), cx + 20, cy + 50, UITheme.FontSizeRegular, UITheme.TextMuted);
            UITheme.DrawText($"{Localization.Loc.T("Aptidão Registrada:", "Recorded Fitness:")} {rec.Fitness:F1}", cx + 20, cy + 75, UITheme.FontSizeSmall, UITheme.AccentGold);
        }

        // Right pane: Historical vitals & stats
        int rightX = cx + leftPaneW + 16;
        int rightW = contentW - leftPaneW - 16;

        Rectangle rightPane = new(rightX, cy, rightW, contentH);
        Raylib.DrawRectangleRounded(rightPane, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(rightPane, 0.02f, 6, 1f, UITheme.BorderSubtle);

        UITheme.DrawText(Localization.Loc.T("REGISTRO FILOGENÉTICO HISTÓRICO", "HISTORICAL PHYLOGENETIC RECORD"), rightX + 14, cy + 12, UITheme.FontSizeSmall, UITheme.AccentGold);

        int sx = rightX + 14;
        int sy = cy + 40;
        // Rows step 22 px, and the timestamp row adds 10 px more before the badge.
        int step = 22;

        UITheme.DrawText($"{Localization.Loc.T("ID da Criatura:", "Creature ID:")} #{rec.CreatureId}", sx, sy, UITheme.FontSizeRegular, UITheme.TextPrimary); sy += step;
        UITheme.DrawText($"{Localization.Loc.T("Plano Corporal (Bucket):", "Body Plan (Bucket):")} {Localization.Loc.TranslateSpeciesName(rec.BodyPlanBucket)}", sx, sy, UITheme.FontSizeSmall, UITheme.AccentCyan); sy += step;
        UITheme.DrawText($"{Localization.Loc.T("Geração:", "Generation:")} #{rec.Generation} | {Localization.Loc.T("Linhagem:", "Lineage:")} #{rec.LineageId}", sx, sy, UITheme.FontSizeSmall, UITheme.TextSecondary); sy += step;
        UITheme.DrawText($"{Localization.Loc.T("Ancestrais: Pai A=", "Ancestors: Parent A=")}#{rec.ParentAId}, {Localization.Loc.T("Pai B=", "Parent B=")}#{rec.ParentBId}", sx, sy, UITheme.FontSizeSmall, UITheme.TextSecondary); sy += step;
        UITheme.DrawText($"{Localization.Loc.T("Aptidão Final Alcançada:", "Final Fitness Achieved:")} {rec.Fitness:F1}", sx, sy, UITheme.FontSizeRegular, UITheme.AccentGreen); sy += step;
        UITheme.DrawText($"{Localization.Loc.T("Timestamp de Registro:", "Recorded Timestamp:")} {rec.TimeStamp:F1}s", sx, sy, OperatingSystem.IsAndroid() ? UITheme.FontSizeSmall : 11, UITheme.TextMuted); sy += step + 10;

        // Is this a Hall of Fame record?
        if (eco.Phylogeny.HallOfFame.TryGetValue(rec.BodyPlanBucket, out var hofEntry) && hofEntry.CreatureId == rec.CreatureId)
        {
            // The badge appears only while this record is the current Hall of Fame holder for its
            // bucket. A later export to the same bucket replaces the entry, and the badge no
            // longer shows for this record.
            Rectangle hofRect = new(sx, sy, rightW - 28, 40);
            Raylib.DrawRectangleRounded(hofRect, 0.15f, 4, UITheme.BgPanelAlt);
            Raylib.DrawRectangleRoundedLines(hofRect, 0.15f, 4, 1.2f, UITheme.AccentGold);
            IconSystem.DrawIcon(IconType.Sparkle, new Vector2(sx + 22, sy + 20), 16, UITheme.AccentGold);
            UITheme.DrawText(Localization.Loc.T("CAMPEÃO DO HALL OF FAME", "HALL OF FAME CHAMPION"), sx + 38, sy + 13, UITheme.FontSizeSmall, UITheme.AccentGold);
        }
    }
}
