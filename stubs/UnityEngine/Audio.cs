// Stand-in for Unity's AudioSource, AudioClip and AudioMixerGroup (UnityEngine, UnityEngine.Audio):
// playback is timed against Time.time, and each sound that starts is printed as "[sound] <clip> at <object>".
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float _playingUntil = float.NegativeInfinity;
        private bool _playing;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying => isActiveAndEnabled && (_playing && (loop || Time.time < _playingUntil) || Time.time < _oneShotUntil);
        private float _oneShotUntil = float.NegativeInfinity;

        public void Play()
        {
            // Unity logs a warning when Play is called on a disabled source; this stub just
            // returns.
            if (clip == null || !isActiveAndEnabled) return;
            _playing = true;
            _playingUntil = Time.time + clip.length / Math.Max(0.01f, Math.Abs(pitch));
            Announce(clip);
        }
        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);
        /// <summary>
        /// This stub ignores volumeScale; Unity plays the one-shot at the source volume multiplied
        /// by this scale.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null || !isActiveAndEnabled) return;
            _oneShotUntil = Math.Max(_oneShotUntil, Time.time + oneShot.length / Math.Max(0.01f, Math.Abs(pitch)));
            Announce(oneShot);
        }
        public void Stop() { _playing = false; _oneShotUntil = float.NegativeInfinity; }

        private void Announce(AudioClip c)
        {
            System.Console.Out.WriteLine("[sound] " + c.name + " at " + gameObject.name);
            System.Console.Out.Flush();
        }

        // A source that plays on awake starts when it becomes active and enabled, and stops when it no longer is.
        internal override void OnActivated()
        {
            if (playOnAwake && clip != null) Play();
        }
        internal override void OnDeactivated() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
        private AudioMixerGroup() { }
    }
}
