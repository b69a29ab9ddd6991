/*
 * Builds the nutrient overview rows for a production order project on the client. There is one row
 * for every pairing of a nutrient in the shared state with a non-concentrate formula nutrient
 * value type, and each row also receives the list unit system of the working data set.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildNutrientOverviewRows))]
public class ProductionOrderProjectBuildNutrientOverviewRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildNutrientOverviewRows requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var nutrients = sharedState.ListNutrientsById.Values;
        // The working data set must carry a unit system, because .Value throws when it is null.
        var unitSystemId = WorkingDataSet.UnitSystemId!.Value;
        var listUnitSystem = BusinessServices.ListObjectCache.Get<ListUnitSystem>(unitSystemId);
        // Both key selectors return the constant 1, so the join matches everything against
        // everything and yields a Cartesian product. With 3 nutrients and 2 value types it
        // produces 6 rows, grouped by nutrient in the order of the nutrient values.
        return FunctionResponse.OkTask(new ProductionOrderProjectNutrientOverviewRowCollection(nutrients.Join(
            FormulaNutrientConstraintHelper.GetAllNonConcentrate(true),
            nutrient => 1,
            formulaNutrientValueType => 1,
            (nutrient, formulaNutrientValueType) => new ProductionOrderProjectNutrientOverviewRow(nutrient,
                formulaNutrientValueType, listUnitSystem))));
    }
}
