// Stand-in for Unity's uGUI graphics: canvases, canvas groups and graphics hold state; alpha fades run on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>Layout is not computed ahead of drawing here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> Fading = new();
        [NonSerialized] private float _alpha = 1f, _fadeFrom, _fadeTo, _fadeTime, _fadeDuration;
        [NonSerialized] private bool _fadeUnscaled;

        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The faded alpha (Unity keeps it on the CanvasRenderer), apart from color.a.</summary>
        internal float fadeAlpha => _alpha;

        /// <summary>Fades the alpha over duration seconds; at once when the duration is 0 or the object is inactive.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Fading.Remove(this);
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                _alpha = alpha;
                return;
            }
            _fadeFrom = _alpha;
            _fadeTo = alpha;
            _fadeTime = 0f;
            _fadeDuration = duration;
            _fadeUnscaled = ignoreTimeScale;
            Fading.Add(this);
        }

        /// <summary>What a player would see: active and enabled, under enabled canvases, not faded out (color, fade and canvas groups).</summary>
        internal bool IsShown()
        {
            if (!isActiveAndEnabled) return false;
            float a = color.a * _alpha;
            bool onCanvas = false, groups = true;
            for (var t = transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    if (!canvas.enabled) return false;
                    onCanvas = true;
                }
                var group = t.GetComponent<CanvasGroup>();
                if (groups && group != null && group.enabled)
                {
                    a *= group.alpha;
                    groups = !group.ignoreParentGroups;
                }
            }
            return onCanvas && a > 0.01f;
        }

        internal static void TickFades()
        {
            foreach (var g in Fading.ToArray())
            {
                // A fade runs as a coroutine on the graphic in Unity, so it stops with its object.
                if (g.destroyed || !g.gameObject.activeInHierarchy)
                {
                    Fading.Remove(g);
                    continue;
                }
                g._fadeTime += g._fadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(g._fadeTime / g._fadeDuration);
                g._alpha = Mathf.Lerp(g._fadeFrom, g._fadeTo, t);
                if (t >= 1f) Fading.Remove(g);
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }
}
