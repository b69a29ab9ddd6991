/*
 * Holds the constraint type names used by import/export as string constants. Each value comes from
 * nameof, so it equals its own identifier; for example, OnDM holds "OnDM".
 */
namespace Bestmix.ImportExport.Business.Helpers;

public static class ImportExportConstraintTypeNameHelper
{
    /// <summary>
    /// Renaming any constant here also changes its string value.
    /// </summary>
    public const string Weight = nameof(Weight);
    public const string DM = nameof(DM);
    public const string OnProduct = nameof(OnProduct);
    public const string OnDM = nameof(OnDM);
    public const string OnRef = nameof(OnRef);
    public const string Percentage = nameof(Percentage);
    public const string PercentageDM = nameof(PercentageDM);
    public const string PercentageRef = nameof(PercentageRef);
    public const string PercentageExternalSum = nameof(PercentageExternalSum);
    public const string PercentageConcentrate = nameof(PercentageConcentrate);
    public const string Absolute = nameof(Absolute);
    public const string Count = nameof(Count);
    public const string Amount = nameof(Amount);
}
