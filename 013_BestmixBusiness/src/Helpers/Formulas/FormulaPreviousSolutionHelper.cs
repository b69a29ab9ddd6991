/*
 * Takes and restores the "previous solution" snapshot values of a formula. SetPreviousSolution
 * captures them on one formula in a fixed order: composition values first, then analysis values
 * (plus the concentrate analysis for concentrate formulas), then concentrate ratios, and finally
 * the timestamp. The three Restore methods copy such snapshots from an original formula onto
 * another formula's analysis values, concentrate ratio constraints and recipe compositions. They
 * match items by nutrient id, domain key or sub-formula id and clear any item that has no match.
 * OverwriteFrom lets the analysis restore update display value objects in place where they already
 * exist.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaPreviousSolutionHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaPreviousSolutionHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// The optional helper lets a caller reuse an existing composition helper. When it is omitted,
    /// a new one is built together with its own FormulaHelper on every call.
    /// </summary>
    public async Task SetPreviousSolution(Formula formula, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = null)
    {
        if (formulaCalculateCompositionAmountsHelper == null)
        {
            FormulaHelper formulaHelper = new FormulaHelper(_businessServices);
            formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper);
        }

        // The calculator is built for this formula and its analysis unit base. The same instance
        // is used for the plain analysis, the concentrate analysis and the ratio step, so all
        // three read one consistent state.
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);
        ConcentrateRatiosCalculator concentrateRatiosCalculator = new ConcentrateRatiosCalculator(_businessServices);

        //this has to be the first call, because it sets the composition analysis values, which are required for the other setters
        await formulaCalculateCompositionAmountsHelper.SetCompositionPreviousSolutionValues(formula);
        // Runs after the composition snapshot, because that snapshot sets the composition analysis
        // values the calculator reads.
        analysisCalculator.SetAnalysisPreviousSolutionValues();

        // Only an explicit true value runs the concentrate step. The overload maps the basis
        // analysis onto the concentrate analysis.
        if (formula.FormulateAsConcentrate == true)
        {
            //Set PreviousSolutionValue in ConcentrateAnalysis
            analysisCalculator.SetAnalysisPreviousSolutionValues(formula.BasisAnalysis, formula.ConcentrateAnalysis);
        }

        // The ratio snapshot receives the calculator after its analysis snapshot values are set,
        // so this step must stay after the analysis steps.
        await concentrateRatiosCalculator.SetConcentrateRatioPreviousSolutionValues(formula, analysisCalculator);

        //Set the PreviousSolutionDateTime
        formula.PreviousSolutionDateTime = NorrorelDateTime.UtcNow;
    }

    /// <summary>
    /// For each target analysis value, looks up the original formula's value with the same nutrient
    /// id. On a match it copies 12 nullable snapshot numbers and 12 display values. Without a match
    /// it nulls the same 12 numbers and resets the 12 display values to blank ones. Target values
    /// are updated in place and none are added or removed.
    /// </summary>
    public void RestoreAnalysisPreviousSolution(Formula originalFormula, AnalysisValueCollection analysis)
    {
        foreach (AnalysisValue analysisValue in analysis)
        {
            // The lookup searches only the original formula's main Analysis, even when the passed
            // collection is another analysis such as a concentrate analysis.
            AnalysisValue originalFormulaAnalysisValue = originalFormula.Analysis.GetByNutrientId(analysisValue.NutrientId);
            if (originalFormulaAnalysisValue != null)
            {
                //restore the previous solution amounts of the formula analysis
                analysisValue.PreviousSolutionValueAbsolute = originalFormulaAnalysisValue.PreviousSolutionValueAbsolute;
                analysisValue.PreviousSolutionValueInConcentrate = originalFormulaAnalysisValue.PreviousSolutionValueInConcentrate;
                analysisValue.PreviousSolutionValueOnDryMatter = originalFormulaAnalysisValue.PreviousSolutionValueOnDryMatter;
                analysisValue.PreviousSolutionValueOnProduct = originalFormulaAnalysisValue.PreviousSolutionValueOnProduct;
                analysisValue.PreviousSolutionValueOnReferenceNutrient = originalFormulaAnalysisValue.PreviousSolutionValueOnReferenceNutrient;
                analysisValue.PreviousSolutionValueOnVolume = originalFormulaAnalysisValue.PreviousSolutionValueOnVolume;
                analysisValue.PreviousSolutionSupplyValueAbsolute = originalFormulaAnalysisValue.PreviousSolutionSupplyValueAbsolute;
                analysisValue.PreviousSolutionSupplyValueOnProduct = originalFormulaAnalysisValue.PreviousSolutionSupplyValueOnProduct;
                analysisValue.PreviousSolutionSupplyValueOnDryMatter = originalFormulaAnalysisValue.PreviousSolutionSupplyValueOnDryMatter;
                analysisValue.PreviousSolutionSupplyValueOnReferenceNutrient = originalFormulaAnalysisValue.PreviousSolutionSupplyValueOnReferenceNutrient;
                analysisValue.PreviousSolutionSupplyValueOnVolume = originalFormulaAnalysisValue.PreviousSolutionSupplyValueOnVolume;
                analysisValue.PreviousSolutionSupplyValueInConcentrate = originalFormulaAnalysisValue.PreviousSolutionSupplyValueInConcentrate;
                //restore the previous solution amounts of the formula analysis for display. We overwrite this here manually because an AnalysisDisplayValue is always "Not changed" and therefore is sometimes not set by the previous solution restore functions 
                analysisValue.PreviousSolutionDisplayValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueAbsolute, originalFormulaAnalysisValue.PreviousSolutionDisplayValueAbsolute);
                // Each display assignment goes through OverwriteFrom, so an existing display
                // object is updated in place. Any other reference to it therefore sees the
                // restored data, and a fresh object is created only when the target was null.
                analysisValue.PreviousSolutionDisplayValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueInConcentrate, originalFormulaAnalysisValue.PreviousSolutionDisplayValueInConcentrate);
                analysisValue.PreviousSolutionDisplayValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnDryMatter, originalFormulaAnalysisValue.PreviousSolutionDisplayValueOnDryMatter);
                analysisValue.PreviousSolutionDisplayValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnProduct, originalFormulaAnalysisValue.PreviousSolutionDisplayValueOnProduct);
                analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient, originalFormulaAnalysisValue.PreviousSolutionDisplayValueOnReferenceNutrient);
                analysisValue.PreviousSolutionDisplayValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnVolume, originalFormulaAnalysisValue.PreviousSolutionDisplayValueOnVolume);
                analysisValue.PreviousSolutionDisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueAbsolute, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueAbsolute);
                analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueInConcentrate);
                analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter);
                analysisValue.PreviousSolutionDisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnProduct, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueOnProduct);
                analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient);
                analysisValue.PreviousSolutionDisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnVolume, originalFormulaAnalysisValue.PreviousSolutionDisplaySupplyValueOnVolume);
            }
            else
            {
                //clear the previous solution amounts of the new formula analysis -> because no previous solution amounts are available for this nutrient
                analysisValue.PreviousSolutionValueAbsolute = null;
                // A nutrient missing from the original formula has no snapshot, so stale numbers
                // from the target must not survive.
                analysisValue.PreviousSolutionValueInConcentrate = null;
                analysisValue.PreviousSolutionValueOnDryMatter = null;
                analysisValue.PreviousSolutionValueOnProduct = null;
                analysisValue.PreviousSolutionValueOnReferenceNutrient = null;
                analysisValue.PreviousSolutionValueOnVolume = null;
                analysisValue.PreviousSolutionSupplyValueAbsolute = null;
                analysisValue.PreviousSolutionSupplyValueOnProduct = null;
                analysisValue.PreviousSolutionSupplyValueOnDryMatter = null;
                analysisValue.PreviousSolutionSupplyValueOnReferenceNutrient = null;
                analysisValue.PreviousSolutionSupplyValueOnVolume = null;
                analysisValue.PreviousSolutionSupplyValueInConcentrate = null;

                //clear the previous solution display values
                analysisValue.PreviousSolutionDisplayValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueAbsolute, new AnalysisDisplayValue());
                // The in-concentrate blanks, here and for the supply value below, carry
                // IsOnDryMatterValue = true, while every other blank uses defaults. A cleared
                // in-concentrate display value therefore keeps that flag.
                analysisValue.PreviousSolutionDisplayValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = true });
                analysisValue.PreviousSolutionDisplayValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnDryMatter, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplayValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnProduct, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplayValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnVolume, new AnalysisDisplayValue());

                analysisValue.PreviousSolutionDisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueAbsolute, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = true });
                analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnProduct, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient, new AnalysisDisplayValue());
                analysisValue.PreviousSolutionDisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnVolume, new AnalysisDisplayValue());
            }
        }
    }

    /// <summary>
    /// A null collection is a no-op. Otherwise each constraint is matched by DomainKey against the
    /// original formula's constraints, and both snapshot values are copied or set to null.
    /// </summary>
    public void RestoreConcentrateRatioConstraintPreviousSolution(Formula originalFormula, ConcentrateRatioConstraintCollection concentrateRatioConstraints)
    {
        if (concentrateRatioConstraints == null)
        {
            return;
        }

        foreach (ConcentrateRatioConstraint concentrateRatioConstraint in concentrateRatioConstraints)
        {
            //restore the previous solution amounts of the formula concentrate ratio constraint
            ConcentrateRatioConstraint originalFormulaConcentrateRatioConstraint = originalFormula.ConcentrateRatioConstraints.GetByDomainKey(concentrateRatioConstraint.DomainKey);
            if (originalFormulaConcentrateRatioConstraint != null)
            {
                concentrateRatioConstraint.PreviousSolutionValue = originalFormulaConcentrateRatioConstraint.PreviousSolutionValue;
                concentrateRatioConstraint.PreviousSolutionVisualValue = originalFormulaConcentrateRatioConstraint.PreviousSolutionVisualValue;
            }
            else
            {
                //clear the previous solution amounts of the new formula concentrate ratio constraint -> because no previous solution amounts are available for this constraint
                concentrateRatioConstraint.PreviousSolutionValue = null;
                concentrateRatioConstraint.PreviousSolutionVisualValue = null;
            }
        }
    }

    /// <summary>
    /// Each recipe is matched to the original formula itself or one of its sub formulas by typed
    /// id. Its components are then matched by DomainKey.
    /// </summary>
    public void RestoreCompositionPreviousSolution(Formula originalFormula, IEnumerable<Formula> recipes)
    {
        //copy the previous solution values from the original formula (or its matching sub formula) to each recipe
        foreach (Formula recipe in recipes)
        {
            Formula originalMix = originalFormula.GetSelfOrSubFormula(recipe.GetTypedId());
            foreach (CompositionValue recipeComposition in recipe.Composition)
            {
                // When no matching sub formula exists, originalMix is null and the
                // null-conditional makes every lookup null. All components of that recipe then
                // have their snapshot values cleared rather than throwing.
                CompositionValue originalComposition = originalMix?.Composition.GetByDomainKey(recipeComposition.DomainKey);
                if (originalComposition != null)
                {
                    // The component copies the snapshot values from its counterpart in the
                    // original mix.
                    recipeComposition.ReplacePreviousSolutionValues(originalComposition);
                }
                else
                {
                    //clear the previous solution amounts of the new formula composition -> because no previous solution amounts are available for this component
                    recipeComposition.ClearPreviousSolutionValues();
                }
            }
        }
    }

    /// <summary>
    /// Returns the object to store as the target display value and handles four cases. If both are
    /// null, it returns null. If the target is null and the source is set, it builds a new object
    /// from seven source properties. If the target is set and the source is null, it resets those
    /// seven properties in place. If both are set, it delegates to the display value's own
    /// OverwriteFrom.
    /// </summary>
    private AnalysisDisplayValue OverwriteFrom(AnalysisDisplayValue analysisDisplayValue, AnalysisDisplayValue newAnalysisDisplayValue)
    {
        if (analysisDisplayValue == null)
        {
            if (newAnalysisDisplayValue != null)
            {
                // Only these seven properties are copied; any other property of the new object
                // keeps its default.
                analysisDisplayValue = new AnalysisDisplayValue
                {
                    ActualPersistedValue = newAnalysisDisplayValue?.ActualPersistedValue,
                    Value = newAnalysisDisplayValue?.Value,
                    AnalysisOriginName = newAnalysisDisplayValue?.AnalysisOriginName,
                    IsActuallyPersistedInDatabase = newAnalysisDisplayValue?.IsActuallyPersistedInDatabase ?? false,
                    IsReadonly = newAnalysisDisplayValue?.IsReadonly ?? false,
                    IsOnDryMatterValue = newAnalysisDisplayValue?.IsOnDryMatterValue ?? false,
                    OverlayMode = newAnalysisDisplayValue?.OverlayMode ?? AnalysisOverlayMode.NoOverlay
                };
            }
        }
        else if (newAnalysisDisplayValue == null)
        {
            // Resetting in place keeps the same instance, so holders of this reference see the
            // cleared state: nulls, false flags and NoOverlay.
            analysisDisplayValue.ActualPersistedValue = null;
            analysisDisplayValue.Value = null;
            analysisDisplayValue.AnalysisOriginName = null;
            analysisDisplayValue.IsActuallyPersistedInDatabase = false;
            analysisDisplayValue.IsReadonly = false;
            analysisDisplayValue.IsOnDryMatterValue = false;
            analysisDisplayValue.OverlayMode = AnalysisOverlayMode.NoOverlay;
        }
        else
        {
            // Both objects exist, so the target's own OverwriteFrom decides what is copied, called
            // with false as its second argument.
            analysisDisplayValue.OverwriteFrom(newAnalysisDisplayValue, false);
        }

        // This is the same instance that was passed in, except when that was null and a source
        // existed, in which case it is the newly built object.
        return analysisDisplayValue;
    }
}
