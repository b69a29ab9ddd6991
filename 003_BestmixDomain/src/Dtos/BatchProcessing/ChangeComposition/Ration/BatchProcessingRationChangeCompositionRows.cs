/*
 * Groups the three row lists of one ration change of composition: by material, by ration, and by
 * ration and material. The constructor stores the lists as given, with no copy or null check, and
 * the get-only properties return those same instances.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

public class BatchProcessingRationChangeCompositionRows
{
    public BatchProcessingRationChangeCompositionRows(
        List<BatchProcessingRationChangeCompositionPerMaterialRow> valuesByMaterialsRows,
        List<BatchProcessingRationChangeCompositionPerRationRow> valuesByRationsRows,
        List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> valuesByRationsAndMaterialsRows)
    {
        ValuesByMaterialsRows = valuesByMaterialsRows;
        ValuesByRationsRows = valuesByRationsRows;
        ValuesByRationsAndMaterialsRows = valuesByRationsAndMaterialsRows;
    }

    public List<BatchProcessingRationChangeCompositionPerMaterialRow> ValuesByMaterialsRows { get; }
    public List<BatchProcessingRationChangeCompositionPerRationRow> ValuesByRationsRows { get; }
    public List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> ValuesByRationsAndMaterialsRows { get; }
}
