/*
 * Builds a comparison table of consolidated material composition across a formula's snapshots. The
 * main formula and the formula stored in each snapshot are consolidated through
 * ConsolidatedCompositionRowHelper and sorted by descending VisualAmountAbsolute. Every distinct
 * material found in any of them gets one output row, and that row receives one value per snapshot,
 * keyed by the snapshot's creation time.
 */
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.HasSnapshots;

namespace Bestmix.Business.Helpers.Snapshot;

public class SnapshotComparisonConsolidatedCompositionRowHelper
{
    private readonly BestmixSharedBusinessServices _businessServices;

    public SnapshotComparisonConsolidatedCompositionRowHelper(BestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Appends rows to the given collection. The main formula supplies only row descriptors and row
    /// order; the per-snapshot values come from the snapshots alone.
    /// </summary>
    public void AddConsolidatedCompositionRows(Formula mainFormula, SnapshotConsolidatedCompositionRowCollection consolidatedCompositionRows)
    {
        var consolidatedCompositionRowHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(_businessServices);  
        
        // A null VisualAmountAbsolute counts as -1, so amounts 3.5, 1.0 and null sort as 3.5, 1.0,
        // null.
        var consolidatedCompositionRowsMainFormula = consolidatedCompositionRowHelper.ConsolidateComposition(mainFormula).OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
        
        var consolidatedCompositionRowDictAllFormulas = new Dictionary<DateTime, List<ConsolidatedCompositionRow>>();
        foreach (var snapshotData in mainFormula.Snapshots)
        {
            // The cast throws InvalidCastException if a snapshot's entity is not a Formula.
            var formula = (Formula)snapshotData.Entity;
            var consolidatedCompositionRowsPerFormula = consolidatedCompositionRowHelper.ConsolidateComposition(formula).OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
            // Dictionary.Add throws ArgumentException if two snapshots share the same CreatedOn.
            consolidatedCompositionRowDictAllFormulas.Add(snapshotData.CreatedOn,consolidatedCompositionRowsPerFormula);
        }

        // This flattened list is the fallback source for materials that appear only in snapshots.
        var allConsolidatedCompositionRows = consolidatedCompositionRowDictAllFormulas.SelectMany(x => x.Value).ToList();
        
        // Get unieke MaterialIds uit alle tabellen
        var allMaterialIds = consolidatedCompositionRowsMainFormula.Select(x => x.MaterialTypedId)
            .Union(allConsolidatedCompositionRows.Select(x => x.MaterialTypedId));
            
        // Loop door alle unieke MaterialIds
        foreach (var materialTypedId in allMaterialIds)
        {
            // Zoek eerst in MainFormula, als niet gevonden dan in AllFormulas
            var materialRow = consolidatedCompositionRowsMainFormula.Find(x => x.MaterialTypedId == materialTypedId) ?? allConsolidatedCompositionRows.Find(x => x.MaterialTypedId == materialTypedId);

            // Name, id and concentrate flag come from the main formula's row when it has the
            // material, otherwise from the first snapshot row that has it.
            var consolidatedCompositionRow = new SnapshotConsolidatedCompositionRow(materialRow.MaterialTypeName,materialRow.MaterialId, materialRow.IsConcentrate) { NrOfDecimals = 4 };

            foreach (var dateTimeWithEntries in consolidatedCompositionRowDictAllFormulas)
            {
                // Find returns null when this snapshot lacks the material, and a value is still
                // added with that null, so every row has exactly one entry per snapshot.
                var consolidatedCompositionValue = dateTimeWithEntries.Value.Find(x => x.MaterialTypedId == materialTypedId);

                consolidatedCompositionRow?.ConsolidatedCompositionValues.Add(new SnapshotConsolidatedCompositionValue(dateTimeWithEntries.Key, consolidatedCompositionValue, consolidatedCompositionRow.NrOfDecimals));
            }

            consolidatedCompositionRows.Add(consolidatedCompositionRow);
        }
    }
}
