using System.Collections.Generic;
using System.Linq;
using _Project.Scripts.Hologram;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using static SceneKit;

/// <summary>
/// The Game scene: flat ground, home, a station for every address of the catalogue, the rover with
/// its camera, compass and HUD, and the object that runs the campaign and the delivery center.
/// </summary>
internal static class GameScene
{
    /// <summary>Home, "Горизонт, 7, Жилой модуль", named by its station key like the stations.</summary>
    internal const string HomeKey = "1.7";
    internal const string HomeName = HomeKey + " Горизонт, Жилой модуль";
    /// <summary>Unity's "Ignore Raycast" layer, which the info panel leaves out of its click test.</summary>
    internal const int IgnoreRaycastLayer = 2;

    // The ground spans x -950..450, z -450..900; the radiation source sits in its south-east corner.
    private static readonly Vector3 GroundCenter = new(-250f, 0f, 225f);
    private static readonly Vector3 GroundSize = new(1400f, 1f, 1350f);

    internal static void Build()
    {
        var controls = GameAssets.Controls;
        var catalog = JsonUtility.FromJson<CampaignOrders>(GameAssets.Orders.text);
        // The game scene keeps its own SoundManager; the menu's one, when it came along, wins.
        GameAssets.BuildSoundManager();

        var ground = Ground();
        var center = Obj("Gameplay", null, typeof(DataCenter), typeof(DeliveryCenter), typeof(RadiationZone), typeof(Gameplay));
        var home = Home(center.GetComponent<DataCenter>());
        var items = StationsBuilder.Items();
        var hud = Ui.Canvas("HUD", null, RenderMode.ScreenSpaceOverlay, new Vector2(1920f, 1080f));
        var points = StationsBuilder.Build(catalog, items, controls, HomeKey, hud.transform);

        var camera = Obj("Main Camera", null, new Vector3(0f, 5f, -18f), typeof(Camera), typeof(AudioListener));
        camera.tag = "MainCamera";
        var rover = RoverBuilder.Build(new Vector3(0f, 0.6f, -3f), controls, camera.transform);

        // The Cinemachine camera rides under the rover, where the hook finds its aim, and drives the Main Camera.
        var vcam = Obj("Rover Camera", rover.Input.transform,
            typeof(CinemachineCamera), typeof(CinemachineFollow), typeof(CinemachineRotationComposer)).GetComponent<CinemachineCamera>();
        // Following a point above the body keeps the camera's collision cast clear of the ground.
        vcam.Follow = vcam.LookAt = rover.CameraTarget;
        vcam.Lens.FieldOfView = 60f;
        vcam.GetComponent<CinemachineFollow>().FollowOffset = new Vector3(0f, 4.5f, -10f);
        // An extension after the camera's own stages, as the Cinemachine components are ordered on the object.
        vcam.gameObject.AddComponent<RoverAimController>().Set("_playerInput", rover.Input).Set("_camera", vcam)
            .Set("_view", camera.transform).Set("_hookVisual", rover.Hook)
            .Set("_cameraObstacles", (LayerMask)~(1 << IgnoreRaycastLayer));

        var compass = Compass(camera.transform);
        var notifications = Hologram.Notifications(hud.transform);

        var heliosCorner = GroundCenter + Vector3.Scale(GroundSize, new Vector3(0.5f, 0f, -0.5f));
        var helios = StationsBuilder.Marker("Helios", null, heliosCorner + new Vector3(-50f, 1.5f, 50f));
        var photon = StationsBuilder.Marker("Photon", null, heliosCorner + new Vector3(-297f, 1.5f, 297f));
        helios.SetActive(true);
        photon.SetActive(true);
        center.GetComponent<RadiationZone>().Set("_map", ground.GetComponent<MeshCollider>())
            .Set("_helios", helios.transform).Set("_photon", photon.transform);

        center.GetComponent<DeliveryCenter>()
            .Set("_hardCount", 0.3f).Set("_mediumCount", 0.3f)
            .Set("_actionGenerate", InputActionReference.Create(controls.FindAction("Rover/GenerateOrder", true)))
            .Set("_home", home)
            .Set("_isUseOrderQueue", true)
            .Set("_allPickupPoint", points)
            .Set("_orderQueue", Queue(points, home.transform.position));

        var stations = points.Select(p => p.transform).Append(home.transform).ToArray();
        center.GetComponent<Gameplay>()
            .Set("_ordersAsset", GameAssets.Orders)
            .Set("_items", items)
            .Set("_stations", stations)
            .Set("_home", home.transform)
            .Set("_rover", rover.Delivery)
            .Set("_sharedControls", controls)
            .Set("_infoPanel", rover.InfoPanel)
            .Set("_compass", compass)
            .Set("_ordersView", rover.Orders)
            .Set("_font", GameAssets.Font)
            .Set("_controlKeycap", GameAssets.Texture)
            .Set("_notificationHud", notifications);

        Obj("NotifTest", null, typeof(NotifTest));
        Obj("EventSystem", null, typeof(EventSystem));
    }

