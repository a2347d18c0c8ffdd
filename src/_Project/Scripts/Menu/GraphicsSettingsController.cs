/*
 * Builds a resolution dropdown and a fullscreen toggle, saves the choices in PlayerPrefs and
 * applies them with Screen.SetResolution. Start restores the saved width and height, or an index
 * stored under another key. It then builds a sorted list of unique sizes that always includes the
 * current size, and selects the saved entry or else the current one. The display mode is applied
 * at startup only if it differs from the screen's. Both callbacks save their value and then
 * reapply both settings together, because ApplyDisplayMode reads the selected resolution and the
 * toggle state.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Menu
{
    public class GraphicsSettingsController : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown resolutionDropdown;
        [SerializeField] private Toggle fullscreenToggle;
        [SerializeField] private RectTransform fullscreenThumb;

        private Vector2Int[] resolutions;
        private Vector2Int selectedResolution;

        private const string WidthKey = "Graphics.Width";
        private const string HeightKey = "Graphics.Height";
        private const string FullscreenKey = "Graphics.Fullscreen";

        private void Start()
        {
            Vector2Int current = new Vector2Int(Screen.width, Screen.height);
            var supported = Screen.resolutions;
            Vector2Int saved = new Vector2Int(
                PlayerPrefs.GetInt(WidthKey, current.x),
                PlayerPrefs.GetInt(HeightKey, current.y));
            // When no width is saved but an index exists under "Graphics.Resolution", that index
            // is clamped into Screen.resolutions and its size is used. For example, index 12 with
            // 8 supported modes picks the last one.
            if (!PlayerPrefs.HasKey(WidthKey)
                && PlayerPrefs.HasKey("Graphics.Resolution")
                && supported.Length > 0)
            {
                var saveResolution = supported[Mathf.Clamp(
                    PlayerPrefs.GetInt("Graphics.Resolution"),
                    0,
                    supported.Length - 1)];
                saved = new Vector2Int(saveResolution.width, saveResolution.height);
            }

            // Screen.resolutions can repeat a size at different refresh rates, so sizes are
            // deduplicated. Appending the current size guarantees that the fallback lookup below
            // finds it.
            resolutions = supported
                .Select(r => new Vector2Int(r.width, r.height))
                .Append(current)
                .Distinct()
                .OrderBy(r => r.x)
                .ThenBy(r => r.y)
                .ToArray();
            int index = System.Array.IndexOf(resolutions, saved);
            // The current size is always in the list, so index cannot stay −1 after this line.
            if (index < 0) index = System.Array.IndexOf(resolutions, current);
            selectedResolution = resolutions[index];

            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(resolutions
                .Select(r => $"{r.x} × {r.y}")
                .ToList());
            // The dropdown options are in the same order as resolutions, so a dropdown value is
            // the index that ApplyResolution receives.
            resolutionDropdown.SetValueWithoutNotify(index);
            fullscreenToggle.SetIsOnWithoutNotify(
                PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1);
            UpdateFullscreenThumb(fullscreenToggle.isOn);

            // The display is changed at startup only when the saved settings differ from the
            // actual screen.
            if (selectedResolution != current
                || fullscreenToggle.isOn != Screen.fullScreen)
            {
                ApplyDisplayMode();
            }
        }

        public void ApplyResolution(int index)
        {
            selectedResolution = resolutions[index];
            PlayerPrefs.SetInt(WidthKey, selectedResolution.x);
            PlayerPrefs.SetInt(HeightKey, selectedResolution.y);
            PlayerPrefs.Save();
            ApplyDisplayMode();
        }

        public void SetFullscreen(bool enabled)
        {
            UpdateFullscreenThumb(enabled);
            PlayerPrefs.SetInt(FullscreenKey, enabled ? 1 : 0);
            PlayerPrefs.Save();
            ApplyDisplayMode();
        }

        private void UpdateFullscreenThumb(bool enabled)
        {
            if (fullscreenThumb != null)
            {
                // Both anchors are set to one point, which moves the switch thumb to the right
                // quarter when on and the left quarter when off.
                Vector2 anchor = new Vector2(enabled ? .75f : .25f, .5f);
                fullscreenThumb.anchorMin = fullscreenThumb.anchorMax = anchor;
            }
        }

        private void ApplyDisplayMode()
        {
            // Fullscreen uses FullScreenWindow mode, not exclusive fullscreen.
            Screen.SetResolution(
                selectedResolution.x,
                selectedResolution.y,
                fullscreenToggle.isOn ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }
}
