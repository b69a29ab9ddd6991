/*
 * Loads a set of lots, calculates their nutrient analysis and tolerances, and turns them into
 * per-nutrient and per-lot rows for display. GetLotAnalysisRows must run first, because it fills
 * LotsLocalCache. Every other public method reads or changes the lots held in that cache. Edits
 * such as nutrient values, ingredient equations and tolerances stay in memory until SaveLots
 * writes the chosen lots back.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.LotAnalysis
{
    public class BatchProcessingLotAnalysisHelper
    {
        private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
        private readonly LotAnalysisCalculator _lotAnalysisCalculator;
        private readonly LotNutrientToleranceCalculator _lotNutrientToleranceCalculator;
        /// <summary>
        /// Taken from the working data set at construction; a missing unit system becomes 0 and is
        /// passed to every row build.
        /// </summary>
        private readonly int _unitSystemId;

        /// <summary>
        /// Keyed by lot Id. It is replaced on each GetLotAnalysisRows call and is null before the
        /// first one.
        /// </summary>
        private Dictionary<int, Lot> LotsLocalCache { get; set; }

        public BatchProcessingLotAnalysisHelper(ISharedBusinessServices sharedBusinessServices)
        {
            _sharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
            _lotAnalysisCalculator = new LotAnalysisCalculator(_sharedBusinessServices);
            _lotNutrientToleranceCalculator = new LotNutrientToleranceCalculator(_sharedBusinessServices);
            _unitSystemId = new WorkingDataSet(sharedBusinessServices.Context).UnitSystemId.GetValueOrDefault();
        }

        public async Task<(List<LotAnalysisPerNutrientRow> NutrientRows, List<LotAnalysisPerLotRow> LotRows)>
            GetLotAnalysisRows(Configuration configuration)
        {
            var lotIds = configuration.Selections.ObjectCollection1.EntityIds;

            var lots = (await _sharedBusinessServices.ExecuteFunction(
                    NorrorelApiFunction.BatchGetByIds,
                    new Lot(),
                    new FunctionArgument().WithIntList(lotIds)))
                .Result.Json.FromJson<List<Lot>>();

            // Lots with LinkedMaterialId 0 are dropped before calculation and caching. For ids
            // [3,5,7] where lot 5 has none, only 3 and 7 get rows, and a later edit for lot 5
            // finds nothing in the cache.
            var lotsToProcess = lots.Where(l => l.LinkedMaterialId != 0).ToList();
            await CalculateAnalysisForLots(lotsToProcess);
            // ToDictionary throws if two lots share an Id, so the fetch must not return
            // duplicates.
            LotsLocalCache = lotsToProcess.ToDictionary(l => l.Id);

            return LotAnalysisRowBuilder.BuildRows(lotsToProcess, configuration, _unitSystemId);
        }

        /// <summary>
        /// Lot analysis is initialised before nutrient tolerances are calculated, and both act on
        /// the same list in place.
        /// </summary>
        private async Task CalculateAnalysisForLots(List<Lot> lots)
        {
            await _lotAnalysisCalculator.InitializeLotsAnalysis(lots);
            await _lotNutrientToleranceCalculator.CalculateNutrientToleranceForLots(lots);
        }

        public async Task<(List<LotAnalysisPerNutrientRow> NutrientRows, List<LotAnalysisPerLotRow> LotRows)>
            SetNutrientValueForLot(SetBatchProcessingLotAnalysisValueArg arg, Configuration configuration)
        {
            // The edited lot comes from the cache, so the change persists for later equation,
            // tolerance and save calls.
            var lot = LotsLocalCache.GetValueForKey(arg.LotId);
            await _lotAnalysisCalculator.SetNutrientValueForLot(arg, lot);
            // Only the edited lot is rebuilt, so the caller receives rows for that one lot rather
            // than the full set.
            return LotAnalysisRowBuilder.BuildRows(new List<Lot> { lot }, configuration, _unitSystemId);
        }

        public async Task<FunctionResponse> ExecuteIngredientEquationForLots(int? ingredientEquationId) =>
            await _lotAnalysisCalculator.ExecuteIngredientEquationForLots(LotsLocalCache.Values.ToList(), ingredientEquationId);

        public FunctionResponse ApplyNutrientToleranceForLots() =>
            _lotNutrientToleranceCalculator.ApplyNutrientToleranceForLots(LotsLocalCache.Values.ToList());

        public async Task SaveLots(List<int> lotIds)
        {
            // Ids that are not in the cache are skipped without notice, so only lots loaded and
            // kept by GetLotAnalysisRows can be saved.
            var lotsToSave = LotsLocalCache.Values.Where(l => lotIds.Contains(l.Id)).ToList();

            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_sharedBusinessServices);
            var workingDataSet = new WorkingDataSet(_sharedBusinessServices.Context);
            // Visual quantities are converted with the current unit converter before saving, so
            // the lots are saved with those values filled in.
            LotCalculateVisualValuesHelper.CalculateVisualQuantities(lotsToSave, unitConverter, workingDataSet);

            await _sharedBusinessServices.ExecuteFunction(
                ApiFunction.BatchSaveLots,
                new Lot(),
                new FunctionArgument().WithJsonObject(lotsToSave));
        }
    }
}
