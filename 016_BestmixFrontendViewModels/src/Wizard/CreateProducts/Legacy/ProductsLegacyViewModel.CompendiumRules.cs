/*
 * Gathers the compendium rules that apply to products marked for label generation and stores the
 * resulting rows in ProductCompendiumRules, and also wires per-product validation and the wizard
 * page check. GetCompendiumRules picks the products whose master has a GenerateLabel action at
 * main or sub level. It loads the readable rules that carry filter conditions and triggers
 * ConsolidateProducts for those products when any rule filters on consolidated composition values.
 * It then hands the products, their masters and the rules to ProductCompendiumRulesHelper.
 * RefreshValidator swaps the validator attached to the selected product and adds VersionRule,
 * which checks the product's version against _productVersions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;

using Bestmix.Business.Validators;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : 
        WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        private async Task<bool> GetCompendiumRules(bool canContinue, bool refetchCompendiumRules = false, HashSet<int> productsToReQuery = null)
        {
            // Cleared first so rows from an earlier call never mix with the new result.
            ProductCompendiumRules.Clear();

            var compendiumBusinessHelper = new ProductCompendiumRulesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
            var applicableProducts = new List<Product>();
            // Main and sub level rows are united into a set of master ids, so a master marked at
            // both levels counts once and the lookup below stays constant time.
            var productsWithLabels =
                SharedState.MainLevelActionRows.Where(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)
                    .Select(r => r.ProductMasterId)
                    .Union(SharedState.SubLevelActionRows.Where(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)
                        .Select(r => r.ProductMasterId)).ToHashSet();
            foreach (var product in SharedState.Entity.Products)
            {
                if (productsWithLabels.Contains(product.ProductMasterId))
                {
                    applicableProducts.Add(product);
                }
            }
            // refetchCompendiumRules is passed to the cache here and again for the masters and the
            // helper below, so one refetch request applies to all loaded data.
            var compendiumRules = await SharedBusinessServices.DomainObjectCache.Cache<CompendiumRule>(refetchCompendiumRules);
            compendiumRules = await SharedBusinessServices.SecurityManager.FilterAllowedDomainObjects(compendiumRules, EntityPermission.Read);
            // Rules with no filters to use are dropped here and never reach the helper.
            var compendiumRulesWithConditions = compendiumRules
                .Where(x => x.ConditionsFilter.FilterGroup.FiltersToUse.Any())
                .ToList();

            var consolidatedCompositionsToUse = new HashSet<int>();

            foreach (var compendiumRule in compendiumRulesWithConditions)
            {
                // A single rule with a consolidated composition filter is enough to queue every
                // applicable product, and the set makes repeated additions from further matching
                // rules harmless; two such rules with products 5 and 8 still give {5, 8}.
                if (((ProductFilter)compendiumRule.ConditionsFilter).FilterGroup.Filters.Any(x =>
                        x.ConsolidatedCompositionValueFilter != null))
                {
                    consolidatedCompositionsToUse.AddRange(applicableProducts.Select(x => x.Id));
                }
            }

            // The value returned by ConsolidateProducts replaces canContinue and is what this
            // method finally returns.
            canContinue = await ConsolidateProducts(canContinue, consolidatedCompositionsToUse);

            var productMasterIds = applicableProducts.Select(x => x.ProductMasterId).Distinct();
            var productMasters = await SharedBusinessServices.DomainObjectCache.Cache<ProductMaster>(productMasterIds, refetchCompendiumRules);

            var masterCompendiumRuleRows  = await compendiumBusinessHelper.ValidateCompendiumRules(applicableProducts, productMasters, compendiumRulesWithConditions, refetchCompendiumRules, productsToReQuery);
            ProductCompendiumRules.AddRange(masterCompendiumRuleRows);

            return canContinue;
        }

        private async Task RefreshValidator(Product product, ProductMasterTemplate template)
        {
            // The previous validator is detached before a new one is built so it stops reacting to
            // changes.
            _validatorForSelectedProduct?.Unsubscribe();

            if (product != null)
            {
                var validator = new ProductValidator(this, template, _wds.DataLanguageId, false);
                validator.AddRule(x => x.Version, VersionRule);
                // Subscribing before the first Validate call means later edits are validated too,
                // while the check below runs the initial validation at once.
                validator.Subscribe(product, SubscriptionMode.Both);
                _validatorForSelectedProduct = validator;
                await _validatorForSelectedProduct.Validate(product);
            }
        }

        private TokenWithParameters VersionRule(Product product)
        {
            // With no known versions the dictionary lookup is skipped and the rule passes.
            if (_productVersions.Count > 0)
            {
                var key = new FormulaProductVersionsKey(product.Code, product.SiteId, product.CustomerId);
                // A version already recorded for the same code, site and customer yields the error
                // token; with recorded versions {1, 2}, product version 2 fails, while version 3
                // falls through to null, meaning no error.
                if (_productVersions.TryGetValue(key, out var versions) &&
                    versions.Contains(product.Version))
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_ProductVersionAlreadyExists);
                }
            }

            return null;
        }

        public override async Task<bool> EvaluatePage()
        {
            // Only moving forward evaluates the page; moving back returns false here, as in
            // ProductsViewModel.EvaluatePage.
            if (_pageDirection != WizardExPageDirection.Next) return false;
            return await Evaluate();
        }
    }
}
