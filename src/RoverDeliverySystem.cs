/*
 * Rover-side state of a delivery: the pickup point it is currently inside, the order it carries
 * and the elapsed delivery time. It also exposes the trailer point and radius used when unloading.
 */
using UnityEngine;

public class RoverDeliverySystem : MonoBehaviour
{
    [SerializeField] private GameObject _pointTrailer;
    [SerializeField] private float _radiusCheck = 3f;
    
    private PickupPoint _currentPickupPoint;
    private OrderInfo _currentDeliveryOrder;
    private float _timeDelivery = 0f;

    public Vector3 GetPositionTrailer => _pointTrailer.transform.position;
    public float GetRadiusCheck => _radiusCheck;
    public float GetTimeDelivery => _timeDelivery;

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent(out PickupPoint pickupPoint))
        {
            _currentPickupPoint = pickupPoint;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent(out PickupPoint pickupPoint))
        {
            _currentPickupPoint = null;
        }
    }

    private void Update()
    {
        if (_currentDeliveryOrder != null && _currentDeliveryOrder.StartPickupPoint != null)
        {
            // Time counts only away from the start and target triggers, so loading and unloading
            // add nothing to it.
            if (_currentDeliveryOrder.StartPickupPoint != _currentPickupPoint && _currentDeliveryOrder.TargetQuest != _currentPickupPoint)
            {
                _timeDelivery += Time.deltaTime;
            }
        }
    }

    public void SetDeliveryOrder(OrderInfo orderInfo)
    {
        Debug.Log($"Set new delivery order!");
        _currentDeliveryOrder = orderInfo;
    }

    public void CloseDeliveryOrder()
    {
        // Resetting here makes the next order's time start at zero.
        _timeDelivery = 0f;
        _currentDeliveryOrder = null;
    }

    /// <summary>
    /// Null without an order, which keeps drop-off zones hidden.
    /// </summary>
    public PickupPoint GetTarget()
    {
        if (_currentDeliveryOrder != null)
        {
            return _currentDeliveryOrder.TargetQuest;
        }
        return null;
    }

    public OrderInfo GetDeliveryOrder()
    {
        return _currentDeliveryOrder;
    }
}
