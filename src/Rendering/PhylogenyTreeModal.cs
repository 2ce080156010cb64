/*
 * Draws the phylogenetic tree as a modal panel over the simulation, and does its own input
 * handling, layout and drawing inside Render, which must be called once per frame. Each visible
 * frame it handles the close, filter, export and centering controls first. It then lays out
 * eco.Phylogeny.Records in world space, one horizontal row per lineage and one column per
 * generation. It maps those points to screen space through the pan and zoom that persist between
 * frames, draws parent-to-child step edges under the nodes, and opens the inspector for a clicked
 * node. Centering is deferred through a flag, because the fitting zoom depends on the layout that
 * is only computed later in the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Raylib_cs;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Config;
using Evolution.Localization;
using Evolution.Template;

namespace Evolution.Rendering;

/// <summary>
/// Modal interativo de Árvore Filogenética (Phylogenetic Tree).
/// Descreve as descendências geracionais e as linhagens históricas das criaturas.
/// Permite pan & zoom sobre a árvore.
/// </summary>
public sealed class PhylogenyTreeModal
{
    /// <summary>
    /// Cleared and refilled during every node pass; when nodes overlap, the last one in
    /// recordsToRender order under the pointer wins.
    /// </summary>
    private PhylogenyRecord? _hoveredRecord = null;
    /// <summary>
    /// When true and the Hall of Fame has entries, only records from Hall of Fame lineages are laid
    /// out; each toggle also requests recentering.
    /// </summary>
    public bool OnlyHallOfFameLineages { get; set; } = true;
    /// <summary>
    /// Screen-space pixel offset added after zoom is applied, so a drag moves the tree exactly with
    /// the cursor; it is clamped every frame against the current layout.
    /// </summary>
    private Vector2 _panOffset = new Vector2(0f, 0f);
    /// <summary>
    /// User zoom is held to 0.35–2.5, while automatic centering picks a value in 0.45–1.15.
    /// </summary>
    private float _zoom = 1.0f;
    private int _selectedCreatureId = -1;
    /// <summary>
    /// Starts true so the first visible frame fits the tree to the viewport.
    /// </summary>
    private bool _needsCentering = true;
    /// <summary>
    /// Visibility seen on the previous Render call, used to detect the frame on which the modal
    /// opens.
    /// </summary>
    private bool _prevVisible = false;
    /// <summary>
    /// Number of remaining frames during which an outside click cannot close the modal; set to 4 on
    /// opening.
    /// </summary>
    private int _justOpenedFrames = 0;

    public bool IsVisible { get; set; } = false;

    /// <summary>
    /// Only raises the flag; zoom and pan are recomputed on the next visible Render, once the tree
    /// bounds are known.
    /// </summary>
    public void ResetView()
    {
        _needsCentering = true;
    }

    public void Render(EcosystemManager eco, CreatureInspectorModal inspectorModal, SimulationConfig config)
    {
        // Resetting here makes the next visible frame count as a fresh opening, which restarts the
        // grace frames.
        if (!IsVisible)
        {
            _prevVisible = false;
            _justOpenedFrames = 0;
            return;
        }

        // The key that opened the tree this frame (T or D-pad left) must not close it again.
        bool openedThisFrame = !_prevVisible;
        if (!_prevVisible)
        {
            _prevVisible = true;
            // The click or tap that opened the modal may still read as pressed for a few frames,
            // and the grace period keeps it from counting as an outside click.
            _justOpenedFrames = 4;
        }

        int sw = Raylib.GetScreenWidth();
        int sh = Raylib.GetScreenHeight();

        // The panel is capped at 1140x700 and keeps a total margin of 20 px on Android and 60 px
        // elsewhere; for example, a 1280x720 desktop window gives 1140x660 at (70, 30).
        int panW = Math.Min(1140, sw - (System.OperatingSystem.IsAndroid() ? 20 : 60));
        int panH = Math.Min(700, sh - (System.OperatingSystem.IsAndroid() ? 20 : 60));
        int px = (sw - panW) / 2;
        int py = (sh - panH) / 2;

        Vector2 mouse = InputState.PointerPosition;
        Rectangle panelRect = new Rectangle(px, py, panW, panH);

        // Touch mode tests the tap position, while other modes test a left mouse press at the
        // pointer.
        bool clickedOutside = InputState.EffectiveInputMode == InputMode.Touch 
            ? InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, panelRect)
            : Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mouse, panelRect);

        // The counter goes down once per visible frame whether or not a click happened, so outside
        // clicks only take effect from the fifth frame after opening.
        if (_justOpenedFrames > 0)
        {
            _justOpenedFrames--;
        }
        else if (clickedOutside)
        {
            IsVisible = false;
            return;
        }

        // Escape and the gamepad cancel button close the modal at any time; T and D-pad left only
        // close it after the opening frame.
        if (Raylib.IsKeyPressed(KeyboardKey.Escape) || InputState.GamepadCancel || (!openedThisFrame && (Raylib.IsKeyPressed(KeyboardKey.T) || InputState.GamepadDPadLeft)))
        {
            IsVisible = false;
            return;
        }

        if (Raylib.IsKeyPressed(KeyboardKey.C))
        {
            _needsCentering = true;
        }

        // Alternador de filtro ao vivo (tecla F)
        if (Raylib.IsKeyPressed(KeyboardKey.F))
        {
            OnlyHallOfFameLineages = !OnlyHallOfFameLineages;
            _needsCentering = true;
        }

        // Background Backdrop
        Raylib.DrawRectangle(0, 0, sw, sh, UITheme.BgBackdrop);
        Raylib.DrawRectangleRounded(panelRect, 0.03f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(panelRect, 0.03f, 8, 1.5f, UITheme.AccentGreen);

        // Painel Cabeçalho
        Rectangle headerRect = new Rectangle(px, py, panW, 48);
        Raylib.DrawRectangleRounded(headerRect, 0.03f, 8, UITheme.BgPanelAlt);

        // Título com Ícone DNA
        IconSystem.DrawIcon(IconType.Dna, new Vector2(px + 26, py + 24), UITheme.IconSizeMedium, UITheme.AccentGreen, 2.0f);
        UITheme.DrawText(Loc.T("ÁRVORE FILOGENÉTICA & LINHAGENS EVOLUTIVAS", "PHYLOGENETIC TREE & EVOLUTIONARY LINEAGES"), px + 46, py + 16, UITheme.FontSizeMedium, UITheme.AccentGreen);

        // Alternador de filtro (Hall of Fame / Todas as linhagens)
        int filterWidth = 195;
        // The header buttons are placed from right to left: the close button ends 10 px from the
        // edge, the filter button ends 10 px before the close button, and export and center each
        // sit 8 px to the left of the previous button.
        Rectangle filterRect = new Rectangle(px + panW - filterWidth - 48, py + 10, filterWidth, 28);
        string filterLabel = OnlyHallOfFameLineages
            ? Loc.T("Filtro: Hall of Fame [F]", "Filter: Hall of Fame [F]")
            : Loc.T("Filtro: Todas Linhagens [F]", "Filter: All Lineages [F]");

        if (UIButton.Draw(filterRect, filterLabel, IconType.List, OnlyHallOfFameLineages, false, UITheme.AccentGold, Loc.T("Alternar entre linhagens do Hall of Fame ou todas as registradas", "Toggle between Hall of Fame or all recorded lineages"), 0, ButtonLayout.IconAndText))
        {
            OnlyHallOfFameLineages = !OnlyHallOfFameLineages;
            _needsCentering = true;
        }

        // Botão Exportar Hall of Fame
        int exportWidth = 135;
        Rectangle exportRect = new Rectangle(px + panW - filterWidth - exportWidth - 56, py + 10, exportWidth, 28);

        if (UIButton.Draw(exportRect, Loc.T("EXPORTAR HOF", "EXPORT HOF"), IconType.Save, false, false, UITheme.AccentCyan, Loc.T("Exportar genomas e transferir modelos p/ o catálogo do Editor", "Export genomes and transfer templates to Editor catalog"), 0, ButtonLayout.IconAndText))
        {
            // The genome export runs first, and then each Hall of Fame template is saved as a
            // clone, so the stored entry keeps its own name and flag. Entries without a template
            // are skipped, and the saved name combines the Hall of Fame key with the creature id.
            GenomeExporter.ExportHallOfFameGenomes(eco.Phylogeny, null);
            var repository = new CreatureRepository();
            foreach (var kvp in eco.Phylogeny.HallOfFame)
            {
                var entry = kvp.Value;
                if (entry?.Template != null)
                {
                    var template = entry.Template.Clone();
                    template.Name = $"[HOF] {kvp.Key} #{entry.CreatureId}";
                    template.IsHallOfFame = true;
                    repository.Save(template);
                }
            }
        }

        // Centralizar Árvore Button
        int centerWidth = 115;
        Rectangle centerRect = new Rectangle(px + panW - filterWidth - exportWidth - centerWidth - 64, py + 10, centerWidth, 28);

        if (UIButton.Draw(centerRect, Loc.T("CENTRALIZAR", "CENTER"), IconType.Target, false, false, UITheme.AccentGreen, Loc.T("Centralizar a árvore filogenética na tela [C]", "Center phylogenetic tree on screen [C]"), 0, ButtonLayout.IconAndText))
        {
            _needsCentering = true;
        }

        // Botão fechar X
        Rectangle closeBtnRect = new Rectangle(px + panW - 38, py + 10, 28, 28);
        // Drawn by hand rather than with UIButton; the early return skips the rest of the frame,
        // including the tree.
        bool btnHov = Raylib.CheckCollisionPointRec(mouse, closeBtnRect);
        Raylib.DrawRectangleRounded(closeBtnRect, 0.20f, 4, btnHov ? UITheme.AccentCrimson : UITheme.ButtonNormalBg);
        UITheme.DrawText("X", (int)closeBtnRect.X + 9, (int)closeBtnRect.Y + 7, UITheme.FontSizeSmall, UITheme.TextPrimary);
        if (btnHov && InputState.IsPrimaryPressed)
        {
            IsVisible = false;
            return;
        }

        // Área de exibição do Grafo (área principal)
        int graphX = px + 16;
        int graphY = py + 58;
        int graphW = panW - 32;
        int graphH = panH - 74;
        Rectangle graphViewport = new Rectangle(graphX, graphY, graphW, graphH);
        Raylib.DrawRectangleRounded(graphViewport, 0.02f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(graphViewport, 0.02f, 6, 1.0f, UITheme.BorderSubtle);

        // Gates zoom, pan and node hovering, so wheel and drag input outside the graph area does
        // not move the tree.
        bool inViewport = Raylib.CheckCollisionPointRec(mouse, graphViewport);

        // Interações de Zoom e Pan interativas
        if (inViewport)
        {
            if (InputState.EffectiveInputMode == InputMode.Touch)
            {
                // A pinch scales zoom multiplicatively, while the mouse wheel adds 0.12 per wheel
                // unit; for example, zoom 1.0 with one notch up becomes 1.12.
                if (InputState.IsPinching)
                {
                    _zoom = Math.Clamp(_zoom * InputState.PinchRatio, 0.35f, 2.5f);
                }
                if (InputState.IsPanning)
                {
                    _panOffset += InputState.PanDelta;
                }
            }
            else
            {
                float rawWheel = InputState.ScrollWheelMove;
                if (Math.Abs(rawWheel) > 0.01f)
                {
                    _zoom = Math.Clamp(_zoom + rawWheel * 0.12f, 0.35f, 2.5f);
                }
                // Pan com botão direito ou botão do meio do mouse
                if (InputState.IsSecondaryDown || Raylib.IsMouseButtonDown(MouseButton.Middle))
                {
                    _panOffset += Raylib.GetMouseDelta();
                }
            }
        }

        // Returning here happens before BeginScissorMode, so no clip region is left open.
        var history = eco.Phylogeny.Records;
        if (history.Count == 0)
        {
            UITheme.DrawText(Loc.T("Nenhum registro filogenético acumulado ainda.", "No phylogenetic records accumulated yet."), graphX + 20, graphY + 30, UITheme.FontSizeRegular, UITheme.TextMuted);
            return;
        }

        // Conjunto de IDs protegidos/HOF e Linhagens representadas no Hall of Fame
        var hofCreatureIds = new HashSet<int>();
        var hofLineageIds = new HashSet<int>();
        foreach (var kvp in eco.Phylogeny.HallOfFame)
        {
            hofCreatureIds.Add(kvp.Value.CreatureId);
            hofLineageIds.Add(kvp.Value.LineageId);
        }

        // Lista de registros para renderizar (Filtrada)
        var recordsToRender = new List<PhylogenyRecord>();
        // With an empty Hall of Fame the filter is ignored and every record is shown.
        if (OnlyHallOfFameLineages && hofLineageIds.Count > 0)
        {
            foreach (var r in history)
            {
                if (hofLineageIds.Contains(r.LineageId))
                    recordsToRender.Add(r);
            }
        }
        else
        {
            recordsToRender.AddRange(history);
        }

        // Fallback caso não haja registros no filtro selecionado
        if (recordsToRender.Count == 0)
        {
            // Covers Hall of Fame lineages that have no records, which would otherwise leave an
            // empty tree.
            recordsToRender.AddRange(history);
        }

        // Agrupador de registros por Linhagem (LineageId)
        var lineages = recordsToRender.GroupBy(r => r.LineageId).OrderBy(g => g.Key).ToList();

        // Geração mínima e máxima
        int minGen = recordsToRender.Min(r => r.Generation);
        _ = recordsToRender.Max(r => r.Generation); // não utilizado no renderizador vertical

        // Dimensionadores físicos da árvore
        float generationSpacingX = 135f; // Espaçamento horizontal (X) por geração
        
        // Otimização vertical para estabilidade com centenas de linhagens:
        // Apenas 75 unidades de espaçamento vertical base por linhagem, com empilhamento de irmãos de 24 unidades.
        float lineageMargin = 75f; 

        // Mapeamento de coordenadas estáticas (World Space) por criatura
        var treeNodes = new Dictionary<int, Vector2>();
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;

        // Processar cada agrupamento de linhagens verticalmente
        for (int l = 0; l < lineages.Count; l++)
        {
            var lineageGroup = lineages[l];
            // Rows are 75 world units apart: lineage index 0 at y 0, index 1 at 75, index 2 at
            // 150.
            float baseY = l * lineageMargin;

            // Ordenar os indivíduos da linhagem por geração
            var nodesInLineage = lineageGroup.OrderBy(r => r.Generation).ThenBy(r => r.CreatureId).ToList();

            for (int n = 0; n < nodesInLineage.Count; n++)
            {
                var r = nodesInLineage[n];
                
                // Encontrar irmãos (outros membros da linhagem na mesma geração) para realizar empilhamento vertical escalonado
                var gensSiblings = nodesInLineage.Where(x => x.Generation == r.Generation).ToList();
                // Siblings are ordered by CreatureId through the earlier ThenBy, so the stacking
                // order stays stable across frames.
                int siblingIdx = gensSiblings.FindIndex(x => x.CreatureId == r.CreatureId);
                int siblingCount = gensSiblings.Count;

                // Empilhamento lateral equilibrado: passos de 24 no eixo Y para irmãos na mesma geração
                float stackOffsetY = siblingCount > 1 ? (siblingIdx - (siblingCount - 1) * 0.5f) * 24f : 0f;

                // For example, generation 7 with minGen 5 gives worldX = 2 * 135 = 270.
                float worldX = (r.Generation - minGen) * generationSpacingX;
                float worldY = baseY + stackOffsetY;

                // If a creature id appears in more than one record, the position from its last
                // record is kept.
                treeNodes[r.CreatureId] = new Vector2(worldX, worldY);

                // Atualizar limites da caixa delimitadora (AABB) para enquadramento
                if (worldX < minX) minX = worldX;
                if (worldX > maxX) maxX = worldX;
                if (worldY < minY) minY = worldY;
                if (worldY > maxY) maxY = worldY;
            }
        }

        // Caso a área calculada seja degenerada
        if (minX > maxX) { minX = 0; maxX = 100; }
        if (minY > maxY) { minY = 0; maxY = 100; }

        float worldWidth = maxX - minX;
        float worldHeight = maxY - minY;

        // Tamanhos mínimos da área da árvore
        if (worldWidth < 120f) worldWidth = 120f;
        if (worldHeight < 100f) worldHeight = 100f;

        // Calcular zoom inicial/centralizado baseado nos limites da árvore
        float refitZoomX = (graphW - 110f) / worldWidth;
        float refitZoomY = (graphH - 100f) / worldHeight;
        float suggestedZoom = Math.Clamp(Math.Min(refitZoomX, refitZoomY), 0.45f, 1.15f);

        if (_needsCentering)
        {
            _zoom = suggestedZoom;
            // Zero pan is enough to center, because the screen mapping already places the
            // bounding-box center at the viewport center.
            _panOffset = Vector2.Zero;
            _needsCentering = false;
        }

        // Limitar Pan Offset para não perder a árvore de vista
        float panLimitX = Math.Max(200f, worldWidth * _zoom * 0.5f + graphW * 0.35f);
        float panLimitY = Math.Max(200f, worldHeight * _zoom * 0.5f + graphH * 0.35f);
        _panOffset.X = Math.Clamp(_panOffset.X, -panLimitX, panLimitX);
        _panOffset.Y = Math.Clamp(_panOffset.Y, -panLimitY, panLimitY);

        // Centro do grafo em world space
        float centerWorldX = (minX + maxX) * 0.5f;
        float centerWorldY = (minY + maxY) * 0.5f;
        float screenCenterX = graphX + graphW * 0.5f;
        float screenCenterY = graphY + graphH * 0.5f;

        // Desenhar arestas (conectando pais a descendentes)
        Raylib.BeginScissorMode(graphX, graphY, graphW, graphH); // Clip de tela

        var screenPositions = new Dictionary<int, Vector2>();
        foreach (var kvp in treeNodes)
        {
            // screen = viewport center + pan + (world - tree center) * zoom, so zoom scales around
            // the tree center and not around the pointer.
            float sx = screenCenterX + _panOffset.X + (kvp.Value.X - centerWorldX) * _zoom;
            float sy = screenCenterY + _panOffset.Y + (kvp.Value.Y - centerWorldY) * _zoom;
            screenPositions[kvp.Key] = new Vector2(sx, sy);
        }

        // Desenhar as conexões (linhas em degrau)
        foreach (var r in recordsToRender)
        {
            if (!screenPositions.TryGetValue(r.CreatureId, out var childPos)) continue;

            // Conexão com os Pais
            if (r.ParentAId > 0 && screenPositions.TryGetValue(r.ParentAId, out var parAPos))
            {
                DrawTreeEdge(parAPos, childPos, UITheme.AccentCyan);
            }

            // When both parents are the same creature, only the cyan parent-A edge is drawn.
            if (r.ParentBId > 0 && r.ParentBId != r.ParentAId && screenPositions.TryGetValue(r.ParentBId, out var parBPos))
            {
                DrawTreeEdge(parBPos, childPos, UITheme.AccentViolet);
            }
        }

        // Desenhar os Nós interativos por cima
        _hoveredRecord = null;
        foreach (var r in recordsToRender)
        {
            if (!screenPositions.TryGetValue(r.CreatureId, out var pos)) continue;

            bool isHof = hofCreatureIds.Contains(r.CreatureId);
            // The radius scales with zoom, but the hover margin is a fixed 4 px; at zoom 0.5 a
            // normal node has a radius of 4 and a hit radius of 8.
            float nodeRadius = (isHof ? 11f : 8f) * _zoom;
            bool isHovered = inViewport && Vector2.Distance(mouse, pos) <= nodeRadius + 4f;

            if (isHovered)
            {
                _hoveredRecord = r;
            }

            // Cor baseada no bucket de espécie
            int speciesIdx = Math.Abs(r.BodyPlanBucket.GetHashCode()) % CreatureInspectorModal.SpeciesPalette.Length;
            Color speciesCol = CreatureInspectorModal.SpeciesPalette[speciesIdx];

            // Desenhar Bola/Nó da criatura
            Raylib.DrawCircleV(pos, nodeRadius, speciesCol);
            
            if (isHof)
            {
                // Two adjacent gold rings, at +2 and +3 px, mark Hall of Fame creatures.
                Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, nodeRadius + 2f, UITheme.AccentGold);
                Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, nodeRadius + 3f, UITheme.AccentGold);
            }
            else
            {
                Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, nodeRadius, UITheme.BorderSubtle);
            }

            // Label do ID do organismo (apenas se houver folga de zoom)
            if (_zoom >= 0.75f)
            {
                UITheme.DrawText($"#{r.CreatureId}", (int)(pos.X - 12f), (int)(pos.Y + nodeRadius + 2f), (int)(9f * _zoom), UITheme.TextSecondary);
            }

            // Inspeção ao Clicar no Nó
            if (isHovered && InputState.IsPrimaryPressed)
            {
                _selectedCreatureId = r.CreatureId;
                NeatGenome? oldGenome = null;
                // The stored genome is passed only when this exact creature is the Hall of Fame
                // entry for its body-plan bucket; otherwise the inspector receives null.
                if (eco.Phylogeny.HallOfFame.TryGetValue(r.BodyPlanBucket, out var hofE) && hofE.CreatureId == r.CreatureId)
                {
                    oldGenome = hofE.Genome;
                }
                // Abre o registro histórico no painel Inspetor
                inspectorModal.InspectHistoricalRecord(r, oldGenome);
            }
        }

        Raylib.EndScissorMode();

        // Tooltip de hover descritivo
        if (_hoveredRecord != null)
        {
            // Drawn after the scissor ends, so the tooltip can extend past the graph viewport.
            DrawNodeTooltip(_hoveredRecord, mouse, hofCreatureIds.Contains(_hoveredRecord.CreatureId));
        }

        // Rodapé / Informações de navegação
        int footerY = graphY + graphH - 26;
        Raylib.DrawRectangle(graphX + 8, footerY, graphW - 16, 22, UITheme.BgPanelAlt);
        UITheme.DrawText(Loc.T($"Zoom: {_zoom:F2}x | Pan: Botão Direito/Meio | Scroll: Zoom | [C] Centralizar Árvore | Total Nós: {recordsToRender.Count:N0} ({lineages.Count} Linhagens)", $"Zoom: {_zoom:F2}x | Pan: Right/Middle Click | Scroll: Zoom | [C] Center Tree | Total Nodes: {recordsToRender.Count:N0} ({lineages.Count} Lineages)"), graphX + 16, footerY + 5, 10, UITheme.TextMuted);
    }

    /// <summary>
    /// Draws a three-segment step from parent to child, turning at the horizontal midpoint. For
    /// example, (0, 0) to (100, 50) passes through (50, 0) and (50, 50), drawn 1.6 px wide at 45%
    /// opacity.
    /// </summary>
    private static void DrawTreeEdge(Vector2 from, Vector2 to, Color color)
    {
        // Conexão em degrau: horizontal, vertical, horizontal
        var cp1 = new Vector2(from.X + (to.X - from.X) * 0.5f, from.Y);
        var cp2 = new Vector2(from.X + (to.X - from.X) * 0.5f, to.Y);

        Raylib.DrawLineEx(from, cp1, 1.6f, Raylib.ColorAlpha(color, 0.45f));
        Raylib.DrawLineEx(cp1, cp2, 1.6f, Raylib.ColorAlpha(color, 0.45f));
        Raylib.DrawLineEx(cp2, to, 1.6f, Raylib.ColorAlpha(color, 0.45f));
    }

    /// <summary>
    /// Shows a 250x110 card beside the pointer, with five text rows 17 px apart, and the border
    /// color marks Hall of Fame status.
    /// </summary>
    private static void DrawNodeTooltip(PhylogenyRecord r, Vector2 mousePos, bool isHof)
    {
        const int w = 250;
        const int h = 110;
        int tx = (int)mousePos.X + 15;
        int ty = (int)mousePos.Y - 20;

        // If the card would come within 20 px of the right edge, it flips to the left of the
        // pointer instead.
        if (tx + w > Raylib.GetScreenWidth() - 20) tx = (int)mousePos.X - w - 15;
        // If the card would come within 20 px of the bottom, it is pinned 20 px above the bottom
        // edge.
        if (ty + h > Raylib.GetScreenHeight() - 20) ty = Raylib.GetScreenHeight() - h - 20;

        var rect = new Rectangle(tx, ty, w, h);
        Raylib.DrawRectangleRounded(rect, 0.1f, 4, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(rect, 0.1f, 4, 1.2f, isHof ? UITheme.AccentGold : UITheme.AccentCyan);

        int lx = tx + 10;
        int ly = ty + 8;
        const int lh = 17;

        string hofTag = isHof ? " [HALL OF FAME]" : "";
        string idLabel = Loc.T($"Organismo #{r.CreatureId}{hofTag}", $"Organism #{r.CreatureId}{hofTag}");
        UITheme.DrawText(idLabel, lx, ly, UITheme.FontSizeSmall, isHof ? UITheme.AccentGold : UITheme.AccentCyan);
        
        if (isHof)
        {
            // The sparkle icon is placed 8 px after the measured width of the id line.
            int idWidth = UITheme.MeasureText(idLabel, UITheme.FontSizeSmall);
            IconSystem.DrawIcon(IconType.Sparkle, new Vector2(lx + idWidth + 8, ly + 6), 11f, UITheme.AccentGold, 2.0f);
        }
        
        ly += lh;
        UITheme.DrawText(Loc.T("Plano: " + Loc.TranslateSpeciesName(r.BodyPlanBucket), "Plan: " + Loc.TranslateSpeciesName(r.BodyPlanBucket)), lx, ly, UITheme.FontSizeSmall, UITheme.TextPrimary);
        
        ly += lh;
        UITheme.DrawText(Loc.T($"Geração: #{r.Generation} | Linhagem: #{r.LineageId}", $"Generation: #{r.Generation} | Lineage: #{r.LineageId}"), lx, ly, 10, UITheme.TextSecondary);
        
        ly += lh;
        UITheme.DrawText(Loc.T($"Aptidão: {r.Fitness:F1} | Pais: #{r.ParentAId}, #{r.ParentBId}", $"Fitness: {r.Fitness:F1} | Parents: #{r.ParentAId}, #{r.ParentBId}"), lx, ly, 10, UITheme.AccentGreen);

        ly += lh;
        UITheme.DrawText(Loc.T("Clique com Botão Esquerdo para Inspecionar", "Left-Click to Inspect"), lx, ly, 9, UITheme.TextMuted);
    }
}
