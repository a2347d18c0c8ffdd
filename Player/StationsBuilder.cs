using System.Collections.Generic;
using System.Linq;
using _Project.Scripts.Menu;
using UnityEngine;
using UnityEngine.InputSystem;
using static SceneKit;

/// <summary>
/// The Game scene's stations, one for every address of the catalogue, and the data the delivery
/// center uses: the item config with its package prefabs, the quests and the pickup point variant.
/// </summary>
internal static class StationsBuilder
{
    /// <summary>Where each city of the distance table lies: the table's layout at 1:4, Горизонт (home) at the origin.</summary>
    private static readonly Vector3[] Cities =
    {
        new(0f, 0f, 0f), new(0f, 0f, 400f), new(-125f, 0f, 395f), new(-225f, 0f, 400f),
        new(-520f, 0f, 345f), new(-420f, 0f, 270f), new(-385f, 0f, -10f), new(-560f, 0f, 70f),
    };

    /// <summary>Stations of a city stand on a ring this far from its centre (home stands at Горизонт's centre).</summary>
    private const float RingRadius = 40f;

    internal static Vector3 CityCenter(int cityIndex) => Cities[cityIndex];

    /// <summary>
    /// Builds a station for every address of the catalogue except home's, named "key city, name"
    /// (Gameplay keys them by the first word), and on the HUD the pads' prompts, which they turn on.
    /// </summary>
    internal static List<PickupPoint> Build(CampaignOrders catalog, ScriptableObjItemType items, InputActionAsset controls, string homeKey, Transform hud)
    {
        var orders = catalog.story.Concat(catalog.regular).Concat(catalog.endings.SelectMany(e => e.stages));
        var addresses = orders.SelectMany(o => new[] { o.origin, o.destination })
            .GroupBy(a => a.Key).Select(g => g.First()).Where(a => a.Key != homeKey)
            .OrderBy(a => a.cityIndex).ThenBy(a => a.building).ToList();
        var variant = Variant();
        var interact = InputActionReference.Create(controls.FindAction("Rover/Interact", true));
        // The saved keys, as Gameplay loads them, so the prompts name the key the player set.
        InputRebindManager.LoadBindings(controls);
        var prompts = new[] { Prompt("Pickup Prompt", hud, interact, "Забрать груз"), Prompt("Drop Prompt", hud, interact, "Сдать груз") };
        var root = Obj("Stations").transform;
        var points = new List<PickupPoint>();
        foreach (var city in addresses.GroupBy(a => a.cityIndex))
        {
            var list = city.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                // Evenly round the ring, turned so that no city's first station sits on the road north.
                float angle = (360f * i / list.Count + 30f) * Mathf.Deg2Rad;
                var position = Cities[city.Key] + RingRadius * new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                points.Add(Station(list[i], position, root, variant, items, interact, prompts));
            }
        }
        return points;
    }

    private static PickupPoint Station(CampaignAddress address, Vector3 position, Transform parent,
        ScriptableObjPickupPoint variant, ScriptableObjItemType items, InputActionReference interact, GameObject[] prompts)
    {
        string key = address.Key;
        // The collider and renderer come first: PickupPointView looks up In and Out when it is enabled.
        var go = Obj($"{key} {address.city}, {address.name}", parent, position, typeof(BoxCollider), typeof(MeshRenderer));
        GameScene.Trigger(go, new Vector3(0f, 3f, 0f), new Vector3(20f, 6f, 20f));
        GameScene.Shape(go, new Vector3(0f, 3f, 8f), new Vector3(10f, 6f, 4f));

        var spawn = Area($"{key} Out", go.transform, new Vector3(-5f, 0f, 0f), typeof(PickupPointOut));
        var spawnPoint = Obj("Spawn Point", spawn.transform, new Vector3(0f, 1.5f, 0f));
        spawn.GetComponent<PickupPointOut>().Set("_allPrefabs", items).Set("_actionInteract", interact)
            .Set("_spawnPoint", spawnPoint).Set("_hudInteract", prompts[0]);
        var drop = Area($"{key} In", go.transform, new Vector3(5f, 0f, 0f), typeof(PickupPointIn));
        drop.GetComponent<PickupPointIn>().Set("_actionInteract", interact).Set("_hudInteract", prompts[1]);

        var point = go.AddComponent<PickupPoint>().Set("_pickupPointData", variant)
            .Set("_pickupPointOut", spawn.GetComponent<PickupPointOut>()).Set("_pickupPointIn", drop.GetComponent<PickupPointIn>());
        go.AddComponent<PickupPointView>()
            .Set("_orderUi", Marker($"{key} Order Marker", go.transform, new Vector3(-5f, 8f, 0f)))
            .Set("_deliveryUi", Marker($"{key} Delivery Marker", go.transform, new Vector3(5f, 8f, 0f)));
        return point;
    }

    /// <summary>An In or Out area: a flat pad whose trigger and renderer its script switches on and off.</summary>
    private static GameObject Area(string name, Transform parent, Vector3 position, System.Type script)
    {
        var area = Obj(name, parent, position, typeof(BoxCollider), typeof(MeshRenderer), script);
        GameScene.Trigger(area, new Vector3(0f, 1.5f, 0f), new Vector3(6f, 3f, 6f));
        GameScene.Shape(area, new Vector3(0f, 0.05f, 0f), new Vector3(6f, 0.1f, 6f));
        return area;
    }

    /// <summary>A pad's prompt, shared by the pads of its kind: "[key] action" in the middle of the HUD, hidden until a pad shows it.</summary>
    private static GameObject Prompt(string name, Transform hud, InputActionReference interact, string action)
    {
        var text = Ui.Text(name, hud, $"[{interact.action.GetBindingDisplayString()}] {action}", 32f, TMPro.TextAlignmentOptions.Center);
        text.rectTransform.sizeDelta = new Vector2(900f, 60f);
        text.rectTransform.anchoredPosition = new Vector2(0f, -160f);
        text.gameObject.SetActive(false);
        return text.gameObject;
    }

    internal static GameObject Marker(string name, Transform parent, Vector3 position)
    {
        var marker = Obj(name, parent, position, typeof(MeshRenderer));
        GameScene.Shape(marker, Vector3.zero, new Vector3(1f, 3f, 1f));
        marker.SetActive(false);
        return marker;
    }

    // ---- data ------------------------------------------------------------------------

    /// <summary>The item config: a price and a package prefab for each ItemType.</summary>
    internal static ScriptableObjItemType Items()
    {
        var config = GameAssets.Named(ScriptableObject.CreateInstance<ScriptableObjItemType>(), "ItemsConfig");
        config._allItems.Add(Item("Box Cargo", ItemType.BoxCargo, 20, 25f, new Vector3(0.75f, 0.75f, 0.75f), true));
        config._allItems.Add(Item("Cylinder Cargo", ItemType.CyllinderCargo, 30, 30f, new Vector3(0.6f, 0.7f, 0.6f), false));
        // Long along x: the bed stands blocks upright, turning x to the vertical.
        config._allItems.Add(Item("Block Cargo", ItemType.ParallelogramCargo, 35, 40f, new Vector3(0.9f, 0.45f, 0.6f), true));
        return config;
    }

    /// <summary>A package prefab tagged "Cargo": a Rigidbody with its mass, a box collider (or CargoBody to make one) and an Item.</summary>
    private static ItemConfig Item(string name, ItemType type, int price, float mass, Vector3 size, bool box)
    {
        var go = Obj(name, null, typeof(Rigidbody), typeof(MeshRenderer));
        go.tag = "Cargo";
        go.GetComponent<Rigidbody>().mass = mass;
        GameScene.Shape(go, Vector3.zero, size);
        if (box) go.AddComponent<BoxCollider>().size = size;
        else go.AddComponent<CargoBody>();
        var item = go.AddComponent<Item>().Set("_itemType", type).Set("_price", (float)price);
        return new ItemConfig { Type = type, Price = price, Prefab = Prefab(item) };
    }

    internal static ScriptableObjQuestData Quest(string name, OrderType difficulty, float seconds, params ItemType[] items)
    {
        var quest = GameAssets.Named(ScriptableObject.CreateInstance<ScriptableObjQuestData>(), name);
        quest.Difficulty = difficulty;
        quest.DeliveryTimeInSeconds = seconds;
        quest.ItemsInOrder.AddRange(items);
        return quest;
    }

    /// <summary>The pickup point variant every station shares: tier chances and a quest pool per tier.</summary>
    private static ScriptableObjPickupPoint Variant()
    {
        var variant = GameAssets.Named(ScriptableObject.CreateInstance<ScriptableObjPickupPoint>(), "PickupPointVariant");
        variant.HardChance = 0.2f;
        variant.MediumChance = 0.3f;
        variant.EasyQuests.Add(Quest("Easy One Box", OrderType.Easy, 90f, ItemType.BoxCargo));
        variant.EasyQuests.Add(Quest("Easy Two Boxes", OrderType.Easy, 100f, ItemType.BoxCargo, ItemType.BoxCargo));
        variant.MediumQuests.Add(Quest("Medium Box And Cylinder", OrderType.Medium, 120f, ItemType.BoxCargo, ItemType.CyllinderCargo));
        variant.HardQuests.Add(Quest("Hard Mixed", OrderType.Hard, 150f, ItemType.ParallelogramCargo, ItemType.BoxCargo, ItemType.CyllinderCargo));
        return variant;
    }
}
