/*
 * Per-point difficulty chances and quest pools; easy takes whatever share HardChance and
 * MediumChance leave in PickupPoint's roll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PickupPointVariant", menuName = "Quest/PickupPointVariant")]
public class ScriptableObjPickupPoint : ScriptableObject
{
    [Range(0f, 1f)]
    public float HardChance;
    [Range(0f, 1f)]
    public float MediumChance;
    public List<ScriptableObjQuestData> HardQuests = new();
    public List<ScriptableObjQuestData> MediumQuests = new();
    public List<ScriptableObjQuestData> EasyQuests = new();
}
