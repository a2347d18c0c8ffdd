/*
 * Drop-off zone of a pickup point, hidden until its parent enables it for the rover's destination.
 * While the rover is inside it shows a prompt, and an interact press checks the rover's trailer.
 * Items in a sphere around the trailer that belong to the order are grouped by type, then matched
 * one per requested type over a short timed sequence. The result, with the rover's elapsed time,
 * goes out through DeliveryComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PickupPointIn : MonoBehaviour
{
    [SerializeField] private InputActionReference _actionInteract;
    [Space]
    [SerializeField] private GameObject _hudInteract;
    /// <summary>
    /// Pause in seconds after each matched item.
    /// </summary>
    [SerializeField] private float _timeout = 0.3f;

    private BoxCollider _areaIn;
    private MeshRenderer _meshRenderer;

    private RoverDeliverySystem _roverDeliverySystem;

    private bool _isInteracted;

    public event Action<PostDeliveryInfo> DeliveryComplete;
    private void Awake()
    {
        _areaIn = GetComponent<BoxCollider>();
        _meshRenderer = GetComponent<MeshRenderer>();

        SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!_isInteracted && other.TryGetComponent(out RoverDeliverySystem rover))
        {
            _roverDeliverySystem = rover;
            _isInteracted = true;

            ChangeHudActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (_isInteracted && other.TryGetComponent(out RoverDeliverySystem rover))
        {
            _roverDeliverySystem = null;
            _isInteracted = false;

            ChangeHudActive(false);
        }
    }

    private void Update()
    {
        if (_isInteracted && _roverDeliverySystem != null && _actionInteract.action.ReadValue<float>() == 1)
        {
            // The flag is cleared first so one press closes the delivery only once.
            _isInteracted = false;
            CloseDelivery();
            SetActive(false);
        }
    }

    public void SetActive(bool value)
    {
        _areaIn.enabled = value;
        _meshRenderer.enabled = value;
    }

    private void CloseDelivery()
    {
        // Expects the rover to carry an order; the parent enables this zone only when the rover's
        // target is this point.
        var currentDelivery = _roverDeliverySystem.GetDeliveryOrder();

        var usedItems = new List<Item>();
        var itemsInTrailer = new Dictionary<ItemType, List<Item>>();
        foreach (var col in Physics.OverlapSphere(_roverDeliverySystem.GetPositionTrailer, _roverDeliverySystem.GetRadiusCheck))
        {
            // Only instances spawned for this order count, each once even if it has several
            // colliders in the sphere.
            if (col.TryGetComponent(out Item item) && !usedItems.Contains(item) && currentDelivery.ItemsInOrder.Contains(item))
            {
                usedItems.Add(item);
                if (itemsInTrailer.ContainsKey(item.Type))
                {
                    itemsInTrailer[item.Type].Add(item);
                    continue;
                }

                itemsInTrailer[item.Type] = new() { item };
            }
        }

        StartCoroutine(CheckAllItem(currentDelivery, itemsInTrailer));
    }

    private void ChangeHudActive(bool active)
    {
        if (_hudInteract != null)
        {
            _hudInteract.SetActive(active);
        }
    }

    private IEnumerator CheckAllItem(OrderInfo currentDelivery, Dictionary<ItemType, List<Item>> deliveredItem)
    {
        // Kept locally because OnTriggerExit may clear the field while the coroutine waits.
        var roverDeliverySystem = _roverDeliverySystem;
        var undeliveredItems = new List<ItemType>();
        var correctDeliveredItem = new List<Item>();

        foreach (var item in currentDelivery.ItemsTypeInOrder)
        {
            if (deliveredItem.ContainsKey(item))
            {
                Debug.Log($"found: {item}");
                var itemList = deliveredItem[item];
                // Each requested type consumes one item: for an order of A, A, B with two A in the
                // trailer, both A are delivered and B is undelivered.
                var currItem = itemList[itemList.Count - 1];
                correctDeliveredItem.Add(currItem);
                itemList.RemoveAt(itemList.Count - 1);
                if (itemList.Count == 0)
                {
                    deliveredItem.Remove(item);
                }

                // Matched items are only hidden; DeliveryCenter destroys them after payment.
                currItem.gameObject.SetActive(false);

                yield return new WaitForSeconds(_timeout);
                continue;
            }

            Debug.Log($"not found: {item}");
            undeliveredItems.Add(item);
        }

        // Elapsed time is read before CloseDeliveryOrder resets it.
        var postDelivery = new PostDeliveryInfo(currentDelivery, correctDeliveredItem, undeliveredItems, roverDeliverySystem.GetTimeDelivery);

        ChangeHudActive(false);
        roverDeliverySystem.CloseDeliveryOrder();

        DeliveryComplete?.Invoke(postDelivery);
    }
}
