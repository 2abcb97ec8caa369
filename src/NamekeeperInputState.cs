/*
 * While the shop UI reports InputSuppressed, Harmony prefixes make ZInput's matching button,
 * mouse-button and key reads return false and its scroll wheel return 0. They also make
 * PlayerController.TakeInput return false and skip GameCamera.UpdateMouseCapture. Each target is
 * located by type and method name at patch time, so a type that isn't found yields no methods to
 * patch. When the shop is closed, every prefix returns true and the original method runs
 * unchanged.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

internal static class NamekeeperInputState
{
    /// <summary>
    /// False unless the plugin instance and its Ui both exist.
    /// </summary>
    internal static bool ShopOpen =>
        NamekeeperPlugin.Instance != null
        && NamekeeperPlugin.Instance.Ui != null
        && NamekeeperPlugin.Instance.Ui.InputSuppressed;
}

[HarmonyPatch]
internal static class NamekeeperZInputBooleanGuard
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("ZInput");
        if (type == null) yield break;
        foreach (var method in AccessTools.GetDeclaredMethods(type))
        {
            if (method.ReturnType != typeof(bool)) continue;
            var parameters = method.GetParameters();
            // Matches the string-named button overloads, the int mouse-button overloads, and the
            // KeyCode overloads with an optional second bool parameter.
            var buttonRead = (method.Name == "GetButton" || method.Name == "GetButtonDown" || method.Name == "GetButtonUp")
                && parameters.Length == 1 && parameters[0].ParameterType == typeof(string);
            var mouseRead = (method.Name == "GetMouseButton" || method.Name == "GetMouseButtonDown" || method.Name == "GetMouseButtonUp")
                && parameters.Length == 1 && parameters[0].ParameterType == typeof(int);
            var keyboardRead = (method.Name == "GetKey" || method.Name == "GetKeyDown" || method.Name == "GetKeyUp")
                && parameters.Length >= 1 && parameters.Length <= 2
                && parameters[0].ParameterType == typeof(KeyCode)
                && (parameters.Length == 1 || parameters[1].ParameterType == typeof(bool));
            if (buttonRead || mouseRead || keyboardRead) yield return method;
        }
    }

    /// <summary>
    /// Returning false skips the original method, so the forced false becomes the caller's result.
    /// </summary>
    private static bool Prefix(ref bool __result)
    {
        if (!NamekeeperInputState.ShopOpen) return true;
        __result = false;
        return false;
    }
}

[HarmonyPatch]
internal static class NamekeeperPlayerControllerGuard
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("PlayerController");
        if (type == null) yield break;
        foreach (var method in AccessTools.GetDeclaredMethods(type))
            if (method.Name == "TakeInput" && method.ReturnType == typeof(bool)) yield return method;
    }

    private static bool Prefix(ref bool __result)
    {
        if (!NamekeeperInputState.ShopOpen) return true;
        __result = false;
        return false;
    }
}

[HarmonyPatch]
internal static class NamekeeperCameraCaptureGuard
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("GameCamera");
        if (type == null) yield break;
        foreach (var method in AccessTools.GetDeclaredMethods(type))
            if (method.Name == "UpdateMouseCapture" && method.GetParameters().Length == 0)
                yield return method;
    }

    /// <summary>
    /// Skips the camera's mouse-capture update entirely while the shop is open.
    /// </summary>
    private static bool Prefix() => !NamekeeperInputState.ShopOpen;
}

[HarmonyPatch]
internal static class NamekeeperScrollWheelGuard
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("ZInput");
        if (type == null) yield break;
        foreach (var method in AccessTools.GetDeclaredMethods(type))
        {
            var parameters = method.GetParameters();
            // Only the parameterless float overload is patched; the prefix returns 0 for it.
            if (method.Name == "GetMouseScrollWheel" && method.ReturnType == typeof(float)
                && parameters.Length == 0) yield return method;
        }
    }

    private static bool Prefix(ref float __result)
    {
        if (!NamekeeperInputState.ShopOpen) return true;
        __result = 0f;
        return false;
    }
}
