/*
 * Coordinates one delivery location. It builds orders whose items and time come from quest assets
 * and whose destination DeliveryCenter picks, then announces them through GeneratedOrder to its
 * pickup zone and view. As the rover drives in, it shows the pickup or drop-off zone. A finished
 * drop-off reported by the child PickupPointIn is forwarded to DeliveryCenter for payment.
 * Initialize must run before GenerateOrder, since the target lookup goes through the center.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public class PickupPoint : MonoBehaviour
{
    [SerializeField] private ScriptableObjPickupPoint _pickupPointData;
    [Space]
    [SerializeField] private PickupPointOut _pickupPointOut;
    [SerializeField] private PickupPointIn _pickupPointIn;

    private DeliveryCenter _deliveryCenter;
    /// <summary>
    /// Whether the rover is inside this trigger, so an order created while it is parked can show
    /// the pickup zone at once.
    /// </summary>
    private bool _isRoverIn;

    public event Action<OrderInfo> GeneratedOrder;
    public event Action DeliveryTarget;

    private void Awake()
    {
        // The true argument also finds inactive children.
        _pickupPointOut = GetComponentInChildren<PickupPointOut>(true);
        _pickupPointIn = GetComponentInChildren<PickupPointIn>(true);
        
        _pickupPointIn.DeliveryComplete += OnDeliveryComplete;
    }

    private void OnDestroy()
    {
        _pickupPointIn.DeliveryComplete -= OnDeliveryComplete;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent(out RoverDeliverySystem rover))
        {
            _isRoverIn = true;
            // A waiting order takes priority: the pickup zone shows even when this point is also
            // the rover's destination.
            if (_pickupPointOut.OrderIsInside)
            {
                _pickupPointOut.SetActive(true);
                return;
            }

            if (rover.GetTarget() != null && rover.GetTarget() == this)
            {
                _pickupPointIn.SetActive(true);
                return;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Both zones are hidden, and the rover flag cleared, only while the pickup zone's
        // GameObject is active.
        if (_pickupPointOut.gameObject.activeSelf)
        {
            if (other.TryGetComponent(out RoverDeliverySystem rover))
            {
                _isRoverIn = false;
                if (_pickupPointOut.gameObject.activeSelf)
                {
                    _pickupPointOut.SetActive(false);
                }

                if (_pickupPointIn.gameObject.activeSelf)
                {
                    _pickupPointIn.SetActive(false);
                }
            }
        }
    }

    public void Initialize(DeliveryCenter deliveryCenter)
    {
        _deliveryCenter = deliveryCenter;
    }

    public void GenerateOrder()
    {
        float randomValue = UnityEngine.Random.value;
        OrderType orderType = OrderType.Easy;
        List<ScriptableObjQuestData> quests;
        // One roll picks the difficulty. With HardChance and MediumChance both 0.25, 0.75 and
        // above is hard, 0.5 up to 0.75 is medium and below that is easy. An empty list drops to
        // the next easier tier.
        if (randomValue >= 1f - _pickupPointData.HardChance && _pickupPointData.HardQuests.Count > 0)
        {
            orderType = OrderType.Hard;
            quests = _pickupPointData.HardQuests;
        }
        else if (randomValue >= 1f - _pickupPointData.HardChance - _pickupPointData.MediumChance && _pickupPointData.MediumQuests.Count > 0)
        {
            orderType = OrderType.Medium;
            quests = _pickupPointData.MediumQuests;
        }
        else if (_pickupPointData.EasyQuests.Count > 0)
        {
            quests = _pickupPointData.EasyQuests;
        }
        else
        {
            Debug.LogError("Quest not founded!");
            return;
        }

        var quest = quests[UnityEngine.Random.Range(0, quests.Count)];
        // Passing this position lets GetTarget step away from returning this point.
        var orderInfo = new OrderInfo(this, _deliveryCenter.GetTarget(orderType, transform.position), quest.DeliveryTimeInSeconds);

        foreach (var item in quest.ItemsInOrder)
        {
            orderInfo.AddItemInOrder(item);
        }

        GeneratedOrder?.Invoke(orderInfo);

        // OnTriggerEnter does not fire again for a rover already inside, so the zone is checked
        // here.
        CheckInsideArea();
    }

    public void GenerateOrder(ScriptableObjQuestData quest, PickupPoint target)
    {
        var orderInfo = new OrderInfo(this, target, quest.DeliveryTimeInSeconds);

        foreach (var item in quest.ItemsInOrder)
        {
            orderInfo.AddItemInOrder(item);
        }

        GeneratedOrder?.Invoke(orderInfo);
        CheckInsideArea();
    }

    public void SetDeliveryTarget()
    {
        DeliveryTarget?.Invoke();
    }

    private void OnDeliveryComplete(PostDeliveryInfo postDeliveryInfo)
    {
        _deliveryCenter.CalculateDeliveryReward(postDeliveryInfo);
    }

    private void CheckInsideArea()
    {
        if (_isRoverIn && _pickupPointOut.OrderIsInside)
        {
            _pickupPointOut.SetActive(true);
            return;
        }
    }
}
