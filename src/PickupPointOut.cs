/*
 * Pickup zone of a pickup point. It stores each order the parent announces. When the rover inside
 * presses interact, it spawns one prefab per requested item type at the spawn point, a second
 * apart, and registers each instance on the order. It then hands the order to the rover, marks the
 * destination point, hides itself and raises OrderPickedUp.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PickupPointOut : MonoBehaviour
{
    [SerializeField] private ScriptableObjItemType _allPrefabs;
    [SerializeField] private InputActionReference _actionInteract;
    [Space]
    [SerializeField] private GameObject _spawnPoint;
    [SerializeField] private GameObject _hudInteract;

    private PickupPoint _pickupPoint;
    private OrderInfo _currentOrder;
    private bool _isInteracted = false;
    private bool _orderIsInside = false;
    /// <summary>
    /// Stops repeated presses from starting a second spawn for the same order; each new order
    /// resets it.
    /// </summary>
    private bool _isSpawned = false;

    private BoxCollider _areaOut;
    private MeshRenderer _meshRenderer;

    private RoverDeliverySystem _roverDeliverySystem;

    public event Action OrderPickedUp;

    public bool OrderIsInside => _orderIsInside;
    private void Awake()
    {
        _areaOut = GetComponent<BoxCollider>();
        _meshRenderer = GetComponent<MeshRenderer>();

        SetActive(false);

        // Must be a direct child of the PickupPoint and must subscribe before the first order is
        // announced, or that order is missed.
        _pickupPoint = transform.parent.GetComponent<PickupPoint>();

        _pickupPoint.GeneratedOrder += OnGeneratedOrder;
    }

    private void OnDestroy()
    {
        _pickupPoint.GeneratedOrder -= OnGeneratedOrder;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Without an order the prompt is not shown, even while the zone is visible.
        if (_currentOrder != null && !_isInteracted && other.TryGetComponent(out RoverDeliverySystem rover))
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
        if (_isInteracted && !_isSpawned && _actionInteract.action.ReadValue<float>() == 1)
        {
            _isSpawned = true;
            StartCoroutine(SpawnOrderItem());
        }
    }

    

    public void SetActive(bool value)
    {
        _areaOut.enabled = value;
        _meshRenderer.enabled = value;
    }

    public void OnGeneratedOrder(OrderInfo orderInfo)
    {
        Debug.Log($"Generate order. {orderInfo.StartPickupPoint} -> {orderInfo.TargetQuest}");
        foreach (var item in orderInfo.ItemsInOrder)
        {
            Debug.Log($"{item}");
        }
        Debug.Log($"Delivery time: {orderInfo.DeliveryTime}");

        _isSpawned = false;
        _orderIsInside = true;
        _currentOrder = orderInfo;
    }

    private IEnumerator SpawnOrderItem()
    {
        // Kept locally because OnTriggerExit may clear the field during the waits.
        var roverDeliverySystem = _roverDeliverySystem;

        foreach (var item in _currentOrder.ItemsTypeInOrder)
        {
            var currentItem = _allPrefabs.GetItem(item);

            // Awake on the new Item runs inside Instantiate, before Initialize copies the config's
            // type and price.
            var newItem = Instantiate(currentItem.Prefab, _spawnPoint.transform.position, Quaternion.identity);
            _currentOrder.AddItemInOrder(newItem);
            newItem.Initialize(currentItem.Type, currentItem.Price);


            yield return new WaitForSeconds(1);
        }

        ChangeHudActive(false);
        // From here the rover's timer runs, and the target's view shows its delivery marker.
        roverDeliverySystem.SetDeliveryOrder(_currentOrder);
        _currentOrder.TargetQuest.SetDeliveryTarget();
        // Clearing this lets PickupPoint show the drop-off zone instead on the rover's next entry.
        _orderIsInside = false;
        _isInteracted = false;
        _currentOrder = null;

        SetActive(false);
        OrderPickedUp?.Invoke();
    }

    private void ChangeHudActive(bool active)
    {
        if (_hudInteract != null)
        {
            _hudInteract.SetActive(active);
        }
    }
}
