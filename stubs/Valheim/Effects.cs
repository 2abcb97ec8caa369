// Stand-in for Valheim's EffectList, ZSFX and ZSyncAnimation (global namespace): a list of effect
// prefabs spawned together (sounds, particles), a sound effect that plays a random clip of its
// own, and the animator driver on networked characters.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_inheritParentRotation;
        public bool m_inheritParentScale;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    // Spawns every enabled effect of the variant at the position; effects go away after ten
    // seconds.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID parentZdo = default)
    {
        List<GameObject> created = new List<GameObject>();
        if (m_effectPrefabs == null) return created.ToArray();
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data == null || !data.m_enabled || data.m_prefab == null) continue;
            if (variant >= 0 && data.m_variant >= 0 && data.m_variant != variant) continue;
            Transform parent = baseParent;
            if (parent != null && !string.IsNullOrEmpty(data.m_childTransform))
            {
                Transform child = parent.Find(data.m_childTransform);
                if (child != null) parent = child;
            }
            Vector3 position = basePos;
            Quaternion rotation = data.m_randomRotation ? Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) : baseRot;
            GameObject effect = UnityEngine.Object.Instantiate(data.m_prefab, position, rotation);
            if (data.m_attach && parent != null)
            {
                effect.transform.SetParent(parent, true);
                if (data.m_inheritParentRotation) effect.transform.rotation = parent.rotation;
            }
            if (data.m_scale) effect.transform.localScale = effect.transform.localScale * scale;
            else if (data.m_inheritParentScale && parent != null) effect.transform.localScale = parent.lossyScale;
            // Every spawned effect is destroyed after ten seconds in this stub; Valheim's
            // EffectList sets no lifetime itself, so effects stay until their own components
            // remove them.
            UnityEngine.Object.Destroy(effect, 10f);
            created.Add(effect);
        }
        return created.ToArray();
    }
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public bool m_playOnAwake = true;
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    private AudioSource m_audioSource;

    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
        if (m_playOnAwake) Play();
    }

    public void Play()
    {
        if (m_audioSource == null || m_audioClips == null || m_audioClips.Length == 0) return;
        m_audioSource.clip = m_audioClips[UnityEngine.Random.Range(0, m_audioClips.Length)];
        m_audioSource.pitch = UnityEngine.Random.Range(m_minPitch, m_maxPitch);
        m_audioSource.volume = UnityEngine.Random.Range(m_minVol, m_maxVol);
        m_audioSource.Play();
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    private Animator m_animator;

    private void Awake()
    {
        m_animator = GetComponentInChildren<Animator>(true);
    }

    public void SetTrigger(string name)
    {
        // Sets the trigger only on the local animator; Valheim's ZSyncAnimation also sends it to
        // the other peers over the network.
        if (m_animator != null) m_animator.SetTrigger(name);
    }
}
