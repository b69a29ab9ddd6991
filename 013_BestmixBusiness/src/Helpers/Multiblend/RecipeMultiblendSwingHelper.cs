using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Swing;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed class RecipeMultiblendSwingHelper
{
    private readonly BestmixSharedBusinessServices _businessServices;
    private readonly RecipeMultiblend _entity;

    public RecipeMultiblendSwingHelper(BestmixSharedBusinessServices businessServices, RecipeMultiblend entity)
    {
        _businessServices = businessServices;
        _entity = entity;
    }


    /// <summary>
    /// Calls the server function once for all given dimensions and throws a NorrorelException when
    /// it fails.
    /// </summary>
    public async Task<RecipeMultiblendGetSwingDataForOptimizeResult> GetRecipeSwingData(Dictionary<int, List<int>> recipesForDimension, List<int> dimensionIds)
    {
        using (new StopWatchTimer("RecipeMultiblendGetSwingDataForOptimize - Get deviations and references", NorrorelTrackCategory.Efficiency))
        {

            var arg = new RecipeMultiblendGetSwingDataForOptimizeArg(_businessServices.WorkingDataSet.SwingPeriod, recipesForDimension, dimensionIds);
            var funcResponse = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetSwingDataForOptimize, _entity, arg);
            if (!funcResponse.Success)
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, funcResponse.ReasonFailure);
            }

            return funcResponse.Result.Json.FromJson<RecipeMultiblendGetSwingDataForOptimizeResult>();
        }
    }

    public async Task ApplyRecipeConstraints(RecipeMultiblendGetSwingDataForOptimizeResult recipeSwingData, RecipeMultiblendSharedState sharedState)
    {
        // Retrieve Swing Enabled
        var calculateSwingFromAnimalType = _businessServices.WorkingDataSet.SwingEnabled() &&
                                           _businessServices.WorkingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;

        var swingDeviationsByRecipeIdByDimension = recipeSwingData.SwingDeviationsJsonRecipeIdByDimension;
        var swingDeviationsByAnimalTypeIdByDimension = recipeSwingData.SwingDeviationsJsonAnimalTypeIdByDimension;
        var swingReferencesByRecipeId = recipeSwingData.SwingReferencesByRecipeId;

        //Dimension Data
        var firstDimensionId = sharedState.FirstDimensionId;
        List<int> dimensionIds;

        //If it's initial load and we are in multi dimension mode, load current and future dimensions
        //Otherwise just load current dimension
        if (sharedState.DuringInitialLoad && _entity.IsMultiDimension)
        {
            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);
            dimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId);
        }
        else
        {
            dimensionIds = new List<int>(1) { firstDimensionId };
        }

        foreach (var dimensionId in dimensionIds)
        {
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            // Dimensions without data fall back to an empty map, so their recipes get no
            // deviations.
            var swingDeviationsByRecipeId = swingDeviationsByRecipeIdByDimension.GetValueForKey(dimensionId) ?? new Dictionary<int, string>();
            var swingAnimalTypeDeviationsPerDimension = swingDeviationsByAnimalTypeIdByDimension.GetValueForKey(dimensionId) ?? new Dictionary<int, string>();
            var mainRecipes = dimensionData.Formulas.Values.Where(formula => formula.Model.IsMainRecipe);
            // The map is built only in animal type mode, because only ParallelAddRecipeDeviations
            // reads it there.
            var animalTypeIdByRecipeId = calculateSwingFromAnimalType ? mainRecipes.ToDictionary(x => x.Id, x => x.AnimalTypeId) : null;
            var swingDeviationsByRecipeIdConcurrent = new ConcurrentDictionary<int, SwingDeviations>();

            // Deviations are parsed in parallel, so the target must be a concurrent dictionary;
            // TryAdd keeps the first value if a recipe id appears twice.
            Parallel.ForEach(swingDeviationsByRecipeId, new ParallelOptions(), kv
                => ParallelAddRecipeDeviations(kv, calculateSwingFromAnimalType, animalTypeIdByRecipeId, swingAnimalTypeDeviationsPerDimension, swingDeviationsByRecipeIdConcurrent));

            foreach (var recipe in mainRecipes)
            {
                if (swingReferencesByRecipeId.TryGetValue(recipe.Id, out var swingReferences))
                {
                    var productsForThisRecipe = recipe.MaterialConstraints
                        .Where(mc => mc.IsProduct)
                        .Select(mc => dimensionData.Formulas.GetValueForKey(mc.MaterialTypedId))
                        .ToDictionary(product => product.ProductMasterId, product => product.Id);

                    recipe.SwingUseConstraints = true;
                    // A recipe with references but no deviations entry for this dimension gets
                    // null deviations.
                    swingDeviationsByRecipeIdConcurrent.TryGetValue(recipe.Id, out var swingDeviations);
                    recipe.SwingConstraints = SwingConstraintsCalculations.CalculateConstraints(swingDeviations, swingReferences, productsForThisRecipe, _businessServices.WorkingDataSet.SwingBasedOnTypeName, calculateSwingFromAnimalType, recipe.MaterialConstraints, true);
                    dimensionData.DimensionFormulaRelatedData.SwingReferencesByRecipeId.TryAdd(recipe.Id, swingReferences); // store in case formula/model is saved from the UI
                    dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.TryAdd(recipe.Id, swingDeviations); // store in case formula/model is saved from the UI
                }
            }
        }
    }

    private static void ParallelAddRecipeDeviations(KeyValuePair<int, string> kv, bool calculateSwingFromAnimalType, Dictionary<int, int> animalTypeIdByRecipeId,
        Dictionary<int, string> swingAnimalTypeDeviationsPerDimension, ConcurrentDictionary<int, SwingDeviations> swingDeviationsByRecipeId)
    {
        var recipeId = kv.Key;
        var swingDeviations = kv.Value.FromJson<SwingDeviations>();

        if (calculateSwingFromAnimalType)
        {
            var animalTypeId = animalTypeIdByRecipeId.GetValueForKey(recipeId);
            // A recipe missing from the map gives the default animal type id, which usually finds
            // no deviations.
            var animalTypeSwingDeviations = swingAnimalTypeDeviationsPerDimension.GetValueForKey(animalTypeId)?.FromJson<SwingDeviations>();
            SetActiveAnimalTypeSwingDeviations(animalTypeSwingDeviations?.MaterialDeviations, swingDeviations?.MaterialDeviations);
            SetActiveAnimalTypeSwingDeviations(animalTypeSwingDeviations?.NutrientDeviations, swingDeviations?.NutrientDeviations);
            SetActiveAnimalTypeSwingDeviations(animalTypeSwingDeviations?.ExternalMaterialDeviations, swingDeviations?.ExternalMaterialDeviations);
            // In animal type mode the recipe's own deviations are replaced by the animal type's,
            // merged with the recipe's inactive flags; if the animal type has none this stores
            // null.
            swingDeviations = animalTypeSwingDeviations; //we should be using only animal type for all entities in this case
        }

        swingDeviationsByRecipeId.TryAdd(recipeId, swingDeviations);
    }

    /// <summary>
    /// Set the active animal type swing deviations, which are the deviations set at the recipe level, if requested. Otherwise pass as is
    /// This will be used to compute the recipe constraints
    /// For other entities the deviations set at the animal type level will be used
    /// </summary>
    private static void SetActiveAnimalTypeSwingDeviations<T>(BlobValueCollection<T>? animalTypeSwingDeviations, BlobValueCollection<T>? recipeSwingDeviations)
        where T : BlobValue, IHasSwingDeviation, new()
    {
        // Nothing is merged unless both collections have items.
        if (animalTypeSwingDeviations.IsNotNullOrEmpty() && recipeSwingDeviations.IsNotNullOrEmpty())
        {
            var insertedAnimalTypeDeviations = recipeSwingDeviations
                //Consider only deviations which are not active
                .Where(x => x.SwingDeviation?.Active == false)
                .GroupJoin(animalTypeSwingDeviations,
                    recipeSwingDeviation => recipeSwingDeviation.DomainKey,
                    animalTypeSwingDeviation => animalTypeSwingDeviation.DomainKey,
                    (recipeSwingDeviation, leftJoined) => new { recipeSwingDeviation, leftJoined })
                .SelectMany(
                    a => a.leftJoined.DefaultIfEmpty(),
                    (a, animalTypeSwingDeviation) => new { a.recipeSwingDeviation, animalTypeSwingDeviation })
                .ToList();

            foreach (var joinResult in insertedAnimalTypeDeviations)
            {
                //If animal type tolerance does not exist, add it
                if (joinResult.animalTypeSwingDeviation == null)
                {
                    // The recipe's own object is added, not a copy, so the default type name is
                    // written onto the recipe deviation too.
                    var animalTypeSwingDeviation = joinResult.recipeSwingDeviation;
                    animalTypeSwingDeviation.SwingDeviation.SwingDeviationTypeName ??= SwingDeviation.SwingDeviationTypeNameDefault;
                    animalTypeSwingDeviations.Add(animalTypeSwingDeviation);
                }
                else
                {
                    //Otherwise only update the active value
                    joinResult.animalTypeSwingDeviation.SwingDeviation.Active = joinResult.recipeSwingDeviation.SwingDeviation.Active;
                }
            }
        }
    }

    /// <summary>
    /// Generic helper to avoid using too many if statements in the RecipeMultiblendSwingViewModel
    /// We are copying elements from source to target and we use the factory to create the target if it is null
    /// </summary>
    public static TCollection CopySwingCollection<TItem, TCollection>(IEnumerable<TItem>? source, TCollection? target, Func<TCollection> factory)
        where TCollection : class, ICollection<TItem>
    {
        // A null source leaves the target unchanged, even when the target is null, so the result
        // can be null.
        if (source == null)
            return target;

        target ??= factory();   // ← create only when needed
        // The target is cleared before the copy so it ends up holding exactly the source items.
        target.Clear();
        target.AddRange(source);

        return target;
    }
}
