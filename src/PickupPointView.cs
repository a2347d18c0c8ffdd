/*
 * Toggles a point's two markers from events of the point and its zones. The order marker shows
 * from order creation until pickup. The delivery marker shows from being chosen as destination
 * until a drop-off completes here.
 */
using UnityEngine;

public class PickupPointView : MonoBehaviour
{
    [SerializeField] private GameObject _orderUi;
    [SerializeField] private GameObject _deliveryUi;
    
    private PickupPoint _pickupPoint;
    private PickupPointOut _pickupPointOut;
    private PickupPointIn _pickupPointIn;

    private void OnEnable()
    {
        // Subscribed on every enable and removed on every disable, so toggling the object keeps
        // one set of handlers.
        _pickupPoint = GetComponent<PickupPoint>();
        // Both child zones must exist when this enables, since subscriptions are made right away.
        _pickupPointIn = GetComponentInChildren<PickupPointIn>();
        _pickupPointOut = GetComponentInChildren<PickupPointOut>();

        _pickupPoint.GeneratedOrder += OnGeneratedOrder;
        _pickupPoint.DeliveryTarget += OnDeliveryTarget;

        _pickupPointIn.DeliveryComplete += OnDeliveryComplete;

        _pickupPointOut.OrderPickedUp += OnOrderPickedUp;
    }

    private void OnDisable()
    {
        _pickupPoint.GeneratedOrder -= OnGeneratedOrder;
        _pickupPoint.DeliveryTarget -= OnDeliveryTarget;

        _pickupPointIn.DeliveryComplete -= OnDeliveryComplete;

        _pickupPointOut.OrderPickedUp -= OnOrderPickedUp;
    }

    /// <summary>
    /// The order itself is not read; any generated order shows the marker.
    /// </summary>
    private void OnGeneratedOrder(OrderInfo orderInfo)
    {
        _orderUi.SetActive(true);
    }

    private void OnDeliveryTarget()
    {
        _deliveryUi.SetActive(true);
    }

    private void OnDeliveryComplete(PostDeliveryInfo postDeliveryInfo)
    {
        // Hidden after the drop-off coroutine finishes, not at the interact press.
        _deliveryUi.SetActive(false);
    }

    private void OnOrderPickedUp()
    {
        _orderUi.SetActive(false);
    }
}
