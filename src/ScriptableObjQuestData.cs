/*
 * Quest asset giving an order's allotted seconds and the item types it requests.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestVariant", menuName = "Quest/QuestVariant")]
public class ScriptableObjQuestData : ScriptableObject
{
    public OrderType Difficulty;
    [Min(0)]
    public float DeliveryTimeInSeconds;
    public List<ItemType> ItemsInOrder = new();
}
