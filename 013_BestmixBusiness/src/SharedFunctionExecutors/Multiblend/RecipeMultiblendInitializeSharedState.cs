/*
 * Starts loading nutrients, nutrient selection tables, external constraints, the customer and,
 * when stock applies, the stocklist without waiting for them, then hands a background task that
 * fills the client-side shared state to that state and returns OK at once. Initialize awaits those
 * loads and builds the id lookups. It parses missing ratio and sum expressions, copies the
 * customer's production properties and overlay site, and stores the stocklist. The shared-state
 * fields it sets hold their values only once that registered task has completed.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ListObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendInitializeSharedState")]
public class RecipeMultiblendInitializeSharedState : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels in PassThroughObject, which is not serialized, so this executor
        // must run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendInitializeSharedState requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var getNutrientsTask = BusinessServices.DomainObjectCache.Cache<Nutrient>();
        var getNSTsTask = BusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>();
        var getExternalConstraintsTask = BusinessServices.DomainObjectCache.Cache<ExternalConstraint>();
        // With no customer (id zero or less) an already completed task with a new Customer keeps
        // the wait list uniform; the customer is read later only when CustomerId is above zero.
        var getCustomerTask = Entity.CustomerId > 0 ? BusinessServices.DomainObjectCache.Cache<Customer>(Entity.CustomerId) : Task.FromResult(new Customer());
        // Stock applies only when the template enables it and a stocklist id exists. For
        // multi-dimension entities that id comes from the first dimension's list object, otherwise
        // from the entity; a null ProjectTemplate gives false.
        var shouldGetStocklist = sharedState.ProjectTemplate?.ApplyStock == true && (Entity.IsMultiDimension ? BusinessServices.ListObjectCache.Get<ListDimension>(sharedState.FirstDimensionId).StocklistId : Entity.StocklistId) is not null;
        // The non-null Value is taken only when shouldGetStocklist is true, so the id is present
        // here; otherwise a completed OK task takes its place.
        var getStocklistTask = shouldGetStocklist ? ExecuteFunction(ApiFunction.RecipeMultiblendGetStocklist, Entity, new FunctionArgument().WithInt(Entity.IsMultiDimension ? BusinessServices.ListObjectCache.Get<ListDimension>(sharedState.FirstDimensionId).StocklistId!.Value : Entity.StocklistId!.Value)) : FunctionResponse.OkTask();

        // Initialize runs on the thread pool, so Execute returns before any of the data is loaded.
        var initializeTask = Task.Run(() => Initialize(getNutrientsTask, getNSTsTask, getExternalConstraintsTask, getCustomerTask, shouldGetStocklist, getStocklistTask, sharedState));
        sharedState.AddInitializeTask(initializeTask);

        return FunctionResponse.OkTask();
    }

    private async Task Initialize(Task<List<Nutrient>> getNutrientsTask, Task<List<NutrientSelectionTable>> getNSTsTask, Task<List<ExternalConstraint>> getExternalConstraintsTask, Task<Customer> getCustomerTask, bool shouldGetStocklist, Task<FunctionResponse> getStocklistTask, RecipeMultiblendSharedState sharedState)
    {
        // The stocklist task is left out here and awaited later only when stock applies.
        await Task.WhenAll([
            getNutrientsTask,
            getNSTsTask,
            getExternalConstraintsTask,
            getCustomerTask]);

        // ToDictionary throws if two nutrients share an Id.
        sharedState.NutrientsById = (await getNutrientsTask).ToDictionary(x => x.Id);
        sharedState.INutrientsById = sharedState.NutrientsById.Values.ToDictionary(x => x.Id, x => (INutrient)x);
        var nutrientExpressionHelper = new NutrientExpressionHelper(BusinessServices);
        // Only nutrients flagged as ratio or sum whose parsed expression is still null are parsed,
        // in parallel; already parsed ones are skipped.
        Parallel.ForEach(sharedState.NutrientsById.Values.Where(x => (x.IsRatio && x.Ratio is null) || (x.IsSum && x.Sums is null)), new ParallelOptions(), nutrient => nutrientExpressionHelper.ParseFixedExpression(nutrient));
        sharedState.NutrientSelectionTablesById = (await getNSTsTask).ToDictionary(x => x.Id);

        sharedState.ExternalConstraintsById = (await getExternalConstraintsTask).ToConcurrentDictionary(x => x.Id);

        sharedState.GlobalFormulaRelatedData.CustomerId = Entity.CustomerId;
        // A fresh empty map replaces any earlier one before customer properties are added; Add
        // below throws on a repeated DomainKey.
        sharedState.GlobalFormulaRelatedData.CustomerProductionPropertiesByDomainKey = [];
        if (Entity.CustomerId > 0)
        {
            var customer = await getCustomerTask;
            customer.MaterialProductionProperties.ForEach(x => sharedState.GlobalFormulaRelatedData.CustomerProductionPropertiesByDomainKey.Add(x.DomainKey, new ProductionProperties(x.RoundingFactor, x.Threshold, x.Capacity)));
            if (customer.SiteIdForOverlayValues.HasValue)
            {
                // The customer's overlay site goes into the formula cache's per-customer map only
                // when the entity has no analysis site; otherwise it is kept in a new one-entry
                // backup map that replaces any earlier backup.
                if (Entity.AnalysisSiteId is null)
                    sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.SiteIdForOverlayValuesByCustomerId.Add(Entity.CustomerId, customer.SiteIdForOverlayValues.Value);
                else
                    sharedState.GlobalFormulaRelatedData.BackupSiteIdForOverlayValuesByCustomerId = new() { { Entity.CustomerId, customer.SiteIdForOverlayValues.Value } };
            }
        }

        if (shouldGetStocklist)
        {
            // The null-forgiving operator assumes the response JSON yields a stocklist.
            var stocklist = (await getStocklistTask).Result.Json.FromJson<Stocklist>()!;
            sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Stocklist = stocklist;
        }
    }
}
