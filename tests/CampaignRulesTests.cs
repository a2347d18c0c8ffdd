/*
 * Checks the campaign catalogue's rules on small catalogues built from JSON. Catalog gives each
 * fact the same shape: a line named Альфа with one story order per day, a common line with orders
 * on days 1 and 8, no regular orders, and two endings whose stages both lead to Альфа. Each fact
 * calls one rule on that catalogue and compares the result to numbers worked by hand. TimeLimit is
 * the exception: it is checked on single orders parsed on their own.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The campaign catalogue's rules: tiers by day, time limits, ending choice and description.</summary>
public class CampaignRulesTests
{
    /// <summary>
    /// Orders a1..aN fall on days 1..N. For N up to 8, c8 keeps the last story day at 8. The first
    /// ending (epilogue "хорошо", stage "ok") and the second ("плохо", stage "bad") differ only in
    /// their texts and ids.
    /// </summary>
    private static CampaignOrders Catalog(int lineOrders) => JsonUtility.FromJson<CampaignOrders>(
        "{\"story\":[" + string.Join(",", Enumerable.Range(1, lineOrders).Select(i =>
            $"{{\"id\":\"a{i}\",\"day\":{i},\"line\":\"Альфа\"}}"))
        + ",{\"id\":\"c1\",\"day\":1,\"line\":\"Общий сюжет\"},{\"id\":\"c8\",\"day\":8,\"line\":\"Общий сюжет\"}],"
        + "\"regular\":[],\"endings\":["
        + "{\"epilogue\":\"хорошо\",\"stages\":[{\"id\":\"ok\",\"stage\":1,\"epilogue\":\"альфа жива\",\"destination\":{\"city\":\"Альфа\"}}]},"
        + "{\"epilogue\":\"плохо\",\"stages\":[{\"id\":\"bad\",\"stage\":1,\"epilogue\":\"альфа пуста\",\"destination\":{\"city\":\"Альфа\"}}]}]}");

    [Fact]
    public void TiersSplitTheDaysInThreeAndCapAtHard()
    {
        var catalog = Catalog(5);
        // The common order c8, not a5, sets the last story day.
        Assert.Equal(8, catalog.LastStoryDay);
        // Days 1–9 fall into three Easy, three Medium and three Hard days. Day 9 lies past the
        // last story day and is still Hard.
        Assert.Equal(new[] { OrderType.Easy, OrderType.Easy, OrderType.Easy, OrderType.Medium, OrderType.Medium, OrderType.Medium, OrderType.Hard, OrderType.Hard, OrderType.Hard },
            Enumerable.Range(1, 9).Select(catalog.DifficultyFor));
    }

    [Fact]
    public void TimeLimitsUseTheCityTableOrALocalFloorAndEndingsHaveNone()
    {
        // Only the city indices are set. "between" runs from city 0 to city 1, "local" starts and
        // ends in city 2, and "ending" is like "between" but carries stage 1.
        var between = JsonUtility.FromJson<CampaignOrder>("{\"origin\":{\"cityIndex\":0},\"destination\":{\"cityIndex\":1}}");
        var local = JsonUtility.FromJson<CampaignOrder>("{\"origin\":{\"cityIndex\":2},\"destination\":{\"cityIndex\":2}}");
        var ending = JsonUtility.FromJson<CampaignOrder>("{\"stage\":1,\"origin\":{\"cityIndex\":0},\"destination\":{\"cityIndex\":1}}");
        // For the same pair of cities, Hard gets half of the Easy limit: 146 against 73.
        Assert.Equal(146f, between.TimeLimit(OrderType.Easy, 5f));
        Assert.Equal(73f, between.TimeLimit(OrderType.Hard, 5f));
        // Inside one city the limit depends on the second argument: 10 gives 40 and 1000 gives
        // 127, so even a short local trip gets a floor of time.
        Assert.Equal(40f, local.TimeLimit(OrderType.Easy, 10f));
        Assert.Equal(127f, local.TimeLimit(OrderType.Easy, 1000f));
        // A stage above zero marks an ending order, and its expected limit is 0.
        Assert.Equal(0f, ending.TimeLimit(OrderType.Easy, 1000f));
    }

    [Fact]
    public void EndingStageNeedsThreeFifthsOfItsLineDelivered()
    {
        // With five Альфа orders the threshold is three fifths. Three delivered (3/5) picks the
        // good ending's "ok" stage; two (2/5) picks "bad". Single() also requires that exactly one
        // stage is chosen.
        var catalog = Catalog(5);
        Assert.Equal("ok", catalog.ChooseEndingStages(new[] { "a1", "a2", "a3" }).Single().id);
        Assert.Equal("bad", catalog.ChooseEndingStages(new[] { "a1", "a2" }).Single().id);
        // With nine orders, three fifths is 5.4, so five delivered falls short and the bad stage
        // is expected.
        var nine = Catalog(9);
        Assert.Equal("bad", nine.ChooseEndingStages(new[] { "a1", "a2", "a3", "a4", "a5" }).Single().id);
    }

    [Fact]
    public void EndingDescriptionFollowsTheCommonLinesLastDayAndPlayedStages()
    {
        var catalog = Catalog(5);
        // No stage has been played yet, and c8 and a1 are delivered. Each tuple holds the line,
        // its epilogue, the orders delivered on that line and the line's total.
        var lines = catalog.DescribeEndings(new[] { "c8", "a1" }, Enumerable.Empty<CampaignOrder>()).ToList();
        // The common line has 1 of 2 delivered. That one is c8, its last-day order, so the good
        // epilogue is expected.
        Assert.Equal(("Общий сюжет", "хорошо", 1, 2), lines[0]);
        // Альфа has 1 of 5 delivered, under three fifths, so its text comes from the bad ending's
        // stage.
        Assert.Equal(("Альфа", "альфа пуста", 1, 5), lines[1]);
        var played = catalog.endings[0].stages;
        // Once the ok stage has been played, Альфа's epilogue is taken from it, even though no
        // Альфа order was delivered.
        Assert.Equal("альфа жива", catalog.DescribeEndings(new[] { "c1" }, played).ToList()[1].epilogue);
        // The common line still has 1 of 2 delivered, but c1 is not its last-day order, so the bad
        // epilogue follows. The count alone does not decide.
        Assert.Equal("плохо", catalog.DescribeEndings(new[] { "c1" }, played).First().epilogue);
    }
}
