// Stand-in for Unity's Animator: named states with clip lengths (given by the scene), cross-fades timed in scaled time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour, ITicked
    {
        [Serializable]
        private sealed class State
        {
            public string name;
            public float length;
            public int layer;
        }

        private sealed class Layer
        {
            public State current, next;
            public float time, nextTime, fade, fadeDuration;
        }

        private List<State> _states = new();
        [NonSerialized] private List<Layer> _layers;

        public Animator() => Ticks.Add(this);

        /// <summary>For scene builders (the controller asset's part): a state and its clip length; a layer's first state is its default.</summary>
        public void AddState(string name, float length, int layer = 0) => _states.Add(new State { name = name, length = length, layer = layer });

        public static int StringToHash(string name) => Ticks.Fnv(name);

        /// <summary>
        /// Layers other than 0 are named "Layer n" in full paths here; Unity uses the name each
        /// layer has in the controller.
        /// </summary>
        private static string FullPath(State s) => (s.layer == 0 ? "Base Layer" : "Layer " + s.layer) + "." + s.name;

        private State Find(int layer, int hash) => _states.Find(s =>
            (layer < 0 || s.layer == layer) && (StringToHash(s.name) == hash || StringToHash(FullPath(s)) == hash));

        private Layer LayerAt(int index)
        {
            _layers ??= new List<Layer>();
            while (_layers.Count <= index) _layers.Add(new Layer { current = _states.Find(s => s.layer == _layers.Count) });
            return _layers[index];
        }

        public bool HasState(int layerIndex, int stateID) => Find(layerIndex, stateID) != null;

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) =>
            CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset);

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            var state = Find(layer, stateHashName);
            if (state == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            var l = LayerAt(state.layer);
            l.next = state;
            l.nextTime = fixedTimeOffset;
            l.fade = 0f;
            l.fadeDuration = fixedTransitionDuration;
        }

        public bool IsInTransition(int layerIndex) => LayerAt(layerIndex).next != null;

        /// <summary>During a transition this is still the state being left, as in Unity.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            return l.current == null ? default : new AnimatorStateInfo(StringToHash(l.current.name), StringToHash(FullPath(l.current)), l.current.length, l.time);
        }

        internal string CurrentStateName(int layerIndex) => LayerAt(layerIndex).current?.name;

        void ITicked.Tick()
        {
            if (!isActiveAndEnabled) return;
            foreach (var s in _states) LayerAt(s.layer);
            if (_layers == null) return;
            float dt = Time.deltaTime;
            foreach (var l in _layers)
            {
                l.time += dt;
                if (l.next == null) continue;
                l.nextTime += dt;
                l.fade += dt;
                if (l.fade < l.fadeDuration) continue;
                l.current = l.next;
                l.time = l.nextTime;
                l.next = null;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly float _time;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float length, float time)
        {
            this.shortNameHash = shortNameHash;
            this.fullPathHash = fullPathHash;
            this.length = length;
            _time = time;
        }

        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public float length { get; }

        /// <summary>Whole loops plus the fraction of the current one; keeps growing past 1.</summary>
        public float normalizedTime => length > 0f ? _time / length : 1f;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }
}
