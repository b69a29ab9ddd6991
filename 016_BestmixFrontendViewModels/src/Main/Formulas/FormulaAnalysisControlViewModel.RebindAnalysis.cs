/*
 * Refreshes the rows of a formula's analysis grid from newly computed analysis values, remarks and
 * nutrient constraints. RebindAnalysis left-joins each row to its value by nutrient id and to its
 * remark by nutrient id plus constraint type name. It replaces the row's objects where they
 * differ, recomputes display fields, then swaps in matching constraints, recomputes reference and
 * previous-solution display values, and applies servings when enabled. RebindIngoingAnalysis
 * follows the same steps for ingoing rows, without remarks or servings, and can silence the row's
 * change callback. Both do nothing before initialization or for a null row collection.
 */
using System.Linq.Dynamic.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable,
        IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula

    {
        /// <summary>
        /// Only existing rows are updated; entries in formulaAnalysis or formulaNutrientConstraints
        /// with no matching row are ignored, and no rows are added or removed.
        /// </summary>
        private async Task RebindAnalysis(AnalysisRowCollection analysis, AnalysisValueCollection formulaAnalysis,
            NutrientConstraintCollection formulaNutrientConstraints, AnalysisRemarkValueCollection analysisRemarks = null)
        {
            if (!Initialized || analysis == null) return;
            // With an empty remark collection the remark join still runs and every row receives a
            // placeholder remark instead of the join failing on null.
            analysisRemarks ??= new AnalysisRemarkValueCollection();

            //Outerjoin according to Linq
            (from analysisRow in analysis
             join analysisValue in formulaAnalysis on analysisRow.NutrientId equals analysisValue.NutrientId into leftJoinedAnalysis
             from analysisValue in leftJoinedAnalysis.DefaultIfEmpty()
             join remark in analysisRemarks
                 on new { NutrientId = analysisRow.NutrientId, ConstraintTypeName = analysisRow.NutrientConstraint?.ConstraintTypeName ?? string.Empty }
                 equals new { NutrientId = remark.NutrientId, ConstraintTypeName = remark.NutrientConstraintName ?? string.Empty }
                 into leftJoinedRemark
             from remark in leftJoinedRemark.DefaultIfEmpty()
             select new
             {
                 // A row with no value in formulaAnalysis gets a fresh value carrying only its
                 // nutrient id, unit system and report base name, copied from the row's current
                 // value. That current value must therefore be non-null. For example, a row for
                 // nutrient 7 missing from formulaAnalysis keeps its unit system but loses its
                 // figures.
                 analysisRow = analysisRow,
                 analysisValue = analysisValue ?? new AnalysisValue { NutrientId = analysisRow.NutrientId, UnitSystemId = analysisRow.AnalysisValue.UnitSystemId, ReportAnalysisBaseName = analysisRow.AnalysisValue.ReportAnalysisBaseName },
                 analysisRemark = remark ?? new AnalysisRemarkValue { NutrientId = analysisRow.NutrientId, NutrientConstraintName = analysisRow.NutrientConstraint?.ConstraintTypeName }
             })
                .ForEach(x =>
                {
                    // Display value, decimals and unit are recomputed only when the value changes.
                    // They use the constraint type the row holds before the constraint swap
                    // further down.
                    if (x.analysisValue != x.analysisRow.AnalysisValue)
                    {
                        x.analysisRow.AnalysisValue = x.analysisValue;
                        x.analysisRow.DisplayValueOnType =
                                AnalysisDisplayValueHelper.DisplayValueOnType(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                        x.analysisRow.NumberOfDecimals =
                                AnalysisDisplayValueHelper.NumberOfDecimals(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                        x.analysisRow.Unit = AnalysisDisplayValueHelper.Unit(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                    }

                    // The remark is written to the field directly rather than through a property.
                    if (x.analysisRemark != x.analysisRow._analysisRemark)
                    {
                        x.analysisRow._analysisRemark = x.analysisRemark;
                    }

                    // Supply and visual-supply values are recomputed for every row on each pass,
                    // whether or not its value changed.
                    x.analysisRow.DisplaySupplyValueOnType =
                        AnalysisDisplayValueHelper.DisplaySupplyValueOnType(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                    x.analysisRow.ReferenceVisualSupply =
                        AnalysisDisplayValueHelper.ReferenceVisualSupply(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                    x.analysisRow.PreviousSolutionVisualSupply =
                        AnalysisDisplayValueHelper.PreviousSolutionVisualSupply(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                });

            //rebind constraints if they are not equal
            analysis.Join(formulaNutrientConstraints,
                    x => new { NutrientId = x.NutrientId, ConstraintTypeName = x.NutrientConstraint.ConstraintTypeName },
                    x => new { NutrientId = x.NutrientId, ConstraintTypeName = x.ConstraintTypeName },
                    (analysisRow, nutrientConstraint) => new { analysisRow = analysisRow, nutrientConstraint = nutrientConstraint })
                .Where(x => { return x.nutrientConstraint != x.analysisRow.NutrientConstraint; })
                .ForEach(x =>
                {
                    // This is an inner join, so a row whose nutrient id and constraint type name
                    // have no match keeps its old constraint. Duplicate keys in
                    // formulaNutrientConstraints assign the row more than once, and the last match
                    // wins.
                    x.analysisRow.NutrientConstraint = x.nutrientConstraint;
                });

            //Rebind all reference constraints regardless of nutrientconstraint find in formula nutrientconstraints
            analysis.ForEach(x => x.ReferenceDisplayValueOnType = AnalysisDisplayValueHelper.ReferenceDisplayValueOnType(x.AnalysisValue, x.NutrientConstraint.ConstraintType));
            // Like the reference pass above, this runs after the constraint swap, so it uses the
            // new constraint type for every row, matched or not.
            analysis.ForEach(x => x.PreviousSolutionDisplayValueOnType = AnalysisDisplayValueHelper.PreviousSolutionDisplayValueOnType(x.AnalysisValue, x.NutrientConstraint.ConstraintType));

            // Servings are applied last, after all display fields are set.
            if (HasServings) await ApplyServings(analysis);
        }

        /// <summary>
        /// A synchronous counterpart for ingoing rows. When notifyChange is false, the value and
        /// display assignments run with each row's NotifyChange cleared.
        /// </summary>
        private void RebindIngoingAnalysis(IngoingAnalysisRowCollection analysis, AnalysisValueCollection formulaAnalysis,
            IngoingNutrientConstraintCollection formulaNutrientConstraints, bool notifyChange = true)
        {
            if (!Initialized || analysis == null) return;

            //Outerjoin according to Linq
            (from analysisRow in analysis
             join analysisValue in formulaAnalysis on analysisRow.NutrientId equals analysisValue.NutrientId into leftJoinedAnalysis
             from analysisValue in leftJoinedAnalysis.DefaultIfEmpty()
             select new
             {
                 analysisRow = analysisRow,
                 analysisValue = analysisValue ?? new AnalysisValue { NutrientId = analysisRow.NutrientId, UnitSystemId = analysisRow.AnalysisValue.UnitSystemId, ReportAnalysisBaseName = analysisRow.AnalysisValue.ReportAnalysisBaseName }
             })
                .ForEach(x =>
                {
                    // The row's own callback is saved so it can be put back after the assignments.
                    var ncn = x.analysisRow.NotifyChange;
                    if (!notifyChange) x.analysisRow.NotifyChange = null;

                    if (x.analysisValue != x.analysisRow.AnalysisValue)
                    {
                        x.analysisRow.AnalysisValue = x.analysisValue;
                        x.analysisRow.DisplayValueOnType =
                                AnalysisDisplayValueHelper.DisplayValueOnType(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                        x.analysisRow.NumberOfDecimals =
                                AnalysisDisplayValueHelper.NumberOfDecimals(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                        x.analysisRow.Unit = AnalysisDisplayValueHelper.Unit(x.analysisValue, x.analysisRow.NutrientConstraint.ConstraintType);
                    }

                    // Restoring here means the constraint swap below always runs with the callback
                    // in place, even when notifyChange is false.
                    if (!notifyChange) x.analysisRow.NotifyChange = ncn;

                });

            //rebind constraints if they are not equal
            analysis.Join(formulaNutrientConstraints,
                    x => new { NutrientId = x.NutrientId, ConstraintTypeName = x.NutrientConstraint.ConstraintTypeName },
                    x => new { NutrientId = x.NutrientId, ConstraintTypeName = x.ConstraintTypeName },
                    (analysisRow, nutrientConstraint) => new { analysisRow = analysisRow, nutrientConstraint = nutrientConstraint })
                .Where(x => { return x.nutrientConstraint != x.analysisRow.NutrientConstraint; })
                .ForEach(x =>
                {
                    // This uses the same inner-join rule as the outgoing rows: rows with no
                    // matching nutrient id and constraint type name keep their constraint.
                    x.analysisRow.NutrientConstraint = x.nutrientConstraint;
                });
        }
    }
}
