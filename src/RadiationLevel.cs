/// <summary>
/// Radiation levels: Normal first, then Low, Medium and High.
/// </summary>
internal enum RadiationLevel
{
    Normal,
    Low,
    Medium,
    High
}
