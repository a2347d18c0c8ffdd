/*
 * Shows one order's details in a hologram panel. The panel holds the title, route, price, a list
 * of cargo rows, a typed-out description and, when the order can be accepted, a runtime-built
 * accept button. Show reopens or refreshes the panel and binds the given accept callback only if
 * the order's canAccept is set. Hide fades out through HologramFX, which deactivates the panel at
 * the end, while ResetSelection closes it at once. CreateActionButton is shared with
 * OrdersListView so its buttons match this style.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Hologram
{
    public class OrderDetailsView : MonoBehaviour
    {
        [SerializeField] private HologramFX fx;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text routeText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private TMP_Text priceText;
        [SerializeField] private Transform cargoContainer;
        [SerializeField] private CargoItemView cargoItemPrefab;
        [SerializeField] private ScrollRect bodyScroll;
        [SerializeField] private Image actionAccent;
        [SerializeField] private Sprite actionFrame;

        /// <summary>
        /// Current description typing coroutine, kept so a new order or a reset can stop it.
        /// </summary>
        private Coroutine typing;
        /// <summary>
        /// Built on first need and reused across orders.
        /// </summary>
        private Button acceptButton;

        /// <summary>
        /// Passes no accept callback, so no accept button is shown.
        /// </summary>
        public void Show(Order o) => Show(o, null);

        public void Show(Order o, Action<Order> accept)
        {
            var wasActive = gameObject.activeSelf;
            gameObject.SetActive(true);
            // A closed or fading panel replays its appear animation; an already open one just
            // glitches to mark the change of order.
            if (!wasActive || fx.IsHiding)
            {
                fx.Play();
            }
            else
            {
                fx.TriggerGlitch();
            }
            
            titleText.text = o.title;
            // Rich-text color tags tint the from and to labels.
            routeText.text = $"<color=#A8531A>ОТКУДА</color>  {o.OriginLabel}\n<color=#A8531A>КУДА</color>  {o.DestinationLabel}";
            // N0 groups thousands with no decimals in the current culture: 12500 becomes 12,500
            // where commas group digits.
            priceText.text = $"{o.price:N0}$";

            BindAccept(o, o.canAccept ? accept : null);
            
            foreach (Transform t in cargoContainer)
            {
                // Destroy is deferred to the end of the frame, so old rows are hidden first to
                // keep them from showing or taking layout space beside the new ones.
                t.gameObject.SetActive(false);
                Destroy(t.gameObject);
            }
            foreach (var item in o.cargo)
            {
                Instantiate(cargoItemPrefab, cargoContainer).Bind(item);
            }

            // Stops the previous order's typing first so two coroutines don't write the same
            // label.
            if (typing != null) StopCoroutine(typing);
            typing = StartCoroutine(TypeText(descriptionText, o.description));
            
            // Updating canvases first gives the scroll rect the new content size before it jumps
            // to the top (1 is top).
            Canvas.ForceUpdateCanvases();
            bodyScroll.verticalNormalizedPosition = 1f;
        }

        public void Hide()
        {
            SoundManager.PlayMenuClick();
            fx.Hide();
        }

        /// <summary>
        /// Closes the panel immediately without a fade; OrdersListView calls this when rebuilding
        /// the list.
        /// </summary>
        public void ResetSelection()
        {
            if (typing != null)
            {
                StopCoroutine(typing);
            }
            typing = null;
            gameObject.SetActive(false);
        }

        private void BindAccept(Order order, Action<Order> callback)
        {
            if (callback == null)
            {
                // Hides rather than destroys the button so the next acceptable order can reuse it.
                if (acceptButton != null) acceptButton.gameObject.SetActive(false);
                return;
            }
            if (acceptButton == null)
            {
                // Placed under the scroll view's parent, so the button sits beside the scrolled
                // body instead of scrolling with it.
                acceptButton = CreateActionButton(bodyScroll.transform.parent, "Принять заказ", 80f, 40f);
                acceptButton.GetComponent<LayoutElement>().flexibleWidth = 1f;
            }
            acceptButton.gameObject.SetActive(true);
            // Drops the listener bound for a previous order so one click runs only the current
            // callback, once.
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(() =>
            {
                SoundManager.PlayMenuClick();
                callback(order);
            });
        }
        
        /// <summary>
        /// Builds a button whose look comes from actionAccent's color and material, the actionFrame
        /// sprite and titleText's font, so runtime buttons match the authored panel; height becomes
        /// the preferred layout height and fontSize the label size.
        /// </summary>
        internal Button CreateActionButton(Transform parent, string label, float height = 56f, float fontSize = 32f)
        {
            var go = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
            // Takes the parent's layer so layer-based culling treats it like its parent.
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            var image = go.GetComponent<Image>();
            image.color = actionAccent.color;
            image.material = actionAccent.material;
            image.sprite = actionFrame;
            image.type = Image.Type.Sliced;
            // A sliced sprite with no center draws only the frame outline.
            image.fillCenter = false;
            go.GetComponent<LayoutElement>().preferredHeight = height;

            var labelGO = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            labelGO.layer = go.layer;
            var text = labelGO.GetComponent<TextMeshProUGUI>();
            text.transform.SetParent(go.transform, false);
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            // Stretches the label over the whole button.
            text.rectTransform.offsetMin = text.rectTransform.offsetMax = Vector2.zero;
            text.font = titleText.font;
            text.fontSharedMaterial = titleText.fontSharedMaterial;
            text.color = titleText.color;
            text.fontSize = fontSize;
            text.alignment = TextAlignmentOptions.Center;
            // Lets clicks reach the button's image, which is its target graphic.
            text.raycastTarget = false;
            text.text = label;

            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            return button;
        }

        /// <summary>
        /// Reveals text at 90 chars/s by default, so 180 characters take 2 s. The cast truncates,
        /// so a character appears only once its full time has passed. Text with no characters ends
        /// at once.
        /// </summary>
        private IEnumerator TypeText(TMP_Text label, string text, float charsPerSecond = 90f)
        {
            label.text = text;
            label.maxVisibleCharacters = 0;
            label.ForceMeshUpdate();
            var total = label.textInfo.characterCount;
            var elapsed = 0f;
            while (label.maxVisibleCharacters < total)
            {
                elapsed += Time.unscaledDeltaTime;
                label.maxVisibleCharacters = Mathf.Min(total, (int)(elapsed * charsPerSecond));
                yield return null;
            }
        }
    }
}
