using System;
using System.Collections.Generic;
using _Project.Scripts.Menu;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the game's named one-shot sounds through the effects group of the mixer. The first
/// instance lives across scene loads; later copies destroy themselves.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [Serializable]
    private class NamedSound
    {
        public string name;
        public AudioClip clip;
    }

    private const string MenuClickSound = "MenuClick";

    [SerializeField] private AudioMixerGroup _effectsGroup;
    [SerializeField] private List<NamedSound> _sounds = new();

    private AudioSource _source;

    public static SoundManager Instance { get; private set; }

    /// <summary>
    /// Null when no instance exists, so sources routed here then play unmixed.
    /// </summary>
    public static AudioMixerGroup EffectsGroup => Instance != null ? Instance._effectsGroup : null;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        _source = gameObject.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        _source.outputAudioMixerGroup = _effectsGroup;
        if (_effectsGroup != null)
            AudioSettingsController.ApplySavedVolumes(_effectsGroup.audioMixer);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Play(string name)
    {
        var clip = GetSound(name);
        if (clip == null)
        {
            Debug.LogWarning($"Sound \"{name}\" not found", this);
            return;
        }

        _source.PlayOneShot(clip);
    }

    public AudioClip GetSound(string name) => _sounds.Find(sound => sound.name == name)?.clip;

    public static void PlayMenuClick()
    {
        if (Instance != null)
            Instance.Play(MenuClickSound);
    }
}
