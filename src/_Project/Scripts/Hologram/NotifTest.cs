/*
 * Test component that checks the keyboard every frame and pushes sample notifications to the
 * NotificationHUD singleton: N sends a short order line, M a longer paragraph.
 */
using UnityEngine;
using UnityEngine.InputSystem;


namespace _Project.Scripts.Hologram
{
    public class NotifTest : MonoBehaviour
    {
        /// <summary>
        /// Joined from three sentences, so M pushes a much longer body than N.
        /// </summary>
        private const string LongText =
            "Слушай внимательно. Заказ срочный: груз нужно забрать со склада на окраине и доставить " +
            "в центр до полуночи. Дорога ночью пустая, но на мосту ремонт, так что поедешь в объезд. " +
            "Клиент платит вдвое больше, если успеешь вовремя, так что не задерживайся и не болтай по пути.";

        private void Update()
        {
            var kb = Keyboard.current;
            // Skips the frame if no keyboard is present or the HUD singleton is missing.
            if (kb == null || NotificationHUD.Instance == null) return;

            // Fires once per press, not every frame while held.
            if (kb.nKey.wasPressedThisFrame)
                NotificationHUD.Instance.Push("Диспетчер", "Новый заказ: Москва, Тверь. 12 400 кр.");

            if (kb.mKey.wasPressedThisFrame)
                NotificationHUD.Instance.Push("Диспетчер", LongText);
        }
    }
}
