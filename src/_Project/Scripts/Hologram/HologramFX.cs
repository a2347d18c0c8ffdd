/*
 * Animates a UI panel through appear, steady and disappear phases by driving its CanvasGroup alpha
 * and vertical scale on unscaled time, so it keeps running while the game is paused. Play and Hide
 * only reset the phase and the timer t. Update advances t each frame and eases the progress. It
 * then multiplies alpha by a strobe during transitions, a per-instance Perlin flicker and, when
 * glitchTarget is set, a periodic horizontal jitter. When the hide phase ends the component
 * deactivates its own GameObject, which other scripts read as the panel being free or closed.
 */
using UnityEngine;

namespace _Project.Scripts.Hologram
{
    [RequireComponent(typeof(CanvasGroup))]
    public class HologramFX : MonoBehaviour
    {
        [Header("Появление")]
        [SerializeField] private float appearTime = 0.35f;
        [SerializeField] private float disappearTime = 0.2f;

        [Header("Мерцание")]
        [SerializeField, Range(0f, 1f)] private float flickerStrength = 0.12f;
        [SerializeField] private float flickerSpeed = 14f;

        [Header("Глитч (для строк списка оставь Glitch Target пустым)")]
        [SerializeField] private RectTransform glitchTarget;
        /// <summary>
        /// Random delay between automatic glitches, picked between x and y seconds.
        /// </summary>
        [SerializeField] private Vector2 glitchInterval = new(2.5f, 7f);
        [SerializeField] private float glitchDuration = 0.12f;
        [SerializeField] private float glitchShift = 6f;

        private CanvasGroup group;
        private RectTransform rect;
        private Vector2 glitchBasePos;

        private enum State { Showing, Visible, Hiding }

        private State state;
        private float t;
        /// <summary>
        /// Random Perlin row chosen on each enable so several panels flicker out of step.
        /// </summary>
        private float seed;
        private float nextGlitch;
        private float glitchEnd;
        /// <summary>
        /// Lets Update write the base position back one frame after a glitch ends, then stop
        /// touching the target.
        /// </summary>
        private bool wasGlitching;

        public bool IsHiding => state == State.Hiding;
        
        private void Awake()
        {
            group = GetComponent<CanvasGroup>();
            rect = (RectTransform)transform;
            if (glitchTarget != null)
            {
                glitchBasePos = glitchTarget.anchoredPosition;
            }
        }

        private void OnEnable()
        {
            seed = Random.value * 100f;
            // Re-enabling always restarts the appear animation; a caller can call Play again in
            // the same frame to add a delay before Update runs.
            Play();
            ScheduleGlitch();
        }

        private void OnDisable()
        {
            // Deactivation can come in the middle of a jitter, so the target is put back in place.
            if (glitchTarget != null)
            {
                glitchTarget.anchoredPosition = glitchBasePos;
            }
            wasGlitching = false;
        }

        /// <summary>
        /// A negative start time holds progress at zero for the delay: with delay 0.2 and
        /// appearTime 0.35 the panel stays invisible 0.2 s and is fully shown 0.55 s after the
        /// call.
        /// </summary>
        public void Play(float delay = 0f)
        {
            state = State.Showing;
            t = -delay;
        }

        public void Hide()
        {
            state = State.Hiding;
            t = 0f;
        }

        public void TriggerGlitch()
        {
            // Only extends the glitch window; it has a visible effect only when glitchTarget is
            // set, because Update checks the window inside that branch.
            glitchEnd = Time.unscaledTime + glitchDuration;
        }

        private void ScheduleGlitch()
        {
            nextGlitch = Time.unscaledTime + Random.Range(glitchInterval.x, glitchInterval.y);
        }

        private void Update()
        {
            var now = Time.unscaledTime;
            t += Time.unscaledDeltaTime;

            // Read before the phase switch below so the frame that finishes appearing still writes
            // full scale.
            var scaling = state != State.Visible;
            var p = 1f;

            if (state == State.Showing)
            {
                p = Mathf.Clamp01(t / appearTime);
                if (p >= 1f) 
                {
                    state = State.Visible;
                }
            }
            else if (state == State.Hiding)
            {
                p = 1f - Mathf.Clamp01(t / disappearTime);
                if (p <= 0f)
                {
                    // Deactivation ends the hide; returning skips writing alpha and scale on a
                    // disabled object.
                    gameObject.SetActive(false);
                    return;
                }
            }

            // Cubic ease-out: p = 0.5 gives 1 - 0.5³ = 0.875, so the panel grows fast and settles
            // slowly.
            var shown = 1f - Mathf.Pow(1f - p, 3f);

            if (scaling)
            {
                // Only height changes, starting at 2%, so the panel unfolds from a thin line.
                rect.localScale = new Vector3(1f, Mathf.Lerp(0.02f, 1f, shown), 1f);
            }

            // Fast blink during transitions only: the sine is below -0.4 for part of each cycle,
            // and those frames drop alpha to 40%.
            var strobe = p < 1f && Mathf.Sin(now * 90f) < -0.4f ? 0.4f : 1f;
            // Perlin noise is about 0..1, so with flickerStrength 0.12 alpha wanders between
            // roughly 0.88 and 1.
            var flicker = 1f - flickerStrength * Mathf.PerlinNoise(seed, now * flickerSpeed);

            var glitching = false;
            if (glitchTarget != null)
            {
                if (now >= nextGlitch)
                {
                    TriggerGlitch();
                    ScheduleGlitch();
                }

                glitching = now < glitchEnd;
                if (glitching || wasGlitching)
                {
                    // A new random offset each frame makes the jitter; when the window ends the
                    // offset is zero for one frame to restore the base position.
                    var offsetX = glitching ? Random.Range(-glitchShift, glitchShift) : 0f;
                    glitchTarget.anchoredPosition = glitchBasePos + new Vector2(offsetX, 0f);
                }
                wasGlitching = glitching;
            }

            // Glitch frames are also dimmed to 75%.
            group.alpha = shown * strobe * flicker * (glitching ? 0.75f : 1f);
        }
    }
}
