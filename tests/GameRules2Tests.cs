/*
 * Checks five game rules by calling components of the Game scene directly and comparing their
 * results with hand-worked numbers: DeliveryCenter's target choice and reward, NotificationHUD's
 * card queue, RadiationZone's bands and CarAnimationController's warnings. Each test opens its own
 * GameRun in a using block, so the engine is reset and the temporary data folder is removed when
 * the test ends.
 */
using System.Collections.Generic;
using System.Linq;
using _Project.Scripts.Hologram;
using UnityEngine;
using Xunit;

/// <summary>The rules under jobs G13, G18, G20 and G21: distance bands, late pay, the notification queue, radiation bands, animation warnings.</summary>
public class GameRules2Tests
{
    /// <summary>
    /// GameRun.Station takes the first transform whose name starts with the key plus a space, so
    /// "1.3" never matches "1.12 …"; First throws if no station has that key.
    /// </summary>
    private static PickupPoint Point(string key) => GameRun.Station(key).GetComponent<PickupPoint>();

    [Fact]
    public void TargetsComeFromTheNearFarOrMiddleBandAndNeverTheStartItself()
    {
        using var run = new GameRun("Game");
        var center = run.Find<DeliveryCenter>();
        // Draws 300 targets and keeps only the key before the first space. If picks vary, the
        // draws show every member of a band, and Distinct plus OrderBy let the expected arrays be
        // listed in string order, with 1.12 before 1.3.
        string[] Picks(OrderType type, Vector3 from) => Enumerable.Range(0, 300)
            .Select(_ => center.GetTarget(type, from).name.Split(' ')[0]).Distinct().OrderBy(k => k).ToArray();

        // From home the six stations sort 1.3/1.12 (40 m), 2.9, 3.5, 2.4, 3.2; bands of 3, 2 and 2.
        Assert.Equal(new[] { "1.12", "1.3", "2.9" }, Picks(OrderType.Easy, Vector3.zero));
        // The medium band is the next two stations by distance after the easy band.
        Assert.Equal(new[] { "2.9", "3.5" }, Picks(OrderType.Medium, Vector3.zero));
        // The hard band is the last two, the stations furthest from home.
        Assert.Equal(new[] { "2.4", "3.2" }, Picks(OrderType.Hard, Vector3.zero));
        // Starting at 1.3 removes it from the candidates, so easy draws yield only 1.12 and 2.9.
        Assert.Equal(new[] { "1.12", "2.9" }, Picks(OrderType.Easy, Point("1.3").transform.position));
    }

    [Fact]
    public void DeliveryPayIsFullOnTimeCutByLatenessPerItemAndZeroFromTwiceTheTime()
    {
        using var run = new GameRun("Game");
        var center = run.Find<DeliveryCenter>();
        // Each call builds a fresh order from 1.12 to 1.3 holding items priced 10 and 30, and
        // returns the Money that CalculateDeliveryReward writes into the info. The third OrderInfo
        // argument is the time limit: 100 pays in full and 200 pays nothing.
        int Pay(float delivered)
        {
            var order = new OrderInfo(Point("1.12"), Point("1.3"), 100f);
            var items = new List<Item>();
            foreach (var price in new[] { 10f, 30f })
            {
                var item = new GameObject("Package", typeof(Rigidbody), typeof(Item)).GetComponent<Item>();
                item.Initialize(ItemType.BoxCargo, price);
                order.AddItemInOrder(item);
                items.Add(item);
            }
            var info = new PostDeliveryInfo(order, items, new List<ItemType>(), delivered);
            center.CalculateDeliveryReward(info);
            return info.Money;
        }

        // On time, the order pays the full 10 + 30.
        Assert.Equal(40, Pay(100f));
        // 25 % late pays 0.75 of each item, each cut to whole money: 7 + 22.
        Assert.Equal(29, Pay(125f));
        // At twice the limit, pay has already fallen to nothing.
        Assert.Equal(0, Pay(200f));
        // Past twice the limit, pay stays at zero and never goes negative.
        Assert.Equal(0, Pay(260f));
        // The reward is also credited to the balance: 40 + 29 + 0 + 0 = 69.
        Assert.Equal(69, run.Find<DataCenter>().Balance);
    }

