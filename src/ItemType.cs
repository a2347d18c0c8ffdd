/// <summary>
/// Three cargo item kinds, one per shape: box, cylinder, parallelogram.
/// </summary>
public enum ItemType
{
    BoxCargo,
    CyllinderCargo,
    ParallelogramCargo
}