    /// <summary>
    /// The scripted start of the delivery center: a manual order between the two stations nearest
    /// home, then a trip home; random orders follow once the list runs out.
    /// </summary>
    private static List<OrderQueue> Queue(List<PickupPoint> points, Vector3 home)
    {
        var near = points.OrderBy(p => (p.transform.position - home).sqrMagnitude).Take(2).ToList();
        return new List<OrderQueue>
        {
            new() { typeOrder = TypeOrder.Manual, start = near[0], end = near[1],
                quest = StationsBuilder.Quest("Manual First Delivery", OrderType.Easy, 120f, ItemType.BoxCargo, ItemType.CyllinderCargo) },
            new() { typeOrder = TypeOrder.Home },
        };
    }

    /// <summary>Flat ground: a static box to drive on, and the mesh that maps the world for the radiation zone.</summary>
    private static GameObject Ground()
    {
        var ground = Obj("Ground", null, GroundCenter + new Vector3(0f, -0.5f, 0f), typeof(BoxCollider), typeof(MeshCollider), typeof(MeshRenderer));
        ground.transform.localScale = GroundSize;
        // The map only measures the world; the box is what the wheels stand on.
        ground.GetComponent<MeshCollider>().isTrigger = true;
        ground.GetComponent<MeshRenderer>().sharedMaterial = GameAssets.NewMaterial("Regolith");
        return ground;
    }

    private static Home Home(DataCenter data)
    {
        var go = Obj(HomeName, null, Vector3.zero, typeof(BoxCollider), typeof(MeshRenderer), typeof(Home), typeof(OxygenRefillZone));
        Trigger(go, new Vector3(0f, 3f, 0f), new Vector3(16f, 6f, 16f));
        Shape(go, new Vector3(0f, 3f, 10f), new Vector3(12f, 6f, 6f));
        return go.GetComponent<Home>().Set("_dataCenter", data)
            .Set("_marker", StationsBuilder.Marker("Home Marker", go.transform, new Vector3(0f, 9f, 0f)));
    }

    /// <summary>The compass strip: a world-space canvas just in front of the camera, at the top of the view.</summary>
    private static RoverCompass Compass(Transform camera)
    {
        var rect = Ui.Rect("RoverCompass", camera, typeof(Canvas), typeof(RoverCompass));
        rect.localPosition = new Vector3(0f, 0.62f, 1.5f);
        rect.sizeDelta = new Vector2(0.82f, 0.24f);
        rect.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        return rect.GetComponent<RoverCompass>()
            .Set("_bar", GameAssets.Sprite).Set("_tick", GameAssets.Sprite).Set("_namedTick", GameAssets.Sprite)
            .Set("_orderMarker", GameAssets.Sprite).Set("_frame", GameAssets.Sprite)
            .Set("_backgroundMaterial", GameAssets.Material).Set("_font", GameAssets.Font);
    }

    // ---- shapes ----------------------------------------------------------------------

    /// <summary>Makes the object's box collider a trigger of this size.</summary>
    internal static BoxCollider Trigger(GameObject go, Vector3 center, Vector3 size)
    {
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = center;
        box.size = size;
        return box;
    }

    /// <summary>Gives the object's renderer (added when missing) its placeholder mesh, a box of this size.</summary>
    internal static Renderer Shape(GameObject go, Vector3 center, Vector3 size)
    {
        var renderer = go.GetComponent<Renderer>();
        if (renderer == null) renderer = go.AddComponent<MeshRenderer>();
        renderer.localBounds = new Bounds(center, size);
        renderer.sharedMaterial ??= GameAssets.Material;
        return renderer;
    }
}
