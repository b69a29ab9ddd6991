/*
 * Holds the rounding, equation, adjust-to-batch, tab-visibility and validation parts of the
 * product wizard page. Button-bar commands call shared functions on SharedState.Entity through
 * ExecuteSharedFunction, then refresh the summary shown on top. After rounding or adjusting, the
 * product is queued in _productIdsForComplianceCheck and its consolidated composition is flagged
 * as stale. The validator for the selected product is kept in _validatorForSelectedProduct, and
 * each refresh replaces it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Products;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

#endregion

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>,
    ICanHaveMultipleViews, IHasFieldErrors
{
    /// <summary>
    /// Runs the rounding function, then queues the recipe for classification and the product for a
    /// compliance check; the Single lookup throws unless exactly one product of the entity has the
    /// selected product's Id.
    /// </summary>
    public async Task RoundProduct()
    {
        await ExecuteRecipeRoundProduct();
        RefreshExtraInformationOnTop();
        _recipeIdsToClassify.Add(SharedState.Entity.Id);
        var product = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
        _productIdsForComplianceCheck.Add(product.Id);
        SelectedProduct.IsConsolidatedCompositionRecalculated = false;
    }

    private async Task RoundProductAgain()
    {
        // Flags the product as needing rounding first, so it goes through the same path as a
        // normal rounding.
        SetProductNeedsToBeRounded();
        await RoundProduct();
    }

    private async Task ExecuteRecipeRoundProduct()
    {
        // The two automatic-run equation settings travel as JSON, while the ingredient pricelist
        // data is passed through as an object.
        var arg = new FunctionArgument()
            .WithJsonObject(new RecipeRoundProductsArg(
                _automaticRunEvaluationEquation,
                _automaticRunFinancialEquation))
            .WithPassThroughObject(_ingredientPricelistData);

        await ExecuteSharedFunction(SharedFunction.RecipeRoundProducts, SharedState.Entity, arg);
    }

    /// <summary>
    /// Each button group is added only when its post-processing function flag is set, so the
    /// collection can come back empty.
    /// </summary>
    private NorrorelMenuItemCollection CreateButtonBar()
    {
        var buttonBar = new NorrorelMenuItemCollection();

        // The equation dropdown needs both the UseEquations feature and the calculate function;
        // its two entries are bound to F2 and F3.
        if (Permissions.HasFeature(BestmixFeature.UseEquations) && HasFunctionPostProcessingCalculate)
        {
            buttonBar.Add(new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation, null, () => true)
            {
                Type = NorrorelMenuButton.ButtonType.DropdownButton
            }.Add(new NorrorelMenuButton(
                    BestmixToken.Button_Calculate_EvaluationEquation,
                    BestmixImage.Equation,
                    CommandBuilder.CreateAsync(ExecuteEvaluationEquation, null, Key.F2),
                    () => true))
                .Add(new NorrorelMenuButton(
                    BestmixToken.Button_Calculate_FinancialEquation,
                    BestmixImage.Equation,
                    CommandBuilder.CreateAsync(ExecuteFinancialEquation, null, Key.F3),
                    () => true)));
        }

        if (HasFunctionPostProcessingAdjustToBatch)
        {
            // The dropdown parent has a null command and only groups its two entries;
            // DynamicIsVisible reads SelectedProduct each time, so it hides for products that are
            // not the main product.
            buttonBar.Add(new NorrorelMenuButton(BestmixToken.Button_AdjustToBatch, BestmixImage.AdjustToBatch, null, () => true)
            {
                Type = NorrorelMenuButton.ButtonType.DropdownButton,
                DynamicIsVisible = () => SelectedProduct.IsMainProduct
            }.Add(new NorrorelMenuButton(
                    BestmixToken.Button_AdjustToBatch_AllMaterials,
                    BestmixImage.AdjustToBatch,
                    CommandBuilder.CreateAsync(() => AdjustToBatch(true)),
                    () => true))
                .Add(new NorrorelMenuButton(
                    BestmixToken.Button_AdjustToBatch_SelectedMaterials,
                    BestmixImage.AdjustToBatch,
                    CommandBuilder.CreateAsync(() => AdjustToBatch(false)),
                    () => true)));
        }

        if (HasFunctionPostProcessingRoundAgain)
        {
            // Shown only for the main product; it sets the product to need rounding and then
            // rounds it again.
            buttonBar.Add(new NorrorelMenuButton(
                BestmixToken.Button_RoundAgain,
                BestmixImage.Round,
                CommandBuilder.CreateAsync(RoundProductAgain),
                () => true)
            {
                DynamicIsVisible = () => SelectedProduct.IsMainProduct
            });
        }

        return buttonBar;
    }

    private async Task ExecuteEvaluationEquation()
    {
        // The equation key name becomes the single entry of the string list sent to the function.
        await ExecuteEquations("EvaluationEquationId");
        RefreshExtraInformationOnTop();
    }

    private async Task ExecuteFinancialEquation()
    {
        await ExecuteEquations("FinancialEquationId");
        RefreshExtraInformationOnTop();
    }

    /// <summary>
    /// Returns null without calling anything when no product is selected, the array is null, every
    /// entry is null, or the UseEquations feature is missing. For example, ("FinancialEquationId")
    /// sends a one-item list together with the product's domain key.
    /// </summary>
    private async Task<FunctionResponse?> ExecuteEquations(params string[] equations)
    {
        FunctionResponse? response = null;

        if (SelectedProduct?.IsSelected == true && equations is not null)
        {
            if (equations.Any(x => x is not null) && Permissions.HasFeature(BestmixFeature.UseEquations))
            {
                response = await ExecuteSharedFunction(
                    SharedFunction.RecipeProductExecuteEquation,
                    SharedState.Entity,
                    new FunctionArgument()
                        .WithStringList(equations)
                        .WithDomainKey(SelectedProduct.DomainKey));

                // Refresh product composition view
                if (ProductCompositionViewModel is not null && SelectedProduct?.IsSelected == true)
                {
                    // IsSelected is checked again after the await because the selection may have
                    // changed while the function ran; the analysis is rebound before the nutrient
                    // selection is reapplied.
                    ProductCompositionViewModel.RebindAnalysis();
                    await ProductCompositionViewModel.ApplyNutrientSelection();
                }
            }
        }

        return response;
    }

    private async Task AdjustToBatch(bool adjustAllMaterials)
    {
        // True takes every material in the product's composition; false takes only the rows
        // selected in the composition grid, which requires ProductCompositionViewModel to be set.
        IEnumerable<NorrorelTypedId> compositionMaterialIds = adjustAllMaterials
            ? SelectedProduct.Composition.Select(x => x.MaterialTypedId)
            : GetSelectedMaterialIds();

        // The indexer throws if no original batch weight was recorded for this product's typed id.
        double? originalVisualBatchWeight = _originalVisualBatchWeightByTypedId[SelectedProduct.GetTypedId()];

        var arg = new FormulaAdjustToBatchArg(
            _automaticRunEvaluationEquation,
            _automaticRunFinancialEquation,
            compositionMaterialIds,
            originalVisualBatchWeight,
            SelectedProduct.Id);

        await ExecuteSharedFunction(SharedFunction.ProductAdjustToBatch, SharedState.Entity, arg);
        RefreshExtraInformationOnTop();
        // Called only after the adjustment has finished, so the rounded state reflects the new
        // weights.
        HandleRoundedWeightChanged();
    }

    private IEnumerable<NorrorelTypedId> GetSelectedMaterialIds()
    {
        // The null-forgiving operator means this throws if the composition view model has not been
        // created.
        return ProductCompositionViewModel!.FormulaTotalCompositionControl.CompositionContext.SelectedItems
            .Select(x => x.MaterialTypedId);
    }

    private void HandleRoundedWeightChanged()
    {
        // Any product whose composition uses the selected product as a material is marked as not
        // rounded.
        SharedState.Entity.Products
            .Where(x => x.Composition.Any(y => y.MaterialTypedId == SelectedProduct.GetTypedId()))
            .ForEach(x => x.IsRounded = false);

        // Ensure we get a clean SelectedProduct instance and mark it for compliance re-checks
        Product selectedProduct = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
        _productIdsForComplianceCheck.Add(selectedProduct.Id);
        SelectedProduct.IsConsolidatedCompositionRecalculated = false;
    }

    /// <summary>
    /// Bepaalt de zichtbaarheid van de document tabs.
    /// </summary>
    private void SetLinksTabVisibility()
    {
        // Missing post-processing settings count as visible (?? true). A missing template tab
        // setting counts as hidden (?? false), so all four conditions must hold.
        var settings = GetConfigurationForSelectedProduct()?.Settings.PostProcessingTabSettings;

        var mainTabEnabled = settings?.IsTabVisible(TabKeys.FormulaTabKey.Links.Name) ?? true;
        IsLinksTabVisible = mainTabEnabled &&
                            SharedState.IsRecipePostProcessing &&
                            Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Links) &&
                            (ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(TabKeys.FormulaTabKey.Links.Name) ?? false);
    }

    /// <summary>
    /// Bepaalt de zichtbaarheid van de Declaration tab.
    /// Regels:
    /// - PostProcessingTabSettings bepaalt of Declaration tab enabled is.
    /// - Bij SingleView : IsDeclarationTabVisible = HasAccessCompendiumRules
    /// - ListView : IsDeclarationTabVisible = true indien compendium regels gebruikt worden en ProductMasterTemplate.ProductLabelAction gelijk is aan GenerateLabel
    /// </summary>
    private void SetDeclarationTabVisibility()
    {
        var formulaKey = GetConfigurationForSelectedProduct()?.Settings.PostProcessingTabSettings;
        // A missing configuration leaves the tab enabled. Only an explicit hidden setting returns
        // early.
        if (!(formulaKey?.IsTabVisible(TabKeys.FormulaTabKey.Declaration.Name) ?? true))
        {
            IsDeclarationTabVisible = false;
            return;
        }

        // single view mode
        if (CurrentView == EProductsView.SingleView.ToString())
        {
            // In single view the result depends only on compendium-rule access and ignores the
            // label action.
            IsDeclarationTabVisible = HasAccessCompendiumRules;
            return;
        }

        // list view mode
        var actionRow = SharedState.MainLevelActionRows
                            .FirstOrDefault(r => r.ProductMasterId == SelectedProduct.ProductMasterId) ??
                        SharedState.SubLevelActionRows.FirstOrDefault(r =>
                            r.ProductMasterId == SelectedProduct.ProductMasterId);
        // Main-level action rows are searched before sub-level ones. When no row matches the
        // product master, the comparison with null is false and the tab stays hidden.
        IsDeclarationTabVisible = _applicationSettings.UseCompendiumRules &&
                                  actionRow?.ProductLabelActionName ==
                                  ((NorrorelEnum)BestmixProductLabelAction.GenerateLabel).Name;
    }

    /// <summary>
    /// Limits the compendium rule rows to those whose ProductId equals the selected product's Id,
    /// and is rebuilt whenever this method runs.
    /// </summary>
    private void SetProductCompendiumRulesFilter()
        => ProductCompendiumRulesFilter =
            new NorrorelFilter<ProductMasterCompendiumRuleRow>(x => x.ProductId, NorrorelFilterOperator.Equal,
                SelectedProduct.Id);

    /// <summary>
    /// The old validator is unsubscribed even when product is null, but it then stays in the field.
    /// A non-null product requires a non-null template, and it is validated straight away after
    /// subscribing.
    /// </summary>
    private async Task RefreshValidator(Product? product, ProductMasterTemplate? template)
    {
        // Unsubscribe previous validator first
        _validatorForSelectedProduct?.Unsubscribe();

        if (product is not null)
        {
            var validator = new ProductValidator(this, template!, _wds.DataLanguageId);
            validator.AddRule(x => x.Version, VersionRule);
            validator.Subscribe(product);
            _validatorForSelectedProduct = validator;

            await _validatorForSelectedProduct.Validate(product);
        }
    }

    /// <summary>
    /// Returns an error token when the product's code, site and customer already have the same
    /// version in _productVersions; null means the rule passes. Example: if the key (code, site 1,
    /// customer 2) maps to versions {1, 2} and the product has version 2, the error is returned.
    /// </summary>
    private TokenWithParameters? VersionRule(Product product)
    {
        if (_productVersions.Count > 0)
        {
            FormulaProductVersionsKey formulaVersionKey = new(
                product.Code,
                product.SiteId,
                product.CustomerId);
            var validatedProductVersions = _productVersions.TryGetValue(formulaVersionKey, out var versions);
            if (validatedProductVersions && versions!.Contains(product.Version))
            {
                return new TokenWithParameters(BestmixToken.ErrMsg_ProductVersionAlreadyExists);
            }
        }

        return null;
    }

    /// <summary>
    /// Evaluate runs only when moving to the next page; in any other direction the &amp;&amp;
    /// short-circuits and false is returned without validating.
    /// </summary>
    public override async Task<bool> EvaluatePage()
        => _pageDirection == WizardExPageDirection.Next && await Evaluate();
}
