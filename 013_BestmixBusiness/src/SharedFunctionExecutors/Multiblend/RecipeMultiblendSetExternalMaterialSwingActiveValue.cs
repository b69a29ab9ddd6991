/*
 * Toggles the Active flag of one external-material swing deviation for a main recipe, then
 * recomputes that recipe's swing constraints. It works on client-side shared state handed in as
 * the PassThroughObject. Execute first updates the current dimension: GetUpdatedSwingDeviations
 * flips the flag, then UpdateMainRecipeSwingConstraints rebuilds the main formula's
 * SwingConstraints from the result. A multi-dimension entity must pass a use-flag check across the
 * current and future dimensions, or the call fails. If the current dimension's list entry does not
 * use its own composition constraints, the same two steps then repeat for every other dimension
 * linked to the recipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.Swing;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetExternalMaterialSwingActiveValue))]
public class RecipeMultiblendSetExternalMaterialSwingActiveValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state exists only as an unserialized pass-through object, so a server-side
        // context would never receive it.
        Ensure.That(base.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {"RecipeMultiblendSetExternalMaterialSwingActiveValue"} requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        FormulaDataSetExternalMaterialSwingActiveValueArg arg = args.Json.FromJson<FormulaDataSetExternalMaterialSwingActiveValueArg>(null);
        NorrorelTypedId mainRecipeTypedId = arg.MainFormulaTypedId;
        int constraintId = arg.ConstraintId;
        // The cast expects NewValue to hold a boolean; the same value is applied in every
        // dimension touched below.
        bool newActiveValue = (bool)arg.NewValue;
        // The current dimension is handled first; other dimensions are only touched in the
        // multi-dimension branch.
        int swingDeviationsDimensionId = sharedState.CurrentDimensionId;
        RecipeMultiblendDimensionData swingDeviationsDimensionData = await sharedState.Dimensions.GetDimensionData(swingDeviationsDimensionId);
        SwingDeviations swingDeviations = GetUpdatedSwingDeviations(swingDeviationsDimensionData, mainRecipeTypedId, constraintId, newActiveValue);
        UpdateMainRecipeSwingConstraints(mainRecipeTypedId, swingDeviationsDimensionData, swingDeviations);
        if (base.Entity.IsMultiDimension)
        {
            HashSet<int> dimensionIdsToUpdate = new RecipeMultiblendDimensionHelper(base.Entity).GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
            // The check covers the current and future dimensions from FirstDimensionId, while the
            // propagation further down uses the recipe's own dimension set.
            if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(base.BusinessServices, dimensionIdsToUpdate))
            {
                return FunctionResponse.Fail(new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags), null, null);
            }
            // The toggle propagates to other dimensions only when the current dimension's
            // UseDimensionCompositionConstraints is false.
            if (!base.BusinessServices.ListObjectCache.Get<Bestmix.Domain.ListObjects.ListDimension>(swingDeviationsDimensionId).UseDimensionCompositionConstraints)
            {
                HashSet<int> swingDeviationsDimensionIds = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(mainRecipeTypedId.Id);
                // A null or single-element set skips propagation entirely.
                if (swingDeviationsDimensionIds != null && swingDeviationsDimensionIds.Count > 1)
                {
                    // The current dimension is excluded because it was updated above; the
                    // dimension-data and deviations locals are reused for each remaining
                    // dimension.
                    foreach (int swingDeviationsDimensionId2 in swingDeviationsDimensionIds.Where(id => id != swingDeviationsDimensionId))
                    {
                        swingDeviationsDimensionData = await sharedState.Dimensions.GetDimensionData(swingDeviationsDimensionId2);
                        swingDeviations = GetUpdatedSwingDeviations(swingDeviationsDimensionData, mainRecipeTypedId, constraintId, newActiveValue);
                        UpdateMainRecipeSwingConstraints(mainRecipeTypedId, swingDeviationsDimensionData, swingDeviations);
                    }
                }
            }
        }
        return FunctionResponse.Ok();
    }
    /// <summary>
    /// Builds a throwaway SwingExternalMaterialDeviation only to get the domain key for the
    /// constraint id, then sets Active in place on the matching deviation of the recipe in this
    /// dimension. It returns the recipe's deviations even when no deviation matches, leaving them
    /// unchanged. It returns null when the dimension holds no deviations for the recipe.
    /// </summary>
    private SwingDeviations GetUpdatedSwingDeviations(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId mainRecipeTypedId, int constraintId, bool newActiveValue)
    {
        string domainKey = new SwingExternalMaterialDeviation
        {
            ExternalConstraintId = constraintId
        }.DomainKey;
        SwingDeviations swingDeviations = dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetValueForKey(mainRecipeTypedId.Id);
        SwingDeviation swingDeviation = swingDeviations?.ExternalMaterialDeviations.GetByDomainKey(domainKey)?.SwingDeviation;
        if (swingDeviation != null)
        {
            swingDeviation.Active = newActiveValue;
        }
        return swingDeviations;
    }
    /// <summary>
    /// Replaces the main formula's SwingConstraints with a fresh calculation from this dimension's
    /// deviations and references. consumptionBased is true only when swing is enabled and the
    /// working data set's swing type is AnimalType.
    /// </summary>
    private void UpdateMainRecipeSwingConstraints(NorrorelTypedId mainRecipeTypedId, RecipeMultiblendDimensionData dimensionData, SwingDeviations swingDeviations)
    {
        bool consumptionBased = base.BusinessServices.WorkingDataSet.SwingEnabled() && base.BusinessServices.WorkingDataSet.SwingTypeName == Bestmix.Domain.NorrorelEnums.BestmixSwingType.AnimalType.Name;
        FormulaData mainFormula = dimensionData.Formulas.GetValueForKey(mainRecipeTypedId);
        SwingReferences swingReferences = dimensionData.DimensionFormulaRelatedData.SwingReferencesByRecipeId.GetValueForKey(mainRecipeTypedId.Id);
        // Despite its name, the map goes from each distinct product's ProductMasterId to its
        // formula Id, e.g. a product formula with master 7 and id 42 gives {7: 42}. ToDictionary
        // throws if two product formulas share a ProductMasterId.
        Dictionary<int, int> productRepetitionsBySortIndex = (from x in mainFormula.MaterialConstraints
            where x.IsProduct
            select x.MaterialTypedId).Distinct().Select((NorrorelTypedId typedId) => dimensionData.Formulas.GetValueForKey(typedId)).ToDictionary((FormulaData product) => product.ProductMasterId, (FormulaData product) => product.Id);
        mainFormula.SwingConstraints = SwingConstraintsCalculations.CalculateConstraints(swingDeviations, swingReferences, productRepetitionsBySortIndex, base.BusinessServices.WorkingDataSet.SwingBasedOnTypeName, consumptionBased, mainFormula.MaterialConstraints, includeNotActiveSwing: true);
    }
}
