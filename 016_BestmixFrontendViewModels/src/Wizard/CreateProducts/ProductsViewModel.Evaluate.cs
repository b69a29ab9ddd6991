/*
 * Validates the Create Products wizard page and then runs the follow-up work that depends on a
 * valid selection, returning whether the wizard may move on. It checks the base page, then
 * selections, batch weights, shared mandatory fields and per-product validation. Only while the
 * result stays true does it go on to recipe rounding, GHS classification, label creation,
 * compliance checks and compendium rule checks. Each stage reads or replaces data in SharedState,
 * so the order matters. The final price-list check runs whatever the earlier outcome was.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Autofac;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Dtos.Recipes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using SearchOption = System.IO.SearchOption;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel : WizardExPageViewModelBase,
                                         IFormulaCompositionViewModelConductor<Product>,
                                         ICanHaveMultipleViews,
                                         IHasFieldErrors
{
    private async Task<bool> Evaluate()
    {
        var canContinue = await EvaluatePage().ConfigureAwait(false);
        // && binds tighter than ||, so this leaves early when the products are not initialized
        // while the grid is shown, or when the base page check failed. Errors are not cleared on
        // this path.
        if (!_productsInitialized && ShowProductsGrid || !canContinue)
        {
            return false;
        }

        // The floater-material problem is found by comparing each product's Error text with the
        // translated token value. It is read before the page errors are cleared so it can be
        // raised again below. A null product list counts as no problem.
        var floaterMaterialIsTurnedOn = SharedState.Entity.Products?.Any(x => x.Error == BestmixToken.ErrMsg_CreateProductsNoFloaterMaterial.TokenTranslatedValue) ?? false;

        Errors.Clear();
        FieldErrors.Clear();

        // canContinue is reset here. It only becomes true if at least one product is selected, and
        // a null list gives false.
        canContinue = SharedState.Entity.Products?.Any(x => x.IsSelected) ?? false;

        // Called before the selection outcome is known, so the overview validity is refreshed even
        // when nothing is selected.
        OverviewContext?.CalculateValidity(true);

        if (!canContinue)
        {
            Errors.Add(BestmixToken.ErrMsg_CreateProductsNoneSelected);
        }
        else
        {
            // Only selected products need a batch weight. Reaching this branch means Products is
            // non-null and has a selection.
            var batchWeightAreValid = SharedState.Entity.Products
                                                 .Where(x => x.IsSelected)
                                                 .All(x => x.VisualBatchWeight.HasValue);
            if (!batchWeightAreValid)
            {
                Errors.Add(BestmixToken.ErrMsg_CreateProductsNoBatchWeight);
            }

            if (floaterMaterialIsTurnedOn)
            {
                Errors.Add(BestmixToken.ErrMsg_CreateProductsNoFloaterMaterial);
            }

            // Field errors named here are left out of the per-product check, because the page
            // reports them through its own shared-field check. LinkedTagCodes is always excluded.
            var overviewFieldNamesToExclude = new HashSet<string> { "LinkedTagCodes" };
            var atLeastOneRequiredFieldIsMissing = false;
            // When settings apply to all products, the validity dates and version information are
            // checked once on the shared state. Their per-product field errors are excluded below,
            // so they are not counted twice.
            if (SharedState.PostProcessingApplySettingsForAllProducts())
            {
                if (ValidFromMandatory)
                {
                    atLeastOneRequiredFieldIsMissing = atLeastOneRequiredFieldIsMissing ||
                                                       !SharedState.ValidFromLocal.HasValue;
                }

                if (ValidTillMandatory)
                {
                    atLeastOneRequiredFieldIsMissing = atLeastOneRequiredFieldIsMissing ||
                                                       !SharedState.ValidTillLocal.HasValue;
                }

                if (VersionInfoMandatory)
                {
                    // Only a null Text counts as missing, so an empty string passes this check.
                    atLeastOneRequiredFieldIsMissing = atLeastOneRequiredFieldIsMissing ||
                                                       SharedState.VersionInformation?.Text == null;
                }

                overviewFieldNamesToExclude.UnionWith(new[] { "ValidFrom", "ValidTill", "VersionInformation" });
            }

            if (TagsMandatory)
            {
                atLeastOneRequiredFieldIsMissing =
                    atLeastOneRequiredFieldIsMissing || SharedState.SharedProductTags.LinkedTagCodes.Count == 0;
            }

            if (atLeastOneRequiredFieldIsMissing)
            {
                Errors.Add(BestmixToken.ErrMsg_CreateProductsMissingRequiredField);
            }

            // Missing tags, missing shared settings or a floater material error block the page even
            // if every product then validates cleanly. The loop below can only turn canContinue to false.
            canContinue = batchWeightAreValid && !atLeastOneRequiredFieldIsMissing && !floaterMaterialIsTurnedOn;

            HasGeneralErrors = false;
            // Parameter-settings errors reflect only the batch-weight check; HasGeneralErrors is
            // set later by version errors.
            HasParametersSettingsErrors = !batchWeightAreValid;

            // The loop covers every product, selected or not. Every path through the error branch
            // ends in break, so only the first product with remaining field errors is examined and
            // reported.
            foreach (var product in SharedState.Entity.Products)
            {
                var productMaster = _productMasterTemplateById.GetValueForKey(product.TemplateId);

                // A new validator is built per product with its template's product master. The
                // extra Version rule lets duplicate-version errors surface as Field_Version
                // errors.
                var validator = new ProductValidator(this, productMaster, _wds.DataLanguageId, false);

                validator.AddRule(x => x.Version, VersionRule);
                await validator.Validate(product).ConfigureAwait(false);

                var errorList = product.FieldErrors
                                       .Where(e => !overviewFieldNamesToExclude.Contains(e.FieldName))
                                       .ToList();

                if (errorList.Any())
                {
                    canContinue = false;
                    // A version error sets the general-error flag and adds the duplicate-version
                    // message once, even across repeated Evaluate calls.
                    if (errorList.Any(x => x.FieldToken == NorrorelTranslateToken.Field_Version.Name))
                    {
                        HasGeneralErrors = true;
                        if (!Errors.Contains(BestmixToken.ErrMsg_ProductVersionAlreadyExists))
                        {
                            Errors.Add(BestmixToken.ErrMsg_ProductVersionAlreadyExists);
                        }
                    }

                    // With invalid batch weights the page already shows an error, so the
                    // required-field message is not added.
                    if (!batchWeightAreValid)
                    {
                        break;
                    }

                    // The shared required-field message is added only when the product errors
                    // include a RequiredValue error; other error kinds just stop the page.
                    var containsRequiredValue = errorList.Any(x => x.Error.Token == NorrorelTranslateToken.RequiredValue.Name);
                    if (!containsRequiredValue)
                    {
                        break;
                    }

                    if (!Errors.Contains(BestmixToken.ErrMsg_CreateProductsMissingRequiredField))
                    {
                        Errors.Add(BestmixToken.ErrMsg_CreateProductsMissingRequiredField);
                    }

                    break;
                }
            }
        }

        if (canContinue && ProductCompositionViewModel is not null)
        {
            // One rounding call covers the whole set, made only when some selected product is not
            // yet rounded and a composition view model exists.
            if (SharedState.Entity.Products.Any(x => x.IsSelected && !x.IsRounded))
            {
                await ExecuteRecipeRoundProduct().ConfigureAwait(false);
            }
        }

        if (canContinue && !_recipeIdsToClassify.IsNullOrEmpty() &&
            Permissions.HasFeature(BestmixFeature.GHS))
        {
            // products is a deferred query. It is enumerated again by the loop below, and RecipeId
            // is assumed non-null for each product in it.
            var products = SharedState.Entity.Products.Where(x => _recipeIdsToClassify.Contains(x.RecipeId!.Value));
            var productIdList = products.Where(x => x.ProductMaster.PerformGhsClassification)
                                         .Select(x => x.Id)
                                         .ToHashSet();

            // Consolidation is limited to products whose master requires GHS classification, and
            // its result replaces canContinue.
            canContinue = await ConsolidateProducts(canContinue, productIdList).ConfigureAwait(false);

            if (canContinue)
            {
                foreach (var product in products)
                {
                    // Recipes whose master needs no classification are dropped from the pending
                    // set right away. Failed classifications stay in it, so the next Evaluate
                    // retries them.
                    if (!product.ProductMaster.PerformGhsClassification)
                    {
                        _recipeIdsToClassify.Remove((int)product.RecipeId!);
                        continue;
                    }

                    var successful = await PerformProductClassification(product).ConfigureAwait(false);
                    if (successful)
                    {
                        _recipeIdsToClassify.Remove((int)product.RecipeId!);
                    }
                }

                // Any collected GHS errors block the page. The log dialog opens only while this
                // page is active, and the list is cleared so the next run starts empty.
                if (_ghsErrors.Any())
                {
                    Errors.Add(BestmixToken.ErrMsg_CreateProductsClassificationNotPossible);
                    if (IsActive)
                    {
                        ClassificationErrorFrontendLogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, "ClassifyProductErrors", _ghsErrors, SharedBusinessServices);
                    }

                    _ghsErrors.Clear();
                    canContinue = false;
                }
            }
        }

        if (canContinue)
        {
            if (SharedState.HasLabelStep && !SharedState.LabelProductMasterInfos.IsNullOrEmpty())
            {
                // The request carries the label product-master infos, the current products, the
                // entity id and the optional formula dimension id.
                var arg = new CreateLabelsArg(SharedState.LabelProductMasterInfos.ToList(),
                    SharedState.Entity.Products.ToList(),
                    SharedState.Entity.Id,
                    SharedState.Entity.FormulaDimension?.DimensionId);
                var functionResult = await ExecuteFunction(ApiFunction.CreateLabels,
                    new Label(),
                    arg).ConfigureAwait(false);

                if (functionResult.Success)
                {
                    SharedState.Labels.Clear();
                    var result = functionResult.Result.Json.FromJson<CreateLabelsResult>()!;

                    SharedState.Labels.AddRange(result.Labels);
                    // The selection handler is detached while the product list is replaced by the
                    // server result and re-attached afterwards, so it is not attached during the
                    // swap.
                    if (ProductsGridContext != null)
                    {
                        ProductsGridContext.SelectedItemChanged = null;
                    }

                    SharedState.Entity.Products = result.Products;

                    if (ProductsGridContext != null)
                    {
                        ProductsGridContext.SelectedItemChanged = SelectedProductChanged;
                    }

                    // Each label takes the version of the product built from its product master.
                    // SingleOrDefault throws if two products share that master, and the version is
                    // null when none matches.
                    foreach (var label in SharedState.Labels)
                    {
                        label.TentativeProductVersion = SharedState.Entity.Products
                                                                   .SingleOrDefault(x => x.ProductMasterId == label.ProductMasterId)
                                                                  ?.Version;
                    }

                    var productMasterIds = SharedState.LabelProductMasterInfos.Select(x => x.Id);
                    // Consolidation here covers only products whose master has a label
                    // configuration.
                    var productIdList = SharedState.Entity.Products
                                                   .Where(x => productMasterIds.Contains(x.ProductMasterId))
                                                   .Select(x => x.Id)
                                                   .ToHashSet();

                    canContinue = await ConsolidateProducts(canContinue, productIdList).ConfigureAwait(false);

                    // Clears the preview page's selection, since the labels it may have pointed to
                    // were replaced.
                    Wizard.GetPage<ProductLabelPreviewViewModel>().SelectedLabel = null;
                }
                else
                {
                    // On failure the reason is shown as a translated error, the label actions are
                    // cleared and the wizard jumps back to the Actions page.
                    Errors.Add((NorrorelTranslateToken)functionResult.ReasonFailure);
                    canContinue = false;

                    await ClearGenerateLabelActions().ConfigureAwait(false);
                    Wizard.CurrentPage = Wizard.GetPage<ActionsViewModel>();
                }
            }

            if (SharedState.HasReportSteps)
            {
                // Flags the report configuration as changed so the report steps see that the
                // products may differ.
                SharedState.IsReportConfigurationChanged = true;
            }
        }

        if (canContinue && !_productIdsForComplianceCheck.IsNullOrEmpty())
        {
            // Runs only when products are queued for a compliance check, and its result replaces
            // canContinue.
            canContinue = await ExecuteComplianceCheck(_activeComplianceFrameworks, canContinue).ConfigureAwait(false);
        }

        if (canContinue && HasAccessCompendiumRules)
        {
            HasDeclarationErrors = false;
            HasSelectedProductDeclarationErrors = false;

            var rulesGroupedByProduct = ProductCompendiumRuleRows
                                       .GroupBy(r => r.ProductId)
                                       .ToList();

            var allFromProductMaster = ProductCompendiumRuleRows.All(r => r.FromProductMaster);

            // Rows are rebuilt when any row did not come from a product master, when the number of
            // product groups differs from the product count, or when some product has no rule in
            // use. For example, 3 products with rows for only 2 trigger a rebuild.
            if (!allFromProductMaster ||
                ProductCompendiumRuleRows.GroupBy(r => r.ProductId).Count() !=
                SharedState.Entity.Products.Count ||
                rulesGroupedByProduct.Any(g => g.All(r => !r.Use)))
            {
                var productMasterIdsWithoutUsedRules = rulesGroupedByProduct
                                                      .Where(g => g.All(r => !r.Use))
                                                      .Select(g => g.Key!.Value)
                                                      .ToHashSet();

                // Used rules are remembered by DomainKeyByProduct before the rebuild and reapplied
                // afterwards, so the user's choices survive when rows are regenerated.
                var usedRules = ProductCompendiumRuleRows.Where(r => r.Use)
                                                         .Select(r => r.DomainKeyByProduct)
                                                         .ToHashSet();

                canContinue = await EnsureCompendiumRuleRows(
                        _compendiumRulesWithConditions,
                        _productMasterById,
                        canContinue,
                        false,
                        productMasterIdsWithoutUsedRules)
                   .ConfigureAwait(false);

                // Rebuilt rows not in the remembered set end up unused, including any that the
                // rebuild turned on.
                ProductCompendiumRuleRows
                   .ForEach(r => r.Use = usedRules.Contains(r.DomainKeyByProduct));

                rulesGroupedByProduct = ProductCompendiumRuleRows
                                       .GroupBy(r => r.ProductId)
                                       .ToList();
            }

            // rulesGroupedByProduct is regrouped from the current rows after a rebuild. Only the
            // first product with no rule in use is reported.
            foreach (var productRules in rulesGroupedByProduct)
            {
                if (productRules.Any() && !productRules.Any(r => r.Use))
                {
                    canContinue = false;
                    Errors.Add(BestmixToken.ErrMsg_CreateProductsMissingCompendiumRule);
                    HasDeclarationErrors = true;
                    // The selected-product flag is set only when the first product without a used
                    // rule is the one currently selected.
                    HasSelectedProductDeclarationErrors = SelectedProduct?.Id == productRules.Key;
                    break;
                }
            }

            if (canContinue)
            {
                // Each product receives the ids of its rules in use, and the same rows are stored
                // for saving. This happens only when nothing blocked the page.
                foreach (var product in SharedState.Entity.Products)
                {
                    var compendiumRuleIds = ProductCompendiumRuleRows
                                           .Where(r => r.Use && r.ProductId == product.Id)
                                           .Select(r => r.CompendiumRuleId)
                                           .ToList();

                    product.UsedCompendiumRuleIds = compendiumRuleIds;
                }

                SharedState.UsedCompendiumRulesToSave = ProductCompendiumRuleRows.Where(r => r.Use).ToList();
            }
        }

        // The price list counts as deleted when no id is set (0), when no lists are loaded, or
        // when the stored id is not among them.
        var hasRecipePriceListBeenDeleted =
            SharedState.RecipePriceListId == 0 ||
            RecipePriceLists is null ||
            !RecipePriceLists.Any(x => x.Id == SharedState.RecipePriceListId);
       
        // This check runs even after earlier failures. When product prices are to be saved without
        // a valid list, it adds the page error and a RequiredValue field error on the
        // post-processing price list.
        if (SharedState.SaveProductPriceProductMasterIds.Any() && hasRecipePriceListBeenDeleted && _productsInitialized)
        {
            Errors.Add(BestmixToken.ErrMsg_NoRecipePriceListSelected);
            FieldErrors.AddError(this, 
              nameof(PostProcessingRecipePricelist), 
              NorrorelTranslateToken.RequiredValue);

            canContinue = false;
        }

        return canContinue;
    }
}
