/*
 * Fills a client-side shared state with lookup tables for nutrients, nutrient selection tables and
 * external constraints, each loaded through the domain object cache and keyed by Id. Ratio and sum
 * nutrients that still lack their parsed form are handed to a NutrientExpressionHelper in
 * parallel. The state object arrives as the pass-through argument and is changed in place, so this
 * must run before any code that expects these dictionaries to be set.
 */
using System.Threading.Tasks;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using Bestmix.Business.Helpers;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("Procision_HydrateSharedStateWithStableDependencies")]
    public class HydrateSharedStateWithStableDependencies : BestmixSharedFunctionExecutor<IHasProcisionSharedState>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,"SharedFunction HydrateSharedStateWithStableDependencies requires IProcisionSharedState");

            var sharedState = (IProcisionSharedState)args.PassThroughObject;

            var nutrients = await BusinessServices.DomainObjectCache.Cache<Nutrient>();
            var nutrientSelectionTables = await BusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>();
            var externalConstraints = await BusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true);

            // ToDictionary throws if two loaded items share an Id, and the same holds for the two
            // tables below.
            sharedState.NutrientsById = nutrients.ToDictionary(x => x.Id);
            var nutrientExpressionHelper = new NutrientExpressionHelper(this.BusinessServices);

            // Only ratio nutrients with no Ratio and sum nutrients with no Sums are parsed; every
            // call shares one helper instance and runs concurrently, and Parallel.ForEach returns
            // only after all of them finish.
            System.Threading.Tasks.Parallel.ForEach(sharedState.NutrientsById.Values.Where(x => (x.IsRatio && x.Ratio == null) || (x.IsSum && x.Sums == null)), new System.Threading.Tasks.ParallelOptions { }, (nutrient) => 
            { 
                nutrientExpressionHelper.ParseFixedExpression(nutrient); 
            }
            );

            sharedState.NutrientSelectionTablesById = nutrientSelectionTables.ToDictionary(x => x.Id);
            sharedState.ExternalConstraintsById = externalConstraints.ToDictionary(x => x.Id);
            return FunctionResponse.Ok();
        }
    }
}
