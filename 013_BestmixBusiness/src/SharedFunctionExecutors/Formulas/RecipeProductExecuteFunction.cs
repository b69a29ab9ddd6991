/*
 * Runs a shared function against one product of the recipe, chosen by domain key, and recalculates
 * that product's material quantities. Any other product that includes it as a sub-product has its
 * old copy swapped for a fresh clone of the updated product. That parent's rounded weights and
 * material quantities are then recomputed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("RecipeProductExecuteFunction", false)]
public class RecipeProductExecuteFunction : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeProductExecuteFunctionArg? arg = args.Json.FromJson<RecipeProductExecuteFunctionArg>();
        string productDomainKey = arg.DomainKey;
        NorrorelSharedFunction norrorelSharedFunction = arg.NorrorelSharedFunction;
        FunctionArgument functionArgument = arg.FunctionArgument;
        
        FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);
        FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new(BusinessServices, formulaHelper);
        
        // A null Products list also yields null here, so both a missing list and an unknown key
        // fail the condition below.
        Product product = Entity.Products?.FirstOrDefault(x => x.DomainKey == productDomainKey);

        RequireCondition(product != null, "Provided DomainKey must be a valid product");
        
        // This inner response is what the executor returns, whatever the recalculations below do;
        // the caller's pass-through object is forwarded with it.
        FunctionResponse result = await ExecuteSharedFunction(norrorelSharedFunction, product, functionArgument.WithPassThroughObject(args.PassThroughObject));
        
        // Quantities are recomputed before any cloning, so the sub-product copies below carry the
        // updated amounts.
        await formulaCalculateCompositionAmountsHelper.CalculateMaterialsQuantity(product);

        foreach (Product p in Entity.Products)
        {
            if (p != product)
            {
                // Sub-products are matched by DomainKey, not by reference, since the included
                // entry is a separate copy.
                Product subProduct = p.IncludedSubProducts.FirstOrDefault(x => x.DomainKey == product.DomainKey);

                if (subProduct != null)
                {
                    p.IncludedSubProducts.Remove(subProduct);
                    // Handling RelatedData for cloning when sub product
                    var tmpIncludedSubProducts = product.IncludedSubProducts;
                    // These references are detached so the clone does not copy them, and are put
                    // back on the product afterwards.
                    product.IncludedSubProducts = null;
                    var tmpRelatedData = product.RelatedData;
                    product.RelatedData = null;
                    var tmpIngredientsCache = product.IngredientsCache;
                    product.IngredientsCache = null;

                    // Cloned while the three references above are null, so the new sub-product has
                    // none of them.
                    Product subProductNew = NorrorelCloner.Clone(product);

                    subProductNew.Composition.ForEach(x =>
                    {
                        // Clears the visual rounded weight on each composition line of the copy
                        // before it is added to the parent.
                        x.VisualRoundedWeight = null;
                    });

                    p.IncludedSubProducts.Add(subProductNew);
                    
                    // Restoring RelatedData
                    product.IncludedSubProducts = tmpIncludedSubProducts;
                    // Restored only after the clone has been added, so the edited product ends up
                    // with its own references again.
                    product.RelatedData = tmpRelatedData;
                    product.IngredientsCache = tmpIngredientsCache;

                    // Built with the parent product in both positions, so the rounding works on
                    // the parent that now holds the new sub-product copy.
                    var formulaCalculateRoundedWeightsHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, p, p);
                    
                    await formulaCalculateRoundedWeightsHelper.CalculateRoundedWeights(p.ApplyProductionParameters, true);
                    await formulaCalculateRoundedWeightsHelper.RestoreRoundedWeights();
                    
                    // Finishes each affected parent the same way as the edited product, by
                    // recomputing its material quantities.
                    await formulaCalculateCompositionAmountsHelper.CalculateMaterialsQuantity(p);
                }
            }
        }

        return result;
    }
}
