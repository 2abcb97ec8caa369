/*
 * Builds a market-stall style workshop at runtime out of scaled cube primitives parented under a
 * caller-supplied transform. BuildBody lays out the floor, posts, walls, counter and sign, then
 * calls Decorate for collider-free ornaments and lanterns. BuildRoof builds the pitched roof under
 * a separate root. Both first call PrepareMaterials, which fills static materials once and shares
 * them across every build. Without a graphics device the materials stay null, and Block hides the
 * affected renderers.
 */
using Jotunn.Managers;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

internal static class LegacyShopModel {
  /// <summary>
  /// Shared by all builds; null until PrepareMaterials succeeds.
  /// </summary>
  static Material _wood, _darkWood, _roof, _iron, _brass, _paper, _glow, _signWood;
  static void PrepareMaterials() {
    // With a Null graphics device no materials are made, so renderers end up disabled.
    if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
    // All fields are assigned in the same pass, so _wood alone marks completion. A failed shader
    // lookup returns before _wood is set, so the next call tries again.
    if (_wood != null) return;
    var shader = Shader.Find("Standard") ?? Shader.Find("Diffuse");
    if (shader == null) {
      // If no built-in shader is found, the shader from the woodwall prefab's first mesh renderer
      // is borrowed.
      var vanillaPiece = PrefabManager.Instance.GetPrefab("woodwall");
      var vanillaRenderer = vanillaPiece != null ? vanillaPiece.GetComponentInChildren<MeshRenderer>(true) : null;
      shader = vanillaRenderer != null && vanillaRenderer.sharedMaterial != null ? vanillaRenderer.sharedMaterial.shader : null;
    }
    if (shader == null) return;
    // Each timber material gets a different offset, which shifts its noise sample so the grain
    // patterns differ.
    _wood = TimberMaterial(shader, new Color(0.61f, 0.39f, 0.22f), 13);
    _darkWood = TimberMaterial(shader, new Color(0.34f, 0.21f, 0.13f), 29);
    _roof = TimberMaterial(shader, new Color(0.42f, 0.25f, 0.14f), 47);
    _iron = SolidMaterial(shader, new Color(0.12f, 0.14f, 0.15f), 0.5f);
    _brass = SolidMaterial(shader, new Color(0.67f, 0.43f, 0.15f), 0.65f);
    _paper = SolidMaterial(shader, new Color(0.79f, 0.7f, 0.49f), 0f);
    _signWood = TimberMaterial(shader, new Color(0.86f, 0.73f, 0.51f), 61);
    _glow = WorkshopLighting.GlowMaterial(shader);
  }

  /// <summary>
  /// Paints a 96x96 repeating grain texture. grain changes fast along x and slowly along y, giving
  /// long streaks, while patch adds broad blotches. shade = 0.72 + (grain-0.5)*0.45 +
  /// (patch-0.5)*0.24, clamped to 0.4..1. With both at 0.5 that gives 0.72, so _wood red becomes
  /// 0.61*0.72 ≈ 0.44. At the extremes the raw value runs 0.375..1.065, so the clamp applies at
  /// both ends.
  /// </summary>
  static Material TimberMaterial(Shader shader, Color tone, int offset) {
    var material = new Material(shader);
    material.name = "NamekeeperTimber_" + offset;
    var texture = new Texture2D(96, 96, TextureFormat.RGBA32, false);
    texture.name = material.name + "_Texture";
    texture.wrapMode = TextureWrapMode.Repeat;
    texture.filterMode = FilterMode.Bilinear;
    var pixels = new Color[96 * 96];
    for (int y = 0; y < 96; y++) {
      for (int x = 0; x < 96; x++) {
        float grain = Mathf.PerlinNoise((x + offset) * 0.052f, (y + offset) * 0.008f);
        float patch = Mathf.PerlinNoise((x + offset) * 0.022f, (y + offset) * 0.024f);
        float shade = Mathf.Clamp(0.72f + (grain - 0.5f) * 0.45f + (patch - 0.5f) * 0.24f, 0.4f, 1f);
        pixels[y * 96 + x] = new Color(tone.r * shade, tone.g * shade, tone.b * shade, 1f);
      }
    }
    texture.SetPixels(pixels);
    // Uploads the texture without mipmaps and keeps it readable on the CPU.
    texture.Apply(false, false);
    material.enableInstancing = true;
    material.SetFloat("_Glossiness", 0.12f);
    material.mainTexture = texture;
    // A white tint leaves the baked tone in the texture unchanged.
    material.color = UnityEngine.Color.white;
    return material;
  }

