/*
 * Remember builds a key from the world id and x/z coordinates, and returns true only the first
 * time that key is added to the given string dictionary.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SelnoVan.ValheimNamekeeper;

internal static class CampDiscoveryMemory
{
    internal static bool Remember(IDictionary<string, string> data, long world, int x, int z)
    {
        var key = "sn_namekeeper_discovery:" + world.ToString(CultureInfo.InvariantCulture)
            + ":" + x.ToString(CultureInfo.InvariantCulture)
            + ":" + z.ToString(CultureInfo.InvariantCulture);
        if (data.ContainsKey(key)) return false;
        data[key] = "1";
        return true;
    }
}
