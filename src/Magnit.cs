/*
 * Pulls items inside a trigger volume toward the plane that passes through this object's position
 * at right angles to its up axis. Trigger enter and exit keep a list of tracked items without
 * duplicates. FixedUpdate gives each tracked item an acceleration that ignores its mass, scaled by
 * a curve of its distance from that plane. Destroyed items are skipped during the pass and removed
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Unity.Cinemachine;
using Unity.Cinemachine.TargetTracking;

public class Magnit : MonoBehaviour
{
    [SerializeField] private float _force;
    [SerializeField] private AnimationCurve _curve;
    private List<Item> _items = new();

    private bool _isNeedClear = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent(out Item item))
        {
            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent(out Item item))
        {
            if (_items.Contains(item))
            {
                _items.Remove(item);
            }
        }
    }

    private void FixedUpdate()
    {
        if(_items.Count == 0)
        {
            return;
        }

        Vector3 upVector = transform.up;

        foreach (var item in _items)
        {
            if(item == null)
            {
                _isNeedClear = true;
                continue;
            }

            var dotProduct = Vector3.Dot(item.transform.position - transform.position, upVector);
            var absDot = Mathf.Abs(dotProduct);
            var multiplier = _curve.Evaluate(absDot);
            // Example: an item 2 units above along up gives a dot of 2, so the curve is sampled at
            // 2 and the direction is -up, pulling it down toward the plane. An item below gets
            // +up.
            var directionVector = -Mathf.Sign(dotProduct) * upVector;

            item.Rigidbody.AddForce(_force * multiplier * directionVector, ForceMode.Acceleration);
        }

        if (_isNeedClear)
        {
            // Removal waits until after the foreach because changing the list while enumerating it
            // throws. Decrementing i re-checks the element that shifted into the removed slot.
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] == null)
                {
                    _items.RemoveAt(i--);
                }
            }
            _isNeedClear = false;
        }
    }
}
