/*
 * Decides whether the create-products wizard page may move on. It chains the base page check, the
 * selection, batch weight and post-processing field checks, per-product validation, rounding, GHS
 * classification, label creation, a compliance check, compendium rules and a price list check into
 * one boolean. Most steps after the validation block run only while canContinue is still true, so
 * the first failure skips them, but the price list check at the end always runs. The method
 * refills Errors, FieldErrors and the view's error flags. It also changes SharedState: it replaces
 * the products and labels after label creation and shrinks _recipeIdsToClassify as products get
 * classified.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : WizardExPageViewModelBase,
    IFormulaCompositionViewModelConductor<Bestmix.Domain.DomainObjects.Formulas.Product>,
    ICanHaveMultipleViews,
    IHasFieldErrors
    {
        private async Task<bool> Evaluate()
        {
            // The base page check runs first, and a failure returns before Errors and FieldErrors
            // are cleared, so the base messages stay visible.
            var canContinue = await base.EvaluatePage();

            if (!canContinue)
            {
                return false;
            }

            // This flag is read from the products' own error token names before Errors is cleared,
            // and it is false when Products is null.
            var batchIsNotNullValues = SharedState.Entity.Products?.Any(x => x.ErrorTokenName == Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_CreateProductsNoFloaterMaterial.TokenName) ?? false;

            Errors.Clear();
            FieldErrors.Clear();
            // canContinue is reused here and means only "at least one product is selected" until
            // the validation block replaces it.
            canContinue = SharedState.Entity.Products?.Any(x => x.IsSelected) ?? false;
            OverviewContext?.CalculateValidity(true);

            if (!canContinue)
            {
                Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_CreateProductsNoneSelected);
            }
            else
            {
                // Products cannot be null here because the Any check above returned true. Only
                // selected products need a batch weight.
                var batchWeightAreValid = SharedState.Entity.Products.Where(x => x.IsSelected).All(x => x.VisualBatchWeight != null);

                if (!batchWeightAreValid)
                {
                    Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_CreateProductsNoBatchWeight);
                }

                if (batchIsNotNullValues)
                {
                    Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_CreateProductsNoFloaterMaterial);
                }

                // Field errors with these names are ignored by the per-product filter below. The
                // tag codes are always ignored because tags are checked once on the shared state
                // further down.
                var overviewFieldNamesToExclude = new HashSet<string>
                {
                    nameof(SharedState.SharedProductTags.LinkedTagCodes)
                };

                bool postProcessingSettingsMissing = false;

                // When the settings apply to all products, valid-from, valid-till and version info
                // are checked once on the shared state. The matching per-product field errors are
                // then excluded so they are not reported twice.
                if (SharedState.PostProcessingApplySettingsForAllProducts())
                {
                    if (ValidFromMandatory)
                    {
                        postProcessingSettingsMissing = postProcessingSettingsMissing || SharedState.ValidFromLocal is null;
                    }

                    if (ValidTillMandatory)
                    {
                        postProcessingSettingsMissing = postProcessingSettingsMissing || SharedState.ValidTillLocal is null;
                    }

                    if (VersionInfoMandatory)
                    {
                        postProcessingSettingsMissing = postProcessingSettingsMissing || SharedState.VersionInformation?.Text is null;
                    }

                    overviewFieldNamesToExclude.UnionWith(new[]
                    {
                        nameof(Product.ValidFrom),
                        nameof(Product.ValidTill),
                        nameof(SharedState.VersionInformation),
                    });
                }

                // The tag check runs whether or not the apply-to-all setting is on, and an empty
                // LinkedTagCodes collection counts as missing.
                if (TagsMandatory)
                {
                    postProcessingSettingsMissing = postProcessingSettingsMissing || SharedState.SharedProductTags.LinkedTagCodes.Count == 0;
                }

                if (postProcessingSettingsMissing)
                {
                    Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_CreateProductsMissingRequiredField);
                }

                // This replaces the selection result. The page can only continue with valid batch
                // weights, no missing post-processing fields and no floater material error, and the
                // product loop may still set it to false.
                canContinue = batchWeightAreValid && !postProcessingSettingsMissing && !batchIsNotNullValues;
                // Both flags are reset on every evaluation. The parameters-settings flag only
                // mirrors the batch weight result.
                HasGeneralErrors = false;
                HasParametersSettingsErrors = !batchWeightAreValid;
                
                // Gather validation errors
                foreach (var product in SharedState.Entity.Products)
                {
                    // The loop covers every product, selected or not. Each product gets its own
                    // validator built from its template's master data, with VersionRule added on
                    // top.
                    var productMasterTemplate = await SharedState.GetProductMasterTemplateCache(product.TemplateId);
                    var validator = new ProductValidator(this, productMasterTemplate, _wds.DataLanguageId, false);
                    validator.AddRule(x => x.Version, VersionRule);

                    await validator.Validate(product);

                    // Only errors whose field names are not in the exclusion set count. Any
                    // remaining error blocks the page.
                    var productValidateErrors = product.FieldErrors.Where(e => !overviewFieldNamesToExclude.Contains(e.FieldName)).ToList();
                    if (productValidateErrors.Any())
                    {
                        canContinue = false;

                        // A version field error sets the general-errors flag and adds the "version
                        // already exists" message only once.
                        if (productValidateErrors.Any(x => x.FieldToken == NorrorelTranslateToken.Field_Version.Name))
                        {
                            HasGeneralErrors = true;
                            if (!Errors.Contains(BestmixToken.ErrMsg_ProductVersionAlreadyExists))
                            {
                                Errors.Add(BestmixToken.ErrMsg_ProductVersionAlreadyExists);
                            }
                        }

                        // With invalid batch weights the loop stops here, so the
                        // missing-required-field message is not added on top of the batch weight
                        // message.
                        if (!batchWeightAreValid)
                        {
                            break;
                        }

                        if (productValidateErrors.Any(x => x.Error.Token == NorrorelTranslateToken.RequiredValue.Name) && !Errors.Contains(BestmixToken.ErrMsg_CreateProductsMissingRequiredField))
                        {
                            Errors.Add(BestmixToken.ErrMsg_CreateProductsMissingRequiredField);
                        }

                        // The loop stops at the first product with errors, so later products are
                        // not validated in this call.
                        break;
                    }
                }
            }

            // Update masses if materials was changed
            if (canContinue && ProductCompositionViewModel != null)
            {
                // Rounding runs only if at least one selected product is not yet rounded, using
                // the automatic evaluation and financial equation settings.
                if (SharedState.Entity.Products.Any(x => x.IsSelected && !x.IsRounded))
                {
                    await ExecuteSharedFunction<RecipeBase>(
                        Bestmix.Domain.SharedFunctions.SharedFunction.ProductRoundProducts,
                        SharedState.Entity,
                        new Bestmix.Domain.FunctionArguments.Formulas.RecipeRoundProductsArg(_automaticRunEvaluationEquation, _automaticRunFinancialEquation));
                }
            }

            // Check ghs classification errors if the GHS feature is available
            if (
                    canContinue
                    && _recipeIdsToClassify.IsNullOrEmpty() == false
                    && Permissions.HasFeature(BestmixFeature.GHS))
            {
                // Products with products masters CLP setting switched on
                var products = SharedState.Entity.Products.Where(x => _recipeIdsToClassify.Contains(x.RecipeId.Value));

                // Despite the name, this set holds product Ids, limited to products whose product
                // master has GHS classification switched on.
                var recipeIds = products.Where(x => x.ProductMaster.PerformGhsClassification).Select(x => x.Id).ToHashSet();

                // If GHS Base settings are on products must be consolidated
                canContinue = await ConsolidateProducts(canContinue, recipeIds);

                if (canContinue)
                {
                    foreach (var product in products)
                    {
                        // A product whose master does not classify is dropped from the pending set
                        // without being classified.
                        if (!product.ProductMaster.PerformGhsClassification)
                        {
                            _recipeIdsToClassify.Remove(product.RecipeId.Value);
                            continue;
                        }

                        // An id stays in _recipeIdsToClassify when classification returns false,
                        // so that product is tried again on the next evaluation.
                        if (await PerformProductClassification(product))
                        {
                            _recipeIdsToClassify.Remove(product.RecipeId.Value);
                        }
                    }

                    // The collected GHS errors become a single page error. The log dialog opens
                    // only while the page is active. The list is cleared so the next evaluation
                    // starts empty.
                    if (_ghsErrors.Any())
                    {
                        Errors.Add(BestmixToken.ErrMsg_CreateProductsClassificationNotPossible);

                        if (IsActive)
                        {
                            Helpers.ClassificationErrorFrontendLogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, "ClassifyProductErrors", _ghsErrors, SharedBusinessServices);
                        }

                        _ghsErrors.Clear();
                        canContinue = false;
                    }
                }
            }

            if (canContinue)
            {
                if (SharedState.HasLabelStep)
                {
                    if (SharedState.LabelProductMasterInfos.IsNullOrEmpty() == false)
                    {
                        // Labels are created from the label product master infos and all products,
                        // not only the selected ones. A dimension id is passed only when the
                        // entity has a formula dimension.
                        var response = await ExecuteFunction(
                            ApiFunction.CreateLabels,
                            new Bestmix.Domain.DomainObjects.Label(),
                            new Bestmix.Domain.FunctionArguments.Labeling.CreateLabelsArg(
                                SharedState.LabelProductMasterInfos.ToList(),
                                SharedState.Entity.Products.ToList(),
                                SharedState.Entity.Id,
                                SharedState.Entity.FormulaDimension?.DimensionId));

                        if (response.Success)
                        {
                            SharedState.Labels.Clear();

                            // The result both holds the new labels and replaces the whole product
                            // list.
                            var resultData = response.Result.Json.FromJson<CreateLabelsResult>();

                            SharedState.Labels.AddRange(resultData.Labels);

                            if (ProductsGridContext != null)
                            {
                                // The grid's selection handler is detached before the product list
                                // is replaced and reattached afterwards, so it is not attached
                                // during the swap.
                                ProductsGridContext.SelectedItemChanged = null;
                            }

                            // Overwrite products with possible new products
                            SharedState.Entity.Products = resultData.Products;

                            if (ProductsGridContext != null)
                            {
                                ProductsGridContext.SelectedItemChanged = SelectedProductChanged;
                            }

                            // Before labelpreview we must set the TentativeProductVersion
                            foreach (var label in SharedState.Labels)
                            {
                                // SingleOrDefault throws if two products share a product master
                                // id. A label whose master has no product gets a null version.
                                label.TentativeProductVersion = SharedState.Entity.Products.SingleOrDefault(x => x.ProductMasterId == label.ProductMasterId)?.Version;
                            }

                            // Reset label to ensure that all configured products are preselected
                            Wizard.GetPage<ProductLabelPreviewViewModel>().SelectedLabel = null;
                        }
                        else
                        {
                            // When label creation fails, the failure reason becomes a page error,
                            // the generate-label actions are cleared and the wizard jumps back to
                            // the actions page.
                            Errors.Add((NorrorelTranslateToken)response.ReasonFailure);
                            canContinue = false;

                            await ClearGenerateLabelActions();
                            Wizard.CurrentPage = Wizard.GetPage<ActionsLegacyViewModel>();
                        }
                    }
                }

                if (SharedState.HasReportSteps)
                {
                    // This only marks the report configuration as changed for the later report
                    // steps.
                    SharedState.IsReportConfigurationChanged = true;
                }
            }

            // Execute compliance check
            if (canContinue && _productIdsForComplianceCheck.IsNullOrEmpty() == false)
            {
                // The compliance check runs only when product ids are waiting for it.
                canContinue = await ExecuteComplianceCheck(canContinue);
            }

            if (canContinue && HasAccessCompendiumRules)
            {
                HasDeclarationErrors = false;
                HasSelectedProductDeclarationErrors = false;

                // The rules are grouped by product so each product can be checked for at least one
                // used rule.
                var rulesGroupedByProduct = ProductCompendiumRules.GroupBy(r => r.ProductId).ToList();

                // The rules are reloaded when any rule did not come from a product master, when
                // the number of groups differs from the number of products (for example rules for
                // 2 of 3 products), or when some product has no used rule.
                if (!ProductCompendiumRules.All(r => r.FromProductMaster)
                    || rulesGroupedByProduct.Count != SharedState.Entity.Products.Count
                    || rulesGroupedByProduct.Any(g => g.All(r => !r.Use)))
                {
                    // Save used rules to restore them after reloading the rules
                    var usedRules = ProductCompendiumRules
                        .Where(r => r.Use)
                        .Select(r => r.DomainKeyByProduct)
                        .ToHashSet();

                    // Only products whose rules are all unused are queried again. The group key is
                    // assumed to have a value here.
                    var productRecipeIdsMissingRules = rulesGroupedByProduct
                        .Where(g => g.All(r => !r.Use))
                        .Select(g => g.Key!.Value)
                        .ToHashSet();

                    canContinue = await GetCompendiumRules(canContinue, refetchCompendiumRules: false, productsToReQuery: productRecipeIdsMissingRules);

                    // Restore used rules
                    ProductCompendiumRules.ForEach(r => r.Use = usedRules.Contains(r.DomainKeyByProduct));

                    // The groups are rebuilt because the reload may have changed the rule list.
                    rulesGroupedByProduct = ProductCompendiumRules.GroupBy(r => r.ProductId).ToList();
                }

                // This uses the groups rebuilt after a reload. The first product without a used
                // rule stops the page, and it flags the selected-product error only if that
                // product is the selected one.
                foreach (var g in rulesGroupedByProduct)
                {
                    if (g.Any() && !g.Any(r => r.Use))
                    {
                        canContinue = false;
                        Errors.Add(BestmixToken.ErrMsg_CreateProductsMissingCompendiumRule);
                        HasDeclarationErrors = true;
                        HasSelectedProductDeclarationErrors = SelectedProduct?.Id == g.Key; 

                        break;
                    }
                }

                if (canContinue)
                {
                    // Save used compendium rules in created prodcuts
                    foreach (var product in SharedState.Entity.Products)
                    {
                        // Each product stores the ids of its used rules. The full list of used
                        // rules also goes into SharedState to be saved.
                        var usedCompendiumRuleIds = ProductCompendiumRules.Where(r => r.Use && r.ProductId == product.Id).Select(r => r.CompendiumRuleId).ToList();
                        product.UsedCompendiumRuleIds = usedCompendiumRuleIds;
                    }

                    SharedState.UsedCompendiumRulesToSave = ProductCompendiumRules.Where(r => r.Use).ToList();
                }
            }

            // Despite its name, this is true when no usable price list is chosen. An id of 0 gives
            // true, and a nonzero id gives true unless RecipePriceLists contains it, which
            // includes the case where RecipePriceLists is null.
            var priceListExist = SharedState.RecipePriceListId != 0 ? RecipePriceLists?.Any(x => x.Id == SharedState.RecipePriceListId) != true : true;
            // This check runs even after earlier failures, once products are initialized and some
            // product masters save prices. It adds both a page error and a field error on the
            // price list property.
            if (SharedState.SaveProductPriceProductMasterIds.Any() && priceListExist && _productsInitialized)
            {
                Errors.Add(BestmixToken.ErrMsg_NoRecipePriceListSelected);
                FieldErrors.AddError(this, nameof(PostProcessingRecipePricelist), NorrorelTranslateToken.RequiredValue);
                canContinue = false;
            }

            return canContinue;
        }
    }
}
