using _Project.Scripts.Hologram;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>The OrdersDemo scene: the orders hologram on the screen, filled by OrdersDemo.</summary>
internal static class OrdersDemoScene
{
    internal static void Build()
    {
        SceneKit.Obj("Main Camera", null, new Vector3(0f, 1f, -10f), typeof(Camera)).tag = "MainCamera";
        SceneKit.Obj("EventSystem", null, typeof(EventSystem));
        var list = Hologram.Build(null, RenderMode.ScreenSpaceOverlay, out _);
        SceneKit.Obj("OrdersDemo", null, typeof(OrdersDemo)).GetComponent<OrdersDemo>().Set("list", list);
    }
}
