/*
 * Asset that lists the rebindable actions. Each entry gives an action name, the index of the
 * binding to change, and the label shown in the keybinds panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.Menu
{
    [CreateAssetMenu(menuName = "SciFi Menu/Input Config", fileName = "MenuInputConfig")]
    public class MenuInputConfig : ScriptableObject
    {
        public List<ActionDefinition> actions = new();

        [System.Serializable]
        public class ActionDefinition
        {
            public string action;
            public int bindingIndex;
            public string displayName;
        }
    }
}
