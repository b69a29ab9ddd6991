/*
 * Copies settings from a JSON configuration argument and from the project template onto the
 * client-side multiblend shared state. It sets the entity lock mode and configures the materials
 * cache: caching for included formulas comes from the argument, and future dimensions come from
 * the template's ApplyTransfer. It then decides whether historical analysis for main products is
 * sideloaded. It only changes state and returns a completed Ok task.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendConfigureSharedState", false)]
public class RecipeMultiblendConfigureSharedState : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendConfigureSharedState requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var configureArg = args.Json!.FromJson<RecipeMultiblendConfigureSharedStateArg>();
        // A body that deserializes to null fails here, before any shared state is touched.
        Ensure.That(configureArg != null, "SharedFunction RecipeMultiblendConfigureSharedState requires RecipeMultiblendConfigureSharedStateArg");

        sharedState.SetEntityLockMode(configureArg!.MultiblendLockMode);

        sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.CacheMaterialDataForIncludedFormulas = configureArg.CacheMaterialDataForIncludedFormulas;
        // A null ApplyTransfer counts as false, so future dimensions are ignored unless the
        // template enables transfer.
        sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount = sharedState.ProjectTemplate.ApplyTransfer ?? false;

        //Also detected from projecttemplategrid; if the setting is not yet saved in the material group settings but the grid includes the analyse column which is sideloaded
        var sideLoadHistoricalAnalysisForMainProducts = false;
        if (sharedState.ProjectTemplate.CompareAnalysis)
        {
            var columnSetting = sharedState.ProjectTemplate.TemplateSettings.FormulaAnalysisGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectAnalysisGridFieldKey.HistoricalProductValue.Name);
            if (columnSetting != null && columnSetting.IsVisible)
            {
                sideLoadHistoricalAnalysisForMainProducts = true;
            }
        }
        // The flag is always written. A true value from an earlier call is reset to false when
        // CompareAnalysis is off or the HistoricalProductValue column is missing or hidden.
        sharedState.SideLoadHistoricalAnalysisForMainProducts = sideLoadHistoricalAnalysisForMainProducts;

        return FunctionResponse.OkTask();
    }
}
