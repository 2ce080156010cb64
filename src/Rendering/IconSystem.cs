/*
 * Draws small vector icons with raylib primitives, issuing immediate-mode draw calls that paint
 * over whatever was drawn before. IconType names the shapes. DrawIcon, the only method, takes a
 * type, a center, a size and a color, draws that one icon and keeps no state between calls. Most
 * shapes are laid out as fractions of the half-size r measured from center, so they scale with
 * size, while strokeWidth sets line thickness separately. Since it draws at once, it belongs
 * inside raylib's drawing phase for a frame.
 */
using System;
using System.Numerics;
using Raylib_cs;

namespace Evolution.Rendering;

/// <summary>
/// Names the icons DrawIcon can be asked for. None makes DrawIcon return at once, and a value that
/// has no case in DrawIcon's switch draws nothing.
/// </summary>
public enum IconType
{
    None,
    Play, Pause, Dna, Config, Food, Skull, Save, Reset, Plus, Minus, Trash, Check, Edit,
    ChevronRight, ChevronDown, Clock, Infinity, Eye, Speed, Model, Info, Fullscreen,
    Antenna, Cilia, Brain, List, Copy, Close, Sparkle, Meat, Plant, Lightning, Target,
    Sound, Gamepad, Touch, ButtonA, ButtonB, ButtonX, ButtonY,
    Move, ChevronUp, Duplicate, ButtonStart, ButtonSelect, ButtonRB, ButtonLB, ButtonBack,
    IconCamera, NeuroBreed, IconStats, IconSettings, Sim, Mouth
}

