using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

/// <summary>
/// Cache för produkter per formulaId, med uppslag på receptId och version samt aktiv version per produktmaster.
/// Vid rensning sparas produktId per formulaId så att produkten kan hämtas igen från databasen.
/// </summary>
public class ProductPostProcessingProductCache : IPostProcessingProductCache
{
    private readonly IBackendServices? _backendServices;
    private readonly IEntityRepository<Product>? _productRepo;
    private readonly ConcurrentDictionary<int, Product> _productByFormulaId;
    private readonly ConcurrentDictionary<int, int> _savedProductIdByFormulaId;
    private readonly ConcurrentDictionary<(int RecipeId, int Version), int> _productIdByRecipeIdAndVersion;
    private readonly ConcurrentDictionary<int, int> _activeProductIdByProductMasterId;

	/// <summary>
	/// Sätter initiala variabler.
	/// </summary>
	/// <param name="backendServices"></param>
    public ProductPostProcessingProductCache(IBackendServices backendServices)
    {
        _backendServices = backendServices;
        _productRepo = _backendServices.RepoFactory.GetRepository<Product>();
        _productByFormulaId = new ConcurrentDictionary<int, Product>();
        _savedProductIdByFormulaId = new ConcurrentDictionary<int, int>();
        _productIdByRecipeIdAndVersion = new ConcurrentDictionary<(int RecipeId, int Version), int>();
        _activeProductIdByProductMasterId = new ConcurrentDictionary<int, int>();
    }

    /// <summary>
	/// Skapar cachen utan <see cref="IBackendServices"/> och utan repo-referens.
	/// </summary>
	/// <param name="sharedServices"></param>
    public ProductPostProcessingProductCache(ISharedBusinessServices? sharedServices)
    {
        // No repository is set, so only products already held in memory can be returned.
        _productByFormulaId = new ConcurrentDictionary<int, Product>();
        _savedProductIdByFormulaId = new ConcurrentDictionary<int, int>();
        _productIdByRecipeIdAndVersion = new ConcurrentDictionary<(int RecipeId, int Version), int>();
        _activeProductIdByProductMasterId = new ConcurrentDictionary<int, int>();
    }

    /// <summary>
    /// Kollar om value finns inlagd
    /// </summary>
    /// <param name="formulaId"></param>
    /// <returns></returns>
    public bool ContainsKey(int formulaId) => _productByFormulaId.ContainsKey(formulaId) || _savedProductIdByFormulaId.ContainsKey(formulaId);

    /// <summary>
    /// Ger produkten för given formulaId. Finns den inte i cachen hämtas den med sparat produktId.
    /// </summary>
    /// <param name="formulaId"></param>
    /// <returns></returns>
    public async Task<Product?> GetValueForKey(int formulaId)
    {
        Product? value = null;
        //sökning med hjälp av formulaId
        if (_productByFormulaId.ContainsKey(formulaId))
        {
            value = _productByFormulaId.GetValueForKey(formulaId);
        }

        if (value == null && _productRepo != null && _savedProductIdByFormulaId.ContainsKey(formulaId))
        {
            var productId = _savedProductIdByFormulaId.GetValueForKey(formulaId);
            // Only instances built with backend services have a repository; on the other
            // constructor saved ids are not reloaded. A null result is still
            // stored by TryAdd, so later calls return null until the next clear.
            value = await _productRepo.GetById(productId, (EntityFieldMode)1);
            _productByFormulaId.TryAdd(formulaId, value!);
        }

        return value;
    }

    /// <summary>
    /// Ger produkten för givet produktId. Finns den inte i cachen men bland sparade id:n hämtas den.
    /// </summary>	
    public async Task<Product?> GetValueForTargetId(int productId)
    {
        // Scans only loaded products and expects at most one match; SingleOrDefault throws if two
        // formulas hold the same product id. A product that is reloaded here is returned but not
        // put back into the cache, so each call repeats the repository read.
        var value = _productByFormulaId.Values.SingleOrDefault(product => product.Id == productId);
        if (value == null && _productRepo != null && _savedProductIdByFormulaId.Values.Contains(productId))
        {
            value = await _productRepo.GetById(productId, (EntityFieldMode)1);
        }

		return value;
	}

	/// <summary>
	/// Lägg in i cachen med hjälp av formulaId. 
	/// </summary>
    public void AddOrUpdate(int formulaId, Domain.DomainObjects.Formulas.Product product)
     {
    	_productByFormulaId.AddOrUpdate(formulaId, (_) => product, (_, _) => product);
        // Only active versions update the master map, and the last one added wins, for example a
        // product with id 12 replaces 7 for the same master.
        if (product.ActiveVersion)
        {
            _activeProductIdByProductMasterId.AddOrUpdate(product.ProductMasterId, (_) => product.Id, (_, _) => product.Id);
        }
        // TryAdd keeps the first product id for a recipe and version, so later products with the
        // same pair never replace it. RecipeId must have a value, otherwise this line throws.
        _productIdByRecipeIdAndVersion.TryAdd((product.RecipeId!.Value, product.Version), product.Id);
    }

    /// <summary>
    /// Ger den aktiva versionen av produktmastern, om denna finns i cachen.
    /// </summary>
    /// <param name="productMasterId"></param>
    public async Task<Product?> GetActiveProductForMaster(int productMasterId)
      {
        // The active map stores a product id, which is passed to GetValueForTargetId to look up
        // the product by its id.
        return _activeProductIdByProductMasterId.TryGetValue(productMasterId, out var productId) ? await GetValueForTargetId(productId) : null;
    }

    /// <summary>
    /// Försöker ge productId för given receptId och version.
    /// </summary>
    /// <param name="recipeId"></param>
    /// <param name="version"></param>
    /// <param name="productId"></param>
    public bool TryGetProductIdForRecipeIdAndVersion(int recipeId, int version, out int productId)
    {
        return _productIdByRecipeIdAndVersion.TryGetValue((recipeId, version), out productId);
    }

    /// <summary>
    /// Rensa cachen.
    /// </summary>
    public void ClearCache()
    {
        foreach (var product in _productByFormulaId)
        {
            // Keeps the product id per formula so ContainsKey stays true and GetValueForKey can
            // reload the product after the clear. The recipe, version and active maps are not
            // cleared and keep pointing at these ids.
            _savedProductIdByFormulaId[product.Key] = product.Value.Id;
        }
        _productByFormulaId.Clear();
    }
}
