using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Builds a new Ration from the current Recipe by a JSON round trip, so the ration shares no object
/// references with the recipe; the recipe itself is left in place apart from its cleared framework
/// values.
/// </summary>
[ExecutesSharedFunctionAttribute("RecipeConvertToRation", false)]
public class RecipeConvertToRation : BestmixSharedFunctionExecutor<Recipe>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeConvertToRationArg? recipeConvertToRationArg = args.Json.FromJson<RecipeConvertToRationArg>();
        int workingCopyId = recipeConvertToRationArg.WorkingCopyId;
        int recipeId = recipeConvertToRationArg.SourceEntityId;

        // Clear framework-only computed values from OverwritableCollections so they are not serialised as plain JSON
        FormulaFrameworkCopyHelper.ClearFrameworkValuesFromCollections(Entity);

        // Deep-copy recipe entity graph
        Ration ration = Entity.ToJson().FromJson<Ration>();

        // Update basic properties
        ration.WorkingCopyId = workingCopyId;
        ration.TemplateId = 0;
        ration.FolderId = 0;

        // Set Ration-specific properties
        ration.DomainSubTypeName = null;
        // The ration is returned unsaved, with no template, folder or status of its own.
        ration.StatusId = -1;
        ration.FormulateAsConcentrate = true;

        // The source recipe becomes the ration's concentrate, so its pricelist and added costs
        // move to the concentrate fields and the ration's own added cost starts empty.
        ration.ConcentrateRecipeId = recipeId;
        ration.FormulaConcentrateIngredientPricelistId = ((Formula)Entity).FormulaIngredientPricelistId;
        ration.AddedCost = null;
        ration.VisualAddedCost = null;
        ration.AddedCostConcentrate = Entity.AddedCost;
        ration.VisualAddedCostConcentrate = Entity.VisualAddedCost;

        // Reset working copy attributes which make in conflicts with library values
        ration.LibraryValues.Clear();

        // Fill missing general constraints for ration
        SharedFormulaHelper.FillMissingGeneralConstraints(ration);

        return FunctionResponse.OkTask(ration);
    }
}
