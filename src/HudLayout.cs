/*
 * Fixes the panel at 940×760 and scales it down to fit a 1920×1080 reference, never above 1; e.g.
 * 1280×720 gives scale 0.667 and an inset of 16. Sizes below 1 are raised to 1 before dividing, so
 * zero or negative input can't produce a zero or negative scale.
 */
using System;

namespace SelnoVan.ValheimNamekeeper;

internal readonly struct HudLayout
{
    internal readonly float Width;
    internal readonly float Height;
    internal readonly float Scale;
    internal readonly float LeftInset;

    internal HudLayout(float availableWidth, float availableHeight)
    {
        Width = 940f;
        Height = 760f;
        Scale = Math.Min(1f, Math.Min(
            Math.Max(1f, availableWidth) / 1920f,
            Math.Max(1f, availableHeight) / 1080f));
        LeftInset = 24f * Scale;
    }
}
