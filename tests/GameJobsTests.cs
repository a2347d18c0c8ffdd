/*
 * Covers a day's flow in the Game scene: the quota card, the info panel's order list, accepting,
 * pickup, delivery, ending the shift at home, the final relay and its ending, restart, pause and
 * saving. Place skips long drives by teleporting the rover to a station key such as "1.3",
 * optionally carrying every Item along. Day and Load start from a chosen day instead of a fresh
 * one: they queue a save the way the menu's Continue does, then load the scene. Screen text from
 * "look" is matched against exact strings, so wording or layout changes break these facts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The Game scene's jobs G1–G11, driven with the commands a user types.</summary>
public class GameJobsTests
{
    /// <summary>
    /// The key is resolved by GameRun.Station, for example "1.3" or "2.9".
    /// </summary>
    internal static Vector3 Station(string key) => GameRun.Station(key).position;

    /// <summary>Setup shortcut for a long drive: the rover (and what rides in its bed) jumps to a station.</summary>
    internal static void Place(GameRun run, Vector3 station, bool withCargo = false)
    {
        var body = run.Find<RoverDeliverySystem>().GetComponent<Rigidbody>();
        // The offset puts the rover 0.6 above the station point.
        var offset = station + new Vector3(0f, 0.6f, 0f) - body.position;
        // Cargo moves first by the same offset. This moves every Item in the scene, not only those
        // in the bed.
        if (withCargo) foreach (var item in Object.FindObjectsByType<Item>(FindObjectsSortMode.None)) item.Rigidbody.position += offset;
        body.position += offset;
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Builds a day with a quota of 200 and 300 s of oxygen. A balance of 250 already beats the
    /// quota, which G3 and G7 rely on. The rover starts 0.6 above the given point, as with Place.
    /// </summary>
    internal static CampaignDay Day(int day, int balance, Vector3 at, params string[] jobs) => new()
    {
        day = day, quota = 200, balance = balance, oxygen = 300f,
        jobs = jobs.Select(id => new CampaignJob { id = id }).ToList(),
        rover = new BodySnapshot { position = at + new Vector3(0f, 0.6f, 0f), rotation = Quaternion.identity },
    };

    /// <summary>Loads a campaign the way the menu's Continue hands it over, then waits out the day's fade.</summary>
    internal static void Load(CampaignDay day, int version = 2)
    {
        // The morning is a copy of the day, and a restart brings it back: G7 restarts to a balance
        // of 250. version defaults to 2.
        Gameplay.QueueMenuLoad(new CampaignSave { version = version, current = day, morning = day.Copy() });
        SceneManager.LoadScene("Game");
        // The wait runs through CommandRunner directly because no run's Do is at hand here.
        CommandRunner.Execute("wait 3.5");
    }

    /// <summary>
    /// Clicking the info panel and waiting 0.6 s opens it. The returned text includes the final
    /// look.
    /// </summary>
    internal static string OpenPanel(GameRun run) => run.Do("point Info Panel", "click", "wait 0.6", "look");

    /// <summary>
    /// Selects the Обсерватория row at 140$, the first story row in G1, and accepts it.
    /// </summary>
    private static string Accept(GameRun run) =>
        run.Do("point Info Panel", "click", "wait 0.6", "ui Обсерватория 140$", "wait 0.1", "ui Принять заказ", "wait 0.6", "look");

    [Fact]
    public void G1_DayStartsWithItsQuotaThenStoryJobsAndTwoRegularOnes()
    {
        using var run = new GameRun("Game");
        // At 0.8 s the card shows the quota, expected between 200 and 300. The later header check
        // reuses the exact number.
        var quota = Regex.Match(run.Do("wait 0.8", "look"), @"День 1\nТекущая квота (\d+)\$").Groups[1].Value;
        Assert.InRange(int.Parse(quota), 200, 300);
        var panel = run.Do("wait 3") + OpenPanel(run);
        Assert.Contains($"ДЕНЬ 1   ·   БАЛАНС 0$ / {quota}$", panel);
        // Rows are whole lines in brackets that end in "$". The first two are the fixed story
        // orders.
        var rows = Regex.Matches(panel, @"^\[(.+\$)\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] { "Горизонт, 3, Склад снабжения Селена, 9, Обсерватория 140$", "Горизонт, 12, Оранжерея Селена, 4, Медпункт 120$" }, rows.Take(2));
        var easy = new[] { "Горизонт, 12, Оранжерея Горизонт, 3, Склад снабжения 90$",
            "Горизонт, 3, Склад снабжения Селена, 4, Медпункт 120$", "Селена, 9, Обсерватория Селена, 4, Медпункт 80$" };
        // The other two rows must be two different entries from the three easy ones, and there are
        // four rows in all.
        Assert.Equal(2, rows.Skip(2).Distinct().Count(row => easy.Contains(row)));
        Assert.Equal(4, rows.Count);
    }

    [Fact]
    public void G2_InfoPanelOpensFramedAndClosesOnItsExitArea()
    {
        using var run = new GameRun("Game");
        Assert.Contains("ИнфоПанель", run.Do("wait 3.5", "look"));
        var open = OpenPanel(run);
        Assert.Contains("ДЕНЬ 1", open);
        Assert.DoesNotContain("ИнфоПанель", open);
        // Opening the panel frames it: its world position projects to within 5% of the screen
        // centre on both axes.
        var framed = Camera.main.WorldToScreenPoint(run.Find<RoverInfoPanel>().transform.position);
        Assert.InRange(framed.x / Screen.width, 0.45f, 0.55f);
        Assert.InRange(framed.y / Screen.height, 0.45f, 0.55f);
        // A click elsewhere keeps the panel open. Only the Exit area closes it and brings back the
        // ИнфоПанель prompt.
        Assert.Contains("ДЕНЬ 1", run.Do("mouse 960 540", "click", "wait 0.6", "look"));
        var closed = run.Do("point Exit", "click", "wait 0.6", "look");
        Assert.Contains("ИнфоПанель", closed);
        Assert.DoesNotContain("ДЕНЬ 1", closed);
    }

    [Fact]
    public void G3_HologramShowsDetailsAcceptOnlyForAnAcceptableOrderAndTheShiftEnd()
    {
        using var run = new GameRun("Game");
        // A balance of 250 against the 200 quota means the quota is met before any order, so the
        // panel offers to end the shift.
        Load(Day(1, 250, Vector3.zero, "story-1", "story-2", "easy-1", "easy-3"));
        var list = OpenPanel(run);
        Assert.Contains("Квота выполнена. Можете продолжить выполнять заказы или завершить смену.", list);
        Assert.Contains("[Завершить смену]", list);
        // Picking a row shows no details at once. They appear within 2 s.
        Assert.DoesNotContain("Антенный блок", run.Do("ui Обсерватория 140$", "look"));
        var details = run.Do("wait 2", "look");
        Assert.Contains("ОТКУДА  Горизонт, 3, Склад снабжения\nКУДА  Селена, 9, Обсерватория", details);
        // 02:26 is a limit of 146 seconds.
        Assert.Contains("Лимит 02:26\nСклад снабжения / Обсерватория Селены\n\nАнтенный блок и кабели для ретранслятора на обсерватории.", details);
        Assert.Contains("Параллелепипеды\n×2  ·  40 кг\n[Принять заказ]", details);
        run.Do("ui Принять заказ", "wait 0.6");
        // With an order under way, the list marks it "В пути" and offers neither accepting another
        // order nor ending the shift.
        var other = OpenPanel(run) + run.Do("ui Медпункт 120$", "wait 0.1", "look");
        Assert.Contains("Горизонт, 3, Склад снабжения Селена, 9, Обсерватория В пути]", other);
        Assert.Contains("Квота выполнена. Завершите текущий заказ.", other);
        Assert.DoesNotContain("Принять заказ", other);
        Assert.DoesNotContain("Завершить смену", other);
    }

    [Fact]
    public void G4_AcceptedOrderLeadsToItsOriginThenItsDestination()
    {
        using var run = new GameRun("Game");
        // After accepting, the panel closes and the objective points to the pickup station.
        var accepted = run.Do("wait 3.5") + Accept(run);
        Assert.DoesNotContain("ДЕНЬ 1", accepted);
        Assert.Contains("С\n43\n", accepted);
        Assert.DoesNotContain("\nВ\n", accepted);
        Assert.Contains("Заберите груз\nГоризонт, 3, Склад снабжения", accepted);
        // The compass's order marker must sit at x 110–125.
        var marker = (RectTransform)run.Find<RoverCompass>().transform.Find("Compass Scale/Order Marker");
        Assert.InRange(marker.anchoredPosition.x, 110f, 125f);
        // At 1.3, e loads the cargo and the objective moves on to the destination.
        Place(run, Station("1.3"));
        var loaded = run.Do("wait 0.3", "key e", "wait 0.3", "look");
        Assert.Contains("\n333\n", loaded);
        Assert.Contains("Груз получен\nВыдвигайтесь к месту доставки.\nСелена, 9, Обсерватория", loaded);
    }

    [Fact]
    public void G5_PickupPacksTheWholeOrderOrNothing()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3.5");
        Accept(run);
        Place(run, Station("1.3"));
        var box = StationsBuilder.Items().GetItem(ItemType.BoxCargo).Prefab;
        // Seven boxes loaded straight into the bed leave no room for the order's two packages.
        var filler = Enumerable.Range(0, 7).Select(_ => Object.Instantiate(box).Rigidbody).ToArray();
        Assert.True(run.Find<RoverCargoBed>().TryLoad(filler));
        // Pickup is refused and nothing spawns: the Item count stays at the seven fillers.
        var refused = run.Do("wait 0.3", "key e", "wait 1.5", "look");
        Assert.Contains("Мало места в кузове", refused);
        Assert.Contains("Заберите груз", refused);
        Assert.Equal(7, Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Length);
        // Removing one filler frees room. The next e loads both packages at once, because a pickup
        // takes the whole order or none of it.
        Object.Destroy(filler[6].gameObject);
        Assert.Contains("В кузове 2/2", run.Do("wait 0.1", "key e", "wait 0.3", "look"));
    }

    [Fact]
    public void G6_DeliveryStartsTheTimerOnDepartureAndPaysOnArrival()
    {
        using var run = new GameRun("Game");
        run.Do("wait 3.5");
        Accept(run);
        Place(run, Station("1.3"));
        // After loading, the timer still reads the full 02:26 and waits for departure.
        var loaded = run.Do("wait 0.3", "key e", "wait 1", "look");
        Assert.Contains("02:26", loaded);
        Assert.Contains("Таймер пойдёт с выездом", loaded);
        // Moved with its cargo to 2.9, the timer has run one second, to 02:25, and delivery is
        // offered.
        Place(run, Station("2.9"), withCargo: true);
        var arrived = run.Do("wait 1.2", "look");
        Assert.Contains("02:25", arrived);
        Assert.Contains("[E] Сдать груз · остановите луноход", arrived);
        // e pays 140 onto a balance of 0 and shows the delivery messages.
        var paid = run.Do("key e", "wait 3", "look");
        Assert.Equal(140, run.Find<DataCenter>().Balance);
        Assert.Contains("Радиосвязь\nДетали ретранслятора доставлены", paid);
        Assert.Contains("Оплата\n+140$", paid);
        Assert.Contains("Астроном Ли\nАнтенна на месте", paid);
    }

    [Fact]
    public void G7_ShiftEndsAtHomeWithTheQuotaPaidOrTheCampaignLost()
    {
        using var run = new GameRun("Game");
        // Day 1 is loaded at 1.3 with a balance of 250, above the 200 quota.
        Load(Day(1, 250, Station("1.3"), "story-1", "story-2", "easy-1", "easy-3"));
        OpenPanel(run);
        var returning = run.Do("ui Завершить смену", "wait 0.6", "look");
        Assert.Contains("С\n40\n", returning);
        Assert.Contains("Вернуться домой\nВыдвигайтесь в Горизонт, 7, Жилой модуль.", returning);
        // The balance is cut to 150, under the quota, so reaching home at 1.7 loses the campaign.
        run.Find<DataCenter>().RestoreBalance(150);
        Place(run, Station("1.7"));
        Assert.Contains("Деньги закончились", run.Do("wait 1", "look"));
        // The restart brings back the morning's 250. Reaching home then pays the quota, leaving
        // 250 − 200 = 50 for day 2.
        run.Do("ui Перезапустить текущий день", "wait 3.5");
        OpenPanel(run);
        run.Do("ui Завершить смену", "wait 0.6");
        Place(run, Station("1.7"));
        Assert.Contains("Квота выполнена\n\nДень 2\nТекущая квота", run.Do("wait 1.2", "look"));
        Assert.Equal(50, run.Find<DataCenter>().Balance);
    }

    [Fact]
    public void G8_FinalDayRunsTheChosenRelayWithOneBoxThenShowsTheEnding()
    {
        using var run = new GameRun("Game");
        // Day 2 starts with three successful story orders and returningHome set, and the rover is
        // then moved to 1.3.
        var day = Day(2, 500, Station("1.7"), "story-3", "story-4", "medium-1", "medium-2");
        day.successfulStory = new() { "story-1", "story-2", "story-3" };
        day.returningHome = true;
        Load(day);
        run.Do("wait 3.5");
        Place(run, Station("1.3"));
        run.Do("wait 1");
        OpenPanel(run);
        // The final route is listed once with 0/2 stages and takes the place of ending the shift.
        var relay = run.Do("ui Финальный маршрут", "wait 2", "look");
        Assert.Single(Regex.Matches(relay, @"^\[Финальный маршрут Селена, 9, Обсерватория 0/2\]$", RegexOptions.Multiline));
        Assert.Contains("Квота выполнена. Для завершения смены пройдите финальный маршрут.", relay);
        Assert.Contains("Этап 1/2 · Коробка для Селены", relay);
        Assert.DoesNotContain("Завершить смену", relay);
        // Stage 1 loads one box at 1.3.
        run.Do("ui Принять заказ", "wait 0.6", "key e", "wait 0.3");
        var box = run.Find<Item>();
        Place(run, Station("2.9"), withCargo: true);
        // At 2.9, two presses of e end stage 1 and begin stage 2. Assert.Same shows the same box
        // rides on and no new one is spawned.
        var second = run.Do("wait 0.3", "key e", "wait 0.3", "key e", "wait 0.3", "look");
        Assert.Contains("В кузове 1/1", second);
        Assert.Contains("Доставьте коробку\nВыдвигайтесь к месту доставки.\nАристарх, 5, Мастерская", second);
        Assert.Same(box, run.Find<Item>());
        Place(run, Station("3.5"), withCargo: true);
        run.Do("wait 0.3", "key e", "wait 0.3");
        Assert.Equal(450, run.Find<DataCenter>().Balance);
        OpenPanel(run);
        run.Do("ui Завершить смену", "wait 0.6");
        Place(run, Station("1.7"));
        // After the shift ends at home, the ending lists each line with its delivered and total
        // counts and its epilogue.
        var ending = run.Do("wait 3", "look");
        Assert.Contains("Кампания завершена\nОбщий сюжет · 2/2\nРетрансляторы работают, и посёлки Луны снова слышат друг друга.\n"
            + "Селена · 1/1\nСелена получила связь и лекарства, посёлок живёт спокойно.\n"
            + "Аристарх · 0/1\nРудник Аристарха закрыт, шахтёры уезжают в Горизонт.\n[Перезапустить]\n[Выйти в главное меню]", ending);
    }

    [Fact]
    public void G9_RestartAtHomeBringsBackTheMorning()
    {
        using var run = new GameRun("Game");
        var quota = Regex.Match(run.Do("wait 0.8", "look"), @"Текущая квота (\d+)\$").Groups[1].Value;
        run.Do("wait 3");
        Accept(run);
        // One second forward and one second braking move the rover off its start at z −3.
        run.Do("hold w 1", "hold leftCtrl 1");
        Assert.True(run.Find<RoverDeliverySystem>().transform.position.z > -2.5f);
        // r restarts the day: the card returns with the same quota, the rover is back at z −3
        // within 0.05, and no order remains accepted.
        Assert.Contains($"День 1\nТекущая квота {quota}$", run.Do("key r", "wait 0.8", "look"));
        Assert.Equal(-3f, run.Find<RoverDeliverySystem>().transform.position.z, 0.05f);
        Assert.Contains("Откройте инфопанель лунохода и выберите заказ.", run.Do("wait 3", "look"));
    }

    [Fact]
    public void G10_PauseFreezesTheGameAndOffersItsChoices()
    {
        using var run = new GameRun("Game");
        // escape pauses with timeScale 0 and lists the choices. A second escape resumes at 1.
        var paused = run.Do("wait 3.5", "key escape", "wait 0.5", "look");
        Assert.Contains("Пауза\n[Возобновить]\n[Пройти день заново]\n[Сохранить]\n[Загрузить]\n[Выйти в меню]", paused);
        Assert.Equal(0f, Time.timeScale);
        run.Do("key escape", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        // Leaving to the menu shows the main menu's new-game button.
        var menu = run.Do("key escape", "wait 0.5", "ui Выйти в меню", "wait 1", "look");
        Assert.Contains("[Новая игра]", menu);
    }

    [Fact]
    public void G11_SaveIsWrittenAndContinuedFromTheMenu()
    {
        using var run = new GameRun("Game");
        var quota = Regex.Match(run.Do("wait 0.8", "look"), @"Текущая квота (\d+)\$").Groups[1].Value;
        // Loading with no save reports that none exists yet.
        Assert.Contains("Сохранение ещё не создано", run.Do("wait 3", "key escape", "wait 0.5", "ui Загрузить", "look"));
        Assert.Contains("Игра сохранена", run.Do("ui Сохранить", "look"));
        run.Do("key escape", "wait 0.5");
        Accept(run);
        // Saving after accepting records story-1 as the active order in the save that
        // CampaignSave.Read returns.
        run.Do("key escape", "wait 0.5", "ui Сохранить");
        Assert.Equal("story-1", CampaignSave.Read().current.activeId);
        // A menu run on the same DataPath reads that save. Continue restores the same quota and
        // the accepted order's pickup objective.
        using var menu = new GameRun(Program.MenuScene, run.DataPath);
        var continued = menu.Do("ui Продолжить", "wait 1.5", "look");
        Assert.Contains($"День 1\nТекущая квота {quota}$", continued);
        Assert.Contains("Заберите груз", menu.Do("wait 3", "look"));
    }
}
