/*
 * Rescales formula data in place. A product with an absolute composition has its composition
 * amounts and analysis values divided by its analysis base value and is marked as a percentual
 * recipe. A formula's composition amounts are all multiplied by one factor derived from the
 * formula's totals and a list of materials. A recipe is copied with its related formula data kept,
 * a related-formulas helper changes its clones to base recursively, and cloned sub-recipes and
 * sub-products are then dropped. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    public void ConvertAbsoluteProduct2Percentual(Product product)
    {
        // Products without an absolute composition are left unchanged, including their subtype
        // name.
        if (product.HasAbsoluteComposition)
        {
            // The base is read once and used as the divisor for every value. Example: an amount of
            // 25 with a base of 200 becomes 0.125. A null base makes every amount and value null.
            double? analysisBaseValue = product.AnalysisBaseValue;
            product.Composition.ForEach(delegate(CompositionValue x)
            {
                CompositionValue compositionValue = x;
                double? amountAbsolute = compositionValue.AmountAbsolute;
                double? baseValue = analysisBaseValue;
                double? newAmountAbsolute;
                // The result is null when either operand is null; otherwise it is the plain
                // quotient.
                if (!(amountAbsolute.HasValue & baseValue.HasValue))
                {
                    newAmountAbsolute = null;
                }
                else
                {
                    double? quotient = amountAbsolute.GetValueOrDefault() / baseValue.GetValueOrDefault();
                    newAmountAbsolute = quotient;
                }

                compositionValue.AmountAbsolute = newAmountAbsolute;
            });
            product.Analysis.ForEach(delegate(AnalysisValue x)
            {
                AnalysisValue analysisValue = x;
                double? valueAbsolute = analysisValue.ValueAbsolute;
                double? baseValue = analysisBaseValue;
                double? newValueAbsolute;
                if (!(valueAbsolute.HasValue & baseValue.HasValue))
                {
                    newValueAbsolute = null;
                }
                else
                {
                    double? quotient = valueAbsolute.GetValueOrDefault() / baseValue.GetValueOrDefault();
                    newValueAbsolute = quotient;
                }

                analysisValue.ValueAbsolute = newValueAbsolute;
                // PersistedValue is divided by the same base as ValueAbsolute.
                AnalysisValue analysisValue2 = x;
                double? persistedValue = analysisValue2.PersistedValue;
                double? persistedBaseValue = analysisBaseValue;
                double? newPersistedValue;
                if (!(persistedValue.HasValue & persistedBaseValue.HasValue))
                {
                    newPersistedValue = null;
                }
                else
                {
                    double? quotient = persistedValue.GetValueOrDefault() / persistedBaseValue.GetValueOrDefault();
                    newPersistedValue = quotient;
                }

                analysisValue2.PersistedValue = newPersistedValue;
            });
            // The subtype name is set only after every composition and analysis value has been
            // divided.
            product.DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name;
        }
    }

    public void AdjustCompositionProportionally<T>(Formula formula, List<T> materials) where T : IHasMaterialTypedId, IHasIsConcentrate
    {
        double mPerAbsoluteMix = formula.Composition.Sum((CompositionValue x) => x.AmountAbsolute ?? 0.0);
        // Only materials that also implement IHasAmount add to this total, and a null amount
        // counts as zero.
        double mPerMaterial = (from x in materials.OfType<IHasAmount>() select x.Amount ?? 0.0).Sum();
        // Composition entries are matched to materials on the pair of material id and concentrate
        // flag, and the matched absolute amounts are summed. A composition entry that matches two
        // materials with the same pair is counted twice.
        double mCalc = (from x in formula.Composition.Join(materials, (CompositionValue x) => new ValueTuple<NorrorelTypedId, bool>(x.MaterialTypedId, x.IsConcentrate), (T x) => new ValueTuple<NorrorelTypedId, bool>(x.MaterialTypedId, x.IsConcentrate), (CompositionValue compositionValue, T _) => compositionValue)
                        select x.AmountAbsolute ?? 0.0).Sum();
        // Example: a mix total of 100, material amounts of 30 and matched entries of 20 give (100
        // - 30) / (100 - 20) = 0.875. If the matched entries sum to the whole total, the double
        // division by zero yields infinity or NaN.
        double factor = (mPerAbsoluteMix - mPerMaterial) / (mPerAbsoluteMix - mCalc);
        // Every entry is scaled, whether matched or not, and null amounts stay null.
        formula.Composition.ForEach(delegate(CompositionValue x)
        {
            CompositionValue compositionValue = x;
            double? amountAbsolute = compositionValue.AmountAbsolute;
            double f = factor;
            double? amountAbsolute2;
            if (!amountAbsolute.HasValue)
            {
                amountAbsolute2 = null;
            }
            else
            {
                double? product = amountAbsolute.GetValueOrDefault() * f;
                amountAbsolute2 = product;
            }

            compositionValue.AmountAbsolute = amountAbsolute2;
        });
    }

    public static Recipe ChangeAllClonesToBase(Recipe mainRecipe, ISharedBusinessServices businessServices)
    {
        // The related data is held aside so it can be reattached to the copy, which the parameter
        // is rebound to.
        FormulaRelatedData formulaRelatedData = mainRecipe.FormulaRelatedData;
        mainRecipe = mainRecipe.CloneWithoutRelatedData<Recipe>();
        mainRecipe.FormulaRelatedData = formulaRelatedData;
        RelatedFormulasHelper relatedFormulasHelper = new RelatedFormulasHelper(new BestmixSharedBusinessServices(businessServices));
        // The copy is passed as both recipe arguments.
        relatedFormulasHelper.ChangeAllClonesToBase(mainRecipe, mainRecipe, recursive: true);
        // After the change to base, only included sub-recipes and sub-products with a CloneFromId
        // of zero are kept.
        mainRecipe.IncludedSubRecipes.RemoveAll((Recipe x) => x.CloneFromId != 0);
        mainRecipe.IncludedSubProducts.RemoveAll((Product x) => x.CloneFromId != 0);
        return mainRecipe;
    }
}
