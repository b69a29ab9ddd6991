/*
 * Declares a product lookup keyed by RecipeWithProductMasterKey: a membership check plus an
 * asynchronous fetch.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

public interface IPostProcessingProductCache_Perf
{
    bool ContainsKey(RecipeWithProductMasterKey key);

    Task<Product> GetValueForKey(RecipeWithProductMasterKey key);
}
