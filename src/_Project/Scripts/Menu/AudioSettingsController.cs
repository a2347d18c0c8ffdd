/*
 * Keeps three volume sliders (master, music, effects) in PlayerPrefs and sends them to an
 * AudioMixer as decibel parameters. Start sets the sliders from the saved values without firing
 * their change handlers, then applies the saved values to the mixer. Each slider callback goes
 * through SetVolume, which saves the value first and then applies it. ApplySavedVolumes is static,
 * so it can run without an instance of this component.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace _Project.Scripts.Menu
{
    public class AudioSettingsController : MonoBehaviour
    {
        [SerializeField] private AudioMixer mixer;
        [SerializeField] private Slider masterSlider;
        [SerializeField] private Slider musicSlider;
        [SerializeField] private Slider sfxSlider;

        private const string MasterKey = "Audio.Master";
        private const string MusicKey = "Audio.Music";
        private const string SfxKey = "Audio.Sfx";

        private void Start()
        {
            // The defaults here (0.8, 0.7, 0.85) repeat the ones in ApplySavedVolumes.
            // SetValueWithoutNotify keeps these assignments from calling SetVolume and saving
            // again.
            masterSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat(MasterKey, 0.8f));
            musicSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat(MusicKey, 0.7f));
            sfxSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat(SfxKey, 0.85f));
            ApplySavedVolumes(mixer);
        }

        public void SetMaster(float value) { SetVolume("MasterVolume", MasterKey, value); }
        public void SetMusic(float value) { SetVolume("MusicVolume", MusicKey, value); }
        public void SetSfx(float value) { SetVolume("SfxVolume", SfxKey, value); }

        private void SetVolume(string parameter, string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
            PlayerPrefs.Save();
            ApplyVolume(mixer, parameter, value);
        }

        internal static void ApplySavedVolumes(AudioMixer mixer)
        {
            ApplyVolume(mixer, "MasterVolume", PlayerPrefs.GetFloat(MasterKey, 0.8f));
            ApplyVolume(mixer, "MusicVolume", PlayerPrefs.GetFloat(MusicKey, 0.7f));
            ApplyVolume(mixer, "SfxVolume", PlayerPrefs.GetFloat(SfxKey, 0.85f));
        }

        private static void ApplyVolume(AudioMixer mixer, string parameter, float value)
        {
            // With no mixer assigned, the value is still saved to PlayerPrefs but nothing is
            // applied.
            if (mixer == null) return;
            // Converts the linear 0–1 value to decibels as 20·log10. 1 gives 0 dB, 0.5 gives about
            // −6 dB and 0.1 gives −20 dB. Values at or below 0.0001 are set to −80 dB, which
            // avoids log10(0), and the formula itself also gives −80 at 0.0001.
            var decibels = value <= 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(value)) * 20f;
            mixer.SetFloat(parameter, decibels);
        }
    }
}
