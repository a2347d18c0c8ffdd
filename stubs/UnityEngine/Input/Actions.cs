// Stand-in for Unity's Input System actions: .inputactions assets, bindings and overrides, rebinding, PlayerInput.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    // Keeps only the JSON as serialized state; the actions are built from it on first use, so a copy
    // made by Instantiate gets its own actions (disabled, without overrides, as in Unity).
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private string m_Json;
        [NonSerialized] private List<InputActionMap> _maps;
        [NonSerialized] private InputActionAsset _owner;

        private List<InputActionMap> maps
        {
            get
            {
                if (_maps == null || !ReferenceEquals(_owner, this)) Build();
                return _maps;
            }
        }

        internal IEnumerable<InputAction> actions => maps.SelectMany(m => m.list);

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.m_Json = json;
            asset.name = (string)JObject.Parse(json)["name"] ?? "";
            return asset;
        }

        private void Build()
        {
            _owner = this;
            _maps = new();
            if (string.IsNullOrEmpty(m_Json)) return;
            foreach (var m in JObject.Parse(m_Json)["maps"] ?? new JArray())
            {
                var map = new InputActionMap(this, (string)m["name"]);
                _maps.Add(map);
                foreach (var a in m["actions"] ?? new JArray())
                    map.list.Add(new InputAction(map, (string)a["name"]));
                foreach (var b in m["bindings"] ?? new JArray())
                {
                    var binding = b.ToObject<InputBinding>();
                    var action = map.list.Find(x => string.Equals(x.name, binding.action, StringComparison.OrdinalIgnoreCase));
                    if (action == null) continue;
                    // Saved overrides are matched by id, so a missing one is made stable from the binding's place.
                    if (binding.id == Guid.Empty)
                        binding.id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{action.fullName}#{action.list.Count}")));
                    action.list.Add(binding);
                }
            }
        }

        /// <summary>
        /// Matches by name only, ignoring case. An id string, which Unity also accepts, finds
        /// nothing here.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var found = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return found;
        }

        /// <summary>
        /// Tries "Map/Action" first, then a bare action name, ignoring case. Unlike Unity, an id
        /// string never matches.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = actions.FirstOrDefault(a => string.Equals(a.fullName, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                ?? actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return found;
        }

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());

        public void RemoveAllBindingOverrides()
        {
            foreach (var a in actions)
                for (int i = 0; i < a.list.Count; i++) a.RemoveBindingOverride(i);
        }

        public string SaveBindingOverridesAsJson()
        {
            var list = new JArray();
            foreach (var a in actions)
                foreach (var b in a.list.Where(b => b.overridePath != null))
                    list.Add(new JObject { ["action"] = a.fullName, ["id"] = b.id.ToString(), ["path"] = b.overridePath });
            return new JObject { ["bindings"] = list }.ToString(Formatting.None);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) RemoveAllBindingOverrides();
            foreach (var o in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                var action = FindAction((string)o["action"]);
                if (action == null || !Guid.TryParse((string)o["id"], out var id)) continue;
                int index = action.list.FindIndex(b => b.id == id);
                if (index >= 0) action.ApplyBindingOverride(index, (string)o["path"]);
            }
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> list = new();
        internal InputActionMap(InputActionAsset asset, string name) => (this.asset, this.name) = (asset, name);
        public string name { get; }
        public InputActionAsset asset { get; }
        public IReadOnlyList<InputAction> actions => list;
        public void Enable() => list.ForEach(a => a.Enable());
        public void Disable() => list.ForEach(a => a.Disable());
    }

    public class InputAction
    {
        private const float PressPoint = 0.5f;
        internal readonly List<InputBinding> list = new();
        internal InputAction(InputActionMap map, string name) => (actionMap, this.name) = (map, name);

        public string name { get; }
        public InputActionMap actionMap { get; }
        internal string fullName => actionMap.name + "/" + name;
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => list;
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>
        /// Any TValue other than Vector2 gets the x component boxed as a float. So
        /// ReadValue&lt;float&gt; on a two-axis action returns x here where Unity throws, and a
        /// type such as int fails the cast.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            var v = enabled ? Evaluate(false, out _) : Vector2.zero;
            return (TValue)(typeof(TValue) == typeof(Vector2) ? v : (object)v.x);
        }

        public bool IsPressed() => enabled && Evaluate(false, out _).magnitude >= PressPoint;
        public bool WasPressedThisFrame() => IsPressed() && Evaluate(true, out _).magnitude < PressPoint;
        public InputControl activeControl => enabled && Evaluate(false, out var c) != Vector2.zero ? c : null;

        // The strongest binding's value from the devices' current (or previous) frame state, with the
        // control driving it. Composite parts are grouped under the composite binding before them.
        private Vector2 Evaluate(bool prev, out InputControl control)
        {
            control = null;
            var best = Vector2.zero;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].isPartOfComposite) continue;
                InputControl c = null;
                var v = Vector2.zero;
                if (list[i].isComposite)
                {
                    var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                    for (int j = i + 1; j < list.Count && list[j].isPartOfComposite; j++)
                        foreach (var pc in InputFeed.Resolve(list[j].effectivePath))
                        {
                            float m = pc.Raw(prev).magnitude;
                            if (m > parts.GetValueOrDefault(list[j].name)) parts[list[j].name] = m;
                            if (m > (c?.Raw(prev).magnitude ?? 0)) c = pc;
                        }
                    float P(string part) => parts.GetValueOrDefault(part);
                    if (list[i].path.StartsWith("1DAxis", StringComparison.OrdinalIgnoreCase))
                        v = new Vector2(P("positive") - P("negative"), 0);
                    else if ((v = new Vector2(P("right") - P("left"), P("up") - P("down"))) != Vector2.zero)
                        v = v.normalized; // 2DVector in its default DigitalNormalized mode
                }
                else
                    foreach (var pc in InputFeed.Resolve(list[i].effectivePath))
                        if (pc.Raw(prev).magnitude > v.magnitude) (v, c) = (pc.Raw(prev), pc);
                if (v.magnitude > best.magnitude) (best, control) = (v, c);
            }
            return best;
        }

        // A composite shows its parts joined by "/" (2DVector as up/left/down/right, 1DAxis as
        // negative/positive); without an index, all bindings joined by " | ".
        public string GetBindingDisplayString(int bindingIndex)
        {
            var b = list[bindingIndex];
            if (!b.isComposite) return DisplayName(b.effectivePath);
            string[] order = b.path.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase) ? new[] { "up", "left", "down", "right" }
                : b.path.StartsWith("1DAxis", StringComparison.OrdinalIgnoreCase) ? new[] { "negative", "positive" } : null;
            var parts = new List<InputBinding>();
            for (int j = bindingIndex + 1; j < list.Count && list[j].isPartOfComposite; j++) parts.Add(list[j]);
            return string.Join("/", parts.OrderBy(p => order == null ? 0 : Array.IndexOf(order, p.name?.ToLowerInvariant()))
                .Select(p => DisplayName(p.effectivePath)));
        }

        public string GetBindingDisplayString() =>
            string.Join(" | ", Enumerable.Range(0, list.Count).Where(i => !list[i].isPartOfComposite).Select(GetBindingDisplayString));

        private static string DisplayName(string path) =>
            string.IsNullOrEmpty(path) ? "" : InputFeed.Resolve(path).FirstOrDefault()?.displayName ?? path[(path.LastIndexOf('/') + 1)..];

        public override string ToString() => fullName;
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var b = action.list[bindingIndex];
            b.overridePath = path;
            action.list[bindingIndex] = b;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) =>
            action.ApplyBindingOverride(bindingIndex, null);

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = 0) =>
            new(action, bindingIndex);

        // Once started, waits for the next button pressed on a device (checked at each frame's start):
        // the canceling control cancels; a matching, not excluded one becomes the override and completes.
        public sealed class RebindingOperation : IDisposable
        {
            private static readonly List<RebindingOperation> s_active = new();
            private readonly List<string> _match = new(), _exclude = new();
            private readonly InputAction _action;
            private readonly int _index;
            private Type _type = typeof(InputControl);
            private string _cancel;
            private Action<RebindingOperation> _onComplete, _onCancel;

            internal RebindingOperation(InputAction action, int index) => (_action, _index) = (action, index);

            public RebindingOperation WithExpectedControlType<TControl>() where TControl : InputControl
            {
                _type = typeof(TControl);
                return this;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path) { _match.Add(path); return this; }
            public RebindingOperation WithControlsExcluding(string path) { _exclude.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string binding) { _cancel = binding; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { _onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { _onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                // Starts even while the action is enabled, whereas Unity refuses to start a rebind
                // on an enabled action.
                if (!s_active.Contains(this)) s_active.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (s_active.Remove(this)) _onCancel?.Invoke(this);
            }

            public void Dispose() => s_active.Remove(this);

            internal static void Reset() => s_active.Clear();

            /// <summary>
            /// Only button controls pressed this frame are offered, so a stick or other axis
            /// control can never complete a rebind here. Unity also accepts an actuated control
            /// that is not a button.
            /// </summary>
            internal static void Poll()
            {
                if (s_active.Count == 0) return;
                var pressed = InputFeed.devices.SelectMany(d => d.All())
                    .OfType<Controls.ButtonControl>().Where(b => b.wasPressedThisFrame).ToList();
                foreach (var op in s_active.ToArray())
                    foreach (var control in pressed)
                        if (s_active.Contains(op)) op.Offer(control);
            }

            private void Offer(InputControl control)
            {
                if (_cancel != null && control.Matches(_cancel))
                {
                    Cancel();
                    return;
                }
                if (!_type.IsInstanceOfType(control) || (_match.Count > 0 && !_match.Exists(p => control.Matches(p)))
                    || _exclude.Exists(p => control.Matches(p, true)))
                    return;
                s_active.Remove(this);
                _action.ApplyBindingOverride(_index, control.layoutPath);
                _onComplete?.Invoke(this);
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_Action; // "Map/Action"
        [NonSerialized] private InputAction _action;

        public InputAction action => _action ??= m_Asset.FindAction(m_Action, true);

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.m_Asset = action.actionMap.asset;
            reference.m_Action = action.fullName;
            reference.name = action.fullName;
            reference._action = action;
            return reference;
        }
    }

    // Enables its actions while the component is enabled; `actions` is the asset itself, not a copy.
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (isActiveAndEnabled) m_Actions?.Disable();
                m_Actions = value;
                if (isActiveAndEnabled) m_Actions?.Enable();
            }
        }

        /// <summary>
        /// Enables every map in the asset, whereas Unity's PlayerInput enables only its default
        /// action map.
        /// </summary>
        private void OnEnable() => m_Actions?.Enable();
        private void OnDisable() => m_Actions?.Disable();
    }
}
