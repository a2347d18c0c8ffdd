/*
 * Cross-fades the attached Animator into a named state on its base layer, and logs a warning and
 * does nothing when the name is blank or the layer has no such state.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Animator))]
public sealed class CarAnimationController : MonoBehaviour, IAnimationController
{
    private const int BaseLayerIndex = 0;

    [SerializeField] private Animator _animator;
    [SerializeField, Min(0f)] private float _transitionDuration = 0.1f;

    public void Animate(string stateName)
    {
        if (string.IsNullOrWhiteSpace(stateName))
        {
            Debug.LogWarning("Animation state name is empty.", this);
            return;
        }

        var stateHash = Animator.StringToHash(stateName);
        // This check runs first, so an unknown name is logged and ignored.
        if (!_animator.HasState(BaseLayerIndex, stateHash))
        {
            Debug.LogWarning($"Animation state '{stateName}' was not found.", this);
            return;
        }

        // The transition length is in seconds, not a fraction of the state's length.
        _animator.CrossFadeInFixedTime(stateHash, _transitionDuration, BaseLayerIndex);
    }

    private void Reset()
    {
        _animator = GetComponent<Animator>();
    }

    private void OnValidate()
    {
        if (_animator == null)
            _animator = GetComponent<Animator>();
    }
}
