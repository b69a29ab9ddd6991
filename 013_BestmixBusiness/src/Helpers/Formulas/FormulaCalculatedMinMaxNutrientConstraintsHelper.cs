/*
 * Derives minimum and maximum limits for each included recipe of a main formula from the main
 * formula's restricted nutrient constraints. Rations formulated as concentrate are skipped.
 * Otherwise the restricted constraints, except the one whose Id equals the given dry-matter id,
 * are grouped by nutrient. Each recipe component with a nonzero absolute amount is then processed.
 * For each non-fixed recipe, its calculated lists are cleared and reseeded from its own
 * restrictions. Each ration restriction then either tightens a plain OnProduct min/max or merges
 * into a ratio constraint, using what the rest of the formula already contributes. Finally
 * SetChangedSubFormula is called for the recipe with false.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaCalculatedMinMaxNutrientConstraintsHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaCalculatedMinMaxNutrientConstraintsHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public void CalculateMinMax(Formula mainFormula, List<Nutrient> nutrients, int? systemNutrientDMId,
        OptimizationType optimizationType)
    {
        // Concentrate rations return before any sub recipe is touched, so their calculated
        // constraints stay as they were.
        if (mainFormula is Ration { FormulateAsConcentrate: true })
        {
            return;
        }

        // Nutrients are keyed by Id; ToDictionary throws if two share an Id.
        var dicNutrients = nutrients.ToDictionary(x => x.Id);

        AnalysisValueCollection rationAnalysis = mainFormula.Analysis;

        var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(_businessServices, optimizationType);

        // Only constraints that HasRestriction accepts for this optimization type are kept. They
        // are grouped by NutrientId, so one nutrient can carry several constraint types, such as
        // OnProduct and OnDM.
        var rationNutrientConstraintsLookUp = mainFormula.NutrientConstraints
            .Where(x =>
                x.Id != systemNutrientDMId && hasMinMaxLowerUpperLimit.HasRestriction(x)
            ).ToLookup(x => x.NutrientId);

        // The Sum over nullable amounts skips nulls. This total is the factor that turns an
        // OnProduct limit into an absolute amount.
        var mainFormulaAmountAbsolute = mainFormula.Composition.Sum(x => x.AmountAbsolute);

        foreach (CompositionValue compositionValue in mainFormula.Composition.Where(x => x.IsRecipe))
        {
            double subRecipeAmountAbsolute = compositionValue.AmountAbsolute ?? 0;
            // Recipes with a missing or zero amount are skipped; their limits are later divided by
            // this amount.
            if (subRecipeAmountAbsolute == 0)
            {
                continue;
            }

            var includedSubRecipe = mainFormula.GetSubFormula(compositionValue.MaterialTypedId) as Recipe;

            CalculateMinMaxOfIncludedSubRecipe(mainFormula, includedSubRecipe, hasMinMaxLowerUpperLimit,
                rationNutrientConstraintsLookUp, dicNutrients, mainFormulaAmountAbsolute, rationAnalysis,
                subRecipeAmountAbsolute);
        }
    }

    private void CalculateMinMaxOfIncludedSubRecipe(Formula mainFormula, Recipe includedSubRecipe,
        HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit,
        ILookup<int, NutrientConstraint> rationNutrientConstraintsLookUp, Dictionary<int, Nutrient> dicNutrients,
        double? sumAmountAbsolute, AnalysisValueCollection rationAnalysis, double subRecipeAmountAbsolute)
    {
        // Fixed-inclusion recipes keep their existing calculated constraints untouched.
        if (includedSubRecipe.IsFixedInc)
        {
            return;
        }

        // Both lists are rebuilt on every run, so limits from an earlier run cannot linger.
        SetCalculatedMinMaxToNull(includedSubRecipe);

        // Get all of the calculated mins max from the recipe to preserve any absolute values
        var tempRecipeMinMax = includedSubRecipe.NutrientConstraints
            .Where(hasMinMaxLowerUpperLimit.HasRestriction)
            .Select(e => new CalculatedMinMaxNutrientConstraint
            {
                NutrientId = e.Id,
                ConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name,
                CalculatedMinimum = hasMinMaxLowerUpperLimit.ActualMinimum(e),
                CalculatedMaximum = hasMinMaxLowerUpperLimit.ActualMaximum(e)
            });
        // AddRange runs the deferred query here. Every seeded entry is OnProduct, so it becomes
        // the starting bound for its nutrient below.
        includedSubRecipe.CalculatedMinMaxNutrientConstraints.AddRange(tempRecipeMinMax);

        // Entries taken from this dictionary are modified in place. Because they are the same
        // objects held in the recipe's list, the list sees every change.
        var proportionalMinMax = includedSubRecipe.CalculatedMinMaxNutrientConstraints
            .Where(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
            .ToDictionary(x => x.NutrientId);

        var helper = new NutrientExpressionHelper(_businessServices);

        foreach (IGrouping<int, NutrientConstraint> rationNutrientConstraints in rationNutrientConstraintsLookUp)
        {
            var minMax = proportionalMinMax.GetValueForKey(rationNutrientConstraints.Key);
            Nutrient rationNutrient =
                dicNutrients.GetValueForKey(rationNutrientConstraints.Key);

            foreach (NutrientConstraint rationRestrictedNutrient in rationNutrientConstraints)
            {
                int? nutrientNumeratorId = null;
                int? nutrientDenominatorId = null;
                double? multiplicationFactor = null;
                string resType = null;
                // For a ratio nutrient, the parsed expression supplies numerator, denominator and
                // factor, and the type is forced to OnProduct. With a denominator id set, the
                // ratio branch below is taken.
                if (rationNutrient.IsRatio)
                {
                    helper.ParseFixedExpression(rationNutrient);

                    nutrientNumeratorId = rationNutrient.Ratio.NumeratorNutrientId;
                    nutrientDenominatorId = rationNutrient.Ratio.DenominatorNutrientId;
                    multiplicationFactor = rationNutrient.Ratio.MultiplicationFactor;
                    resType = BestmixFormulaNutrientValueType.OnProduct.Name;
                }
                else
                {
                    resType = rationRestrictedNutrient.ConstraintTypeName;
                    nutrientNumeratorId = rationNutrientConstraints.Key;
                    switch (resType)
                    {
                        // The dry-matter denominator is set only when RecalculateDryMatter returns
                        // true. Otherwise the denominator stays null, and because OnDM is neither
                        // Absolute nor OnProduct, no limit is produced.
                        case "OnDM":
                            if (AnalysisCalculator.RecalculateDryMatter(rationNutrient,
                                    _businessServices.ApplicationSettings.SystemNutrientDryMatterId ?? 0,
                                    _businessServices.ApplicationSettings.SystemNutrientMoistureId ?? 0))
                            {
                                nutrientDenominatorId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;
                            }

                            multiplicationFactor = 1d;
                            break;
                        // OnRef divides by the main formula's reference nutrient and multiplies by
                        // its reference value. A null reference id yields no limit, as with OnDM.
                        case "OnRef":
                            nutrientDenominatorId = mainFormula.ReferenceNutrientId;
                            multiplicationFactor = mainFormula.ReferenceNutrientValue;
                            break;
                    }
                }

                if (nutrientDenominatorId == null)
                {
                    double? amountFactor = null;
                    switch (resType)
                    {
                        // Absolute limits are already amounts. OnProduct limits are scaled by the
                        // total absolute amount of the main formula.
                        case "Absolute":
                            amountFactor = 1;
                            break;
                        case "OnProduct":
                            amountFactor = sumAmountAbsolute;
                            break;
                    }

                    if (amountFactor != null)
                    {
                        double? localMinimum = minMax?.CalculatedMinimum;
                        double? localMaximum = minMax?.CalculatedMaximum;

                        double? otherAppliedMinMaxAbsoluteValue = OtherAnalysisValueAbsolute(rationAnalysis,
                            subRecipeAmountAbsolute, includedSubRecipe,
                            rationNutrientConstraints.Key);

                        double? rationRestrictedNutrientMinimum =
                            hasMinMaxLowerUpperLimit.ActualMinimum(rationRestrictedNutrient);
                        if (rationRestrictedNutrientMinimum != null)
                        {
                            // Subtracts what the other components already supply and spreads the
                            // rest over the recipe amount. With a min of 0.02, a total of 1000, an
                            // other contribution of 12 and a recipe amount of 200: (20 − 12) / 200
                            // = 0.04. The larger of this and the current min wins.
                            rationRestrictedNutrientMinimum = (rationRestrictedNutrientMinimum * amountFactor -
                                                               otherAppliedMinMaxAbsoluteValue) /
                                                              subRecipeAmountAbsolute;
                            if (localMinimum == null || (rationRestrictedNutrientMinimum > localMinimum))
                            {
                                localMinimum = rationRestrictedNutrientMinimum;
                            }
                        }

                        double? rationRestrictedNutrientMaximum =
                            hasMinMaxLowerUpperLimit.ActualMaximum(rationRestrictedNutrient);
                        if (rationRestrictedNutrientMaximum != null)
                        {
                            rationRestrictedNutrientMaximum = (rationRestrictedNutrientMaximum * amountFactor -
                                                               otherAppliedMinMaxAbsoluteValue) /
                                                              subRecipeAmountAbsolute;
                            // The smaller maximum is kept, so every ration constraint on this
                            // nutrient can only narrow the range.
                            if (localMaximum == null || rationRestrictedNutrientMaximum < localMaximum)
                            {
                                localMaximum = rationRestrictedNutrientMaximum;
                            }
                        }

                        // A bound is written only when at least one side exists. Because minMax
                        // persists across the group's constraints, later constraints of the same
                        // nutrient are compared against earlier results.
                        if (localMinimum != null || localMaximum != null)
                        {
                            if (minMax == null)
                            {
                                minMax = new CalculatedMinMaxNutrientConstraint
                                {
                                    NutrientId = rationNutrientConstraints.Key,
                                    ConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name
                                };
                                includedSubRecipe.CalculatedMinMaxNutrientConstraints.Add(minMax);
                            }

                            minMax.CalculatedMinimum = localMinimum;
                            minMax.CalculatedMaximum = localMaximum;
                        }
                    }
                }
                else
                {
                    // A candidate built from the numerator, denominator and type is matched
                    // against existing entries by DomainKey. A match is reused, so several
                    // constraints on the same ratio merge into one.
                    var blobValue = new CalculatedMinMaxConcentrateRatioConstraint
                    {
                        NutrientId = rationNutrientConstraints.Key,
                        NumeratorNutrientId = nutrientNumeratorId.Value,
                        DenominatorNutrientId = nutrientDenominatorId.Value,
                        ConstraintTypeName = resType
                    };
                    var constraint =
                        includedSubRecipe.CalculatedMinMaxConcentrateRatioConstraints.GetByDomainKey(blobValue
                            .DomainKey);

                    if (constraint == null)
                    {
                        includedSubRecipe.CalculatedMinMaxConcentrateRatioConstraints.Add(blobValue);
                        constraint = blobValue;
                    }

                    // Always set this regardless of change
                    constraint.MultiplicationFactor = multiplicationFactor;

                    double? otherAppliedMinMaxAbsoluteValue =
                        OtherAnalysisValueAbsolute(rationAnalysis, subRecipeAmountAbsolute, includedSubRecipe,
                            nutrientNumeratorId.Value);
                    double? otherAppliedMinMaxDenominatorAbsoluteValue = OtherAnalysisValueAbsolute(rationAnalysis,
                        subRecipeAmountAbsolute,
                        includedSubRecipe, nutrientDenominatorId.Value);
                    // Basis values are the other components' numerator and denominator amounts per
                    // unit of recipe amount. For example, 30 over a recipe amount of 200 gives
                    // 0.15.
                    constraint.NumeratorBasisValue = (otherAppliedMinMaxAbsoluteValue ?? 0) / subRecipeAmountAbsolute;
                    constraint.DenominatorBasisValue =
                        (otherAppliedMinMaxDenominatorAbsoluteValue ?? 0) / subRecipeAmountAbsolute;

                    double? rationRestrictedNutrientMinimum =
                        hasMinMaxLowerUpperLimit.ActualMinimum(rationRestrictedNutrient);
                    // Ratio bounds are copied unscaled from the ration constraint, keeping the
                    // highest minimum and the lowest maximum seen.
                    if (rationRestrictedNutrientMinimum != null &&
                        (constraint.Minimum == null || rationRestrictedNutrientMinimum > constraint.Minimum))
                    {
                        constraint.Minimum = rationRestrictedNutrientMinimum;
                    }

                    double? rationRestrictedNutrientMaximum =
                        hasMinMaxLowerUpperLimit.ActualMaximum(rationRestrictedNutrient);
                    if (rationRestrictedNutrientMaximum != null &&
                        (constraint.Maximum == null || rationRestrictedNutrientMaximum < constraint.Maximum))
                    {
                        constraint.Maximum = rationRestrictedNutrientMaximum;
                    }
                }
            }
        }

        mainFormula.SetChangedSubFormula(includedSubRecipe.GetTypedId(), false);
    }

    /// <summary>
    /// Returns the main formula's absolute amount of a nutrient minus the recipe's share, which is
    /// the recipe's on-product value times its amount. Missing analysis entries count as 0. For
    /// example, 50 − 0.1 × 200 = 30.
    /// </summary>
    private static double? OtherAnalysisValueAbsolute(AnalysisValueCollection rationAnalysis,
        double subRecipeAmountAbsolute, Recipe includedSubRecipe, int nutrientId)
    {
        double subRecipeNutrientAbsolute = rationAnalysis.GetByNutrientId(nutrientId)?.ValueAbsolute ?? 0;
        double otherRecipeNutrientOnProduct = includedSubRecipe.Analysis.GetByNutrientId(nutrientId)?.ValueOnProduct ?? 0;
        double otherAppliedMinMaxValue = (subRecipeNutrientAbsolute - otherRecipeNutrientOnProduct * subRecipeAmountAbsolute);

        return otherAppliedMinMaxValue;
    }

    /// <summary>
    /// Clears both calculated lists; the main calculation calls this before reseeding a recipe.
    /// </summary>
    public static void SetCalculatedMinMaxToNull(Recipe recipe)
    {
        recipe.CalculatedMinMaxNutrientConstraints.Clear();
        recipe.CalculatedMinMaxConcentrateRatioConstraints.Clear();
    }
}
