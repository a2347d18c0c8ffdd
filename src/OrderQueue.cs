/*
 * One scripted step of DeliveryCenter's queue: kind, start, destination and quest.
 */
using UnityEngine;

[System.Serializable]
public class OrderQueue
{
    public TypeOrder typeOrder;
    public PickupPoint start;
    public PickupPoint end;
    public ScriptableObjQuestData quest;
}
