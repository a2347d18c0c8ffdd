// Stand-in for Unity's UnityEvents and EventSystem: listeners, selection, pointer handler interfaces.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners (AddListener) are not serialized, so Instantiate drops them as Unity does. Persistent ones
    /// (what a scene file holds) are a target object and a method name: kept by Instantiate and pointed at the copy.
    /// </summary>
    public abstract class UnityEventBase
    {
        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public string method;
        }

        private List<PersistentCall> _persistent = new();
        [NonSerialized] private protected readonly List<Delegate> calls = new();

        public void RemoveAllListeners() => calls.Clear();

        private protected void AddPersistent(Delegate call) =>
            _persistent.Add(new PersistentCall { target = (Object)call.Target, method = call.Method.Name });

        private protected void InvokePersistent(object[] args)
        {
            foreach (var call in _persistent.ToArray())
            {
                if (call.target == null) continue;
                var method = Array.Find(call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                    m => m.Name == call.method && m.GetParameters().Length == args.Length);
                try
                {
                    method.Invoke(call.target, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);

        /// <summary>For scene builders: wires a method of a scene object as the scene file would.</summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    /// <summary>Current is the first enabled one. The pointer is over UI only when the command runner says so.</summary>
    public class EventSystem : UIBehaviour
    {
        internal static readonly List<EventSystem> Systems = new();
        [NonSerialized] private GameObject _selected;
        [field: NonSerialized] internal bool pointerOverUI { get; set; }

        public static EventSystem current => Systems.Count > 0 ? Systems[0] : null;
        /// <summary>
        /// Unity also sends deselect and select events to the old and new objects; here the object
        /// is only stored.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => _selected = selected;
        /// <summary>
        /// The pointerId is ignored: Unity answers per pointer from its input module's last
        /// raycast, while one flag serves all pointers here.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId = -1) => pointerOverUI;

        private void OnEnable() => Systems.Add(this);
        private void OnDisable() => Systems.Remove(this);
    }
}
