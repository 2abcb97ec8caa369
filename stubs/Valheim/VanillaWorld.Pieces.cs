// Stand-in for Valheim's vanilla building pieces (global namespace): each piece has a Piece with
// its recipe, a WearNTear whose healthy look is the active "New" child (with inactive "Worn" and
// "Broken" looks beside it), box colliders and a snap point; wood_door has its "door" leaf.
using UnityEngine;

public static partial class VanillaWorld
{
    private static CraftingStation s_workbench;
    private static GameObject s_placeSfx, s_hitSfx, s_destroyedSfx, s_switchVfx;

    private static GameObject MakePiece(string name, string token, float health, string material, bool hammer,
        params object[] recipe)
    {
        GameObject prefab = NewPrefab(name, true);
        int layer = LayerMask.NameToLayer("piece");
        prefab.layer = layer >= 0 ? layer : 0;
        Piece piece = prefab.AddComponent<Piece>();
        piece.m_name = "$" + token;
        piece.m_description = "";
        piece.m_icon = Icon(name, material);
        piece.m_category = Piece.PieceCategory.BuildingWorkbench;
        piece.m_placeEffect = Effects(s_placeSfx);
        piece.m_craftingStation = s_workbench;
        piece.m_resources = new Piece.Requirement[recipe.Length / 2];
        for (int i = 0; i < piece.m_resources.Length; i++)
            piece.m_resources[i] = new Piece.Requirement { m_resItem = Res((string)recipe[i * 2]), m_amount = (int)recipe[i * 2 + 1], m_recover = true };
        WearNTear wear = prefab.AddComponent<WearNTear>();
        wear.m_health = health;
        wear.m_materialType = material == "stone" ? WearNTear.MaterialType.Stone : WearNTear.MaterialType.Wood;
        wear.m_hitEffect = Effects(s_hitSfx);
        wear.m_destroyedEffect = Effects(s_destroyedSfx);
        wear.m_switchEffect = Effects(s_switchVfx);
        wear.m_new = Child(prefab.transform, "New", Vector3.zero);
        wear.m_worn = Child(prefab.transform, "Worn", Vector3.zero);
        wear.m_worn.SetActive(false);
        wear.m_broken = Child(prefab.transform, "Broken", Vector3.zero);
        wear.m_broken.SetActive(false);
        GameObject snap = Child(prefab.transform, "_snappoint", Vector3.zero);
        snap.tag = "snappoint";
        if (hammer) s_hammerTable.m_pieces.Add(prefab);
        return prefab;
    }

    // One block of a piece: the same box in each look (the healthy one in full, the worn and broken
    // ones smaller), and a collider on its own child of the root.
    private static void Shape(GameObject piece, string name, Vector3 position, Vector3 size, string material, bool solid = true,
        float pitch = 0f, float yaw = 0f, float roll = 0f)
    {
        WearNTear wear = piece.GetComponent<WearNTear>();
        Box(wear.m_new.transform, name, position, size, material, false, pitch, yaw, roll);
        Box(wear.m_worn.transform, name, position, size * 0.95f, material, false, pitch, yaw, roll);
        Box(wear.m_broken.transform, name, position, size * 0.8f, material, false, pitch, yaw, roll);
        if (!solid) return;
        GameObject collider = Child(piece.transform, "collider_" + name, position);
        collider.transform.localRotation = Quaternion.Euler(pitch, yaw, roll);
        collider.AddComponent<BoxCollider>().size = size;
    }