public static class IconSystem
{
    /// <summary>
    /// Draws one icon centered on center inside a box about size pixels across. The color argument
    /// passes straight to raylib, except where a part is faded with UITheme.ColorAlpha, drawn in
    /// UITheme.BgAbyssal, or given a fixed color.
    /// </summary>
    public static void DrawIcon(IconType type, Vector2 center, float size, Color color, float strokeWidth = 2.0f)
    {
        // None and a zero or negative size return before any drawing, so a caller may pass a
        // computed size that has shrunk to nothing.
        if (type == IconType.None || size <= 0) return;

        // r is the half-size that all offsets scale from. For size 24, r is 12, so a factor such
        // as 0.8f puts a point 9.6 pixels from center.
        float r = size * 0.5f;

        // A type with no case here leaves the switch without drawing anything.
        switch (type)
        {
            case IconType.Play:
                // The tip sits 0.8r right of center and the flat side 0.5r left. Every
                // DrawTriangle call here keeps the same vertex turning order, the
                // counter-clockwise order raylib needs for a filled triangle to show. Swapping two
                // vertices can make a triangle vanish.
                Raylib.DrawTriangle(new Vector2(center.X - r * 0.5f, center.Y - r * 0.8f),
                             new Vector2(center.X - r * 0.5f, center.Y + r * 0.8f),
                             new Vector2(center.X + r * 0.8f, center.Y), color);
                break;

            case IconType.Pause:
                // Bars are at least 2 pixels wide so they stay visible at small sizes. At size 24,
                // barW is max(2, 4.2) = 4.2 and barH is 18.
                float barW = Math.Max(2, r * 0.35f);
                float barH = r * 1.5f;
                float barGap = r * 0.35f;
                // DrawRectangle takes ints, so positions and sizes truncate: the 4.2-wide bar
                // becomes 4 pixels, and the left bar starts barGap + barW = 8.4 left of center.
                Raylib.DrawRectangle((int)(center.X - barGap - barW), (int)(center.Y - barH * 0.5f), (int)barW, (int)barH, color);
                Raylib.DrawRectangle((int)(center.X + barGap), (int)(center.Y - barH * 0.5f), (int)barW, (int)barH, color);
                break;

            case IconType.Dna:
                // Double helix sine wave effect
                for (int i = -3; i <= 3; i++)
                {
                    // The seven rows from i = -3 to 3 are spaced 0.28r apart, so at r = 12 they
                    // span about 10 pixels above and below center.
                    float yOff = center.Y + i * r * 0.28f;
                    // The two dots of a row mirror each other about center by ±xOff. At i = 1,
                    // sin(0.8) ≈ 0.72 gives xOff ≈ 6 at r = 12, and at i = 0 both dots meet at
                    // center.
                    float xOff = (float)Math.Sin(i * 0.8f) * r * 0.7f;
                    // Dot radius comes from strokeWidth rather than r, so the dots keep their size
                    // when the icon grows.
                    Raylib.DrawCircleV(new Vector2(center.X + xOff, yOff), strokeWidth * 0.9f, color);
                    Raylib.DrawCircleV(new Vector2(center.X - xOff, yOff), strokeWidth * 0.9f, color);
                    // Rungs join the pair only on the five middle rows, leaving the end rows as
                    // bare dots.
                    if (Math.Abs(i) <= 2)
                    {
                        Raylib.DrawLineEx(new Vector2(center.X - xOff, yOff), new Vector2(center.X + xOff, yOff), 1.2f, UITheme.ColorAlpha(color, 0.7f));
                    }
                }
                break;

            case IconType.Config:
                // DrawCircleLines takes an int center, so the 0.65r ring can sit up to a pixel off
                // the float-centered hub and spokes.
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.65f, color);
                Raylib.DrawCircleV(center, r * 0.25f, color);
                for (int i = 0; i < 6; i++)
                {
                    // Six spokes 60 degrees apart run from 0.55r to 0.95r, crossing the 0.65r ring
                    // so they stick out past it.
                    float angle = i * (MathF.PI * 2f / 6f);
                    Vector2 start = center + new Vector2(MathF.Cos(angle) * r * 0.55f, MathF.Sin(angle) * r * 0.55f);
                    Vector2 end = center + new Vector2(MathF.Cos(angle) * r * 0.95f, MathF.Sin(angle) * r * 0.95f);
                    Raylib.DrawLineEx(start, end, strokeWidth * 1.5f, color);
                }
                break;

            case IconType.Food:
                // Simple apple / berry icon
                Raylib.DrawCircleV(center + new Vector2(0, r * 0.2f), r * 0.55f, color);
                Vector2 stemTop = center - new Vector2(0, r * 0.8f);
                Vector2 leafLeft = center + new Vector2(-r * 0.55f, r * 0.2f);
                Vector2 leafRight = center + new Vector2(r * 0.55f, r * 0.2f);
                // The triangle's base lies on the body's center line at y = +0.2r and it peaks at
                // stemTop, 0.8r above center.
                Raylib.DrawTriangle(leafLeft, leafRight, stemTop, color);
                // The stem is drawn after the fills in UITheme.BgAbyssal instead of color, so it
                // shows as a line cut through the shape.
                Raylib.DrawLineEx(center + new Vector2(0, r * 0.6f), stemTop, 1.2f, UITheme.BgAbyssal);
                break;

            case IconType.Skull:
                Vector2 sTop = center - new Vector2(0, r * 0.7f);
                Vector2 sLeft = center + new Vector2(-r * 0.7f, r * 0.6f);
                Vector2 sRight = center + new Vector2(r * 0.7f, r * 0.6f);
                Raylib.DrawTriangle(sTop, sLeft, sRight, color);
                // The eye holes are drawn over the filled triangle in UITheme.BgAbyssal, so this
                // order must hold: drawn first, they would be covered.
                Raylib.DrawCircleV(center + new Vector2(-r * 0.25f, 0), r * 0.18f, UITheme.BgAbyssal);
                Raylib.DrawCircleV(center + new Vector2(r * 0.25f, 0), r * 0.18f, UITheme.BgAbyssal);
                break;

            case IconType.Save:
                float svW = r * 1.5f;
                float svH = r * 1.5f;
                // The outline is a 1.5r square, 18 by 18 at r = 12.
                Raylib.DrawRectangleLinesEx(new Rectangle(center.X - svW * 0.5f, center.Y - svH * 0.5f, svW, svH), strokeWidth, color);
                // A top tab 0.7 of the width, flush with the top edge and 0.35 of the height tall.
                Raylib.DrawRectangle((int)(center.X - svW * 0.35f), (int)(center.Y - svH * 0.5f), (int)(svW * 0.7f), (int)(svH * 0.35f), color);
                // A lower block that starts 0.05 of the height below center and runs 0.35 of the
                // height down, staying inside the outline.
                Raylib.DrawRectangle((int)(center.X - svW * 0.3f), (int)(center.Y + svH * 0.05f), (int)(svW * 0.6f), (int)(svH * 0.35f), color);
                break;

            case IconType.Reset:
                // The arc runs from 45 to 315 degrees, leaving a 90-degree gap on the right. With
                // y pointing down on screen, 45 degrees is the lower-right end.
                Raylib.DrawCircleSectorLines(center, r * 0.75f, 45, 315, 16, color);
                // arrowTip uses the arc's radius and its 45-degree start angle, so it lands on
                // that end of the arc.
                Vector2 arrowTip = center + new Vector2(MathF.Cos(45 * MathF.PI / 180f) * r * 0.75f,
                                                        MathF.Sin(45 * MathF.PI / 180f) * r * 0.75f);
                // Arrowhead offsets are fixed pixels, not multiples of r, so the head keeps one
                // size at every icon size.
                Raylib.DrawTriangle(arrowTip + new Vector2(-4, -4), arrowTip + new Vector2(4, 4), arrowTip + new Vector2(4, -6), color);
                break;

            case IconType.Plus:
                Raylib.DrawLineEx(new Vector2(center.X - r * 0.7f, center.Y), new Vector2(center.X + r * 0.7f, center.Y), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X, center.Y - r * 0.7f), new Vector2(center.X, center.Y + r * 0.7f), strokeWidth, color);
                break;

