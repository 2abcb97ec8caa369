// Stand-in for Valheim's Player (global namespace): the local player with its controls, the
// input gate (TakeInput), queued attack input (PlayerAttackInput), the Forsaken power, messages,
// custom data, auto pickup and building with the hammer's piece table.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public string m_playerName = "Stranger";
    public long m_playerID = 1L;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_queuedAttackTimer;
    public float m_queuedSecondAttackTimer;
    public string m_guardianPower = "GP_Eikthyr";
    public float m_guardianPowerCooldown;
    public float m_guardianPowerCooldownTotal = 1200f;
    public float m_autoPickupRange = 2f;
    public float m_maxPlaceDistance = 5f;
    public PieceTable m_buildPieces;
    public Vector3 m_moveDir;
    public bool m_run;
    public Transform m_attachPoint;
    public bool m_attached;

    public override bool IsPlayer() { return true; }


    public long GetPlayerID() { return m_playerID; }

    protected override void Awake()
    {
        base.Awake();
        if (!s_players.Contains(this)) s_players.Add(this);
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    // The controls of this frame, as the player controller reads them from the buttons.
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool run)
    {
        m_moveDir = movedir;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
        m_run = run;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        // Only checks for the local, living player; Valheim's TakeInput also refuses input while
        // chat, the console, menus or the inventory window are open.
        return this == m_localPlayer && !IsDead();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerAttackInput(float dt)
    {
        // A press (or hold) queues the attack for half a second, so a press during a swing still
        // lands once the swing ends.
        if (m_attack || m_attackHold) m_queuedAttackTimer = 0.5f;
        if (m_secondaryAttack || m_secondaryAttackHold) m_queuedSecondAttackTimer = 0.5f;
        m_attack = false;
        m_secondaryAttack = false;
        if (m_queuedAttackTimer > 0f)
        {
            m_queuedAttackTimer -= dt;
            if (StartAttack(null, false)) m_queuedAttackTimer = 0f;
        }
        if (m_queuedSecondAttackTimer > 0f)
        {
            m_queuedSecondAttackTimer -= dt;
            if (StartAttack(null, true)) m_queuedSecondAttackTimer = 0f;
        }
    }

    protected override void Update()
    {
        float dt = Time.deltaTime;
        if (m_guardianPowerCooldown > 0f) m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        if (this == m_localPlayer)
        {
            if (TakeInput())
            {
                PlayerAttackInput(dt);
                // Moving gets up from a seat first.
                if (m_moveDir != Vector3.zero && m_attached)
                {
                    Vector3 detach = m_attachPoint != null ? m_attachPoint.position + Vector3.up * 0.5f : transform.position;
                    AttachStop();
                    transform.position = detach;
                }
                if (m_moveDir != Vector3.zero)
                    transform.position += m_moveDir.normalized * (m_run ? 7f : 4f) * dt;
            }
            else
            {
                m_attack = m_attackHold = m_secondaryAttack = m_secondaryAttackHold = false;
                m_moveDir = Vector3.zero;
            }
            AutoPickup();
        }
        base.Update();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartGuardianPower()
    {
        if (IsDead()) return false;
        if (string.IsNullOrEmpty(m_guardianPower))
        {
            Message(MessageHud.MessageType.Center, "No Forsaken power selected");
            return false;
        }
        if (m_guardianPowerCooldown > 0f)
        {
            Message(MessageHud.MessageType.Center, "Forsaken power not ready (" + (int)System.Math.Ceiling(m_guardianPowerCooldown) + " s)");
            return false;
        }
        // Only starts the cooldown and shows a message; Valheim's Player also applies the power's
        // status effect to players nearby.
        m_guardianPowerCooldown = m_guardianPowerCooldownTotal;
        Message(MessageHud.MessageType.Center, "Forsaken power activated: " + m_guardianPower);
        return true;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this != m_localPlayer || MessageHud.instance == null) return;
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    protected override void OnDeath()
    {
        // Only plays the effects and a message; Valheim's Player also leaves a tombstone holding
        // the inventory.
        m_deathEffects.Create(transform.position, transform.rotation);
        Message(MessageHud.MessageType.Center, "You died");
    }

    // Picks up loose items lying within reach that allow auto pickup.
    private void AutoPickup()
    {
        if (m_inventory == null) return;
        foreach (ItemDrop drop in new List<ItemDrop>(ItemDrop.s_instances))
        {
            if (drop == null || !drop.m_autoPickup || !drop.isActiveAndEnabled) continue;
            if (Vector3.Distance(drop.transform.position, transform.position) > m_autoPickupRange) continue;
            Pickup(drop);
        }
    }

    public bool Pickup(ItemDrop drop)
    {
        if (drop == null || drop.m_itemData == null || m_inventory == null) return false;
        ItemDrop.ItemData item = drop.m_itemData;
        int stack = item.m_stack;
        if (!m_inventory.CanAddItem(item))
        {
            Message(MessageHud.MessageType.Center, "Inventory full");
            return false;
        }
        m_inventory.AddItem(item);
        drop.m_itemData = null;
        Message(MessageHud.MessageType.TopLeft, "Picked up " + ItemDrop.Localize(item.m_shared.m_name), stack, item.GetIcon());
        if (ZNetScene.instance != null && drop.GetComponent<ZNetView>() != null) ZNetScene.instance.Destroy(drop.gameObject);
        else Destroy(drop.gameObject);
        return true;
    }

    public ItemDrop DropItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || m_inventory == null || !m_inventory.ContainsItem(item)) return null;
        amount = Mathf.Clamp(amount, 1, item.m_stack);
        ItemDrop.ItemData dropped = item.Clone();
        dropped.m_stack = amount;
        if (amount >= item.m_stack) m_inventory.RemoveItem(item);
        else m_inventory.RemoveItem(item, amount);
        ItemDrop drop = ItemDrop.DropItem(dropped, 0, transform.position + transform.forward + Vector3.up * 0.5f, transform.rotation);
        if (drop != null) drop.OnPlayerDrop();
        Message(MessageHud.MessageType.TopLeft, "Dropped " + ItemDrop.Localize(item.m_shared.m_name), amount, item.GetIcon());
        return drop;
    }

    public List<Piece> GetBuildPieces()
    {
        List<Piece> result = new List<Piece>();
        if (m_buildPieces == null) return result;
        foreach (GameObject prefab in m_buildPieces.m_pieces)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece != null && piece.m_enabled) result.Add(piece);
        }
        return result;
    }

    public bool HaveRequirements(Piece piece)
    {
        if (piece == null || m_inventory == null) return false;
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0) continue;
            if (m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount) return false;
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements)
    {
        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0) continue;
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
        }
    }

    // Places a copy of the piece prefab, checking availability, the crafting station, no-build
    // areas and resources, in that order. Returns the placed object, or null with a message.
    public GameObject PlacePiece(Piece piece, Vector3 position, Quaternion rotation)
    {
        if (piece == null) return null;
        string name = ItemDrop.Localize(piece.m_name);
        if (!piece.m_enabled || m_buildPieces == null || !m_buildPieces.m_pieces.Contains(piece.gameObject))
        {
            Message(MessageHud.MessageType.Center, name + " is not available to build");
            return null;
        }
        if (Vector3.Distance(position, transform.position) > m_maxPlaceDistance)
        {
            Message(MessageHud.MessageType.Center, "Too far away");
            return null;
        }
        if (piece.m_craftingStation != null && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, position))
        {
            Message(MessageHud.MessageType.Center, "Requires " + ItemDrop.Localize(piece.m_craftingStation.m_name) + " nearby");
            return null;
        }
        if (Location.IsInsideNoBuildLocation(position))
        {
            Message(MessageHud.MessageType.Center, "A mystical force in this area stops you from building");
            return null;
        }
        if (piece.m_noClipping && ClipsPlacedPiece(piece, position, rotation))
        {
            Message(MessageHud.MessageType.Center, "Invalid placement");
            return null;
        }
        if (!HaveRequirements(piece))
        {
            Message(MessageHud.MessageType.Center, "Missing requirements for " + name);
            return null;
        }
        ConsumeResources(piece.m_resources);
        GameObject placed = Instantiate(piece.gameObject, position, rotation);
        Piece placedPiece = placed.GetComponent<Piece>();
        if (placedPiece != null) placedPiece.SetCreator(GetPlayerID());
        piece.m_placeEffect.Create(position, rotation, placed.transform);
        Message(MessageHud.MessageType.TopLeft, "Built " + name);
        return placed;
    }

    // The ghost's clipping test: the prefab's solid colliders, put at the placement and shrunk 0.2 m on each side,
    // against the colliders of pieces already placed.
    private static bool ClipsPlacedPiece(Piece piece, Vector3 position, Quaternion rotation)
    {
        Transform root = piece.transform;
        foreach (Collider own in piece.GetComponentsInChildren<Collider>(true))
        {
            bool active = own.enabled && !own.isTrigger;
            for (Transform t = own.transform; active && t != root; t = t.parent) active = t.gameObject.activeSelf;
            if (!active) continue;
            Bounds local = own.LocalBounds;
            Vector3 c = local.center, e = local.extents;
            Bounds box = new Bounds(position + rotation * root.InverseTransformPoint(own.transform.TransformPoint(c)), Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(position + rotation * root.InverseTransformPoint(own.transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z))));
            Vector3 min = box.min + Vector3.one * 0.2f, max = box.max - Vector3.one * 0.2f;
            foreach (Piece placed in Piece.s_allPieces)
            {
                foreach (Collider other in placed.GetComponentsInChildren<Collider>())
                {
                    if (!other.enabled || other.isTrigger) continue;
                    Bounds b = other.bounds;
                    if (b.size != Vector3.zero && b.min.x < max.x && b.max.x > min.x && b.min.y < max.y && b.max.y > min.y && b.min.z < max.z && b.max.z > min.z) return true;
                }
            }
        }
        return false;
    }

    // Deconstructs a placed piece: its recoverable resources drop where it stood.
    public bool RemovePiece(Piece piece)
    {
        if (piece == null || !piece.m_canBeRemoved)
        {
            Message(MessageHud.MessageType.Center, "This can not be removed");
            return false;
        }
        if (Location.IsInsideNoBuildLocation(piece.transform.position))
        {
            Message(MessageHud.MessageType.Center, "A mystical force in this area stops you from building");
            return false;
        }
        WearNTear wear = piece.GetComponent<WearNTear>();
        piece.DropResources();
        if (wear != null) wear.Remove();
        else if (ZNetScene.instance != null && piece.GetComponent<ZNetView>() != null) ZNetScene.instance.Destroy(piece.gameObject);
        else Destroy(piece.gameObject);
        return true;
    }

    public void AttachStart(Transform attachPoint, string animation)
    {
        m_attachPoint = attachPoint;
        m_attached = attachPoint != null;
        if (m_attached)
        {
            transform.position = attachPoint.position;
            transform.rotation = attachPoint.rotation;
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null && !string.IsNullOrEmpty(animation)) animator.SetBool(animation, true);
        }
    }

    public void AttachStop()
    {
        m_attached = false;
        m_attachPoint = null;
    }
}
