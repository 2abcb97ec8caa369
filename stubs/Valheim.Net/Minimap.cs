// Stand-in for Valheim's Minimap (global namespace): the map's pins, and the location pins kept
// in step with ZoneSystem's location icons (a location gets a pin only if its name has an icon).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
        RandomEvent,
        Ping,
        EventArea,
        Hildir1,
        Hildir2,
        Hildir3
    }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Sprite m_icon;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
    }

    [Serializable]
    public class LocationSpriteData
    {
        public string m_name;
        public Sprite m_icon;
    }

    private const float LocationUpdateInterval = 1f;
    private static Minimap s_instance;

    public List<PinData> m_pins = new List<PinData>();
    public List<LocationSpriteData> m_locationIcons = new List<LocationSpriteData>();
    public Dictionary<Vector3, PinData> m_locationPins = new Dictionary<Vector3, PinData>();
    private float m_updateLocationsTimer;

    public static Minimap instance => s_instance;

    private void Awake()
    {
        s_instance = this;
        if (m_locationIcons.Count == 0)
        {
            // The trader icon used for the vendor locations of the stand-in world.
            m_locationIcons.Add(new LocationSpriteData { m_name = "Vendor_BlackForest", m_icon = MakeIcon("mapicon_trader", new Color(0.9f, 0.75f, 0.3f, 1f)) });
            m_locationIcons.Add(new LocationSpriteData { m_name = "Hildir_camp", m_icon = MakeIcon("mapicon_hildir", new Color(0.7f, 0.4f, 0.8f, 1f)) });
        }
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    private static Sprite MakeIcon(string name, Color color)
    {
        Texture2D texture = new Texture2D(16, 16);
        Color[] pixels = new Color[16 * 16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        texture.Apply();
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private void Update()
    {
        UpdateLocationPins(Time.deltaTime);
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L)
    {
        PinData pin = new PinData { m_type = type, m_name = name ?? "", m_pos = pos, m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_icon = GetSprite(type) };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    private Sprite GetSprite(PinType type)
    {
        // Every pin type except None gets the first location icon in this stub, whereas the game
        // looks up the sprite that belongs to each pin type.
        return type == PinType.None ? null : (m_locationIcons.Count > 0 ? m_locationIcons[0].m_icon : null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Sprite GetLocationIcon(string name)
    {
        foreach (LocationSpriteData data in m_locationIcons)
        {
            if (data.m_name == name) return data.m_icon;
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLocationPins(float dt)
    {
        m_updateLocationsTimer -= dt;
        if (m_updateLocationsTimer > 0f) return;
        m_updateLocationsTimer = LocationUpdateInterval;
        Dictionary<Vector3, string> icons = new Dictionary<Vector3, string>();
        if (ZoneSystem.instance != null) ZoneSystem.instance.GetLocationIcons(icons);
        foreach (KeyValuePair<Vector3, string> icon in icons)
        {
            if (m_locationPins.ContainsKey(icon.Key)) continue;
            Sprite sprite = GetLocationIcon(icon.Value);
            if (sprite == null) continue;
            PinData pin = AddPin(icon.Key, PinType.None, "", false, false);
            pin.m_icon = sprite;
            m_locationPins.Add(icon.Key, pin);
        }
        List<Vector3> gone = new List<Vector3>();
        foreach (KeyValuePair<Vector3, PinData> pin in m_locationPins)
        {
            if (!icons.ContainsKey(pin.Key)) gone.Add(pin.Key);
        }
        foreach (Vector3 key in gone)
        {
            RemovePin(m_locationPins[key]);
            m_locationPins.Remove(key);
        }
    }
}
