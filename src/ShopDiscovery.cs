/*
 * Runs as a Harmony postfix after Minimap.UpdateLocationPins on a client with a loaded world and a
 * local player, scanning at most once per second per map instance. Each location icon whose name
 * ShopSanctuary.IsLocationName accepts, and which has a minimap pin with an icon, is tested
 * against the player's position with a 150-unit radius through CampFootprint.Contains. Only when
 * CampDiscoveryMemory.Remember returns true for this world id and the rounded position does the
 * player get the discovery banner and a top-left message showing the pin's icon.
 */
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    [HarmonyPatch(typeof(Minimap), "UpdateLocationPins")]
    internal static class ShopDiscovery
    {
        private const float NoticeRadius = 150f;
        /// <summary>
        /// Holds the Time.time at which the next scan may run.
        /// </summary>
        private static float _nextCheck;
        private static Minimap _map;
        private static readonly Dictionary<Vector3, string> Locations = new Dictionary<Vector3, string>();

        [UsedImplicitly]
        private static void Postfix(Minimap __instance,
            Dictionary<Vector3, Minimap.PinData> ___m_locationPins)
        {
            Player local = Player.m_localPlayer;
            ZNet network = ZNet.instance;
            if (local == null || network == null || network.IsDedicated() ||
                network.GetWorld() == null || ZoneSystem.instance == null ||
                MessageHud.instance == null)
            {
                return;
            }
            // A different Minimap instance resets the throttle, so the first call on it scans at
            // once.
            if (_map != __instance)
            {
                _map = __instance;
                _nextCheck = 0f;
            }
            if (Time.time < _nextCheck)
            {
                return;
            }
            _nextCheck = Time.time + 1f;

            // The dictionary is reused between scans and cleared first, so entries from an earlier
            // scan cannot linger.
            Locations.Clear();
            ZoneSystem.instance.GetLocationIcons(Locations);
            foreach (KeyValuePair<Vector3, string> item in Locations)
            {
                if (!ShopSanctuary.IsLocationName(item.Value) ||
                    !___m_locationPins.TryGetValue(item.Key, out Minimap.PinData pin) ||
                    pin.m_icon == null)
                {
                    continue;
                }
                Vector3 player = local.transform.position;
                if (!CampFootprint.Contains(player.x, player.z, item.Key.x, item.Key.z, NoticeRadius))
                {
                    continue;
                }
                // The position is scaled by 10 and rounded, giving a 0.1-unit resolution. For
                // example, x = 123.46 becomes 1235.
                if (!CampDiscoveryMemory.Remember(
                    local.m_customData, network.GetWorld().m_uid,
                    Mathf.RoundToInt(item.Key.x * 10f), Mathf.RoundToInt(item.Key.z * 10f)))
                {
                    continue;
                }

                MessageHud.instance.ShowBiomeFoundMsg(
                    L.T("Namekeeper's Shop discovered", "Вы нашли лавку имён"), true);
                local.Message(MessageHud.MessageType.TopLeft,
                    L.T("Namekeeper's Shop marked on your map", "Лавка имён отмечена на карте"),
                    0, pin.m_icon);
            }
        }
    }
}
