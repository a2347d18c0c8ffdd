/*
 * Queues short text notifications and shows them as pooled NotificationView cards in a container.
 * It limits how many cards are on screen at once, and how many of those are long. Push adds to a
 * bounded queue, and Update moves queued items onto cards while CanShow allows, reusing any card
 * whose GameObject is inactive. A card becomes free again when its HologramFX finishes hiding and
 * deactivates it. A separate objective card, kept outside the pool, shows a persistent title and
 * message that the visible-card limits do not count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.Hologram
{
    [System.Serializable]
    public class Notification
    {
        public string speaker;
        [TextArea]
        public string text;
        /// <summary>
        /// Zero or less lets NotificationView derive the hold time from the text length.
        /// </summary>
        public float holdTime;

        public Notification(string speaker, string text, Sprite portrait = null, float holdTime = 0f)
        {
            this.speaker = speaker;
            this.text = text;
            this.holdTime = holdTime;
        }
    }
    
    public class NotificationHUD : MonoBehaviour
    {
        [SerializeField] private NotificationView prefab;
        [SerializeField] private RectTransform container;
        [SerializeField] private int maxVisible = 3;
        [SerializeField] private int maxQueue = 20;

        [Header("Длинные сообщения")]
        [SerializeField] private int longThreshold = 120;
        [SerializeField] private int maxLongVisible = 1;

        /// <summary>
        /// Set by each Awake, so the most recently awakened HUD is the one reachable here.
        /// </summary>
        public static NotificationHUD Instance { get; private set; }

        private readonly List<NotificationView> pool = new();
        private readonly Queue<Notification> queue = new();

        private NotificationView objectiveView;
        private string objectiveTitle;
        private string objectiveMessage;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clears the static reference only if no other instance has replaced it.
            if (Instance == this)
            {
                Instance = null;
            }
        }
        
        public void Push(string speaker, string text, Sprite portrait = null, float holdTime = 0f)
        {
            Push(new Notification(speaker, text, portrait, holdTime));
        }

        public void Push(Notification n)
        {
            // Bounded queue: when maxQueue (20) items already wait, the oldest is dropped to make
            // room.
            if (queue.Count >= maxQueue)
            {
                queue.Dequeue();
            }

            queue.Enqueue(n);
        }

        public void ClearNotifications()
        {
            // Cards are deactivated at once without the hide animation, which frees them for the
            // pool; the objective card is not in the pool and stays.
            queue.Clear();
            foreach (var view in pool)
            {
                view.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Cards made here are not added to the pool, so Spawn never reuses them and the on-screen
        /// limits ignore them.
        /// </summary>
        internal NotificationView CreateCard(Transform parent) => Instantiate(prefab, parent);

        public void SetObjective(string title, string message)
        {
            // Repeated calls with the same text return early, so the card is not re-measured every
            // time.
            if (title == objectiveTitle && message == objectiveMessage) return;

            if (objectiveView == null)
            {
                objectiveView = CreateCard(container);
                // Keeps the objective card first in the container, ahead of notifications, which
                // Spawn moves to the end.
                objectiveView.transform.SetAsFirstSibling();
            }
            
            objectiveTitle = title;
            objectiveMessage = message;

            objectiveView.ShowPersistent(title, message);
        }

        private void Update()
        {
            // Strict FIFO: if the head is a long message waiting for a long slot, shorter messages
            // behind it wait too.
            while (queue.Count > 0 && CanShow(queue.Peek()))
            {
                Spawn(queue.Dequeue());
            }
        }

        private bool IsLong(int length) => length >= longThreshold;

        private bool CanShow(Notification n)
        {
            if (ActiveCount() >= maxVisible) 
            {
                return false;
            }

            // With threshold 120 and maxLongVisible 1, a 150-character message waits while another
            // long card is on screen.
            if (IsLong(n.text.Length) && ActiveLongCount() >= maxLongVisible)
            {
                return false;
            }

            return true;
        }

        private int ActiveLongCount()
        {
            var count = 0;
            foreach (var view in pool)
            {
                // A card that is still fading out counts until HologramFX deactivates it.
                if (!view.IsFree && IsLong(view.TextLength)) count++;
            }
            return count;
        }

        private int ActiveCount()
        {
            var count = 0;
            foreach (var view in pool)
            {
                if (!view.IsFree) count++;
            }
            return count;
        }

        private void Spawn(Notification n)
        {
            NotificationView view = null;
            foreach (var v in pool)
            {
                if (v.IsFree)
                {
                    view = v;
                    break;
                }
            }

            if (view == null)
            {
                // The new card is deactivated so it goes through the same SetActive(true) step as
                // a reused one, which restarts its HologramFX.
                view = Instantiate(prefab, container);
                view.gameObject.SetActive(false);
                pool.Add(view);
            }

            // Newest card goes to the end of the container.
            view.transform.SetAsLastSibling();
            // Activation runs HologramFX.OnEnable, which starts the appear animation before Show
            // fills in the text.
            view.gameObject.SetActive(true);
            view.Show(n);
        }
    }
}
