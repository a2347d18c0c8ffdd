/*
 * Builds the scrolling order list and drives the status line above it. Populate clears the list,
 * optionally adds a quota notice and an end-shift button, then adds one row per order. Clicking a
 * row opens OrderDetailsView with the accept callback. InitializeDosimeter splits the dayStatus
 * line into a left day-and-balance half and a right radiation half. SetRadiationReading writes to
 * that right half only after the split exists, and only when the rounded reading or the level
 * changes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Hologram
{
    public class OrdersListView : MonoBehaviour
    {
        [SerializeField] private OrderRowView rowPrefab;
        [SerializeField] private RectTransform content;
        [SerializeField] private OrderDetailsView details;
        [SerializeField] private TMP_Text dayStatus;
        private TMP_Text _radiationLabel;
        private RadiationLevel _radiationLevel;
        /// <summary>
        /// Starting at -1 keeps the first non-negative reading from being treated as unchanged.
        /// </summary>
        private int _doseTenths = -1;

        internal void InitializeDosimeter()
        {
            if (dayStatus == null) return;

            // The clone keeps dayStatus's font and styling and sits under the same parent.
            _radiationLabel = Instantiate(dayStatus, dayStatus.transform.parent);
            _radiationLabel.name = "Radiation Level";
            _radiationLabel.alignment = TextAlignmentOptions.BaselineRight;
            // Radiation label takes the right half and day status the left, with 24 units of
            // margin at the outer edges and 12 at the middle.
            _radiationLabel.rectTransform.anchorMin = new Vector2(0.5f, 0f);
            _radiationLabel.rectTransform.offsetMin = new Vector2(12f, 0f);
            _radiationLabel.rectTransform.offsetMax = new Vector2(-24f, 0f);

            dayStatus.alignment = TextAlignmentOptions.BaselineLeft;
            dayStatus.rectTransform.anchorMax = new Vector2(0.5f, 1f);
            dayStatus.rectTransform.offsetMin = new Vector2(24f, 0f);
            dayStatus.rectTransform.offsetMax = new Vector2(-12f, 0f);
        }

        internal void SetRadiationReading(RadiationLevel level, float doseRate)
        {
            // Compares in tenths so tiny changes don't rebuild the string: 0.26 and 0.31 both
            // round to 3.
            var tenths = Mathf.RoundToInt(doseRate * 10f);
            if (_radiationLabel == null || (_radiationLevel == level && _doseTenths == tenths)) return;
            _radiationLevel = level;
            _doseTenths = tenths;

            // Any level not matched here falls to the default entry.
            var (name, color) = level switch
            {
                RadiationLevel.Low => ("НИЗКАЯ", new Color32(0xD3, 0xB8, 0x6F, 0xFF)),
                RadiationLevel.Medium => ("СРЕДНЯЯ", new Color32(0xD3, 0xB8, 0x6F, 0xFF)),
                RadiationLevel.High => ("ВЫСОКАЯ", new Color32(0xDA, 0x77, 0x6D, 0xFF)),
                _ => ("НОРМА", new Color32(0xE5, 0xE1, 0xD8, 0xFF))
            };

            _radiationLabel.color = color;
            // The decimal is built by hand with a comma separator: tenths 37 prints 3,7.
            _radiationLabel.text = $"РАДИАЦИЯ · {name} · {tenths / 10},{tenths % 10} мкЗв/ч";
        }

        internal void SetDayStatus(int day, int balance, int quota)
        {
            if (dayStatus == null) return;

            dayStatus.text = $"ДЕНЬ {day}   ·   БАЛАНС {balance}$ / {quota}$";
            // The parent row is shown the first time a status is set.
            dayStatus.transform.parent.gameObject.SetActive(true);
        }

        public void Populate(IReadOnlyList<Order> orders) => Populate(orders, null, null, null);

        public void Populate(IReadOnlyList<Order> orders, Action<Order> accept, Action endShift, string quotaNotice = null)
        {
            // The details panel closes at once, since its order may no longer be listed.
            details.ResetSelection();
            foreach (Transform t in content)
            {
                // Hidden before the deferred Destroy so old children don't linger in the layout
                // this frame.
                t.gameObject.SetActive(false);
                Destroy(t.gameObject);
            }

            if (quotaNotice != null && dayStatus != null)
            {
                // Clones the day status text to get its style, then places the copy in the list
                // ahead of the button and rows.
                var notice = Instantiate(dayStatus, content, false);
                notice.name = "Quota Notice";
                notice.text = quotaNotice;
                notice.fontSize = 30f;
                notice.alignment = TextAlignmentOptions.Center;
                notice.textWrappingMode = TextWrappingModes.Normal;
                notice.gameObject.AddComponent<LayoutElement>().preferredHeight = 80f;
            }
            if (endShift != null)
            {
                // Added after the notice and before the order rows.
                var button = details.CreateActionButton(content, "Завершить смену", 56f, 32f);
                button.onClick.AddListener(() =>
                {
                    SoundManager.PlayMenuClick();
                    endShift();
                });
            }
            
            for (var i = 0; i < orders.Count; i++)
            {
                var row = Instantiate(rowPrefab, content);
                // Each row opens details for its own order and passes the accept callback on.
                row.Bind(orders[i], order => details.Show(order, accept));
                if (row.TryGetComponent<HologramFX>(out var fx))
                {
                    // Staggers appearance by 0.04 s per row, so the tenth row (i = 9) starts 0.36
                    // s after the first. Called right after Instantiate, it replaces the Play from
                    // OnEnable before the row's first Update.
                    fx.Play(i * 0.04f);
                }
            }
        }
    }
}
