/*
 * Returns the recipe forecast values of the current dimension as a dictionary from formula id to
 * visual value. The result is null when the dimension has no forecast list.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetRecipeForecastValues")]
public class RecipeMultiblendGetRecipeForecastValues : BestmixSharedFunctionExecutor<RecipeMultiblend>
{

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetRecipeForecastValues requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

        // Only entries whose type name is Recipe are kept. For example, (Recipe, 3, 1.5), (other
        // type, 3, 2.0) and (Recipe, 4, 2.5) give {3: 1.5, 4: 2.5}. ToDictionary throws if two
        // recipe entries share a formula id.
        var result = dimensionData.ForecastList?.ForecastValues.Where(x => x.FormulaTypeName == BestmixDomainType.Recipe.Name).ToDictionary(x => x.FormulaId, x => x.VisualValue);

        return FunctionResponse.Ok(result);
    }

}
