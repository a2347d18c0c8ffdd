/*
 * Defines the order and cargo data read by the hologram views, and a sample component that fills
 * an OrdersListView with thirty generated orders at Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.Hologram
{
    [System.Serializable]
    public class CargoItem
    {
        public string name;
        public int count;
        public float weightKg;
    }
    [System.Serializable]
    public class Order
    {
        public string id;
        public string title;
        /// <summary>
        /// When not null, shown in the list row instead of the origin.
        /// </summary>
        public string listTitle;
        public string description;
        public string fromCity;
        public string fromHouse;
        public string toCity;
        public string toHouse;
        public int price;
        public List<CargoItem> cargo = new();
        /// <summary>
        /// When not null, shown in the list row instead of the price.
        /// </summary>
        public string status;
        /// <summary>
        /// Only orders with this set get an accept button in OrderDetailsView.
        /// </summary>
        public bool canAccept;

        /// <summary>
        /// An empty house leaves just the city, with no trailing comma.
        /// </summary>
        public string OriginLabel => string.IsNullOrEmpty(fromHouse) ? fromCity : $"{fromCity}, {fromHouse}";
        public string DestinationLabel => string.IsNullOrEmpty(toHouse) ? toCity : $"{toCity}, {toHouse}";
    }
    public class OrdersDemo : MonoBehaviour
    {
        [SerializeField] private OrdersListView list;

        private void Start()
        {
            var orders = new List<Order>();
            // i runs 1..30: ids A-1001..A-1030 and prices from 8000 + 950 = 8950 up to 8000 +
            // 30·950 = 36500.
            for (var i = 1; i <= 30; i++)
            {
                orders.Add(new Order
                {
                    id = $"A-{1000 + i}",
                    title = $"Заказ №{1000 + i}",
                    description = "Груз хрупкий. Передать лично в руки, позвонить за 30 минут до прибытия.",
                    fromCity = "Москва",
                    fromHouse = $"д. {i * 3}",
                    toCity = "Казань",
                    toHouse = $"д. {i + 4}",
                    price = 8000 + i * 950,
                    cargo = new List<CargoItem>
                    {
                        new() { name = "Коробки", count = i, weightKg = i * 2.5f },
                        new() { name = "Паллеты", count = 1, weightKg = 120f }
                    }
                });
            }

            // No accept callback is passed, so these orders' details never show an accept button.
            list.Populate(orders);
        }
    }
}
