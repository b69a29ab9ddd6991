/*
 * Extension and static helpers that keep a recipe's per-ingredient dosing place split in step with
 * its material constraints. Each change to the DosingPlaces list here happens only while
 * RecipeDimension is null, so a recipe with a dimension loaded keeps its list as it is.
 * ApplyDosingPlaceProperty writes a single default place per ingredient and then sets
 * ShouldSkipLoadOfDefaultDosingPlace, which SetSkipLoad also sets, so a flagged ingredient is not
 * reset to its default again. SplitItemsBasedOnDosingPlaces and AreDosingPlaceValuesEqual only
 * read the split.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Blobs;
namespace Bestmix.Business.Helpers.Formulas;
public static class DosingPlaceHelper
{
    /// <summary>
    /// The dosing place edits below check this and do nothing at all when a dimension is loaded.
    /// </summary>
    public static bool NoDimensionLoaded(this RecipeBase recipeBase) =>
        recipeBase.RecipeDimension == null;

    public static void RemoveDosingPlaces(this RecipeBase recipeBase, int ingredientId) =>
        recipeBase.RemoveDosingPlaces([ingredientId]);

    /// <summary>
    /// The matches are copied with ToList first so RemoveRange does not read the list it is
    /// shrinking; an empty set or no match leaves the list unchanged.
    /// </summary>
    public static void RemoveDosingPlaces(this RecipeBase recipeBase, HashSet<int> ingredientIds)
    {
        if (recipeBase.NoDimensionLoaded())
        {
            var queryDosingPlaces = recipeBase.DosingPlaces.Where(x => ingredientIds.Contains(x.IngredientId))
                .ToList();
            if (queryDosingPlaces.Any()) recipeBase.DosingPlaces.RemoveRange(queryDosingPlaces);
        }
    }

    public static void MoveDosingPlaces(this RecipeBase originRecipeBase, RecipeBase targetRecipeBase, int ingredientId,
        bool shouldClearMovedItemsFromOriginEntity, bool shouldClearEntireCollectionOfTargetEntity)
        => originRecipeBase.MoveDosingPlaces(targetRecipeBase, [ingredientId], shouldClearMovedItemsFromOriginEntity,
            shouldClearEntireCollectionOfTargetEntity);
    
    /// <summary>
    /// When shouldClearMovedItemsFromOriginEntity is false the entries are copied rather than
    /// moved, so both recipes then hold the same entry objects and a change through one shows in
    /// the other.
    /// </summary>
    public static void MoveDosingPlaces(this RecipeBase originRecipeBase, RecipeBase targetRecipeBase,
        HashSet<int> ingredientIds,
        bool shouldClearMovedItemsFromOriginEntity, bool shouldClearEntireCollectionOfTargetEntity = false)
    {
        if (originRecipeBase.NoDimensionLoaded())
        {
            var queryDosingPlaces = originRecipeBase.DosingPlaces.Where(x => ingredientIds.Contains(x.IngredientId))
                .ToList();
            if (shouldClearMovedItemsFromOriginEntity)
                originRecipeBase.DosingPlaces.RemoveRange(queryDosingPlaces);

            // Clearing runs before the add, so with this flag the target ends up holding only the
            // moved entries.
            if (shouldClearEntireCollectionOfTargetEntity)
                targetRecipeBase.DosingPlaces.Clear();

            targetRecipeBase.DosingPlaces.AddRange(queryDosingPlaces);
        }
    }

    /// <summary>
    /// Null inputs count as empty, and zero or null percentages are dropped before comparing.
    /// Example: A = {1: 50, 2: 0} and B = {1: 50} are equal, because place 2 is dropped and both
    /// keep one key with 50. ToDictionary throws if one side lists the same dosing place id twice.
    /// </summary>
    public static bool AreDosingPlaceValuesEqual(IEnumerable<DosingPlaceValue>? valuesA, IEnumerable<DosingPlaceValue>? valuesB)
    {
        var percentageValuesByDosingPlaceIdA =
            valuesA?.Where(x => x.VisualPercentage != 0.0 && x.VisualPercentage != null)
                .ToDictionary(x => x.DosingPlaceId, x => x.VisualPercentage) ?? new Dictionary<int, double?>();
        var percentageValuesByDosingPlaceIdB =
            valuesB?.Where(x => x.VisualPercentage != 0.0 && x.VisualPercentage != null)
                .ToDictionary(x => x.DosingPlaceId, x => x.VisualPercentage) ?? new Dictionary<int, double?>();

        if (percentageValuesByDosingPlaceIdA.Keys.Count != percentageValuesByDosingPlaceIdB.Keys.Count) return false;

        return percentageValuesByDosingPlaceIdA.All(x =>
            percentageValuesByDosingPlaceIdB.GetValueForKey(x.Key) == x.Value);
    }

    /// <summary>
    /// Each ingredient with a non-empty split becomes one clone per DosingPlaceValue, and the
    /// original item is not kept; an ingredient split over two places yields two items.
    /// Non-ingredients and ingredients without values pass through as the same objects, in order.
    /// No dimension check is made here.
    /// </summary>
    public static TDosingPlaceList
        SplitItemsBasedOnDosingPlaces<TDosingPlaceList, TDosingPlaceItem>(TDosingPlaceList items,
            RecipeBase recipeBase)
        where TDosingPlaceList : class, IList<TDosingPlaceItem>, new()
        where TDosingPlaceItem : class, ICanHaveDosingPlace
    {
        var splitItems = new TDosingPlaceList();
        foreach (var item in items)
        {
            if (!item.IsIngredient)
            {
                splitItems.Add(item);
                continue;
            }

            var dosingPlaceIngredientValue =
                recipeBase.DosingPlaces.FirstOrDefault(x => x.IngredientId == item.DosingPlaceIngredientId);

            if (dosingPlaceIngredientValue?.DosingPlaceValues?.Any() == true)
            {
                foreach (var dosingPlaceValue in dosingPlaceIngredientValue.DosingPlaceValues)
                {
                    var splitItem = item.Clone<TDosingPlaceItem>();
                    splitItem.SetMaterial(dosingPlaceIngredientValue.Ingredient);
                    splitItem.DosingPlaceValue = dosingPlaceValue;
                    splitItems.Add(splitItem);
                }

                continue;
            }

            splitItems.Add(item);
        }

        return splitItems;
    }

    /// <summary>
    /// For each unflagged ingredient constraint with a default place from the helper, the
    /// ingredient's entry is created if missing and its values are replaced by one value of 100 on
    /// that place; default place 7 turns any earlier split into {7: 100}.
    /// </summary>
    public static void ApplyDosingPlaceProperty(this RecipeBase recipeBase, FormulaCalculateProductionPropertiesHelper helper)
    {
        var providedMaterials = recipeBase.FormulaMaterialConstraints.Where(x =>
            x is { IsIngredient: true, ShouldSkipLoadOfDefaultDosingPlace: false });

        foreach (var material in providedMaterials)
        {
            var dosingPlaceId = helper.GetDosingPlaceId(material.Id);
            // Without a default dosing place, or with a dimension loaded, the values stay as they
            // are, but the constraint is still flagged below.
            if (dosingPlaceId != null && recipeBase.NoDimensionLoaded())
            {
                var ingredientDosingPlaceValue =
                    recipeBase.DosingPlaces.FirstOrDefault(x => x.IngredientId == material.Id);

                if (ingredientDosingPlaceValue == null)
                {
                    ingredientDosingPlaceValue = new IngredientDosingPlaceValue
                    {
                        IngredientId = material.Id
                    };
                    recipeBase.DosingPlaces.Add(ingredientDosingPlaceValue);
                }

                ingredientDosingPlaceValue.DosingPlaceValues =
                    new NorrorelObservableCollection<DosingPlaceValue> { new DosingPlaceValue(dosingPlaceId.Value, 100) };
            }


            // Setting the flag makes a later call skip this constraint, so an edited split is not
            // overwritten by the default.
            material.ShouldSkipLoadOfDefaultDosingPlace = true;
        }
    }

    /// <summary>
    /// Flags every ingredient constraint of each main formula that is a RecipeBase and of its
    /// included sub-formulas, so ApplyDosingPlaceProperty leaves their existing splits alone.
    /// </summary>
    public static void SetDosingPlaceFlagForExistingMaterialConstraints(
        IEnumerable<Domain.DomainObjects.Formulas.Formula>? mainFormulas)
    {
        foreach (var formula in mainFormulas)
        {
            if (formula is RecipeBase recipeBase)
            {
                SetSkipLoad(recipeBase);
            }

            formula.SetDosingPlaceFlagForIncludedSubFormulas();
        }
    }
    
    public static void SetDosingPlaceFlagForIncludedSubFormulas(this Domain.DomainObjects.Formulas.Formula formula)
    {
        foreach (var recipeBase in formula.IncludedSubFormulas)
        {
            SetSkipLoad(recipeBase);
        }
    }

    /// <summary>
    /// Sets the flag on every ingredient constraint without touching DosingPlaces or checking for a
    /// dimension.
    /// </summary>
    private static void SetSkipLoad(RecipeBase recipeBase)
    {
        var providedMaterials = recipeBase.FormulaMaterialConstraints.Where(x => x.IsIngredient);
        foreach (var material in providedMaterials)
        {
            material.ShouldSkipLoadOfDefaultDosingPlace = true;
        }
    }
}
