/*
 * Harmony patches that change the map icon for shop locations and, inside the area
 * `ShopSanctuary.Contains` reports, block damage, player attack input, attack start and guardian
 * power use. Each prefix returns true to let the game method run unchanged, or false to skip it.
 * Where the game method returns bool, the prefix also sets `__result`. Targets are picked by
 * method name and return type, so void damage methods and the bool `ApplyDamage` go to separate
 * classes. Players are exempt from the damage guard, but they are the only ones stopped from
 * attacking.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    [HarmonyPatch(typeof(Minimap), "GetLocationIcon")]
    internal static class NamekeeperLocationMapIconPatch
    {
        /// <summary>
        /// Looked up once. If the method is not found this stays null, and the `?.` below lets the
        /// original lookup run.
        /// </summary>
        private static readonly MethodInfo GetLocationIconMethod = AccessTools.Method(typeof(Minimap), "GetLocationIcon", new[] { typeof(string) });

        private static bool Prefix(Minimap __instance, string name, ref Sprite __result)
        {
            if (!ShopSanctuary.IsLocationName(name))
            {
                return true;
            }

            // Fetches the vendor sprite through the same icon method, using the vendor's name
            // instead of the shop's.
            Sprite vendorIcon = GetLocationIconMethod?.Invoke(__instance, new object[] { "Vendor_BlackForest" }) as Sprite;
            // If no vendor sprite comes back, the shop name goes through the normal lookup.
            if (vendorIcon == null)
            {
                return true;
            }

            // Hands back the vendor icon and skips the original method.
            __result = vendorIcon;
            return false;
        }
    }

    [HarmonyPatch]
    internal static class NamekeeperSanctuaryDamageGuard
    {
        /// <summary>
        /// Yields every declared void `Damage`, `RPC_Damage` or `ApplyDamage` on `WearNTear` and
        /// `Character`. A bool-returning `ApplyDamage` is left out because this prefix cannot set
        /// `__result`.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            Type[] components =
            {
                typeof(WearNTear),
                typeof(Character)
            };

            foreach (Type component in components)
            {
                foreach (MethodInfo method in AccessTools.GetDeclaredMethods(component))
                {
                    if ((method.Name == "Damage" || method.Name == "RPC_Damage" || method.Name == "ApplyDamage") && method.ReturnType == typeof(void))
                    {
                        yield return method;
                    }
                }
            }
        }

        private static bool Prefix(Component __instance)
        {
            if (__instance == null)
            {
                return true;
            }

            // Players still take damage inside the sanctuary.
            if (__instance is Character character && character.IsPlayer())
            {
                return true;
            }

            // Returning false skips the game method, so damage to objects and creatures inside the
            // area is never applied.
            return !ShopSanctuary.Contains(__instance.transform.position);
        }
    }

    [HarmonyPatch]
    internal static class NamekeeperSanctuaryBuildingDamageGuard
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            MethodInfo applyDamage = AccessTools.Method(typeof(WearNTear), "ApplyDamage");
            // Patched only when `ApplyDamage` returns bool; void versions are covered by the guard
            // above.
            if (applyDamage != null && applyDamage.ReturnType == typeof(bool))
            {
                yield return applyDamage;
            }
        }

        private static bool Prefix(WearNTear __instance, ref bool __result)
        {
            if (!ShopSanctuary.Contains(__instance.transform.position))
            {
                return true;
            }

            // A false result reports to the caller that no damage was applied.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "PlayerAttackInput")]
    internal static class NamekeeperSanctuaryPlayerInputGuard
    {
        /// <summary>
        /// A field missing from the game leaves its handle null, and `Set` then skips it.
        /// </summary>
        private static readonly FieldInfo Attack = AccessTools.Field(typeof(Character), "m_attack");
        private static readonly FieldInfo AttackHold = AccessTools.Field(typeof(Character), "m_attackHold");
        private static readonly FieldInfo SecondaryAttack = AccessTools.Field(typeof(Character), "m_secondaryAttack");
        private static readonly FieldInfo SecondaryAttackHold = AccessTools.Field(typeof(Character), "m_secondaryAttackHold");
        private static readonly FieldInfo QueuedAttack = AccessTools.Field(typeof(Player), "m_queuedAttackTimer");
        private static readonly FieldInfo QueuedSecondaryAttack = AccessTools.Field(typeof(Player), "m_queuedSecondAttackTimer");
        private static readonly FieldInfo CurrentAttack = AccessTools.Field(typeof(Humanoid), "m_currentAttack");

        private static bool Prefix(Player __instance)
        {
            if (!ShopSanctuary.Contains(__instance.transform.position))
            {
                return true;
            }

            // Clears attack flags and zeroes the queued-attack timers so no buffered attack can
            // fire.
            Set(Attack, __instance, false);
            Set(AttackHold, __instance, false);
            Set(SecondaryAttack, __instance, false);
            Set(SecondaryAttackHold, __instance, false);
            Set(QueuedAttack, __instance, 0f);
            Set(QueuedSecondaryAttack, __instance, 0f);

            // An attack already under way is aborted, not just left to finish.
            if (CurrentAttack?.GetValue(__instance) is Attack attack)
            {
                attack.Abort();
            }

            // Skipping the original means this frame's attack input is not processed.
            return false;
        }

        private static void Set(FieldInfo field, object instance, object value)
        {
            if (field != null)
            {
                field.SetValue(instance, value);
            }
        }
    }

    [HarmonyPatch]
    internal static class NamekeeperSanctuaryHumanoidAttackGuard
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            MethodInfo startAttack = AccessTools.Method(typeof(Humanoid), "StartAttack");
            if (startAttack != null)
            {
                yield return startAttack;
            }
        }

        private static bool Prefix(Humanoid __instance, ref bool __result)
        {
            // Only players are blocked; creatures inside the area can still start attacks.
            if (!(__instance is Player) || !ShopSanctuary.Contains(__instance.transform.position))
            {
                return true;
            }

            __result = false;
            return false;
        }
    }

    [HarmonyPatch]
    internal static class NamekeeperSanctuaryGuardianPowerGuard
    {
        /// <summary>
        /// Accepts either method name, as long as it returns bool.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(typeof(Player)))
            {
                if ((method.Name == "StartGuardianPower" || method.Name == "ActivateGuardianPower") && method.ReturnType == typeof(bool))
                {
                    yield return method;
                }
            }
        }

        private static bool Prefix(Player __instance, ref bool __result)
        {
            if (!ShopSanctuary.Contains(__instance.transform.position))
            {
                return true;
            }

            // A false result signals that no guardian power was used.
            __result = false;
            return false;
        }
    }
}
