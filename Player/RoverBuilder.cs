using _Project.Scripts.Hologram;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The rover: body and bed colliders, four wheels, the delivery, oxygen, cargo bed, hook, thruster
/// and jump scripts, the magnet in the bed and the info panel with the orders hologram.
/// Local axes: +z forward, the bed floor at y 0.755 over z -2.4..0.1 (RoverCargoBed's slots).
/// </summary>
internal static class RoverBuilder
{
    internal sealed class Parts
    {
        internal PlayerInput Input;
        internal Transform CameraTarget, Hook;
        internal RoverDeliverySystem Delivery;
        internal RoverInfoPanel InfoPanel;
        internal OrdersListView Orders;
    }

    internal static Parts Build(Vector3 position, InputActionAsset controls, Transform view)
    {
        InputActionReference Action(string name) => InputActionReference.Create(controls.FindAction(name, true));

        var rover = Obj("Rover", null, position, typeof(Rigidbody), typeof(BoxCollider), typeof(BoxCollider), typeof(PlayerInput),
            typeof(RoverMovement), typeof(RoverOxygen), typeof(RoverCargoBed), typeof(RoverDeliverySystem),
            typeof(RoverHookController), typeof(Thruster), typeof(Jump));
        var root = rover.transform;
        var input = rover.GetComponent<PlayerInput>();
        input.actions = controls;

        // The chassis, whose top is the bed floor, and the cab in front of the bed.
        var boxes = rover.GetComponents<BoxCollider>();
        boxes[0].center = new Vector3(0f, 0.5f, -0.4f);
        boxes[0].size = new Vector3(2.3f, 0.5f, 4.4f);
        boxes[1].center = new Vector3(0f, 1.3f, 1.05f);
        boxes[1].size = new Vector3(2.1f, 1.1f, 1.5f);
        Shape("Rover Body", root, new Vector3(0f, 0.5f, -0.4f), new Vector3(2.3f, 0.5f, 4.4f));
        Shape("Rover Cab", root, new Vector3(0f, 1.3f, 1.05f), new Vector3(2.1f, 1.1f, 1.5f));
        Bed(root);

        var wheels = new WheelCollider[4];
        var models = new GameObject[4];
        string[] names = { "Front Right", "Front Left", "Back Right", "Back Left" };
        for (int i = 0; i < 4; i++)
            wheels[i] = Wheel(names[i], root, new Vector3(i % 2 == 0 ? 1.3f : -1.3f, 0.35f, i < 2 ? 1.3f : -2.0f), out models[i]);
        rover.GetComponent<RoverMovement>().Set("_dataRover", Settings())
            .Set("_actionMoveRover", Action("Rover/Move")).Set("_actionBreake", Action("Rover/Brake"))
            .Set("_frontRightWheel", wheels[0]).Set("_frontLeftWheel", wheels[1])
            .Set("_backRightWheel", wheels[2]).Set("_backLeftWheel", wheels[3])
            .Set("_frontRightWheelModel", models[0]).Set("_frontLeftWheelModel", models[1])
            .Set("_backRightWheelModel", models[2]).Set("_backLeftWheelModel", models[3]);

        var trailer = Obj("Trailer Point", root, new Vector3(0f, 1.2f, -1.2f));
        rover.GetComponent<RoverDeliverySystem>().Set("_pointTrailer", trailer);
        rover.GetComponent<RoverOxygen>().Set("_oxygenRenderer", Shape("Oxygen Gauge", root, new Vector3(-0.8f, 1.95f, 0.5f), new Vector3(0.2f, 0.2f, 0.2f)));

        // Thrust and jump push opposite each pivot's forward, so the pivots look down.
        var front = Obj("Thrust Front", root, new Vector3(0f, 0.4f, 1.3f));
        var back = Obj("Thrust Back", root, new Vector3(0f, 0.4f, -2.0f));
        front.transform.localRotation = back.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        rover.GetComponent<Thruster>().Set("_forceUp", 8000f).Set("_forceDown", 8000f)
            .Set("_pivotForceUp", front).Set("_pivotForceDown", back).Set("_actionJumpRover", Action("Rover/Thrust"))
            .Set("_energyRenderer", Shape("Energy Gauge", root, new Vector3(0.8f, 1.95f, 0.5f), new Vector3(0.2f, 0.2f, 0.2f)))
            .Set("_engineStart", GameAssets.Clip("EngineStart")).Set("_engineLoop", GameAssets.Clip("EngineLoop"))
            .Set("_engineEnd", GameAssets.Clip("EngineEnd"));
        var shield = Obj("Shield Box", root, new Vector3(0f, 2.6f, -1.16f), typeof(BoxCollider));
        shield.GetComponent<BoxCollider>().size = new Vector3(2.3f, 0.1f, 2.6f);
        Shape(shield, Vector3.zero, new Vector3(2.3f, 0.1f, 2.6f));
        shield.SetActive(false);
        rover.GetComponent<Jump>().Set("_forceMode", ForceMode.Impulse).Set("_forceUp", 2500f).Set("_forceDown", 2500f)
            .Set("_pivotForceUp", front).Set("_pivotForceDown", back).Set("_actionJumpRover", Action("Rover/Jump"))
            .Set("_isUseSaveBox", true).Set("_saveBox", shield);

        // The magnet lies on the bed floor and pulls packages in its trigger down onto it.
        var magnet = Obj("Magnit", root, new Vector3(0f, 0.76f, -1.16f), typeof(BoxCollider), typeof(Magnit));
        magnet.GetComponent<BoxCollider>().isTrigger = true;
        magnet.GetComponent<BoxCollider>().center = new Vector3(0f, 0.8f, 0f);
        magnet.GetComponent<BoxCollider>().size = new Vector3(2.1f, 1.6f, 2.5f);
        magnet.GetComponent<Magnit>().Set("_force", 12f)
            .Set("_curve", new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(0.3f, 1f), new Keyframe(1.6f, 0f)));

