/*
 * Applies a batch of edits to one field of a recipe's nutrient cost constraints, then refreshes
 * their display values. The argument JSON names the field and lists per-nutrient values. Each
 * entry finds or creates the constraint keyed by nutrient and constraint type, and the field name
 * selects which property is written. Deviation bounds go through the analysis calculator only,
 * while cost bounds are scaled by a per-nutrient factor and converted from base to the working
 * data set's price weight unit. The visual helper runs once after every entry is applied, so all
 * display values come from the final stored values.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Norrorel.Framework.Extensions;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetNutrientCostConstraintValue", false)]
public sealed class FormulaSetNutrientCostConstraintValue : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var paramIn = args.Json.FromJson<FormulaSetNutrientCostConstraintArg>();
        var fieldName = paramIn.FieldName;
        var nutrientValues = paramIn.NutrientCostConstraintValues;

        // The calculator and relationalNutrientContent are built once and shared by every entry.
        // relationalNutrientContent is the recipe's result of ApplyFactor100 for a value of 1,
        // taken as non-null.
        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);
        var formulaHelper = new FormulaHelper(this.BusinessServices);
        double relationalNutrientContent = formulaHelper.ApplyFactor100(Entity, Entity, 1,
            Entity.HasAbsoluteComposition || !Entity.IsPercentual)!.Value;
        var workingDataSet = BusinessServices.WorkingDataSet;
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(this.BusinessServices);

        foreach (var nutrientValue in nutrientValues)
        {
            // This is the display value of one base unit for this nutrient and constraint type. A
            // missing result becomes 0, which makes the factor below 0.
            double nutrientContentInBase = calculator.ConvertValueToDisplayValue(1, nutrientValue.NutrientId, nutrientValue.ConstraintTypeName).GetValueOrDefault();
            
            // Example: a display value of 1000 for one base unit over a relational content of 100
            // gives 10, so a cost of 2.5 is scaled to 25 before unit conversion. A relational
            // content of 0 gives an infinite or NaN factor.
            double factorForUnit = nutrientContentInBase / relationalNutrientContent;
            var key = new NutrientCostConstraint(nutrientValue.NutrientId, nutrientValue.ConstraintTypeName).DomainKey;
            var nutrientCostConstraint = Entity.NutrientCostConstraintValues.GetByDomainKey(key);
            // An entry for a constraint the recipe lacks adds a new one with Use set, even if the
            // field name then matches no case below.
            if (nutrientCostConstraint == null)
            {
                nutrientCostConstraint = new NutrientCostConstraint(nutrientValue.NutrientId,
                    nutrientValue.ConstraintTypeName) { Use = true };
                Entity.NutrientCostConstraintValues.Add(nutrientCostConstraint);
            }

            var currencyId = nutrientCostConstraint.CurrencyId;
            // This is compared before the cost cases overwrite CurrencyId. It is true when the
            // constraint's stored currency differs from the recipe currency, or from the working
            // data set currency when the recipe has none.
            var useCurrency = currencyId != (Entity.CurrencyId ?? workingDataSet.CurrencyId);
            switch (fieldName)
            {
                case "DeviationMinimum":
                    nutrientCostConstraint.DeviationMinimum =
                        calculator.ConvertDisplayValueToValue(nutrientValue.CostConstraintValue, nutrientValue.NutrientId, nutrientValue.ConstraintTypeName);
                    break;
                case "DeviationMaximum":
                    nutrientCostConstraint.DeviationMaximum =
                        calculator.ConvertDisplayValueToValue(nutrientValue.CostConstraintValue, nutrientValue.NutrientId, nutrientValue.ConstraintTypeName);
                    break;
                case "MaximalCostMinimum":
                    // Setting either cost bound moves the constraint onto the current currency.
                    // When it was on another currency, the opposite bound, if set, is rebuilt
                    // below from its visual value so both bounds share one currency.
                    nutrientCostConstraint.CurrencyId = Entity.CurrencyId ?? workingDataSet.CurrencyId;
                    nutrientCostConstraint.MaximalCostMinimum = unitConverter.ConvertValueFromBaseToUnit(
                        nutrientValue.CostConstraintValue !* factorForUnit, workingDataSet.PriceWeightUnitId);
                    if (useCurrency && nutrientCostConstraint.MaximalCostMaximum != null)
                        // If currency changed, apply new Exchange Rate and take VisualMaximalCostMaximum as new base
                        nutrientCostConstraint.MaximalCostMaximum = unitConverter.ConvertValueFromBaseToUnit(
                            nutrientCostConstraint.VisualMaximalCostMaximum !* factorForUnit,
                            workingDataSet.PriceWeightUnitId);
                    break;
                case "MaximalCostMaximum":
                    nutrientCostConstraint.CurrencyId = Entity.CurrencyId ?? workingDataSet.CurrencyId;
                    nutrientCostConstraint.MaximalCostMaximum = unitConverter.ConvertValueFromBaseToUnit(
                        nutrientValue.CostConstraintValue !* factorForUnit, workingDataSet.PriceWeightUnitId);
                    if (useCurrency && nutrientCostConstraint.MaximalCostMinimum != null)
                        // If currency changed, apply new Exchange Rate and take VisualMaximalCostMinimum as new base
                        nutrientCostConstraint.MaximalCostMinimum = unitConverter.ConvertValueFromBaseToUnit(
                            nutrientCostConstraint.VisualMaximalCostMinimum !* factorForUnit,
                            workingDataSet.PriceWeightUnitId);

                    break;
                case "Use":
                    nutrientCostConstraint.Use = nutrientValue.Use;
                    break;
            }
        }
        FormulaCalculateVisualNutrientCostConstraintsHelper.CalculateVisualNutrientCostConstraints(Entity.NutrientCostConstraintValues, calculator,
            relationalNutrientContent, unitConverter, workingDataSet);

        return FunctionResponse.Ok();
    }
}
