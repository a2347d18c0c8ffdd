/*
 * Holds campaign order data and derives schedule values from it. CampaignOrders chooses each
 * ending stage by checking how many story orders in a city's line were completed against a 60%
 * threshold. DescribeEndings turns those choices into display rows. CampaignOrder works out a time
 * limit from its city pair and a difficulty tier, using a fixed distance table, and lists its
 * cargo as item types. All these types are marked Serializable for Unity's serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
internal sealed class CampaignOrders
{
    public CampaignOrder[] story, regular;
    public CampaignEnding[] endings;
    /// <summary>
    /// Max throws if story is empty.
    /// </summary>
    public int LastStoryDay => story.Max(order => order.day);

    /// <summary>
    /// Splits days into three bands: with LastStoryDay 10, day 1 gives 0, day 4 gives 9/11 = 0, day
    /// 5 gives 12/11 = 1, and day 10 gives 27/11 = 2; Min caps any later day at 2.
    /// </summary>
    public OrderType DifficultyFor(int day) =>
        (OrderType)Mathf.Min(2, ((day - 1) * 3) / (LastStoryDay + 1));

    public IEnumerable<CampaignOrder> ChooseEndingStages(IEnumerable<string> successfulStory)
    {
        var completed = new HashSet<string>(successfulStory);
        var storyBySettlement = story.ToLookup(order => order.line);
        // endings[0] holds the success stages and endings[1] the failure stages, matched by stage
        // number; ToDictionary throws on duplicate stage numbers, and the lookup below throws if a
        // stage has no failure counterpart.
        var failureByStage = endings[1].stages.ToDictionary(order => order.stage);
        foreach (var stage in endings[0].stages.OrderBy(order => order.stage))
        {
            // Story orders are grouped by line, and a stage's destination city name serves as the
            // line key.
            var deliveries = storyBySettlement[stage.destination.city];
            int total = deliveries.Count();
            int delivered = deliveries.Count(order => completed.Contains(order.id));
            yield return HasSuccessfulEnding(delivered, total) ? stage : failureByStage[stage.stage];
        }
    }

    public IEnumerable<(string title, string epilogue, int delivered, int total)> DescribeEndings(
        IEnumerable<string> successfulStory, IEnumerable<CampaignOrder> playedStages)
    {
        var completed = new HashSet<string>(successfulStory);
        var storyByLine = story.ToLookup(order => order.line);
        var playedByStage = playedStages.ToLookup(order => order.stage);

        // The shared line's outcome depends only on whether its latest-day order was completed;
        // First throws if that line has no orders.
        var commonLine = storyByLine["Общий сюжет"];
        var final = commonLine.OrderByDescending(order => order.day).First();
        var ending = completed.Contains(final.id) ? endings[0] : endings[1];
        yield return (
            "Общий сюжет",
            ending.epilogue,
            commonLine.Count(order => completed.Contains(order.id)),
            commonLine.Count());

        foreach (var selected in ChooseEndingStages(completed))
        {
            // A played stage with the same stage number takes precedence over the newly chosen
            // one, so the shown epilogue follows what was actually played.
            var shown = playedByStage[selected.stage].FirstOrDefault() ?? selected;
            var city = shown.destination.city;
            var cityLine = storyByLine[city];
            yield return (
                city,
                shown.epilogue,
                cityLine.Count(order => completed.Contains(order.id)),
                cityLine.Count());
        }
    }

    /// <summary>
    /// Success needs at least 60% delivered: 3 of 5 gives 15 &gt;= 15, 2 of 4 gives 10 &lt; 12, and
    /// a line with no orders never succeeds.
    /// </summary>
    static bool HasSuccessfulEnding(int delivered, int total) => total > 0 && delivered * 5 >= total * 3;
}

[Serializable]
internal sealed class CampaignEnding
{
    public string title, epilogue;
    public CampaignOrder[] stages;
}

[Serializable]
internal sealed class CampaignOrder
{
    /// <summary>
    /// Symmetric table indexed by origin and destination cityIndex, with zero on the diagonal for
    /// same-city trips.
    /// </summary>
    static readonly int[,] Distances =
    {
        { 0, 1150, 1500, 1800, 2500, 2150, 1150, 2100 },
        { 1150, 0, 350, 650, 1850, 1850, 2300, 2600 },
        { 1500, 350, 0, 300, 1500, 1500, 1900, 2200 },
        { 1800, 650, 300, 0, 1200, 1200, 1600, 1900 },
        { 2500, 1850, 1500, 1200, 0, 1150, 1350, 700 },
        { 2150, 1850, 1500, 1200, 1150, 0, 1000, 1500 },
        { 1150, 2300, 1900, 1600, 1350, 1000, 0, 950 },
        { 2100, 2600, 2200, 1900, 700, 1500, 950, 0 },
    };

    public string id;
    public int day, stage;
    public OrderType difficulty;
    public string line;
    public string title, contents, sender, recipient;
    public CampaignAddress origin, destination;
    public int boxes, blocks, cylinders, reward;
    public string success, failure;
    public string radioSuccess, radioFailure;
    public string epilogue;

    /// <summary>
    /// Orders with neither a positive day nor a positive stage count as regular.
    /// </summary>
    public bool IsStory => day > 0 || stage > 0;
    public bool IsEndingStage => stage > 0;
    public int PackageCount => boxes + blocks + cylinders;
    public float TimeLimit(OrderType tier, float localDistance)
    {
        // Ending stages have no time limit and return 0.
        if (IsEndingStage)
            return 0f;
        int distance = Distances[origin.cityIndex, destination.cityIndex];
        // Easier tiers get a larger factor and so longer limits; any tier other than Easy or
        // Medium uses 60.
        int speedLimit = tier == OrderType.Easy ? 120 : tier == OrderType.Medium ? 90 : 60;
        // Same-city example: Easy with localDistance 200 gives ceil(200*120/950) = 26, raised to
        // the floor of 120/3 = 40.
        if (distance == 0)
            return Mathf.Max(
                speedLimit / 3,
                Mathf.CeilToInt(localDistance * speedLimit / 950f));
        // Easy between cities 0 and 1: 1150*120/950 ≈ 145.3, rounded up to 146.
        return Mathf.CeilToInt(distance * speedLimit / 950f);
    }
    /// <summary>
    /// Yields one entry per package: boxes first, then blocks, then cylinders.
    /// </summary>
    public IEnumerable<ItemType> Packages()
    {
        for (int i = 0; i < boxes; i++)
            yield return ItemType.BoxCargo;
        for (int i = 0; i < blocks; i++)
            yield return ItemType.ParallelogramCargo;
        for (int i = 0; i < cylinders; i++)
            yield return ItemType.CyllinderCargo;
    }
}

[Serializable]
internal sealed class CampaignAddress
{
    public int cityIndex, building;
    public string city, name;
    /// <summary>
    /// Key uses a one-based city number: cityIndex 2 with building 5 gives "3.5".
    /// </summary>
    public string Key => $"{cityIndex + 1}.{building}";
    public string Label => $"{city}, {building}, {name}";
}
