// Stand-in for Unity's audio: nothing is heard; every clip that starts prints "♪ <name>".
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    /// <summary>Exposed parameters as a dictionary: SetFloat stores, GetFloat answers what was stored.</summary>
    public class AudioMixer : ScriptableObject
    {
        private Dictionary<string, float> _parameters = new();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>For scene builders: Unity makes groups in the mixer asset.</summary>
        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}

namespace UnityEngine
{
    /// <summary>A blank placeholder: a name and a length.</summary>
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, frequency = frequency };
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>While true, sources hold their place.</summary>
        public static bool pause { get; set; }
    }

    /// <summary>Plays in real (unscaled) time; a non-looping clip ends after its length divided by the pitch.</summary>
    public sealed class AudioSource : Behaviour, ITicked
    {
        [NonSerialized] private bool _playing, _wasActive;
        [NonSerialized] private float _time, _oneShotLeft;

        public AudioSource() => Ticks.Add(this);

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => _playing || _oneShotLeft > 0f;

        private static void Hear(AudioClip clip) => Console.Out.WriteLine($"♪ {clip.name}");

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _playing = true;
            _time = 0f;
            Hear(clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShotLeft = Mathf.Max(_oneShotLeft, clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-4f));
            Hear(clip);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotLeft = 0f;
        }

        void ITicked.Tick()
        {
            if (!isActiveAndEnabled)
            {
                _wasActive = false;
                Stop();
                return;
            }
            if (!_wasActive)
            {
                _wasActive = true;
                if (playOnAwake) Play();
                return;
            }
            if (AudioListener.pause) return;
            float dt = Time.unscaledDeltaTime;
            _oneShotLeft = Mathf.Max(0f, _oneShotLeft - dt);
            if (!_playing) return;
            if (clip == null)
            {
                _playing = false;
                return;
            }
            _time += dt * Mathf.Abs(pitch);
            if (_time < clip.length) return;
            if (loop && clip.length > 0f) _time %= clip.length;
            else _playing = false;
        }
    }
}
