/*
 * Item is a spawned order object carrying its type and price. OrderInfo describes one order: start
 * point, destination, allotted time, the requested item types and the instances spawned for it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Item : MonoBehaviour
{
    [SerializeField] private ItemType _itemType;
    [SerializeField] private float _price;

    private Rigidbody _rb;

    public ItemType Type => _itemType;
    public float Price => _price;
    public Rigidbody Rigidbody => _rb;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Called right after Instantiate, once Awake has cached the Rigidbody, to copy type and price
    /// from the item config.
    /// </summary>
    public void Initialize(ItemType itemType, float price)
    {
        _itemType = itemType;
        _price = price;
    }
}

[System.Serializable]
public class OrderInfo
{
    private PickupPoint _startPickupPoint;
    private PickupPoint _targetQuest;
    private List<ItemType> _itemsTypeInOrder = new();
    private List<Item> _itemsInOrder = new();
    private float _deliveryTime;

    public List<ItemType> ItemsTypeInOrder => _itemsTypeInOrder;
    public List<Item> ItemsInOrder => _itemsInOrder;
    public float DeliveryTime => _deliveryTime;
    public PickupPoint TargetQuest => _targetQuest;
    public PickupPoint StartPickupPoint => _startPickupPoint;

    public OrderInfo(PickupPoint startPickupPoint, PickupPoint target, float deliveryTime)
    {
        _startPickupPoint = startPickupPoint;
        _targetQuest = target;
        _deliveryTime = deliveryTime;

    }

    /// <summary>
    /// Requested types come from the quest when the order is made; spawned instances are added
    /// through the Item overload at pickup.
    /// </summary>
    public void AddItemInOrder(ItemType item)
    {
        _itemsTypeInOrder.Add(item);
    }

    public void AddItemInOrder(Item item)
    {
        _itemsInOrder.Add(item);
    }
}
