/*
 * Builds the overview parameter rows for the recipe multiblend in the current dimension. Parameter
 * ids come from the project template's selections marked ShowInOverview, with duplicates removed.
 * If there is no template or it has no selections, the list stays empty. Recipe ids come from the
 * project formulas of the mapped dimension. The overview helper combines both lists with the
 * current dimension's data and a parameter value helper, and the response wraps the resulting
 * object as JSON.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetOverviewParameterRows")]
public class RecipeMultiblendGetOverviewParameterRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetOverviewParameterRows requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)(args.PassThroughObject!);
        await sharedState.SyncDataForOptimization();

        var parameterList = new System.Collections.Generic.List<int>();
        var proj = sharedState.ProjectTemplate;
        if (proj != null)
        {
            // The null-conditional count is false both for a null collection and for an empty one,
            // so either case keeps the empty list.
            if (proj.ParameterSelections?.Count > 0)
            {
                // Example: selections with ParameterIds 5, 5 and 7, all shown in the overview,
                // give [5, 7].
                parameterList = proj.ParameterSelections
                    .Where(x => x.ShowInOverview)
                    .Select(x => x.ParameterId)
                    .Distinct()
                    .ToList();
            }
        }
        var dimensionId = sharedState.CurrentDimensionId;
        // Dimension data is read for the unmapped current id, while the formulas below use the
        // mapped id.
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        int? targetDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
        var projectFormulas = dimensionHelper.GetProjectFormulas(targetDimensionId).ToList();
        var recipeIds = projectFormulas.Select(x => x.Formula.Id).ToList();
        var parameterValueHelper = await ParameterValueHelperFactory.Create(this.BusinessServices);
        var helper = new RecipeMultiblendOverviewParametersHelper(dimensionData, parameterValueHelper);
        var overviewParams = helper.GetOverviewParameters(parameterList, recipeIds);
        // The overview object is nested as JSON inside a new FunctionArgument, which becomes the
        // response payload.
        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(overviewParams));
    }
}
