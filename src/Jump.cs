/*
 * Pushes the rigidbody with a jump force when the bound input action reads non-zero and the
 * cooldown has run out. The push runs along the negated forward axes of two pivot objects. An
 * optional save box is shown at each jump and hidden once its timer reaches zero. Both timers
 * count down in FixedUpdate, so they are measured in physics time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Jump : MonoBehaviour
{
    [SerializeField] private bool _isOnGizmo = true;

    [Space]
    [SerializeField] private ForceMode _forceMode;
    [SerializeField] private float _forceUp = 1000f;
    [SerializeField] private float _forceDown = 1000f;
    [SerializeField] private float _cooldown = 2f;

    [Space]
    [SerializeField] private GameObject _pivotForceUp;
    [SerializeField] private GameObject _pivotForceDown;
    [SerializeField] private InputActionReference _actionJumpRover;

    [Space]
    [SerializeField] private bool _isUseSaveBox;
    [SerializeField] private GameObject _saveBox;
    [SerializeField] private float _saveTime = 4f;

    private Rigidbody _rb;

    private float _time;
    private float _timeToEndSave;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        if (_time > 0)
        {
            _time -= Time.fixedDeltaTime;
        }

        if (_isUseSaveBox && _timeToEndSave > 0)
        {
            _timeToEndSave -= Time.fixedDeltaTime;
        }

        float value = _actionJumpRover.action.ReadValue<float>();
        // Holding the input jumps again once per cooldown; for example, with _cooldown 2 a held
        // button jumps every 2 seconds.
        if (_time <= 0 && value != 0f)
        {
            _time = _cooldown;
            TakeJump();
            if (_isUseSaveBox)
            {
                _saveBox.SetActive(true);
                _timeToEndSave = _saveTime;
            }
        }

        // This runs every step, so the box stays off whenever its timer is at or below zero.
        if (_isUseSaveBox && _timeToEndSave <= 0f)
            _saveBox.SetActive(false);
    }

    private void TakeJump()
    {
        // Each force points opposite its pivot's forward axis.
        _rb.AddForce(_forceUp * -_pivotForceUp.transform.forward, _forceMode);
        _rb.AddForce(_forceDown * -_pivotForceDown.transform.forward, _forceMode);
    }

    private void OnDrawGizmos()
    {
        if (_isOnGizmo && _pivotForceUp != null && _pivotForceDown != null)
        {
            Debug.DrawLine(_pivotForceUp.transform.position, _pivotForceUp.transform.position + _pivotForceUp.transform.forward * 2f);
            Debug.DrawLine(_pivotForceDown.transform.position, _pivotForceDown.transform.position + _pivotForceDown.transform.forward * 2f);
        }
    }
}
