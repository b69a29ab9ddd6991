/*
 * Builds script-facing views of the lot rows in a production order and its included orders, so
 * equation scripts can read and overwrite per-nutrient analysis values on each lot's latest
 * overlay. BuildScriptLotComposition must run first: it stores the caller's changed-nutrient map
 * and change callback, which later writes update and invoke. Each produced value carries
 * BuildAnalysis and BuildParameterValues delegates bound to this instance, so script reads and
 * writes go through GetAnalysisValue and SetAnalysisValue. A write marks the nutrient as changed
 * unless the value matches a baseline, then pushes it through the lot analysis calculator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Equations
{
    public class ProductionOrderEquationHelper
    {
        private readonly ProductionOrder _mainProductionOrder;
        private readonly List<ProductionOrder> _includes;
        private readonly Dictionary<int, Nutrient> _nutrientsById;
        private readonly Dictionary<int, Lot> _lotsById;

        private readonly LotAnalysisCalculator _lotAnalysisCalculator;
        private readonly Dictionary<NorrorelTypedId, ParameterValueCollection> _parametersByMaterialTypedId;

        private readonly int? _systemNutrientDryMatterId;
        private readonly int? _systemNutrientMoistureId;

        /// <summary>
        /// Values that differ by no more than 1e-12 count as equal, so 0.1 + 0.2 compared with 0.3
        /// (a difference of about 5.5e-17) is treated as unchanged.
        /// </summary>
        private const double _tolerance = 1e-12;

        /// <summary>
        /// Supplied by BuildScriptLotComposition and edited in place by SetAnalysisValue: it maps a
        /// lot id to the nutrient ids whose overlay was changed, and a lot's entry is removed once
        /// its set becomes empty.
        /// </summary>
        private Dictionary<int, HashSet<int>> _changedNutrientIdsByLotId;
        /// <summary>
        /// Holds the snapshot of whichever lot was written most recently; the per-lot snapshots in
        /// _originalAnalysisByLotId outlive it.
        /// </summary>
        private AnalysisValueCollection _originalAnalysis;
        private readonly Dictionary<int, AnalysisValueCollection> _originalAnalysisByLotId = new();
        private Action _changes;

        public ProductionOrderEquationHelper(IBestmixSharedBusinessServices businessServices, ProductionOrder mainProductionOrder, List<ProductionOrder> includes, Dictionary<int, Nutrient> nutrientsById, Dictionary<int, Lot> lotsById, LotAnalysisCalculator lotAnalysisCalculator, Dictionary<NorrorelTypedId, ParameterValueCollection> parametersByMaterialTypedId)
        {
            _mainProductionOrder = mainProductionOrder;
            _includes = includes;
            _nutrientsById = nutrientsById;
            _lotsById = lotsById;

            _lotAnalysisCalculator = lotAnalysisCalculator;
            _parametersByMaterialTypedId = parametersByMaterialTypedId;

            var aps = new ApplicationSettings(businessServices.Context);

            _systemNutrientDryMatterId = aps.SystemNutrientDryMatterId;
            _systemNutrientMoistureId = aps.SystemNutrientMoistureId;
        }

        /// <summary>
        /// Keeps both arguments for later SetAnalysisValue calls, so scripts must not write
        /// analysis values before this has run.
        /// </summary>
        public ScriptProductionOrderLotComposition BuildScriptLotComposition(Dictionary<int, HashSet<int>> changedNutrientIdsByLotId, Action changes)
        {
            _changedNutrientIdsByLotId = changedNutrientIdsByLotId;
            _changes = changes;

            var scriptLotCompositions = new ScriptProductionOrderLotComposition();

            // For main-level optimization orders every lot row is used; otherwise rows whose
            // material is of the Product type are skipped. Rows from included orders follow the
            // main order's rows.
            var lotCompositionValueLots = _mainProductionOrder.DomainSubTypeName == BestmixProductionOrderSubType.MainLevelOptimization.Name
                ? _mainProductionOrder.ProductionOrderLotComposition.Concat(_includes.SelectMany(po => po.ProductionOrderLotComposition)).Where(lc => lc.IsLot)
                : _mainProductionOrder.ProductionOrderLotComposition.Concat(_includes.SelectMany(po => po.ProductionOrderLotComposition)).Where(lc => lc.IsLot && lc.Material.MaterialTypeName != BestmixDomainType.Product.Name);

            foreach (var lotCompositionValue in lotCompositionValueLots)
            {
                // NumberOfBatches always comes from the main order, including for rows that belong
                // to included orders.
                var scriptLotComposition = new ScriptProductionOrderLotCompositionValue
                {
                    Id = lotCompositionValue.Id,
                    Lot = _lotsById.GetValueForKey(lotCompositionValue.Id),
                    CompositionValue = lotCompositionValue,
                    NumberOfBatches = _mainProductionOrder.NrOfBatches,
                    BuildAnalysis = BuildAnalysis,
                    BuildParameterValues = BuildParameterValues
                };
                scriptLotCompositions.Add(scriptLotComposition);
            }
            return scriptLotCompositions;
        }

        private ScriptProductionOrderLotOverlayCollection BuildAnalysis(Lot lot)
        {
            // The closures capture the lot, so one collection covering every nutrient in
            // _nutrientsById reads and writes that single lot.
            return new ScriptProductionOrderLotOverlayCollection(_nutrientsById.Values,
                (int nutrientId, BestmixAnalysisBase analysisBase) => GetAnalysisValue(lot, nutrientId, analysisBase),
                (int nutrientId, BestmixAnalysisBase analysisBase, double? value) => SetAnalysisValue(lot, nutrientId, analysisBase, value));
        }

        private static double? GetAnalysisValue(Lot lot, int nutrientId, BestmixAnalysisBase analysisBase)
        {
            // Only the newest overlay is read. Last() throws if the lot has no overlays, and a
            // nutrient missing from that overlay yields null.
            var overlay = lot.OverlayAnalysisValues.Last();
            var analysisValue = overlay.Analysis.GetByNutrientId(nutrientId);
            return analysisBase == BestmixAnalysisBase.OnProduct
                ? analysisValue?.DisplayValueOnProduct.Value
                : analysisValue?.DisplayValueOnDryMatter.Value;
        }

        private void SetAnalysisValue(Lot lot, int nutrientId, BestmixAnalysisBase analysisBase, double? newOverlayValue)
        {
            // Dry matter and moisture may not be overlaid by equations; a null setting id matches
            // no nutrient.
            if (nutrientId == _systemNutrientDryMatterId
                || nutrientId == _systemNutrientMoistureId)
            {
                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSystemNutrients.Name);
            }

            // The first overlay write for a lot takes a snapshot of its latest overlay analysis,
            // and later calls for the same lot compare against it as the "reverted" value.
            _originalAnalysis = _originalAnalysisByLotId.GetOrAddValueForKey(lot.Id, () => lot.OverlayAnalysisValues.Last().Analysis.Clone());

            // The first overlay and the per-lot snapshot serve as two baselines, and the latest
            // overlay gives the current value.
            var originalAnalysisValue = lot.OverlayAnalysisValues.First().Analysis.GetByNutrientId(nutrientId);
            var currentAnalysisValue = lot.OverlayAnalysisValues.Last().Analysis.GetByNutrientId(nutrientId);
            var revertedAnalysisValue = _originalAnalysis.GetByNutrientId(nutrientId);

            var original = analysisBase == BestmixAnalysisBase.OnProduct ? originalAnalysisValue?.DisplayValueOnProduct.Value : originalAnalysisValue?.DisplayValueOnDryMatter.Value;
            var current = analysisBase == BestmixAnalysisBase.OnProduct ? currentAnalysisValue?.DisplayValueOnProduct.Value : currentAnalysisValue?.DisplayValueOnDryMatter.Value;
            var reverted = analysisBase == BestmixAnalysisBase.OnProduct ? revertedAnalysisValue?.DisplayValueOnProduct.Value : revertedAnalysisValue?.DisplayValueOnDryMatter.Value;

            var hasValueChanged = HasValueChanged(newOverlayValue, current);
            var isOverlayValueEqualtToOriginalValue = !HasValueChanged(newOverlayValue, original);
            var isOverlayValueEqualtToRevertedValue = !HasValueChanged(newOverlayValue, reverted);

            var changedIds = _changedNutrientIdsByLotId.GetOrAddValueForKey(lot.Id, () => new());

            // Example: first overlay 10, snapshot 12, current 12, new 10. The new value matches
            // the first overlay, so the id leaves the changed set. Because 10 differs from 12 it
            // is still written below.
            if ((newOverlayValue.HasValue == false) || isOverlayValueEqualtToOriginalValue || isOverlayValueEqualtToRevertedValue)
            {
                changedIds.RemoveWhere(x => x == nutrientId);
            }
            else if (hasValueChanged)
            {
                changedIds.Add(nutrientId);
            }

            if (changedIds.Count == 0)
            {
                _changedNutrientIdsByLotId.Remove(lot.Id);
            }

            if (hasValueChanged)
            {
                // A null value means reverting, so the first overlay's value is written in its
                // place.
                newOverlayValue ??= original;

                var args = new SetBatchProcessingLotAnalysisValueArg(analysisBase.Name, newOverlayValue, nutrientId, lot.Id);
                // The async calculator call is blocked on synchronously, and only after it
                // completes is the caller notified through _changes.
                AsyncHelpers.RunSync(async () => await _lotAnalysisCalculator.SetNutrientValueForLot(args, lot));
                _changes();
            }
        }

        /// <summary>
        /// Two nulls are equal, a null and a number always differ, and two numbers differ only
        /// beyond the tolerance.
        /// </summary>
        private static bool HasValueChanged(double? newValue, double? oldValue)
        {
            if (newValue == null && oldValue == null)
                return false;

            if ((newValue == null && oldValue != null) || (newValue != null && oldValue == null))
                return true;

            // HasValue == true for both variables
            return Math.Abs(newValue.Value - oldValue.Value) > _tolerance;
        }

        private ParameterValueCollection BuildParameterValues(Lot lot)
        {
            // Parameters are looked up by the material the lot is linked to, so lots of the same
            // material share one collection.
            return _parametersByMaterialTypedId.GetValueForKey( lot.LinkedMaterialTypedId);
        }
    }
}
