namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// None leaves rows with equal sort values in no defined order; HasId breaks those ties.
/// </summary>
public enum NorrorelGridSortEqualValueTieBreaker
{
    None,
    HasId,
    // Other names the callers use for the members above.
    Id = HasId
}
