/// <summary>
/// Three order tiers, declared in order Easy, Medium, Hard.
/// </summary>
public enum OrderType
{
    Easy,
    Medium,
    Hard
}
