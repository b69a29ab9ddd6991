/*
 * Holds three optional visual prices for a material, fixed at construction and read-only
 * afterwards.
 */
namespace Bestmix.Domain.Dtos.MaterialEvaluation;

public class MaterialEvaluationVisualPriceData
{
    /// <summary>
    /// Each argument is stored unchanged, so a null price stays null and callers must check each
    /// price separately.
    /// </summary>
    public MaterialEvaluationVisualPriceData(double? materialVisualPriceBeforeStorageLossCorrection, double? materialVisualPriceOnDM, double? materialVisualPriceOnPercentDMBeforeStorageLossCorrection)
    {
        MaterialVisualPriceBeforeStorageLossCorrection = materialVisualPriceBeforeStorageLossCorrection;
        MaterialVisualPriceOnDM = materialVisualPriceOnDM;
        MaterialVisualPriceOnPercentDMBeforeStorageLossCorrection = materialVisualPriceOnPercentDMBeforeStorageLossCorrection;
    }

    public double? MaterialVisualPriceBeforeStorageLossCorrection { get; }
    public double? MaterialVisualPriceOnDM { get; }
    public double? MaterialVisualPriceOnPercentDMBeforeStorageLossCorrection { get; }
}
