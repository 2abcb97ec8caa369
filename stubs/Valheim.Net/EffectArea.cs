// Stand-in for Valheim's EffectArea (global namespace): a trigger area (its sphere collider) that
// marks the space with effect flags (no monsters, player base, ...).
using System;
using UnityEngine;

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    public Type m_type = Type.None;
    public bool m_playerOnly;
}
