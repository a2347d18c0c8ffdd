/*
 * Three-tab settings view. Showing a tab activates its panel and deactivates the other two. It
 * also swaps the tab labels' font material to mark the active tab, and selects the tab's button in
 * the EventSystem. Start opens the audio tab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Menu
{
    public class SettingsTabsController : MonoBehaviour
    {
        [Header("Panels")]
        [SerializeField] private GameObject audioPanel;
        [SerializeField] private GameObject graphicsPanel;
        [SerializeField] private GameObject controlsPanel;

        [Header("Tab Buttons")]
        [SerializeField] private Button audioTabButton;
        [SerializeField] private Button graphicsTabButton;
        [SerializeField] private Button controlsTabButton;

        [SerializeField] private Material activeMaterial;
        [SerializeField] private Material inactiveMaterial;

        private void Start()
        {
            // Runs ShowAudio at Start, so the audio panel and button are active whatever state the
            // scene was saved in.
            ShowAudio();
        }

        public void ShowAudio()
        {
            SetActivePanel(audioPanel);
            SelectButton(audioTabButton);
        }

        public void ShowGraphics()
        {
            SetActivePanel(graphicsPanel);
            SelectButton(graphicsTabButton);
        }

        public void ShowControls()
        {
            SetActivePanel(controlsPanel);
            SelectButton(controlsTabButton);
        }

        /// <summary>
        /// Comparing each panel with the chosen one leaves exactly one active. Passing null, or a
        /// panel that is not one of the three, hides all of them.
        /// </summary>
        private void SetActivePanel(GameObject selectedPanel)
        {
            audioPanel.SetActive(selectedPanel == audioPanel);
            graphicsPanel.SetActive(selectedPanel == graphicsPanel);
            controlsPanel.SetActive(selectedPanel == controlsPanel);
        }

        private void SelectButton(Button selectedButton)
        {
            SetButtonMaterial(audioTabButton, selectedButton == audioTabButton);
            SetButtonMaterial(graphicsTabButton, selectedButton == graphicsTabButton);
            SetButtonMaterial(controlsTabButton, selectedButton == controlsTabButton);

            // With no EventSystem, selection is skipped but the materials are still updated.
            if (selectedButton != null && UnityEngine.EventSystems.EventSystem.current != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(
                    selectedButton.gameObject);
            }
        }

        private void SetButtonMaterial(Button button, bool isActive)
        {
            // A button with no TMP_Text among its children is skipped. Setting fontSharedMaterial
            // assigns the shared material asset rather than creating a separate copy for each
            // label.
            var text = button.GetComponentInChildren<TMP_Text>();

            if (text != null)
            {
                text.fontSharedMaterial = isActive
                    ? activeMaterial
                    : inactiveMaterial;
            }
        }
    }
}
