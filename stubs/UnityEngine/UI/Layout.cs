// Stand-in for Unity's uGUI layout: held settings, and preferred heights estimated from text lines.
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out ahead of time here: preferred sizes are computed when asked.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        /// <summary>
        /// An enabled LayoutElement's preferred (or min) height wins; else a text's lines; else a layout group's
        /// active children (stacked for a vertical group, the tallest for a horizontal one) plus padding; else 0.
        /// </summary>
        public static float GetPreferredHeight(RectTransform rect)
        {
            var element = rect.GetComponent<LayoutElement>();
            if (element != null && element.enabled && (element.preferredHeight >= 0f || element.minHeight >= 0f))
                return Mathf.Max(element.preferredHeight, element.minHeight);
            var text = rect.GetComponent<TMP_Text>();
            if (text != null && text.enabled) return text.preferredHeight;
            var group = rect.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (group == null || !group.enabled) return 0f;
            float total = 0f;
            int count = 0;
            foreach (Transform child in rect)
            {
                var le = child.GetComponent<LayoutElement>();
                if (!child.gameObject.activeInHierarchy || child is not RectTransform r || le != null && le.enabled && le.ignoreLayout) continue;
                float h = GetPreferredHeight(r);
                total = group is VerticalLayoutGroup ? total + h : Mathf.Max(total, h);
                count++;
            }
            if (group is VerticalLayoutGroup && count > 1) total += group.spacing * (count - 1);
            return total + group.padding.vertical;
        }
    }
}
