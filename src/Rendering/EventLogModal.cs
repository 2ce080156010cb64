/*
 * Draws a centred, scrollable list of the entries held by an EventLogManager, each row showing a
 * severity colour bar, a timestamp in seconds and its message. A footer shows the entry count and
 * a close button. Render tracks the open transition in _prevVisible and ignores presses outside
 * the panel for four frames, after which a click or tap outside closes it. Scrolling moves
 * _scrollOffset, the index of the first shown entry, by mouse wheel notches or by touch drag
 * inside the list. HandleInput toggles the modal with L and closes it with Escape.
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
/// Event log modal that lists recorded ecosystem events,
/// colour-coded by severity, with scrolling.
/// </summary>
public sealed class EventLogModal
{
    public bool IsVisible { get; set; }
    private bool _prevVisible;
    private int _justOpenedFrames;

    /// <summary>
    /// Index of the first entry shown. It is never reset when the modal hides, so reopening keeps
    /// the previous scroll position.
    /// </summary>
    private int _scrollOffset;

    /// <summary>
    /// Renders the EventLogModal overlay.
    /// </summary>
    public void Render(
        EventLogManager eventLog,
        SimulationConfig config)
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
            // Same four-frame guard against presses outside the panel right after opening.
            _justOpenedFrames = 4;
        }

        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        // Leaves a 30 px margin per side on desktop and 10 px on Android: an 800 x 600 window
        // gives a 740 x 520 box placed at (30, 40).
        int boxW = Math.Min(760, screenW - (OperatingSystem.IsAndroid() ? 20 : 60));
        int boxH = Math.Min(520, screenH - (OperatingSystem.IsAndroid() ? 20 : 60));
        int boxX = (screenW - boxW) / 2;
        int boxY = (screenH - boxH) / 2;

        Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.BgBackdrop);

        var boxRect = new Rectangle(boxX, boxY, boxW, boxH);

        // Backdrop Dismiss (Click/Tap outside the box)
        Vector2 mousePos = InputState.EffectiveInputMode == InputMode.Touch
            ? InputState.PointerPosition
            : Raylib.GetMousePosition();
        // Uses the tap position in touch mode and the left-click position otherwise; only presses
        // outside the panel count.
        bool isBackdropPress = (InputState.EffectiveInputMode == InputMode.Touch
            ? (InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, boxRect))
            : (Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mousePos, boxRect)));
        if (_justOpenedFrames > 0)
        {
            _justOpenedFrames--;
        }
        else if (isBackdropPress)
        {
            IsVisible = false;
            return;
        }

        // Draw panel
        Raylib.DrawRectangleRounded(boxRect, 0.03f, 8, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(boxRect, 0.03f, 8, 1.5f, UITheme.AccentCyan);

        // Header
        var headerRect = new Rectangle(boxX, boxY, boxW, 46);
        Raylib.DrawRectangleRounded(headerRect, 0.03f, 8, UITheme.BgPanelAlt);
        IconSystem.DrawIcon(IconType.Info, new Vector2(boxX + 26, boxY + 23), UITheme.IconSizeMedium, UITheme.AccentCyan, 2f);
        UITheme.DrawText(Loc.T("LOG DE EVENTOS & NARRATIVA ECOLÓGICA", "EVENT LOG & ECOLOGICAL NARRATIVE"), boxX + 46, boxY + 15, UITheme.FontSizeMedium, UITheme.AccentCyan);

        var entries = eventLog.Entries;

        int contentX = boxX + 20;
        int contentY = boxY + 56;
        int contentW = boxW - 40;
        // Subtracts the 46 px header and 70 px for the gaps and footer, so a 520 px box gives a
        // 404 px list.
        int contentH = boxH - 46 - 70;

        var listBoxRect = new Rectangle(contentX, contentY, contentW, contentH);
        Raylib.DrawRectangleRounded(listBoxRect, 0.03f, 6, UITheme.BgCard);
        Raylib.DrawRectangleRoundedLines(listBoxRect, 0.03f, 6, 1f, UITheme.BorderSubtle);

        if (entries.Count == 0)
        {
            int midY = contentY + contentH / 2 - 15;
            // Centres horizontally with a fixed 130 px offset, not a measured text width.
            UITheme.DrawText(Loc.T("Nenhum evento registrado até o momento.", "No events recorded so far."), contentX + contentW / 2 - 130, midY, UITheme.FontSizeRegular, UITheme.TextSecondary);
        }
        else
        {
            int lineH = OperatingSystem.IsAndroid() ? 34 : 28;
            // Integer division drops a partial row: a 404 px list with 28 px desktop rows fits 14,
            // so 20 entries give maxScroll = 6.
            int maxVisible = contentH / lineH;
            int maxScroll = Math.Max(0, entries.Count - maxVisible);

            if (InputState.EffectiveInputMode == InputMode.Touch)
            {
                if (InputState.IsTouchDragging)
                {
                    // In touch mode mousePos holds the pointer position, so only drags that are
                    // over the list scroll it.
                    if (Raylib.CheckCollisionPointRec(mousePos, listBoxRect))
                    {
                        // Each 12 px of drag is one row, and the offset falls by steps, so
                        // dragging down reveals earlier entries. Math.Round rounds halves to even,
                        // so a 30 px drag (2.5) moves 2 rows.
                        int steps = (int)Math.Round(InputState.TouchDragDelta.Y / 12f);
                        if (steps != 0)
                        {
                            _scrollOffset = Math.Clamp(_scrollOffset - steps, 0, maxScroll);
                        }
                    }
                }
            }
            else
            {
                // Scroll entries with mouse wheel
                int wheel = (int)Raylib.GetMouseWheelMove();
                // The float wheel delta is truncated toward zero, so movement under one notch does
                // nothing; a positive delta moves toward the first entry.
                if (wheel != 0 && Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), listBoxRect))
                {
                    _scrollOffset = Math.Clamp(_scrollOffset - wheel, 0, maxScroll);
                }
            }

            // The offset is clamped only when a scroll happens, so it is clamped again here in
            // case the entry count or box size has changed since.
            int startIdx = Math.Clamp(_scrollOffset, 0, maxScroll);
            // The clamp on startIdx means Math.Min only cuts the range when there are fewer
            // entries than maxVisible.
            int endIdx = Math.Min(entries.Count, startIdx + maxVisible);

            int currentY = contentY + 8;
            for (int i = startIdx; i < endIdx; i++)
            {
                var entry = entries[i];

                // Any severity not listed falls back to cyan.
                Color severityColor = entry.Severity switch
                {
                    EventSeverity.Success => UITheme.AccentGold,
                    EventSeverity.Danger => UITheme.AccentCrimson,
                    EventSeverity.Disruption => UITheme.AccentViolet,
                    EventSeverity.Warning => UITheme.AccentOrange,
                    _ => UITheme.AccentCyan,
                };

                // Alternative row shading
                if (i % 2 == 1)
                {
                    // The stripes follow the entry index, not the screen row, so they swap places
                    // each time the list scrolls by one entry.
                    Raylib.DrawRectangle(contentX + 4, currentY, contentW - 8, lineH - 2, new Color(20, 30, 48, 100));
                }

                // Severity colored bullet
                Raylib.DrawRectangleRounded(new Rectangle(contentX + 10, currentY + 4, 6, 16), 0.3f, 4, severityColor);

                // Timestamp
                UITheme.DrawText($"[{entry.TimeStamp:F1}s]", contentX + 24, currentY + 6, OperatingSystem.IsAndroid() ? UITheme.FontSizeSmall : 11, UITheme.TextMuted);

                // Message
                int msgX = OperatingSystem.IsAndroid() ? contentX + 105 : contentX + 80;
                // Messages start at a fixed x past the timestamp column. A TimeStamp of 12.34
                // prints as [12.3s]. The column is wider on Android, where the timestamp uses
                // FontSizeSmall instead of 11.
                UITheme.DrawText(entry.Message, msgX, currentY + 6, UITheme.FontSizeSmall, UITheme.TextPrimary);

                currentY += lineH;
            }
        }

        // Footer
        int footerY = boxY + boxH - 48;
        // The "Last N" figure is the log's capacity, EventLogManager.MaxEntries.
        UITheme.DrawText(Loc.T($"Total de Eventos: {entries.Count} (Últimos {EventLogManager.MaxEntries})", $"Total Events: {entries.Count} (Last {EventLogManager.MaxEntries})"), contentX + 10, footerY + 8, UITheme.FontSizeSmall, UITheme.TextSecondary);

        int closeW = 130;
        int closeH = 32;
        // Right-aligned 20 px in from the box edge, on the footer line with the count text.
        var closeRect = new Rectangle(boxX + boxW - closeW - 20, footerY, closeW, closeH);
        if (UIButton.Draw(closeRect, Loc.T("FECHAR [L/ESC]", "CLOSE [L/ESC]"), IconType.Check, 
            customAccent: UITheme.AccentCyan, tooltip: Loc.T("Fechar log de eventos", "Close event log")))
        {
            IsVisible = false;
        }
    }

    /// <summary>
    /// Handles keyboard inputs for the EventLogModal.
    /// </summary>
    public void HandleInput()
    {
        // L toggles both ways, so the same key opens and closes the log.
        if (Raylib.IsKeyPressed(KeyboardKey.L))
        {
            IsVisible = !IsVisible;
        }

        // Escape only closes the log and is ignored while it is hidden.
        if (IsVisible && Raylib.IsKeyPressed(KeyboardKey.Escape))
        {
            IsVisible = false;
        }
    }
}
