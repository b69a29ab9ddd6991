/*
 * Reports as a bool whether each customer-specific formula used as an active-product material
 * constraint, in the formula or its included subformulas, has a matching product master with an
 * active product. It returns true at once when there are no such constraints and false when a
 * product master cannot be found. Otherwise it delegates the final answer to another shared
 * function.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(ApiFunction.FormulaCheckProductMasters))]
public class FormulaCheckProductMasters : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The formula itself is added after its subformulas so that its own constraints are
        // checked as well.
        var concatedFormula = Entity.IncludedSubFormulas.Concat([Entity]);

        var materialActiveProductConstraints = concatedFormula.SelectMany(x => x.MaterialConstraints)
            .Where(x => x.IsActiveProduct).ToList();

        if (materialActiveProductConstraints.IsNullOrEmpty())
        {
            return FunctionResponse.Ok().WithBool(true);
        }

        // Loads every product master into the cache before the Get call without ids reads them.
        await BusinessServices.ListObjectCache.CacheListObjects<ListProductMaster>();
        var productMasters = BusinessServices.ListObjectCache.Get<ListProductMaster>().ToList();

        var productMasterIds = new List<int>();

        foreach (var constraint in materialActiveProductConstraints)
        {
            var formula = Entity.GetSelfOrSubFormula(constraint.MaterialTypedId);
            // Only formulas tied to a customer are checked; others add nothing to the id list.
            if (formula.CustomerId != -1)
            {
                // Built only to compute a DomainKey from code, site and the outer formula's
                // customer id, not the subformula's.
                var dummyProductMaster = new ListProductMaster
                {
                    Code = formula.Code,
                    SiteId = formula.SiteId,
                    CustomerId = Entity.CustomerId
                };

                var productMaster = productMasters.FirstOrDefault(x => x.DomainKey == dummyProductMaster.DomainKey);

                if (productMaster == null)
                {
                    // The first missing product master settles the answer as false.
                    return FunctionResponse.Ok().WithBool(false);
                }

                productMasterIds.Add(productMaster.Id);
            }
        }

        var productChecResponse = await ExecuteFunction(ApiFunction.ProductCheckIfAllProductMastersHaveActiveProduct,
            new Product(), new FunctionArgument().WithIntList(productMasterIds));

        // A null Bool counts as true; only an explicit false fails.
        return FunctionResponse.Ok().WithBool(productChecResponse.Result.Bool != false);
    }
}
