/*
 * Tests whether (x, z) lies inside or on a circle, comparing squared distances so no square root
 * is needed.
 */
namespace SelnoVan.ValheimNamekeeper;

internal static class CampFootprint
{
    internal static bool Contains(float x, float z, float centerX, float centerZ, float radius)
    {
        var dx = x - centerX;
        var dz = z - centerZ;
        return dx * dx + dz * dz <= radius * radius;
    }
}
