/*
 * Runs the requested evaluation and/or financial equations on selected products through the shared
 * FormulaExecuteEquation function, one product at a time, and stops at the first failure. Each
 * requested equation name is mapped to the product's equation id and its context in a single map,
 * and product master template list objects are cached before any equation runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.Helpers.Formulas
{
    public class RecipeProductExecuteEquationHelper
    {
        private readonly IBestmixSharedBusinessServices _services;

        public RecipeProductExecuteEquationHelper(IBestmixSharedBusinessServices services)
        {
            _services = services;
        }
        
        public async Task<FunctionResponse> ExecuteProductEquation(IEnumerable<Product> products, List<string> equations, string productDomainKey = null)
        {
            // Starts as Ok, so a null or empty equation list, or no matching products, returns
            // success without running anything.
            FunctionResponse result = FunctionResponse.Ok();
            var productGuidRecalculateProperties = new Dictionary<int, bool>();
            if (equations != null && equations.Any())
            {
                await _services.ListObjectCache.CacheListObjects<ListProductMasterTemplate>();

                // Created once outside the product loop, so ids added for one product are still in
                // the map when the next product is executed.
                var equationContextMap = new EquationContextMap();
                
                // Only selected products are handled; a null productDomainKey takes every selected
                // product, otherwise only those with the matching key.
                foreach (var ingredientProduct in products.Where(x => x.IsSelected && (productDomainKey == null || x.DomainKey == productDomainKey)))
                {
                    foreach (var equation in equations)
                    {
                        // Names other than the two equation-id property names fall through the
                        // switch and add nothing.
                        switch (equation)
                        {
                            case nameof(Product.EvaluationEquationId):
                                equationContextMap.AddEquationIdWithContext(ingredientProduct.EvaluationEquationId, BestmixEquationContext.Evaluation.Name);
                                break;
                            case nameof(Product.FinancialEquationId):
                                equationContextMap.AddEquationIdWithContext(ingredientProduct.FinancialEquationId, BestmixEquationContext.Financial.Name);
                                break;
                        }
                    }

                    if (equationContextMap.EquationIds.Any())
                    {
                        result = await _services.ExecuteSharedFunction<Product>(SharedFunction.FormulaExecuteEquation, ingredientProduct, new FormulaExecuteEquationArg(equationContextMap, false, false, ingredientProduct.RecalculateTotalTo100Percent));
                        // A null or unsuccessful response ends the loop and is returned as is, so
                        // later products are not processed.
                        if (result == null || !result.Success) break;
                    }
                }
            }
            return result;
        }
    }
}