    [Fact]
    public void AtMostThreeCardsShowAndOnlyOneLongOneHoldingBackThoseBehindIt()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3");
        var hud = NotificationHUD.Instance;
        // Five short cards are pushed at once, and only the first three may appear.
        for (int i = 1; i <= 5; i++) hud.Push($"Гонец{i}", "коротко");
        run.Do("wait 0.1");
        var screen = CommandRunner.Look();
        // Where keeps the order 1 to 5, so this also proves that the cards shown are the earliest
        // three.
        Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(1, 5).Where(i => screen.Contains($"Гонец{i}")));

        // Empties the queue so the second half starts without cards left over from the first.
        hud.ClearNotifications();
        // 120 characters count as long, 119 do not.
        hud.Push("Длинное1", new string('а', 120));
        hud.Push("Среднее", new string('б', 119));
        // Длинное2 is the second long card, so it waits while Длинное1 is shown.
        hud.Push("Длинное2", new string('в', 120));
        // Короткое is short but is queued behind Длинное2, so it is held back as well.
        hud.Push("Короткое", "коротко");
        run.Do("wait 0.1");
        screen = CommandRunner.Look();
        Assert.Contains("Длинное1", screen);
        Assert.Contains("Среднее", screen);
        Assert.DoesNotContain("Длинное2", screen);
        Assert.DoesNotContain("Короткое", screen);
    }

    [Fact]
    public void RadiationFallsBandByBandFromTheMapCornerOutIgnoringHeight()
    {
        using var run = new GameRun("Game");
        var zone = run.Find<RadiationZone>();
        // The zone's centre is the ground's south-east corner; the diagonal runs toward home.
        Vector3 At(float distance, float height = 0f) =>
            new Vector3(450f, height, -450f) + new Vector3(-1f, 0f, 1f) * (distance / Mathf.Sqrt(2f));

        // Radii from the scene: high 315.2, medium 490.0, low 600.0.
        var expected = new (float distance, RadiationLevel level, float value)[]
        {
            (0f, RadiationLevel.High, 25f), (315f, RadiationLevel.High, 5f), (316f, RadiationLevel.Medium, 5f),
            (402.6f, RadiationLevel.Medium, 3f), (489f, RadiationLevel.Medium, 1f), (491f, RadiationLevel.Low, 1f),
            (545f, RadiationLevel.Low, 0.6f), (601f, RadiationLevel.Normal, 0.2f), (900f, RadiationLevel.Normal, 0.2f),
        };
        // Both GetReading and GetLevel must agree on the band. Readings fall linearly inside a
        // band: 402.6 lies midway between 315.2 and 490.0 and reads 3, midway between that band's
        // 5 and 1.
        foreach (var (distance, level, value) in expected)
        {
            var (actual, reading) = zone.GetReading(At(distance));
            Assert.Equal(level, actual);
            Assert.Equal(level, zone.GetLevel(At(distance)));
            Assert.InRange(reading, value - 0.06f, value + 0.06f);
        }
        // Height is ignored, so a point 300 up at the centre still reads the full High 25.
        Assert.Equal((RadiationLevel.High, 25f), zone.GetReading(At(0f, 300f)));

        // When disabled, the zone reports Normal even at its centre.
        zone.enabled = false;
        Assert.Equal(RadiationLevel.Normal, zone.GetLevel(At(0f)));
    }

    [Fact]
    public void AnimationWarnsOnEmptyOrUnknownStatesAndKeepsItsState()
    {
        using var run = new GameRun("Game");
        var car = run.Find<CarAnimationController>();
        var animator = car.GetComponent<Animator>();
        // A state on another layer: only the base layer is searched.
        animator.AddState("Wave", 1f, 1);
        // Returns only the text printed since this call began.
        string Said(string state)
        {
            int start = run.Printed.Length;
            car.Animate(state);
            return run.Printed[start..];
        }

        // A name made only of whitespace counts as empty.
        Assert.Contains("[warning] Animation state name is empty.", Said(" "));
        // A null name gets the same empty-name warning.
        Assert.Contains("[warning] Animation state name is empty.", Said(null));
        Assert.Contains("[warning] Animation state 'Fly' was not found.", Said("Fly"));
        Assert.Contains("[warning] Animation state 'Wave' was not found.", Said("Wave"));
        // After the failed calls, the animator has started no transition and is still in Idle.
        Assert.False(animator.IsInTransition(0));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
    }
}
