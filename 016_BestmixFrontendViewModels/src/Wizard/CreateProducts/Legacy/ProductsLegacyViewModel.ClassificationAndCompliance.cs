/*
 * Classifies products and checks them against compliance frameworks before the products wizard
 * page moves on, and holds several small handlers for that page. Classification sends a product's
 * positive consolidated composition values to the formula classifier and maps the result back onto
 * the product, or records the errors in _ghsErrors. The compliance check finds the active
 * frameworks that apply to each product and consolidates only the products whose frameworks filter
 * on consolidated composition values. It then checks each product and adds or removes the
 * compliance wizard step to match. Other members track the current view and leave direction, reset
 * label actions, set mandatory-field flags and forward tag, article and status edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Caliburn.Micro;
using Newtonsoft.Json;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        /// <summary>
        /// Union merges main and sub-level rows, dropping rows that compare equal. Each row set to
        /// GenerateLabel goes back to NoAction, and only then is the label preview page
        /// unregistered and HasLabelStep cleared, so no row is left asking for a step that no
        /// longer exists.
        /// </summary>
        private async Task ClearGenerateLabelActions()
        {
            var allRows = SharedState.MainLevelActionRows.Union(SharedState.SubLevelActionRows);
            foreach (var postProcessingActionRow in allRows.Where(x => x.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name))
            {
                postProcessingActionRow.ProductLabelAction = BestmixProductLabelAction.NoAction;
            }

            await Wizard.UnregisterPage<ProductLabelPreviewViewModel>();
            SharedState.HasLabelStep = false;
        }

        /// <summary>
        /// The direction is stored before the base handler runs, so _pageDirection holds the latest
        /// leave direction however the base call completes.
        /// </summary>
        public override Task<bool> OnLeave(WizardExPageDirection direction)
        {
            _pageDirection = direction;
            return base.OnLeave(direction);
        }

        private string _currentView;
        public string CurrentView
        {
            get => _currentView;
            set
            {
                // Ordinal comparison makes an identical value, including null to null, return
                // without raising PropertyChanged.
                if (string.Equals(_currentView, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentView = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentView)));
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the base class Views dictionary through
        /// ICanHaveMultipleViews.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;


        private async Task<bool> PerformProductClassification(Product product)
        {
            // Precondition: the consolidated composition must already be recalculated. The method
            // throws instead of recalculating it here.
            if (!product.IsConsolidatedCompositionRecalculated)
            {
                // Analysis: We could easily recalculate the consolidated composition at this point.
                // However, calling this method more than once is a sign that some logic in the code needs to be repaired.
                throw new Exception("The consolidated composition wasn't calculated. Product classification calculation not possible.");
            }

            // Only entries with a percentage above zero are sent. A null percentage fails the
            // lifted > 0 comparison, so the null-forgiving Value read is reached only for real
            // numbers. The customer code is null when the ingredient has no customer.
            IEnumerable<ClassifyFormulaArg.CompositionValue> compositionValues = product.ConsolidatedComposition.Values
                .Where(x => x.VisualAmountPercentage > 0)
                .Select(x => new ClassifyFormulaArg.CompositionValue()
                {
                    IngredientId = x.IngredientId,
                    IngredientCode = x.Ingredient.BaseCode,
                    IngredientCustomerCode = x.Ingredient.HasCustomer ? x.Ingredient.Customer.Code : null,
                    Percentage = x.VisualAmountPercentage!.Value
                });


            ClassifyFormulaArg arg =
                new ClassifyFormulaArg(product, compositionValues, new ApplicationSettings(ClientContext));

            ClassifyFormulaResult result = await _formulaClassifier.Classify(arg);

            // On any classify error, the recipe's code, version, site and customer are paired with
            // the errors in _ghsErrors and false is returned. The classifier result is then never
            // mapped onto the product.
            if (result.ClassifyErrors.GetErrors().Any())
            {
                var productRecipeParent = product.Recipe;
                DomainKeyWithClassifyErrors domainKeyWithClassifyError = new DomainKeyWithClassifyErrors(
                    new EntityCreationLoggingKeyData(productRecipeParent.Code, productRecipeParent.Version,
                        productRecipeParent.SiteId, productRecipeParent.CustomerId), result.ClassifyErrors);
                _ghsErrors.Add(domainKeyWithClassifyError);

                return false;
            }

            ClassificationHelper.MapClassifyFormulaResultToProduct(result, product);

            // Warnings do not block success. They are written line by line to a log file whose
            // path is built from the local time, and WriteAllLines replaces any file already at
            // that path.
            if (result.ClassifyErrors.ExessWarnings != null)
            {
                string outputPath = LogFileHelper.GetLogFilePath("ClassifyProductWarnings", NorrorelDateTime.UtcNow.ToLocalTime());
                System.IO.File.WriteAllLines(outputPath, result.ClassifyErrors.ExessWarnings);
            }

            return true;
        }

        private async Task<bool> ExecuteComplianceCheck(bool canContinue)
        {
            // Only products whose ids are still in _productIdsForComplianceCheck are checked. The
            // query is lazy and is enumerated once, by the loop below.
            var products = SharedState.Entity.Products
                .Where(x => _productIdsForComplianceCheck.Contains(x.Id));

            // Active frameworks come back as JSON from the API function and are deserialized into
            // a list that may be null.
            var queryResult = await ExecuteFunction(ApiFunction.GetActiveComplianceFrameworks, new ComplianceFramework(), null, null);
            List<ComplianceFramework>? activeComplianceFrameworks = queryResult.Result.Json.FromJson<List<ComplianceFramework>>();

            List<Tuple<Product, List<ComplianceFramework>>> productsWithApplicableComplianceFrameworks = new();

            // Analysis: the properties "IngredientsWithoutConsolidatedCompositionClauses" and "ConsolidatedComposition" are always loaded together as blobs.
            // Calculating the consolidated composition values, consumes quite some performance time because the product size is always more than 30kb
            // therefore, for performance optimization, we only calculate the consolidated composition for products where need it.
            HashSet<int> productIdsWithConsolidatedCompositionClause = new();
            foreach (var product in products)
            {
                // The QueryEmptyValues setting decides whether empty values count as empty when
                // matching frameworks and when checking compliancy further down.
                var emptyValuesAsEmpty = _applicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
                var applicableComplianceFrameworks = CompliancyHelper.GetApplicableComplianceFrameworks(product, activeComplianceFrameworks, emptyValuesAsEmpty);
                productsWithApplicableComplianceFrameworks.Add(new(product, applicableComplianceFrameworks));
                foreach (var complianceFramework in applicableComplianceFrameworks)
                {
                    // SettingsFilter is cast to ComplianceFrameworkFilter. A product is marked for
                    // consolidation if any applicable framework has a filter with a consolidated
                    // composition value filter. The HashSet keeps one id even when several
                    // frameworks match.
                    if (((ComplianceFrameworkFilter)complianceFramework.SettingsFilter).FilterGroup.Filters.Any(x => x.ConsolidatedCompositionValueFilter != null))
                    {
                        productIdsWithConsolidatedCompositionClause.Add(product.Id);
                    }
                }
            }

            // Consolidation has to happen before CheckProductCompliancy below, because filters on
            // consolidated composition values read the consolidated values. Products not in the
            // set are passed on without that work.
            canContinue = await ConsolidateProducts(canContinue, productIdsWithConsolidatedCompositionClause);

            var records = new List<ProductComplianceRecord>();
            foreach (var complianceTuple in productsWithApplicableComplianceFrameworks)
            {
                var product = complianceTuple.Item1;
                var applicableComplianceFrameworks = complianceTuple.Item2;
                bool emptyValuesAsEmpty = _applicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
                var productRecords = CompliancyHelper.CheckProductCompliancy(product, applicableComplianceFrameworks, emptyValuesAsEmpty);
                // A product counts as compliant only if its records have neither non-compliant
                // clauses nor non-compliant settings. For example, two records with both lists
                // empty take the product out of _productIdsForComplianceCheck and keep none of its
                // records. One non-compliant setting keeps all of that product's records.
                if (!productRecords.SelectMany(x => x.NonCompliantClauses).Any())
                {
                    if (!productRecords.SelectMany(x => x.NonCompliantSettings).Any())
                    {
                        _productIdsForComplianceCheck.Remove(product.Id);
                        continue;
                    }
                }

                records.AddRange(productRecords);
            }

            // Only records of products with an issue reach this list. When any issue exists, the
            // records are shared, and the compliance step is registered at wizard index 2 only if
            // HasComplianceStep shows it is not there yet.
            if (records.SelectMany(x => x.NonCompliantClauses).Any() || records.SelectMany(x => x.NonCompliantSettings).Any())
            {
                SharedState.ProductComplianceRecords = records;
                if (!SharedState.HasComplianceStep)
                {
                    //create second step where compliance issues are shown
                    int compliancePageId = 2; // this is the index of the compliance-step 
                    var complianceWizardPageViewModel = new ComplianceCheckViewModel(SharedState);
                    await Wizard.RegisterPage(complianceWizardPageViewModel, compliancePageId);
                    SharedState.HasComplianceStep = true;
                }
            }
            else
            {
                // With no issues left, a compliance step added by an earlier pass is unregistered
                // and its flag cleared.
                if (SharedState.HasComplianceStep)
                {
                    await Wizard.UnregisterPage<ComplianceCheckViewModel>();
                    SharedState.HasComplianceStep = false;
                }
            }

            // The result reflects the consolidation step, not whether compliance issues were
            // found.
            return canContinue;
        }

        private async Task<bool> ConsolidateProducts(bool canContinue, HashSet<int> productIdsWithConsolidatedCompositionClause)
        {
            // When a self-referencing loop was detected during a fast finish, the method returns
            // false without consolidating.
            if (SharedState.SelfReferencingLoopDetected && Wizard.IsFinishingFast)
            {
                return false;
            }

            canContinue = await CreateProductsViewModelHelper.ConsolidateProducts(
                SharedState,
                this,
                canContinue,
                productIdsWithConsolidatedCompositionClause);

            return canContinue;
        }

        /// <summary>
        /// The selected-product validator may be absent. It is disposed before base cleanup.
        /// </summary>
        public override Task Cleanup()
        {
            _validatorForSelectedProduct?.Dispose();
            return base.Cleanup();
        }

        #region Tags
        /// <summary>
        /// Forwards the edited tags together with the shared full tag list and the linked tag list.
        /// </summary>
        private async Task OnTagEdited(IEnumerable x)
        {
            await SharedProductTagsViewModelHelper.OnTagEdited(
                x,
                SharedState.SharedProductTags.AllTags,
                SharedState.SharedProductTags.LinkedTags);
        }
        #endregion Tags

        #region DataBinding Lists

        /// <summary>
        /// Each flag is OR-ed with its current value, so once any template marks a field mandatory
        /// it stays true across templates. A template with no setting for that field leaves the
        /// flag unchanged. For example, template A marking ValidFrom user-mandatory and template B
        /// not still gives true.
        /// </summary>
        private void SetMandatoryInformation(ProductMasterTemplate pmTemplate)
        {
            VersionInfoMandatory = VersionInfoMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormFieldKeys.FormulaFormFieldKey.VersionInformation.Name)?.IsUserMandatory == true;
            ValidFromMandatory = ValidFromMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormFieldKeys.FormulaFormFieldKey.ValidFrom.Name)?.IsUserMandatory == true;
            ValidTillMandatory = ValidTillMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormFieldKeys.FormulaFormFieldKey.ValidTill.Name)?.IsUserMandatory == true;
            TagsMandatory = TagsMandatory || pmTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormFieldKeys.FormulaFormFieldKey.Tags.Name)?.IsUserMandatory == true;
        }
        #endregion

        /// <summary>
        /// Returns true for rows whose ProductMasterId equals that of SelectedProduct, which must
        /// be non-null when this is called. The method does not change SelectedProduct.
        /// </summary>
        private bool SetSelectedProduct(PostProcessingActionRow x)
        {
            return x.ProductMasterId == SelectedProduct.ProductMasterId;
        }

        /// <summary>
        /// Same match, with rows flagged as sub-products excluded.
        /// </summary>
        private bool SetSelectedProductIfNotSubProduct(PostProcessingActionRow x)
        {
            return x.ProductMasterId == SelectedProduct.ProductMasterId && !x.IsSubProduct;
        }

        /// <summary>
        /// The article is dereferenced directly, so a null value here would throw.
        /// </summary>
        private async Task OnEditValueChangedArticle(ListArticle o)
        {
            await SetForeignKeyForArticle(o.Id);
        }

        private async Task OnEditValueChangedStatus(ListStatus s)
        {
            // Unlike the article handler, a null status passes a null id on.
            await SetForeignKeyForStatus(s?.Id);
        }
    }
}
