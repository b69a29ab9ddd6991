/*
 * Converts a formula's stored constraint limits and composition amounts into display ("visual")
 * values, and converts display amounts back into stored amounts. CalculateVisualConstraints scales
 * each constraint collection by a factor from FormulaCompositionDisplayHelper or
 * MaterialConstraintFactor. For sub-formulas it prefers values from a dictionary of main-formula
 * constraints. It then applies material-info and production-parameter overrides.
 * CalculateVisualAmountsFormulaAbsolutePercentage picks a total and writes visual absolute and
 * percentage amounts for each composition line. CalculateAmountFromVisualAmountAbsoluteMain runs
 * the other way, rebuilding AmountAbsolute from VisualAmountAbsoluteMain and then refreshing
 * VisualAmountAbsolute. All three methods change the passed formula in place.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculateCompositionAmountsHelper
{
    /// <summary>
    /// Order matters here. The first pass clears the visual step, capacity and production-minimum
    /// values and their "from material info" flags before either override pass runs. Without that
    /// clearing, values left from an earlier call would survive wherever no override applies.
    /// </summary>
    public void CalculateVisualConstraints(Formula mainFormula, Formula formula, Dictionary<string, MainMaterialConstraint> mainMaterialConstraintsDic, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        // Captures mainFormula and the nutrient converter, so every factor call in this method
        // converts reference values the same way.
        Func<double?, double?> convertReferenceValueFromBase = value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(mainFormula, unitConverterNutrient, value);

        // Floater identity and material infos come from mainFormula when formula counts as the
        // main formula, and otherwise from formula itself.
        var formulaUsedForFloaterInformation = FormulaHelper.IsMainFormula(mainFormula, formula) ? mainFormula : formula;

        formula.MaterialConstraints.ForEach(x =>
        {
            // Get MaterialConstraint type from MainMaterialConstraint if not mainformula and there are a MainMaterialConstraint for that constraint
            var constraintType = x.ConstraintType;
            var use = x.Use;
            var minimum = x.Minimum;
            var maximum = x.Maximum;
            var lowerLimit = x.LowerLimit;
            var upperLimit = x.UpperLimit;
            var rootMinimum = x.RootMinimum;
            var rootMaximum = x.RootMaximum;
            // The lookup key combines the constraint's material type, id and concentrate flag with
            // the sub-formula's own type and id. On a match, all eight values are replaced
            // together. If the dictionary is empty or has no entry, the constraint's own values
            // are kept.
            if (!FormulaHelper.IsMainFormula(mainFormula, formula) && mainMaterialConstraintsDic.Any())
            {
                var mainMaterialConstraint = mainMaterialConstraintsDic.GetValueForKey(new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey);
                if (mainMaterialConstraint != null)
                {
                    constraintType = mainMaterialConstraint.ConstraintType;
                    use = mainMaterialConstraint.Use;
                    minimum = mainMaterialConstraint.Minimum;
                    maximum = mainMaterialConstraint.Maximum;
                    lowerLimit = mainMaterialConstraint.LowerLimit;
                    upperLimit = mainMaterialConstraint.UpperLimit;
                    rootMinimum = mainMaterialConstraint.RootMinimum;
                    rootMaximum = mainMaterialConstraint.RootMaximum;
                }
            }

            // The factor uses the constraint type after any main-constraint substitution. For
            // example, a minimum of 0.05 with a factor of 100 is shown as 5.
            var mcFactor = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(mainFormula, formula, constraintType, convertReferenceValueFromBase, unitConverterComposition);
            x.VisualMinimum = minimum * mcFactor;
            x.VisualMaximum = maximum * mcFactor;
            x.VisualLowerLimit = lowerLimit * mcFactor;
            x.VisualUpperLimit = upperLimit * mcFactor;
            x.VisualRootMinimum = rootMinimum * mcFactor;
            x.VisualRootMaximum = rootMaximum * mcFactor;
            // A constraint is the floater only when id, material type name and concentrate flag
            // all match the chosen formula's floater fields.
            x.IsFloater = x.Id == formulaUsedForFloaterInformation.FloaterId && x.MaterialTypeName == formulaUsedForFloaterInformation.FloaterTypeName && x.IsConcentrate == formulaUsedForFloaterInformation.FloaterIsConcentrate;
            x.VisualStepValue = x.VisualCapacity = x.VisualProductionMinimum = null;
            x.StepValueFromMaterialInfo = x.CapacityFromMaterialInfo = x.ProductionMinimumFromMaterialInfo = false;
        });
        // This is an inner join on DomainKey, so only constraints that have a matching material
        // info receive overrides. Duplicate keys give one override call per matching pair.
        formula.MaterialConstraints.Join(formulaUsedForFloaterInformation.FormulaMaterialInfos, x => x.DomainKey, x => x.DomainKey,
                (materialConstraint, materialInfo) => new { materialConstraint, materialInfo })
            .ForEach(x =>
            {
                _materialConstraintOverridesHelper.ApplyMaterialInfoOverrides(x.materialConstraint, x.materialInfo, unitConverterComposition.ConvertValueFromBaseToUnitSystem);
            });
        // Runs for every constraint, after the material-info overrides above.
        formula.MaterialConstraints.ForEach(x =>
        {
            _materialConstraintOverridesHelper.ApplyProductionParamsWhereNoOverride(x, unitConverterComposition.ConvertValueFromBaseToUnitSystem);
        });

        // Consolidated constraints are scaled from their own values; no main-formula dictionary
        // lookup is made for them.
        formula.ConsolidatedMaterialConstraints.ForEach(x =>
        {
            var constraintType = x.ConstraintType;
            var mcFactor = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(mainFormula, formula, constraintType, convertReferenceValueFromBase, unitConverterComposition);
            x.VisualMinimum = x.Minimum * mcFactor;
            x.VisualMaximum = x.Maximum * mcFactor;
            x.VisualLowerLimit = x.LowerLimit * mcFactor;
            x.VisualUpperLimit = x.UpperLimit * mcFactor;
            x.VisualRootMinimum = x.RootMinimum * mcFactor;
            x.VisualRootMaximum = x.RootMaximum * mcFactor;
        });

        formula.ExternalMaterialConstraints.ForEach(x =>
        {
            var constraintType = x.ConstraintType;
            // External constraints use the overload that also takes ExtraConstraintTypeName when
            // deriving the factor.
            var mcFactor = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(mainFormula, formula, x.ExtraConstraintTypeName, constraintType, convertReferenceValueFromBase, unitConverterComposition);
            x.VisualMinimum = x.Minimum * mcFactor;
            x.VisualMaximum = x.Maximum * mcFactor;
            x.VisualLowerLimit = x.LowerLimit * mcFactor;
            x.VisualUpperLimit = x.UpperLimit * mcFactor;
            x.VisualRootMinimum = x.RootMinimum * mcFactor;
            x.VisualRootMaximum = x.RootMaximum * mcFactor;
        });

        formula.InternalMaterialConstraints.ForEach(x =>
        {
            var constraintType = x.ConstraintType;

            var factor = 1.0;
            // MainComb internal constraints keep a factor of 1.0, so they show their stored
            // values. Other internal constraints derive a factor from DomainSubTypeName, pass it
            // through ApplyFactor100 with mainFormula as both formula arguments, and fall back to
            // 1.0 when that returns null.
            if (x.ExtraConstraintTypeName != BestmixInternalMaterialConstraintType.MainComb.Name)
            {
                factor = MaterialConstraintFactor(mainFormula, formula, x.DomainSubTypeName, constraintType, convertReferenceValueFromBase, unitConverterComposition);
                factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, factor, constraintType.IsAbsOrDmConstraint()) ?? 1.0;
            }

            x.VisualMinimum = x.Minimum * factor;
            x.VisualMaximum = x.Maximum * factor;
            x.VisualLowerLimit = x.LowerLimit * factor;
            x.VisualUpperLimit = x.UpperLimit * factor;
            x.VisualRootMinimum = x.RootMinimum * factor;
            x.VisualRootMaximum = x.RootMaximum * factor;
        });

        // General constraints are only rescaled for a ration that is formulated as a concentrate.
        if (formula.FormulateAsConcentrate && formula is Ration { } ration)
        {
            ration.GeneralConstraints.ForEach(x =>
            {
                // Amount constraints map to Absolute and percent constraints to AmountRecipe. Any
                // other kind gets null, which yields a base factor of 1.0.
                var constraintType = x.IsAmountConstraint
                 ? BestmixFormulaMaterialConstraintType.Absolute
                 : x.IsPercentConstraint
                  ? BestmixFormulaMaterialConstraintType.AmountRecipe
                  : (BestmixFormulaMaterialConstraintType?)null;

                // A percent constraint that is not percent-or-batch uses a fixed 100. The computed
                // case passes no reference-value converter.
                var factor = constraintType == null
                    ? 1.0
                    : (x.IsPercentOrBatchConstraint || !x.IsPercentConstraint)
                        ? MaterialConstraintFactor(mainFormula, formula, constraintType, null, unitConverterComposition)
                        : 100;
                factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, factor, constraintType.IsAbsOrDmConstraint()) ?? 1.0;

                // Silo constraints are shown as integers, and the factor is not applied to them.
                // The cast truncates, so a minimum of 3.7 is shown as 3.
                x.VisualMinimum = new VariableType
                {
                    DataTypeName = x.IsSiloConstraint ? NorrorelDataType.NumericInt.Name : NorrorelDataType.Numeric.Name,
                    VisualValue = x.IsSiloConstraint && x.Minimum.HasValue ? (object)(int)x.Minimum.Value : x.Minimum * factor
                };
                x.VisualMaximum = new VariableType
                {
                    DataTypeName = x.IsSiloConstraint ? NorrorelDataType.NumericInt.Name : NorrorelDataType.Numeric.Name,
                    VisualValue = x.IsSiloConstraint && x.Maximum.HasValue ? (object)(int)x.Maximum.Value : x.Maximum * factor
                };
            });
        }
    }

    /// <summary>
    /// Uses the main formula's RecalculateTotalTo100Percent setting to decide whether the total is
    /// recomputed.
    /// </summary>
    public void CalculateVisualAmountsFormulaAbsolutePercentage(Formula mainFormula, Formula formula, UnitConverterComposition unitConverterComposition = null)
    {
        CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, formula, mainFormula.RecalculateTotalTo100Percent, unitConverterComposition);
    }

    public void CalculateVisualAmountsFormulaAbsolutePercentage(Formula mainFormula, Formula formula, bool recalculateTotal, UnitConverterComposition unitConverterComposition = null)
    {
        double total;
        // The evaporation factor serves as the total only when no recalculation is requested, the
        // formula is percentual, and it is not a concentrate inside a main formula formulated as a
        // concentrate. For the main formula, a percentual ration with a TotalWeight multiplies
        // that factor by the weight. In every other case the absolute total is computed.
        if (!recalculateTotal && formula.IsPercentual && !(mainFormula.FormulateAsConcentrate && formula.IsConcentrate))
        {
            total = formula.EvaporationFactor;
            if (FormulaHelper.IsMainFormula(mainFormula, formula))
            {
                if (mainFormula is Ration && mainFormula.IsPercentual && mainFormula.TotalWeight != null)
                    total *= mainFormula.TotalWeight.Value;
            }
        }
        else
        {
            total = CalculateAmountAbsoluteTotal(mainFormula, formula);
        }

        var compositions = formula.Composition;
        var factor = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula);

        // Each line falls into one of three cases: no amount gives null, a zero total gives 0, and
        // otherwise the amount is scaled. VisualAmountAbsolute is only written when a converter is
        // supplied; otherwise its earlier value stays.
        foreach (var composition in compositions)
        {
            if (composition.AmountAbsolute is null)
            {
                if (unitConverterComposition != null)
                {
                    composition.VisualAmountAbsolute = null;
                }
                composition.VisualAmountPercentage = null;
            }
            else if (total == 0)
            {
                if (unitConverterComposition != null)
                {
                    composition.VisualAmountAbsolute = 0;
                }
                composition.VisualAmountPercentage = 0;
            }
            else
            {
                if (unitConverterComposition != null)
                {
                    // The percentage is a share of the total times the display factor. For
                    // example, an amount of 20 with a total of 200 and a factor of 100 gives 10.
                    composition.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, composition.AmountAbsolute));
                }
                // Background: If Dry Matter then factor Adjust factors Sum Nutrients to 100%
                composition.VisualAmountPercentage = composition.AmountAbsolute / total * factor;
            }
        }
    }

    /// <summary>
    /// This method is asynchronous only because the composition unit converter is built through the
    /// factory.
    /// </summary>
    public async Task CalculateAmountFromVisualAmountAbsoluteMain(Formula mainFormula, Formula formula)
    {
        var total = CalculateVisualAmountAbsoluteTotal(formula);
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

        // The evaporation factor is the default scale for rebuilt amounts.
        var factor = formula.EvaporationFactor;

        // For another percentual formula with an absolute composition, the scale changes. If the
        // formula counts as the main formula, the scale is the amount of its own composition entry
        // in mainFormula; a null amount gives 0, and a missing entry keeps the evaporation factor.
        // Otherwise the scale is the computed absolute total.
        if (formula != mainFormula && formula.IsPercentual && formula.HasAbsoluteComposition)
        {
            if (FormulaHelper.IsMainFormula(mainFormula, formula))
            {
                var formulaComposition = mainFormula.Composition.GetByDomainKey(new CompositionValue(formula.GetTypedId(), formula.IsConcentrate).DomainKey);
                if (formulaComposition != null)
                    factor = formulaComposition.AmountAbsolute.GetValueOrDefault();
            }
            else
            {
                factor = CalculateAmountAbsoluteTotal(mainFormula, formula);
            }
        }

        foreach (var composition in formula.Composition)
        {
            // A concentrate in a non-percentual main formula formulated as a concentrate converts
            // its value back from the unit system. It then divides by ApplyFactor100 of 1.0,
            // undoing the display scaling, and ignores total and factor.
            if (!mainFormula.IsPercentual && mainFormula.FormulateAsConcentrate && formula.IsConcentrate)
            {
                composition.AmountAbsolute = unitConverterComposition.ConvertValueFromUnitSystemToBase(composition.VisualAmountAbsoluteMain)
                                             / _formulaHelper.ApplyFactor100(mainFormula, formula, 1.0);
            }
            else
            {
                if (total == 0)
                {
                    composition.AmountAbsolute = 0;
                }
                else
                {
                    // Amounts are rescaled proportionally. For example, a visual value of 30 out
                    // of a visual total of 150, with a factor of 1000, gives 200.
                    composition.AmountAbsolute = composition.VisualAmountAbsoluteMain / total * factor;
                }
            }
            // Refreshes the visual absolute amount from the rebuilt amount, in the same way the
            // visual-amounts method writes it.
            composition.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, composition.AmountAbsolute));
        }
    }
}
