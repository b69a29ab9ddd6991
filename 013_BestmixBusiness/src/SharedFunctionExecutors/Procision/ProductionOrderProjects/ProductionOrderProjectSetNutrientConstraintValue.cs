/*
 * Updates one field of a nutrient constraint on a production order in a project, given as JSON
 * with the order's typed id, the nutrient id, constraint type name, field name and new value.
 * Product ids are refused. For the Use field the new value is read as a bool; for any other field
 * it is read as a number and converted from display to stored value by an analysis calculator
 * built for that order. The constraint is then found by nutrient id and type name, created if
 * needed, and the chosen field written.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrders;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectSetNutrientConstraintValue")]
public class ProductionOrderProjectSetNutrientConstraintValue : BestmixSharedFunctionExecutor<Domain.DomainObjects.Procision.ProductionOrderProject> {

  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction ProductionOrderProjectSetNutrientConstraintValue requires {nameof(ProductionOrderProjectSharedState)}");
    var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

    var rq = args.Json.FromJson<ProductionOrderSetNutrientValueArg>()!;
    Ensure.That(rq != null, $"SharedFunction ProductionOrderProjectSetNutrientConstraintValue requires {nameof(ProductionOrderSetNutrientValueArg)}");
    Ensure.That(rq.MainFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed");

    var productionOrderId = rq.MainFormulaTypedId;
    var nutrientId = rq.NutrientId;
    var fieldName = rq.FieldName;
    var constraintTypeName = rq.ConstraintTypeName;
    double? displayValue = null;

    var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId.Id);
    bool use = false;
    double? value = null;
    if (fieldName == nameof(NutrientConstraint.Use)) {
      // The cast throws when NewValue is null or not a boolean.
      use = (bool)rq.NewValue!;
    }
    else {
      displayValue = rq.NewValue is null ? (double?)null : Convert.ToDouble(rq.NewValue);
      // The calculator is built only when a numeric field is set, so toggling Use does no async
      // work.
      var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, BusinessServices);
      value = analysisCalculator.ConvertDisplayValueToValue(displayValue, nutrientId, constraintTypeName);
    }

    var nutrientConstraints = productionOrder.ProductionOrderNutrientConstraints;
    var nutrientConstraint = nutrientConstraints.FirstOrDefault(x => x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);
    if (nutrientConstraint is null) {
      // With no existing constraint, a null display value ends the call early, so clearing a field
      // or setting Use on an absent constraint creates nothing; a newly created one starts with
      // Use true.
      if (displayValue is null) {
        return FunctionResponse.Ok();
      }

      nutrientConstraint = new NutrientConstraint {
        NutrientId = nutrientId,
        ConstraintTypeName = constraintTypeName,
        Use = true
      };
      nutrientConstraints.Add(nutrientConstraint);
    }

    switch (fieldName) {
      case nameof(NutrientConstraint.VisualMinimum):
        nutrientConstraint.VisualMinimum = displayValue;
        nutrientConstraint.Minimum = value;
        // Writing a bound by hand clears its FromEquation counterpart, so the typed value replaces
        // any equation-derived one; each of the five bounds follows this pattern.
        nutrientConstraint.MinimumFromEquation = null;
        break;

      case nameof(NutrientConstraint.VisualMaximum):
        nutrientConstraint.VisualMaximum = displayValue;
        nutrientConstraint.Maximum = value;
        nutrientConstraint.MaximumFromEquation = null;
        break;

      case nameof(NutrientConstraint.VisualTarget):
        nutrientConstraint.VisualTarget = displayValue;
        nutrientConstraint.Target = value;
        nutrientConstraint.TargetFromEquation = null;
        break;

      case nameof(NutrientConstraint.VisualLowerLimit):
        nutrientConstraint.VisualLowerLimit = displayValue;
        nutrientConstraint.LowerLimit = value;
        nutrientConstraint.LowerLimitFromEquation = null;
        break;

      case nameof(NutrientConstraint.VisualUpperLimit):
        nutrientConstraint.VisualUpperLimit = displayValue;
        nutrientConstraint.UpperLimit = value;
        nutrientConstraint.UpperLimitFromEquation = null;
        break;

      case nameof(NutrientConstraint.Use):
        nutrientConstraint.Use = use;
        break;

      default:
        throw new NotImplementedException($"Field name {fieldName} in {nameof(ProductionOrderProjectSetNutrientConstraintValue)}");
    }

    return FunctionResponse.Ok();
  }
}
