using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Equations;

public partial class ExecuteFormulaEquationHelper
{
    private async Task<ScriptFormulaComposition> BuildScriptFormulaComposition()
    {
        // Caches the built composition on formulaData, so later GetScriptFormulaComposition calls
        // reuse it; the callback passed in marks the formula as changed and due for analysis
        // recalculation.
        return formulaData.ScriptComposition = await BuildFormulaComposition(runsInEditor,
            unitSystemNutrientCalculator, () => { _changes = recalculateAnalysis = true; },
            overrideCurrencyId ?? wds.CurrencyId, overridePriceWeightUnitId ?? wds.PriceWeightUnitId);
    }

    private async Task<ScriptFormulaFeedingSheetComposition> BuildScriptFeedingSheetComposition()
    {
        return formulaData.ScriptFeedingSheetComposition = await BuildFormulaFeedingSheetComposition();
    }

    private void FormulaChangedAction()
    {
        _changes = recalculateAnalysis = true;
    }

    private void ConstraintChangeAction(int nutrientId, BestmixFormulaNutrientValueType constraintType,
        BestmixNutrientConstraintProperty constraintField, object? value)
    {
        // A value that is not a boxed double or null gives null here, which clears the targeted
        // field.
        var dValue = value as double?;
        // A value that is not a bool (including null) counts as true, so setting Use from a
        // numeric or null value enables the constraint.
        var bValue = value as bool? ?? true;
        double? oldDValue = null;
        bool? oldBValue = null;
        // Constraint types without the data they depend on are ignored silently: absolute needs an
        // absolute composition, OnRef a valid reference nutrient and value, OnVolume a density.
        // InConcentrate changes are never applied through this callback.
        if (constraintType == BestmixFormulaNutrientValueType.Absolute && !_formula.HasAbsoluteComposition)
        {
            return;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef && !_formula.HasValidReferenceNutrientAndValue)
        {
            return;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume && !_formula.Density.HasValue)
        {
            return;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return;
        }

        Action<string> logValueMessage = (s =>
        {
            if (dr.IsLoggingEnabled)
            {
                // Absolute values and weight-based values are converted from base units with
                // different converters before logging, so the log shows values in the user's unit
                // system.
                var nutrientGetValueFunc = constraintType == BestmixFormulaNutrientValueType.Absolute
                    ? analysisCalculatorEquation.UnitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute
                    : new Func<double?, int, bool, double?>(
                        analysisCalculatorEquation.UnitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase);

                dr.AppendToOutputLog(
                    $"> {s}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {nutrientGetValueFunc(dValue, nutrientId, _formula.PerBaseForAnalysisUnit)} (oldvalue: '{nutrientGetValueFunc(oldDValue, nutrientId, _formula.PerBaseForAnalysisUnit)}').");
            }
        });
        Action<string> logBoolMessage = (s =>
        {
            if (dr.IsLoggingEnabled)
            {
                dr.AppendToOutputLog(
                    $"> {s}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {bValue} (oldvalue: '{oldBValue}').");
            }
        });

        if (constraintField == BestmixNutrientConstraintProperty.Value)
        {
            string? loggingFunctionName = null;
            if (constraintType == BestmixFormulaNutrientValueType.Absolute)
            {
                loggingFunctionName = "ValueAbsolute";
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
            {
                loggingFunctionName = "ValueOnProduct";
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
            {
                loggingFunctionName = "ValueOnDryMatter";
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
            {
                loggingFunctionName = "ValueOnReferenceNutrient";
            }

            if (loggingFunctionName != null)
            {
                if (dr.IsLoggingEnabled)
                {
                    // The old value is read only when logging is on, since it is used for nothing
                    // else; NaN is the fallback when no value is found.
                    oldDValue = valueGet(nutrientId, loggingFunctionName, double.NaN);
                    // Strips "Value" from the name so the log shows e.g. "Analysis.OnProduct".
                    logValueMessage($"Analysis.{loggingFunctionName.Replace("Value", "")}");
                }

                // The analysis row must exist before ValueChangeAction writes to it. OnVolume
                // falls through with no function name and is not applied here.
                if (_formula.Analysis.GetByNutrientId(nutrientId) == null)
                {
                    AddMissingAnalysisValue(_formula.Analysis, nutrientId);
                }

                ValueChangeAction(constraintType, nutrientId, dValue);
            }
        }
        else
        {
            var nutrientConstraint = GetNutrientConstraint(nutrientId, constraintType);
            // A non-null value marks the limit as set by an equation; clearing it with null also
            // clears the flag to null rather than false.
            var nutrientConstraintFromEquation = dValue != null ? true : (bool?)null;
            var loggingFunctionPropertyName =
                $"AnalysisConstraints{constraintType.Name.Replace("DM", "DryMatter").Replace("Ref", "ReferenceNutrient")}";

            if (constraintField == BestmixNutrientConstraintProperty.Minimum)
            {
                oldDValue = nutrientConstraint.Minimum;
                nutrientConstraint.Minimum = dValue;
                nutrientConstraint.MinimumFromEquation = nutrientConstraintFromEquation;
                logValueMessage($"{loggingFunctionPropertyName}.Minimum");
            }
            else if (constraintField == BestmixNutrientConstraintProperty.Maximum)
            {
                oldDValue = nutrientConstraint.Maximum;
                nutrientConstraint.Maximum = dValue;
                nutrientConstraint.MaximumFromEquation = nutrientConstraintFromEquation;
                logValueMessage($"{loggingFunctionPropertyName}.Maximum");
            }
            else if (constraintField == BestmixNutrientConstraintProperty.LowerLimit)
            {
                oldDValue = nutrientConstraint.LowerLimit;
                nutrientConstraint.LowerLimit = dValue;
                nutrientConstraint.LowerLimitFromEquation = nutrientConstraintFromEquation;
                logValueMessage($"{loggingFunctionPropertyName}.LowerLimit");
            }
            else if (constraintField == BestmixNutrientConstraintProperty.UpperLimit)
            {
                oldDValue = nutrientConstraint.UpperLimit;
                nutrientConstraint.UpperLimit = dValue;
                nutrientConstraint.UpperLimitFromEquation = nutrientConstraintFromEquation;
                logValueMessage($"{loggingFunctionPropertyName}.UpperLimit");
            }
            else if (constraintField == BestmixNutrientConstraintProperty.Target)
            {
                oldDValue = nutrientConstraint.Target;
                nutrientConstraint.Target = dValue;
                nutrientConstraint.TargetFromEquation = nutrientConstraintFromEquation;
                logValueMessage($"{loggingFunctionPropertyName}.Target");
            }
            else if (constraintField == BestmixNutrientConstraintProperty.Use)
            {
                oldBValue = nutrientConstraint.Use;
                nutrientConstraint.Use = bValue;
                logBoolMessage($"{loggingFunctionPropertyName}.Use");
            }
        }
    }

    /// <summary>
    /// Recording an optimisation result turns off pending analysis recalculation, since the
    /// optimiser's result replaces it; call order against FormulaChangedAction therefore matters.
    /// </summary>
    private void RecalculateOptimizationAction(List<NorrorelTypedId>? subOptimalFormulas,
        List<FormulaInfeasibleConstraintRow>? subOptimalConstraints)
    {
        _changes = true;
        _subOptimalFormulas = subOptimalFormulas;
        _formulaInfeasibleConstraintRows = subOptimalConstraints;
        hasOptimized = true;
        recalculateAnalysis = false;
    }

    private object ParameterValueTryGetValueFunction(IBlobValueCollection coll, string key)
    {
        // Fetches or adds the parameter value and hooks its change notification so script writes
        // are tracked.
        var pv = executeEquationHelper.AddParameterValue(parameterValueHelper, (ParameterValueCollection)coll, key);
        pv.NotifyChange = parameterChanged;
        return pv;
    }

    private object ParameterValueTryGetSupplyValueFunction(IBlobValueCollection coll, string key)
    {
        var pv = executeEquationHelper.AddParameterValue(parameterValueHelper, (ParameterValueCollection)coll, key);
        pv.NotifyChange = parameterChanged;
        return pv;
    }

    private object AnalysisValueTryGetValueFunction(IBlobValueCollection coll, string key)
    {
        // The key is the nutrient id as text; a non-numeric key throws FormatException.
        var nutrientId = int.Parse(key);
        var a = AddMissingAnalysisValue(coll, nutrientId);
        a.NotifyAnalysisValueChange = analysisValueChanged;
        return a;
    }

    private object NutrientConstraintTryGetValueFunction(IBlobValueCollection coll, string key)
    {
        var nutrientId = int.Parse(key);
        var constraintCollectionType = ((NutrientConstraintForSameTypeCollection)coll).ConstraintType;
        NutrientConstraint nc;

        // When the formula is not formulated as a concentrate, InConcentrate constraints get a
        // detached instance so script writes do not reach the formula's constraints.
        if (constraintCollectionType == BestmixFormulaNutrientValueType.InConcentrate &&
            !_formula.FormulateAsConcentrate)
        {
            nc = new NutrientConstraint();
            nc.NutrientId = nutrientId;
            nc.ConstraintType = constraintCollectionType;
        }
        else
        {
            nc = GetNutrientConstraint(nutrientId, constraintCollectionType);
        }

        var vc = new NutrientConstraintForSameType(nc);
        ((IList)coll).Add(vc);
        nc.NotifyChange = nutrientConstraintChanged;
        return vc;
    }

    private void SetAnalysisValueFunction(ListIngredient ingredient, int nutrientId,
        BestmixAnalysisBase analysisBase, double? stepValue)
    {
        // Called for its side effect only: ensures the script composition is built before the
        // analysis value is set.
        GetScriptFormulaComposition();
        var evaporationFactor = _formula.GetEvaporationFactor(_formula);
        _formulaEquationHelper.SetAnalysisValue(ingredient, _formula.CustomerId, _formula.SiteId,
            evaporationFactor, nutrientId, analysisBase, stepValue);
    }

    private void SetParameterValueFunction(int parameterId, double? stepValue)
    {
        var pv = parameterCalculator.GetOrCreateParameterValue(parameterId);
        // The false argument and ParameterType.Normal are passed unchanged to SetVisualValue.
        parameterCalculator.SetVisualValue(pv, stepValue, false, ParameterType.Normal);
    }

    private void AddFeedingSheetNutrient(NutrientSelectionFeedingSheetValue x)
    {
        ration.FeedingSheetNutrients.Add(new ScriptFormulaFeedingSheetNutrient(x.NutrientId, x.Show,
            x.BestmixFeedingSheetNutrientConstraintName));
    }

    private void SetFeedingSheetResultFunction(double step, double basisAmount,
        CompositionValueCollection composition,
        List<Bestmix.Business.Helpers.FeedingSheetModelStandard.AnalysisResult> analysis)
    {
        SetFeedingSheetResult(
            ration,
            nutrientSelectionFeedingSheet,
            unitSystemIdWds,
            parameterValueHelperWds,
            unitConverterCompositionWds,
            unitSystemNutrientCalculatorWds,
            equationResultWrapper,
            step,
            basisAmount,
            composition,
            analysis);
    }

    private void SetIndividualAnimalFeedingResultFunction(string animal, string animalIdentifier,
        int liveStockStageId, double basisAmount, CompositionValueCollection composition,
        List<Bestmix.Business.Helpers.FeedingSheetModelStandard.AnalysisResult> analysis)
    {
        SetIndividualAnimalFeedingResult(
            ration,
            nutrientSelectionFeedingSheet,
            unitSystemIdWds,
            unitConverterCompositionWds,
            unitSystemNutrientCalculatorWds,
            equationResultWrapper,
            animal,
            animalIdentifier,
            liveStockStageId,
            basisAmount,
            composition,
            analysis);
    }

    private ScriptFormulaComposition GetScriptFormulaComposition()
    {
        if (formulaData.ScriptComposition == null)
        {
            // Blocks on the async build because script callbacks are synchronous; after this call
            // ScriptComposition is expected to be set by BuildScriptFormulaComposition's
            // assignment.
            AsyncHelpers.RunSync(() => BuildScriptFormulaComposition());
        }

        return formulaData.ScriptComposition;
    }

    private ScriptFormulaFeedingSheetComposition GetScriptFeedingSheetComposition()
    {
        if (formulaData.ScriptFeedingSheetComposition == null)
        {
            // Same synchronous build-on-demand as the formula composition, cached on
            // formulaData.ScriptFeedingSheetComposition.
            AsyncHelpers.RunSync(() => BuildScriptFeedingSheetComposition());
        }

        return formulaData.ScriptFeedingSheetComposition;
    }

    private void SetVisualPriceAction(Formula mainFormula, Formula formulaWithIngredient, int ingredientId,
        double? visualPrice)
    {
        _formulaCalculatePricesHelper.SetChangedPrice(mainFormula,
            formulaWithIngredient, ingredientId, visualPrice, default, "VisualPrice",
            hierarchyHelper);
    }

    private void UpdateAnalysisValueOnVolume(AnalysisValue analysisValue)
    {
        // Only a volume supply that is already present is refreshed; a null one stays null.
        if (analysisValue.SupplyValueOnVolume != null)
        {
            analysisValue.SupplyValueOnVolume =
                analysisValue.SupplyValueOnProduct * _formula.Density / baseUnitVolumeFactor;
        }
    }

    private void SetValueOnVolume()
    {
        // A null density gives a null volume value through lifted nullable arithmetic.
        valueOnVolume = valueOnProduct * _formula.Density / _baseUnitVolume;
    }

    private double? GetDMNutrientOnProductValue()
    {
        // Uses the equation-supplied dry matter when the script set one, otherwise the analysed
        // value.
        return analysisValueDM?.SupplyFromEquation == true
            ? analysisValueDM.SupplyValueOnProduct
            : analysisValueDM?.ValueOnProduct;
    }

    private double? GetRefNutrientOnProductValue()
    {
        return analysisValueRef?.SupplyFromEquation == true
            ? analysisValueRef.SupplyValueOnProduct
            : analysisValueRef?.ValueOnProduct;
    }

    private void SetValueAbsolute()
    {
        // Example: 0.05 on product with a base value of 200 gives an absolute value of 10.
        valueAbsolute = valueOnProduct * analysisBaseValue;
    }

    private void SetValueOnDM()
    {
        valueOnDM = valueOnProduct;
        // A missing nutrient counts as needing dry-matter recalculation. Example: 5 on product
        // with dry matter 0.88 gives about 5.68 on DM; a null dry matter gives null.
        if (nutrient?.RecalculateDryMatter ?? true)
        {
            valueOnDM /= GetDMNutrientOnProductValue();
        }
    }

    private void SetValueOnRef()
    {
        // Without a valid reference the previous valueOnRef is left as it was. Example: 5 on
        // product, reference on product 2, reference value 10 gives 25.
        if (_formula.HasValidReferenceNutrientAndValue)
        {
            valueOnRef = valueOnProduct / GetRefNutrientOnProductValue() * _formula.ReferenceNutrientValue;
        }
    }
}
