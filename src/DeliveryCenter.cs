/*
 * Hands out delivery orders across pickup points and settles them. A generate press, throttled by
 * a cooldown and by a gate that reopens only when a delivery completes or a new day starts, either
 * starts a random order at a free point or plays the next scripted queue entry. Pickup points call
 * GetTarget to choose a destination by difficulty. When a drop-off ends they call
 * CalculateDeliveryReward, which frees the start point, destroys the order's items, reopens the
 * gate and records the payment with DataCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class DeliveryCenter : MonoBehaviour
{
    [SerializeField] private bool _isDebugPointup;
    [Space]
    [Range(0,1)]
    [SerializeField] private float _hardCount;
    [Range(0,1)]
    [SerializeField] private float _mediumCount;
    [Space]
    [SerializeField] private InputActionReference _actionGenerate;
    [SerializeField] private Home _home;
    [Space]
    [Header("Order queue")]
    [SerializeField] private bool _isUseOrderQueue;
    [Space]
    [SerializeField] private List<PickupPoint> _allPickupPoint = new();
    [SerializeField] private List<OrderQueue> _orderQueue = new();
    private DataCenter _dataCenter;
    /// <summary>
    /// Points without an active order; GenerateOrder draws only from these.
    /// </summary>
    private List<PickupPoint> _freePickupPoint = new();
    private List<PickupPoint> _orderInProgressPickupPoint = new();
    private int _currentIndexQueue;
    /// <summary>
    /// Closed by each accepted press; reopening it also advances _currentIndexQueue.
    /// </summary>
    private bool _inUnlockQueue = true;
    private float _time;
    private float _cd = 2;

    private void OnDestroy()
    {
        _dataCenter.NextDayStarted -= OnNextDayStarted;
    }

    private void Awake()
    {
        foreach (var item in _allPickupPoint)
        {
            item.Initialize(this);
            _freePickupPoint.Add(item);
        }

        _dataCenter = GetComponent<DataCenter>();
        _dataCenter.NextDayStarted += OnNextDayStarted;
    }

    void Update()
    {
        // The action must read exactly 1, and _time keeps counting down below zero between
        // presses.
        if (_time <= 0 && _inUnlockQueue && _actionGenerate.action.ReadValue<float>() == 1)
        {
            _time = _cd;
            _inUnlockQueue = false;
            if (!_isUseOrderQueue)
            {
                GenerateOrder();
            }
            else
            {
                CreateDeliveryOrder();
            }
        }
        _time -= Time.deltaTime;
    }

    public void GenerateOrder()
    {
        var index = UnityEngine.Random.Range(0, _freePickupPoint.Count);
        _freePickupPoint[index].GenerateOrder();
        _orderInProgressPickupPoint.Add(_freePickupPoint[index]);
        _freePickupPoint.RemoveAt(index);
    }

    public PickupPoint GetTarget(OrderType orderType, Vector3 position)
    {
        // Nearest first; squared distance gives the same order without a square root.
        var sortedByDistance = _allPickupPoint
            .OrderBy(p => Vector3.SqrMagnitude(p.transform.position - position))
            .ToList();

        if (_isDebugPointup)
        {
            Debug.Log($"Dificalty: {orderType}");
            foreach (var item in sortedByDistance)
            {
                Debug.Log($"{position} -> {item.transform.position} in: {item.name} len: {(item.transform.position - position).magnitude}");
            }
        }

        // Band size, rounded up: 8 points with _hardCount and _mediumCount both 0.25 give hard 2,
        // medium 2 and easy 4.
        var len = Mathf.CeilToInt(sortedByDistance.Count * (orderType == OrderType.Hard? _hardCount : orderType == OrderType.Medium? _mediumCount : 1f - _hardCount - _mediumCount));
        if (_isDebugPointup)
        {
            Debug.Log($"Last {len}");
        }
        var offset = UnityEngine.Random.Range(0, len);
        var index = 0;
        if (_isDebugPointup)
        {
            Debug.Log($"Offset {offset}");
        }
        // Same example: hard picks index 6 or 7, medium gets 8 - 2 - 2 + offset, so 4 or 5, and
        // easy gets 0 to 3.
        if (orderType == OrderType.Hard)
        {
            index = sortedByDistance.Count - len + offset;
        }
        else if (orderType == OrderType.Medium)
        {
            index = sortedByDistance.Count - Mathf.CeilToInt(sortedByDistance.Count * _hardCount) - len + offset;
        }
        else
        {
            index = offset;
        }

        if (_isDebugPointup)
        {
            Debug.Log($"Early index {index}");
        }

        // Clamping keeps the index valid when the fractions push a band past either end.
        if (index < 0)
        {
            index = 0;
        }
        else if (index >= sortedByDistance.Count)
        {
            index = sortedByDistance.Count - 1;
        }

        // The caller passes its own position, so a pick landing on the caller moves one step,
        // toward farther points unless it is already last.
        if (sortedByDistance[index].transform.position == position)
        {
            if (index != (sortedByDistance.Count - 1))
            {
                index++;
            }
            else
            {
                index--;
            }
        }

        if (_isDebugPointup)
        {
            Debug.Log($"Post index {index}");
        }

        return sortedByDistance[index];
    }

    public void CalculateDeliveryReward(PostDeliveryInfo postDeliveryInfo)
    {
        Debug.Log($"Delivery {{{postDeliveryInfo.OrderInfo.StartPickupPoint}->{postDeliveryInfo.OrderInfo.TargetQuest}}} complete!");
        Debug.Log($"Delivery time: {postDeliveryInfo.DeliveredTime}");

        _orderInProgressPickupPoint.Remove(postDeliveryInfo.OrderInfo.StartPickupPoint);
        _freePickupPoint.Add(postDeliveryInfo.OrderInfo.StartPickupPoint);

        if (postDeliveryInfo.DeliveredItem.Count > 0)
        {
            Debug.Log($"Delivery Item: ");
            foreach (var item in postDeliveryInfo.DeliveredItem)
            {
                Debug.Log(item.Type);
            }
        }
        
        if (postDeliveryInfo.UndeliveredItem.Count > 0)
        {
            Debug.Log($"Undelivery Item: ");
            foreach (var item in postDeliveryInfo.UndeliveredItem)
            {
                Debug.Log(item);
            }
        }

        // Every spawned instance is destroyed, delivered ones included, as PickupPointIn only hid
        // those.
        foreach (var item in postDeliveryInfo.OrderInfo.ItemsInOrder)
        {
            Destroy(item.gameObject);
        }

        if (!_inUnlockQueue)
        {
            _currentIndexQueue++;
            _inUnlockQueue = true;
        }

        //Расчет за время доставки
        float deliveryTimeCoeff = 1;
        int moneySum = 0;
        // Only a late delivery is penalised; a DeliveredTime of -1 skips the penalty.
        if (postDeliveryInfo.DeliveredTime != -1 && (postDeliveryInfo.OrderInfo.DeliveryTime - postDeliveryInfo.DeliveredTime) < 0)
        {
            //Вычисление коэффициента оплаты
            var deliveryCoeff = (postDeliveryInfo.OrderInfo.DeliveryTime - postDeliveryInfo.DeliveredTime) / (postDeliveryInfo.OrderInfo.DeliveryTime / 100);
            // The result equals 2 - delivered / allotted: 60 s allotted and 75 s taken gives -25,
            // so 0.75; beyond twice the allotted time it clamps to 0.
            deliveryTimeCoeff += deliveryCoeff / 100;
            Debug.Log($"{postDeliveryInfo.OrderInfo.DeliveryTime} - {postDeliveryInfo.DeliveredTime} / {postDeliveryInfo.DeliveredTime} / 100 = {deliveryCoeff}");
            if (deliveryTimeCoeff < 0)
            {
                deliveryTimeCoeff = 0;
            }
        }
        Debug.Log($"Coeff: {deliveryTimeCoeff}");

        foreach (var item in postDeliveryInfo.DeliveredItem)
        {
            Debug.Log($"Item: {item.Price}");
            // Each price is scaled and truncated on its own, so a price of 10 at 0.75 pays 7.
            moneySum += (int)(item.Price * deliveryTimeCoeff);
        }

        postDeliveryInfo.Money = moneySum;

        _dataCenter.AddRecordDeliveredOrder(postDeliveryInfo);
    }

    private void CreateDeliveryOrder()
    {
        // Once the queue is used up, orders fall back to random generation.
        if (_currentIndexQueue >= _orderQueue.Count)
        {
            GenerateOrder();
            return;
        }

        var queue = _orderQueue[_currentIndexQueue];
        // Manual entries need distinct start and end; those that lack them, and types other than
        // Home, get a random order.
        if (queue.typeOrder == TypeOrder.Manual && queue.start != queue.end)
        {
            queue.start.GenerateOrder(queue.quest, queue.end);
            _orderInProgressPickupPoint.Add(queue.start);
            _freePickupPoint.Remove(queue.start);
        }
        else if (queue.typeOrder == TypeOrder.Home)
        {
            _home.SetActiveHome();
            // A Home entry makes no delivery, so the gate stays closed until a delivery completes
            // or the next day starts.
            _inUnlockQueue = false;
        }
        else
        {
            GenerateOrder();
        }

    }

    private void OnNextDayStarted()
    {
        if (!_inUnlockQueue)
        {
            _currentIndexQueue++;
            _inUnlockQueue = true;
        }
    }
}
