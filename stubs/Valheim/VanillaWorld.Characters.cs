// Stand-in for Valheim's vanilla character prefabs (global namespace): the Player (with its
// VisEquipment, body models and an animated "Visual"), the Boar (a "Visual" child, Tameable with
// its pet sound, and a capsule), and the traders Hildir and Haldor with their voice effects and
// lines; plus the ForceField dome.
using System.Collections.Generic;
using UnityEngine;

public static partial class VanillaWorld
{
    private static Animator Visual(GameObject prefab, out Transform visual, params string[] states)
    {
        visual = Child(prefab.transform, "Visual", Vector3.zero).transform;
        Animator animator = visual.gameObject.AddComponent<Animator>();
        RuntimeAnimatorController controller = new RuntimeAnimatorController { name = prefab.name + "Controller" };
        controller.AddState("Base Layer.Idle");
        foreach (string state in states) controller.AddState("Base Layer." + state);
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    private static readonly string[] PlayerStates =
    {
        "Locomotion", "Attack", "Sit", "Emotes.Emote_wave", "Emotes.Emote_point", "Emotes.Emote_shrug",
        "Emotes.Emote_cheer", "Emotes.Emote_bow", "Emotes.Emote_nonono", "Emotes.Emote_sit", "Emotes.Emote_thumbsup"
    };

    private static CapsuleCollider Capsule(GameObject prefab, Vector3 center, float radius, float height, int direction)
    {
        CapsuleCollider capsule = prefab.AddComponent<CapsuleCollider>();
        capsule.center = center;
        capsule.radius = radius;
        capsule.height = height;
        capsule.direction = direction;
        return capsule;
    }

    private static void CreateCharacters()
    {
        CreatePlayer();
        CreateBoar();
        CreateTrader("Hildir", "npc_hildir", "cloth",
            new[] { "Welcome, friend!", "Ah, a customer!" },
            new[] { "Safe travels!", "Come back soon." },
            new[] { "Have you seen my brothers?", "The road is long and the goods are fine." });
        CreateTrader("Haldor", "npc_haldor", "darkwood",
            new[] { "Welcome, traveler.", "Ah... a customer." },
            new[] { "Farewell.", "Come back when you have more coins." },
            new[] { "I have wares, if you have coin.", "Hmm... where did I put that?" });

        GameObject field = NewPrefab("ForceField", false);
        // The force field is a unit box mesh that the camps scale up 40 times, whereas Valheim's
        // own trader force field is a round dome.
        field.AddComponent<MeshFilter>().sharedMesh = BoxMesh(Vector3.one);
        field.AddComponent<MeshRenderer>().sharedMaterial = Mat("field");
        field.AddComponent<ForceField>();
    }

    // A networked creature prefab on the "character" layer with a rigidbody and its capsule.
    private static GameObject CharacterBody(string name, Vector3 center, float height, int direction)
    {
        GameObject prefab = NewPrefab(name, true);
        int layer = LayerMask.NameToLayer("character");
        prefab.layer = layer >= 0 ? layer : 0;
        prefab.AddComponent<Rigidbody>();
        Capsule(prefab, center, 0.35f, height, direction);
        return prefab;
    }

    private static void CreatePlayer()
    {
        GameObject prefab = CharacterBody("Player", new Vector3(0f, 0.9f, 0f), 1.8f, 1);
        Player player = prefab.AddComponent<Player>();
        player.m_name = "$player";
        player.m_health = 25f;
        player.m_hitEffects = Effects(Sound("sfx_hit_player", 2));
        player.m_attackEffects = Effects(Sound("sfx_swing", 2));
        prefab.AddComponent<ZSyncAnimation>();
        prefab.AddComponent<PlayerController>();
        Visual(prefab, out Transform visual, PlayerStates);
        GameObject body = Box(visual, "body", new Vector3(0f, 0.8f, 0f), new Vector3(0.55f, 1.6f, 0.32f), "skin", false);
        Transform armature = Child(visual, "Armature", Vector3.zero).transform;
        Transform hips = Child(armature, "Hips", new Vector3(0f, 0.9f, 0f)).transform;
        Transform spine = Child(hips, "Spine2", new Vector3(0f, 0.4f, 0f)).transform;
        Transform head = Child(spine, "Head", new Vector3(0f, 0.4f, 0f)).transform;
        VisEquipment vis = prefab.AddComponent<VisEquipment>();
        vis.m_isPlayer = true;
        vis.m_bodyModel = body.GetComponent<MeshFilter>();
        vis.m_helmet = head;
        vis.m_chestJoint = spine;
        vis.m_legsJoint = hips;
        vis.m_models = new[]
        {
            new VisEquipment.PlayerModel { m_mesh = BoxMesh(new Vector3(0.55f, 1.6f, 0.32f)), m_baseMaterial = Mat("skin") },
            new VisEquipment.PlayerModel { m_mesh = BoxMesh(new Vector3(0.45f, 1.55f, 0.28f)), m_baseMaterial = Mat("skin") }
        };
        vis.m_npcHairItems = new[] { "Hair6" };
    }

    private static void CreateBoar()
    {
        GameObject prefab = CharacterBody("Boar", new Vector3(0f, 0.45f, 0f), 1.2f, 2);
        Character character = prefab.AddComponent<Character>();
        character.m_name = "$enemy_boar";
        character.m_health = 10f;
        character.m_hitEffects = Effects(Sound("sfx_boar_hit", 2));
        character.m_deathEffects = Effects(Sound("sfx_boar_death", 1));
        prefab.AddComponent<BaseAI>();
        Tameable tameable = prefab.AddComponent<Tameable>();
        tameable.m_petEffect = Effects(Sound("sfx_boar_love", 2));
        prefab.AddComponent<ZSyncAnimation>();
        Visual(prefab, out Transform visual, "Locomotion", "Consume");
        Box(visual, "body", new Vector3(0f, 0.45f, 0f), new Vector3(0.5f, 0.45f, 0.9f), "boar", false);
        Box(visual, "head", new Vector3(0f, 0.5f, 0.55f), new Vector3(0.3f, 0.3f, 0.3f), "boar", false);
        foreach (float x in new[] { -0.18f, 0.18f })
            foreach (float z in new[] { -0.3f, 0.3f })
                Box(visual, "leg", new Vector3(x, 0.12f, z), new Vector3(0.1f, 0.25f, 0.1f), "boar", false);
    }

    private static void CreateTrader(string name, string token, string clothes, string[] greets, string[] goodbyes, string[] talk)
    {
        GameObject prefab = NewPrefab(name, true);
        Capsule(prefab, new Vector3(0f, 0.9f, 0f), 0.4f, 1.8f, 1);
        Trader trader = prefab.AddComponent<Trader>();
        trader.m_name = "$" + token;
        trader.m_dialogHeight = 2.3f;
        trader.m_randomGreets = new List<string>(greets);
        trader.m_randomGoodbye = new List<string>(goodbyes);
        trader.m_randomTalk = new List<string>(talk);
        trader.m_randomStartTrade = new List<string>(talk);
        string voice = "sfx_" + name.ToLowerInvariant();
        trader.m_randomTalkFX = Effects(Sound(voice + "_random_talk", 3));
        trader.m_randomGreetFX = Effects(Sound(voice + "_greet", 2));
        trader.m_randomGoodbyeFX = Effects(Sound(voice + "_goodbye", 2));
        trader.m_randomStartTradeFX = Effects(Sound(voice + "_start_trade", 2));
        trader.m_randomBuyFX = Effects(Sound(voice + "_buy", 2));
        trader.m_randomSellFX = Effects(Sound(voice + "_sell", 1));
        Visual(prefab, out Transform visual, "Talk", "Greet");
        Box(visual, "body", new Vector3(0f, 0.8f, 0f), new Vector3(0.6f, 1.6f, 0.4f), clothes, false);
        Box(visual, "head", new Vector3(0f, 1.75f, 0f), new Vector3(0.3f, 0.3f, 0.3f), "skin", false);
    }
}
