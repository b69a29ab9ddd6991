/*
 * Builds compendium rule rows for products. It either reuses the rule ids stored on a product's
 * master or evaluates every rule's condition filter against the product. ValidateCompendiumRules
 * groups the stored ids by master, preloads the products' recipes into the list object cache, then
 * decides product by product. ValidateProducts turns each rule's ConditionsFilter into a predicate
 * and adds a row for each match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;

namespace Bestmix.Business.Helpers.Formulas;

public class ProductCompendiumRulesHelper(IBestmixSharedBusinessServices businessServices)
{
    public async Task<List<ProductMasterCompendiumRuleRow>> ValidateCompendiumRules(List<Product> products, List<ProductMaster> productMasters, List<CompendiumRule> compendiumRulesWithConditions, bool getLatestRulesInfo = false, HashSet<int>? productsToReQuery = null)
    {
        var rules = new List<ProductMasterCompendiumRuleRow>();

        // Keyed by master id, with one entry per stored rule id. Masters with null
        // UsedCompendiumRules add nothing, so their products fall through to evaluation.
        var usedRules = productMasters
            .Where(productMaster => productMaster.UsedCompendiumRules != null)
            .SelectMany(productMaster => productMaster.UsedCompendiumRules.EntityIds, (productMaster, usedCompendiumRuleId) => (ProductMasterId: productMaster.Id, RuleId: usedCompendiumRuleId))
            .ToLookup(r => r.ProductMasterId);

        await businessServices.ListObjectCache.CacheListObjects<ListRecipe>(products.Where(x => x.RecipeId.HasValue).Select(x => x.RecipeId!.Value));

        foreach (var product in products)
        {
            var currentProductRules = new List<ProductMasterCompendiumRuleRow>();
            // Stored rules are reused unless the product is listed in productsToReQuery. A null
            // set means no product is re-queried.
            if (usedRules.Contains(product.ProductMasterId) && (productsToReQuery == null || !productsToReQuery.Contains(product.Id)))
            {
                var productRules = usedRules[product.ProductMasterId].Select(r => new ProductMasterCompendiumRuleRow(r.ProductMasterId, r.RuleId, true)).ToList();
                // Each product gets its own rows, so products with the same master keep their own ProductId.
                productRules.ForEach(r =>
                {
                    r.ProductId = product.Id;
                    r.FromProductMaster = true;
                });
                currentProductRules.AddRange(productRules);
            }
            else
            {
                ValidateProducts(compendiumRulesWithConditions, product, currentProductRules);
            }

            if (currentProductRules.Any())
            {
                rules.AddRange(currentProductRules);
            }
        }

        return rules;
    }

    public void ValidateProducts(List<CompendiumRule> compendiumRulesWithConditions, Product product,
        List<ProductMasterCompendiumRuleRow> productRules)
    {
        // Read once per call. It decides how empty values in the filters are treated.
        var emptyValuesAsEmpty = new ApplicationSettings(businessServices.Context).QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
        
        foreach (var compendiumRule in compendiumRulesWithConditions)
        {
            // The predicate is rebuilt for every rule on every call, so each product pays the
            // mapping cost again.
            var predicate = ProductFilterToPredicateMapper.ToPredicate(compendiumRule.ConditionsFilter, emptyValuesAsEmpty);
            var matches = predicate(product);
            if (matches.Value)
            {
                // Evaluated rows carry the product id and pass false to the constructor, where
                // reused rows pass true. Both kinds still get FromProductMaster set to true.
                var newProductRule = new ProductMasterCompendiumRuleRow(product.ProductMasterId, compendiumRule.Id, product.Id, false) { FromProductMaster = true };
                productRules.Add(newProductRule);
            }
        }
    }
}
