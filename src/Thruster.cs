/*
 * Runs a hold-to-thrust booster with an energy pool. Each physics step with the input held and at
 * least _deltaDown energy pushes the rigidbody along the negated forward axes of two pivots and
 * drains energy; otherwise energy refills by _deltaUp up to _maxValue. With the full cooldown
 * option, emptying the pool locks thrust until it is full again. Update plays start, loop and end
 * engine sounds from that state, and FixedUpdate writes the pool level to a material property.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Thruster : MonoBehaviour
{
    [SerializeField] private float _maxValue = 100f;
    [SerializeField] private float _deltaDown = 5f;
    [SerializeField] private float _deltaUp = 3.5f;
    [SerializeField] private bool _isFullCdSystem = true;

    [Space]
    [SerializeField] private float _forceUp = 1000f;
    [SerializeField] private float _forceDown = 1000f;

    [Space]
    [SerializeField] private GameObject _pivotForceUp;
    [SerializeField] private GameObject _pivotForceDown;

    [Space]
    [SerializeField] private InputActionReference _actionJumpRover;
    [SerializeField] private Renderer _energyRenderer;

    [Space]
    [SerializeField] private AudioClip _engineStart;
    [SerializeField] private AudioClip _engineLoop;
    [SerializeField] private AudioClip _engineEnd;

    private Rigidbody _rb;
    private AudioSource _engineAudio;
    private bool _engineRunning;

    /// <summary>
    /// Negative infinity keeps the recent-thrust test in Update false until the first thrust.
    /// </summary>
    private float _lastThrustTime = float.NegativeInfinity;

    private bool _isFullCd;
    private float _currentValue;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _currentValue = _maxValue;

        if (_engineStart != null && _engineLoop != null && _engineEnd != null)
        {
            _engineAudio = gameObject.AddComponent<AudioSource>();
            _engineAudio.playOnAwake = false;
        }
    }

    private void Start()
    {
        if (_engineAudio != null)
            _engineAudio.outputAudioMixerGroup = SoundManager.EffectsGroup;
    }

    private void Update()
    {
        if (_engineAudio == null || AudioListener.pause)
            return;

        // Counts as thrusting only if FixedUpdate pushed within the last three physics steps, so
        // the sound stops when energy is too low, even while the input is held.
        var thrusting = !_isFullCd &&
                        _actionJumpRover.action.ReadValue<float>() != 0 &&
                        Time.time - _lastThrustTime <= 3f * Time.fixedDeltaTime;
        // With no change of state, nothing restarts, except that once the start clip finishes, the
        // looping clip takes over.
        if (_engineRunning == thrusting)
        {
            if (thrusting && !_engineAudio.loop && !_engineAudio.isPlaying)
                PlayEngineClip(_engineLoop, true);

            return;
        }

        _engineRunning = thrusting;
        PlayEngineClip(thrusting ? _engineStart : _engineEnd, false);
    }

    private void PlayEngineClip(AudioClip clip, bool loop)
    {
        _engineAudio.Stop();
        _engineAudio.clip = clip;
        _engineAudio.loop = loop;
        _engineAudio.Play();
    }

    private void OnDisable()
    {
        _engineRunning = false;
        _lastThrustTime = float.NegativeInfinity;
        if (_engineAudio != null)
            _engineAudio.Stop();
    }

    private void FixedUpdate()
    {
        // Energy drains once per physics step; for example, with 100 energy and _deltaDown at 5,
        // thrust lasts 20 steps.
        if (_actionJumpRover.action.ReadValue<float>() != 0 && !_isFullCd && _currentValue >= _deltaDown)
        {
            ForceUp();
            _lastThrustTime = Time.fixedTime;
            _currentValue -= _deltaDown;

            if (_currentValue <= 0f)
            {
                _currentValue = 0f;
                if (_isFullCdSystem)
                    _isFullCd = true;
            }
        }
        else
        {
            // Refill also runs while the input is held but thrust is blocked, for example during
            // the lock or when energy is too low.
            _currentValue += _deltaUp;

            if (_currentValue >= _maxValue)
            {
                _currentValue = _maxValue;
                if (_isFullCdSystem)
                    _isFullCd = false;
            }
        }

        UpdateMaterial();
    }

    private void ForceUp()
    {
        _rb.AddForce(_forceUp * -_pivotForceUp.transform.forward, ForceMode.Force);
        _rb.AddForce(_forceDown * -_pivotForceDown.transform.forward, ForceMode.Force);
    }

    private void UpdateMaterial()
    {
        if (_energyRenderer != null)
            _energyRenderer.material.SetFloat("_FillAmount", _currentValue / 200f);
    }
}