            case IconType.Minus:
                Raylib.DrawLineEx(new Vector2(center.X - r * 0.7f, center.Y), new Vector2(center.X + r * 0.7f, center.Y), strokeWidth, color);
                break;

            case IconType.Trash:
                float tW = r * 1.3f;
                float tH = r * 1.4f;
                // The lid line is 1.2 tW wide, wider than the 0.8 tW body, and sits 0.1 tH above
                // the body's top edge.
                Raylib.DrawLineEx(new Vector2(center.X - tW * 0.6f, center.Y - tH * 0.45f), new Vector2(center.X + tW * 0.6f, center.Y - tH * 0.45f), strokeWidth, color);
                Raylib.DrawRectangleLinesEx(new Rectangle(center.X - tW * 0.4f, center.Y - tH * 0.35f, tW * 0.8f, tH * 0.85f), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X, center.Y - tH * 0.2f), new Vector2(center.X, center.Y + tH * 0.3f), strokeWidth * 0.8f, color);
                break;

            case IconType.Check:
                // A short stroke runs from the left down to the low point ch2, then a longer one
                // rises to the upper right.
                Vector2 ch1 = center + new Vector2(-r * 0.6f, 0);
                Vector2 ch2 = center + new Vector2(-r * 0.1f, r * 0.5f);
                Vector2 ch3 = center + new Vector2(r * 0.7f, -r * 0.55f);
                Raylib.DrawLineEx(ch1, ch2, strokeWidth * 1.3f, color);
                Raylib.DrawLineEx(ch2, ch3, strokeWidth * 1.3f, color);
                break;

            case IconType.Edit:
                Vector2 pStart = center + new Vector2(-r * 0.5f, r * 0.5f);
                Vector2 pEnd = center + new Vector2(r * 0.5f, -r * 0.5f);
                Raylib.DrawLineEx(pStart, pEnd, strokeWidth * 1.5f, color);
                // A round tip at the upper-right end of the pencil line, sized from strokeWidth.
                Raylib.DrawCircleV(pEnd, strokeWidth * 1.2f, color);
                break;

            case IconType.ChevronRight:
                // The arms from ±0.6r vertically meet 0.4r right of center. ChevronDown below is
                // the same shape turned a quarter turn.
                Vector2 cr1 = center + new Vector2(-r * 0.4f, -r * 0.6f);
                Vector2 cr2 = center + new Vector2(r * 0.4f, 0);
                Vector2 cr3 = center + new Vector2(-r * 0.4f, r * 0.6f);
                Raylib.DrawLineEx(cr1, cr2, strokeWidth, color);
                Raylib.DrawLineEx(cr2, cr3, strokeWidth, color);
                break;

            case IconType.ChevronDown:
                Vector2 cd1 = center + new Vector2(-r * 0.6f, -r * 0.4f);
                Vector2 cd2 = center + new Vector2(0, r * 0.4f);
                Vector2 cd3 = center + new Vector2(r * 0.6f, -r * 0.4f);
                Raylib.DrawLineEx(cd1, cd2, strokeWidth, color);
                Raylib.DrawLineEx(cd2, cd3, strokeWidth, color);
                break;

            case IconType.Clock:
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.8f, color);
                // The hands run 0.45r up and 0.35r right from center, inside the 0.8r rim.
                Raylib.DrawLineEx(center, center - new Vector2(0, r * 0.45f), strokeWidth * 0.9f, color);
                Raylib.DrawLineEx(center, center + new Vector2(r * 0.35f, 0), strokeWidth * 0.9f, color);
                break;

            case IconType.Infinity:
                // Two rings of radius 0.45r, centered 0.45r to either side, touch at center and
                // make a sideways figure eight.
                Raylib.DrawCircleLines((int)(center.X - r * 0.45f), (int)center.Y, r * 0.45f, color);
                Raylib.DrawCircleLines((int)(center.X + r * 0.45f), (int)center.Y, r * 0.45f, color);
                break;

            case IconType.Eye:
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.75f, color);
                Raylib.DrawCircleV(center, r * 0.35f, color);
                break;

            case IconType.Speed:
                // Two triangles, each 0.65r wide, with a 0.1r gap between them at x = ±0.05r.
                Vector2 sp1 = new Vector2(center.X - r * 0.7f, center.Y - r * 0.6f);
                Vector2 sp2 = new Vector2(center.X - r * 0.7f, center.Y + r * 0.6f);
                Vector2 sp3 = new Vector2(center.X - r * 0.05f, center.Y);
                Raylib.DrawTriangle(sp1, sp2, sp3, color);

                Vector2 sp4 = new Vector2(center.X + r * 0.05f, center.Y - r * 0.6f);
                Vector2 sp5 = new Vector2(center.X + r * 0.05f, center.Y + r * 0.6f);
                Vector2 sp6 = new Vector2(center.X + r * 0.7f, center.Y);
                Raylib.DrawTriangle(sp4, sp5, sp6, color);
                break;

            case IconType.Model:
                // Two solid circles of radius 0.35r, centers 1r apart, joined by a thick bar.
                Vector2 md1 = center - new Vector2(r * 0.5f, 0);
                Vector2 md2 = center + new Vector2(r * 0.5f, 0);
                Raylib.DrawLineEx(md1, md2, strokeWidth * 1.5f, color);
                Raylib.DrawCircleV(md1, r * 0.35f, color);
                Raylib.DrawCircleV(md2, r * 0.35f, color);
                break;

            case IconType.Info:
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.8f, color);
                // The dot sits 0.38r above center and the stem runs from just above center to
                // 0.45r below, both inside the 0.8r ring.
                Raylib.DrawCircleV(center - new Vector2(0, r * 0.38f), strokeWidth * 0.8f, color);
                Raylib.DrawLineEx(center - new Vector2(0, r * 0.05f), center + new Vector2(0, r * 0.45f), strokeWidth * 1.2f, color);
                break;

            case IconType.Fullscreen:
                // Each corner is an L of two strokes meeting at (±cornerW, ±cornerW), with arms
                // cornerL long running inward along the edges. At r = 12 the corners sit 9 pixels
                // out and the arms are 3.6 pixels long.
                float cornerW = r * 0.75f;
                float cornerL = r * 0.3f;
                Raylib.DrawLineEx(new Vector2(center.X - cornerW, center.Y - cornerW + cornerL), new Vector2(center.X - cornerW, center.Y - cornerW), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X - cornerW, center.Y - cornerW), new Vector2(center.X - cornerW + cornerL, center.Y - cornerW), strokeWidth, color);

                Raylib.DrawLineEx(new Vector2(center.X + cornerW - cornerL, center.Y - cornerW), new Vector2(center.X + cornerW, center.Y - cornerW), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X + cornerW, center.Y - cornerW), new Vector2(center.X + cornerW, center.Y - cornerW + cornerL), strokeWidth, color);

                Raylib.DrawLineEx(new Vector2(center.X - cornerW, center.Y + cornerW - cornerL), new Vector2(center.X - cornerW, center.Y + cornerW), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X - cornerW, center.Y + cornerW), new Vector2(center.X - cornerW + cornerL, center.Y + cornerW), strokeWidth, color);

                Raylib.DrawLineEx(new Vector2(center.X + cornerW - cornerL, center.Y + cornerW), new Vector2(center.X + cornerW, center.Y + cornerW), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X + cornerW, center.Y + cornerW), new Vector2(center.X + cornerW, center.Y + cornerW - cornerL), strokeWidth, color);
                break;

            case IconType.Antenna:
                // Simple antenna stick
                Vector2 an1 = center + new Vector2(-r * 0.4f, r * 0.5f);
                Vector2 an2 = center + new Vector2(0, -r * 0.1f);
                Vector2 an3 = center + new Vector2(r * 0.5f, -r * 0.6f);
                Raylib.DrawLineEx(an1, an2, strokeWidth, color);
                Raylib.DrawLineEx(an2, an3, strokeWidth, color);
                // The knob sits at the far upper-right end of the bent stalk.
                Raylib.DrawCircleV(an3, strokeWidth * 1.3f, color);
                break;

            case IconType.Cilia:
                Vector2 ci1 = center + new Vector2(-r * 0.6f, r * 0.4f);
                Vector2 ci2 = center + new Vector2(r * 0.6f, r * 0.4f);
                Raylib.DrawLineEx(ci1, ci2, strokeWidth, color);
                for (int i = 0; i < 4; i++)
                {
                    // Four strands start at x = -0.45r, -0.15r, 0.15r and 0.45r on the base line,
                    // each leaning 0.15r right as it rises 0.8r.
                    float x = -r * 0.45f + i * (r * 0.3f);
                    Vector2 cst = center + new Vector2(x, r * 0.4f);
                    Vector2 cend = center + new Vector2(x + r * 0.15f, -r * 0.4f);
                    Raylib.DrawLineEx(cst, cend, strokeWidth * 0.8f, color);
                }
                break;

            case IconType.Brain:
                Vector2 be1 = center - new Vector2(r * 0.32f, 0);
                Vector2 be2 = center + new Vector2(r * 0.32f, 0);
                // Two outline circles of radius 0.55r, set 0.64r apart, overlap in the middle,
                // where the vertical line splits them.
                Raylib.DrawCircleLines((int)be1.X, (int)be1.Y, r * 0.55f, color);
                Raylib.DrawCircleLines((int)be2.X, (int)be2.Y, r * 0.55f, color);
                Raylib.DrawLineEx(center - new Vector2(0, r * 0.7f), center + new Vector2(0, r * 0.7f), strokeWidth * 0.9f, color);
                Raylib.DrawCircleV(be1, strokeWidth * 0.8f, color);
                Raylib.DrawCircleV(be2, strokeWidth * 0.8f, color);
                break;

            case IconType.List:
                // Bullet squares are at least 2 pixels so they survive int truncation at small
                // sizes.
                float dotSz = Math.Max(2f, r * 0.22f);
                for (int i = -1; i <= 1; i++)
                {
                    // Rows sit at -0.48r, 0 and +0.48r. Each has a bullet at the left edge and a
                    // line from -0.35r to 0.75r.
                    float py = center.Y + i * (r * 0.48f);
                    Raylib.DrawRectangle((int)(center.X - r * 0.75f), (int)(py - dotSz * 0.5f), (int)dotSz, (int)dotSz, color);
                    Raylib.DrawLineEx(new Vector2(center.X - r * 0.35f, py), new Vector2(center.X + r * 0.75f, py), strokeWidth * 0.9f, color);
                }
                break;

            case IconType.Copy:
                float cbW = r * 0.85f;
                float cbH = r * 1.05f;
                // The back sheet is drawn first, thinner and faded to 0.6 alpha, and the front
                // sheet is then offset down and left over it. At r = 12 each sheet is 10.2 by
                // 12.6.
                Raylib.DrawRectangleLinesEx(new Rectangle(center.X - cbW * 0.2f, center.Y - cbH * 0.7f, cbW, cbH), strokeWidth * 0.8f, UITheme.ColorAlpha(color, 0.6f));
                Raylib.DrawRectangleLinesEx(new Rectangle(center.X - cbW * 0.7f, center.Y - cbH * 0.3f, cbW, cbH), strokeWidth, color);
                break;

            case IconType.Close:
                // Two diagonals cross a square reaching 0.6r from center on each side.
                float cR = r * 0.6f;
                Raylib.DrawLineEx(center + new Vector2(-cR, -cR), center + new Vector2(cR, cR), strokeWidth * 1.2f, color);
                Raylib.DrawLineEx(center + new Vector2(-cR, cR), center + new Vector2(cR, -cR), strokeWidth * 1.2f, color);
                break;

            case IconType.Sparkle:
                Vector2 spkTop = center - new Vector2(0, r * 0.8f);
                Vector2 spkBottom = center + new Vector2(0, r * 0.8f);
                Vector2 spkLeft = center - new Vector2(r * 0.8f, 0);
                Vector2 spkRight = center + new Vector2(r * 0.8f, 0);
                Raylib.DrawLineEx(spkTop, spkBottom, strokeWidth * 1.1f, color);
                Raylib.DrawLineEx(spkLeft, spkRight, strokeWidth * 1.1f, color);
                Raylib.DrawCircleV(center, strokeWidth * 0.9f, color);
                break;

            case IconType.Meat:
                // A round end sits 0.1r up and left of center, a bone line runs from it to
                // chopEnd, and two knobs sit 0.1r to either side across that line's end.
                Vector2 handle = center - new Vector2(r * 0.1f, r * 0.1f);
                Raylib.DrawCircleV(handle, r * 0.5f, color);
                Vector2 chopEnd = center + new Vector2(r * 0.45f, r * 0.45f);
                Raylib.DrawLineEx(handle, chopEnd, strokeWidth * 1.3f, color);
                Raylib.DrawCircleV(chopEnd + new Vector2(-r * 0.1f, r * 0.1f), r * 0.18f, color);
                Raylib.DrawCircleV(chopEnd + new Vector2(r * 0.1f, -r * 0.1f), r * 0.18f, color);
                break;

            case IconType.Plant:
                Vector2 plBottom = center + new Vector2(0, r * 0.6f);
                Vector2 plTop = center - new Vector2(0, r * 0.6f);
                Raylib.DrawLineEx(plBottom, plTop, strokeWidth * 1.1f, color);
                // The leaves branch from center to the left and from 0.15r above center to the
                // right, so they do not share a joint.
                Vector2 lf1 = center + new Vector2(-r * 0.45f, -r * 0.1f);
                Vector2 lf2 = center + new Vector2(r * 0.45f, -r * 0.25f);
                Raylib.DrawLineEx(center, lf1, strokeWidth * 0.9f, color);
                Raylib.DrawLineEx(center - new Vector2(0, r * 0.15f), lf2, strokeWidth * 0.9f, color);
                break;

            case IconType.Lightning:
                Vector2 l1 = center + new Vector2(r * 0.1f, -r * 0.8f);
                Vector2 l2 = center + new Vector2(-r * 0.35f, 0);
                Vector2 l3 = center + new Vector2(r * 0.1f, 0);
                Vector2 l4 = center + new Vector2(-r * 0.2f, r * 0.8f);
                // The three segments zig-zag: down-left to l2, right along the center line to l3,
                // then down-left to l4.
                Raylib.DrawLineEx(l1, l2, strokeWidth * 1.2f, color);
                Raylib.DrawLineEx(l2, l3, strokeWidth * 1.2f, color);
                Raylib.DrawLineEx(l3, l4, strokeWidth * 1.2f, color);
                break;

            case IconType.Target:
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.75f, color);
                Raylib.DrawCircleV(center, r * 0.25f, color);
                // Crosshair arms run from 0.35r to 0.95r on each axis, leaving a gap around the
                // 0.25r dot and crossing the 0.75r ring.
                Raylib.DrawLineEx(new Vector2(center.X - r * 0.95f, center.Y), new Vector2(center.X - r * 0.35f, center.Y), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X + r * 0.35f, center.Y), new Vector2(center.X + r * 0.95f, center.Y), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X, center.Y - r * 0.95f), new Vector2(center.X, center.Y - r * 0.35f), strokeWidth, color);
                Raylib.DrawLineEx(new Vector2(center.X, center.Y + r * 0.35f), new Vector2(center.X, center.Y + r * 0.95f), strokeWidth, color);
                break;

            case IconType.Sound:
                // The speaker body is a rectangle from -0.65r to -0.3r across and 0.7r tall.
                Raylib.DrawRectangle((int)(center.X - r * 0.65f), (int)(center.Y - r * 0.35f), (int)(r * 0.35f), (int)(r * 0.7f), color);
                Vector2 sd1 = new Vector2(center.X - r * 0.35f, center.Y - r * 0.35f);
                Vector2 sd2 = new Vector2(center.X + r * 0.15f, center.Y - r * 0.75f);
                Vector2 sd3 = new Vector2(center.X + r * 0.15f, center.Y + r * 0.75f);
                Vector2 sd4 = new Vector2(center.X - r * 0.35f, center.Y + r * 0.35f);
                // The two triangles form the quad sd1-sd2-sd3-sd4, a cone widening from 0.7r tall
                // at the body to 1.5r tall at x = 0.15r.
                Raylib.DrawTriangle(sd1, sd3, sd2, color);
                Raylib.DrawTriangle(sd1, sd4, sd3, color);
                // Two ring outlines around the speaker; the outer, larger one is faded to 0.6
                // alpha.
                Raylib.DrawCircleLines((int)(center.X + r * 0.05f), (int)center.Y, r * 0.55f, color);
                Raylib.DrawCircleLines((int)(center.X + r * 0.05f), (int)center.Y, r * 0.85f, UITheme.ColorAlpha(color, 0.6f));
                break;

            case IconType.Gamepad:
                // The body is 1.7r by 1.1r. It is filled at 0.25 alpha, then outlined with the
                // same roundness and segment count so fill and edge line up.
                Rectangle gpRect = new Rectangle(center.X - r * 0.85f, center.Y - r * 0.55f, r * 1.7f, r * 1.1f);
                Raylib.DrawRectangleRounded(gpRect, 0.45f, 6, UITheme.ColorAlpha(color, 0.25f));
                Raylib.DrawRectangleRoundedLines(gpRect, 0.45f, 6, strokeWidth, color);
                // D-Pad
                Raylib.DrawLineEx(new Vector2(center.X - r * 0.45f, center.Y - r * 0.25f), new Vector2(center.X - r * 0.45f, center.Y + r * 0.25f), strokeWidth * 1.2f, color);
                // This horizontal arm, 0.5r long, crosses the vertical arm above at (-0.45r, 0).
                Raylib.DrawLineEx(new Vector2(center.X - r * 0.7f, center.Y), new Vector2(center.X - r * 0.2f, center.Y), strokeWidth * 1.2f, color);
                // Buttons
                Raylib.DrawCircleV(new Vector2(center.X + r * 0.45f, center.Y - r * 0.2f), r * 0.12f, color);
                // With the button above it, these make four buttons of radius 0.12r in a diamond
                // 0.2r around (0.45r, 0).
                Raylib.DrawCircleV(new Vector2(center.X + r * 0.45f, center.Y + r * 0.2f), r * 0.12f, color);
                Raylib.DrawCircleV(new Vector2(center.X + r * 0.25f, center.Y), r * 0.12f, color);
                Raylib.DrawCircleV(new Vector2(center.X + r * 0.65f, center.Y), r * 0.12f, color);
                break;

            case IconType.Touch:
                // Concentric rings with a pressure pulse feel
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.75f, UITheme.ColorAlpha(color, 0.45f));
                // An inner ring at full color over the faded 0.75r outer ring, with a 0.2r dot at
                // center.
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.45f, color);
                Raylib.DrawCircleV(center, r * 0.2f, color);
                break;

            case IconType.ButtonA:
                // The button icons fill a disc with a fixed RGBA color and add a white rim and
                // letter, so the color argument has no effect for them.
                Raylib.DrawCircleV(center, r * 0.9f, new Color(40, 180, 70, 240));
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.9f, Color.White);
                // The letter's top-left is set 0.35r left of and 0.55r above center at font size
                // 1.1r. At r = 12 the font size truncates from 13.2 to 13, drawn from offset
                // (-4.2, -6.6).
                UITheme.DrawText("A", (int)(center.X - r * 0.35f), (int)(center.Y - r * 0.55f), (int)(r * 1.1f), Color.White);
                break;

            case IconType.ButtonB:
                Raylib.DrawCircleV(center, r * 0.9f, new Color(220, 50, 50, 240));
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.9f, Color.White);
                UITheme.DrawText("B", (int)(center.X - r * 0.35f), (int)(center.Y - r * 0.55f), (int)(r * 1.1f), Color.White);
                break;

            case IconType.ButtonX:
                Raylib.DrawCircleV(center, r * 0.9f, new Color(40, 100, 220, 240));
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.9f, Color.White);
                UITheme.DrawText("X", (int)(center.X - r * 0.35f), (int)(center.Y - r * 0.55f), (int)(r * 1.1f), Color.White);
                break;

            case IconType.ButtonY:
                Raylib.DrawCircleV(center, r * 0.9f, new Color(225, 180, 20, 240));
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, r * 0.9f, Color.White);
                UITheme.DrawText("Y", (int)(center.X - r * 0.35f), (int)(center.Y - r * 0.55f), (int)(r * 1.1f), Color.White);
                break;
        }
    }
}
