/*
 * Static helpers for batch recipe composition changes. One builds a constraint-type filter token
 * from a formula's settings. The other looks materials up in the list-object cache by domain type
 * and groups their typed ids by customer. The two methods are independent and share no state.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.BatchProcessing.RecipeChangeComposition;

public class BaseBatchProcessingRecipeChangeCompositionHelper
{
    public static string GetConstraintTypesFilterValue(FormulaData formulaData, bool isEnzyme, BestmixSharedBusinessServices services)
    {
        var applicationSettings = new ApplicationSettings(services.Context);

        // Protein constraints are enabled only when both the reference nutrient id and its value
        // are set. The same flag fills two positions of the token.
        var enableProtein = formulaData.ReferenceNutrientId is not null && formulaData.ReferenceNutrientValue is not null;
        // The evaporation factor counts as active when it differs from 1 by more than 0.00001:
        // 0.98 gives a difference of 0.02 and sets both evaporation positions, while 1.000001 does
        // not. The last flag depends only on whether the application settings hold a reference
        // external constraint id.
        return FormulaMaterialConstraintHelper.GenerateToken(true,
                                                             formulaData.HasAbsoluteComposition,
                                                             enableProtein,
                                                             enableProtein,
                                                             isEnzyme,
                                                             false,
                                                             Math.Abs(formulaData.EvaporationFactor - 1.0) > 0.00001,
                                                             Math.Abs(formulaData.EvaporationFactor - 1.0) > 0.00001,
                                                             applicationSettings.ReferenceExternalConstraintId.HasValue);
    }

    /// <summary>
    /// Only ingredient, recipe, product and product master ids are resolved; any other type is
    /// ignored. Ids the cache does not return are absent from the result, and each customer key
    /// gathers all of that customer's materials.
    /// </summary>
    public static ILookup<int, NorrorelTypedId> DetermineCustomerIdsForMaterials(
        List<NorrorelTypedId> materialTypedIds,
        BestmixSharedBusinessServices _services)
    {
        List<(NorrorelTypedId, int)> materialTypedIdsWithCustomerIds = new List<(NorrorelTypedId, int)>();

        // Each domain type is queried only when at least one id of that type is present, so there
        // is at most one cache call per type.
        if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name))
        {
            _services.ListObjectCache.Get<ListIngredient>(
                 materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name).Select(x => x.Id)
                 ).ForEach(
                    x => materialTypedIdsWithCustomerIds.Add(
                            (NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)
                            )
                 );
        }
        if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Recipe.Name))
        {
            _services.ListObjectCache.Get<ListRecipe>(
                 materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id)
                 ).ForEach(
                    x => materialTypedIdsWithCustomerIds.Add(
                            (NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)
                            )
                 );
        }
        if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Product.Name))
        {
            _services.ListObjectCache.Get<ListProduct>(
                 materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Product.Name).Select(x => x.Id)
                 ).ForEach(
                    x => materialTypedIdsWithCustomerIds.Add(
                            (NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)
                            )
                 );
        }
        // Product masters are keyed with the domain type name, whereas the other three types use
        // the material type name reported by the cached list object.
        if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name))
        {
            _services.ListObjectCache.Get<ListProductMaster>(
                 materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(x => x.Id)
                 ).ForEach(
                    x => materialTypedIdsWithCustomerIds.Add(
                            (NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, x.Id), x.CustomerId)
                            )
                 );
        }

        // An empty input gives an empty lookup, and indexing a customer with no materials yields
        // an empty sequence rather than an error.
        return materialTypedIdsWithCustomerIds.ToLookup(x => x.Item2, x => x.Item1);
    }
}
