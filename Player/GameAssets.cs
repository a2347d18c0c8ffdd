using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

/// <summary>
/// The project's assets as the scenes reference them: the controls and orders files, and blank
/// placeholders for fonts, textures, sprites, materials and clips. Assets are shared objects, as in
/// Unity: each is made once and kept.
/// </summary>
internal static class GameAssets
{
    internal static readonly string[] SoundNames =
        { "OutOfO2", "GeigerMeterLow", "GeigerMeterMedium", "GeigerMeterHigh", "Dead", "CargoLost", "MenuClick" };

    private static InputActionAsset _controls;
    private static TextAsset _orders;
    private static TMP_FontAsset _font;
    private static Texture2D _texture;
    private static Sprite _sprite;
    private static Material _material;
    private static AudioMixer _mixer;
    private static AudioMixerGroup _effects;
    private static readonly Dictionary<string, AudioClip> Clips = new();

    internal static string ReadFile(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file));

    /// <summary>The project's input actions asset (Controls.inputactions), one shared object.</summary>
    internal static InputActionAsset Controls => _controls ??= Named(InputActionAsset.FromJson(ReadFile("Controls.inputactions")), "Controls");

    internal static TextAsset Orders => _orders ??= Named(new TextAsset(ReadFile("Orders.json")), "Orders");

    internal static TMP_FontAsset Font => _font ??= Named(ScriptableObject.CreateInstance<TMP_FontAsset>(), "Font");

    internal static Texture2D Texture => _texture ??= Named(new Texture2D(4, 4), "Blank");

    internal static Sprite Sprite => _sprite ??= Named(Sprite.Create(Texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)), "Blank");

    /// <summary>The blank material most graphics share.</summary>
    internal static Material Material => _material ??= NewMaterial("Blank");

    internal static Material NewMaterial(string name) => Named(new Material(Shader.Find("UI/Default")), name);

    /// <summary>The project's mixer: exposed MasterVolume, MusicVolume and SfxVolume, and an SFX group.</summary>
    internal static AudioMixer Mixer => _mixer ??= NewMixer();

    internal static AudioMixerGroup EffectsGroup => _effects ??= new AudioMixerGroup(Mixer, "SFX");

    private static AudioMixer NewMixer()
    {
        var mixer = Named(ScriptableObject.CreateInstance<AudioMixer>(), "MainMixer");
        foreach (var parameter in new[] { "MasterVolume", "MusicVolume", "SfxVolume" }) mixer.SetFloat(parameter, 0f);
        return mixer;
    }

    /// <summary>The placeholder clip of that name: one second of silence.</summary>
    internal static AudioClip Clip(string name) =>
        Clips.TryGetValue(name, out var clip) ? clip : Clips[name] = AudioClip.Create(name, 44100, 1, 44100, false);

    internal static T Named<T>(T asset, string name) where T : UnityEngine.Object
    {
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// The SoundManager object: a mixer with the three exposed volumes and an effects group, and a
    /// placeholder clip for every sound the game plays.
    /// </summary>
    internal static SoundManager BuildSoundManager(Transform parent = null)
    {
        var manager = SceneKit.Obj("SoundManager", parent, typeof(SoundManager)).GetComponent<SoundManager>();
        manager.Set("_effectsGroup", EffectsGroup);
        var soundType = typeof(SoundManager).GetNestedType("NamedSound", BindingFlags.NonPublic);
        var sounds = (IList)typeof(SoundManager).GetField("_sounds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        foreach (var name in SoundNames)
        {
            var sound = Activator.CreateInstance(soundType);
            soundType.GetField("name").SetValue(sound, name);
            soundType.GetField("clip").SetValue(sound, Clip(name));
            sounds.Add(sound);
        }
        return manager;
    }
}