    private static void CreatePieces()
    {
        s_placeSfx = Sound("sfx_build_hammer_wood", 2);
        s_hitSfx = Sound("sfx_wood_hit", 2);
        s_destroyedSfx = Sound("sfx_wood_destroyed", 1);
        s_switchVfx = Sound("vfx_SawDust", 1);

        GameObject workbench = MakePiece("piece_workbench", "piece_workbench", 1000f, "wood", true, "Wood", 10);
        workbench.GetComponent<Piece>().m_craftingStation = null;
        workbench.GetComponent<Piece>().m_category = Piece.PieceCategory.Crafting;
        Shape(workbench, "top", new Vector3(0f, 0.9f, 0f), new Vector3(1.8f, 0.1f, 0.8f), "wood");
        foreach (float x in new[] { -0.8f, 0.8f })
            Shape(workbench, "leg" + (x < 0 ? "L" : "R"), new Vector3(x, 0.425f, 0f), new Vector3(0.1f, 0.85f, 0.7f), "wood");
        s_workbench = workbench.AddComponent<CraftingStation>();
        s_workbench.m_name = "$piece_workbench";
        s_workbench.m_rangeBuild = 20f;
        // Pieces made before the workbench existed need it too.
        foreach (GameObject piece in s_hammerTable.m_pieces)
            if (piece != workbench) piece.GetComponent<Piece>().m_craftingStation = s_workbench;

        Shape(MakePiece("wood_floor", "piece_woodfloor", 200f, "wood", true, "Wood", 2),
            "floor", Vector3.zero, new Vector3(2f, 0.16f, 2f), "wood");
        Shape(MakePiece("wood_pole", "piece_woodpole", 150f, "wood", true, "Wood", 1),
            "pole", Vector3.zero, new Vector3(0.2f, 1f, 0.2f), "wood");
        Shape(MakePiece("wood_beam", "piece_woodbeam", 200f, "wood", true, "Wood", 2),
            "beam", Vector3.zero, new Vector3(2f, 0.4f, 0.4f), "wood");
        Shape(MakePiece("darkwood_beam", "piece_darkwoodbeam", 250f, "darkwood", true, "Wood", 2, "FineWood", 1),
            "beam", Vector3.zero, new Vector3(2f, 0.41f, 0.49f), "darkwood");
        Shape(MakePiece("woodwall", "piece_woodwall", 200f, "wood", true, "Wood", 2),
            "wall", Vector3.zero, new Vector3(2f, 2f, 0.2f), "wood");
        Shape(MakePiece("wood_wall_half", "piece_woodwallhalf", 150f, "wood", true, "Wood", 1),
            "wall", Vector3.zero, new Vector3(2f, 1f, 0.2f), "wood");
        // A 26 degree roof slab rising from the back edge to the front edge.
        Shape(MakePiece("darkwood_roof", "piece_darkwoodroof", 200f, "darkwood", true, "Wood", 2),
            "slab", new Vector3(0f, 0.5f, 0f), new Vector3(2f, 0.1f, 2.24f), "darkwood", true, -26.57f);

        GameObject door = MakePiece("wood_door", "piece_wooddoor", 200f, "wood", true, "Wood", 4);
        Shape(door, "frame_top", new Vector3(0f, 0.96f, 0f), new Vector3(1.5f, 0.08f, 0.22f), "wood");
        GameObject leaf = Child(door.transform, "door", new Vector3(-0.7f, 0f, 0f));
        Box(leaf.transform, "leaf", new Vector3(0.7f, 0f, 0f), new Vector3(1.4f, 1.9f, 0.08f), "wood", true);
        Door doorComponent = door.AddComponent<Door>();
        doorComponent.m_name = "$piece_wooddoor";
        doorComponent.m_doorObject = leaf;
        typeof(Door).GetField("m_openEffects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(doorComponent, Effects(Sound("sfx_door_open", 2)));
        typeof(Door).GetField("m_closeEffects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(doorComponent, Effects(Sound("sfx_door_close", 2)));

        Shape(MakePiece("sign", "piece_sign", 100f, "wood", true, "Wood", 1),
            "board", Vector3.zero, new Vector3(1f, 0.5f, 0.05f), "sign");

        GameObject bed = MakePiece("bed", "piece_bed", 200f, "wood", true, "Wood", 8);
        Shape(bed, "frame", new Vector3(0f, 0.2f, 0f), new Vector3(1f, 0.4f, 2.1f), "wood");
        Shape(bed, "pillow", new Vector3(0f, 0.45f, 0.8f), new Vector3(0.6f, 0.1f, 0.3f), "cloth", false);

        GameObject chest = MakePiece("piece_chest_wood", "piece_chestwood", 200f, "wood", true, "Wood", 10);
        Shape(chest, "box", new Vector3(0f, 0.3f, 0f), new Vector3(1f, 0.6f, 0.6f), "wood");
        Shape(chest, "lid", new Vector3(0f, 0.65f, 0f), new Vector3(1.02f, 0.1f, 0.62f), "darkwood", false);

        GameObject lantern = MakePiece("piece_dvergr_lantern", "piece_dvergrlantern", 100f, "metal", false, "Wood", 2);
        Shape(lantern, "arm", new Vector3(-0.5f, 0f, 0f), new Vector3(1f, 0.06f, 0.06f), "metal", false);
        Shape(lantern, "lamp", new Vector3(-0.952f, -0.536f, 0f), new Vector3(0.3f, 0.4f, 0.3f), "lantern", false);
        Light lanternLight = Child(lantern.transform, "light", new Vector3(-0.952f, -0.536f, 0f)).AddComponent<Light>();
        lanternLight.type = LightType.Point;
        lanternLight.range = 6f;
        lanternLight.intensity = 1f;
        lanternLight.color = new Color(1f, 0.68f, 0.35f);

        GameObject standing = MakePiece("Lantern_DN", "piece_groundtorch", 100f, "metal", false, "Wood", 2);
        Shape(standing, "post", new Vector3(0f, 0.9f, 0f), new Vector3(0.12f, 1.8f, 0.12f), "metal");
        Shape(standing, "lamp", new Vector3(0f, 1.9f, 0f), new Vector3(0.3f, 0.35f, 0.3f), "lantern", false);
        Light standingLight = Child(standing.transform, "Point light", new Vector3(0f, 1.9f, 0f)).AddComponent<Light>();
        standingLight.type = LightType.Point;
        standingLight.range = 10f;
        standingLight.intensity = 1.4f;
        standingLight.color = new Color(1f, 0.62f, 0.3f);

        GameObject bench = MakePiece("piece_bench01", "piece_bench", 150f, "wood", true, "Wood", 4);
        foreach (float x in new[] { -0.9f, 0.9f })
            Shape(bench, "leg" + (x < 0 ? "L" : "R"), new Vector3(x, 0.2f, 0f), new Vector3(0.1f, 0.4f, 0.4f), "wood");
        Shape(bench, "plank", new Vector3(0f, 0.45f, 0f), new Vector3(2f, 0.1f, 0.5f), "wood", false);
        // Two seats, each over a half of the plank, with a collider, a Chair and an attach point.
        for (int i = 0; i < 2; i++)
        {
            GameObject seat = Child(bench.transform, "sit" + (i + 1), new Vector3(i == 0 ? -0.5f : 0.5f, 0.45f, 0f));
            seat.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 0.5f);
            GameObject attach = Child(seat.transform, "attachpoint", new Vector3(0f, 0.05f, 0f));
            Chair chair = seat.AddComponent<Chair>();
            chair.m_name = "$piece_chair";
            chair.m_useDistance = 2f;
            chair.m_attachPoint = attach.transform;
            chair.m_attachAnimation = "attach_chair";
        }

        GameObject table = MakePiece("piece_table", "piece_table", 150f, "wood", true, "Wood", 4);
        Shape(table, "top", new Vector3(0f, 0.8f, 0f), new Vector3(2f, 0.1f, 1f), "wood");
        foreach (float x in new[] { -0.9f, 0.9f })
            Shape(table, "leg" + (x < 0 ? "L" : "R"), new Vector3(x, 0.375f, 0f), new Vector3(0.1f, 0.75f, 0.9f), "wood");

        GameObject fire = MakePiece("fire_pit_haldor", "piece_firepit", 100f, "stone", false, "Stone", 5, "Wood", 2);
        foreach (float angle in new[] { 0f, 60f, 120f, 180f, 240f, 300f })
        {
            float r = angle * Mathf.Deg2Rad;
            Shape(fire, "stone" + angle, new Vector3(Mathf.Sin(r) * 0.6f, 0.1f, Mathf.Cos(r) * 0.6f), new Vector3(0.3f, 0.2f, 0.3f), "stone");
        }
        GameObject lit = Child(fire.transform, "_enabled_high", Vector3.zero);
        Box(lit.transform, "flames", new Vector3(0f, 0.4f, 0f), new Vector3(0.5f, 0.6f, 0.5f), "fire", false);
        Box(lit.transform, "logs", new Vector3(0f, 0.08f, 0f), new Vector3(0.7f, 0.15f, 0.2f), "wood", true);
        GameObject fireSound = Child(lit.transform, "sfx_fire_loop", new Vector3(0f, 0.4f, 0f));
        fireSound.AddComponent<AudioSource>();
        ZSFX fireZsfx = fireSound.AddComponent<ZSFX>();
        // The fire loop gets one silent clip of 44100 samples at 44100 Hz, which is one second of
        // mono audio, in place of the game's recorded fire sound.
        fireZsfx.m_audioClips = new[] { AudioClip.Create("fire_crackle", 44100, 1, 44100, false) };
        Light fireLight = Child(lit.transform, "Point light", new Vector3(0f, 0.8f, 0f)).AddComponent<Light>();
        fireLight.type = LightType.Point;
        fireLight.range = 8f;
        fireLight.color = new Color(1f, 0.55f, 0.2f);

        GameObject stack = MakePiece("wood_stack", "piece_woodstack", 150f, "wood", false, "Wood", 10);
        Shape(stack, "logs", new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 1f), "wood");

        GameObject crate = MakePiece("dvergrprops_crate", "piece_chestwood", 150f, "wood", false, "Wood", 4);
        Shape(crate, "crate", new Vector3(0f, 0.4f, 0f), new Vector3(0.8f, 0.8f, 0.8f), "wood");
    }
}
