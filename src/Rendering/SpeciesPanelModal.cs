/*
 * Shows a sidebar of living creatures grouped by their phylogeny bucket, with each bucket's count,
 * share of the population and change since the last sample. Update runs once per simulation tick
 * and, every DiversitySampleIntervalTicks calls, rebuilds `_previousSampleCounts`. Render reads
 * that snapshot to work out each row's delta. Render also draws the panel and handles clicks: the
 * header toggles collapse and a row selects a creature. HandleInput toggles visibility with the P
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Raylib_cs;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Organism;
using Evolution.Localization;

namespace Evolution.Rendering;

/// <summary>
/// Sidebar condensada exibindo lista de espécies vivas, contagens e variações de amostragem.
/// </summary>
public sealed class SpeciesPanelModal
{
    public bool IsVisible { get; set; } = true;
    public bool IsCollapsed { get; set; }

    /// <summary>
    /// Counts Update calls since the last snapshot. It is reset to zero when a sample is taken.
    /// </summary>
    private int _sampleTickCounter;
    /// <summary>
    /// Holds the live count per bucket key as of the last sample. It is rebuilt from scratch each
    /// time, so buckets that died out drop out of it.
    /// </summary>
    private readonly Dictionary<string, int> _previousSampleCounts = new();

    public void Update(EcosystemManager eco, SimulationConfig config)
    {
        _sampleTickCounter++;
        // With an interval of 60, a snapshot is taken on every 60th call. An interval of zero or
        // less takes one on every call.
        if (_sampleTickCounter >= config.DiversitySampleIntervalTicks)
        {
            _sampleTickCounter = 0;
            _previousSampleCounts.Clear();
            foreach (var grp in eco.Creatures.Where(c => c.IsAlive).GroupBy(c => PhylogenyTracker.DetermineBucket(c)))
            {
                _previousSampleCounts[grp.Key] = grp.Count();
            }
        }
    }

    /// <summary>
    /// The panel only writes to `selectedCreatureId`, and only when a row is clicked this frame.
    /// </summary>
    public void Render(EcosystemManager eco, SimulationConfig config, ref int selectedCreatureId)
    {
        if (!IsVisible) return;

        int screenWidth = Raylib.GetScreenWidth();
        int screenHeight = Raylib.GetScreenHeight();

        var livingCreatures = eco.Creatures.Where(c => c.IsAlive).ToList();
        int totalCount = livingCreatures.Count;
        // Sorts the largest buckets first, so the rows read as a ranking by population.
        var speciesGroups = livingCreatures.GroupBy(c => PhylogenyTracker.DetermineBucket(c)).OrderByDescending(g => g.Count()).ToList();

        bool isMobile = OperatingSystem.IsAndroid();
        int panelWidth = isMobile ? 340 : 320;
        int headerHeight = isMobile ? 46 : 38;
        int rowHeight = isMobile ? 34 : 28;
        // Desktop example with 5 buckets: 38 + 5 × 28 + 16 = 194 px. With no buckets, one row is
        // still reserved for the "no living organisms" message.
        int panelHeight = IsCollapsed ? headerHeight : headerHeight + Math.Max(1, speciesGroups.Count) * rowHeight + 16;
        int panelX = screenWidth - panelWidth - 16;
        int panelY = isMobile ? 82 : 64;

        Rectangle panelRect = new Rectangle(panelX, panelY, panelWidth, panelHeight);
        Raylib.DrawRectangleRounded(panelRect, 0.05f, 6, new Color(12, 18, 28, 220));
        Raylib.DrawRectangleRoundedLines(panelRect, 0.05f, 6, 1.0f, UITheme.BorderSubtle);

        // Header
        Rectangle headerRect = new Rectangle(panelX, panelY, panelWidth, headerHeight);
        Raylib.DrawRectangleRounded(headerRect, 0.05f, 6, UITheme.BgPanelAlt);
        IconSystem.DrawIcon(IconType.Dna, new Vector2(panelX + 18, panelY + headerHeight * 0.5f), isMobile ? 20f : UITheme.IconSizeSmall, UITheme.AccentCyan);

        UITheme.DrawTextBold(Loc.T($"ESPÉCIES ATIVAS ({speciesGroups.Count})", $"ACTIVE SPECIES ({speciesGroups.Count})"), panelX + 34, panelY + (isMobile ? 13 : 10), UITheme.FontSizeRegular, UITheme.AccentCyan);

        string collapseLabel = IsCollapsed ? "+" : "-";
        UITheme.DrawTextBold(collapseLabel, panelX + panelWidth - 24, panelY + (isMobile ? 11 : 8), UITheme.FontSizeMedium, UITheme.TextSecondary);

        Vector2 mousePos = InputState.PointerPosition;
        if (Raylib.CheckCollisionPointRec(mousePos, headerRect) && InputState.IsPrimaryPressed)
        {
            // Only the rightmost 32 px of the header, around the +/- label, toggles collapse.
            // Clicks elsewhere on the header do nothing.
            if (mousePos.X >= panelX + panelWidth - 32)
            {
                IsCollapsed = !IsCollapsed;
            }
        }

        // The toggle above already applies here, so rows stop drawing this frame. The panel
        // background was drawn at the old height.
        if (IsCollapsed) return;

        int currentY = panelY + headerHeight + 6;
        if (speciesGroups.Count == 0)
        {
            UITheme.DrawText(Loc.T("Nenhum organismo vivo", "No living organisms"), panelX + 20, currentY + 6, UITheme.FontSizeSmall, UITheme.TextMuted);
            return;
        }

        for (int i = 0; i < speciesGroups.Count; i++)
        {
            var grp = speciesGroups[i];
            string classKey = grp.Key;
            int count = grp.Count();
            // The guard avoids dividing by zero, though it cannot trigger once at least one group
            // exists.
            double popPct = totalCount > 0 ? (double)count / totalCount * 100.0 : 0.0;

            // The bucket key's hash picks a palette entry. .NET randomizes string hashes per
            // process, so a bucket keeps its colour within a run but not across runs.
            Color color = CreatureInspectorModal.SpeciesPalette[Math.Abs(classKey.GetHashCode()) % CreatureInspectorModal.SpeciesPalette.Length];
            // A bucket absent from the last snapshot reads as 0, so a new bucket shows "+count".
            // Example: previous 12, now 9 gives "-3" in crimson.
            _previousSampleCounts.TryGetValue(classKey, out int prevVal);
            int delta = count - prevVal;
            string deltaStr = delta > 0 ? $"+{delta}" : (delta < 0 ? $"{delta}" : "=");
            Color changeColor = delta > 0 ? UITheme.AccentGreen : (delta < 0 ? UITheme.AccentCrimson : UITheme.TextMuted);

            Rectangle rowRect = new Rectangle(panelX + 6, currentY, panelWidth - 12, rowHeight);
            if (Raylib.CheckCollisionPointRec(mousePos, rowRect))
            {
                Raylib.DrawRectangleRounded(rowRect, 0.1f, 4, new Color(30, 45, 65, 180));
                if (InputState.IsPrimaryPressed)
                {
                    // Clicking a row selects the group's first living member in the creature
                    // list's order.
                    var firstMember = grp.FirstOrDefault();
                    if (firstMember != null) selectedCreatureId = firstMember.Id;
                }
            }

            Raylib.DrawRectangleRounded(new Rectangle(panelX + 12, currentY + 7, 8, 14), 0.3f, 4, color);
            int labelFontSize = UITheme.FontSizeSmall;
            string localizedName = Loc.TranslateSpeciesName(classKey);
            // Names longer than 16 characters are cut to 15 characters plus ".", giving 16
            // characters.
            string displayName = localizedName.Length > 16 ? localizedName.Substring(0, 15) + "." : localizedName;
            UITheme.DrawTextBold(displayName, panelX + 26, currentY + (isMobile ? 8 : 5), labelFontSize, UITheme.TextPrimary);
            UITheme.DrawText($"{count} ({popPct:F0}%)", panelX + (isMobile ? 180 : 175), currentY + (isMobile ? 8 : 5), labelFontSize, UITheme.TextSecondary);
            UITheme.DrawTextBold(deltaStr, panelX + panelWidth - (isMobile ? 40 : 38), currentY + (isMobile ? 8 : 5), labelFontSize, changeColor);

            currentY += rowHeight;
        }
    }

    /// <summary>
    /// Replaces Portuguese accented vowels and ç, in both cases, with their plain letters. Null or
    /// empty input is returned unchanged.
    /// </summary>
    private static string ToAsciiSafe(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return text
            .Replace("ê", "e").Replace("Ê", "E").Replace("é", "e").Replace("É", "E")
            .Replace("á", "a").Replace("Á", "A").Replace("ã", "a").Replace("Ã", "A")
            .Replace("à", "a").Replace("À", "A").Replace("ç", "c").Replace("Ç", "C")
            .Replace("í", "i").Replace("Í", "I").Replace("ó", "o").Replace("Ó", "O")
            .Replace("õ", "o").Replace("Õ", "O").Replace("ú", "u").Replace("Ú", "U");
    }

    /// <summary>
    /// Visibility is only changed here, separately from Render, so a hidden panel still keeps
    /// sampling through Update.
    /// </summary>
    public void HandleInput()
    {
        // Ocultar/Mostrar com P
        if (Raylib.IsKeyPressed(KeyboardKey.P))
        {
            IsVisible = !IsVisible;
        }
    }
}
