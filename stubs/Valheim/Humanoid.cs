// Stand-in for Valheim's Humanoid (global namespace): a character that carries an inventory and
// swings attacks (StartAttack is what the sanctuary patch blocks for players).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public EffectList m_attackEffects = new EffectList();
    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() { return m_inventory; }

    public bool InAttack() { return m_currentAttack != null && !m_currentAttack.IsDone(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        // Only death and a running attack block the swing here; Valheim's Humanoid also checks the
        // equipped weapon and its stamina cost.
        if (IsDead() || InAttack()) return false;
        m_currentAttack = new Attack { m_character = this, m_target = target, m_secondary = secondaryAttack };
        m_attackEffects.Create(transform.position, transform.rotation, transform);
        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null) animator.SetTrigger(secondaryAttack ? "secondary_attack" : "attack");
        return true;
    }

    protected virtual void Update()
    {
        if (m_currentAttack == null) return;
        m_currentAttack.Update(Time.deltaTime);
        if (m_currentAttack != null && m_currentAttack.IsDone()) m_currentAttack = null;
    }
}
