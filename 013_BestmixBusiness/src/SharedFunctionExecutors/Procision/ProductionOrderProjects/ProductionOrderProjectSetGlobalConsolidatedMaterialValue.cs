/*
 * Sets the visible minimum or maximum of a project-level consolidated material constraint and
 * stores the base value converted from the composition unit of the current unit system. The
 * constraint sits directly on the project entity, not on a production order, and is always looked
 * up and created with the concentrate flag false. Execute still requires a client context and the
 * shared state in PassThroughObject.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using System.Globalization;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectSetGlobalConsolidatedMaterialValue")]
public class ProductionOrderProjectSetGlobalConsolidatedMaterialValue : BestmixSharedFunctionExecutor<Domain.DomainObjects.Procision.ProductionOrderProject> {

  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction ProductionOrderProjectSetGlobalConsolidatedMaterialValue requires {nameof(ProductionOrderProjectSharedState)}");
    var _ = (ProductionOrderProjectSharedState)args.PassThroughObject;

    var rq = args.Json.FromJson<ProductionOrderProjectSetGlobalMaterialConstraintValueArg>()!;
    var materialTypedId = rq.MaterialTypedId;
    var fieldName = rq.FieldName;
    var displayValue = rq.NewValue is null ? (double?)null : Convert.ToDouble(rq.NewValue, CultureInfo.InvariantCulture);

    // When no constraint exists for the material id, a new one is created and added to the entity
    // before the field name is checked.
    var materialConstraint = Entity.ProductionOrderConsolidatedMaterialConstraints.Find(materialTypedId.Id, false);
    if (materialConstraint is null) {
      materialConstraint = new ConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, false);
      Entity.ProductionOrderConsolidatedMaterialConstraints.Add(materialConstraint);
    }

    // The unit converter and the WorkingDataSet are built on every call; the data set supplies
    // UnitSystem.CompositionUnitId, the unit the typed value is read in before conversion to base.
    var compUnitConv = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
    var workingDataSet = new WorkingDataSet(BusinessServices.Context);
    switch (fieldName) {
      case "VisualMinimum":
        materialConstraint.VisualMinimum = displayValue;
        materialConstraint.Minimum = compUnitConv.ConvertValueFromUnitToBase(displayValue, workingDataSet.UnitSystem.CompositionUnitId, false);
        break;

      case "VisualMaximum":
        materialConstraint.VisualMaximum = displayValue;
        materialConstraint.Maximum = compUnitConv.ConvertValueFromUnitToBase(displayValue, workingDataSet.UnitSystem.CompositionUnitId, false);
        break;

      // Lower and upper limits are not handled here; any name other than the two visual bounds
      // throws.
      default:
        throw new NotImplementedException($"fieldName {fieldName}");
    }

    return FunctionResponse.Ok();
  }
}
