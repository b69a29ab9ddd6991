/*
 * Builds nutrient-control analysis rows, one per material of a formula composition, each with its
 * nutrient values, its absolute contribution and its share of each nutrient's total.
 * CalculateNutrientControlAnalysis creates the rows for plain materials by joining composition
 * lines with material and ingredient analyses. CalculateNutrientControlIncludedFormulasAnalysis
 * then walks the main formula's included recipes depth-first, averages their child rows by amount,
 * runs fixed nutrient expressions and the analysis calculator, and appends one row per recipe to
 * the same list. That list is shared state: rows added by deeper recursive calls are looked up by
 * their callers. CleanupRatioNutrientValues clears contribution fields for ratio nutrients.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Calculation;

public sealed class NutrientControlAnalysisCalculator
{
    /// <summary>
    /// Handed to AnalysisCalculatorFactory for each included recipe.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    public NutrientControlAnalysisCalculator(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Lets NutrientExpressionsCalculator read and write the ValueOnProduct of a recipe's
    /// aggregated nutrient list, keyed by nutrient id.
    /// </summary>
    private sealed class RecipeNutrientControlExpressionsEntityValue(
        List<NutrientControlNutrientValue> analysis)
        : IExpressionsEntityValue
    {
        /// <summary>
        /// ToDictionary throws on a repeated NutrientId; the caller's GroupBy keeps ids unique.
        /// </summary>
        private readonly Dictionary<int, NutrientControlNutrientValue> _analysisDic = analysis.ToDictionary(x => x.NutrientId);
        /// <summary>
        /// Holds the caller's list itself, so nutrients created in SetValue also show up in that
        /// list afterwards.
        /// </summary>
        private readonly List<NutrientControlNutrientValue> _analysis = analysis;
            
        public Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>? GetValue(int entityId)
        {
            // An unknown id still yields a tuple, with a null value and a false enzyme flag; the
            // four overlay modes are always default.
            _analysisDic.TryGetValue(entityId, out var analysisValue);
            return Tuple.Create<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(analysisValue?.ValueOnProduct, analysisValue?.IsInfluencedByEnzyme ?? false, default, default, default, default);
        }

        public Type GetValueType(IHasUserExpression entity)
        {
            return typeof(double);
        }

        public void SetValue(int entityId,
            int triggeredEntityId,
            object? value,
            bool hasExpressions,
            bool isInfluencedByEnzyme,
            AnalysisOverlayMode analysisOverlayModeAbsolute,
            AnalysisOverlayMode analysisOverlayModeOnProduct,
            AnalysisOverlayMode analysisOverlayModeOnDryMater,
            AnalysisOverlayMode analysisOverlayModeOnReferenceNutrient,
            List<int>? usedEntityIds)
        {
            // A nutrient produced by an expression but missing from the analysis is created and
            // added to both the dictionary and the shared list.
            if (!_analysisDic.TryGetValue(entityId, out var analysisValue))
            {
                analysisValue = new NutrientControlNutrientValue { NutrientId = entityId };
                _analysisDic.Add(entityId, analysisValue);
                _analysis.Add(analysisValue);
            }
            // Only the value is kept; a value that is not a double becomes null, and the other
            // arguments are ignored.
            analysisValue.ValueOnProduct = value as double?;
        }
    }

    public static List<NutrientControlCompositionAnalysisValue> CalculateNutrientControlAnalysis(
        HashSet<int>? nutrientIdsHash, List<CompositionValueWithCustomerSite> composition,
        IReadOnlyCollection<IMaterialAnalysisValues> analysis,
        double inclusionRateFactor
        )
    {
        // Left outer join: GroupJoin plus DefaultIfEmpty keeps composition lines without analysis,
        // giving them an empty Analysis list, while a line matching several analyses yields one
        // row per match.
        var nutrientControlAnalysisValues = composition.GroupJoin(analysis,
                x => new
                {
                    x.Id,
                    x.LotId,
                    x.CustomerId,
                    x.SiteId
                }, y =>
                {
                    // Ingredient analyses match on ingredient id and their own lot; other analyses
                    // match with a null lot, so only composition lines without a lot find them.
                    if (y is IngredientAnalysisValues nm)
                    {
                        return new
                        {
                            Id = nm.IngredientId,
                            nm.LotId,
                            y.CustomerId,
                            y.SiteId
                        };
                    }

                    return new
                    {
                        Id = y.MaterialTypedId.Id,
                        LotId = (int?)null,
                        y.CustomerId,
                        y.SiteId
                    };
                },
                (x, y) => new
                {
                    CompositionValue = x,
                    Analysis = y
                })
            .SelectMany(x => x.Analysis.DefaultIfEmpty(),
                (x, y) => new
                {
                    x.CompositionValue,
                    AnalysisValue = y
                })
            .Select(x => new NutrientControlCompositionAnalysisValue
            {
                FormulaId = x.CompositionValue.FormulaTypedId.Id,
                FormulaTypeName = x.CompositionValue.FormulaTypedId.DomainTypeName,
                MaterialTypeName = x.CompositionValue.MaterialTypeName,
                MaterialId = x.CompositionValue.Id,
                LotId = x.CompositionValue.LotId,
                IsConcentrate = x.CompositionValue.IsConcentrate,
                Analysis = (x.AnalysisValue?.Analysis ?? [])
                    .Where(y => nutrientIdsHash == null || nutrientIdsHash.Contains(y.NutrientId))
                    .Select(y =>
                    {
                        // A missing composition amount counts as 0, so that line contributes
                        // nothing.
                        var amount = x.CompositionValue.Value ?? 0.0;
                        // Only DisplayValueOnProduct is scaled by inclusionRateFactor.
                        // DisplayContributionAbsolute is the absolute display value times the
                        // amount, e.g. 4 at 25 gives 100.
                        var value = new NutrientControlNutrientValue
                        {
                            NutrientId = y.NutrientId,
                            ValueOnProduct = y.ValueOnProduct,
                            IsInfluencedByEnzyme = y.IsInfluencedByEnzyme,
                            DisplayValueAbsolute = y.DisplayValueAbsolute?.Value,
                            DisplayValueOnProduct = y.DisplayValueOnProduct?.Value * inclusionRateFactor,
                            DisplayValueOnDryMatter = y.DisplayValueOnDryMatter?.Value,
                            DisplayValueOnReferenceNutrient = y.DisplayValueOnReferenceNutrient?.Value,
                            DisplayContributionAbsolute = y.DisplayValueAbsolute?.Value * amount
                        };
                        return value;
                    })
                    .ToList()
            })
            .ToList();
        // Groups nutrient values across all rows by nutrient id, so totals span the whole
        // composition.
        var nutrientValuesAbsoluteSum = nutrientControlAnalysisValues
            .SelectMany(x => x.Analysis)
            .GroupBy(x => x.NutrientId)
            .ToList();
        // Null contributions count as 0 in the sum.
        var analysisSumDic = nutrientValuesAbsoluteSum
            .Select(x => new {
                NutrientId = x.Key, 
                ValueAbsolute = x.Sum(y => y.DisplayContributionAbsolute ?? 0.0)
            })
            .ToDictionary(x => x.NutrientId, x => x.ValueAbsolute);
        foreach (var nutrientGroup in nutrientValuesAbsoluteSum)
        {
            var totalNutrientValue = analysisSumDic[nutrientGroup.Key];
            foreach (var nutrientValue in nutrientGroup)
            {
                // A zero contribution gives 0. Otherwise it is a fraction of the total:
                // contributions 2 and 6 give 0.25 and 0.75. A zero total or a null contribution
                // gives null.
                nutrientValue.ContributionPercentage = nutrientValue.DisplayContributionAbsolute is 0.0
                    ? 0.0
                    : totalNutrientValue != 0.0
                        ? nutrientValue.DisplayContributionAbsolute / totalNutrientValue
                        : null;
            }
        }
        return nutrientControlAnalysisValues;
    }
    
    /// <summary>
    /// Adds a row for each recipe included in mainFormula whose id is not yet a MaterialId in the
    /// list; the check uses the id alone, not the type name. Leaf rows must already be in the list,
    /// since averages are built from them.
    /// </summary>
    public async Task CalculateNutrientControlIncludedFormulasAnalysis(
        Formula mainFormula,
        List<NutrientControlCompositionAnalysisValue> nutrientControlAnalysisValues, 
        IEnumerable<ListNutrient> nutrients,
        double inclusionRateFactor)
    {
        var materialIds = nutrientControlAnalysisValues.Select(x => x.MaterialId)
            .ToHashSet();
        var recipeBaseCollection = mainFormula.Composition
            .Where(x => x.IsRecipeBase && !materialIds.Contains(x.Id))
            .ToList();
        if (recipeBaseCollection.Any())
        {
            // ToDictionary throws if a nutrient id occurs twice.
            var dic = nutrients.ToDictionary(x => x.Id, x => (INutrient)x);
            // One expressions calculator is shared by every recursive call below.
            var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(dic);
            foreach (var item in recipeBaseCollection)
            {
                var subFormula = mainFormula.GetSubFormula(item.MaterialTypedId);
                await NutrientControlIncludedRecipes(mainFormula, mainFormula, subFormula, item.IsConcentrate,
                    nutrientControlAnalysisValues, nutrientExpressionsCalculator, inclusionRateFactor);
            }
        }
    }

    /// <summary>
    /// Computes one recipe's nutrient values as the amount-weighted mean of its child rows, then
    /// appends a row naming parentFormula as formula and this recipe as material. isConcentrate is
    /// passed down unchanged from the top-level item.
    /// </summary>
    private async Task NutrientControlIncludedRecipes(Formula mainFormula, Formula parentFormula,
        RecipeBase formula, bool isConcentrate, 
        List<NutrientControlCompositionAnalysisValue> nutrientControlAnalysisValues,
        NutrientExpressionsCalculator nutrientExpressionsCalculator,
        double? inclusionRateFactor = 1.0
        )
    {
        var nutrientControlNutrientValues = new List<NutrientControlNutrientValue>();
        var totalAmount = 0.0;
        foreach (var item in formula.Composition)
        {
            // Recursing first matters: the nested call appends the sub recipe's row with FormulaId
            // set to this formula, and the lookup just below finds it. Reversed, sub recipes would
            // be missing from this average.
            if (item.IsRecipeBase)
            {
                var subFormula = mainFormula.GetSubFormula(item.MaterialTypedId);
                await NutrientControlIncludedRecipes(mainFormula, formula, subFormula, isConcentrate, 
                    nutrientControlAnalysisValues, nutrientExpressionsCalculator,
                    inclusionRateFactor);
            }

            // Only the first matching row is used; items with no row add neither values nor
            // amount.
            var analysisItem = nutrientControlAnalysisValues.FirstOrDefault(x => x.FormulaId == formula.Id
                                                                                 && x.MaterialTypeName == item.MaterialTypeName
                                                                                 && x.MaterialId == item.Id
                                                                                 && x.IsConcentrate == isConcentrate);
            if (analysisItem != null)
            {
                // The raw amount goes into totalAmount before the evaporation factor is applied,
                // so evaporation scales the weighted sums but not the divisor.
                var amount = item.AmountAbsolute.GetValueOrDefault();
                totalAmount += amount;
                amount = amount * formula.EvaporationFactor;
                    
                // inclusionRateFactor applies only to plain materials; a recipe row's values come
                // from a level that already applied it. ContributionPercentage is copied without
                // weighting.
                nutrientControlNutrientValues.AddRange(analysisItem.Analysis
                    .Select(x => new NutrientControlNutrientValue
                    {
                        NutrientId = x.NutrientId,
                        ValueOnProduct = x.ValueOnProduct * amount  * (item.IsRecipeBase ? 1.0 : inclusionRateFactor),
                        DisplayContributionAbsolute = x.DisplayContributionAbsolute * amount,
                        ContributionPercentage = x.ContributionPercentage
                    })
                );
            }
        }
        // Avoids division by zero when every amount is 0 or missing; the sums are then returned
        // unscaled.
        if (totalAmount == 0.0) totalAmount = 1.0;

        var analysis = nutrientControlNutrientValues
            .GroupBy(x => x.NutrientId)
            .Select(x =>
            {
                var value = new NutrientControlNutrientValue { NutrientId = x.Key };
                // Nulls are skipped until the first non-null value and count as 0 after it;
                // all-null stays null. Example: amounts 30 and 70 with values 10 and 20 give (300
                // + 1400) / 100 = 17.
                value.ValueOnProduct = x.Aggregate((double?)null, (sum, y) => sum.HasValue
                        ? sum + y.ValueOnProduct.GetValueOrDefault()
                        : y.ValueOnProduct)
                    / totalAmount;
                value.DisplayContributionAbsolute = x.Aggregate((double?)null, (sum, y) => sum.HasValue
                        ? sum + y.DisplayContributionAbsolute.GetValueOrDefault()
                        : y.DisplayContributionAbsolute)
                    / totalAmount;
                // Percentages are summed but, unlike the values above, not divided by totalAmount.
                value.ContributionPercentage = x.Aggregate((double?)null,
                    (sum, y) => sum.HasValue
                        ? sum + y.ContributionPercentage.GetValueOrDefault()
                        : y.ContributionPercentage);
                return value;
            }).ToList();
            
        var recipeValueEntity = new RecipeNutrientControlExpressionsEntityValue(analysis);
        // May overwrite or add entries in analysis through the adapter, before display values are
        // derived.
        nutrientExpressionsCalculator.CalculateFixedExpressions(recipeValueEntity, true);

        // The expression-adjusted on-product values are fed to the analysis calculator as
        // persisted values.
        var analysisValueCollection = new AnalysisValueCollection();
        analysisValueCollection.AddRange(analysis
            .Select(x => new AnalysisValue
            {
                NutrientId = x.NutrientId,
                PersistedValue = x.ValueOnProduct
            }));
        // Display settings always come from mainFormula, not from the recipe being aggregated.
        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
            new HasAnalysis(BestmixAnalysisBase.OnProduct, mainFormula.PerBaseForAnalysisUnit, 1.0, mainFormula.ReferenceNutrientBase,
                mainFormula.ReferenceNutrientId, mainFormula.ReferenceNutrientValue, mainFormula.Density, analysisValueCollection),
            _businessServices);
        calculator.CalculateAnalysisDisplayValues();
            
        // Copies the four calculated display values back by nutrient id. Each must have been
        // filled by CalculateAnalysisDisplayValues, since .Value is read directly.
        analysis.Join(analysisValueCollection,
                x => x.NutrientId,
                x => x.NutrientId,
                (x, y) => new { x, y })
            .ForEach(x =>
            {
                x.x.DisplayValueAbsolute = x.y.DisplayValueAbsolute!.Value;
                x.x.DisplayValueOnProduct = x.y.DisplayValueOnProduct!.Value;
                x.x.DisplayValueOnDryMatter = x.y.DisplayValueOnDryMatter!.Value;
                x.x.DisplayValueOnReferenceNutrient = x.y.DisplayValueOnReferenceNutrient!.Value;
            });

        // This row is the one the caller's lookup finds when this recipe is a composition item of
        // parentFormula.
        nutrientControlAnalysisValues.Add(new NutrientControlCompositionAnalysisValue
        {
            FormulaTypeName = parentFormula.GetTypedId().DomainTypeName,
            FormulaId = parentFormula.Id,
            MaterialTypeName = formula.GetTypedId().DomainTypeName,
            MaterialId = formula.Id,
            IsConcentrate = isConcentrate,
            Analysis = analysis
        });
    }

    /// <summary>
    /// For every nutrient value whose nutrient is flagged IsRatio, across all rows, sets both
    /// DisplayContributionAbsolute and ContributionPercentage to null; other values are left
    /// unchanged.
    /// </summary>
    public static void CleanupRatioNutrientValues(
        List<NutrientControlCompositionAnalysisValue> recipeNutrientControlAnalysisValues, 
        IEnumerable<ListNutrient> nutrients)
    {
        recipeNutrientControlAnalysisValues
            .SelectMany(x => x.Analysis)
            .Join(nutrients.Where(x => x.IsRatio),
                x => x.NutrientId,
                x => x.Id,
                (x, _) => x)
            .ForEach(x =>
            {
                x.DisplayContributionAbsolute = x.ContributionPercentage = null;
            });

    }
}
