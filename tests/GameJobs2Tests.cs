/*
 * Drives the Game scene the way a player would. GameRun loads the scene, and Do runs typed
 * commands such as "wait", "hold w", "key e" or "point … / click". Do returns the text those
 * commands printed, including sound cues marked with "♪". CommandRunner.Look reads the text
 * currently on screen. The helpers at the top teleport the rover or spawn packages, then call
 * Physics.SyncTransforms so the physics scene sees the change before the next step. Each fact
 * opens and disposes its own run.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>Jobs G12–G21 of the Game scene, each driven with the commands a player types.</summary>
public class GameJobs2Tests
{
    /// <summary>
    /// The rover is found through its RoverMovement component. Its Rigidbody is what the checks and
    /// teleports act on.
    /// </summary>
    private static Rigidbody Rover(GameRun run) => run.Find<RoverMovement>().GetComponent<Rigidbody>();

    // Setup shortcut for trips that would take minutes: the rover is put down at rest.
    private static Rigidbody Place(GameRun run, Vector3 at)
    {
        var body = Rover(run);
        // The position and both velocities are set directly, so the rover lands at rest instead of
        // keeping its earlier speed.
        body.position = at;
        body.linearVelocity = body.angularVelocity = Vector3.zero;
        // Pushes the moved transform into the physics scene at once, so overlap and trigger checks
        // in the next step see the new place.
        Physics.SyncTransforms();
        return body;
    }

    private static Rigidbody Package(Vector3 at, ItemType type = ItemType.BoxCargo)
    {
        // StationsBuilder.Items() supplies the prefab for the item type. The default is a box; G21
        // asks for a cylinder.
        var item = Object.Instantiate(StationsBuilder.Items().GetItem(type).Prefab, at, Quaternion.identity);
        Physics.SyncTransforms();
        // The Rigidbody is returned so facts can read its motion or ask the cargo bed whether it
        // holds it.
        return item.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Reads activeSelf, not activeInHierarchy, so it reports the child's own switch. If the child
    /// is missing, Find returns null and the call throws.
    /// </summary>
    private static bool Active(Transform parent, string child) => parent.Find(child).gameObject.activeSelf;

    /// <summary>
    /// Splitting on part gives one more piece than there are occurrences: a text with "Диспетчер"
    /// twice splits into three pieces, so the count is 2.
    /// </summary>
    private static int Count(string text, string part) => text.Split(part).Length - 1;

    [Fact]
    public void G12_OxygenRefillsAtHomeDrainsOnTheMoveAndSuffocationEndsTheRun()
    {
        using var run = new GameRun("Game");
        // The first three seconds show the day card. Most facts wait them out before acting.
        run.Do("wait 3");
        var oxygen = run.Find<RoverOxygen>();
        // The tank is filled to 100 s at the start point, yet half a second later it reads 113–117
        // s, so being at home refills it.
        oxygen.RestoreOxygen(100f);
        run.Do("wait 0.5");
        Assert.InRange(oxygen.SecondsRemaining, 113f, 117f);

        // Away from home the tank drains: the 0.5 s left runs out while w is held for 1.5 s, and
        // the OutOfO2 cue sounds.
        Place(run, new Vector3(60f, 0.3f, -20f));
        oxygen.RestoreOxygen(0.5f);
        Assert.Contains("♪ OutOfO2", run.Do("hold w 1.5"));
        Assert.Equal(0f, oxygen.SecondsRemaining);
        Assert.Contains("Кислород закончился! Доберитесь до дома, станции или зоны пополнения", CommandRunner.Look());

        // Suffocation set 8 s in: the run ends when 10 s are up.
        oxygen.RestoreOxygen(0f, 8f);
        // At 9.5 s of suffocation the run goes on. One more second crosses 10 s, and the Dead cue
        // sounds.
        Assert.DoesNotContain("♪ Dead", run.Do("wait 1.5"));
        Assert.Contains("♪ Dead", run.Do("wait 1"));
        // The end screen names the cause and offers a restart of the current day.
        var end = CommandRunner.Look();
        Assert.Contains("Кислород кончился", end);
        Assert.Contains("[Перезапустить текущий день]", end);
    }

    [Fact]
    public void G13_RadiationShowsItsBandPlaysItsGeigerLoopAndReversesSteeringWhenHigh()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        // This point lies in the high-radiation band, and that band's Geiger loop starts within
        // half a second.
        Place(run, new Vector3(250f, 0.3f, -250f));
        Assert.Contains("♪ GeigerMeterHigh", run.Do("wait 0.5"));
        Assert.Contains("В зоне высокой радиации повороты влево и вправо меняются местами", CommandRunner.Look());
        // Holding d turns the wheel to an angle below -5°. G14 shows d normally gives a positive
        // angle, so the steering is swapped here.
        run.Do("hold d 1");
        Assert.True(Rover(run).GetComponentInChildren<WheelCollider>().steerAngle < -5f);

        // The opened info panel shows the band and the dose rate.
        run.Do("point Info Panel", "click", "wait 1");
        Assert.Contains("РАДИАЦИЯ · ВЫСОКАЯ · 7,1 мкЗв/ч", CommandRunner.Look());

        // Nearer in, at (150, -150), the band is medium: the loop changes and the swapped-steering
        // warning is gone.
        Place(run, new Vector3(150f, 0.3f, -150f));
        Assert.Contains("♪ GeigerMeterMedium", run.Do("wait 0.5"));
        var medium = CommandRunner.Look();
        Assert.Contains("РАДИАЦИЯ · СРЕДНЯЯ", medium);
        Assert.DoesNotContain("В зоне высокой радиации", medium);
    }

    [Fact]
    public void G14_DrivingSteersAtItsRateReachesTopSpeedThrowsStonesBrakesAndRollsInTheAir()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var body = Rover(run);
        var wheel = body.GetComponentInChildren<WheelCollider>();
        // The first particle system under the wheel collider is the stone spray checked below.
        var stones = wheel.GetComponentsInChildren<ParticleSystem>()[0];

        run.Do("down w", "down d", "wait 1");
        // 0.15 degrees a physics step, 50 steps.
        Assert.InRange(wheel.steerAngle, 7.3f, 7.6f);
        // d is released while w stays down. After 2.5 s more the speed has reached its top of
        // about 10, and the wheel throws stones.
        run.Do("up d", "wait 2.5");
        Assert.InRange(body.linearVelocity.magnitude, 9.5f, 10.05f);
        Assert.True(stones.isPlaying);
        // The front-right wheel model must sit within 5 cm of the collider's world pose, so the
        // visible wheel follows the physics wheel.
        wheel.GetWorldPose(out var pose, out _);
        Assert.True(Vector3.Distance(pose, body.transform.Find("Wheel Front Right").position) < 0.05f);

        // leftCtrl brakes. One second brings the speed under 0.5, and the stones stop.
        run.Do("up w", "hold leftCtrl 1");
        Assert.True(body.linearVelocity.magnitude < 0.5f);
        Assert.False(stones.isPlaying);

        // Lifted 30 m, the rover has no ground contact. Holding a then spins it about its own
        // forward axis, which the dot product with transform.forward measures.
        body.position += Vector3.up * 30f;
        Physics.SyncTransforms();
        run.Do("wait 0.1", "hold a 0.3");
        Assert.True(Vector3.Dot(body.angularVelocity, body.transform.forward) > 0.3f);
    }

    [Fact]
    public void G15_JumpHasACooldownAndShieldAndThrustRunsOnLimitedEnergy()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var body = Rover(run);
        var shield = body.transform.Find("Shield Box").gameObject;
        var energy = body.transform.Find("Energy Gauge").GetComponent<Renderer>().material;

        // space jumps: the upward speed goes above 3 and the shield box shows at once.
        run.Do("key space");
        Assert.True(body.linearVelocity.y > 3f);
        Assert.True(shield.activeSelf);
        // A second jump one second later gives no new upward kick, because the cooldown has not
        // yet passed.
        run.Do("wait 1", "key space");
        Assert.True(body.linearVelocity.y < 1f);

        // Holding leftShift plays the EngineStart cue and lifts the rover. After 0.3 s the gauge's
        // _FillAmount is already under 0.2.
        Assert.Contains("♪ EngineStart", run.Do("down leftShift", "wait 0.3"));
        Assert.True(body.linearVelocity.y > 1f);
        Assert.True(energy.GetFloat("_FillAmount") < 0.2f);
        // 20 steps of thrust empty the tank: the engine stops while the key is still held.
        Assert.Contains("♪ EngineEnd", run.Do("wait 0.5"));

        // After the key is released and 2.5 s pass, the gauge reads exactly 0.5 and the shield is
        // off again.
        run.Do("up leftShift", "wait 2.5");
        Assert.Equal(0.5f, energy.GetFloat("_FillAmount"));
        Assert.False(shield.activeSelf);
    }

    [Fact]
    public void G16_HookZoomsAimsFiresGrabsIntoTheBedAndDropsOnRelease()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var body = Rover(run);
        var bed = body.GetComponent<RoverCargoBed>();
        var view = Camera.main.transform;
        var aim = run.Find<RoverAimController>();
        var target = body.transform.Find("Camera Target");
        // This is the camera's distance to the rover's Camera Target before zooming. Three scroll
        // steps must bring it below 80% of that.
        float far = Vector3.Distance(view.position, target.position);
        run.Do("scroll 3", "wait 1");
        Assert.True(Vector3.Distance(view.position, target.position) < far * 0.8f);

        var hook = body.GetComponentsInChildren<Transform>().First(t => t.name == "Hook");
        // The hook's resting local rotation, which it must return to once aiming stops.
        var rest = hook.localRotation;
        // Holding the right button starts aiming. The direction and the hook rotation are read
        // after 0.5 s, so only the drag's turn is measured.
        run.Do("down right", "wait 0.5");
        var before = aim.AimDirection;
        var turned = hook.rotation;
        // A 200-pixel horizontal drag must turn both the hook and the aim direction by 25–35°. The
        // field of view must narrow under 40, and the aim must stay within 1° of the camera's
        // forward.
        run.Do("drag 200 0", "wait 0.1");
        Assert.True(aim.IsAiming);
        Assert.InRange(Quaternion.Angle(turned, hook.rotation), 25f, 35f);
        Assert.True(run.Find<CinemachineCamera>().Lens.FieldOfView < 40f);
        Assert.InRange(Vector3.Angle(before, aim.AimDirection), 25f, 35f);
        Assert.True(Vector3.Angle(view.forward, aim.AimDirection) < 1f);

        // A package on the ground where the view looks.
        var ground = view.position + view.forward * ((view.position.y - 0.375f) / -view.forward.y);
        // The package goes where the view ray meets the plane y = 0.375. The distance along the
        // ray is (view.y − 0.375) / −forward.y: from 5.375 up, looking down at forward.y = −0.5,
        // that is 10 units.
        var first = Package(ground);
        // A left click fires the hook. After 0.05 s the rope's LineRenderer is on.
        run.Do("down left", "wait 0.05");
        Assert.True(body.GetComponentInChildren<LineRenderer>().enabled);
        // With the button held a full second, the hook pulls the package into the bed.
        run.Do("wait 1", "up left");
        Assert.True(bed.Contains(first));

        var second = Package(ground);
        // Released after only 0.25 s, the grab fails. The second package stays out of the bed with
        // gravity on and lies on the ground at a height of 0.3–0.45.
        run.Do("down left", "wait 0.25", "up left", "wait 1");
        Assert.False(bed.Contains(second));
        Assert.True(second.useGravity);
        Assert.InRange(second.position.y, 0.3f, 0.45f);
        // Letting go of the right button ends aiming and restores the hook's exact rest rotation.
        run.Do("up right");
        Assert.Equal(rest, hook.localRotation);
    }

    [Fact]
    public void G17_MagnetPullsAPackageInTheBedDownFasterThanGravity()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var magnet = run.Find<Magnit>().transform;
        // One package is placed 1.2 m above the magnet, and a control package at the same height 6
        // m to the side. After 0.3 s the first must be falling at least 1 m/s faster.
        var held = Package(magnet.position + Vector3.up * 1.2f);
        var free = Package(magnet.position + new Vector3(6f, 1.2f, 0f));
        run.Do("wait 0.3");
        Assert.True(held.linearVelocity.y < free.linearVelocity.y - 1f);
    }

    [Fact]
    public void G18_NotificationsTypeHoldAndShowOneLongMessageAtATime()
    {
        using var run = new GameRun("Game");
        // The four keys queue notifications. Half a second later the order notice is still typing
        // out, ending at "Мо", so its price has not appeared yet.
        run.Do("wait 3", "key n", "key m", "key m", "key n", "wait 0.5");
        var typing = CommandRunner.Look();
        Assert.Contains("Новый заказ: Мо", typing);
        Assert.DoesNotContain("12 400 кр.", typing);
        // Only one copy of the long message is on screen, although two were queued.
        Assert.Equal(1, Count(typing, "Слушай внимательно"));
        // The second long message waits, and the short one behind it waits too.
        Assert.Equal(2, Count(typing, "Диспетчер"));

        // Four seconds later the order notice is gone, the long message shows once, and the prompt
        // to open the info panel appears.
        run.Do("wait 4");
        var later = CommandRunner.Look();
        Assert.DoesNotContain("Новый заказ", later);
        Assert.Equal(1, Count(later, "так что не задерживайся и не болтай по пути."));
        Assert.Contains("Откройте инфопанель лунохода и выберите заказ.", later);
    }

    [Fact]
    public void G19_OverlayShowsTheDayCardThenPromptsAndTogglesTheControlsHint()
    {
        using var run = new GameRun("Game");
        run.Do("wait 1");
        var card = CommandRunner.Look();
        // At 1 s the day card is up and the controls prompt is not. "\r" is stripped so the check
        // works with either line ending.
        Assert.Contains("День 1\nТекущая квота", card.Replace("\r", ""));
        Assert.DoesNotContain("[I] Показать управление", card);

        run.Do("wait 3");
        var hud = CommandRunner.Look();
        Assert.Contains("[R] Начать день заново · остановите луноход", hud);
        Assert.Contains("[I] Показать управление", hud);

        run.Do("key i");
        var hint = CommandRunner.Look();
        Assert.Contains("Управление · [I] скрыть", hint);
        Assert.Contains("Left Shift\nРеактивный двигатель", hint.Replace("\r", ""));
        Assert.DoesNotContain("[I] Показать управление", hint);

        run.Do("key i");
        Assert.DoesNotContain("Управление ·", CommandRunner.Look());
    }

    [Fact]
    public void G20_DeliveryCenterGivesTheScriptedOrderSpawnsItPaysItAndSendsTheRoverHome()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        // g requests an order, and the scripted first one is fixed: from 1.12 to 1.3, with 1.12's
        // order marker switched on.
        Assert.Contains("Generate order. 1.12 Горизонт, Оранжерея (PickupPoint) -> 1.3 Горизонт, Склад снабжения (PickupPoint)", run.Do("key g"));
        Transform from = GameRun.Station("1.12"), to = GameRun.Station("1.3");
        Assert.True(Active(from, "1.12 Order Marker"));

        // The bed under the spawn point, so the packages drop into it.
        var rover = Place(run, from.Find("1.12 Out").position + new Vector3(0f, 0.3f, 1.2f));
        // After 0.2 s at the spawn point, the pickup prompt shows.
        Assert.Contains("[E] Забрать груз", run.Do("wait 0.2", "look"));
        // Half a second after e, only one package exists. By 1.5 s more there are two, the next
        // order is set and the prompt is gone.
        run.Do("key e", "wait 0.5");
        Assert.Single(Object.FindObjectsByType<Item>(FindObjectsSortMode.None));
        var picked = run.Do("wait 1.5", "look");
        Assert.Contains("Set new delivery order!", picked);
        Assert.DoesNotContain("Забрать груз", picked);
        var items = Object.FindObjectsByType<Item>(FindObjectsSortMode.None);
        Assert.Equal(2, items.Length);
        Assert.False(Active(from, "1.12 Order Marker"));
        Assert.True(Active(to, "1.3 Delivery Marker"));

        // All items and the rover move by one shared offset. The packages keep their place in the
        // bed while the rover jumps to 1.3's drop-off.
        var offset = to.Find("1.3 In").position + new Vector3(0f, 0.3f, 0f) - rover.position;
        foreach (var item in items) item.Rigidbody.position += offset;
        Place(run, rover.position + offset);
        // Delivering shows the prompt and a coefficient of 1, pays 50 onto a balance of 0, and
        // switches the delivery marker off.
        var delivery = run.Do("wait 0.2", "look", "key e", "wait 1");
        Assert.Contains("[E] Сдать груз", delivery);
        Assert.Contains("Coeff: 1", delivery);
        Assert.DoesNotContain("Сдать груз", run.Do("look"));
        Assert.Equal(50, run.Find<DataCenter>().Balance);
        Assert.False(Active(to, "1.3 Delivery Marker"));

        // After the delivery, g marks home. Stopping at the home spot (0, 0.3, -3) starts the next
        // day and hides the marker.
        run.Do("wait 1", "key g");
        var home = run.Find<Home>().transform;
        Assert.True(Active(home, "Home Marker"));
        Place(run, new Vector3(0f, 0.3f, -3f));
        Assert.Contains("Next day started", run.Do("wait 0.2"));
        Assert.False(Active(home, "Home Marker"));

        // The scripted start is free again once, as each random one is: six orders take all six points.
        var center = run.Find<DeliveryCenter>();
        // GenerateOrder is called directly, without the key. The seventh call must throw
        // ArgumentOutOfRangeException.
        for (int i = 0; i < 6; i++) center.GenerateOrder();
        Assert.Throws<System.ArgumentOutOfRangeException>(center.GenerateOrder);
    }

    [Fact]
    public void G21_RoverModelCrossFadesAKnownStateAndACylinderGetsItsBox()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var car = run.Find<CarAnimationController>();
        var animator = car.GetComponent<Animator>();
        // Animate starts a crossfade: the animator is in transition at once, no warning is logged,
        // and 0.2 s later the state is Drive.
        car.Animate("Drive");
        Assert.True(animator.IsInTransition(0));
        Assert.DoesNotContain("[warning]", run.Do("wait 0.2"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Drive"));

        // A cylinder package gets a BoxCollider of 0.6 × 0.7 × 0.6. Dropped from a height of 2,
        // its position settles at y 0.3–0.4.
        var cylinder = Package(new Vector3(5f, 2f, 0f), ItemType.CyllinderCargo);
        Assert.Equal(new Vector3(0.6f, 0.7f, 0.6f), cylinder.GetComponent<BoxCollider>().size);
        run.Do("wait 1.5");
        Assert.InRange(cylinder.position.y, 0.3f, 0.4f);
    }
}
