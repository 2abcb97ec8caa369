/*
 * Builds a stationary camp boar from the game's Boar prefab. Create copies only its "Visual"
 * child, strips that copy's scripts, copies the prefab's capsule collider, and adds a 3D audio
 * source loaded with the prefab's pet-effect clips. Update triggers a "consume" animation on a
 * schedule derived from network time and offset by the boar's index. Interact passes valid pets to
 * the owning WorldCamp by index. React, throttled by the same pet timer, holds an idle variation
 * briefly and plays one clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

internal sealed class CampBoar : MonoBehaviour, Hoverable, Interactable
{
    private WorldCamp _camp;
    private int _index;
    private Animator _animator;
    private AudioSource _voice;
    /// <summary>
    /// Last 13-second meal slot that fired "consume". It starts at 0, so the first Update in any
    /// other slot fires at once.
    /// </summary>
    private long _lastMeal;
    /// <summary>
    /// Time.time until which the pet reaction holds the idle parameter at 2 and delays new consume
    /// triggers.
    /// </summary>
    private float _reactUntil;
    /// <summary>
    /// Earliest Time.time at which another pet is accepted. React sets it and Interact checks it.
    /// </summary>
    private float _nextPet;
    /// <summary>
    /// Distinct clips gathered by PrepareVoice. While it is empty, React plays no sound.
    /// </summary>
    private readonly List<AudioClip> _petClips = new();

    internal static CampBoar Create(WorldCamp camp, int index, Vector3 position)
    {
        var prefab = NativeWorkshopAssets.Source("Boar");
        var host = new GameObject("NamekeeperCampBoar_" + index);
        try
        {
            // Kept inactive while being assembled, so nothing added below starts running before
            // setup is complete.
            host.SetActive(false);
            host.transform.SetParent(camp.transform, false);
            host.transform.position = position;
            host.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            host.layer = LayerMask.NameToLayer("piece");
            var native = prefab.transform.Find("Visual");
            if (native == null) throw new InvalidOperationException("Native Boar Visual is unavailable");
            var visual = Instantiate(native.gameObject, host.transform, false);
            // Removes every script on the copied visual. The Animator is a Behaviour rather than a
            // MonoBehaviour, so it survives this loop.
            foreach (var behaviour in visual.GetComponentsInChildren<MonoBehaviour>(true))
                DestroyImmediate(behaviour);
            var boar = host.AddComponent<CampBoar>();
            boar._camp = camp;
            boar._index = index;
            boar._animator = visual.GetComponentInChildren<Animator>(true);
            // Root motion off keeps the parked boar from drifting. Animation events are disabled
            // because their receiving scripts were just destroyed.
            boar._animator.applyRootMotion = false;
            boar._animator.fireEvents = false;
            boar._animator.enabled = true;
            boar._animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            // If the prefab has no Tameable, null is passed, and PrepareVoice then leaves the clip
            // list empty.
            boar.PrepareVoice(prefab.GetComponent<Tameable>()?.m_petEffect);
            // If the prefab lacks a CapsuleCollider, the resulting exception reaches the catch
            // below, which destroys the half-built host and rethrows.
            var donor = prefab.GetComponent<CapsuleCollider>();
            var collider = host.AddComponent<CapsuleCollider>();
            collider.center = donor.center;
            collider.radius = donor.radius;
            collider.height = donor.height;
            collider.direction = donor.direction;
            visual.SetActive(true);
            host.SetActive(true);
            // Movement parameters are zeroed after activation, so the boar stands still and starts
            // from the neutral idle.
            boar._animator.SetFloat("forward_speed", 0f);
            boar._animator.SetFloat("sideway_speed", 0f);
            boar._animator.SetFloat("turn_speed", 0f);
            boar._animator.SetFloat("idle", 0f);
            return boar;
        }
        catch
        {
            DestroyImmediate(host);
            throw;
        }
    }

    private void Update()
    {
        if (_animator == null || ZNet.instance == null) return;
        // The slot is floor((networkTime + index*4.5)/13). At time 100, boar 0 is in slot 7 and
        // boar 1 in slot floor(104.5/13) = 8, so the two eat out of step.
        var meal = (long)Math.Floor((ZNet.instance.GetTimeSeconds() + _index * 4.5d) / 13d);
        // While a reaction runs, _lastMeal is left unchanged, so a slot change that was held back
        // fires on the first frame after the reaction ends.
        if (meal != _lastMeal && Time.time >= _reactUntil)
        {
            _lastMeal = meal;
            _animator.SetTrigger("consume");
        }
        // Damped over 0.35 s, so the switch between idle 0 and 2 blends rather than snaps.
        _animator.SetFloat("idle", Time.time < _reactUntil ? 2f : 0f, 0.35f, Time.deltaTime);
    }

    internal void React()
    {
        // The cooldown is 2.5 s and the reaction lasts 2.2 s, so each reaction finishes before
        // another pet can start one.
        if (Time.time < _nextPet) return;
        _nextPet = Time.time + 2.5f;
        _reactUntil = Time.time + 2.2f;
        // The clip is chosen by index modulo the clip count. With 3 clips, boar 0 always uses clip
        // 0 and boar 1 clip 1.
        if (_petClips.Count > 0) _voice.PlayOneShot(_petClips[_index % _petClips.Count]);
    }

    private void PrepareVoice(EffectList effects)
    {
        _voice = gameObject.AddComponent<AudioSource>();
        _voice.playOnAwake = false;
        _voice.spatialBlend = 1f;
        _voice.minDistance = 1f;
        _voice.maxDistance = 18f;
        _voice.volume = .65f;
        if (effects?.m_effectPrefabs == null) return;
        foreach (var effect in effects.m_effectPrefabs)
        {
            // Skips null entries, disabled entries and entries without a prefab. Clips come from
            // every ZSFX below each remaining prefab, with duplicates dropped.
            if (effect?.m_prefab == null || !effect.m_enabled) continue;
            foreach (var source in effect.m_prefab.GetComponentsInChildren<ZSFX>(true))
            {
                if (source.m_audioClips != null)
                    foreach (var clip in source.m_audioClips)
                        if (clip != null && !_petClips.Contains(clip)) _petClips.Add(clip);
            }
            var nativeSource = effect.m_prefab.GetComponentInChildren<AudioSource>(true);
            // The mixer group is overwritten by each effect that has an AudioSource, so the last
            // such effect decides it.
            if (nativeSource != null) _voice.outputAudioMixerGroup = nativeSource.outputAudioMixerGroup;
        }
    }

    /// <summary>
    /// Index 0 gets the first name, and every other index gets the second.
    /// </summary>
    public string GetHoverName() => _index == 0
        ? L.T("Inkblot", "Клякса")
        : L.T("Snout", "Пятачок");

    public float GetHoverOffset() => .7f;

    public string GetHoverText()
    {
        var key = L.Vanilla("$KEY_Use");
        // If L.Vanilla returns an empty string or one still beginning with '$', the hint shows E
        // instead.
        if (string.IsNullOrEmpty(key) || key.StartsWith("$", StringComparison.Ordinal)) key = "E";
        return GetHoverName()
            + "\n[<color=yellow><b>" + key + "</b></color>] "
            + L.T("Pet", "Погладить");
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Rejects held presses, players other than the local one, pets still on cooldown, and
        // users more than 3 m away.
        if (hold || user == null || user != Player.m_localPlayer
            || Time.time < _nextPet || Vector3.Distance(user.transform.position, transform.position) > 3f) return false;
        // Hands the pet to the camp by index. This method itself never calls React.
        _camp.Pet(_index);
        user.Message(MessageHud.MessageType.Center, GetHoverName()
            + L.T(" grunts happily.", " довольно похрюкивает."), 0, null);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
