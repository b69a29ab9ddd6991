/*
 * Turns a formula's ingoing amounts into production batch weights by scaling each share to the
 * batch weight, rounding it by per-material rounding factor, threshold and capacity, and pushing
 * the rounding remainder onto the floater component or, failing that, the heaviest one. A static
 * entry point does this for a product's consolidated composition using a given table of rounding
 * factors. The instance entry point walks the main formula's composition, descending into
 * concentrate and sub-recipe components, and stores weights converted to the user's unit system.
 * Rounding factor, threshold and capacity are each looked up along a fixed chain: own material
 * info, then customer properties, then site-level tables chosen by material type.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using System.Globalization;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaCalculateProductionPropertiesHelper
{
    /// <summary>
    /// Weights, totals and differences closer to zero than this are treated as zero throughout.
    /// </summary>
    private const double _tolerance = 1e-7;

    /// <summary>
    /// Stored weights are rounded to this many decimals when no production rounding is applied, so
    /// tiny float residues do not show.
    /// </summary>
    private const int _roundedWeightDecimals = 6;

    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Root of the formula tree; every sub-recipe and concentrate is looked up through it with
    /// GetSubFormula, and its composition is where the weight walk starts.
    /// </summary>
    private readonly Formula _mainFormula;
    /// <summary>
    /// Formula whose material infos, site data and production properties feed the rounding factor,
    /// threshold and capacity lookups; GetMaterialInfo only returns data when this is the same
    /// object as the main formula.
    /// </summary>
    private readonly Formula _formula;

    public FormulaCalculateProductionPropertiesHelper(IBestmixSharedBusinessServices businessServices, Formula mainFormula, Formula formula)
    {
        _businessServices = businessServices;
        _mainFormula = mainFormula;
        _formula = formula;
    }

    public static void CalculateRoundedPercentagesForProduct(Product product, Dictionary<int, Dictionary<int, string>> roundingFactorsDictionary)
    {
        // An override takes precedence over the normal batch weight; with neither set the batch
        // weight is 0, which makes every weight and percentage 0.
        var batchWeight = product.BatchWeightOverride ?? product.BatchWeight ?? 0;
        var totalIngoingWeight = product.FormulaConsolidatedComposition.Values.Sum(x => x.IngoingWeight ?? 0);
        // The floater key is always built with the concentrate flag false here, so it only matches
        // a non-concentrate composition entry.
        var floaterDomainKey = product.FormulaFloaterId == null
            ? null
            : new CompositionValue(product.FormulaFloaterTypeName, product.FormulaFloaterId.Value, false).DomainKey;
        ConsolidatedCompositionValue? floaterCompositionValue = null;
        ConsolidatedCompositionValue? highestCompositionValue = null;
        double highestRoundedWeight = 0;
        double totalRoundedWeight = 0;
        foreach (var consComp in product.FormulaConsolidatedComposition.Values)
        {
            // A zero total ingoing weight gives zero weights and so avoids dividing by zero.
            var calculatedWeight = Math.Abs(totalIngoingWeight) > _tolerance
                ? (consComp.IngoingWeight / totalIngoingWeight * batchWeight) ?? 0
                : 0;
            // The floater is not rounded; it absorbs the remainder after the loop.
            if (consComp.DomainKey == floaterDomainKey)
            {
                floaterCompositionValue = consComp;
            }
            else 
                if (Math.Abs(calculatedWeight) > _tolerance)
                {
                    // Rounding factors are looked up first by the product's site id and then by
                    // the ingredient id; threshold and capacity are not applied on this path.
                    var signedRoundingFactor = roundingFactorsDictionary.GetValueForKey(product.SiteId)?.GetValueForKey(consComp.IngredientId);
                    calculatedWeight = RoundWeight(calculatedWeight, signedRoundingFactor, null, null)!.Value;
                }
                else
                    if (Math.Abs(calculatedWeight) <= _tolerance)
                {
                    calculatedWeight = 0;
                }
            // The strict comparison keeps the earliest entry on ties, and the first entry is
            // always taken, so the highest value is set whenever the composition is not empty.
            if (highestCompositionValue == null || calculatedWeight > highestRoundedWeight)
            {
                highestRoundedWeight = calculatedWeight;
                highestCompositionValue = consComp;
            }
            consComp.RoundedWeight = calculatedWeight;
            // Only the stored value is cut to six decimals; the running total keeps the unrounded
            // weight, so the remainder is measured against the exact sum.
            if (consComp.RoundedWeight != null) 
                consComp.RoundedWeight = consComp.RoundedWeight.Value.Round(_roundedWeightDecimals, MidpointRounding.AwayFromZero);
            totalRoundedWeight += calculatedWeight;
        }
        // Example: three equal ingoing weights and a batch of 1000 give 333.33 each; with a
        // rounding factor of numeric value 1 and default sign each becomes 333, the total is 999,
        // and with no floater the difference of 1 goes to the first entry, giving 334, 333, 333.
        if (Math.Abs(batchWeight - totalRoundedWeight) > _tolerance)
        {
            var valueToAdjust = floaterCompositionValue ?? highestCompositionValue;
            if (valueToAdjust != null)
                valueToAdjust.RoundedWeight = valueToAdjust.RoundedWeight + (batchWeight - totalRoundedWeight);
        }
        foreach (var consComp in product.FormulaConsolidatedComposition.Values)
        {
            // A zero total only happens when every weight was zero, for example a zero batch
            // weight, so this guard also keeps the division by the batch weight from running on 0.
            if (!totalRoundedWeight.EqualsWithinTolerance(0, 1e-6))
            {
                consComp.Percentage = consComp.RoundedWeight / batchWeight;
            }
            else
            {
                consComp.Percentage = 0;
            }
        }
    }

    /// <summary>
    /// The floater and the heaviest component are tracked by the local walk and used afterwards to
    /// absorb the remainder; the local functions share the batch weight, totals and floater key
    /// through closure, so they must be set before the walk starts.
    /// </summary>
    public async Task CalculateRoundedWeights(bool? applyProductionParametersNullable = null, bool roundProduct = false)
    {
        // A missing flag means production parameters are applied.
        var applyProductionParameters = applyProductionParametersNullable ?? true;
        // Products are only rounded when asked for explicitly; any other formula is always
        // rounded.
        var round = roundProduct || _mainFormula is not Product;
        var unitSystemCompositionCalculator = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var formula = _mainFormula;
        // When the main formula has a concentrate recipe the user may read and a concentrate
        // component exists, batch weight and floater come from that concentrate's sub-formula
        // instead of the main formula.
        if (_mainFormula.ConcentrateRecipeId != null 
            && await _businessServices.SecurityManager.HasEntityPermission(_mainFormula.ConcentrateRecipeId.Value, BestmixDomainType.Recipe, Norrorel.Framework.Enums.EntityPermission.Read))
        {
            var concentrateComponent = _mainFormula.Composition.FirstOrDefault(x => x.IsRecipeBase && x.IsConcentrate);
            if (concentrateComponent != null)
            {
                formula = _mainFormula.GetSubFormula(concentrateComponent.MaterialTypedId);
            }
        }

        var batchWeight = formula.BatchWeightOverride ?? formula.BatchWeight ?? 0;
        var floaterDomainKey = formula.FormulaFloaterId == null
            ? null
            : new CompositionValue(formula.FormulaFloaterTypeName, formula.FormulaFloaterId.Value, formula.FormulaFloaterIsConcentrate).DomainKey;
        // These four locals are written by CalculateCompositionRoundedWeights and read after it
        // returns.
        CompositionValue? floaterCompositionValue = null;
        CompositionValue? highestCompositionValue = null;
        double highestRoundedWeight = 0;
        double totalRoundedWeight = 0;
        await CalculateCompositionRoundedWeights(_mainFormula.Composition, false, 1);

        // Without rounding and without a floater, the unrounded weights already add up, so no
        // adjustment is made.
        if (round || floaterCompositionValue != null)
        {
            if (Math.Abs(batchWeight - totalRoundedWeight) > _tolerance)
            {
                var valueToAdjust = floaterCompositionValue ?? highestCompositionValue;
                if (valueToAdjust != null)
                {
                    // The remainder is worked out in base units and converted before it is added,
                    // because the stored weight is already in the unit system; the heaviest value
                    // is chosen by its base-unit weight.
                    valueToAdjust.VisualRoundedWeight = valueToAdjust.VisualRoundedWeight + unitSystemCompositionCalculator.ConvertValueFromBaseToUnitSystem(batchWeight - totalRoundedWeight);
                    // Only the unrounded path is cut back to six decimals, matching how each
                    // weight was stored in the walk.
                    if (round == false)
                    {
                        if (valueToAdjust.VisualRoundedWeight != null)
                            valueToAdjust.VisualRoundedWeight = valueToAdjust.VisualRoundedWeight.Value.Round(_roundedWeightDecimals, MidpointRounding.AwayFromZero);
                    }
                }
            }
        }

        // Recursive walk; part scales a concentrate's shares by the concentrate's own amount in
        // the main formula, and isConcentrate stops a second descent into nested concentrates.
        async Task CalculateCompositionRoundedWeights(IEnumerable<CompositionValue> composition, bool isConcentrate, double part)
        {
            // Shares are taken against the total of the composition being walked, so a
            // concentrate's components are measured against the concentrate's own total.
            var totalIngoingWeightAbsolute = composition.Sum(x => x.AmountAbsolute ?? 0);

            foreach (var compValue in composition)
            {
                // A concentrate recipe component is replaced by its own components. Example: part
                // 0.2, concentrate total 10, component amount 5 and batch 1000 give 5 × 0.2 / 10 ×
                // 1000 = 100.
                if (!isConcentrate
                    && compValue.IsConcentrate 
                    && compValue.IsRecipeBase)
                {
                    var concentrateFormula = _mainFormula.GetSubFormula(compValue.MaterialTypedId);
                    // When the batch weight already comes from the concentrate, part is 1 so the
                    // concentrate's components fill the whole batch.
                    await CalculateCompositionRoundedWeights(concentrateFormula.Composition, true, formula == _mainFormula ? compValue.AmountAbsolute ?? 0 : 1);
                    continue;
                }
                // When the helper's formula has a concentrate recipe, only concentrate entries get
                // a weight; all others are cleared and left out of the total.
                if (_formula.ConcentrateRecipeId.HasValue && !compValue.IsConcentrate)
                {
                    compValue.VisualRoundedWeight = null;
                    continue;
                }
                var calculatedWeight = Math.Abs(totalIngoingWeightAbsolute) > _tolerance
                            ? (compValue.AmountAbsolute * part / totalIngoingWeightAbsolute * batchWeight) ?? 0
                            : 0;
                // Non-concentrate recipe components have their own sub-formula, whose components
                // also get weights.
                var subFormula = compValue.IsRecipeBase && !compValue.IsConcentrate 
                    ? _mainFormula.GetSubFormula(compValue.MaterialTypedId)
                    : null;
                var subFormulaBatchWeight = subFormula?.BatchWeightOverride ?? subFormula?.BatchWeight ?? 0;
                // Rounding through the sub-formula is only used when rounding and production
                // parameters are on, the sub-formula has a positive batch weight and some material
                // inside it carries a production property.
                var hasSubFormulaAsSoleMaterial = subFormula != null && round && applyProductionParameters && subFormulaBatchWeight > _tolerance && HasSubFormulaAsSoleMaterial(subFormula);
                // Otherwise the sub-formula's component weights are still filled, unrounded,
                // against its own batch weight.
                if (subFormula != null && subFormulaBatchWeight > _tolerance && !hasSubFormulaAsSoleMaterial)
                {
                    CalculateSubFormulaRoundedWeight(subFormula, subFormulaBatchWeight, false);
                }
                // The floater keeps its unrounded weight; if it is a sub-recipe with production
                // properties its inner weights are still rounded.
                if (compValue.DomainKey == floaterDomainKey)
                {
                    floaterCompositionValue = compValue;
                    if (subFormula != null && round && applyProductionParameters && subFormulaBatchWeight > _tolerance
                        && HasSubFormulaAsSoleMaterial(subFormula))
                    {
                        CalculateSubFormulaRoundedWeight(subFormula, subFormulaBatchWeight, true);
                    }
                }
                else if (round && applyProductionParameters && subFormulaBatchWeight > _tolerance && HasSubFormulaAsSoleMaterial(subFormula))
                {
                    // The component takes the ratio of the sub-formula's rounded total to its
                    // batch weight. Example: batch weight 50 rounding to 51 scales a weight of 200
                    // to 204.
                    calculatedWeight *= CalculateSubFormulaRoundedWeight(subFormula, subFormulaBatchWeight, true) / subFormulaBatchWeight;
                }
                else if (round && applyProductionParameters && Math.Abs(calculatedWeight) > _tolerance)
                {
                    // Plain materials are rounded with the helper formula's own rounding factor,
                    // threshold and capacity.
                    var materialInfo = GetMaterialInfo(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate);
                    var rf = GetRoundingFactor(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, _formula);
                    var signedRoundingFactor = rf.Item1;
                    var threshold = GetThreshold(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, _formula);
                    var capacity = GetCapacity(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, _formula);
                    calculatedWeight = RoundWeight(calculatedWeight, signedRoundingFactor, threshold, capacity)!.Value;
                }
                else if (round && Math.Abs(calculatedWeight) <= _tolerance)
                {
                    // Near-zero weights are snapped to exactly 0 when rounding.
                    calculatedWeight = 0;
                }
                // Ties keep the earlier component, as in the static method.
                if (highestCompositionValue == null || calculatedWeight > highestRoundedWeight)
                {
                    highestRoundedWeight = calculatedWeight;
                    highestCompositionValue = compValue;
                }
                // The stored weight is in the user's unit system while the running total stays in
                // base units.
                compValue.VisualRoundedWeight = unitSystemCompositionCalculator.ConvertValueFromBaseToUnitSystem(calculatedWeight)!;
                // rounding visual weight to avoid third representation ========================================
                if (round == false)
                {
                    if (compValue.VisualRoundedWeight != null)
                        compValue.VisualRoundedWeight = compValue.VisualRoundedWeight.Value.Round(_roundedWeightDecimals, MidpointRounding.AwayFromZero);
                }

                // rounding visual weight to avoid third representation ========================================
                totalRoundedWeight += calculatedWeight;
            }
        }

        (string? signedRoundingFactor, double? threshold, double? capacity) GetSubFormulaProductionProperties(RecipeBase subFormula, CompositionValue compValue)
        {
            // Material info is taken from the sub-formula's own infos, keyed by the material's
            // typed id and concentrate flag.
            var materialInfo = subFormula.FormulaMaterialInfos?.GetByDomainKey(new MaterialInfo(compValue.MaterialTypedId, compValue.IsConcentrate).DomainKey);
            var isSameSite = subFormula.SiteId == _mainFormula.SiteId;
            var hasOwnRelatedData = subFormula.FormulaRelatedData != null && !ReferenceEquals(subFormula.FormulaRelatedData, _mainFormula.FormulaRelatedData);
            // Site-level data comes from the helper's formula when the sub-formula is on the same
            // site or has no related data of its own; only a sub-formula on another site with its
            // own data supplies its own.
            Formula dataSource = isSameSite || !hasOwnRelatedData ? _formula : subFormula;
            // A sub-formula on another site without its own data gets no site-level values, only
            // those from its material info.
            var skipSiteLevel = !isSameSite && !hasOwnRelatedData;
            var signedRoundingFactor = GetRoundingFactor(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, dataSource, skipSiteLevel).signedRoundingFactor;
            var threshold = GetThreshold(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, dataSource, skipSiteLevel);
            var capacity = GetCapacity(compValue.MaterialTypeName, compValue.Id, compValue.IsConcentrate, materialInfo, true, dataSource, skipSiteLevel);
            // Any value still missing is filled from the sub-formula's material constraint with
            // the same domain key.
            if (signedRoundingFactor == null || threshold == null || capacity == null)
            {
                var materialConstraint = subFormula.MaterialConstraints?.FirstOrDefault(x => x.DomainKey == compValue.DomainKey);
                if (signedRoundingFactor == null)
                {
                    var stepValue = materialConstraint?.StepValue;
                    // A zero step value is ignored; a non-zero one becomes the rounding factor as
                    // an invariant-culture string.
                    if (stepValue != null && Math.Abs(stepValue.Value) > _tolerance)
                    {
                        signedRoundingFactor = stepValue.Value.ToString(CultureInfo.InvariantCulture);
                    }
                }
                threshold ??= materialConstraint?.ProductionMinimum;
                capacity ??= materialConstraint?.Capacity;
            }
            return (signedRoundingFactor, threshold, capacity);
        }

        // Returns true when any material in the sub-formula, or in a recipe nested inside it, has
        // a non-blank rounding factor, a threshold or a capacity; a null sub-formula or an empty
        // composition gives false.
        bool HasSubFormulaAsSoleMaterial(RecipeBase? sub)
        {
            return sub != null
                && sub.Composition.Any(cv =>
                {
                    if (cv.IsRecipeBase)
                        return HasSubFormulaAsSoleMaterial(_mainFormula.GetSubFormula(cv.MaterialTypedId));
                    var productionProperties = GetSubFormulaProductionProperties(sub, cv);
                    return (!string.IsNullOrWhiteSpace(productionProperties.signedRoundingFactor)
                            || productionProperties.threshold != null
                            || productionProperties.capacity != null);
                });
        }

        // Distributes targetWeight over the sub-formula's components by share, rounds non-floater
        // materials when applyRounding is set, moves the remainder onto one component, stores
        // every component's converted weight and returns the resulting total.
        double CalculateSubFormulaRoundedWeight(RecipeBase? sub, double targetWeight, bool applyRounding = true)
        {
            // With no sub-formula the target is returned unchanged, which lets nested calls fall
            // back to the unscaled amount.
            if (sub == null)
                return targetWeight;
            // A zero total gives every component a weight of 0 rather than dividing by zero.
            var totalAmount = sub.Composition.Sum(x => x.AmountAbsolute ?? 0);
            var floaterDomainKey = sub.FormulaFloaterId == null ? null : new CompositionValue(sub.FormulaFloaterTypeName, sub.FormulaFloaterId.Value, sub.FormulaFloaterIsConcentrate).DomainKey;
            var roundedValues = new List<(CompositionValue, double, double?, bool)>();
            foreach (var compValue in sub.Composition)
            {
                var amount = Math.Abs(totalAmount) > _tolerance
                            ? ((compValue.AmountAbsolute / totalAmount) * targetWeight) ?? 0
                            : 0;
                double? capacity = null;
                bool isFloater = compValue.DomainKey == floaterDomainKey;
                // Nested recipes are handled recursively; with a positive batch weight the share
                // is scaled by the nested rounded-to-batch ratio, otherwise the share itself is
                // distributed inside the nested recipe.
                if (compValue.IsRecipeBase)
                {
                    var subSub = _mainFormula.GetSubFormula(compValue.MaterialTypedId);
                    var bw = subSub?.BatchWeightOverride ?? subSub?.BatchWeight ?? 0;
                    if (subSub != null && bw > _tolerance)
                    {
                        amount *= CalculateSubFormulaRoundedWeight(subSub, bw, applyRounding) / bw;
                    }
                    else
                    {
                        amount = CalculateSubFormulaRoundedWeight(subSub, amount, applyRounding);
                    }
                }
                else if (!isFloater)
                {
                    // Capacity is recorded even without rounding so the remainder step can avoid
                    // pushing a material over it.
                    if (Math.Abs(amount) > _tolerance)
                    {
                        var productionProperties = GetSubFormulaProductionProperties(sub, compValue);
                        capacity = productionProperties.capacity;
                        if (applyRounding)
                        {
                            amount = RoundWeight(amount, productionProperties.signedRoundingFactor, productionProperties.threshold, capacity)!.Value;
                        }
                    }
                    else
                    {
                        amount = 0;
                    }
                }
                roundedValues.Add((compValue, amount, capacity, isFloater));
            }

            // The remainder is also applied when applyRounding is off, in which case it is usually
            // only float noise within tolerance.
            var diff = targetWeight - roundedValues.Sum(e => e.Item2);
            if (Math.Abs(diff) > _tolerance)
            {
                // Only non-recipe components are candidates for taking the remainder.
                var ok = Enumerable.Range(0, roundedValues.Count).Where(i => !roundedValues[i].Item1.IsRecipeBase).ToList();
                var floaterIndex = roundedValues.FindIndex(e => e.Item4);
                if (floaterIndex < 0) // not floater found ==> search for the ingredient to add the differenz
                {
                    // Without a floater, the heaviest candidate that stays within its capacity
                    // after the remainder takes it; ties go to the earlier one because the
                    // ordering is stable. If every candidate would overflow, the first candidate
                    // is used anyway; with no candidate the remainder is dropped. Example: target
                    // 100 over three equal shares rounded to 33 each gives a remainder of 1 added
                    // to the first, so 34, 33, 33.
                    floaterIndex = ok.Where((i) => !(roundedValues[i].Item3 != null && roundedValues[i].Item2 + diff > roundedValues[i].Item3 + _tolerance)).OrderByDescending(i => roundedValues[i].Item2).DefaultIfEmpty(ok.Count > 0 ? ok[0] : -1).First();
                }

                // add the difference
                if (floaterIndex >= 0)
                {
                    var item = roundedValues[floaterIndex];
                    roundedValues[floaterIndex] = (item.Item1, item.Item2 + diff, item.Item3, item.Item4);
                }
            }

            // setting the VisualRoundedWeight for Rezepturkomponenten unter den rezpaturkomponenten
            foreach (var roundedValue in roundedValues)
            {
                // Components of the sub-formula get their weights here in the user's unit system;
                // the caller's own component gets its weight separately.
                roundedValue.Item1.VisualRoundedWeight = unitSystemCompositionCalculator.ConvertValueFromBaseToUnitSystem(roundedValue.Item2)!;
            }

            // The sum includes the remainder, so it equals the target unless no component could
            // take it.
            return roundedValues.Sum(e => e.Item2);
        }

    }

    /// <summary>
    /// Restores stored rounded weights through the composition amounts helper and then recalculates
    /// them, applying production parameters as the main formula specifies; a formula that is not a
    /// recipe base passes null, which means they are applied.
    /// </summary>
    public async Task RestoreRoundedWeights()
    {
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices);
        await formulaCalculateCompositionAmountsHelper.RestoreRoundedWeight(_mainFormula);
        await CalculateRoundedWeights(((_mainFormula as RecipeBase)?.ApplyProductionParameters));
    }

    /// <summary>
    /// Material infos are only consulted when the helper works on the main formula itself and it
    /// has any; otherwise null is returned and lookups start at the customer level.
    /// </summary>
    private MaterialInfo? GetMaterialInfo(string materialTypeName, int id, bool isConcentrate)
    {
        if (_formula == _mainFormula && _mainFormula.MaterialInfos.Any())
        {
            return _mainFormula.MaterialInfos!.GetByDomainKey(new MaterialInfo(OriginalId(materialTypeName, id), materialTypeName, isConcentrate).DomainKey);
        }
        return null;
    }

    /// <summary>
    /// Public lookup against the helper's own formula; the flag tells whether the factor came from
    /// the material info's loading sheet factor.
    /// </summary>
    public (string? signedRoundingFactor, bool isFromOwnMaterialInfo) GetRoundingFactor(string materialTypeName, int id, bool isConcentrate, bool applyStepValue)
    {
        var materialInfo = GetMaterialInfo(materialTypeName, id, isConcentrate);
        return GetRoundingFactor(materialTypeName, id, isConcentrate, materialInfo, applyStepValue, _formula);
    }

    /// <summary>
    /// Search order: material info step value when allowed, then the loading sheet rounding factor,
    /// then customer production properties, then the site table for the material's type. Only a
    /// null result moves to the next level, so an empty but non-null loading sheet factor stops the
    /// search.
    /// </summary>
    private (string? signedRoundingFactor, bool isFromOwnMaterialInfo) GetRoundingFactor(string materialTypeName, int id, bool isConcentrate, MaterialInfo? materialInfo, bool applyStepValue, Formula dataSource, bool skipSiteLevel = false)
    {
        id = OriginalId(materialTypeName, id);
        var isFromOwnMaterialInfo = false;
        string? signedRoundingFactor = null;
        // A step value takes precedence and is not counted as the material info's own factor, so
        // the flag stays false.
        if (applyStepValue && materialInfo != null)
        {
            if (materialInfo.StepValue != null)
            {
                signedRoundingFactor = materialInfo.StepValue.Value.ToString(CultureInfo.InvariantCulture);
            }
        }
        if (signedRoundingFactor == null)
        {
            signedRoundingFactor = materialInfo?.LoadingSheetRoundingFactor;
            isFromOwnMaterialInfo = !string.IsNullOrWhiteSpace(signedRoundingFactor);
        }
        
        // skipSiteLevel limits the result to what the material info supplies.
        if (signedRoundingFactor == null && !skipSiteLevel)
        {
            signedRoundingFactor = dataSource.FormulaRelatedData.CustomerProductionProperties?.GetValueForKey(new MaterialProductionProperties(id, materialTypeName, isConcentrate).DomainKey)?.RoundingFactor;
            if (signedRoundingFactor == null)
            {
                if (DomainTypeHelper.IsIngredient(materialTypeName))
                {
                    // For ingredients a non-empty product-site table is used exclusively; an
                    // ingredient missing from it gets null without trying the formula-site table.
                    if (dataSource.IngredientProductionPropertiesForProductSite.IsNotNullOrEmpty())
                    {
                        signedRoundingFactor = dataSource.IngredientProductionPropertiesForProductSite.GetValueForKey(id)?.RoundingFactor;
                    }
                    else if (dataSource.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite?.GetValueForKey(id) != null)
                    {
                        signedRoundingFactor = dataSource.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite.GetValueForKey(id)?.RoundingFactor;
                    }
                }
                else if (DomainTypeHelper.IsProduct(materialTypeName))
                {
                    signedRoundingFactor = dataSource.ProductProductionPropertiesForFormulaSite?.GetValueForKey(id)?.RoundingFactor;
                }
                else
                {
                    signedRoundingFactor = dataSource.RecipeProductionPropertiesForFormulaSite?.GetValueForKey(id)?.RoundingFactor;
                }
            }
        }
        return (signedRoundingFactor, isFromOwnMaterialInfo);
    }

    /// <summary>
    /// Public lookup of the production minimum against the helper's own formula.
    /// </summary>
    public double? GetThreshold(string materialTypeName, int id, bool isConcentrate, bool applyProductionMinimum)
    {
        var materialInfo = GetMaterialInfo(materialTypeName, id, isConcentrate);
        return GetThreshold(materialTypeName, id, isConcentrate, materialInfo, applyProductionMinimum, _formula);
    }

    /// <summary>
    /// Weights below this threshold are set to 0 by RoundWeight. The chain matches the rounding
    /// factor lookup, but the material info value is only used when applyProductionMinimum is set,
    /// and skipSiteLevel returns right after it.
    /// </summary>
    private double? GetThreshold(string materialTypeName, int id, bool isConcentrate, MaterialInfo? materialInfo, bool applyProductionMinimum, Formula dataSource, bool skipSiteLevel = false)
    {
        id = OriginalId(materialTypeName, id);
        var threshold = applyProductionMinimum ? materialInfo?.ProductionMinimum : null;
        if (threshold != null 
            || skipSiteLevel)
        {
            return threshold;
        }
        threshold = dataSource.FormulaRelatedData.CustomerProductionProperties?.GetValueForKey(new MaterialProductionProperties(id, materialTypeName, isConcentrate).DomainKey)?.Threshold;
        if (threshold == null)
        {
            if (DomainTypeHelper.IsIngredient(materialTypeName))
            {
                // As for the rounding factor, a non-empty product-site table hides the
                // formula-site table for ingredients.
                if (dataSource.IngredientProductionPropertiesForProductSite.IsNotNullOrEmpty())
                {
                    threshold = dataSource.IngredientProductionPropertiesForProductSite.GetValueForKey(id)?.Threshold;
                }
                else if(dataSource.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite?.GetValueForKey(id) != null)
                {
                    threshold = dataSource.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite.GetValueForKey(id)?.Threshold;
                }
            }
            else if (DomainTypeHelper.IsProduct(materialTypeName))
            {
                threshold = dataSource.ProductProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Threshold;
            }
            else
            {
                threshold = dataSource.RecipeProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Threshold;
            }
        }
        return threshold;
    }

    public double? GetCapacity(string materialTypeName, int id, bool isConcentrate, bool applyCapacity)
    {
        var materialInfo = GetMaterialInfo(materialTypeName, id, isConcentrate);
        return GetCapacity(materialTypeName, id, isConcentrate, materialInfo, applyCapacity, _formula);
    }

    /// <summary>
    /// Weights above this capacity are capped by RoundWeight. The lookup chain is the same as for
    /// threshold: material info, customer properties, then the site table for the material type.
    /// </summary>
    private double? GetCapacity(string materialTypeName, int id, bool isConcentrate, MaterialInfo? materialInfo, bool applyCapacity, Formula dataSource, bool skipSiteLevel = false)
    {
        id = OriginalId(materialTypeName, id);
        var capacity = applyCapacity ? materialInfo?.Capacity : null;
        if (capacity != null
            || skipSiteLevel)
        {
            return capacity;
        }
        // The customer-level key uses the original id, so cloned recipes and products find their
        // source's properties.
        var domainKey = new MaterialProductionProperties(id, materialTypeName, isConcentrate).DomainKey;
        capacity = dataSource.FormulaRelatedData.CustomerProductionProperties?.GetValueForKey(domainKey)?.Capacity;
        if (capacity != null)
        {
            return capacity;
        }
        if (DomainTypeHelper.IsIngredient(materialTypeName))
        {
            // A non-empty product-site table decides the result for ingredients even when the
            // ingredient is missing from it.
            if (dataSource.IngredientProductionPropertiesForProductSite.IsNotNullOrEmpty())
            {
                return dataSource.IngredientProductionPropertiesForProductSite.GetValueForKey(id)?.Capacity;
            }
            return dataSource.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Capacity;
        }
        else if (DomainTypeHelper.IsProduct(materialTypeName))
        {
            return dataSource.ProductProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Capacity;
        }
        return dataSource.RecipeProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Capacity;
    }

    /// <summary>
    /// Only the formula-site ingredient table is consulted; a missing entry gives null.
    /// </summary>
    public int? GetDosingPlaceId(int ingredientId)
    {
        ingredientId = OriginalId(BestmixDomainType.Ingredient.Name, ingredientId);
        return _formula.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite?.GetValueForKey(ingredientId)?.DosingPlaceId;
    }

    /// <summary>
    /// A material with no entry in the matching site table counts as unavailable. Ingredient ids
    /// are used as given, while recipe and product ids are mapped to their original id first.
    /// </summary>
    public async Task<bool> IsAvailable(string materialTypeName, int id)
    {
        bool isAvailable;
        if (DomainTypeHelper.IsIngredient(materialTypeName))
        {
            isAvailable = _formula.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite?.GetValueForKey(id)?.Available ?? false;
        }
        else if (DomainTypeHelper.IsProduct(materialTypeName))
        {
            isAvailable = _formula.ProductProductionPropertiesForFormulaSite?.GetValueForKey(OriginalId(materialTypeName, id))?.Available ?? false;
        }
        else
        {
            isAvailable = _formula.RecipeProductionPropertiesForFormulaSite?.GetValueForKey(OriginalId(materialTypeName, id))?.Available ?? false;
        }
        await Task.FromResult(true);
        return isAvailable;
    }

    /// <summary>
    /// Recipes and products with a negative id are looked up in the main formula; if that object
    /// was cloned, the id it was cloned from is returned. Example: id -3 whose sub-formula has
    /// CloneFromId 42 gives 42; any other type or id is returned unchanged.
    /// </summary>
    private int OriginalId(string materialTypeName, int id)
    {
        if (materialTypeName == BestmixDomainType.Recipe.Name || materialTypeName == BestmixDomainType.Product.Name)
        {
            if (id < 0)
            {
                var domainObject = _mainFormula.GetSubFormula(new NorrorelTypedId { DomainTypeName = materialTypeName, Id = id });
                if (domainObject != null && domainObject.CloneFromId != 0)
                {
                    id = domainObject.CloneFromId;
                }
            }
        }
        return id;
    }

    /// <summary>
    /// Snaps the weight to a multiple of the rounding factor's magnitude in the direction given by
    /// its sign, then zeroes it below the threshold and caps it at the capacity. A null or zero
    /// factor skips the snapping; a null weight stays null when there is no factor.
    /// </summary>
    public static double? RoundWeight(double? calculatedWeight, string? signedRoundingFactor, double? threshold, double? capacity)
    {
        var roundingFactor = RoundingFactorConverter.GetRoundingNumericValue(signedRoundingFactor);
        if (roundingFactor is not null and not 0)
        {
            var roundingMethod = RoundingFactorConverter.GetRoundingMethodSign(signedRoundingFactor!);
            // times is the weight counted in rounding steps. Example: weight 12.3 with a factor of
            // numeric value 0.5 gives 24.6.
            var times = (calculatedWeight ?? 0) / Math.Abs(roundingFactor.Value);
            double r;
            switch (roundingMethod)
            {
                case "+":
                    // "+" rounds up to the next step unless the weight already lies within
                    // tolerance above a whole step.
                    r = times - Math.Floor(times) < _tolerance ? Math.Floor(times) : Math.Ceiling(times);
                    break;
                case "-":
                    // "-" rounds down unless the weight lies within tolerance below the next step.
                    r = Math.Ceiling(times) - times < _tolerance ? Math.Ceiling(times) : Math.Floor(times);
                    break;
                default:
                    var dif = times - Math.Floor(times);
                    // Any other sign rounds to the nearest step, with a value just under a half
                    // within tolerance pushed up so float error does not round it down. Example:
                    // 24.6 rounds to 25 steps, giving 12.5.
                    if (dif < 0.5 && 0.5 - dif < _tolerance)
                    {
                        times = times + 0.1;
                    }
                    r = times.Round(MidpointRounding.AwayFromZero);
                    break;
            }
            // The factor's magnitude is used; the sign only picks the rounding direction.
            calculatedWeight = r * Math.Abs(roundingFactor.Value);
        }
        // The threshold is checked after snapping, so a weight that rounds up to the threshold is
        // kept.
        if (threshold != null)
        {
            if ((calculatedWeight ?? 0) < (threshold - _tolerance))
            {
                calculatedWeight = 0;
            }
        }
        // Capacity is applied last, so a capped weight need not be a multiple of the rounding
        // factor.
        if (capacity != null)
        {
            if ((calculatedWeight ?? 0) > (capacity + _tolerance))
            {
                calculatedWeight = capacity;
            }
        }

        return calculatedWeight;
    }
}
