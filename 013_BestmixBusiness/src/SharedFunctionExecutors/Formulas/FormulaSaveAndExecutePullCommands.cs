/*
 * Applies "pull" commands from one or more framework recipes onto this formula. Each command is
 * first saved through the API, and its id is recorded as uncommitted on the formula. The command
 * is then executed against the formula in memory. After all commands, visual constraints, nutrient
 * visuals and parameter visuals are recalculated. Included sub-recipes and related data are
 * refreshed when product masters or new sub-recipes are present, and the composition follow-up
 * runs when materials were added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSaveAndExecutePullCommands")]
public class FormulaSaveAndExecutePullCommands : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The keys of PushPullFrameworksByRecipeId are framework recipe ids, and each value
        // carries the push/pull settings for that recipe.
        var partial = args.Json.FromJson<FormulaSaveAndExecutePullCommandsArg>();
        var pushPullFrameworksByRecipeId = partial.PushPullFrameworksByRecipeId;
        var frameworkRecipes = await BusinessServices.DomainObjectCache.Cache<Recipe>(pushPullFrameworksByRecipeId.Keys, true);

        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
        var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(Entity.ParameterValues, BusinessServices, parameterValueHelper);

        var useRecipeVersions = new ApplicationSettings(Context).UseRecipeVersions;

        // The material count and the current sub-recipe ids are captured before any pull, so they
        // can be compared against the composition afterwards.
        var materialCount = Entity.MaterialConstraints.Count;
        var oldSubRecipeIds = Entity.MaterialConstraints.Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id).ToList();

        // Single requires exactly one cached recipe per key. The whole request fails before any
        // command is saved if a framework recipe contains a historical product while
        // AddMissingMaterials is set.
        if (pushPullFrameworksByRecipeId.Any(kvp => frameworkRecipes.Single(x => x.Id == kvp.Key).Composition.Any(x => x.IsHistoricalProduct) && kvp.Value.FormulaPushPullSettings.AddMissingMaterials))
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_PullFrameworkRecipeIncludesProductVersion, BestmixToken.UiLabel_PullFramework, NorrorelImage.Warning.Name);
        }

        // Each framework recipe produces its own command, and that command targets only this
        // formula.
        foreach (var pushPullFrameworkByRecipeId in pushPullFrameworksByRecipeId)
        {
            var frameworkRecipe = frameworkRecipes.Single(x => x.Id == pushPullFrameworkByRecipeId.Key);

            var targetFormulaIds = new List<int> { Entity.Id };
            var pushPullFrameworkSettings = pushPullFrameworkByRecipeId.Value.FormulaPushPullSettings;

            // Each constraint or parameter section is copied only when its setting is on,
            // otherwise it is null. For example, with SetCompositionConstraints off, all four
            // material constraint collections stay null.
            var pushPullCommand = new PushPullCommand
            {
                CreatedOn = DateTime.UtcNow,
                CreatedBy = BusinessServices.Context.Session.Username,
                DimensionId = null,
                FormulaDomainTypeName = frameworkRecipe.GetMappedDomainType().Name,
                FrameworkFormulaId = frameworkRecipe.Id,
                TargetFormulaIds = targetFormulaIds,

                SetCompositionLimits = pushPullFrameworkSettings.SetCompositionLimits,
                SetCompositionMinMax = pushPullFrameworkSettings.SetCompositionMinMax,
                MaterialConstraints = pushPullFrameworkSettings.SetCompositionConstraints ? frameworkRecipe.FormulaMaterialConstraints : null,
                ConsolidatedMaterialConstraints = pushPullFrameworkSettings.SetCompositionConstraints ? frameworkRecipe.FormulaConsolidatedMaterialConstraints : null,
                InternalMaterialConstraints = pushPullFrameworkSettings.SetCompositionConstraints ? frameworkRecipe.InternalMaterialConstraints : null,
                ExternalMaterialConstraints = pushPullFrameworkSettings.SetCompositionConstraints ? frameworkRecipe.ExternalMaterialConstraints : null,

                NutrientConstraints = pushPullFrameworkSettings.SetAnalysisConstraints ? frameworkRecipe.NutrientConstraints : null,
                ParameterValues = pushPullFrameworkSettings.SetParameters ? frameworkRecipe.ParameterValues : null
            };

            var savePushPullCommandArg = new SaveFormulaPushPullCommandArg
            {
                Command = pushPullCommand
            };

            // The command is persisted first because its id is needed for the uncommitted list and
            // for execution.
            var temp = (await ExecuteFunction(ApiFunction.SaveFormulaPushPullCommand, Entity, savePushPullCommandArg)).Result.Json.FromJson<SaveFormulaPushPullCommandResult>();
            pushPullCommand.Id = temp.PushPullCommandId;

            var commandFrameworkFormulaInfo = new FrameworkFormulaInfo(pushPullCommand.FrameworkFormulaId, frameworkRecipe.FormulaMasterGuid);

            // The uncommitted id list is created on first use and appended to afterwards, so ids
            // from several framework recipes accumulate.
            if (Entity.UncommittedPullCommandIds == null)
            {
                Entity.UncommittedPullCommandIds = new List<int>
                {
                    pushPullCommand.Id
                };
            }
            else
            {
                Entity.UncommittedPullCommandIds.Add(pushPullCommand.Id);
            }

            ConstraintFFIdPairCollections? ffidsForPushedConstraints = null;
            ConstraintFFIdPairCollections? ffidsForTargetConstraints = null;
            // Only with the TheseFrameworkValues overwrite type are framework formula ids looked
            // up for the pushed constraints and for the formula's current constraints; otherwise
            // both stay null for ExecutePushPullCommand.
            if (pushPullFrameworkSettings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
            {
                var getFrameworkFormulaIdsForConstraintsCommand = new GetFFIdsForConstraintsArg(
                    pushPullCommand.MaterialConstraints,
                    pushPullCommand.ConsolidatedMaterialConstraints,
                    pushPullCommand.ExternalMaterialConstraints,
                    pushPullCommand.NutrientConstraints,
                    pushPullCommand.ParameterValues,
                    pushPullFrameworkSettings,
                    useRecipeVersions);
                var ffidsForPushedConstraintsResult = await BusinessServices.ExecuteFunction(ApiFunction.GetFrameworkFormulaIdsForConstraints, new Recipe(), getFrameworkFormulaIdsForConstraintsCommand);
                ffidsForPushedConstraints = ffidsForPushedConstraintsResult.Result.Json.FromJson<ConstraintFFIdPairCollections>();

                getFrameworkFormulaIdsForConstraintsCommand = new GetFFIdsForConstraintsArg(
                    Entity.MaterialConstraints,
                    Entity.ConsolidatedMaterialConstraints,
                    Entity.ExternalMaterialConstraints,
                    Entity.NutrientConstraints,
                    Entity.ParameterValues,
                    pushPullFrameworkSettings,
                    useRecipeVersions);
                var ffidsForTargetConstraintsResult = await BusinessServices.ExecuteFunction(ApiFunction.GetFrameworkFormulaIdsForConstraints, new Recipe(), getFrameworkFormulaIdsForConstraintsCommand);
                ffidsForTargetConstraints = ffidsForTargetConstraintsResult.Result.Json.FromJson<ConstraintFFIdPairCollections>();
            }

            // The command changes Entity in place, and the recipe amounts are then converted again
            // after each pull.
            FormulaPushPullFrameworkHelper.ExecutePushPullCommand(Entity, pushPullCommand, commandFrameworkFormulaInfo, pushPullFrameworkSettings, parameterCalculator, ffidsForPushedConstraints, ffidsForTargetConstraints, useRecipeVersions);
            SharedFormulaHelper.ConvertAmount2AmountRecipe(Entity);

            ffidsForPushedConstraints = null;
        }

        // New sub-recipes are the recipe-type constraints that were not present before the pulls.
        // For example, old ids {4, 7} and current ids {4, 7, 9} leave {9}.
        var newSubRecipeIds = Entity.MaterialConstraints.Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id).ToList();
        newSubRecipeIds.RemoveAll(oldSubRecipeIds.Contains);

        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);

        var unitConvertComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var unitConvertNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);
        var formulaHelper = new FormulaHelper(BusinessServices);
        var formulaCalculateVisualNutrientConstraintsHelper = new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices);
        var formulaUpdateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(BusinessServices);
        // After all pulls, the visual material constraints, constraint sequence, visual nutrient
        // constraints and parameter visual values are recomputed from the updated data.
        formulaCalculateCompositionAmountsHelper.CalculateVisualConstraints(Entity, Entity, null, unitConvertComposition, unitConvertNutrient);
        formulaHelper.SetMaterialConstraintsSequence(Entity, false);
        await formulaCalculateVisualNutrientConstraintsHelper.CalculateVisualNutrientConstraints(Entity);
        Entity.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);

        // Sub-recipes and related data are refreshed when some constraint is a product master, or
        // when new sub-recipe ids exist and the formula has at least one constraint.
        if (Entity.MaterialConstraints.Any(x => x.DomainType.Name == BestmixDomainType.ProductMaster.Name || newSubRecipeIds.Any()))
        {
            await formulaUpdateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(Entity);
            await formulaHelper.RefreshFormulaRelatedData(Entity, true, true);
        }
        // The composition follow-up runs only when the pulls added materials; for example, 5
        // constraints before and 7 after triggers it, while an unchanged count does not.
        if (materialCount < Entity.MaterialConstraints.Count)
        {
            await formulaHelper.AfterChangedComposition(Entity);
        }
        return FunctionResponse.Ok();
    }
}
