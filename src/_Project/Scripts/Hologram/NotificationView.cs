/*
 * Fills one notification card, sizes it to its text and runs its lifetime: typewriter reveal, a
 * hold, then a hide through the attached HologramFX. Show starts a coroutine that types the
 * message, waits, and calls fx.Hide. Once the hide ends the GameObject is inactive and IsFree
 * reports the card as available to NotificationHUD's pool. ShowPersistent only sets text and
 * height, so such a card stays until something else hides it. Internal members let other code
 * restyle the card or replace its texts with its own content.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Hologram
{
    [RequireComponent(typeof(HologramFX), typeof(CanvasGroup))]
    public class NotificationView : MonoBehaviour
    {
        [SerializeField] private TMP_Text speakerText;
        [SerializeField] private TMP_Text messageText;

        [SerializeField] private float charsPerSecond = 45f;
        [SerializeField] private float minHold = 2.5f;
        [SerializeField] private float holdPerChar = 0.04f;
        [SerializeField] private float maxHold = 12f;
        [SerializeField] private float maxTypeTime = 4f;
        [SerializeField] private float minHeight = 88f;
        [Header("Высота по тексту")]
        [SerializeField] private RectTransform content;

        private HologramFX fx;
        private LayoutElement layoutElement;

        /// <summary>
        /// A card counts as free when it is inactive; HologramFX deactivates it when its hide
        /// finishes.
        /// </summary>
        public bool IsFree => !gameObject.activeSelf;

        /// <summary>
        /// Length of the raw message string, read by NotificationHUD to count long cards on screen.
        /// </summary>
        public int TextLength { get; private set; }

        internal TMP_Text TitleStyle => speakerText;

        internal TMP_Text BodyStyle => messageText;

        /// <summary>
        /// Disables the layout group and hides both texts, handing the content rect to the caller
        /// to fill.
        /// </summary>
        internal RectTransform UseCustomContent()
        {
            content.GetComponent<HorizontalLayoutGroup>().enabled = false;
            speakerText.gameObject.SetActive(false);
            messageText.gameObject.SetActive(false);
            return content;
        }
        
        /// <summary>
        /// Turns the card into a plain panel: HologramFX stops animating, the content image's color
        /// moves onto the Back image with no material, Overlay is hidden and Frame loses its
        /// material. Expects direct children named Back, Overlay and Frame.
        /// </summary>
        internal void UseStaticStyle()
        {
            fx.enabled = false;

            var materialImage = content.GetComponent<Image>();
            var background = transform.Find("Back").GetComponent<Image>();
            background.material = null;
            background.color = materialImage.color;
            materialImage.enabled = false;

            transform.Find("Overlay").gameObject.SetActive(false);
            transform.Find("Frame").GetComponent<Image>().material = null;
        }
        
        private void Awake()
        {
            fx = GetComponent<HologramFX>();
            layoutElement = GetComponent<LayoutElement>();
            // Puts the speaker line first so the layout places it above the message.
            speakerText.rectTransform.SetAsFirstSibling();
            // Cards ignore pointer input so they don't block clicks on the UI beneath.
            GetComponent<CanvasGroup>().blocksRaycasts = false; 
        }

        public void Show(Notification n)
        {
            speakerText.text = n.speaker;
            TextLength = n.text.Length;
            // Sizes the card for the full text before typing starts, so its height stays fixed
            // while characters appear.
            FitHeight(n.text);

            fx.TriggerGlitch();
            // A reused card may still be typing or holding a previous message; stopping restarts
            // its timeline.
            StopAllCoroutines();
            StartCoroutine(Run(n));
        }

        public void ShowPersistent(string title, string text)
        {
            speakerText.text = title;
            FitHeight(text);
        }

        private void FitHeight(string text)
        {
            messageText.text = text;
            // Every character must count while measuring, even if a typing run left some hidden.
            messageText.maxVisibleCharacters = int.MaxValue;

            var rt = (RectTransform)transform;
            // Width is fixed first so the text wraps at its final width before the preferred
            // height is measured.
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, layoutElement.preferredWidth);
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            // Never shorter than minHeight (88); the height goes to both the LayoutElement and the
            // rect so a parent layout and the card agree.
            var h = Mathf.Max(minHeight, LayoutUtility.GetPreferredHeight(content));
            layoutElement.minHeight = h;
            layoutElement.preferredHeight = h;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
            // Second rebuild lays the children out at the new height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }

        private IEnumerator Run(Notification n)
        {
            messageText.text = n.text;
            // Makes TextMeshPro parse the text now so characterCount is current; it counts
            // rendered characters, not rich-text tags.
            messageText.ForceMeshUpdate();
            var total = messageText.textInfo.characterCount;
            messageText.maxVisibleCharacters = 0;

            yield return new WaitForSecondsRealtime(0.25f);

            // Caps typing time at maxTypeTime: with 45 chars/s and 4 s, 300 characters type at 75
            // chars/s and finish in 4 s, while 90 characters keep 45 chars/s and take 2 s.
            var speed = Mathf.Max(charsPerSecond, total / Mathf.Max(0.1f, maxTypeTime));
            var shown = 0f;
            while (shown < total)
            {
                shown += Time.unscaledDeltaTime * speed;
                messageText.maxVisibleCharacters = Mathf.Min(total, Mathf.FloorToInt(shown));
                yield return null;
            }
            messageText.maxVisibleCharacters = total;

            // Auto hold is 0.04 s per character clamped to 2.5..12 s: 100 characters hold 4 s, 30
            // hold 2.5 s, 500 hold 12 s.
            var hold = n.holdTime > 0f
                ? n.holdTime
                : Mathf.Clamp(total * holdPerChar, minHold, maxHold);
            yield return new WaitForSecondsRealtime(hold);
            
            // The hide fade ends with deactivation, returning the card to the pool.
            fx.Hide();
        }
    }
}
