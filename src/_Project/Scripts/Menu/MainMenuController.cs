/*
 * Switches between the main and settings panels, sets the selected UI element on each, and starts
 * either a new game or a saved one. Continue is enabled only when CampaignSave.Exists, and a
 * failed read disables it instead of loading. Both ways into the game go through OpenGame.
 * OpenGame queues the save with Gameplay, then loads the game scene through LevelLoader when one
 * exists, or directly through SceneManager otherwise. Escape returns from settings to the main
 * panel unless the rebind manager reports that it is handling the key.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace _Project.Scripts.Menu
{
    public class MainMenuController : MonoBehaviour
    {
        [Header("Panels")]
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private GameObject settingsPanel;

        [Header("Game")]
        [SerializeField] private string gameSceneName = "Game";

        [Header("Selection")]
        [SerializeField] private UnityEngine.UI.Selectable firstMainButton;
        [SerializeField] private UnityEngine.UI.Selectable firstSettingsButton;
        [SerializeField] private Button continueButton;
        [SerializeField] private InputRebindManager inputRebindManager;

        private void Start()
        {
            ShowMain();
        }

        private void Update()
        {
            // Escape is ignored while a rebind is running or just ended, so the press that cancels
            // a rebind does not also close settings.
            if (UnityEngine.InputSystem.Keyboard.current == null
                || (inputRebindManager != null && inputRebindManager.HandlesEscape)) return;
            if (UnityEngine.InputSystem.Keyboard.current.escapeKey.wasPressedThisFrame
                && settingsPanel.activeSelf)
            {
                ShowMain();
            }
        }

        public void ShowMain()
        {
            mainPanel.SetActive(true);
            settingsPanel.SetActive(false);
            if (continueButton != null)
                continueButton.interactable = CampaignSave.Exists;
            // Selects Continue when a save exists, otherwise the first main button.
            Select(continueButton != null && continueButton.interactable
                ? continueButton
                : firstMainButton);
        }

        public void ShowSettings()
        {
            mainPanel.SetActive(false);
            settingsPanel.SetActive(true);
            Select(firstSettingsButton);
        }

        public void BackToMain()
        {
            ShowMain();
        }

        public void StartGame()
        {
            OpenGame(null);
        }

        public void ContinueGame()
        {
            try
            {
                OpenGame(CampaignSave.Read());
            }
            catch (Exception exception) when (
                exception is IOException
                || exception is InvalidDataException
                || exception is UnauthorizedAccessException
                || exception is ArgumentException)
            {
                continueButton.interactable = false;
                Select(firstMainButton);
                Debug.LogWarning(exception.Message, this);
            }
        }

        private void OpenGame(CampaignSave save)
        {
            // Ignores repeated clicks while a load is already running.
            if (LevelLoader.Instance != null && LevelLoader.Instance.IsLoading)
                return;
            if (!Application.CanStreamedLevelBeLoaded(gameSceneName))
            {
                Debug.LogError("Game scene is not configured!");
                return;
            }

            // The save is queued before loading starts. StartGame passes null here.
            Gameplay.QueueMenuLoad(save);

            // LevelLoader is asked for an additive load, while the SceneManager fallback uses the
            // default single mode, which replaces the open scenes.
            if (LevelLoader.Instance != null)
                LevelLoader.Instance.StartLoadScene(gameSceneName, LoadSceneMode.Additive);
            else
                SceneManager.LoadScene(gameSceneName);
        }

        public void QuitGame()
        {
            Debug.Log("Quit button clicked");
            Application.Quit();
        }

        public void BackToMainMenu()
        {
            ShowMain();
        }

        private void Select(UnityEngine.UI.Selectable element)
        {
            if (element == null || UnityEngine.EventSystems.EventSystem.current == null)
                return;

            // Clearing the selection first forces a new selection even when the element is already
            // selected.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(element.gameObject);
        }
    }
}
