/*
 * Sets the visible minimum or maximum of a project-wide material constraint, picking the lot
 * constraint list when the typed id names a Lot and the material constraint list otherwise. The
 * base value comes from a composition converter that maps the typed value from the unit system to
 * base. Unlike the other project executors here, it does not check for a client context or read
 * PassThroughObject.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectSetGlobalMaterialConstraint")]
public sealed class ProductionOrderProjectSetGlobalMaterialConstraint : BestmixSharedFunctionExecutor<Domain.DomainObjects.Procision.ProductionOrderProject> {

  public override async Task<FunctionResponse> Execute(FunctionArgument args) {
    var rq = args.Json.FromJson<ProductionOrderProjectSetGlobalMaterialConstraintValueArg>()!;
    var materialTypedId = rq.MaterialTypedId;
    var fieldName = rq.FieldName;
    var newValue = rq.NewValue;

    var conv = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

    // Only DomainTypeName decides the list; the lookup then matches the whole typed id with the
    // concentrate flag false.
    var constraints = materialTypedId.DomainTypeName == nameof(Domain.DomainObjects.Procision.Lot) ? Entity.ProductionOrderLotConstraints : Entity.ProductionOrderMaterialConstraints;
    
    var materialConstraint = constraints.Find(materialTypedId, false);
    if (materialConstraint is null) {
      // A new constraint starts with Use set to true and only the chosen bound filled; an unknown
      // field name throws before anything is added to the list.
      materialConstraint = fieldName switch {
        nameof(MaterialConstraint.VisualMinimum) => new(materialTypedId, false) { Minimum = conv.ConvertValueFromUnitSystemToBase(newValue), VisualMinimum = newValue, Use = true },
        nameof(MaterialConstraint.VisualMaximum) => new(materialTypedId, false) { Maximum = conv.ConvertValueFromUnitSystemToBase(newValue), VisualMaximum = newValue, Use = true },
        _ => throw new NotImplementedException($"{fieldName} constraint has not been implemented yet")
      };

      constraints.Add(materialConstraint);
    }
    else {
      // An existing constraint gets its base and visible value updated, leaving its Use
      // flag as it was.
      switch (fieldName) {
        case nameof(MaterialConstraint.VisualMinimum):
          materialConstraint.Minimum = conv.ConvertValueFromUnitSystemToBase(newValue);
          materialConstraint.VisualMinimum = newValue;
          break;

        case nameof(MaterialConstraint.VisualMaximum):
          materialConstraint.Maximum = conv.ConvertValueFromUnitSystemToBase(newValue);
          materialConstraint.VisualMaximum = newValue;
          break;

        default:
          throw new NotImplementedException($"{fieldName} constraint has not been implemented yet");
      }
    }

    return FunctionResponse.Ok();
  }
}
