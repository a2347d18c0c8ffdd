// Stand-in for TextMeshPro's dropdown: options, the chosen index and its event; no popup list is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// TextMeshPro's dropdown also takes pointer clicks to open its list; this one has no click
    /// handler, so it changes only through value, SetValueWithoutNotify or the option methods.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private List<OptionData> _options = new();
        private int _value;

        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new();

        public List<OptionData> options
        {
            get => _options;
            set
            {
                _options = value;
                RefreshShownValue();
            }
        }

        public int value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            if (input == _value || _options.Count == 0) return;
            _value = Mathf.Clamp(input, 0, _options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(_value);
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options) _options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text on the caption.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = _value >= 0 && _value < _options.Count ? _options[_value].text : "";
        }
    }
}