        var hook = Hook(root, out var mount, out var ropeOrigin, out var hookRope, out var hookAnimator);
        rover.GetComponent<RoverHookController>().Set("_input", input).Set("_view", view).Set("_hook", hook)
            .Set("_mount", mount).Set("_animator", hookAnimator)
            .Set("_hitMask", (LayerMask)~(1 << GameScene.IgnoreRaycastLayer))
            .Set("_roverRopePoint", ropeOrigin).Set("_hookRopePoint", hookRope)
            .Set("_ropeMaterial", GameAssets.NewMaterial("Rope"));

        var model = Obj("Rover Model", root, typeof(Animator), typeof(CarAnimationController));
        var animator = model.GetComponent<Animator>();
        foreach (var state in new[] { "Idle", "Drive", "Jump" }) animator.AddState(state, 1f);
        model.GetComponent<CarAnimationController>().Set("_animator", animator);

        var panel = InfoPanel(root, out var orders);
        return new Parts
        {
            Input = input, CameraTarget = Obj("Camera Target", root, new Vector3(0f, 1.5f, 0f)).transform, Hook = hook,
            Delivery = rover.GetComponent<RoverDeliverySystem>(), InfoPanel = panel, Orders = orders,
        };
    }

    /// <summary>The bed's walls (so packages ride along) and its visible box.</summary>
    private static void Bed(Transform root)
    {
        var bed = Obj("Cargo Bed", root, new Vector3(0f, 1f, -1.16f), typeof(BoxCollider), typeof(BoxCollider), typeof(BoxCollider), typeof(BoxCollider));
        var walls = bed.GetComponents<BoxCollider>();
        walls[0].center = new Vector3(1.12f, 0f, 0f);
        walls[1].center = new Vector3(-1.12f, 0f, 0f);
        walls[0].size = walls[1].size = new Vector3(0.1f, 0.5f, 2.6f);
        walls[2].center = new Vector3(0f, 0f, 1.33f);
        walls[3].center = new Vector3(0f, 0f, -1.34f);
        walls[2].size = walls[3].size = new Vector3(2.34f, 0.5f, 0.1f);
        Shape(bed, Vector3.zero, new Vector3(2.34f, 0.5f, 2.78f));
    }

    private static WheelCollider Wheel(string name, Transform root, Vector3 position, out GameObject model)
    {
        var go = Obj($"Wheel {name} Collider", root, position, typeof(WheelCollider), typeof(ParticleWheelController));
        var wheel = go.GetComponent<WheelCollider>();
        wheel.radius = 0.45f;
        wheel.suspensionDistance = 0.3f;
        var stones = Obj("Stones", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        var dust = Obj("Dust", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // A wheel of radius 0.45 turns about 21 rpm per m/s, so stones fly from about 7 m/s.
        go.GetComponent<ParticleWheelController>().Set("_stoneParticleSystem", stones).Set("_smookParticleSystem", dust)
            .Set("_minRpm", 150f);
        model = Shape($"Wheel {name}", root, position, new Vector3(0.4f, 0.9f, 0.9f)).gameObject;
        return wheel;
    }

    /// <summary>The hook: mount on a mast over the cab roof (with its animator), the hook at rest on it, and the rope ends.</summary>
    private static Transform Hook(Transform root, out Transform mount, out Transform ropeOrigin, out Transform hookRope, out Animator animator)
    {
        var mountGo = Obj("Hook Mount", root, new Vector3(0.8f, 2.6f, 0.3f), typeof(Animator));
        Shape(mountGo, Vector3.zero, new Vector3(0.4f, 0.2f, 0.4f));
        animator = mountGo.GetComponent<Animator>();
        animator.AddState("Hook_Idle", 1f);
        animator.AddState("Drag", 0.3f);
        animator.AddState("Hook_Grab_Idle", 1f);
        animator.AddState("Drop", 0.3f);
        mount = mountGo.transform;
        ropeOrigin = Obj("Rope Origin", mount, new Vector3(0f, 0.15f, 0f)).transform;
        var hook = Shape("Hook", mount, new Vector3(0f, 0.35f, 0f), new Vector3(0.3f, 0.3f, 0.3f)).transform;
        hookRope = Obj("Hook Rope Point", hook, Vector3.zero).transform;
        return hook;
    }

    /// <summary>
    /// The info panel above the cab, facing the camera behind: its click box (on the Ignore Raycast
    /// layer), the orders hologram as a world-space canvas and, on that canvas, the exit area.
    /// </summary>
    private static RoverInfoPanel InfoPanel(Transform root, out OrdersListView orders)
    {
        var size = Hologram.Size * 0.001f;
        var go = Obj("Info Panel", root, new Vector3(0f, 2.65f, 1.4f), typeof(BoxCollider), typeof(RoverInfoPanel));
        go.layer = GameScene.IgnoreRaycastLayer;
        var click = go.GetComponent<BoxCollider>();
        click.isTrigger = true;
        click.size = new Vector3(size.x, size.y, 0.04f);

        orders = Hologram.Build(go.transform, RenderMode.WorldSpace, out var canvas);
        canvas.transform.localScale = Vector3.one * 0.001f;
        var exit = Ui.Rect("Exit", canvas.transform, typeof(BoxCollider), typeof(Image));
        exit.anchoredPosition = Hologram.Size * 0.5f - new Vector2(45f, 45f);
        exit.sizeDelta = new Vector2(80f, 80f);
        exit.GetComponent<Image>().color = Ui.Ink;
        var exitBox = exit.GetComponent<BoxCollider>();
        exitBox.isTrigger = true;
        exitBox.size = new Vector3(80f, 80f, 20f);
        Ui.Text("Label", exit, "✕", 48f, TMPro.TextAlignmentOptions.Center).Place(0, 0, 1, 1);

        return go.GetComponent<RoverInfoPanel>().Set("_canvas", canvas).Set("_timerFrame", GameAssets.Sprite)
            .Set("_exitCollider", exitBox);
    }

    /// <summary>
    /// The rover settings: the class defaults (their spring and friction blocks made, as the asset
    /// holds them), with a top speed a player can get around with.
    /// </summary>
    private static ScriptableObjRoverMovement Settings()
    {
        var data = GameAssets.Named(ScriptableObject.CreateInstance<ScriptableObjRoverMovement>(), "RoverSettings");
        data.maxVelocity = 10f;
        data.centerMass = new Vector3(0f, 0.3f, -0.4f);
        data.frontSettings = new Spring();
        data.backSettings = new Spring();
        data.FrontForwardFriction = new Friction();
        data.FrontSidewaysFriction = new Friction();
        data.BackForwardFriction = new Friction();
        data.BackSidewaysFriction = new Friction();
        data.ForwardFrictionBrake = new Friction();
        data.SidewaysFrictionBrake = new Friction();
        return data;
    }

    private static Renderer Shape(string name, Transform parent, Vector3 position, Vector3 size) =>
        GameScene.Shape(Obj(name, parent, position), Vector3.zero, size);

    private static Renderer Shape(GameObject go, Vector3 center, Vector3 size) => GameScene.Shape(go, center, size);
}
