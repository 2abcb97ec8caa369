/*
 * Keeps light range within 6–8 and intensity within 2.5–4; a non-positive or NaN intensity becomes
 * 2.5.
 */
namespace SelnoVan.ValheimNamekeeper;

internal static class LightingRules {
  internal static float Range(float native) => System.Math.Max(6f, System.Math.Min(8f, native));
  internal static float Intensity(float native) =>
    !(native > 0f) ? 2.5f : System.Math.Max(2.5f, System.Math.Min(4f, native));
}
