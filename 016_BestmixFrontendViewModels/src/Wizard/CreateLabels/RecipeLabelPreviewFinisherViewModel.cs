/*
 * Saves recipe labels when the recipe branch of the label wizard finishes, reusing the product
 * label preview screen with recipe wording. OnFinish empties the shared entity's product list,
 * then sends the entity's id, its optional dimension id and the labels in one save call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Product = Bestmix.Domain.DomainObjects.Formulas.Product;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;
using RecipeLabel = Bestmix.Domain.DomainObjects.RecipeLabel;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels;

[UseViewFrom(typeof(ProductLabelPreviewViewModel))]
public class RecipeLabelPreviewFinisherViewModel : ProductLabelPreviewViewModel, IWizardExFinisher
{
    private readonly ISharedCreateLabels _sharedCreateLabel;

    public RecipeLabelPreviewFinisherViewModel(ISharedCreateLabels sharedState) : base(sharedState)
    {
        _sharedCreateLabel = sharedState;
        Header = BestmixToken.Navigation_LabelPreview.WithParams(BestmixToken.Field_RecipeLabel);
    }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_RecipeLabelPreview;
    public override NorrorelTranslateToken SelectedLabelToken => NorrorelTranslateToken.FromText( new string?[] { BestmixToken.Field_RecipeLabel.TokenTranslatedValue, " - " , SelectedLabel?.DisplayValue });
    /// <summary>
    /// Unlike the product finisher, the go-to-finish button shows the recipe label preview text.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_RecipeLabelPreview;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public async Task<bool> OnFinish()
    {
        // Clears Products on the shared entity itself, so every other step holding the same shared
        // state sees the emptied list.
        _sharedCreateLabel.Entity.Products.Clear();
        // DimensionId is null when the entity has no formula dimension, and Cast<RecipeLabel>
        // throws if any label has another type. The call's result is not read.
        await ExecuteFunction(ApiFunction.RecipeSaveRecipeLabels,
                              new Recipe(),
                              new RecipeSaveRecipeLabelsArg(_sharedCreateLabel.Entity.Id, _sharedCreateLabel.Entity.FormulaDimension?.DimensionId,
                                                            _sharedCreateLabel.Labels.Cast<RecipeLabel>().ToList()));
        // Always completes with true; a failing save throws rather than returning false.
        return await Task.FromResult(true);
    }

    /// <summary>
    /// Uses the same gate as the product finisher, but with the recipe permission: when it is
    /// missing, it shows a warning box and returns false.
    /// </summary>
    protected override bool ValidateFunctionalPermission()
    {
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CreateLabelEditListOfIngredients, false))
            return true;

        DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_EditListOfIngredientsNoPermission, BestmixToken.MsgBox_EditListOfIngredientsTitle, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
        return false;
    }
}
