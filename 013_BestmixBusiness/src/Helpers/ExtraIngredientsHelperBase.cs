/*
 * Applies a set of extra ingredient values to a formula's composition in place, under one of
 * several strategies: add on top and rescale so the amounts still sum to the same total, add on
 * top and grow a recipe's total weight, add as part of the existing amount by reducing one
 * material or all others proportionally, add amounts derived from a nutrient target, or rebuild
 * the composition entirely. Every strategy creates missing composition entries through
 * GetOrCreateCompositionValue, which also records their domain keys and builds matching material
 * constraints. Subclasses supply the nutrient analysis and receive the new constraints through
 * AddMaterials. Each strategy calls AddMaterials only when at least one material was newly added,
 * and its bool result reports exactly that, not whether any amounts changed.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers;
/// <summary>
/// Base for formula-specific helpers; TFormula must expose the composition, batch weight and
/// material constraints that every strategy below reads and rewrites.
/// </summary>
public abstract class ExtraIngredientsHelperBase<TFormula>
    where TFormula : IHasAddIngredientsFromProductMaster
{
    /// <summary>
    /// Shared services used for list-object caching and for calling API functions when a product
    /// has to be looked up.
    /// </summary>
    protected readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Constraint type given to every composition value and material constraint this helper
    /// creates.
    /// </summary>
    protected readonly string _defaultConstraintTypeName;
    protected readonly TFormula _formula;
    /// <summary>
    /// Holds only the extra values whose Value is set; SingleMaterialCompensation removes entries
    /// from it, so later calls on the same instance see the reduced set.
    /// </summary>
    protected readonly ExtraIngredientValueCollection _extraIngredientValueCollection;
    /// <summary>
    /// Domain keys of every composition value this instance has added, accumulated across calls; it
    /// is emptied only by the rollback in the nutrient-based add-as-part strategy.
    /// </summary>
    protected List<string> AddedCompositionValueDomainKeys { get; set; } = [];
    /// <summary>
    /// Supplies per-ingredient nutrient analyses; only the two nutrient-value strategies await it.
    /// </summary>
    protected abstract Task<List<IngredientAnalysisValues>> GetIngredientAnalysis();

    public ExtraIngredientsHelperBase(IBestmixSharedBusinessServices businessServices, string defaultConstraintTypeName, TFormula formula, ExtraIngredientValueCollection extraIngredientValueCollection)
    {
        _businessServices = businessServices;
        _defaultConstraintTypeName = defaultConstraintTypeName;
        _formula = formula;
        // Entries with a null Value are dropped here, so the strategies can treat Value as
        // present, although they still guard it with null defaults.
        _extraIngredientValueCollection = new ExtraIngredientValueCollection(extraIngredientValueCollection?.Where(x => x.Value is not null));
    }

    /// <summary>
    /// The batch weight grows by the added amounts, and then the whole composition is scaled back
    /// by old/new batch weight, so the composition sum stays equal to total. Example: batch 1000,
    /// total 100, one 2% extra adds 20, giving a new batch of 1020. The extra's entry gets
    /// 20/1000*100 = 2, and scaling by 1000/1020 brings the sum of 102 back to 100, with the extra
    /// at about 1.96.
    /// </summary>
    public async Task<bool> AddOnTopBatchWeightIsAdjusted(double? totalWeight = null)
    {
        // A batch weight of zero is not handled specially; the amount conversions below divide by
        // it.
        var batchWeight = _formula.BatchWeight ?? 0; // the current batch weight
        var mainComposition = _formula.Composition;  // the current  composition
        // A caller-supplied totalWeight replaces the computed sum as the scale of the composition
        // units.
        var total = totalWeight ?? mainComposition.Sum(x => x.AmountAbsolute ?? 0); // the current sum of ingredient amounts

        var addedMaterialConstraints = new List<MaterialConstraint>();
        var newBatchWeight = batchWeight;
        // Loads the list ingredients for all extra ids in one call ahead of the loop, which reads
        // each value's Ingredient.
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            // Only extras without an enzyme type, or with the phytase enzyme type, are applied;
            // other enzyme extras are skipped here and in every strategy below.
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                // A percentual value is a fraction of the batch, so 0.02 on a batch of 1000 gives
                // 20; otherwise Value is already an absolute batch amount.
                var toAddAmount = (extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value) : extraIngredientValue.Value) ?? 0;
                newBatchWeight += toAddAmount;
                // Converts the batch amount into composition units (share of batch times total)
                // before adding it to any existing amount.
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute.GetValueOrDefault() + toAddAmount / batchWeight * total;
            }
        }
        // compensating amounts above so the batchweight remains the same.
        foreach (var compositionValue in mainComposition)
        {
            // Entries with a null amount stay null, because nullable multiplication propagates
            // null.
            compositionValue.AmountAbsolute = compositionValue.AmountAbsolute * (batchWeight / newBatchWeight);
        }
        _formula.BatchWeight = newBatchWeight;
        // The override is updated only when one is already set, so an absent override stays
        // absent.
        if (_formula.BatchWeightOverride is not null) _formula.BatchWeightOverride = newBatchWeight;

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds the amounts directly in absolute units and raises the recipe's total weight by their
    /// sum, with no rescaling of other entries. Example: total 500 and a 10% extra adds 50 to that
    /// entry and sets TotalWeight to 550.
    /// </summary>
    public async Task<bool> AddOnTopTotalWeightIsAdjusted(double? totalWeight = null)
    {
        // The formula is expected to be a Recipe here; the composition and total weight are read
        // through the cast.
        var recipe = _formula as Recipe; // adding to total weight only works for recipes
        var total = totalWeight ?? recipe.TotalWeight ?? 0;
        var mainComposition = recipe.Composition;

        var addedMaterialConstraints = new List<MaterialConstraint>();
        var newTotalWeight = total;
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                // Percentual values are fractions of the total weight rather than of the batch
                // weight.
                var toAddAmount = (extraIngredientValue.IsPercentual ? (total * extraIngredientValue.Value) : extraIngredientValue.Value) ?? 0;
                newTotalWeight += toAddAmount;
                // The sum is nullable, so an existing entry with a null amount stays null; entries
                // created by GetOrCreateCompositionValue start at 0.
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + toAddAmount;
            }
        }
        recipe.TotalWeight = newTotalWeight;

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the extra amounts out of whichever composition entry currently has the largest amount,
    /// ingredient or not.
    /// </summary>
    public async Task<bool> AddAsPartHighestAmountMaterialIsAdjusted(double? totalWeight = null)
    {
        var mainIngredients = _formula.Composition.Where(x => x.IsIngredient);
        // Caches both the extras and the existing ingredients; the existing ingredients are used
        // here only for this cache call.
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([
            .._extraIngredientValueCollection.Select(x => x.Id),
            .. mainIngredients.Select(x => x.Id)
        ]);

        // First throws on an empty composition; ties keep the composition's order, because
        // OrderByDescending is stable.
        var highestValueCompositionValue = _formula.Composition
            .OrderByDescending(x => x.AmountAbsolute)
            .First();
        return SingleMaterialCompensation(highestValueCompositionValue, totalWeight);
    }

    /// <summary>
    /// Adds each extra and then rescales every non-extra entry so that the whole composition again
    /// sums to total. Example: total 100, batch 1000, and a new 5% extra gets 5. The added share is
    /// 0.05 and the remaining share is 1.0, so the factor is 95/100 = 0.95 and the remaining
    /// entries sum to 95.
    /// </summary>
    public async Task<bool> AddAsPartMaterialsAreProportionallyAdjusted(double? totalWeight = null)
    {
        var batchWeight = _formula.BatchWeight ?? 0; // the current batch weight
        var mainComposition = _formula.Composition;  // the current  composition
        var total = totalWeight ?? mainComposition.Sum(x => x.AmountAbsolute ?? 0); // the current sum of ingredient amounts
        // Picks which conversion formula is used below; for a non-zero batch weight both branches
        // yield the same amount in composition units.
        var isAbsolute = _formula.HasAbsoluteComposition;

        var addedMaterialConstraints = new List<MaterialConstraint>();

        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                if (extraIngredientValue.IsPercentual)
                {
                    // A percentual extra that already has a non-zero amount is increased by
                    // Value*total and skips the branches below.
                    if (compositionValueToAddOrUpdate.AmountAbsolute is not null && compositionValueToAddOrUpdate.AmountAbsolute != 0)
                    {
                        compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + (extraIngredientValue.Value.GetValueOrDefault() * total);
                        continue;
                    }
                }

                if (isAbsolute)
                {
                    compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + ((extraIngredientValue.IsPercentual ? (extraIngredientValue.Value.GetValueOrDefault() * total) : (extraIngredientValue.Value.GetValueOrDefault() / batchWeight * total)));
                }
                else
                {
                    // For the non-absolute case the amount is first expressed in batch units, then
                    // converted; 0.05 of batch 1000 is 50, and 50/1000*100 = 5.
                    var amountAbsoluteToAdd = (extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value) : extraIngredientValue.Value) ?? 0;
                    compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + amountAbsoluteToAdd / batchWeight * total;
                }
            }
        }

        // compensating amounts above proportionally, but keeping 100% as a total
        var extraIngredientValuesIds = _extraIngredientValueCollection.Select(x => x.Id);
        // Extra entries are matched by ingredient id against the extra ids, so an existing entry
        // for the same ingredient counts as added, not as remaining.
        var sumAddedProportion = mainComposition
            .Where(x => extraIngredientValuesIds.Contains(x.IngredientId))
            .Sum(x => x.AmountAbsolute / total);
        var remainingCompositionValues = mainComposition
            .Where(x => !extraIngredientValuesIds.Contains(x.IngredientId))
            .ToList();
        // Share of total still held by the non-extra entries after the additions; it is the
        // denominator of the factor.
        var oldTotal = remainingCompositionValues
            .Sum(x => x.AmountAbsolute / total);
        // The factor equals (1 - added share) / remaining share; the factors of 100 cancel out.
        var factor = (100 - sumAddedProportion * 100) / (oldTotal * 100);
        remainingCompositionValues.ForEach(x => x.AmountAbsolute = x.AmountAbsolute * factor);

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The first item of the result is the compensation result; the second tells whether a floater
    /// constraint exists. Without a floater nothing changes and (false, false) is returned.
    /// </summary>
    public async Task<(bool, bool)> AddAsPartFloaterMaterialIsAdjusted(double? totalWeight = null)
    {
        var mainComposition = _formula.Composition;
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);

        var floaterMaterial = _formula.MaterialConstraints.FirstOrDefault(x => x.IsFloater);
        if (floaterMaterial == null)
        {
            return (false, false);
        }

        // The floater is found in the composition by the constraint's domain key, so constraint
        // and composition value share a key.
        var floaterCompositionValue = mainComposition.GetByDomainKey(floaterMaterial.DomainKey);
        return (SingleMaterialCompensation(floaterCompositionValue, totalWeight), true);
    }

    /// <summary>
    /// Each extra takes its amount from the composition entry whose ingredient id matches
    /// IngredientToReplaceId, keeping the overall total unchanged. Extras whose replaced entry is
    /// missing, or holds less than the amount needed, are skipped individually.
    /// </summary>
    public async Task<bool> AddAsPartSelectedIngredientIsAdjusted()
    {
        var batchWeight = _formula.BatchWeight ?? 0;
        var mainComposition = _formula.Composition;
        // Always uses the current sum of amounts; this strategy takes no external total.
        var total = mainComposition.Sum(x => x.AmountAbsolute ?? 0);

        var addedMaterialConstraints = new List<MaterialConstraint>();

        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                double? toAddAmount = null;
                // Converts Value into composition units according to its value type; any other
                // type name throws before the replaced entry is looked up.
                switch (extraIngredientValue.ValueTypeName)
                {
                    case "Batch":
                        // Batch values are absolute batch amounts: 20 on a batch of 1000 with
                        // total 100 gives 2.
                        toAddAmount = extraIngredientValue.Value / batchWeight;
                        toAddAmount = toAddAmount * total;
                        break;
                    case "Percentual":
                        toAddAmount = extraIngredientValue.Value * total;
                        break;
                    // This amount is provisional; it is rescaled below against the replaced
                    // entry's own amount.
                    case "RelativePercentage":
                        toAddAmount = extraIngredientValue.Value * total;
                        break;
                    default:
                        throw new NotImplementedException($"ExtraIngredientAction {extraIngredientValue.ValueTypeName} hasn't been implemented yet.");
                }

                var compositionValue = mainComposition.FirstOrDefault(x => x.IngredientId == extraIngredientValue.IngredientToReplaceId);
                if (compositionValue is null)
                {
                    continue;
                }
                if (extraIngredientValue.ValueTypeName == "RelativePercentage")
                {
                    // Turns the share of total into a share of the replaced entry: value 0.1,
                    // total 100 and replaced amount 40 give 10, then 40*10/100 = 4.
                    toAddAmount = compositionValue.AmountAbsolute * toAddAmount / total;
                }
                // Skipping here leaves the replaced entry untouched and creates no entry for the
                // extra.
                if (compositionValue.AmountAbsolute < toAddAmount)
                {
                    continue;
                }

                compositionValue.AmountAbsolute = compositionValue.AmountAbsolute - toAddAmount.GetValueOrDefault();
                // The extra's entry is created only after the reduction succeeds, so skipped
                // extras add no placeholder entries or constraints.
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + toAddAmount;
            }
        }

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Derives each extra's batch amount from a nutrient target, then takes the combined amount out
    /// of the floater, or out of the largest ingredient when there is no floater. If that entry
    /// cannot cover the combined amount, the additions are rolled back and false is returned.
    /// </summary>
    public async Task<bool> AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted()
    {
        var batchWeight = _formula.BatchWeight ?? 0;
        var mainComposition = _formula.Composition;
        var total = mainComposition.Sum(x => x.AmountAbsolute ?? 0);

        double? totalAmountAbsoluteToBeAdded = 0;
        // Keyed by composition domain key; Dictionary.Add throws when two applied extras resolve
        // to the same material.
        Dictionary<string, double?> ingredientIdByValueToAdd = [];
        var addedMaterialConstraints = new List<MaterialConstraint>();

        var mainIngredients = _formula.Composition.Where(x => x.IsIngredient);
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([
            .. _extraIngredientValueCollection.Select(x => x.Id),
            .. mainIngredients.Select(x => x.Id)
        ]);

        var floaterMaterial = _formula.MaterialConstraints.FirstOrDefault(x => x.IsFloater);
        // Without a floater the largest ingredient is chosen, and ties are broken by material code
        // so the choice is deterministic; First throws when there are no ingredients.
        var compositionValueToReduce = floaterMaterial is null ? mainIngredients.OrderByDescending(x => x.AmountAbsolute).ThenBy(x => x.Material.Code).First() : mainComposition.GetByDomainKey(floaterMaterial.DomainKey);

        // The analysis is fetched once and shared by all extras.
        var analysis = await GetIngredientAnalysis();
        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                // Entries are created up front with amount 0, so the rollback and zero-amount
                // cleanup below have something to remove.
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                var amountToAdd = CalculateAmountToAddBasedOfRequiredNutrientValue(analysis, compositionValueToAddOrUpdate, extraIngredientValue, batchWeight);
                // Accumulates in composition units, while the dictionary keeps the raw batch
                // amount; a null amount contributes 0.
                totalAmountAbsoluteToBeAdded += amountToAdd.GetValueOrDefault() / batchWeight * total;
                ingredientIdByValueToAdd.Add(compositionValueToAddOrUpdate.DomainKey, amountToAdd);
            }
        }

        if (compositionValueToReduce.AmountAbsolute < totalAmountAbsoluteToBeAdded)
        {
            // Removes every composition value this instance has added so far, including any from
            // earlier calls, and forgets their keys.
            mainComposition.RemoveByDomainKey(AddedCompositionValueDomainKeys);
            addedMaterialConstraints.Clear();
            AddedCompositionValueDomainKeys.Clear();
            return false;
        }

        foreach (var idByValue in ingredientIdByValueToAdd)
        {
            var compositionValueToAddOrUpdate = mainComposition.GetByDomainKey(idByValue.Key);

            // Same conversion as the running total above, so the sum of these values equals the
            // amount taken from the reduced entry.
            var value = (idByValue.Value / batchWeight) * total;
            // A placeholder that would stay at zero is removed together with its pending
            // constraint, so no empty material is added; a pre-existing entry with a non-zero
            // amount is kept.
            if ((value is not null && value != 0) || (compositionValueToAddOrUpdate.AmountAbsolute is not null && compositionValueToAddOrUpdate.AmountAbsolute != 0))
            {
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + value.GetValueOrDefault();
            }
            else
            {
                mainComposition.RemoveByDomainKey(idByValue.Key);
                var materialToRemove = addedMaterialConstraints.FirstOrDefault(x => x.DomainKey == idByValue.Key);
                addedMaterialConstraints.Remove(materialToRemove);
            }
        }

        // The reduction happens after all additions, and the check above guarantees it does not go
        // below zero.
        compositionValueToReduce.AmountAbsolute = compositionValueToReduce.AmountAbsolute - totalAmountAbsoluteToBeAdded.GetValueOrDefault();

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Nutrient-driven variant of adding on top: batch weight grows by each derived amount, and
    /// then all entries are scaled by old/new batch weight so the composition sum stays equal to
    /// the starting sum.
    /// </summary>
    public async Task<bool> AddOnTopViaNutrientValueBatchWeightIsAdjusted()
    {
        var batchWeight = _formula.BatchWeight ?? 0; // the current batch weight
        var mainComposition = _formula.Composition;  // the current  composition
        var total = mainComposition.Sum(x => x.AmountAbsolute ?? 0); // the current sum of ingredient amounts
        var newBatchWeight = batchWeight;

        var addedMaterialConstraints = new List<MaterialConstraint>();

        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Select(x => x.Id)]);
        var analysis = await GetIngredientAnalysis();

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
                var toAddAmount = CalculateAmountToAddBasedOfRequiredNutrientValue(analysis, compositionValueToAddOrUpdate, extraIngredientValue, batchWeight);
                // Added before the zero check below; a null or zero amount leaves the batch weight
                // unchanged anyway.
                newBatchWeight += toAddAmount.GetValueOrDefault();
                // A new or existing entry with no amount and nothing to add is removed along with
                // any constraint created for it in this call.
                if ((toAddAmount is null or 0) && (compositionValueToAddOrUpdate.AmountAbsolute is null or 0))
                {
                    mainComposition.RemoveByDomainKey(compositionValueToAddOrUpdate.DomainKey);
                    var materialToRemove = addedMaterialConstraints.FirstOrDefault(x => x.DomainKey == compositionValueToAddOrUpdate.DomainKey);
                    addedMaterialConstraints.Remove(materialToRemove);
                    continue;
                }

                // Same conversion as in AddOnTopBatchWeightIsAdjusted: batch amount / batch weight
                // * total.
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + toAddAmount.GetValueOrDefault() / batchWeight * total;
            }
        }

        // compensating amounts above so the batchweight remains the same.
        foreach (var compositionValue in mainComposition)
        {
            // Applies to all entries, existing and new, so the added share is diluted to its
            // target share of the new batch.
            compositionValue.AmountAbsolute = compositionValue.AmountAbsolute * (batchWeight / newBatchWeight);
        }
        _formula.BatchWeight = newBatchWeight;
        if (_formula.BatchWeightOverride is not null) _formula.BatchWeightOverride = newBatchWeight;

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns batchWeight * Value / nutrient content of the ingredient. Example: content 500,
    /// target Value 5 and batch 1000 give a percentage of 100, a factor of 0.01 and an amount of
    /// 10. When the ingredient or nutrient is missing from the analysis, the result is null.
    /// Requires NutrientId to be set, because .Value on an empty nullable throws.
    /// </summary>
    private double? CalculateAmountToAddBasedOfRequiredNutrientValue(List<IngredientAnalysisValues> ingredientsAnalysis, CompositionValue compositionValueToAddOrUpdate, ExtraIngredientValue extraIngredientValue, double batchWeight)
    {
        var nutrientIngredient = ingredientsAnalysis.FirstOrDefault(x => x.IngredientId == compositionValueToAddOrUpdate.IngredientId);
        var nutrientValue = nutrientIngredient?.Analysis?.GetByNutrientId(extraIngredientValue.NutrientId.Value)?.ValueOnProduct;

        // Ratio of the ingredient's nutrient content to the required value; a null content makes
        // every following step null.
        var percentageOnIngredient = nutrientValue / extraIngredientValue.Value;
        var adjustFactor = 1 / percentageOnIngredient; // adjust factor to be used to calculate the % of the ingredient present. Most of the time > 1

        var amountToAdd = batchWeight * adjustFactor;

        return amountToAdd;
    }

    /// <summary>
    /// Empties the composition, and for products also their formula constraints, then fills it with
    /// the extras as fractions of the batch. Any gap to a sum of 1 goes into the largest entry, and
    /// everything is then multiplied by the evaporation factor. Returns false when that gap cannot
    /// be absorbed within 0..1; the composition keeps the partly built values.
    /// </summary>
    public async Task<bool> ReplaceEntireComposition(OverwritableCollection<Bestmix.Domain.DomainObjects.Formulas.Product> products, GenerateProductArg generateProductArg)
    {
        // Only ingredient extras are cached; product extras are resolved through
        // CreateProductCompositionValue.
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>([.. _extraIngredientValueCollection.Where(x => x.IsIngredient).Select(x => x.Id)]);

        var batchWeight = _formula.BatchWeight ?? 0; // the current batch weight
        var mainComposition = _formula.Composition;  // the current  composition
        mainComposition.Clear();
        (_formula as Bestmix.Domain.DomainObjects.Formulas.Product)?.FormulaMaterialConstraints.Clear();
        var addedMaterialConstraints = new List<MaterialConstraint>();

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            // Non-phytase enzyme ingredients are skipped; product extras always pass this check.
            if (extraIngredientValue.IsIngredient && extraIngredientValue.Ingredient.EnzymeTypeName is not null && !extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                continue;
            }

            CompositionValue compositionValueToAddOrUpdate = null;
            if (extraIngredientValue.IsIngredient)
            {
                compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);
            }
            else
            {
                // May return null when no active product exists for the master id; such extras are
                // then left out.
                compositionValueToAddOrUpdate = await CreateProductCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints, products, generateProductArg);
            }

            if (compositionValueToAddOrUpdate != null)
            {
                var toAddAmount = (extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value) : extraIngredientValue.Value) ?? 0;
                // Stored as a fraction of the batch: 0.3 percentual gives 0.3, and an absolute 300
                // on a batch of 1000 also gives 0.3.
                compositionValueToAddOrUpdate.AmountAbsolute = toAddAmount / batchWeight;
            }
        }

        var compositionSum = mainComposition.Sum(x => x.AmountAbsolute ?? 0);
        const double neededValue = 1;
        // Comparison uses a tolerance, so small floating-point drift does not trigger the
        // correction.
        if (!compositionSum.EqualsWithinTolerance(neededValue))
        {
            //adding the missing part into the ingredient with the highest percentage 
            var highestMaterialConstraint = mainComposition.OrderByDescending(x => x.AmountAbsolute).FirstOrDefault();

            if (highestMaterialConstraint is not null)
            {
                // Example: entries 0.6 and 0.3 sum to 0.9, so 0.1 is added to the 0.6 entry,
                // making it 0.7.
                var differentialBatchPercentageToAdd = neededValue - compositionSum;
                // The corrected amount must stay within 0..1 within tolerance; otherwise the
                // method stops and returns false before the evaporation step and AddMaterials.
                if (!(highestMaterialConstraint.AmountAbsolute.Value + differentialBatchPercentageToAdd).LessThanWithinTolerance(0) && !(highestMaterialConstraint.AmountAbsolute.Value + differentialBatchPercentageToAdd).GreaterThanWithinTolerance(neededValue))
                {
                    highestMaterialConstraint.AmountAbsolute = highestMaterialConstraint.AmountAbsolute + differentialBatchPercentageToAdd;
                }
                else
                {
                    return false;
                }
            }
        }

        // Non-product formulas use a factor of 1, leaving amounts unchanged; with 1.1, the amounts
        // 0.7 and 0.3 become 0.77 and 0.33.
        var evaporationFactor = (_formula as Bestmix.Domain.DomainObjects.Formulas.Product)?.EvaporationFactor ?? 1;
        foreach (var composition in mainComposition)
        {
            composition.AmountAbsolute = composition.AmountAbsolute * evaporationFactor;
        }

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes extras whose converted amount exactly equals the target's amount, then subtracts the
    /// combined amount of the remaining extras from the target and adds each extra's share. Returns
    /// false with no composition change when the target is too small, but the removal of matching
    /// extras from the shared collection persists.
    /// </summary>
    private bool SingleMaterialCompensation(CompositionValue compositionValueToReduce, double? totalWeight = null)
    {
        var batchWeight = _formula.BatchWeight ?? 0;
        var mainComposition = _formula.Composition;
        var total = totalWeight ?? mainComposition.Sum(x => x.AmountAbsolute ?? 0);

        var addedMaterialConstraints = new List<MaterialConstraint>();
        List<ExtraIngredientValue> validExtraIngredientValues = [];

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            // Unlike the public strategies, a null Ingredient here counts as a non-enzyme extra
            // instead of throwing.
            if (extraIngredientValue.Ingredient?.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var addedAmount = (extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value) : extraIngredientValue.Value) ?? 0;
                // object.Equals on the boxed nullable values, so the match must be exact; two
                // nulls also count as equal.
                if (Equals(((addedAmount / batchWeight) * total), compositionValueToReduce.AmountAbsolute))
                {
                    validExtraIngredientValues.Add(extraIngredientValue);
                }
            }
        }
        _extraIngredientValueCollection.RemoveRange(validExtraIngredientValues);

        var toBeAdditiveAmount = _extraIngredientValueCollection
            .Where(extraIngredientValue => extraIngredientValue.Ingredient?.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            .Aggregate<ExtraIngredientValue, double?>(0, (current, extraIngredientValue) => current + (extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value) : extraIngredientValue.Value));

        var amountToReduce = (toBeAdditiveAmount / batchWeight) * total;
        // With a null amount the comparison is false and the subtraction below uses 0.
        if (compositionValueToReduce.AmountAbsolute < amountToReduce)
        {
            return false;
        }
        compositionValueToReduce.AmountAbsolute = compositionValueToReduce.AmountAbsolute - amountToReduce.GetValueOrDefault();

        foreach (var extraIngredientValue in _extraIngredientValueCollection)
        {
            if (extraIngredientValue.Ingredient?.EnzymeTypeName is null || extraIngredientValue.Ingredient.EnzymeTypeName.Equals(BestmixEnzymeType.Phytase.Name))
            {
                var compositionValueToAddOrUpdate = GetOrCreateCompositionValue(extraIngredientValue, mainComposition, addedMaterialConstraints);

                double toAddAmount = extraIngredientValue.IsPercentual ? (batchWeight * extraIngredientValue.Value.GetValueOrDefault()) : extraIngredientValue.Value.GetValueOrDefault();
                // Example: batch 1000, total 100 and a 2% extra give 20, then 2 added to the
                // extra's entry; the target was reduced by the same total beforehand.
                var toAddAbsoluteAmount = toAddAmount / batchWeight * total;
                compositionValueToAddOrUpdate.AmountAbsolute = compositionValueToAddOrUpdate.AmountAbsolute + toAddAbsoluteAmount;
            }
        }

        if (addedMaterialConstraints.Any())
        {
            AddMaterials(addedMaterialConstraints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a candidate only to obtain the domain key for this material type and id. An existing
    /// entry is returned unchanged, without the candidate's unit or visual quantity. Otherwise the
    /// candidate is added at amount 0, its key recorded, and an enabled material constraint queued
    /// for AddMaterials.
    /// </summary>
    private CompositionValue GetOrCreateCompositionValue(ExtraIngredientValue extraIngredientValue, CompositionValueCollection mainComposition, List<MaterialConstraint> addedMaterialConstraints)
    {
        var compositionValue = new CompositionValue(extraIngredientValue.MaterialTypeName, extraIngredientValue.Id)
        {
            AmountAbsolute = 0,
            ConstraintTypeName = _defaultConstraintTypeName,
            QuantityUnitId = extraIngredientValue.QuantityUnitId,
            VisualQuantity = extraIngredientValue.VisualQuantity
        };
        var compositionValueToAddOrUpdate = mainComposition.GetByDomainKey(compositionValue.DomainKey);
        if (compositionValueToAddOrUpdate is null)
        {
            mainComposition.Add(compositionValueToAddOrUpdate = compositionValue);
            AddedCompositionValueDomainKeys.Add(compositionValue.DomainKey);
            addedMaterialConstraints.Add(new MaterialConstraint(extraIngredientValue.MaterialTypeName, extraIngredientValue.Id)
            {
                Use = true,
                ConstraintTypeName = _defaultConstraintTypeName
            });
        }

        return compositionValueToAddOrUpdate;
    }
    /// <summary>
    /// Resolves the product for a product extra, first among the given products by master id and
    /// then through the active-product API function. It always adds a new composition entry,
    /// without checking for an existing one, and returns null when no product is found.
    /// </summary>
    private async Task<CompositionValue> CreateProductCompositionValue(ExtraIngredientValue extraIngredientValue, CompositionValueCollection mainComposition, List<MaterialConstraint> addedMaterialConstraints, OverwritableCollection<Bestmix.Domain.DomainObjects.Formulas.Product> products, GenerateProductArg generateProductArg)
    {
        var productToAdd = products.FirstOrDefault(x => x.ProductMasterId == extraIngredientValue.Id);
        if (productToAdd is null)
        {
            var functionResult = await _businessServices.ExecuteFunction(ApiFunction.GetActiveProductIdByMasterId, new Bestmix.Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithInt(extraIngredientValue.Id));
            // A result that does not parse as an integer means no active product; the method then
            // falls through and returns null.
            if (int.TryParse(functionResult.Result.Json, out var productId))
            {
                FormulaGetFormulasHelper formulaGetFormulasHelper = new(_businessServices);
                FormulaGetFormulasArg formulaGetFormulasArg = new(BestmixDomainType.Product.Name, [productId], false, true);
                var existingProducts = await formulaGetFormulasHelper.GetFormulas<Bestmix.Domain.DomainObjects.Formulas.Product>(formulaGetFormulasArg);
                // Single throws unless exactly one product is returned for the id.
                productToAdd = existingProducts.Single();

                // The loaded product and its included sub-products are registered so the caller's
                // product generation knows about them.
                generateProductArg.ExistingActiveProducts.Add(productToAdd);
                generateProductArg.ExistingActiveProducts.AddRange(productToAdd.IncludedSubProducts);
            }
        }

        if (productToAdd != null)
        {
            var compositionValueForProduct = new CompositionValue(BestmixDomainType.Product.Name, productToAdd.Id)
            {
                AmountAbsolute = 0,
                ConstraintTypeName = _defaultConstraintTypeName
            };
            // Marks the product as used inside another formula.
            productToAdd.IsSubProduct = true;
            mainComposition.Add(compositionValueForProduct);
            AddedCompositionValueDomainKeys.Add(compositionValueForProduct.DomainKey);
            addedMaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Product.Name, productToAdd.Id)
            {
                Use = true,
                ConstraintTypeName = _defaultConstraintTypeName
            });
            return compositionValueForProduct;
        }

        return null;
    }

    /// <summary>
    /// Receives only constraints for materials newly added during the current call, and is called
    /// at most once per strategy call.
    /// </summary>
    protected abstract void AddMaterials(List<MaterialConstraint> addedMaterialConstraints);
}
