// Stand-in for Unity's native per-frame work (animators, audio sources, UI fades), hooked to the frame loop.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal interface ITicked
    {
        void Tick();
    }

    internal static class Ticks
    {
        private static readonly List<Component> Live = new();

        internal static void Add(Component c) => Live.Add(c);

#pragma warning disable CA2255 // the engine's own hook-up
        [ModuleInitializer]
        internal static void Init()
        {
            Engine.FrameStarted += Run;
            Engine.FrameStarted += UI.Graphic.TickFades;
            Engine.Resetting += () =>
            {
                Live.Clear();
                UI.Graphic.Fading.Clear();
                EventSystems.EventSystem.Systems.Clear();
                AudioListener.pause = false;
            };
        }
#pragma warning restore CA2255

        private static void Run()
        {
            foreach (var c in Live.ToArray())
            {
                if (c.destroyed) Live.Remove(c);
                else if (c.gameObject != null && !c.gameObject.isPrefab) ((ITicked)c).Tick();
            }
        }

        /// <summary>32-bit FNV-1a of the name: the stable hash behind Animator.StringToHash and Shader.PropertyToID.</summary>
        internal static int Fnv(string s)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var ch in s) h = (h ^ ch) * 16777619;
                return (int)h;
            }
        }
    }
}
