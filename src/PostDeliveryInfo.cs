/*
 * Outcome of one drop-off: the order, matched items, missing types and elapsed time;
 * DeliveryCenter fills Money before recording it.
 */
using System.Collections.Generic;

public class PostDeliveryInfo
{
    public OrderInfo OrderInfo;
    public List<Item> DeliveredItem;
    public List<ItemType> UndeliveredItem;
    public float DeliveredTime;

    public int Money;

    public PostDeliveryInfo(OrderInfo orderInfo, List<Item> deliveredItem, List<ItemType> undeliveredItem, float deliveredTime)
    {
        OrderInfo = orderInfo;
        DeliveredItem = deliveredItem;
        UndeliveredItem = undeliveredItem;
        DeliveredTime = deliveredTime;
    }
}
