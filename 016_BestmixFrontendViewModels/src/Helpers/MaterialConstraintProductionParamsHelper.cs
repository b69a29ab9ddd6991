/*
 * Puts production-parameter defaults back into batch-processing grid cells and marks cells whose
 * value comes from those defaults. When one of three visual fields is cleared,
 * HandleBatchProcessingFieldClearing copies the matching production-parameter value into the row's
 * material constraint and sets its "from production parameters" flag.
 * ChainDecorationForBatchProcessing adds an icon to a cell's decoration when the field's current
 * value equals its production parameter. Both methods reach the constraint through
 * GetMaterialConstraint, so each cell's CurrentRow must be a
 * BatchProcessingChangeCompositionMaterialRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public partial class MaterialConstraintProductionParamsHelper
    {
        /// <summary>
        /// Only cells whose value is now null are touched, so a cell that still holds a typed value
        /// keeps it.
        /// </summary>
        public static void HandleBatchProcessingFieldClearing(string fieldName, List<RowCellValue> rowCellValues)
        {
            // Any field other than these three returns at once without looking at the cells.
            if (!((IEnumerable<string>)new string[3]
            {
                "VisualProductionMinimum",
                "VisualCapacity",
                "VisualStepValue"
            }).Contains<string>(fieldName))
            {
                return;
            }
            // The null-conditional and "?? false" skip rows with no material constraint, so the
            // loop below can use the constraint without a null check.
            List<RowCellValue> list = ((IEnumerable<RowCellValue>)rowCellValues).Where<RowCellValue>((Func<RowCellValue, bool>)(x => x.CellValue == null && (GetMaterialConstraint(x)?.HasProductionParameterValues() ?? false))).ToList<RowCellValue>();
            if (!list.Any<RowCellValue>())
            {
                return;
            }
            foreach (RowCellValue rowCellValue in list)
            {
                BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint materialConstraint = GetMaterialConstraint(rowCellValue);
                // Each field copies only its own parameter; when that parameter has no value, the
                // field stays null and its flag is not set.
                switch (fieldName)
                {
                    case "VisualProductionMinimum":
                        if (!materialConstraint.VisualProductionParametersProductionMinimum.HasValue)
                            break;
                        materialConstraint.VisualProductionMinimum = materialConstraint.VisualProductionParametersProductionMinimum;
                        materialConstraint.ProductionMinimumFromProductionParameters = true;
                        break;
                    case "VisualCapacity":
                        if (!materialConstraint.VisualParametersCapacity.HasValue)
                            break;
                        materialConstraint.VisualCapacity = materialConstraint.VisualParametersCapacity;
                        materialConstraint.CapacityFromProductionParameters = true;
                        break;
                    case "VisualStepValue":
                        if (materialConstraint.VisualProductionParametersStepValue.HasValue)
                        {
                            materialConstraint.VisualStepValue = materialConstraint.VisualProductionParametersStepValue;
                            materialConstraint.StepValueFromProductionParameters = true;
                            break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Icon logic compares values rather than reading the FromProductionParameters flags. For
        /// example, with VisualParametersCapacity 120, a cleared capacity becomes 120 and gets the
        /// icon, but once the user types 100 the icon is no longer added.
        /// </summary>
        public static NorrorelGridCellDecoration ChainDecorationForBatchProcessing(NorrorelGridCellDecoration decoration, RowCellValue cell, string fieldName)
        {
            // A null decoration is replaced with a new one, so callers can chain this after other
            // decorators that may return null.
            decoration = decoration ?? new NorrorelGridCellDecoration();
            BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint materialConstraint = GetMaterialConstraint(cell);
            // Only the field being drawn is checked, and a null constraint makes every check
            // false, so the decoration is returned unchanged.
            if (fieldName == "VisualProductionMinimum" && HasAppliedProdParamForProdMin(materialConstraint) || fieldName == "VisualCapacity" && HasAppliedProdParamForCapacity(materialConstraint) || fieldName == "VisualStepValue" && HasAppliedProdParamForStepValue(materialConstraint))
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters, BestmixToken.ErrMsg_FromProductionParameters, null));
            return decoration;
        }

        private static bool HasAppliedProdParamForProdMin(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint materialConstraint) =>
            HasAppliedProdParamValue(materialConstraint?.VisualProductionParametersProductionMinimum, materialConstraint?.VisualProductionMinimum);

        private static bool HasAppliedProdParamForCapacity(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint materialConstraint) =>
            HasAppliedProdParamValue(materialConstraint?.VisualParametersCapacity, materialConstraint?.VisualCapacity);

        private static bool HasAppliedProdParamForStepValue(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint materialConstraint) =>
            HasAppliedProdParamValue(materialConstraint?.VisualProductionParametersStepValue, materialConstraint?.VisualStepValue);

        /// <summary>
        /// True when the production parameter has a value and the current value equals it.
        /// </summary>
        private static bool HasAppliedProdParamValue(double? productionParameterValue, double? currentValue) =>
            productionParameterValue.HasValue && currentValue == productionParameterValue;

        /// <summary>
        /// This is a hard cast, so a row of any other type throws here instead of returning null.
        /// </summary>
        private static BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint GetMaterialConstraint(RowCellValue cell) =>
            ((BatchProcessingChangeCompositionMaterialRow)cell.CurrentRow).MaterialConstraint;
    }
}
