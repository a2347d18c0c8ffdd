/*
 * One row of the keybinds list: it shows an action's name and binding text and passes button
 * clicks to a callback supplied in Setup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Menu
{
    public class KeybindRow : MonoBehaviour
    {
        [SerializeField] private TMP_Text actionLabel;
        [SerializeField] private TMP_Text bindingLabel;
        [SerializeField] private Button rebindButton;
        private Action onRebind;

        public void Setup(string displayName, string binding, Action rebindCallback)
        {
            onRebind = rebindCallback;
            actionLabel.text = displayName;
            bindingLabel.text = binding;
            // Removing listeners first keeps a repeated Setup from stacking extra click handlers
            // on the button.
            rebindButton.onClick.RemoveAllListeners();
            rebindButton.onClick.AddListener(OnRebindClicked);
        }

        private void OnRebindClicked()
        {
            onRebind?.Invoke();
        }

        public void SetBinding(string binding)
        {
            bindingLabel.text = binding;
        }
    }
}
