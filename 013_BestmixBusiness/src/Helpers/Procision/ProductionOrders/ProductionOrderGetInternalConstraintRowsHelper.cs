/*
 * Builds the rows behind the internal material constraint grids of a production order. There are
 * two kinds of row. Material rows have one row per material, and each cell holds that material's
 * numerator factor in one constraint. Summary rows have one row per field (a blank header,
 * amounts, min, max, limits and so on), and each constraint adds one cell. The material builders
 * create the rows first, then hand them to SetVisualValues, which fills the cells. The summary
 * builders walk a fixed list of field tuples. The consolidated variants filter to Sum or Ratio
 * constraints and order them by Id, so their material and summary grids list constraints in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    /// <summary>
    /// Stateless static helpers. Every method builds a new row collection from its arguments, and
    /// no data is kept between calls.
    /// </summary>
    public static class ProductionOrderGetInternalConstraintRowsHelper
    {
        /// <summary>
        /// Builds one row per entry of the consolidated dictionary, with cells only for Sum
        /// constraints. The parent's main percentage is passed through so each row's percentage can
        /// be expressed on its own level.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetConsolidatedInternalConstraintSumMaterialsRows(InternalMaterialConstraintCollection internalMaterialConstraints, Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double? parentProductionOrderVisualAmountPercentageMain)
        {
            // This keeps only Sum constraints, so each material row gets one value per Sum
            // constraint, ordered by Id.
            var constraintsToGenerateRows = internalMaterialConstraints
                .Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Sum)
                .OrderBy(x => x.Id)
                .ToList();

            return GetConsolidatedInternalConstraintMaterialsRows(constraintsToGenerateRows, consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);
        }

        /// <summary>
        /// Ratio counterpart of the Sum method above. It uses the same filtering and ordering, so
        /// its cells follow the order of GetConsolidatedInternalConstraintRatioSummaryRows.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetConsolidatedInternalConstraintRatioMaterialsRows(InternalMaterialConstraintCollection internalMaterialConstraints, Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double? parentProductionOrderVisualAmountPercentageMain)
        {
            var constraintsToGenerateRows = internalMaterialConstraints
                .Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Ratio)
                .OrderBy(x => x.Id)
                .ToList();

            return GetConsolidatedInternalConstraintMaterialsRows(constraintsToGenerateRows, consolidatedNodeById, parentProductionOrderVisualAmountPercentageMain);
        }

        /// <summary>
        /// Row order follows the dictionary's enumeration order. Material id and type name come
        /// from the typed key, and the quantity comes from the node data. Each percentage is
        /// recalculated from the node's main percentage and the parent's percentage, rather than
        /// read from a stored per-level value.
        /// </summary>
        private static InternalMaterialConstraintRowCollection GetConsolidatedInternalConstraintMaterialsRows(ICollection<InternalMaterialConstraint> filteredInternalMaterialConstraints, Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeById, double? parentProductionOrderVisualAmountPercentageMain)
        {
            var rows = new InternalMaterialConstraintRowCollection(consolidatedNodeById.Select(kv => new InternalMaterialConstraintRow
            {
                MaterialId = kv.Key.Id,
                MaterialTypeName = kv.Key.DomainTypeName,
                AllocatedQuantity = kv.Value.VisualAllocatedQuantity,
                VisualAmountPercentage = ProductionOrderCompositionHelper.CalculateVisualAmountPercentageOnLevel(kv.Value.ProductionOrderVisualAmountPercentageMain, parentProductionOrderVisualAmountPercentageMain)
            }));

            // Cells can only be filled once the rows exist, because SetVisualValues walks the rows
            // and replaces each row's VisualValues list.
            SetVisualValues(rows, filteredInternalMaterialConstraints);
            return rows;
        }

        /// <summary>
        /// Non-consolidated material rows come from the material tree rather than a dictionary. No
        /// constraint filtering happens here, so every constraint passed in, whatever its type,
        /// becomes a cell on every row.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetInternalConstraintMaterialsRows(ProductionOrder productionOrder, InternalMaterialConstraintCollection internalMaterialConstraints, MaterialTree materialTree, Dictionary<int, ProductionOrderMaterialNodeData> materialDataByNodeId)
        {
            // A main order uses the tree's main-level nodes. Any other order uses the children of
            // the first tree node matching the order's typed id, so the order must appear in the
            // tree at least once.
            var rows = new InternalMaterialConstraintRowCollection(
                (productionOrder.IsMain ? materialTree.GetMainLevelNodeIds() : materialTree.GetChildNodeIdsForParent(materialTree.GetNodeIdsForTypedId(productionOrder.GetTypedId())[0]))
                .Select(nodeId =>
                {
                    var material = materialTree.GetTypedIdForNodeId(nodeId, false);
                    // Every listed node id must have an entry in materialDataByNodeId, because the
                    // dictionary indexer throws KeyNotFoundException when one is missing.
                    var materialData = materialDataByNodeId[nodeId];
                    return new InternalMaterialConstraintRow
                    {
                        MaterialId = material.Id,
                        MaterialTypeName = material.DomainTypeName,
                        AllocatedQuantity = materialData.VisualAllocatedQuantity,
                        VisualAmountPercentage = materialData.ProductionOrderVisualAmountPercentage
                    };
                })
            );

            SetVisualValues(rows, internalMaterialConstraints);
            return rows;
        }

        #region Summary tables

        /// <summary>
        /// Combination summary with four rows: a header, materials used, min and max. Every
        /// constraint passed in adds one cell to each row, in input order, without filtering. Rows
        /// are tagged with the MainComb type name.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetInternalCombinationConstraintSummaryRows(InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            var rows = new InternalMaterialConstraintRowCollection();
            // Each tuple defines one row. fieldName selects the branch below that fills the cell,
            // dataKey becomes the row's data key, and dataType is stamped on every cell of that
            // row. The order of this list is the display order.
            var pairs = new List<(string fieldName, string dataKey, NorrorelDataType dataType)>
            {
                (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                (NorrorelTranslateToken.Field_MaterialsUsed.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.NumericInt),
                (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.NumericInt),
                (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.NumericInt),
            };

            // The post-increment gives the rows DisplaySequence values 0, 1, 2 and 3, in list
            // order.
            int displaySequence = 0;
             
            foreach (var pair in pairs)
            {
               var row = new InternalMaterialConstraintRow(pair.fieldName, pair.dataKey, BestmixInternalMaterialConstraintType.MainComb.Name)
               {
                  VisualValues = [],
                  DisplaySequence = displaySequence++
               };

               rows.Add(row);

               foreach (InternalMaterialConstraint internalMaterialConstraint in internalMaterialConstraints)
               {
                  // The header row's cells carry only the constraint id and domain key, with no
                  // value, so that the columns can be identified.
                  if (pair.fieldName == NorrorelTranslateToken.Empty.Name)
                  {
                     row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey));
                  }
                  else if (pair.fieldName == NorrorelTranslateToken.Field_MaterialsUsed.Name)
                  {
                     // The count shown comes from NumberUsed.
                     row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.NumberUsed });
                  }
                  else if (pair.fieldName == NorrorelTranslateToken.Field_Min.Name)
                  {
                     // Adding 0.5 and then casting to int rounds half up for positive values,
                     // because the cast truncates toward zero. For example, 2.5 becomes 3 and 2.4
                     // becomes 2. A negative value such as -2.7 becomes -2.2, which truncates to
                     // -2.
                     row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = (int?)(internalMaterialConstraint.VisualMinimum + 0.5) });
                  }
                  else if (pair.fieldName == NorrorelTranslateToken.Field_Max.Name)
                  {
                     // Same half-up rounding as the minimum. For example, 7.6 plus 0.5 is 8.1,
                     // which becomes 8.
                     row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = (int?)(internalMaterialConstraint.VisualMaximum + 0.5) });
                  }
               }
            }

            return rows;
        }

        /// <summary>
        /// Sum summary with nine rows: header, allocated quantity, percentage, type, amount on
        /// type, min, max, lower limit and upper limit. Every constraint passed in adds one cell
        /// per row, in input order, and rows are tagged MainSum. Min and max are shown as unrounded
        /// numerics here.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetInternalSumConstraintSummaryRows(InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            var rows = new InternalMaterialConstraintRowCollection();
            var pairs = new List<(string fieldName, string dataKey, NorrorelDataType dataType)>
            {
                (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                (BestmixToken.Field_AllocatedQuantity.Name, nameof(InternalMaterialConstraint.VisualAmountAbsolute), NorrorelDataType.Numeric),
                (BestmixToken.Field_Percentage.Name, nameof(InternalMaterialConstraint.VisualAmountPercentage), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.Text),
                (BestmixToken.Field_AmountType.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.Numeric),
                (BestmixToken.Field_LowerLimit.Name, nameof(InternalMaterialConstraint.VisualLowerLimit), NorrorelDataType.Numeric),
                (BestmixToken.Field_UpperLimit.Name, nameof(InternalMaterialConstraint.VisualUpperLimit), NorrorelDataType.Numeric),
            };

            // DisplaySequence runs from 0 to 8, matching the order of the tuple list.
            int displaySequence = 0;

            foreach (var pair in pairs)
            {
                var row = new InternalMaterialConstraintRow(pair.fieldName, pair.dataKey, BestmixInternalMaterialConstraintType.MainSum.Name)
                {
                    VisualValues = [],
                    DisplaySequence = displaySequence++               
                };

                rows.Add(row);

                foreach (InternalMaterialConstraint internalMaterialConstraint in internalMaterialConstraints)
                {
                    if (pair.fieldName == NorrorelTranslateToken.Empty.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey));
                    }
                    else if (pair.fieldName == BestmixToken.Field_AllocatedQuantity.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountAbsolute });
                    }
                    else if (pair.fieldName == BestmixToken.Field_Percentage.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountPercentage });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Type.Name)
                    {
                        // The Type cell holds the same AmountMain display value for every
                        // constraint.
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = BestmixFormulaExtraMaterialConstraintType.AmountMain.DisplayValue });
                    }
                    else if (pair.fieldName == BestmixToken.Field_AmountType.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountOnType });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Min.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualMinimum });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Max.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualMaximum });
                    }
                    else if (pair.fieldName == BestmixToken.Field_LowerLimit.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualLowerLimit });
                    }
                    else if (pair.fieldName == BestmixToken.Field_UpperLimit.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualUpperLimit });
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Same nine fields as the Sum summary, but rows are tagged with the Sum type name. Only
        /// Sum constraints are included, ordered by Id, which matches the column order of
        /// GetConsolidatedInternalConstraintSumMaterialsRows.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetConsolidatedInternalConstraintSumSummaryRows(InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            var rows = new InternalMaterialConstraintRowCollection();
            var pairs = new List<(string fieldName, string dataKey, NorrorelDataType dataType)>
            {
                (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                (BestmixToken.Field_AllocatedQuantity.Name, nameof(InternalMaterialConstraint.VisualAmountAbsolute), NorrorelDataType.Numeric),
                (BestmixToken.Field_Percentage.Name, nameof(InternalMaterialConstraint.VisualAmountPercentage), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.Text),
                (BestmixToken.Field_AmountType.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.Numeric),
                (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.Numeric),
                (BestmixToken.Field_LowerLimit.Name, nameof(InternalMaterialConstraint.VisualLowerLimit), NorrorelDataType.Numeric),
                (BestmixToken.Field_UpperLimit.Name, nameof(InternalMaterialConstraint.VisualUpperLimit), NorrorelDataType.Numeric),
            };

            // This filter and order must stay identical to the one in
            // GetConsolidatedInternalConstraintSumMaterialsRows. Otherwise the summary cells and
            // the material cells would no longer list constraints in the same order.
            var orderedInternalMaterialConstraintsToAdd = internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Sum).OrderBy(x => x.Id).ToList();

            int displaySequence = 0;

            foreach (var pair in pairs)
            {
                // The tuple loop stays outer and the constraint loop inner, so each row is added
                // before its cells are appended. Each row ends up with one cell per filtered
                // constraint.
                var row = new InternalMaterialConstraintRow(pair.fieldName, pair.dataKey, BestmixInternalMaterialConstraintType.Sum.Name)
                {
                    VisualValues = [],
                    DisplaySequence = displaySequence++
                };
                    
                rows.Add(row);

                foreach (InternalMaterialConstraint internalMaterialConstraint in orderedInternalMaterialConstraintsToAdd)
                {
                    if (pair.fieldName == NorrorelTranslateToken.Empty.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey));
                    }
                    else if (pair.fieldName == BestmixToken.Field_AllocatedQuantity.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountAbsolute });
                    }
                    else if (pair.fieldName == BestmixToken.Field_Percentage.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountPercentage });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Type.Name)
                    {
                        // Like the non-consolidated version, every Sum constraint gets the same
                        // AmountMain display value in its Type cell.
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = BestmixFormulaExtraMaterialConstraintType.AmountMain.DisplayValue });
                    }
                    else if (pair.fieldName == BestmixToken.Field_AmountType.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualAmountOnType });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Min.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualMinimum });
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Max.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualMaximum });
                    }
                    else if (pair.fieldName == BestmixToken.Field_LowerLimit.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualLowerLimit });
                    }
                    else if (pair.fieldName == BestmixToken.Field_UpperLimit.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = internalMaterialConstraint.VisualUpperLimit });
                    }
                    else
                    {
                        // Throws when a field in the list above has no matching branch. The throw
                        // sits inside the constraint loop, so it only fires when at least one Sum
                        // constraint exists. With none, every row is returned with an empty
                        // VisualValues list.
                        throw new Exception("No row definition for " + pair.fieldName);
                    }
                }
            }

          return rows;
        }

        /// <summary>
        /// Ratio summary with only two rows, a header and a Type row. Every constraint passed in
        /// adds one cell per row, in input order, and rows are tagged MainRatio.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetInternalRatioConstraintSummaryRows(InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            var rows = new InternalMaterialConstraintRowCollection();
            var pairs = new List<(string fieldName, string dataKey, NorrorelDataType dataType)>
            {
                (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.Text)
            };

            int displaySequence = 0;

            foreach (var pair in pairs)
            {
                // DisplaySequence becomes 0 for the header and 1 for the Type row.
                var row = new InternalMaterialConstraintRow(pair.fieldName, pair.dataKey, BestmixInternalMaterialConstraintType.MainRatio.Name)
                {
                    VisualValues = [],
                    DisplaySequence = displaySequence++ 
                };

                rows.Add(row);

                foreach (InternalMaterialConstraint internalMaterialConstraint in internalMaterialConstraints)
                {
                    if (pair.fieldName == NorrorelTranslateToken.Empty.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey));
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Type.Name)
                    {
                        // Every constraint's Type cell gets the same AmountMain display value.
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = BestmixFormulaExtraMaterialConstraintType.AmountMain.DisplayValue });
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Consolidated ratio summary. It keeps only Ratio constraints, ordered by Id, and tags its
        /// rows with the Ratio type name, matching the column order of
        /// GetConsolidatedInternalConstraintRatioMaterialsRows.
        /// </summary>
        public static InternalMaterialConstraintRowCollection GetConsolidatedInternalConstraintRatioSummaryRows(InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            var rows = new InternalMaterialConstraintRowCollection();
            var pairs = new List<(string fieldName, string dataKey, NorrorelDataType dataType)>
            {
                (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.Text)
            };

            // Must use the same filter and ordering as
            // GetConsolidatedInternalConstraintRatioMaterialsRows, so the two grids list
            // constraints in the same order.
            var orderedInternalMaterialConstraintsToAdd = internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Ratio).OrderBy(x => x.Id).ToList();

            int displaySequence = 0;

            foreach (var pair in pairs)
            {
                var row = new InternalMaterialConstraintRow(pair.fieldName, pair.dataKey, BestmixInternalMaterialConstraintType.Ratio.Name)
                {
                    VisualValues = [],
                    DisplaySequence = displaySequence++
                };

                rows.Add(row);

                foreach (InternalMaterialConstraint internalMaterialConstraint in orderedInternalMaterialConstraintsToAdd)
                {
                    if (pair.fieldName == NorrorelTranslateToken.Empty.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey));
                    }
                    else if (pair.fieldName == NorrorelTranslateToken.Field_Type.Name)
                    {
                        row.VisualValues.Add(new ExtraConstraintTypedValue(pair.dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey) { VisualValue = BestmixFormulaExtraMaterialConstraintType.AmountMain.DisplayValue });
                    }
                    else
                    {
                        // Reached only when a listed field has no branch and at least one Ratio
                        // constraint exists. An empty filtered list leaves both rows without
                        // cells.
                        throw new Exception("No row definition for " + pair.fieldName);
                    }
                }
            }

            return rows;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Fills each material row with exactly one cell per constraint, in the constraint
        /// collection's order, so cell i on every row refers to constraint i. The work is rows
        /// times constraints. Cells are matched to materials through the row's DomainKey.
        /// </summary>
        private static void SetVisualValues(InternalMaterialConstraintRowCollection internalConstraintMaterialsRows, ICollection<InternalMaterialConstraint> internalMaterialConstraints)
        {
            foreach (var internalConstraintMaterialsRow in internalConstraintMaterialsRows)
            {
                // Any earlier cells are discarded first, so calling this again on the same rows
                // does not duplicate cells.
                internalConstraintMaterialsRow.VisualValues = [];

                foreach (var internalMaterialConstraint in internalMaterialConstraints)
                {
                    // MainComb constraints use Bool cells that default to 0 when the material is
                    // absent. All other types use Numeric cells that default to null and stay
                    // blank.
                    double? defaultValue = internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb ? (double?)0 : null;
                    var dataType = internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb ? NorrorelDataType.Bool : NorrorelDataType.Numeric;
                    // Only the numerator constraints are searched, by the row's domain key. If a
                    // material has factor 0.25 there, its cell shows 0.25. If it is absent, the
                    // default chosen above is used.
                    var valueOnMaterial = internalMaterialConstraint.Constraints.NumeratorConstraints.GetByDomainKey(internalConstraintMaterialsRow.DomainKey);

                    var visualRow = new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                    {
                        VisualValue = valueOnMaterial != null ? (double?)valueOnMaterial.Factor : defaultValue
                    };

                    // Cells are appended in constraint order, keeping the column positions aligned
                    // across all rows.
                    internalConstraintMaterialsRow.VisualValues.Add(visualRow);
                }
            }
        }

        #endregion
    }
}
