/*
 * Stores a user-entered value on a consolidated material constraint of one production order in a
 * project, keeping the visible value and its base value in step. Execute decodes the JSON
 * argument, takes the main production order from the client-side shared state, fetches or creates
 * the non-concentrate constraint for the material, and hands off to SetConstraintValue. That
 * method derives a factor from the order's product formula and divides the visible value by it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using System.Globalization;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectSetConsolidatedMaterialValue")]
public sealed class ProductionOrderProjectSetConsolidatedMaterialValue : BestmixSharedFunctionExecutor<ProductionOrderProject> {

  public override Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction ProductionOrderProjectSetConsolidatedMaterialValue requires {nameof(ProductionOrderProjectSharedState)}");
    var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

    var rq = args.Json.FromJson<ProductionOrderProjectSetConsolidatedMaterialValueArg>()!;
    var productionOrderId = rq.MainProductionOrderId;
    var productionOrder = sharedState.ProductionOrdersById[productionOrderId];
    var materialTypedId = rq.MaterialTypedId;
    var constraintTypeName = rq.ConstraintTypeName;
    var fieldName = rq.FieldName;
    // NewValue is parsed with the invariant culture, so a string "1.5" gives 1.5 whatever the
    // user's locale; a null NewValue clears the field.
    var displayValue = rq.NewValue is null ? (double?)null : Convert.ToDouble(rq.NewValue, CultureInfo.InvariantCulture);

    var materialConstraint = GetOrAddConstraint(productionOrder, materialTypedId, false, constraintTypeName);

    SetConstraintValue(sharedState, productionOrder, materialConstraint, fieldName, displayValue);

    return FunctionResponse.OkTask();
  }

  /// <summary>
  /// Finds the constraint matching this material id and concentrate flag, or creates one and adds
  /// it to the order, so later calls for the same material reuse it. The constraint type name is
  /// set only when the constraint is created.
  /// </summary>
  private static ConsolidatedMaterialConstraint GetOrAddConstraint(ProductionOrder productionOrder, NorrorelTypedId materialTypedId, bool isConcentrate, string constraintTypeName) {
    var constraint = productionOrder.ProductionOrderConsolidatedMaterialConstraints.Find(materialTypedId.Id, isConcentrate);
    if (constraint is null) {
      constraint = new ConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, isConcentrate) {
        ConstraintTypeName = constraintTypeName
      };
      productionOrder.ProductionOrderConsolidatedMaterialConstraints.Add(constraint);
    }

    return constraint;
  }

  private static void SetConstraintValue(
    ProductionOrderProjectSharedState sharedState,
    ProductionOrder productionOrder,
    ConsolidatedMaterialConstraint materialConstraint,
    string fieldName,
    double? value) {
    var formula = sharedState.ProductsById[productionOrder.ProductId];
    var compositionDisplayFactor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(formula, formula);
    // A null from ApplyFactor100 falls back to 1, making the base value equal to the visible one;
    // with a factor of 100 a visible 25 is stored as 0.25. A null value stays null through the
    // division.
    var factor100 = FormulaCompositionDisplayHelper.ApplyFactor100(formula, formula, compositionDisplayFactor, materialConstraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;

    // Only the four visual bound names are accepted; any other throws NotImplementedException,
    // after GetOrAddConstraint has already run.
    switch (fieldName) {
      case "VisualMinimum":
        materialConstraint.VisualMinimum = value;
        materialConstraint.Minimum = value / factor100;
        break;

      case "VisualMaximum":
        materialConstraint.VisualMaximum = value;
        materialConstraint.Maximum = value / factor100;
        break;

      case "VisualLowerLimit":
        materialConstraint.VisualLowerLimit = value;
        materialConstraint.LowerLimit = value / factor100;
        break;

      case "VisualUpperLimit":
        materialConstraint.VisualUpperLimit = value;
        materialConstraint.UpperLimit = value / factor100;
        break;

      default:
        throw new NotImplementedException($"fieldName {fieldName}");
    }
  }
}
