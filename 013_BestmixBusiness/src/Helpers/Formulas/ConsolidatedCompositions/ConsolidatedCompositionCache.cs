/*
 * Keeps, for each product or recipe typed id, the ingredient ids of its consolidated composition,
 * filled on demand from a formula's included sub products and sub recipes. GetOrAdd finds the
 * requested ids not yet cached and has Add pull them from the formula; Get then returns whatever
 * the cache holds for the requested ids. Entries are only added and never replaced or removed, so
 * the first formula that supplies an id decides its list.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

public class ConsolidatedCompositionCache
{
    private ConcurrentDictionary<NorrorelTypedId, List<int>> _consolidatedCache = new ();

    public Dictionary<NorrorelTypedId, List<int>> GetOrAdd(
        HashSet<NorrorelTypedId> materialTypes,
        Formula formula)
    {
        var keys = _consolidatedCache.Keys;
        // Ids whose sub product or sub recipe has no consolidated composition never get cached, so
        // they are looked up again on every call and are missing from the result.
        var materialTypesToCache = materialTypes
            .Except(keys)
            .ToHashSet();

        if (materialTypesToCache.Count > 0)
        {
            Add(materialTypesToCache, formula);
        }
        
        return Get(materialTypes);
    }

    private void Add(
        HashSet<NorrorelTypedId> materialTypes,
        Formula formula)
    {
        var productDictionary = new Dictionary<NorrorelTypedId, List<int>>();
        var recipeDictionary = new Dictionary<NorrorelTypedId, List<int>>();

        // Typed ids of any other domain type are ignored and never cached.
        var productIds = materialTypes
            .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
            .Select(x => x.Id)
            .Distinct();

        var activeProductIds = productIds.ToHashSet();

        if (activeProductIds.Count > 0)
        {
            // Only requested ids with a non-null consolidated composition are taken; an included
            // sub product listed twice with the same Id makes ToDictionary throw.
            productDictionary = formula.IncludedSubProducts.Where(
                    x => activeProductIds.Contains(x.Id) && x.ConsolidatedComposition != null)
                .ToDictionary(
                    x => NorrorelTypedId.Create(BestmixDomainType.Product, x.Id),
                    x => x.ConsolidatedComposition!
                        .Values
                        .Select(a => a.IngredientId)
                        .ToList());
        }

        AddToInternalDictionary(productDictionary);
        
        var recipeIds = materialTypes
            .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
            .Select(x => x.Id)
            .Distinct();

        var recipeIdHash = recipeIds.ToHashSet();

        if (recipeIdHash.Count > 0)
        {
            recipeDictionary = formula.IncludedSubRecipes.Where(
                    x => recipeIdHash.Contains(x.Id) && x.ConsolidatedComposition != null)
                .ToDictionary(
                    x => NorrorelTypedId.Create(BestmixDomainType.Recipe, x.Id),
                    x => x.ConsolidatedComposition!
                        .Values
                        .Select(a => a.IngredientId)
                        .ToList());
        }
        
        AddToInternalDictionary(recipeDictionary);
    }

    private void AddToInternalDictionary(Dictionary<NorrorelTypedId, List<int>> materialCache)
    {
        foreach (var keyValue in materialCache)
        {
            if (_consolidatedCache.ContainsKey(keyValue.Key) == false)
            {
                // The list is copied, and a key already present keeps its earlier list.
                _consolidatedCache[keyValue.Key] = new List<int>(keyValue.Value);
            }
        }
    }

    private Dictionary<NorrorelTypedId, List<int>> Get(HashSet<NorrorelTypedId> materialTypes)
    {
        var result = new Dictionary<NorrorelTypedId, List<int>>();

        foreach (var materialType in materialTypes)
        {
            if (_consolidatedCache.TryGetValue(materialType, out List<int>? ids))
            {
                // Hands out the cached list itself, not a copy.
                result[materialType] = ids;
            }
        }

        return result;
    }
}
