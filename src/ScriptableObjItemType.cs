/*
 * Asset mapping each item type to its price and prefab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemsConfig", menuName = "Quest/ItemsConfig")]
public class ScriptableObjItemType : ScriptableObject
{
   public List<ItemConfig> _allItems = new();

    /// <summary>
    /// Returns the first config of that type, or null when none matches.
    /// </summary>
    public ItemConfig GetItem(ItemType type) => _allItems.Where(item => item.Type == type).FirstOrDefault();
}

[Serializable]
public class ItemConfig
{
    public ItemType Type;
    [Min(0)]
    public int Price;
    public Item Prefab;
}
