/*
 * Fills two text fields from a cargo item: its name, and its count together with its weight.
 */
using TMPro;
using UnityEngine;

namespace _Project.Scripts.Hologram
{
    public class CargoItemView : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text amountText;

        public void Bind(CargoItem item)
        {
            nameText.text = item.name;
            // The weight uses format 0.#, so 12.34 shows as 12.3 and 12 shows as 12 with no
            // trailing decimal.
            amountText.text = $"×{item.count}  ·  {item.weightKg:0.#} кг";
        }
    }
}
