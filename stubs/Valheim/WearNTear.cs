// Stand-in for Valheim's WearNTear (global namespace): the health of a built piece (kept in its
// ZDO), its new/worn/broken looks, damage through Damage -> RPC_Damage -> ApplyDamage (the
// methods the sanctuary patches target), and removal with m_onDestroyed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood = 0, Stone = 1, Iron = 2, HardWood = 3, Marble = 4, Ashstone = 5, Ancient = 6 }

    public static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;
    public float m_health = 100f;
    public MaterialType m_materialType = MaterialType.Wood;
    public HitData.DamageModifiers m_damages;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_switchEffect = new EffectList();
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public bool m_supports = true;
    public bool m_autoCreateFragments = true;
    public bool m_burnable = true;
    public Action m_onDestroyed;
    private ZNetView m_nview;
    private float m_localHealth = float.NaN;
    private bool m_removed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (!s_allInstances.Contains(this)) s_allInstances.Add(this);
        UpdateVisual(false);
    }

    private void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    public float GetHealth()
    {
        if (m_nview != null && m_nview.IsValid()) return m_nview.GetZDO().GetFloat("health", m_health);
        return float.IsNaN(m_localHealth) ? m_health : m_localHealth;
    }

    public float GetHealthPercentage() { return m_health > 0f ? Mathf.Clamp(GetHealth() / m_health, 0f, 1f) : 0f; }

    private void SetHealth(float health)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("health", health);
        else m_localHealth = health;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit == null || m_removed) return;
        // Unlike the game's WearNTear, which sends the hit to the piece's owner through a ZNetView
        // RPC, this stub calls RPC_Damage directly, so the sender is always 0.
        RPC_Damage(0L, hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_removed) return;
        // The raw total damage is used here, whereas the game first applies the m_damages
        // resistances to the hit; this stub never reads m_damages.
        if (ApplyDamage(hit.GetTotalDamage()))
            m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ApplyDamage(float damage)
    {
        if (m_removed || damage <= 0f) return false;
        float health = GetHealth();
        if (health <= 0f) return false;
        health -= damage;
        SetHealth(health);
        if (health <= 0f) Destroy();
        else UpdateVisual(true);
        return true;
    }

    // Shows the look that matches the health left: new above 75 %, worn above 25 %, else broken.
    private void UpdateVisual(bool triggerEffects)
    {
        float percent = GetHealthPercentage();
        GameObject show = percent > 0.75f || (m_worn == null && m_broken == null) ? m_new : percent > 0.25f ? (m_worn ?? m_new) : (m_broken ?? m_worn ?? m_new);
        bool changed = false;
        foreach (GameObject look in new[] { m_new, m_worn, m_broken })
        {
            if (look == null) continue;
            bool active = look == show;
            if (look.activeSelf != active) { look.SetActive(active); changed = true; }
        }
        if (changed && triggerEffects) m_switchEffect.Create(transform.position, transform.rotation, transform);
    }

    public void Remove()
    {
        Destroy();
    }

    public void Destroy()
    {
        if (m_removed) return;
        m_removed = true;
        m_onDestroyed?.Invoke();
        m_destroyedEffect.Create(transform.position, transform.rotation);
        if (ZNetScene.instance != null && m_nview != null && m_nview.IsValid()) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}
