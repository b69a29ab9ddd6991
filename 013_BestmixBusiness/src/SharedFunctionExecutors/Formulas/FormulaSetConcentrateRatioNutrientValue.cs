/*
 * Sets one limit field of a concentrate ratio constraint, identified by constraint type and three
 * nutrient ids. An AnalysisCalculator converts the new display value to a stored value using the
 * on-product value type, and both values are written to the pair of fields chosen by FieldName. A
 * missing constraint is created only when a value is given. Setting a field to null on an existing
 * constraint keeps the constraint with that field cleared. Any change then marks the optimization
 * invalid.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos;

[ExecutesSharedFunction("FormulaSetConcentrateRatioNutrientValue")]
public class FormulaSetConcentrateRatioNutrientValue : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arguments = args.Json.FromJson<FormulaSetConcentrateRatioNutrientValueArg>();

        string constraintTypeName = arguments.ConstraintTypeName;
        int nutrientId = arguments.NutrientId;
        int numeratorNutrientId = arguments.NumeratorNutrientId;
        int denominatorNutrientId = arguments.DenominatorNutrientId;
        string fieldName = arguments.FieldName;
        double? value = null;
        // A null NewValue stays null, and the null flows into both the visual and the stored
        // field.
        double? displayValue = arguments.NewValue is null ? null : Convert.ToDouble(arguments.NewValue);

        AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
            this.Entity,
            this.BusinessServices);

        // The display value and its converted value are written together below, so the visual
        // field and its stored field stay in step.
        value = analysisCalculator.ConvertDisplayValueToValue(
            displayValue, nutrientId, BestmixFormulaNutrientValueType.OnProduct.Name!);

        // This key-only object is used for the lookup and is also the instance added when no
        // constraint exists yet.
        ConcentrateRatioConstraint domainKeyObject = new()
        {
            ConstraintTypeName = constraintTypeName,
            NutrientId = nutrientId,
            NumeratorNutrientId = numeratorNutrientId,
            DenominatorNutrientId = denominatorNutrientId
        };

        ConcentrateRatioConstraint? concentrateRatioConstraint =
            this.Entity.ConcentrateRatioConstraints.GetByDomainKey(domainKeyObject.DomainKey);
        if (concentrateRatioConstraint is null)
        {
            if (!displayValue.HasValue)
            {
                // Clearing a field of a constraint that does not exist changes nothing and skips
                // the optimization invalidation.
                return FunctionResponse.Ok();
            }

            this.Entity.ConcentrateRatioConstraints.Add(concentrateRatioConstraint = domainKeyObject);
        }

        // FieldName must be one of the four visual field names; for example, "VisualMaximum" sets
        // VisualMaximum and Maximum.
        switch (fieldName)
        {
            case nameof(ConcentrateRatioConstraint.VisualMinimum):
                concentrateRatioConstraint.VisualMinimum = displayValue;
                concentrateRatioConstraint.Minimum = value;
                break;
            case nameof(ConcentrateRatioConstraint.VisualMaximum):
                concentrateRatioConstraint.VisualMaximum = displayValue;
                concentrateRatioConstraint.Maximum = value;
                break;
            case nameof(ConcentrateRatioConstraint.VisualLowerLimit):
                concentrateRatioConstraint.VisualLowerLimit = displayValue;
                concentrateRatioConstraint.LowerLimit = value;
                break;
            case nameof(ConcentrateRatioConstraint.VisualUpperLimit):
                concentrateRatioConstraint.VisualUpperLimit = displayValue;
                concentrateRatioConstraint.UpperLimit = value;
                break;
            default:
                // Any other name fails this condition; a newly created constraint has already been
                // added to the list by this point.
                this.RequireCondition(false, "Unsupported fieldName");
                break;
        }

        FormulaHelper formulaHelper = new(this.BusinessServices);
        // Reached only after a field was written.
        formulaHelper.SetOptimizationInvalid(this.Entity);
        return FunctionResponse.Ok();
    }
}
