/*
 * Builds bin-allocation summary rows for internal material constraints, one group of rows per
 * site. For each site with at least one constraint it creates four rows (usage, number used,
 * minimum, maximum). It then appends one column value per constraint to each of those rows, so all
 * four rows share the same column order. Before a constraint's values are read, the visual bounds
 * of MainComb constraints are copied from their stored minimum and maximum. The finished rows are
 * appended to the caller's collection site by site, in the dictionary's enumeration order.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Multiblend;

public static class RecipeMultiblendMaterialBinAllocationRowHelper
{
    /// <summary>
    /// Adds summary rows for bin allocation constraints grouped by site.
    /// Each site gets its own set of summary rows (Internal Constraint Usage, Number Used, Minimum, Maximum)
    /// with no row title, containing one constraint per column defined on that site.
    /// </summary>
    /// <param name="result">The collection to add the summary rows to.</param>
    /// <param name="internalMaterialContraintsBySiteId">The internal constraints grouped by site ID.</param>
    /// <param name="mappedDimensionId">The mapped dimension ID.</param>
    public static void AddSummaryRowsForBinAllocationConstraints(RecipeMultiblendMaterialBinAllocationRowCollection result, Dictionary<int, List<FormulaProjectInternalMaterialConstraint>> internalMaterialContraintsBySiteId, int? mappedDimensionId)
    {
        // A site whose constraint list is empty is skipped entirely and contributes no rows.
        foreach (KeyValuePair<int, List<FormulaProjectInternalMaterialConstraint>> kvp in internalMaterialContraintsBySiteId)
        {
            int siteId = kvp.Key;
            List<FormulaProjectInternalMaterialConstraint> internalMaterialContraints = kvp.Value;
            if (internalMaterialContraints.Any())
            {
                // rowOrder restarts at zero for each site, so two sites yield eight rows ordered
                // 0,1,2,3,0,1,2,3 rather than one running sequence.
                int rowOrder = 0;

                // no row title, because this could be apply for multiple sites
                List<RecipeMultiblendMaterialBinAllocationRow> rows = new()
                {
                    new RecipeMultiblendMaterialBinAllocationRow(CombConstraintFieldType.InternalConstraintUsage, siteId, mappedDimensionId, rowOrder++),
                    new RecipeMultiblendMaterialBinAllocationRow(CombConstraintFieldType.NumberUsed, siteId, mappedDimensionId, rowOrder++),
                    new RecipeMultiblendMaterialBinAllocationRow(CombConstraintFieldType.Minimum, siteId, mappedDimensionId, rowOrder++),
                    new RecipeMultiblendMaterialBinAllocationRow(CombConstraintFieldType.Maximum, siteId, mappedDimensionId, rowOrder++),
                };

                // Each constraint becomes one column: with three constraints, each of the four
                // rows ends up holding three values in list order.
                foreach (FormulaProjectInternalMaterialConstraint internalMaterialConstraint in internalMaterialContraints)
                {
                    // ensure correct values on visualMinimum or visualMaximum
                    SetVisualInternalConstraints(internalMaterialConstraint);

                    foreach (var row in rows)
                    {
                        // The usage row stores only the constraint Id, with a null value and data
                        // type None.
                        if (row.RowType == CombConstraintFieldType.InternalConstraintUsage)
                        {
                            row.BinAllocationValues.Add(new RecipeMultiblendMaterialBinAllocationValue(internalMaterialConstraint.Id, null, NorrorelDataType.None));
                        }
                        else if (row.RowType == CombConstraintFieldType.NumberUsed)
                        {
                            // Only the number-used value is passed isReadOnly: true; the minimum
                            // and maximum values are built without it.
                            row.BinAllocationValues.Add(new RecipeMultiblendMaterialBinAllocationValue(internalMaterialConstraint.Id, internalMaterialConstraint.NumberUsed, NorrorelDataType.NumericInt, isReadOnly: true));
                        }
                        else if (row.RowType == CombConstraintFieldType.Minimum)
                        {
                            row.BinAllocationValues.Add(new RecipeMultiblendMaterialBinAllocationValue(internalMaterialConstraint.Id, internalMaterialConstraint.VisualMinimum, NorrorelDataType.NumericInt));
                        }
                        else if (row.RowType == CombConstraintFieldType.Maximum)
                        {
                            row.BinAllocationValues.Add(new RecipeMultiblendMaterialBinAllocationValue(internalMaterialConstraint.Id, internalMaterialConstraint.VisualMaximum, NorrorelDataType.NumericInt));
                        }
                        // Every row, whatever its type, also stores the same minimum, maximum and
                        // number-used triple under the constraint Id.
                        row.SummaryRelatedDataById[internalMaterialConstraint.Id] =
                            new SummaryRelatedData(internalMaterialConstraint.VisualMinimum, internalMaterialConstraint.VisualMaximum, internalMaterialConstraint.NumberUsed);
                    }
                }

                // Add all rows at once
                result.AddRange(rows);
            }
        }
    }

    /// <summary>
    /// Mutates the passed constraint in place, so the copied bounds stay on the object after this
    /// helper returns.
    /// </summary>
    private static void SetVisualInternalConstraints(FormulaProjectInternalMaterialConstraint internalMaterialConstraint)
    {
        // Only MainComb constraints get their visual bounds reset from Minimum and Maximum; for
        // other types VisualMinimum and VisualMaximum are left unchanged.
        if (internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb)
        {
            internalMaterialConstraint.VisualMinimum = internalMaterialConstraint.Minimum;
            internalMaterialConstraint.VisualMaximum = internalMaterialConstraint.Maximum;
        }
    }
}
