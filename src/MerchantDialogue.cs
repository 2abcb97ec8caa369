/*
 * Drives the merchant's chat lines, voice clips and gestures from player distance and shop events.
 * Initialize reads voice clips and a dialog height from the game's "Hildir" trader prefab, then
 * queues an arrival cue. Request hands cues to a per-instance DialogueScheduler. Update runs each
 * frame: it turns distance into greeting, goodbye and idle cues, then takes at most one ready cue
 * and passes it to Speak. Speak shows text, plays a clip and crossfades an emote. Static state is
 * shared by all merchants: the list of enabled speakers, the next allowed priority-1 time, and the
 * voice currently playing.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SelnoVan.ValheimNamekeeper
{
    internal sealed class MerchantDialogue : MonoBehaviour
    {
        private readonly DialogueScheduler _scheduler = new DialogueScheduler();
        /// <summary>
        /// Maps a clip group number to its clips: 0 talk, 1 greet, 2 start trade, 3 buy, 4 goodbye,
        /// 5 sell, as ReadVoices fills them. _allVoices holds the deduplicated union of every group
        /// and is the fallback when a group is empty.
        /// </summary>
        private readonly Dictionary<int, List<AudioClip>> _voices = new Dictionary<int, List<AudioClip>>();
        private readonly List<AudioClip> _allVoices = new List<AudioClip>();
        /// <summary>
        /// Shared by every instance. OnEnable and OnDisable keep it limited to enabled merchants,
        /// and IsNearest measures against it.
        /// </summary>
        private static readonly List<MerchantDialogue> Speakers = new List<MerchantDialogue>();
        private const float GestureBlendSeconds = 0.18f;
        /// <summary>
        /// Earliest unscaled time at which any merchant may speak another priority-1 cue. It is
        /// static, so these cues from several merchants are spaced at least 6 seconds apart.
        /// </summary>
        private static float s_nextAmbientAt;
        /// <summary>
        /// Merchant whose AudioSource started the latest clip. Speak stops that source before a
        /// different merchant plays, and OnDisable releases the slot.
        /// </summary>
        private static MerchantDialogue s_currentVoice;
        private AudioSource _voice;
        private Animator _animator;
        private ShopState _shop;
        private float _nextProximity;
        private float _nextIdle;
        /// <summary>
        /// Hysteresis flag: becoming near takes 6 m or less, and staying near allows up to 9 m, so
        /// the flag does not flicker at one edge.
        /// </summary>
        private bool _near;
        /// <summary>
        /// Together with _warnedAnimation, this limits each kind of warning to one log entry per
        /// instance.
        /// </summary>
        private bool _warned;
        private bool _warnedAnimation;
        /// <summary>
        /// Used when the trader prefab cannot be read; otherwise it is replaced by the trader's
        /// height clamped to 1.5–3.
        /// </summary>
        private float _dialogHeight = 2f;

        /// <summary>
        /// Must be called once after the component is added, as MerchantVisual.Create does. Until
        /// then _shop is null and Update returns at once.
        /// </summary>
        internal void Initialize(ShopState shop)
        {
            _shop = shop;
            _animator = GetComponentInChildren<Animator>(true);
            // The first idle line can come no sooner than 40 seconds after setup.
            _nextIdle = Time.unscaledTime + 40f;
            var voiceObject = new GameObject("NamekeeperVoice");
            voiceObject.transform.SetParent(transform, false);
            voiceObject.transform.localPosition = Vector3.up * 1.35f;
            _voice = voiceObject.AddComponent<AudioSource>();
            _voice.playOnAwake = false;
            _voice.loop = false;
            // A fully 3D source on a child object 1.35 m up. It is audible from 2 m at full volume
            // down to 14 m with logarithmic falloff.
            _voice.spatialBlend = 1f;
            _voice.minDistance = 2f;
            _voice.maxDistance = 14f;
            _voice.rolloffMode = AudioRolloffMode.Logarithmic;
            // Any failure while reading the prefab is logged once through Warn and leaves the
            // merchant text-only. The arrival cue below is still requested.
            try
            {
                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Hildir") : null;
                Trader trader = prefab != null ? prefab.GetComponentInChildren<Trader>(true) : null;
                if (trader != null)
                {
                    _dialogHeight = Mathf.Clamp(trader.m_dialogHeight, 1.5f, 3f);
                    ReadVoices(0, trader.m_randomTalkFX);
                    ReadVoices(1, trader.m_randomGreetFX);
                    ReadVoices(2, trader.m_randomStartTradeFX);
                    ReadVoices(3, trader.m_randomBuyFX);
                    ReadVoices(4, trader.m_randomGoodbyeFX);
                    ReadVoices(5, trader.m_randomSellFX);
                }
                NamekeeperPlugin.Log?.LogInfo("Namekeeper merchant dialogue: " + _allVoices.Count + " Hildir voice clips discovered; language follows the game.");
                if (_allVoices.Count == 0)
                {
                    NamekeeperPlugin.Log?.LogWarning("Hildir voice clips unavailable; merchant text remains enabled.");
                }
            }
            catch (Exception ex)
            {
                Warn(ex);
            }
            Request(DialogueCue.Arrival);
        }

        /// <summary>
        /// Collects every non-null clip from the ZSFX components of enabled effect prefabs into one
        /// group, skipping duplicates, and appends new clips to _allVoices. The group is stored
        /// even when empty, so Speak can fall back. Any mixer group found on a prefab AudioSource
        /// is copied to _voice, so the last one read wins.
        /// </summary>
        private void ReadVoices(int group, EffectList effects)
        {
            var clips = new List<AudioClip>();
            if (effects != null && effects.m_effectPrefabs != null)
            {
                foreach (EffectList.EffectData data in effects.m_effectPrefabs)
                {
                    if (data == null || !data.m_enabled || data.m_prefab == null) { continue; }
                    foreach (ZSFX effect in data.m_prefab.GetComponentsInChildren<ZSFX>(true))
                    {
                        if (effect.m_audioClips == null) { continue; }
                        foreach (AudioClip clip in effect.m_audioClips)
                        {
                            if (clip == null) { continue; }
                            if (!clips.Contains(clip)) { clips.Add(clip); }
                            if (!_allVoices.Contains(clip)) { _allVoices.Add(clip); }
                        }
                    }
                    AudioSource source = data.m_prefab.GetComponentInChildren<AudioSource>(true);
                    if (source != null && source.outputAudioMixerGroup != null) { _voice.outputAudioMixerGroup = source.outputAudioMixerGroup; }
                }
            }
            _voices[group] = clips;
        }

        internal void Request(DialogueCue cue)
        {
            // While dialogue is disabled in config, cues are dropped rather than queued.
            if (NamekeeperPlugin.DialogueEnabled.Value)
            {
                _scheduler.Request(cue, Time.unscaledTime);
            }
        }

        private void OnEnable()
        {
            if (!Speakers.Contains(this)) { Speakers.Add(this); }
        }

        private void OnDisable()
        {
            // Removes the merchant from the speaker list, drops its queued cues, stops its audio,
            // frees the shared voice slot and clears its chat bubble, so a disabled merchant
            // leaves nothing behind.
            Speakers.Remove(this);
            _scheduler.Clear();
            if (_voice != null) { _voice.Stop(); }
            if (s_currentVoice == this) { s_currentVoice = null; }
            if (Chat.instance != null) { Chat.instance.ClearNpcText(gameObject); }
        }

        private void Update()
        {
            if (_shop == null || Player.m_localPlayer == null) { return; }
            // While dialogue is off, pending cues are cleared and audio is stopped on every frame.
            if (!NamekeeperPlugin.DialogueEnabled.Value)
            {
                _scheduler.Clear();
                if (_voice != null && _voice.isPlaying) { _voice.Stop(); }
                return;
            }
            if (!NamekeeperPlugin.VoiceEnabled.Value && _voice != null && _voice.isPlaying) { _voice.Stop(); }
            float now = Time.unscaledTime;
            float distance = Vector3.Distance(Player.m_localPlayer.transform.position, transform.position);
            // Proximity is sampled every 0.5 s of unscaled time, not every frame.
            if (now >= _nextProximity)
            {
                _nextProximity = now + 0.5f;
                // Example: a player approaching from 10 m becomes near at 6 m and triggers a
                // greeting if no other merchant is closer. Walking away past 9 m triggers a
                // goodbye, but only while still under 15 m, so a sudden jump far away gives none.
                bool nowNear = distance <= (_near ? 9f : 6f);
                bool nearest = IsNearest(Player.m_localPlayer.transform.position, distance);
                if (nowNear && !_near && nearest) { Request(DialogueCue.Greeting); }
                else if (!nowNear && _near && distance < 15f) { Request(DialogueCue.Goodbye); }
                _near = nowNear;
                bool shopOpen = NamekeeperPlugin.Instance?.Ui?.IsOpen ?? false;
                // An idle line needs the player near, this merchant nearest and the shop UI
                // closed. The next idle line is then scheduled 40–65 s later.
                if (nowNear && nearest && !shopOpen && now >= _nextIdle)
                {
                    _nextIdle = now + UnityEngine.Random.Range(40f, 65f);
                    Request(DialogueCue.Idle);
                }
            }
            // Beyond 16 m, or without a chat instance, no cue is taken from the scheduler.
            if (distance > 16f || Chat.instance == null) { return; }
            // A pending priority-1 cue must also wait for the shared 6 s gap and for this merchant
            // to be nearest. Cues of other priorities go straight to TryTake.
            if (_scheduler.PendingPriority == 1)
            {
                if (now < s_nextAmbientAt || !IsNearest(Player.m_localPlayer.transform.position, distance)) { return; }
            }
            if (_scheduler.TryTake(now, out DialogueCue cue))
            {
                if (DialogueLines.Priority(cue) == 1) { s_nextAmbientAt = now + 6f; }
                Speak(cue);
            }
        }

        /// <summary>
        /// Returns true unless another registered speaker is strictly closer to the player. Equal
        /// distances count as nearest, so two merchants at the same range can both pass.
        /// </summary>
        private bool IsNearest(Vector3 playerPosition, float distance)
        {
            foreach (MerchantDialogue speaker in Speakers)
            {
                if (speaker != null && speaker != this && Vector3.Distance(playerPosition, speaker.transform.position) < distance) { return false; }
            }
            return true;
        }

        private void Speak(DialogueCue cue)
        {
            try
            {
                // The emote plays before the text lookup, so a cue with no text still gets its
                // gesture.
                Animate(cue);
                string language = Localization.instance.GetSelectedLanguage();
                string text = DialogueLines.Get(cue, language, UnityEngine.Random.Range(0, 1000));
                if (string.IsNullOrEmpty(text)) { return; }
                Chat.instance.SetNpcText(gameObject, Vector3.up * _dialogHeight, 20f, 5f, "", text, false);
                if (!NamekeeperPlugin.VoiceEnabled.Value || _voice == null || _allVoices.Count == 0) { return; }
                // Chooses the clip group: greeting and arrival use greet (1), goodbye uses 4, open
                // uses start-trade (2), and cues whose values fall between SuccessName and
                // SuccessReset use buy (3). Everything else uses talk (0).
                int group = cue == DialogueCue.Greeting || cue == DialogueCue.Arrival ? 1 : cue == DialogueCue.Goodbye ? 4 : cue == DialogueCue.Open ? 2 : cue >= DialogueCue.SuccessName && cue <= DialogueCue.SuccessReset ? 3 : 0;
                // If the group is missing or empty, a clip is chosen from all voices instead.
                List<AudioClip> clips = _voices.TryGetValue(group, out List<AudioClip> values) && values.Count > 0 ? values : _allVoices;
                // Stops another merchant's clip so that only the newest speaker is heard.
                if (s_currentVoice != null && s_currentVoice != this && s_currentVoice._voice != null) { s_currentVoice._voice.Stop(); }
                s_currentVoice = this;
                _voice.Stop();
                _voice.volume = NamekeeperPlugin.VoiceVolume.Value;
                _voice.pitch = 1f;
                // Random.Range with integer bounds excludes the upper bound, so any index from 0
                // to Count−1 can be chosen.
                _voice.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
                _voice.Play();
            }
            catch (Exception ex)
            {
                Warn(ex);
            }
        }

        // Local presentation only: this Animator is never passed to ZNetView's ZSyncAnimation,
        // so the player prefab's networked animation state remains untouched.
        private void Animate(DialogueCue cue)
        {
            // Cues without an emote mapping play no gesture. A disabled or missing Animator, as on
            // the fallback capsule, skips the gesture silently.
            if (_animator == null || !_animator.isActiveAndEnabled) { return; }
            string emote;
            switch (cue)
            {
                case DialogueCue.Arrival:
                case DialogueCue.Greeting:
                case DialogueCue.Open:
                    emote = "Emote_wave";
                    break;
                case DialogueCue.SelectItem:
                case DialogueCue.NameEdited:
                case DialogueCue.DescriptionEdited:
                    emote = "Emote_point";
                    break;
                case DialogueCue.ResetName:
                case DialogueCue.ResetDescription:
                case DialogueCue.CancelReset:
                    emote = "Emote_shrug";
                    break;
                case DialogueCue.SuccessName:
                case DialogueCue.SuccessDescription:
                case DialogueCue.SuccessBoth:
                case DialogueCue.SuccessReset:
                    emote = "Emote_cheer";
                    break;
                case DialogueCue.Goodbye:
                    emote = "Emote_bow";
                    break;
                case DialogueCue.NoChanges:
                case DialogueCue.NotEnoughCoins:
                case DialogueCue.InvalidText:
                case DialogueCue.ItemUnavailable:
                case DialogueCue.NoEligibleItems:
                case DialogueCue.NoRoof:
                case DialogueCue.TooFar:
                case DialogueCue.Failure:
                    emote = "Emote_nonono";
                    break;
                default:
                    emote = null;
                    break;
            }
            if (emote == null) { return; }
            // The hash is of the full state path, so the state must sit in an "Emotes" sub-state
            // machine of the base layer.
            int hash = Animator.StringToHash("Base Layer.Emotes." + emote);
            if (!_animator.HasState(0, hash))
            {
                if (!_warnedAnimation)
                {
                    _warnedAnimation = true;
                    NamekeeperPlugin.Log?.LogWarning("Player animation state unavailable: " + emote);
                }
                return;
            }
            // Blends over 0.18 s of real time on layer 0, starting the emote from its beginning.
            _animator.CrossFadeInFixedTime(hash, GestureBlendSeconds, 0, 0f);
        }

        private void Warn(Exception ex)
        {
            // Only the first exception per instance is logged; later failures are silent.
            if (_warned) { return; }
            _warned = true;
            NamekeeperPlugin.Log?.LogWarning("Merchant dialogue presentation unavailable: " + ex);
        }
    }
}
