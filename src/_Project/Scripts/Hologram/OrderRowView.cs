/*
 * Displays one order as a clickable list row with hover highlighting and forwards clicks to the
 * callback given at Bind.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _Project.Scripts.Hologram
{
    public class OrderRowView : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private TMP_Text fromText;
        [SerializeField] private TMP_Text toText;
        [SerializeField] private TMP_Text priceText;
        [SerializeField] private Graphic highlight;
        [SerializeField] private Graphic frame;

        private Order order;
        private Action<Order> onClick;
        
        private void Awake()
        {
            // Zero duration sets the starting alphas at once: highlight hidden, frame dimmed to
            // 35%.
            highlight.CrossFadeAlpha(0f, 0f, true);
            frame.CrossFadeAlpha(0.35f, 0f, true);
        }

        public void Bind(Order o, Action<Order> clicked)
        {
            order = o;
            onClick = clicked;
            // A list title, when set, replaces the origin; a status, when set, replaces the price.
            fromText.text = o.listTitle ?? o.OriginLabel;
            toText.text = o.DestinationLabel;
            priceText.text = o.status ?? $"{o.price:N0}$";
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // These fades ignore time scale, so hovering works while the game is paused.
            highlight.CrossFadeAlpha(1f, 0.1f, true);
            frame.CrossFadeAlpha(1f, 0.1f, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            highlight.CrossFadeAlpha(0f, 0.15f, true);
            frame.CrossFadeAlpha(0.35f, 0.15f, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Rows bound without a callback ignore clicks and play no sound.
            if (onClick == null) return;

            SoundManager.PlayMenuClick();
            onClick(order);
        }
    }
}