  internal static void BuildBody(Transform root) {
    PrepareMaterials();
    // Falls back to layer 0 when no "piece" layer exists.
    int layer = LayerMask.NameToLayer("piece");
    if (layer < 0) layer = 0;
    // Eleven planks centered from -2.25 to 2.25, 0.45 apart and 0.425 wide, leaving 0.025 gaps.
    for (int i = 0; i < 11; i++) {
      float x = -2.25f + i * 0.45f;
      Block(root, "FloorPlank", new Vector3(x, -0.12f, 0), new Vector3(0.425f, 0.18f, 4.05f), _wood, layer);
    }
    // The four corner posts, each with a foot below the floor and a collar just above it.
    foreach (float x in new[] { -2.05f, 2.05f }) {
      foreach (float z in new[] { -1.64f, 1.64f }) {
        Block(root, "FoundationFoot", new Vector3(x, -0.39f, z), new Vector3(0.36f, 0.82f, 0.36f), _darkWood, layer);
        Block(root, "MainPost", new Vector3(x, 1.46f, z), new Vector3(0.25f, 3.15f, 0.25f), _darkWood, layer);
        Block(root, "PostCollar", new Vector3(x, 0.12f, z), new Vector3(0.39f, 0.12f, 0.39f), _wood, layer);
      }
    }
    foreach (float z in new[] { -1.52f, 1.52f })
      Block(root, "FloorCrossBeam", new Vector3(0, -0.29f, z), new Vector3(4.7f, 0.24f, 0.2f), _darkWood, layer);
    // Twelve back boards from -2.2 to 2.2 at a 0.4 step, forming the rear wall at z = 1.82.
    for (int i = 0; i < 12; i++) {
      float x = -2.2f + i * 0.4f;
      Block(root, "BackBoard", new Vector3(x, 1.55f, 1.82f), new Vector3(0.385f, 2.85f, 0.13f), _wood, layer);
    }
    foreach (float x in new[] { -2.22f, 2.22f }) {
      // Five stacked rails per side, 0.33 apart, starting at height 0.32.
      for (int i = 0; i < 5; i++)
        Block(root, "SideRail", new Vector3(x, 0.32f + i * 0.33f, 0.2f), new Vector3(0.16f, 0.31f, 3.18f), _wood, layer);
      Block(root, "SideBeam", new Vector3(x, 1.98f, 0.1f), new Vector3(0.22f, 0.19f, 3.6f), _darkWood, layer);
    }
    // Ten counter-top boards spanning x = -1.96 to about 1.955 at the front, z ≈ -1.46.
    for (int i = 0; i < 10; i++) {
      float x = -1.96f + i * 0.435f;
      Block(root, "CounterBoard", new Vector3(x, 1.07f, -1.46f), new Vector3(0.415f, 0.15f, 0.95f), _wood, layer);
    }
    for (int i = 0; i < 5; i++)
      Block(root, "CounterFrontBoard", new Vector3(0, 0.13f + i * 0.17f, -1.91f), new Vector3(4.1f, 0.16f, 0.12f), _darkWood, layer);
    Block(root, "CounterUpperRim", new Vector3(0, 1.12f, -1.92f), new Vector3(4.5f, 0.17f, 0.19f), _darkWood, layer);
    Block(root, "CounterBottomShelf", new Vector3(0, 0.33f, -1.1f), new Vector3(3.8f, 0.14f, 0.8f), _wood, layer);
    foreach (float z in new[] { -1.9f, 1.9f })
      Block(root, "RoofCrossBeam", new Vector3(0, WorkshopLayout.RoofHeight, z), new Vector3(4.6f, 0.16f, 0.21f), _darkWood, layer);
    Block(root, "SignFace", new Vector3(0, 2.64f, -1.98f), new Vector3(1.85f, 0.44f, 0.15f), _signWood, layer);
    Block(root, "SignTop", new Vector3(0, 2.9f, -1.98f), new Vector3(2.06f, 0.09f, 0.2f), _darkWood, layer);
    foreach (float x in new[] { -0.9f, 0.9f })
      Block(root, "SignHanger", new Vector3(x, 2.9f, -1.98f), new Vector3(0.08f, 0.45f, 0.1f), _darkWood, layer);
    Decorate(root, layer);
  }
  /// <summary>
  /// Cube primitives carry a collider, so blocks are solid; Ornament removes that collider.
  /// Non-roof blocks are tagged "leaky" and roof blocks "Untagged". The scale is the full box size,
  /// and the mesh is swapped for WorkshopMesh.Box when a MeshFilter exists. A null material
  /// disables the renderer instead of leaving a default-material cube.
  /// </summary>
  static Transform Block(Transform parent, string name, Vector3 localPos, Vector3 localSize, Material material, int layer, bool roof = false) {
    var block = GameObject.CreatePrimitive(PrimitiveType.Cube);
    block.name = name; block.layer = layer; block.tag = roof ? "Untagged" : "leaky";
    var filter = block.GetComponent<MeshFilter>();
    if (filter != null) filter.sharedMesh = WorkshopMesh.Box;
    block.transform.SetParent(parent, false); block.transform.localPosition = localPos;
    block.transform.localRotation = Quaternion.identity; block.transform.localScale = localSize;
    var renderer = block.GetComponent<MeshRenderer>();
    if (renderer != null) {
      renderer.sharedMaterial = material;
      if (material == null) renderer.enabled = false;
    }
    return block.transform;
  }
  internal static void BuildRoof(Transform root) {
    PrepareMaterials();
    int layer = LayerMask.NameToLayer("piece"); if (layer < 0) layer = 0;
    // Nine panels per slope, centered from -2.24 to 2.24 at a 0.56 step with 0.57 depth, so
    // neighbours overlap slightly. Each is tilted ±22 degrees about z.
    for (int i = 0; i < 9; i++) {
      float z = -2.24f + i * 0.56f;
      var left = Block(root, "RoofLeft", new Vector3(-1.14f, 0.46f, z), new Vector3(2.66f, 0.16f, 0.57f), _roof, layer, true);
      left.localRotation = Quaternion.Euler(0, 0, 22);
      var right = Block(root, "RoofRight", new Vector3(1.14f, 0.46f, z), new Vector3(2.66f, 0.16f, 0.57f), _roof, layer, true);
      right.localRotation = Quaternion.Euler(0, 0, -22);
    }
    Block(root, "RoofRidge", new Vector3(0, 0.93f, 0), new Vector3(0.28f, 0.19f, 5.15f), _darkWood, layer, true);
    foreach (float z in new[] { -2.48f, 2.48f }) {
      Block(root, "CarvedGableLeft", new Vector3(-1.14f, 0.46f, z), new Vector3(2.72f, 0.2f, 0.16f), _darkWood, layer, true).localRotation = Quaternion.Euler(0, 0, 22);
      Block(root, "CarvedGableRight", new Vector3(1.14f, 0.46f, z), new Vector3(2.72f, 0.2f, 0.16f), _darkWood, layer, true).localRotation = Quaternion.Euler(0, 0, -22);
    }
    // These values are used as x positions, so the trims lie along z at each eave.
    foreach (float z in new[] { -2.37f, 2.37f })
      Block(root, "EaveTrim", new Vector3(z, -0.04f, 0), new Vector3(0.18f, 0.18f, 5.12f), _darkWood, layer, true);
  }
  static Material SolidMaterial(Shader shader, Color color, float metallic) {
    var material = new Material(shader) { color = color, enableInstancing = true };
    material.SetFloat("_Metallic", metallic); material.SetFloat("_Glossiness", 0.22f); return material;
  }
  /// <summary>
  /// The collider is destroyed immediately, so decorations never block movement or placement.
  /// </summary>
  static Transform Ornament(Transform root, string name, Vector3 position, Vector3 size, Material material, int layer) {
    var item = Block(root, name, position, size, material, layer);
    Object.DestroyImmediate(item.GetComponent<Collider>());
    return item;
  }
  static void Decorate(Transform root, int layer) {
    foreach (float x in new[] { -2.05f, 2.05f }) {
      foreach (float z in new[] { -1.64f, 1.64f }) {
        foreach (float y in new[] { 0.28f, 2.55f })
          Ornament(root, "IronPostBand", new Vector3(x, y, z), new Vector3(0.27f, 0.09f, 0.27f), _iron, layer);
        // Each brace sits 0.3 inward from its post and leans toward the centre; for example, x =
        // 2.05 gives position 1.75 and rotation -43 degrees.
        var brace = Ornament(root, "DiagonalBrace", new Vector3(x - Mathf.Sign(x) * 0.3f, 2.56f, z), new Vector3(0.15f, 0.88f, 0.18f), _darkWood, layer);
        brace.localRotation = Quaternion.Euler(0, 0, Mathf.Sign(x) * -43f);
      }
      Lantern(root, new Vector3(x, 2.24f, -1.87f), layer);
    }
    foreach (float y in new[] { 2.43f, 2.85f })
      Ornament(root, "SignCarving", new Vector3(0, y, -2.072f), new Vector3(1.86f, 0.035f, 0.028f), _brass, layer);
    foreach (float x in new[] { -0.83f, 0.83f })
      Ornament(root, "SignStud", new Vector3(x, 2.64f, -2.075f), new Vector3(0.07f, 0.07f, 0.04f), _brass, layer);
    // The sign text is a separate object just in front of the sign face, set up through
    // WorkshopSign.Initialize.
    var signRoot = new GameObject("LocalizedWorkshopSign"); signRoot.transform.SetParent(root, false);
    signRoot.transform.localPosition = new Vector3(0, 2.64f, -2.059f); signRoot.AddComponent<WorkshopSign>().Initialize();
    Ornament(root, "WritingMat", new Vector3(0.97f, 1.158f, -1.43f), new Vector3(1.02f, 0.025f, 0.6f), _darkWood, layer);
    Ornament(root, "Parchment", new Vector3(0.93f, 1.18f, -1.45f), new Vector3(0.42f, 0.022f, 0.4f), _paper, layer).localRotation = Quaternion.Euler(0, 12, 0);
    Ornament(root, "InkPot", new Vector3(1.38f, 1.23f, -1.24f), new Vector3(0.13f, 0.15f, 0.13f), _iron, layer);
    Ornament(root, "WritingQuill", new Vector3(1.38f, 1.39f, -1.24f), new Vector3(0.035f, 0.32f, 0.035f), _paper, layer).localRotation = Quaternion.Euler(0, 0, -24);
    Ornament(root, "ToolBoard", new Vector3(-1.02f, 1.9f, 1.69f), new Vector3(1.5f, 0.65f, 0.1f), _darkWood, layer);
    for (int i = 0; i < 4; i++) {
      float x = -1.54f + i * 0.34f;
      Ornament(root, "ToolHandle", new Vector3(x, 1.87f, 1.6f), new Vector3(0.065f, 0.38f, 0.06f), _wood, layer);
      // Tool heads alternate between wide (0.22) and narrow (0.09).
      Ornament(root, "ToolHead", new Vector3(x, 2.08f, 1.59f), new Vector3(i % 2 == 0 ? 0.22f : 0.09f, 0.1f, 0.09f), _iron, layer);
    }
    // Shelves use Block and so keep their colliders, unlike the items placed on them.
    foreach (float y in new[] { 0.72f, 1.42f, 2.13f })
      Block(root, "DisplayShelf", new Vector3(1.16f, y, 1.54f), new Vector3(1.48f, 0.1f, 0.43f), _darkWood, layer);
    for (int i = 0; i < 3; i++) {
      // The three ledgers lean -8, 0 and 8 degrees.
      Ornament(root, "Ledger", new Vector3(0.74f + i * 0.32f, 1.56f, 1.48f), new Vector3(0.2f, 0.23f, 0.28f), _wood, layer).localRotation = Quaternion.Euler(0, 0, (i - 1) * 8);
      Ornament(root, "LedgerSpine", new Vector3(0.74f + i * 0.32f, 1.56f, 1.32f), new Vector3(0.14f, 0.03f, 0.025f), _brass, layer);
    }
    Ornament(root, "DisplayBase", new Vector3(-1.18f, 1.22f, -1.4f), new Vector3(0.63f, 0.15f, 0.45f), _darkWood, layer);
    Ornament(root, "EngravedBlade", new Vector3(-1.18f, 1.37f, -1.4f), new Vector3(0.56f, 0.055f, 0.1f), _iron, layer).localRotation = Quaternion.Euler(0, 20, 0);
    Ornament(root, "BladeGrip", new Vector3(-1.52f, 1.37f, -1.4f), new Vector3(0.22f, 0.07f, 0.08f), _wood, layer);
    Ornament(root, "BladeGuard", new Vector3(-1.4f, 1.37f, -1.4f), new Vector3(0.06f, 0.08f, 0.25f), _brass, layer);
  }
  static void Lantern(Transform root, Vector3 position, int layer) {
    Ornament(root, "LanternHook", position + Vector3.up * 0.4f, new Vector3(0.07f, 0.4f, 0.07f), _iron, layer);
    var glow = Ornament(root, "LanternGlow", position, new Vector3(0.18f, 0.28f, 0.18f), _glow, layer).GetComponent<MeshRenderer>();
    // The glow block neither casts nor receives shadows, so it does not darken the light placed at
    // the same spot.
    glow.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; glow.receiveShadows = false;
    foreach (float x in new[] { -0.18f, 0.18f })
      Ornament(root, "LanternCap", position + Vector3.up * x, new Vector3(0.3f, 0.07f, 0.3f), _iron, layer);
    foreach (float x in new[] { -0.12f, 0.12f })
      foreach (float z in new[] { -0.12f, 0.12f })
        Ornament(root, "LanternBar", position + new Vector3(x, 0, z), new Vector3(0.025f, 0.32f, 0.025f), _iron, layer);
    // A point light is added only when materials were prepared, so headless builds get no lights.
    if (_glow != null) {
      var light = new GameObject("WorkshopWarmLight"); light.transform.SetParent(root, false);
      light.transform.localPosition = position;
      WorkshopLighting.Configure(light.AddComponent<Light>());
    }
  }
}
