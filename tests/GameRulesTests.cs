/*
 * Checks Game-scene rules through full runs. CampaignSave validation refuses bad saves, a
 * version-1 final-day save moves on to the next ending stage, late pay is computed on a real
 * delivery, and the rover's cargo bed loads all or nothing. Day, Station and Load come from
 * GameJobsTests through the static using. Each Load replaces the running day, so every delivery
 * here starts from the balance set in its own save.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameJobsTests;

/// <summary>The rules the Game scene's jobs rest on: save checks, late pay and the cargo bed.</summary>
public class GameRulesTests
{
    [Fact]
    public void BadSavesAreRefusedAndAGoodOneLoads()
    {
        using var run = new GameRun("Game");
        // Escape opens the menu whose Сохранить and Загрузить buttons the loop below clicks.
        run.Do("wait 3.5", "key escape", "wait 0.5");
        // Each fault breaks one field of an otherwise valid save, and every one must be refused on
        // load.
        Action<CampaignSave>[] faults =
        {
            s => s.version = 3,
            s => s.current.quota = 199,
            s => s.current.day = 4,
            s => s.current.jobs.RemoveRange(1, s.current.jobs.Count - 1),
            s => s.current.jobs[0].id = "nobody",
            s => s.morning.balance = -1,
            s => { s.current.activeId = s.current.jobs[0].id; s.current.jobs[0].result = JobResult.Delivered; },
            s => { s.current.activeId = "story-1"; s.current.spawned = true; },
            s => { s.current.returningHome = true; s.current.balance = s.current.quota - 1; },
        };
        // Each round saves afresh, so every fault is applied to a good save rather than to the
        // previous broken one.
        foreach (var fault in faults)
        {
            Assert.Contains("Игра сохранена", run.Do("ui Сохранить", "look"));
            var save = CampaignSave.Read();
            fault(save);
            save.Write();
            Assert.Contains("Не удалось загрузить сохранение", run.Do("ui Загрузить", "look"));
        }
        // A file that is not valid JSON is refused with the same message.
        System.IO.File.WriteAllText(System.IO.Path.Combine(run.DataPath, "campaign.json"), "{ not json");
        Assert.Contains("Не удалось загрузить сохранение", run.Do("ui Загрузить", "look"));
        // A plain save and load must succeed; once it does, Пауза is gone from the screen.
        run.Do("ui Сохранить", "ui Загрузить", "wait 1");
        Assert.DoesNotContain("Пауза", run.Do("look"));
    }

    [Fact]
    public void Version1FinalDaySavesMoveToTheNextEndingStage()
    {
        using var run = new GameRun("Game");
        CampaignDay FinalDay(string active)
        {
            var day = Day(3, 250, Station("2.9"), "ending-ok-1", "ending-ok-2", "hard-1", "hard-2");
            day.successfulStory = new() { "story-1", "story-2", "story-3", "story-4" };
            day.activeId = active;
            return day;
        }
        // The same delivered final day shows the orders prompt as version 2 but moves to the next
        // stage as version 1.
        var delivered = FinalDay("");
        delivered.jobs[0].result = JobResult.Delivered;
        Load(delivered, version: 2);
        Assert.Contains("Заказы\nОткройте инфопанель", run.Do("look"));
        Load(delivered, version: 1);
        Assert.Contains("Заберите пополненную коробку\nСелена, 9, Обсерватория", run.Do("look"));
        var carrying = FinalDay("ending-ok-1");
        carrying.spawned = carrying.departed = true;
        carrying.elapsed = 50f;
        // One cargo body sits in the rover bed, 1.3 up and 1.16 back, as if being carried.
        carrying.cargo.Add(new BodySnapshot { position = carrying.rover.position + new Vector3(0f, 1.3f, -1.16f), rotation = Quaternion.identity });
        Load(carrying, version: 1);
        Assert.Contains("Заберите пустую коробку", run.Do("look"));
        // The loaded save spawns no cargo Item; the loose body from the save is not restored.
        Assert.Null(run.Find<Item>());
    }

    [Fact]
    public void LatePayFallsFromFullAtTheLimitToNothingAtTwiceItAndMissingPackagesFail()
    {
        using var run = new GameRun("Game");
        // Builds day 1 with story-1 active, already departed and the given time spent, and with
        // two bodies side by side at x ±0.49 in the bed. dropOne moves one of them 6 m sideways
        // before e is pressed.
        string Deliver(float elapsed, bool dropOne = false)
        {
            var day = Day(1, 0, Station("2.9"), "story-1", "story-2", "easy-1", "easy-3");
            day.activeId = "story-1";
            day.spawned = day.departed = true;
            day.elapsed = elapsed;
            foreach (var x in new[] { -0.49f, 0.49f })
                day.cargo.Add(new BodySnapshot { position = day.rover.position + new Vector3(x, 1.3f, -1.16f), rotation = Quaternion.identity });
            Load(day);
            if (dropOne) run.Find<Item>().Rigidbody.position += new Vector3(6f, 0f, 0f);
            return run.Do("wait 0.2", "key e", "wait 2", "look");
        }
        // The easy limit from Горизонт to Селена is 146 s, and a second of play passes before the
        // delivery: 144.9 lands just inside the limit, 145.1 just past it, 217.5 near 1.5 times it.
        Assert.Contains("Детали ретранслятора доставлены", Deliver(144.9f));
        // On time, the delivery pays 140 in full.
        Assert.Equal(140, run.Find<DataCenter>().Balance);
        // With the one second added, 145.1 becomes 146.1, or 0.1 late: 140·(1 − 0.1/146) ≈ 139.9,
        // which is cut to 139. 217.5 becomes 218.5, or 72.5 late: 140·(1 − 72.5/146) ≈ 70.5, which
        // is cut to 70.
        foreach (var (elapsed, pay) in new[] { (145.1f, 139), (217.5f, 70) })
        {
            Deliver(elapsed);
            Assert.Equal(pay, run.Find<DataCenter>().Balance);
        }
        // 292 plus one second is 293, past twice the limit of 146 (292). At 10 s, the delivery
        // fails only because one package was moved away.
        foreach (var (elapsed, dropOne) in new[] { (292f, false), (10f, true) })
        {
            var unpaid = Deliver(elapsed, dropOne);
            Assert.Contains("Ретранслятор остался без деталей", unpaid);
            Assert.DoesNotContain("Оплата", unpaid);
            Assert.Equal(0, run.Find<DataCenter>().Balance);
            // The CargoLost sound plays only when a package was actually lost, not on a late
            // failure.
            Assert.Equal(dropOne, unpaid.Contains("♪ CargoLost"));
        }
    }

    [Fact]
    public void CargoBedHoldsEightLoadsAllOrNothingAndStacksOnThePackagesBelow()
    {
        using var run = new GameRun("Game");
        run.Do("wait 1");
        var bed = run.Find<RoverCargoBed>();
        var items = StationsBuilder.Items();
        // Places each copy 2 m apart along x at height 1, so the bodies start apart from each
        // other.
        Rigidbody[] Spawn(ItemType type, int count) => Enumerable.Range(0, count).Select(i =>
            UnityEngine.Object.Instantiate(items.GetItem(type).Prefab, new Vector3(10f + 2f * i, 1f, 0f), Quaternion.identity).Rigidbody).ToArray();
        var boxes = Spawn(ItemType.BoxCargo, 6);
        var blocks = Spawn(ItemType.ParallelogramCargo, 3);
        // Six boxes load, leaving room for exactly two more loads: eight in all.
        Assert.True(bed.TryLoad(boxes));
        Assert.True(bed.HasSpace(2));
        Assert.False(bed.HasSpace(3));
        var before = boxes.Concat(blocks).Select(b => b.position).ToArray();
        // Three blocks do not fit, and the refusal moves no body at all: all or nothing.
        Assert.False(bed.TryLoad(blocks));
        Assert.Equal(before, boxes.Concat(blocks).Select(b => b.position));
        // boxes[0] is already aboard, so only the two blocks need room. They fill the last two
        // places, and blocks[0] stacks on a box.
        Assert.True(bed.TryLoad(new[] { boxes[0], blocks[0], blocks[1] }));
        var rover = bed.transform;
        // A box 0.75 high on the floor at 0.755, then an upright block 0.9 high, each 0.025 clear.
        var stacked = rover.InverseTransformPoint(blocks[0].position);
        // 0.755 + 0.025 + 0.75 + 0.025 + 0.45 = 2.005: the block's centre sits half its 0.9 height
        // above the box top and its clearance.
        Assert.Equal(0.755f + 0.025f + 0.75f + 0.025f + 0.45f, stacked.y, 0.01f);
        // The stacked block keeps the bed's row depth of −1.16.
        Assert.Equal(-1.16f, stacked.z, 0.01f);
    }
}
