/*
 * Builds the data for a snapshot comparison view of a formula: rows whose values are one column
 * per stored snapshot. Execute gathers the snapshot times and information, then four row
 * collections: composition, consolidated composition, nutrient analysis and parameters. It returns
 * them together as one JSON argument. Each builder starts with an optimization-status row holding
 * one value per snapshot; the composition builders add price rows too. Entity is read by every
 * builder and is not changed here, but snapshot entities get calculated display and visual values
 * written onto them before those values are read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Snapshot;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.HasSnapshots;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas {
    [ExecutesSharedFunction("FormulaComposeSnapshotComparisonRows")]
    public class FormulaComposeSnapshotComparisonRows : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula> {

        /// <summary>
        /// Fixed hierarchical keys for the top rows of the composition grid, so they can be told
        /// apart from rows keyed by composition lines.
        /// </summary>
        private const string OPTIMIZATION_STATUS_ROW_HIERARCHICAL_KEY = "OptimizationStatusRow";
        private const string PRICE_ROW_HIERARCHICAL_KEY = "PriceRow";
        private const string PRICE_CONCENTRATE_ROW_HIERARCHICAL_KEY = "PriceConcentrateRow";

        /// <summary>
        /// Runs the four builders one after another on the same Entity; the analysis and parameter
        /// builders are awaited because they build calculators and caches asynchronously.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args) {
            var snapshotHelper = new SnapshotHelper();
            Dictionary<System.DateTime, (bool, string)> snapshotInformationByTime = snapshotHelper.GetSnapshotInformation(Entity);
            var compositionRows = CalculateCompositionSnapshotRows(Entity);
            var consolidatedCompositionRows = CalculateConsolidatedCompositionSnapshotRows(Entity);
            var analysisRows = await CalculateAnalysisSnapshotRows(Entity);
            var parameterRows = await CalculateParameterSnapshotRows(Entity);
            // Packs the snapshot information and all four row collections into a single argument,
            // which the response carries as JSON.
            var resultArg = new FormulaSnapshotRowsArg { SnapshotInformationByTime = snapshotInformationByTime, SnapshotCompositionRowCollection = compositionRows, SnapshotConsolidatedCompositionRowCollection = consolidatedCompositionRows, SnapshotAnalysisRowCollection = analysisRows, SnapshotParameterRowCollection = parameterRows };
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(resultArg));
        }

        /// <summary>
        /// Returns the top rows first: optimization status at index 0, price at index 1, and the
        /// concentrate price at index 2 only when the formula is formulated as a concentrate. The
        /// helper then appends the composition rows.
        /// </summary>
        private SnapshotCompositionRowCollection CalculateCompositionSnapshotRows(Domain.DomainObjects.Formulas.Formula formula) {
            bool hasAbsoluteComposition = formula.HasAbsoluteComposition;
            SnapshotCompositionRowCollection compositionRows = [];
            List<SnapshotCompositionValue> topRowOptimizationStatus = [];
            // The top rows are added with empty value lists and filled after the snapshot loop.
            // This fixed position order (0, 1, optional 2) is what the index-based assignments
            // below rely on.
            compositionRows.Add(new SnapshotCompositionRow {IsOptimizationStatusRow = true, HierarchicalKey = OPTIMIZATION_STATUS_ROW_HIERARCHICAL_KEY
                , DisplaySequence = -1, HasAbsoluteComposition = hasAbsoluteComposition});
            List<SnapshotCompositionValue> topRowPrices = [];
            compositionRows.Add(new SnapshotCompositionRow {IsPriceRow = true, HierarchicalKey = PRICE_ROW_HIERARCHICAL_KEY
                , DisplaySequence = -2, HasAbsoluteComposition = hasAbsoluteComposition});
            // A null list marks that no concentrate price row exists; every later concentrate step
            // checks for null instead of re-reading FormulateAsConcentrate.
            List<SnapshotCompositionValue> topRowConcentratePrices = formula.FormulateAsConcentrate ? new List<SnapshotCompositionValue>() : null;
            if (topRowConcentratePrices != null) {
                compositionRows.Add(new SnapshotCompositionRow {IsPriceRow = true, IsConcentrateTotalRow = true, HierarchicalKey = PRICE_CONCENTRATE_ROW_HIERARCHICAL_KEY
                    , DisplaySequence = -3, HasAbsoluteComposition = hasAbsoluteComposition});
            }

            // Each snapshot's entity is cast to a formula, and its status and prices are recorded
            // under the snapshot's CreatedOn time.
            formula.Snapshots.ForEach(snapshot => {
                var snapshotFormula = (Domain.DomainObjects.Formulas.Formula)snapshot.Entity;
                topRowOptimizationStatus.Add(new SnapshotCompositionValue(snapshot.CreatedOn, snapshotFormula.OptimizationStatusName));
                // The price source is chosen by the snapshot's own HasAbsoluteComposition, not the
                // current formula's: the absolute total price if true, otherwise the price on
                // product. A missing visual value converts to a null double.
                var value = snapshotFormula.HasAbsoluteComposition ? snapshotFormula.VisualTotalPriceOnTop.VisualValue.ToNullableDouble() : snapshotFormula.VisualTotalPriceOnProductOnTop.VisualValue.ToNullableDouble();
                topRowPrices.Add(new SnapshotCompositionValue(snapshot.CreatedOn, value));
                if (topRowConcentratePrices != null) {
                    value = snapshotFormula.HasAbsoluteComposition ? snapshotFormula.VisualConcentratePriceOnTop.VisualValue.ToNullableDouble() : snapshotFormula.VisualConcentratePriceOnProductOnTop.VisualValue.ToNullableDouble();
                    topRowConcentratePrices.Add(new SnapshotCompositionValue(snapshot.CreatedOn, value));
                }
            });
            // Values are sorted by CreatedOn so the columns run oldest to newest no matter what
            // order Snapshots enumerates in.
            compositionRows[0].CompositionValues = topRowOptimizationStatus.OrderBy(x => x.CreatedOn).ToList();
            compositionRows[1].CompositionValues = topRowPrices.OrderBy(x => x.CreatedOn).ToList();
            if (topRowConcentratePrices != null) {
                compositionRows[2].CompositionValues = topRowConcentratePrices.OrderBy(x => x.CreatedOn).ToList();
            }

            // Composition rows below the top rows come from the helper, which receives the
            // permissions and the current formula, passed twice.
            SnapshotComparisonCompositionRowHelper snapshotComparisonCompositionRowHelper = new SnapshotComparisonCompositionRowHelper(Permissions);
            snapshotComparisonCompositionRowHelper.AddCompositionRows(formula, formula, compositionRows);
            return compositionRows;
        }

        /// <summary>
        /// Mirrors the composition builder for consolidated rows. The top rows here carry no
        /// hierarchical key, and the remaining rows come from a helper built on BusinessServices.
        /// </summary>
        private SnapshotConsolidatedCompositionRowCollection CalculateConsolidatedCompositionSnapshotRows(Domain.DomainObjects.Formulas.Formula formula) {
            bool hasAbsoluteComposition = formula.HasAbsoluteComposition;
            SnapshotConsolidatedCompositionRowCollection compositionRows = [];
            List<SnapshotConsolidatedCompositionValue> topRowOptimizationStatus = [];
            compositionRows.Add(new SnapshotConsolidatedCompositionRow {IsOptimizationStatusRow = true, DisplaySequence = -1, HasAbsoluteComposition = hasAbsoluteComposition});
            List<SnapshotConsolidatedCompositionValue> topRowPrices = [];
            compositionRows.Add(new SnapshotConsolidatedCompositionRow {IsPriceRow = true, DisplaySequence = -2, HasAbsoluteComposition = hasAbsoluteComposition});
            List<SnapshotConsolidatedCompositionValue> topRowConcentratePrices = formula.FormulateAsConcentrate ? new List<SnapshotConsolidatedCompositionValue>() : null;
            if (topRowConcentratePrices != null) {
                compositionRows.Add(new SnapshotConsolidatedCompositionRow {IsPriceRow = true, IsConcentrateTotalRow = true, DisplaySequence = -2, HasAbsoluteComposition = hasAbsoluteComposition});
            }

            formula.Snapshots.ForEach(snapshot => {
                var snapshotFormula = (Domain.DomainObjects.Formulas.Formula)snapshot.Entity;
                topRowOptimizationStatus.Add(new SnapshotConsolidatedCompositionValue(snapshot.CreatedOn, snapshotFormula.OptimizationStatusName));
                var value = snapshotFormula.HasAbsoluteComposition ? snapshotFormula.VisualTotalPriceOnTop.VisualValue.ToNullableDouble() : snapshotFormula.VisualTotalPriceOnProductOnTop.VisualValue.ToNullableDouble();
                topRowPrices.Add(new SnapshotConsolidatedCompositionValue(snapshot.CreatedOn, value));
                if (topRowConcentratePrices != null) {
                    value = snapshotFormula.HasAbsoluteComposition ? snapshotFormula.VisualConcentratePriceOnTop.VisualValue.ToNullableDouble() : snapshotFormula.VisualConcentratePriceOnProductOnTop.VisualValue.ToNullableDouble();
                    topRowConcentratePrices.Add(new SnapshotConsolidatedCompositionValue(snapshot.CreatedOn, value));
                }
            });
            compositionRows[0].ConsolidatedCompositionValues = topRowOptimizationStatus.OrderBy(x => x.CreatedOn).ToList();
            compositionRows[1].ConsolidatedCompositionValues = topRowPrices.OrderBy(x => x.CreatedOn).ToList();
            if (topRowConcentratePrices != null) {
                compositionRows[2].ConsolidatedCompositionValues = topRowConcentratePrices.OrderBy(x => x.CreatedOn).ToList();
            }

            // Appends the consolidated composition rows after the top rows already filled above.
            SnapshotComparisonConsolidatedCompositionRowHelper snapshotComparisonConsolidatedCompositionRowHelper = new SnapshotComparisonConsolidatedCompositionRowHelper(BusinessServices);
            snapshotComparisonConsolidatedCompositionRowHelper.AddConsolidatedCompositionRows(formula, compositionRows);
            return compositionRows;
        }

        /// <summary>
        /// Produces one row per distinct nutrient constraint key, after an optimization-status row.
        /// Each row holds one value per snapshot, in the order Snapshots enumerates; these values
        /// are not sorted by time.
        /// </summary>
        private async Task<SnapshotAnalysisRowCollection> CalculateAnalysisSnapshotRows(Domain.DomainObjects.Formulas.Formula formula) {
            SnapshotAnalysisRowCollection analysisRows = [];
            Dictionary<string, SnapshotAnalysisRow> rowsDictionary = [];
            List<SnapshotAnalysisValue> topRowOptimizationStatus = [];
            analysisRows.Add(new SnapshotAnalysisRow { IsOptimizationStatusRow = true, DisplaySequence = -1 });
            // The status row holds a reference to this list, so values added in the loop show up
            // in the row without reassignment.
            analysisRows[0].AnalysisValues = topRowOptimizationStatus;
            foreach (var snapshot in formula.Snapshots) {
                var snapshotEntity = (Domain.DomainObjects.Formulas.Formula)snapshot.Entity;
                // The status value here is keyed by the snapshot entity's CreatedOn, while the
                // analysis values below use the snapshot's CreatedOn.
                topRowOptimizationStatus.Add(new SnapshotAnalysisValue(snapshotEntity.CreatedOn, snapshotEntity.OptimizationStatusName));
                // Display values are calculated on the snapshot entity before the join reads its
                // analysis display and supply values.
                IAnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(snapshotEntity, BusinessServices);
                analysisCalculator.CalculateAnalysisDisplayValues();

                // The nutrient list comes from the list object cache, filled before it is read.
                await BusinessServices.ListObjectCache.CacheListObjects<ListNutrient>();
                IEnumerable<ListNutrient> nutrients = BusinessServices.ListObjectCache.Get<ListNutrient>();
                // The set of constraint types depends on the current formula, not on the snapshot.
                // Concentrate formulas start from all types; the others start from non-concentrate
                // types. Absolute, on-reference and on-volume are then dropped when the formula
                // has no absolute composition, an invalid reference nutrient, or no density.
                var nutrientConstraintTypes = formula.FormulateAsConcentrate ? FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe);
                if (!formula.HasAbsoluteComposition) {
                    nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.Absolute);
                }

                if (formula.HasInvalidReferenceNutrientAndValue) {
                    nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
                }

                if (formula.Density == null) {
                    nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
                }

                // A missing unit system id falls back to the default value; it is only used for
                // placeholder analysis values.
                var unitSystemId = BusinessServices.WorkingDataSet.UnitSystemId ?? default;
                // Every nutrient is left-joined to the snapshot's analysis, then paired with every
                // constraint type (joining on 1 equals 1 is a cross join), then left-joined to the
                // snapshot's constraints by nutrient id and type name. Gaps are filled with a
                // placeholder analysis value marked Undefined with empty display values, and a
                // placeholder constraint with Use set. For example, 3 nutrients and 2 types give 6
                // items, assuming the analysis and constraints hold no duplicates.
                var joinedResult = from nutrient in nutrients
                                   join analysisValue in snapshotEntity.Analysis on nutrient.Id equals analysisValue.NutrientId into leftJoined1
                                   from analysisValue in leftJoined1.DefaultIfEmpty()
                                   join nutrientConstraintType in nutrientConstraintTypes on 1 equals 1
                                   join nutrientConstraint in snapshotEntity.NutrientConstraints on new { NutrientId = nutrient.Id, Type = nutrientConstraintType.Name } equals new { nutrientConstraint.NutrientId, Type = nutrientConstraint.ConstraintTypeName } into leftJoined2
                                   from nutrientConstraint in leftJoined2.DefaultIfEmpty()
                                   select (analysisValue: analysisValue ?? new Domain.Blobs.AnalysisValue { NutrientId = nutrient.Id, UnitSystemId = unitSystemId, Calculated = Domain.Blobs.AnalysisValue.eCalculated.Undefined, DisplayValueAbsolute = new(), DisplayValueOnDryMatter = new(), DisplayValueOnProduct = new(), DisplayValueOnReferenceNutrient = new(), DisplayValueInConcentrate = new() }, nutrientConstraint: nutrientConstraint ?? new NutrientConstraint { NutrientId = nutrient.Id, ConstraintTypeName = nutrientConstraintType.Name, Use = true });
                foreach (var item in joinedResult) {
                    // Rows are shared across snapshots through the constraint's DomainKey. A row
                    // is created, and appended to analysisRows, the first time its key is met, so
                    // the row order follows the first snapshot.
                    var snapshotAnalysisRow = rowsDictionary.GetValueForKey(item.nutrientConstraint.DomainKey);
                    if (snapshotAnalysisRow == null) {
                        snapshotAnalysisRow = new SnapshotAnalysisRow(item.nutrientConstraint.NutrientId, item.nutrientConstraint.ConstraintTypeName);
                        rowsDictionary.Add(item.nutrientConstraint.DomainKey, snapshotAnalysisRow);
                        // Unit and decimals are fixed when the row is created. Absolute uses the
                        // absolute unit and decimals, OnVolume uses the volume base, and every
                        // other type uses the weight base.
                        snapshotAnalysisRow.UnitId = item.nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? item.analysisValue.NutrientDisplayFormatter.AbsoluteUnitId : item.nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? item.analysisValue.NutrientDisplayFormatter.VolumeBaseUnitId : item.analysisValue.NutrientDisplayFormatter.WeightBaseUnitId;
                        snapshotAnalysisRow.NrOfDecimals = item.nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? item.analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals : item.nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? item.analysisValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals : item.analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
                        analysisRows.Add(snapshotAnalysisRow);
                    }
                    // HasConstraints is only ever set to true, so one snapshot with such a
                    // constraint marks the row for all snapshots.
                    if (item.nutrientConstraint.HasConstraintWithoutApplyUse) {
                        snapshotAnalysisRow.HasConstraints = true;
                    }
                    double? value = null;
                    // The row's type name picks which value is read; the supply value is preferred
                    // and the display value is the fallback. A type matching no branch leaves the
                    // value null.
                    if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.Absolute.Name) {
                        value = item.analysisValue.DisplaySupplyValueAbsoluteValue ?? item.analysisValue.DisplayValueAbsolute.Value;
                    }
                    else if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.OnProduct.Name) {
                        value = item.analysisValue.DisplaySupplyValueOnProductValue ?? item.analysisValue.DisplayValueOnProduct.Value;
                    }
                    else if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.OnDM.Name) {
                        value = item.analysisValue.DisplaySupplyValueOnDryMatterValue ?? item.analysisValue.DisplayValueOnDryMatter.Value;
                    }
                    else if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.OnRef.Name) {
                        value = item.analysisValue.DisplaySupplyValueOnReferenceNutrientValue ?? item.analysisValue.DisplayValueOnReferenceNutrient.Value;
                    }
                    else if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.OnVolume.Name) {
                        value = item.analysisValue.DisplaySupplyValueOnVolumeValue ?? item.analysisValue.DisplayValueOnVolume.Value;
                    }
                    else if (snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.InConcentrate.Name) {
                        value = item.analysisValue.DisplaySupplyValueInConcentrateValue ?? item.analysisValue.DisplayValueInConcentrate.Value;
                    }
                    // The third argument is the value of the row's previous entry: 0.0 for the
                    // first snapshot, otherwise the last value added. For example, values 10 then
                    // 12 give 0.0 for the first entry and 10 for the second. A null previous value
                    // passes on as null.
                    var cumulativeValue = snapshotAnalysisRow.AnalysisValues.Count == 0 ? 0.0 : snapshotAnalysisRow.AnalysisValues.LastOrDefault()?.Value;
                    snapshotAnalysisRow.AnalysisValues.Add(new SnapshotAnalysisValue(snapshot.CreatedOn, value, cumulativeValue, snapshotAnalysisRow.NrOfDecimals));
                }
            }
            return analysisRows;
        }

        /// <summary>
        /// Returns a status row followed by one row per extra parameter of the formula's template,
        /// in template Sequence order. Each parameter row holds one value per snapshot, paired with
        /// the previous snapshot's value.
        /// </summary>
        private async Task<SnapshotParameterRowCollection> CalculateParameterSnapshotRows(Domain.DomainObjects.Formulas.Formula formula) {
            SnapshotParameterRowCollection parameterRows = [];
            List<SnapshotParameterValue> topRowOptimizationStatus = [];
            parameterRows.Add(new SnapshotParameterRow { IsOptimizationStatusRow = true });
            // As in the analysis builder, the row shares this list, so the loop fills it in place.
            parameterRows[0].ParameterValues = topRowOptimizationStatus;
            // A single helper serves every snapshot. It sets visual values on each snapshot's
            // parameter values before the second loop reads them.
            ParameterValueHelper parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
            foreach (var snapshot in formula.Snapshots) {
                var snapshotEntity = (Domain.DomainObjects.Formulas.Formula)snapshot.Entity;
                topRowOptimizationStatus.Add(new SnapshotParameterValue(snapshotEntity.CreatedOn, snapshotEntity.OptimizationStatusName));
                snapshotEntity.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
            }
            // Rows follow the template's extra parameter information, not the parameters present
            // in the snapshots, so a snapshot parameter outside the template gets no row.
            foreach (var parameter in (formula.FormulaRelatedData.Template as Domain.DomainObjects.Formulas.FormulaTemplate).ExtraParameterInformationValues.OrderBy(x => x.Sequence).Select(x => x.Parameter)) {
                var parameterRow = new SnapshotParameterRow(parameter.Id) { NrOfDecimals = parameter.NumberOfDecimals };
                ParameterValue snapshotPreviousValue = null;
                foreach (var snapshot in formula.Snapshots) {
                    // SingleOrDefault throws if a snapshot holds more than one value for the
                    // parameter. A missing value becomes a new ParameterValue for the parameter
                    // id, and the helper above never processed it.
                    var snapshotValue = ((Domain.DomainObjects.Formulas.Formula)snapshot.Entity).ParameterValues.SingleOrDefault(x => x.ParameterId == parameter.Id) ?? new ParameterValue(parameter.Id);
                    parameterRow.ParameterValues.Add(new SnapshotParameterValue(snapshot.CreatedOn, snapshotValue, snapshotPreviousValue));
                    // Each value is paired with the previous snapshot's value; the first snapshot
                    // is paired with null.
                    snapshotPreviousValue = snapshotValue;
                }
                parameterRows.Add(parameterRow);
            }
            return parameterRows;
        }
    }
}
