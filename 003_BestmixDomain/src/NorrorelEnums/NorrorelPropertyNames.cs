namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Property names the nutrient constraint collections raise PropertyChanged for.
/// </summary>
public static class NorrorelPropertyNames
{
    public const string FormulaId = "FormulaId";
    public const string ConstraintType = "ConstraintType";
}
