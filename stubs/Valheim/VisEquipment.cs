// Stand-in for Valheim's VisEquipment (global namespace): dresses a character's visual. The body
// model (male/female mesh and material), skin and hair colour, and the hair, beard, chest and leg
// items (given as the stable hashes of their prefab names) are applied in CustomUpdate: a pass
// that changes the model does only that, the next pass attaches the items' "attach" models to
// the joints. Awake and OnDisable are non-public, as the plugin invokes them by reflection.
using System;
using System.Collections.Generic;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    [Serializable]
    public class PlayerModel
    {
        public Mesh m_mesh;
        public Material m_baseMaterial;
    }

    private static readonly List<VisEquipment> s_instances = new List<VisEquipment>();

    public MeshFilter m_bodyModel;
    public PlayerModel[] m_models = new PlayerModel[0];
    public Transform m_helmet;
    public Transform m_chestJoint;
    public Transform m_legsJoint;
    public bool m_isPlayer;
    public bool m_randomModelIndex;
    public float m_npcHairChance;
    public float m_npcBeardChance;
    public string[] m_npcHairItems = new string[0];
    [SerializeField] private int m_modelIndex;
    [SerializeField] private Vector3 m_skinColor = Vector3.one;
    [SerializeField] private Vector3 m_hairColor = Vector3.one;
    private int m_currentModelIndex = -1;
    private Vector3 m_currentSkinColor = new Vector3(-1f, -1f, -1f);
    private int m_hairItem, m_beardItem, m_chestItem, m_legItem;
    private int m_currentHairItem, m_currentBeardItem, m_currentChestItem, m_currentLegItem;
    private GameObject m_hairInstance, m_beardInstance, m_chestInstance, m_legInstance;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_randomModelIndex && m_models.Length > 0) m_modelIndex = UnityEngine.Random.Range(0, m_models.Length);
        if (!m_isPlayer && m_npcHairItems.Length > 0 && UnityEngine.Random.value < m_npcHairChance)
            m_hairItem = m_npcHairItems[UnityEngine.Random.Range(0, m_npcHairItems.Length)].GetStableHashCode();
    }

    private void OnEnable()
    {
        if (!s_instances.Contains(this)) s_instances.Add(this);
    }

    private void OnDisable()
    {
        s_instances.Remove(this);
    }

    private void Update()
    {
        CustomUpdate(Time.deltaTime, Time.time);
    }

    /// <summary>
    /// Unlike the game's VisEquipment, whose setters also write the value into the object's ZDO so
    /// other clients see it, these setters only store it in the local field.
    /// </summary>
    public void SetModel(int index) { m_modelIndex = index; }
    public void SetSkinColor(Vector3 color) { m_skinColor = color; }
    public void SetHairColor(Vector3 color) { m_hairColor = color; }
    public void SetHairItem(int hash) { m_hairItem = hash; }
    public void SetBeardItem(int hash) { m_beardItem = hash; }
    public void SetChestItem(int hash) { m_chestItem = hash; }
    public void SetLegItem(int hash) { m_legItem = hash; }

    public void CustomUpdate(float dt, float time)
    {
        if (m_currentModelIndex != m_modelIndex && m_models.Length > 0)
        {
            UpdateBaseModel();
            return;
        }
        if (m_currentSkinColor != m_skinColor) UpdateSkin();
        Swap(ref m_currentHairItem, m_hairItem, ref m_hairInstance, m_helmet, m_hairColor);
        Swap(ref m_currentBeardItem, m_beardItem, ref m_beardInstance, m_helmet, m_hairColor);
        Swap(ref m_currentChestItem, m_chestItem, ref m_chestInstance, m_chestJoint, Vector3.one);
        Swap(ref m_currentLegItem, m_legItem, ref m_legInstance, m_legsJoint, Vector3.one);
    }

    private void UpdateBaseModel()
    {
        int index = Mathf.Clamp(m_modelIndex, 0, m_models.Length - 1);
        PlayerModel model = m_models[index];
        if (m_bodyModel != null)
        {
            m_bodyModel.sharedMesh = model.m_mesh;
            MeshRenderer renderer = m_bodyModel.GetComponent<MeshRenderer>();
            if (renderer != null && model.m_baseMaterial != null) renderer.sharedMaterial = new Material(model.m_baseMaterial);
        }
        m_currentModelIndex = m_modelIndex;
        m_currentSkinColor = new Vector3(-1f, -1f, -1f);
        // Items sit on the body, so they are attached again to the new one.
        m_currentHairItem = m_currentBeardItem = m_currentChestItem = m_currentLegItem = 0;
        foreach (GameObject old in new[] { m_hairInstance, m_beardInstance, m_chestInstance, m_legInstance })
            if (old != null) DestroyImmediate(old);
    }

    private void UpdateSkin()
    {
        MeshRenderer renderer = m_bodyModel != null ? m_bodyModel.GetComponent<MeshRenderer>() : null;
        if (renderer != null && renderer.sharedMaterial != null)
            renderer.sharedMaterial.color = new Color(m_skinColor.x, m_skinColor.y, m_skinColor.z);
        m_currentSkinColor = m_skinColor;
    }

    private void Swap(ref int current, int wanted, ref GameObject instance, Transform joint, Vector3 tint)
    {
        if (current == wanted) return;
        if (instance != null) DestroyImmediate(instance);
        instance = null;
        current = wanted;
        if (wanted == 0 || joint == null) return;
        GameObject prefab = ItemPrefab(wanted);
        Transform attach = prefab != null ? prefab.transform.Find("attach") : null;
        if (attach == null) return;
        instance = Instantiate(attach.gameObject, joint, false);
        instance.transform.localPosition = Vector3.zero;
        foreach (Collider collider in instance.GetComponentsInChildren<Collider>(true)) DestroyImmediate(collider);
        if (tint != Vector3.one)
        {
            foreach (MeshRenderer renderer in instance.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material tinted = new Material(renderer.sharedMaterial) { color = new Color(tint.x, tint.y, tint.z) };
                renderer.sharedMaterial = tinted;
            }
        }
    }

    private static GameObject ItemPrefab(int hash)
    {
        if (ObjectDB.instance != null) return ObjectDB.instance.GetItemPrefab(hash);
        foreach (GameObject item in VanillaWorld.ItemPrefabs)
            if (item.name.GetStableHashCode() == hash) return item;
        return null;
    }
}
