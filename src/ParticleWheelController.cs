/*
 * Starts and stops two optional particle systems from the state of the WheelCollider on the same
 * object. Smoke plays while the wheel is grounded, and stones play while it is grounded and
 * spinning at or above _minRpm. Flags remember what is playing, so Play and Stop are called only
 * when the state changes.
 */
using UnityEngine;

public class ParticleWheelController : MonoBehaviour
{
    [SerializeField] private ParticleSystem _stoneParticleSystem;
    [SerializeField] private ParticleSystem _smookParticleSystem;

    [SerializeField] private float _minRpm = 500f;

    private WheelCollider _wheelCollider;
    private ParticleSystem.MainModule _baseMainModule;

    private bool _isPlayingStoneParticle;
    private bool _isPlayingSmookeParticle;

    private void Awake()
    {
        _wheelCollider = GetComponent<WheelCollider>();
    }

    private void Update()
    {
        if (_smookParticleSystem != null)
        {
            if (!_isPlayingSmookeParticle && _wheelCollider.isGrounded)
            {
                _isPlayingSmookeParticle = true;
                _smookParticleSystem.Play();
            }
            else if (_isPlayingSmookeParticle && !_wheelCollider.isGrounded)
            {
                _isPlayingSmookeParticle = false;
                _smookParticleSystem.Stop();
            }
        }
        if (_stoneParticleSystem != null)
        {
            // rpm is signed, so a wheel spinning backward never reaches the threshold; for
            // example, -600 is below a _minRpm of 500.
            if (!_isPlayingStoneParticle && _wheelCollider.rpm >= _minRpm && _wheelCollider.isGrounded)
            {
                _isPlayingStoneParticle = true;
                _stoneParticleSystem.Play();
            }
            else if (_isPlayingStoneParticle)
            {
                // Failing either start condition stops the stones.
                if (_wheelCollider.rpm < _minRpm || !_wheelCollider.isGrounded)
                {
                    _isPlayingStoneParticle = false;
                    _stoneParticleSystem.Stop();
                }
            }
        }
    }
}
