/*
 * Builds the contract rows of a multiblend recipe for the shared state's current dimension, and
 * runs only client side because the shared state is passed through unserialized. After syncing, it
 * computes visual min/max values for the contract constraints and loads the materials for the
 * current dimension. It then spreads every contract constraint defined for site -1 across site -1
 * and each available site. Each of these rows gets the contract's price for that site and a
 * constraint that carries previous-solution values when comparison is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendBuildMaterialContractRows")]
public class
    RecipeMultiblendBuildMaterialContractRows : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.
    RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"RecipeMultiblendSharedState must remain client side; PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction RecipeMultiblendBuildMaterialContractRows requires RecipeMultiblendSharedState");
        // The argument is only checked for presence; none of its fields is read.
        Ensure.That(args.Json.FromJson<RecipeMultiblendBuildMaterialContractRowsArg>() != null,
            $"SharedFunction RecipeMultiblendBuildMaterialContractRows requires RecipeMultiblendBuildMaterialStockRowsArg");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var result = new RecipeMultiblendMaterialContractRowCollection();
        // Same availability rule as elsewhere: false only when the status is Loaded and loaded
        // results are not used.
        var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded ||
                                sharedState.UsesLoadedResults;
        await sharedState.SyncDataForOptimization();
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
        materialsHelper.CalculateMinMaxVisualValues(Entity.ContractMaterialConstraints, unitConverter);
        var currentDimensionId = sharedState.CurrentDimensionId;
        await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);
        // Site -1 is prepended so each contract starts with its global row; available sites 3 and
        // 7 give the list -1, 3, 7.
        var availableSiteIds = sharedState.Dimensions.GetSiteIds(Entity, currentDimensionId, false, solutionAvailable)
            .Prepend(-1).ToList();
        Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByContractTypedIdBySiteId = null;
        // Stays null unless comparison is enabled, and the null is passed into every constraint.
        if (Entity.CompareWithPreviousSolution)
            previousSolutionConsumptionByContractTypedIdBySiteId =
                sharedState.PreviousSolutionData.PreviousSolutionMaterials
                    .MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId.GetValueForKey(
                        currentDimensionId);
        //hand over site -1 contract constraints (material in total recipe, defined for site -1 most of the time) to all fitting sites
        foreach (var contractMaterialConstraintId in Entity.ContractMaterialConstraints
                     .Where(x => x.SiteId == -1).Select(x => x.Id))
        {
            // With n site -1 constraints and k available sites this yields n × (k + 1) rows.
            foreach (var siteId in availableSiteIds)
            {
                // The contract is looked up by the constraint's own Id in the shared contracts
                // map.
                var contract =
                    sharedState.GlobalFormulaRelatedData.MultiblendContractsById.GetValueForKey(contractMaterialConstraintId);
                // Price is resolved per site, so the same contract can show different prices
                // across its rows.
                var price = contract.PriceData.VisualPriceForSite(siteId);
                // No mapped dimension is passed here, unlike the consumption overview.
                var contractMaterialConstraint = RecipeMultiblendMaterialsHelper
                    .GetOrCreateContractConstraintForSite(Entity, contract.GetTypedId(), siteId, mappedDimensionId: null,
                        solutionAvailable: solutionAvailable,
                        visualPreviousSolutionConsumptionByContractTypedIdBySiteId:
                        previousSolutionConsumptionByContractTypedIdBySiteId);
                var contractMaterialRow = new RecipeMultiblendMaterialContractRow(contract, siteId)
                    .SetContractConstraint(contractMaterialConstraint)
                    .SetContractPrice(price);
                result.Add(contractMaterialRow);
            }
        }

        return FunctionResponse.Ok(result);
    }
}
