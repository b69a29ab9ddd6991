/*
 * Builds a LabelingComponentDto for a selected label-definition tree row and a layout component,
 * and returns it in the Ok response. The layout component is loaded from the domain object cache
 * by the integer argument, and the row comes from the JSON argument. Print value and QUID rule
 * always come from the layout component's composition settings. Declare-as, optimization and split
 * category come from the entity's ingredient-level settings when a declare-as name is stored
 * there, and from the layout defaults otherwise.
 */
using System.Web;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.HasDeclarationSettings;

[ExecutesSharedFunction("RecipeGetOrCreateLabelingSettingComponent")]
public class RecipeGetOrCreateLabelingSettingComponent:BestmixSharedFunctionExecutor<IHasDeclarationSettings>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A missing integer argument becomes 0.
        var layoutComponentId = args.Int.GetValueOrDefault();
        var selectedTreeViewRow = args.Json.FromJson<ListIngredientsSettingsLabelDefinitionTreeViewRow>();
        var labelingComponent = new LabelingComponentDto();
        var layoutComponent = await BusinessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentId);
        // DeclarationSetId and LabelDefinitionId must be present on the row; reading .Value on a
        // null nullable throws InvalidOperationException.
        labelingComponent.DeclarationSetId = selectedTreeViewRow.DeclarationSetId!.Value;
        labelingComponent.AlternativeSetId = selectedTreeViewRow.AlternativeSetId;
        labelingComponent.PrintValue = layoutComponent.LayoutSettingsComposition.PrintValue;
        labelingComponent.QuidRule = layoutComponent.LayoutSettingsComposition.QuidRule;
        // If QuidRule names no known rule, the display value falls back to
        // IngoingWeightOverTotalWeight, while QuidRule itself keeps the raw name.
        labelingComponent.QuidRuleDisplayValue =
            (BestmixQuidRule.GetByName(layoutComponent.LayoutSettingsComposition.QuidRule))?
            .DisplayValue ?? BestmixQuidRule.IngoingWeightOverTotalWeight.DisplayValue;
        var selectedIngredientLabelingComponent = Entity.ListIngredientsSettings
            .GetLabelingComponentSettingsIngredientDetailsValue(
                selectedTreeViewRow.LabelDefinitionId!.Value,
                selectedTreeViewRow.DeclarationSetId!.Value,
                selectedTreeViewRow.AlternativeSetId,
                layoutComponentId)?.Settings;
        // The choice depends only on LabelingDeclareAsName. Stored settings with a null name fall
        // back to all three layout values, even if their UseForOptimization or SplitCategory are
        // set.
        if (selectedIngredientLabelingComponent?.LabelingDeclareAsName is null)
        {
            labelingComponent.DeclareAs = layoutComponent.LayoutSettingsComposition.DeclareAs;
            labelingComponent.UseForOptimization = layoutComponent.LayoutSettingsComposition.UseForOptimization;
            labelingComponent.SplitCategory = layoutComponent.LayoutSettingsComposition.SplitCategory;
        }
        else
        {
            labelingComponent.DeclareAs = selectedIngredientLabelingComponent.LabelingDeclareAsName;
            labelingComponent.UseForOptimization= selectedIngredientLabelingComponent.UseForOptimization;
            labelingComponent.SplitCategory= selectedIngredientLabelingComponent.SplitCategory;
        }
        return FunctionResponse.Ok(labelingComponent);
    }
}
