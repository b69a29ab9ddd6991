/*
 * Handles four jobs for the selected product in the product-creation wizard: picking its start tab
 * and which base tabs show, classifying it from its consolidated composition, checking compliance,
 * and merging mandatory-field flags from product master templates. Classification and compliance
 * both rely on the consolidated composition. Classification throws if it was not recalculated.
 * Compliance first gathers the products whose frameworks filter on consolidated values and
 * consolidates those before checking. Results land in SharedState, in _ghsErrors and in the
 * wizard's page list, where the compliance and label pages are added or removed.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Ingredients;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel :
    WizardExPageViewModelBase, 
    IFormulaCompositionViewModelConductor<Product>,
    ICanHaveMultipleViews,
    IHasFieldErrors
{
    #region Methods

    /// <summary>
    /// Selects the fallback tab of the selected product (nothing stores a tab index for products).
    /// </summary>
    private async Task ActivateDefaultProductTab()
    {
        // The tab index is only assigned after a 200 ms delay, so an awaiting caller sees the new
        // index only once the delay has passed.
        await Task.Delay(200);

        SelectedProductSelectedTabIndex = GetFallbackTabIndex();
    }

    private int GetFallbackTabIndex()
    {
        // Returns index 2 when the composition tab is shown, otherwise 0. For example, if
        // configuration hides the composition tab, the product opens on index 0.
        if (IsCompositionTabVisible)
        {
            return 2;
        }

        return 0;
    }

    private void SetBaseTabsVisibility()
    {
        var definition = GetConfigurationForSelectedProduct()?.Settings.PostProcessingTabSettings;
        
        // Each flag falls back to true when there is no configuration or no tab settings, so a
        // product without configuration shows all three base tabs.
        IsGeneralTabVisible = definition?.IsTabVisible(FormulaTabKey.General.Name) ?? true;
        IsParametersTabVisible = definition?.IsTabVisible(FormulaTabKey.Parameters.Name) ?? true;
        IsCompositionTabVisible = definition?.IsTabVisible(FormulaTabKey.Composition.Name) ?? true;
    }

    private async Task ClearGenerateLabelActions()
    {
        // Union merges main-level and sub-level rows and drops duplicates under default equality,
        // so a row in both lists is reset only once.
        var rows = SharedState.MainLevelActionRows.Union(SharedState.SubLevelActionRows)
            .Where(x => x.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name);

        foreach (var row in rows)
        {
            row.ProductLabelAction = BestmixProductLabelAction.NoAction;
        }

        // The label preview page is removed and HasLabelStep is cleared only after every
        // GenerateLabel row has been set to NoAction, so no row still asks for a label once the
        // step is gone.
        await Wizard.UnregisterPage<ProductLabelPreviewViewModel>();
        SharedState.HasLabelStep = false;
    }

    public override Task<bool> OnLeave(WizardExPageDirection direction)
    {
        // Keeps the direction of the last leave before the base handling runs.
        _pageDirection = direction;
        return base.OnLeave(direction);
    }

    public override Task Cleanup()
    {
        // The validator may never have been created, hence the null-conditional dispose.
        _validatorForSelectedProduct?.Dispose();
        return base.Cleanup();
    }

    private async Task<bool> PerformProductClassification(Product product)
    {
        // Precondition: the consolidated composition must already be recalculated, or
        // classification throws instead of returning false.
        if (!product.IsConsolidatedCompositionRecalculated)
        {
            throw new Exception("The consolidated composition wasn't calculated. Product classification calculation not possible.");
        }

        // Only values with a positive visual percentage are sent. A null percentage fails the > 0
        // test, so the ! on Value never sees null.
        var formulaValues = product.ConsolidatedComposition.Values
            .Where(x => x.VisualAmountPercentage > 0)
            .Select(x => new ClassifyFormulaArg.CompositionValue
            {
                IngredientId = x.IngredientId,
                IngredientCode = x.Ingredient.BaseCode,
                IngredientCustomerCode = x.Ingredient.HasCustomer ? x.Ingredient.Customer.Code : null,
                Percentage = x.VisualAmountPercentage!.Value
            });

        var arg = new ClassifyFormulaArg(product, formulaValues, new ApplicationSettings(ClientContext));

        var classifyFormulaResult = await _formulaClassifier.Classify(arg);
        

        // When the classifier reports errors, the recipe key and errors are recorded in _ghsErrors
        // and nothing is mapped onto the product.
        if (classifyFormulaResult.ClassifyErrors.GetErrors().Any())
        {
            var recipeKeyData = product.Recipe;
            var entityKeyData = new EntityCreationLoggingKeyData(recipeKeyData.Code, recipeKeyData.Version, recipeKeyData.SiteId, recipeKeyData.CustomerId);
            var dto = new DomainKeyWithClassifyErrors(entityKeyData, classifyFormulaResult.ClassifyErrors);
            _ghsErrors.Add(dto);

            return false;
        }
        
        ClassificationHelper.MapClassifyFormulaResultToProduct(classifyFormulaResult, product);

        if (classifyFormulaResult.ClassifyErrors.ExessWarnings != null)
        {
            // Warnings do not block classification. They are written to a log file whose path is
            // built from the current local time.
            File.WriteAllLines(LogFileHelper.GetLogFilePath("ClassifyProductWarnings", NorrorelDateTime.UtcNow.ToLocalTime()), classifyFormulaResult.ClassifyErrors.ExessWarnings);
        }

        return true;
    }

    private async Task<bool> ExecuteComplianceCheck(List<ComplianceFramework> activeComplianceFrameworks,
        bool canContinue)
    {
        // The lazy query over _productIdsForComplianceCheck is enumerated only by the first loop.
        // The second loop uses the materialized tuple list, so removing ids there does not disturb
        // the iteration.
        var productsToCheck =
            SharedState.Entity.Products.Where(x => _productIdsForComplianceCheck.Contains(x.Id));

        var productsWithApplicableComplianceFrameworks =
            new List<Tuple<Product, List<ComplianceFramework>>>();

        var idsForTheConsolidatedComposition = new HashSet<int>();

        foreach (var product in productsToCheck)
        {
            var emptyValueAsEmpty = _applicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
            
            var applicableComplianceFrameworks =
                CompliancyHelper.GetApplicableComplianceFrameworks(product, activeComplianceFrameworks, emptyValueAsEmpty);
            
            productsWithApplicableComplianceFrameworks.Add(new Tuple<Product, List<ComplianceFramework>>(product,
                applicableComplianceFrameworks));

            foreach (var applicableComplianceFramework in applicableComplianceFrameworks)
            {
                // SettingsFilter must be a ComplianceFrameworkFilter, or the cast throws. A
                // product is marked for consolidation if any applicable framework filters on
                // consolidated composition values, and the HashSet keeps one id even when several
                // frameworks match.
                if (((Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework.ComplianceFrameworkFilter)applicableComplianceFramework.SettingsFilter).FilterGroup.Filters.Any(x =>
                        x.ConsolidatedCompositionValueFilter != null))
                {
                    idsForTheConsolidatedComposition.Add(product.Id);
                }
            }
        }

        // Consolidation must run before the compliance check so that consolidated-value filters
        // are evaluated against current data.
        canContinue = await ConsolidateProducts(canContinue, idsForTheConsolidatedComposition);

        var productComplianceRecords = new List<ProductComplianceRecord>();

        foreach (var (product, applicableComplianceFrameworks) in productsWithApplicableComplianceFrameworks)
        {
            var emptyValueAsEmpty = _applicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
            
            var productCompliance = CompliancyHelper.CheckProductCompliancy(product, applicableComplianceFrameworks, emptyValueAsEmpty);

            var relevantClauses = productCompliance.SelectMany(x => x.NonCompliantClauses);
            var relevantSettings = productCompliance.SelectMany(x => x.NonCompliantSettings);
            
            // A fully compliant product is dropped from the pending id set and adds no records.
            if (!relevantClauses.Any() && !relevantSettings.Any())
            {
                _productIdsForComplianceCheck.Remove(product.Id);
                continue;
            }

            productComplianceRecords.AddRange(productCompliance);
        }

        var clauses = productComplianceRecords.SelectMany(x => x.NonCompliantClauses);
        var rules = productComplianceRecords.SelectMany(x => x.NonCompliantSettings);

        if (clauses.Any() || rules.Any())
        {
            SharedState.ProductComplianceRecords = productComplianceRecords;

            if (!SharedState.HasComplianceStep)
            {
                // The compliance page goes after two pages, plus the site pages in multi-site
                // mode. For example, with 3 site pages it is inserted at index 5.
                // HasComplianceStep ensures it is registered once.
                var pageIndex = 2;

                pageIndex += SharedState.IsMultipleSitesPostProcessing
                    ? ((ISharedCreateProductsMultipleSites)SharedState).PageCount
                    : 0;

                var complianceCheck = new ComplianceCheckViewModel(SharedState);
                await Wizard.RegisterPage(complianceCheck, pageIndex);
                SharedState.HasComplianceStep = true;
            }
        }
        else if (SharedState.HasComplianceStep)
        {
            // If no violations remain, a compliance page added earlier is taken out again.
            await Wizard.UnregisterPage<ComplianceCheckViewModel>();
            SharedState.HasComplianceStep = false;
        }

        return canContinue;
    }

    private async Task<bool> ConsolidateProducts(bool canContinue, HashSet<int> productIdsWithConsolidatedCompositionClause)
    {
        // When a self-referencing loop was detected and the wizard is finishing fast,
        // consolidation is skipped and false is returned whatever canContinue was.
        if (SharedState.SelfReferencingLoopDetected && Wizard.IsFinishingFast)
        {
            return false;
        }

        canContinue = await CreateProductsViewModelHelper.ConsolidateProducts(SharedState, this, canContinue,
            productIdsWithConsolidatedCompositionClause);

        return canContinue;
    }

    Task OnTagEdited(IEnumerable x)
    {
        // Passes the edited tags to the shared helper together with all shared tags and the linked
        // tags.
        return SharedProductTagsViewModelHelper.OnTagEdited(x, SharedState.SharedProductTags.AllTags,
            SharedState.SharedProductTags.LinkedTags);
    }

    private void SetMandatoryFlag(ProductMasterTemplate pmTemplate)
    {
        // Each flag is OR-accumulated, so once a template marks a field user-mandatory it stays
        // true for later templates. A missing setting or a null IsUserMandatory compares unequal
        // to true and leaves the flag unchanged.
        VersionInfoMandatory = VersionInfoMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings
            .FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.VersionInformation.Name)?.IsUserMandatory ==
                               true;

        ValidFromMandatory = ValidFromMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings
            .FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.ValidFrom.Name)?.IsUserMandatory == true;

        ValidTillMandatory = ValidTillMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings
            .FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.ValidTill.Name)?.IsUserMandatory == true;

        TagsMandatory = TagsMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings
            .FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.Tags.Name)?.IsUserMandatory == true;
    }

    /// <summary>
    /// Matches action rows of the selected product's product master, sub-products included.
    /// </summary>
    private bool LabelFilterPredicate(PostProcessingActionRow x) =>
        x.ProductMasterId == SelectedProduct.ProductMasterId;

    /// <summary>
    /// Same match as above, but sub-product rows are left out.
    /// </summary>
    private bool MainLevelLabelFilterPredicate(PostProcessingActionRow x) =>
        x.ProductMasterId == SelectedProduct.ProductMasterId && !x.IsSubProduct;

    private string _currentView;
    public string CurrentView
    {
        get => _currentView;
        set
        {
            // Ordinal comparison means only a real change of the view name raises PropertyChanged.
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
            {
                return;
            }

            _currentView = value;

            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// The explicit interface implementation exposes the Views dictionary through
    /// ICanHaveMultipleViews.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    private async Task OnSelectedArticleChanged(ListArticle o)
    {
        // Reads o.Id directly, so this handler needs a non-null article.
        await SetForeignKeyForArticle(o.Id);
    }

    private async Task OnSelectedStatusChanged(ListStatus s)
    {
        // A null status passes a null id through to SetForeignKeyForStatus instead of throwing.
        await SetForeignKeyForStatus(s?.Id);
    }
        
    #endregion Methods
}
