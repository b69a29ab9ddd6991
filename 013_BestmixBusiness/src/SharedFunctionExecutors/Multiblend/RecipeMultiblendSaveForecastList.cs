using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.ForecastLists;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Saves edited forecast values for General forecast lists in one server call. Forecasts of
    /// other list types are skipped and reported as skipped.
    /// </summary>
    [ExecutesSharedFunction("RecipeMultiblendSaveForecastList", false)]
    public class RecipeMultiblendSaveForecastList : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSaveForecastList requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var result = new RecipeMultiblendSaveForecastListResult();
            var saveForecastArgs = new List<SaveForecastValuesArg>();

            // The shared state is synced first, so the changed forecast values read below are up
            // to date.
            await sharedState.SyncDataForOptimization();

            int currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            List<int> dimensionIds = Entity.IsMultiDimension == false ? new List<int> { currentDimensionId } : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
            var dimensionDataForGeneralForecastLists = new List<RecipeMultiblendDimensionData>();
            foreach (var dimensionId in dimensionIds)
            {
                var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                if (dimensionData.ForecastList.DomainSubType == BestmixForecastListType.General)
                {
                    dimensionDataForGeneralForecastLists.Add(dimensionData);
                }
                else
                {
                    // The caller is told that at least one dimension's forecast list was not
                    // General and was not saved.
                    result.SkippedConsolidatedForecastLists = true;
                }
            }
            foreach (var dimensionData in dimensionDataForGeneralForecastLists)
            {
                if (dimensionData.ChangedForecastValues.Any())
                {
                    // Values are stored divided by the production factor. For example, an edited
                    // 1200 with factor 1.2 is saved as 1000. A factor of 0 would give infinity or
                    // NaN.
                    if (Entity.ProductionFactor != 1)
                    {
                        saveForecastArgs.Add(new SaveForecastValuesArg(dimensionData.ForecastList.Id, new ForecastValueCollection(dimensionData.ChangedForecastValues.Select(fv => new ForecastValue { ForecastListId = fv.ForecastListId, FormulaId = fv.FormulaId, FormulaTypeName = fv.FormulaTypeName, ConsumptionWeightUnitId = fv.ConsumptionWeightUnitId, Value = fv.Value / Entity.ProductionFactor }))));
                    }
                    else
                    {
                        saveForecastArgs.Add(new SaveForecastValuesArg(dimensionData.ForecastList.Id, new ForecastValueCollection(dimensionData.ChangedForecastValues)));
                    }
                }
            }

            // The save function is called only if some dimension has changes, and it is called
            // once for all lists.
            if (saveForecastArgs.Any())
            {
                var saveForecastListResult = await ExecuteFunction(ApiFunction.RecipeMultiblendSaveForecastValues, Entity, new RecipeMultiblendSaveForecastValuesArg(saveForecastArgs));
                // Pending changes are cleared only after a successful save, so on failure they
                // stay and can be saved again. Skipped dimensions are cleared as well.
                if (saveForecastListResult.Success)
                {
                    foreach (var dimensionId in dimensionIds)
                    {
                        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                        dimensionData.ChangedForecastValues.Clear();
                    }
                }
            }
            
            return FunctionResponse.Ok(result);
        }
    }
}
