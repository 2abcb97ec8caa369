// Stand-in for Valheim's Character, HitData and Attack (global namespace): a creature with
// health kept in its ZDO (or locally when it has none), damage through Damage -> RPC_Damage ->
// ApplyDamage (the methods the sanctuary patch targets) and the held attack-input fields.
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    /// <summary>
    /// Empty in this stub, whereas the game's damage modifiers hold one resistance setting for each
    /// damage type.
    /// </summary>
    [System.Serializable]
    public struct DamageModifiers
    {
    }

    /// <summary>
    /// Damage is a single float in this stub, whereas the game's hit carries a set of damage types
    /// that GetTotalDamage adds up.
    /// </summary>
    public float m_damage;
    public Vector3 m_point;
    public Character m_attacker;

    public HitData() { }
    public HitData(float damage) { m_damage = damage; }
    public float GetTotalDamage() { return m_damage; }
}

public class Attack
{
    public Humanoid m_character;
    public Character m_target;
    public bool m_secondary;
    public float m_duration = 0.8f;
    private float m_time;
    private bool m_aborted;

    public bool IsDone() { return m_aborted || m_time >= m_duration; }

    public void Abort()
    {
        m_aborted = true;
        if (m_character != null && m_character.m_currentAttack == this) m_character.m_currentAttack = null;
    }

    public void Update(float dt)
    {
        if (IsDone()) return;
        float before = m_time;
        m_time += dt;
        // The swing connects halfway through; a target in reach takes the hit.
        if (before < m_duration * 0.5f && m_time >= m_duration * 0.5f && m_target != null && m_character != null &&
            Vector3.Distance(m_target.transform.position, m_character.transform.position) <= 2.5f)
        {
            m_target.Damage(new HitData(m_secondary ? 15f : 10f) { m_attacker = m_character, m_point = m_target.transform.position });
        }
    }
}

public class Character : MonoBehaviour, Hoverable
{
    public string m_name = "";
    public float m_health = 10f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    // Held and pressed attack input, set by the controls of the frame.
    public bool m_attack;
    public bool m_attackHold;
    public bool m_secondaryAttack;
    public bool m_secondaryAttackHold;
    protected ZNetView m_nview;
    private float m_localHealth = float.NaN;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public virtual bool IsPlayer() { return false; }


    public float GetHealth()
    {
        if (m_nview != null && m_nview.IsValid()) return m_nview.GetZDO().GetFloat("health", m_health);
        return float.IsNaN(m_localHealth) ? m_health : m_localHealth;
    }

    public void SetHealth(float health)
    {
        health = Mathf.Max(0f, health);
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("health", health);
        else m_localHealth = health;
    }

    public bool IsDead() { return GetHealth() <= 0f; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit == null) return;
        // The hit is applied at once, with sender 0 and no network message, whereas the game sends
        // it as an RPC to the peer that owns the character.
        RPC_Damage(0L, hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        ApplyDamage(hit, true, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        float damage = hit.GetTotalDamage();
        if (damage <= 0f) return;
        SetHealth(GetHealth() - damage);
        if (triggerEffects) m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        if (GetHealth() <= 0f) OnDeath();
    }

    protected virtual void OnDeath()
    {
        m_deathEffects.Create(transform.position, transform.rotation);
        if (ZNetScene.instance != null && m_nview != null && m_nview.IsValid()) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public virtual string GetHoverText() { return GetHoverName(); }

    public virtual string GetHoverName() { return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name; }
}
