/*
 * Declares a product cache keyed by formula id. Adding, clearing and membership checks are
 * synchronous, while lookups by formula, product master or target product id are asynchronous.
 * TryGetProductIdForRecipeIdAndVersion follows the Try pattern, returning success and giving the
 * id as an out value.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas.PostProcessing;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

public interface IPostProcessingProductCache
{
    void AddOrUpdate(int formulaId, Product product);

    void ClearCache();

    bool ContainsKey(int formulaId);

    Task<Product> GetActiveProductForMaster(int productMasterId);

    Task<Product> GetValueForKey(int formulaId);

    Task<Product> GetValueForTargetId(int productId);

    bool TryGetProductIdForRecipeIdAndVersion(int recipeId, int version, out int productId);
}
