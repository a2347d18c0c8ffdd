/*
 * Fills the keybinds panel with one row per action in the rebind manager's config, and keeps the
 * rows and a status label in step with the manager's events. Rows are built once, on the first
 * enable, and clicking a row starts a rebind for its definition. Every enable refreshes the labels
 * and subscribes to the events. Every disable unsubscribes and cancels any pending rebind. The
 * status messages are fixed Russian strings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace _Project.Scripts.Menu
{
    public class KeybindsPanelController : MonoBehaviour
    {
        [SerializeField] private InputRebindManager inputManager;
        [SerializeField] private Transform rowsParent;
        [SerializeField] private KeybindRow rowPrefab;
        [SerializeField] private TMP_Text statusLabel;
        private readonly List<KeybindRow> rows = new();

        private void OnEnable()
        {
            // Rows survive being disabled, so building only when the list is empty avoids
            // duplicate rows.
            if (rows.Count == 0)
                BuildRows();

            RefreshRows();
            if (statusLabel != null)
                statusLabel.text = string.Empty;

            inputManager.RebindStarted += OnRebindStarted;
            inputManager.RebindCompleted += OnRebindCompleted;
            inputManager.RebindCancelled += OnRebindCancelled;
            inputManager.BindingsChanged += RefreshRows;
        }

        private void OnDisable()
        {
            // Guards against the manager already being destroyed, for example during teardown.
            if (inputManager == null)
                return;

            inputManager.RebindStarted -= OnRebindStarted;
            inputManager.RebindCompleted -= OnRebindCompleted;
            inputManager.RebindCancelled -= OnRebindCancelled;
            inputManager.BindingsChanged -= RefreshRows;
            // Cancelling here keeps a rebind from waiting for a key while the panel is hidden.
            inputManager.CancelRebind();
        }

        private void BuildRows()
        {
            foreach (var definition in inputManager.Definitions.actions)
            {
                var row = Instantiate(rowPrefab, rowsParent);
                row.Setup(
                    definition.displayName,
                    inputManager.GetBinding(definition),
                    () => inputManager.StartRebind(definition));
                rows.Add(row);
            }
        }

        public void ResetBindings()
        {
            inputManager.ResetBindings();
            if (statusLabel != null)
                statusLabel.text = "Назначения сброшены";
        }

        private void RefreshRows()
        {
            // Assumes the rows have the same order and count as Definitions.actions had when
            // BuildRows ran.
            for (int i = 0; i < rows.Count; i++)
                rows[i].SetBinding(inputManager.GetBinding(inputManager.Definitions.actions[i]));
        }

        private void OnRebindStarted(string id)
        {
            if (statusLabel != null)
                statusLabel.text = "Нажмите новую клавишу...";
        }

        private void OnRebindCompleted(string id, string key)
        {
            if (statusLabel != null)
                statusLabel.text = $"Назначено: {key}";
        }

        private void OnRebindCancelled(string id)
        {
            if (statusLabel != null)
                statusLabel.text = "Переназначение отменено";
        }
    }
}
