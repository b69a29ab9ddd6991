/*
 * Writes a single visual constraint value typed into the UI onto a consolidated material
 * constraint of the production order. It stores both the visual value and a base-unit value.
 * Execute reads the material, constraint type, field name and optional new value from the JSON
 * argument, then finds or creates the non-concentrate constraint. It then converts and stores the
 * value using the display factor derived from the product in the client-side shared state.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using System.Globalization;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Sets one of the four visual constraint values (VisualMinimum / VisualMaximum / VisualLowerLimit /
/// VisualUpperLimit) for a consolidated material constraint directly from its Visual strip textbox.
/// The constraint is created with the given constraint type when it does not exist yet.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetConsolidatedMaterialValue))]
public sealed class ProductionOrderSetConsolidatedMaterialValue : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {SharedFunction.ProductionOrderSetConsolidatedMaterialValue} requires {nameof(ProductionOrderSharedState)}");
        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetConsolidatedMaterialValueArg>();

        var materialTypedId = arg.MaterialTypedId;
        var constraintTypeName = arg.ConstraintTypeName;
        var fieldName = arg.FieldName;
        // A null value clears both the visual field and the stored field. Otherwise the value is
        // converted with the invariant culture, so the result does not depend on the user's
        // regional settings.
        double? newValue = arg.NewValue is null
            ? null
            : Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture);

        // Execute always uses a non-concentrate constraint; the constraint type name only matters
        // when a new constraint has to be created.
        var materialConstraint = GetOrAddConstraint(materialTypedId, isConcentrate: false, constraintTypeName: constraintTypeName);
        SetConstraintValue(sharedState, materialConstraint, fieldName, newValue);

        return FunctionResponse.OkTask();
    }

    /// <summary>
    /// Finds the constraint by material id and concentrate flag. When it is absent, a new one is
    /// created with the material's domain type, id and the given type name, then added to the
    /// order's collection, so later calls reach the same instance.
    /// </summary>
    private ConsolidatedMaterialConstraint GetOrAddConstraint(NorrorelTypedId materialTypedId, bool isConcentrate, string constraintTypeName)
    {
        var constraint = Entity.ProductionOrderConsolidatedMaterialConstraints
            .Find(materialTypedId.Id, isConcentrate);

        if (constraint is null)
        {
            constraint = new ConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, isConcentrate)
            {
                ConstraintTypeName = constraintTypeName,
            };
            Entity.ProductionOrderConsolidatedMaterialConstraints.Add(constraint);
        }

        return constraint;
    }

    private static void SetConstraintValue(
        ProductionOrderSharedState sharedState,
        ConsolidatedMaterialConstraint materialConstraint,
        string fieldName,
        double? value)
    {
        // The textbox edits the display value (e.g. % for MainPercentAbsolute constraints where factor100 = 100).
        // Divide it by the display factor so the stored constraint value is in the factor-1 base unit.
        var productForFactor = sharedState.Product;
        var compositionDisplayFactor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(productForFactor, productForFactor);
        // The factor depends on the product's composition display factor and on whether
        // IsAbsOrDmConstraint holds for the constraint type. When the helper yields null, 1.0 is
        // used, so the stored value equals the visual one.
        double internalConstraintDisplayFactor = FormulaCompositionDisplayHelper.ApplyFactor100(
            productForFactor,
            productForFactor,
            compositionDisplayFactor,
            materialConstraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1.0;

        // Each case keeps a visual field and its stored counterpart in step. With a factor of 100,
        // a typed 25 is stored as 0.25, and a null value stays null because the division is lifted
        // over nullable doubles.
        switch (fieldName)
        {
            case nameof(ConsolidatedMaterialConstraint.VisualMinimum):
                materialConstraint.VisualMinimum = value;
                materialConstraint.Minimum = value / internalConstraintDisplayFactor;
                break;
            case nameof(ConsolidatedMaterialConstraint.VisualMaximum):
                materialConstraint.VisualMaximum = value;
                materialConstraint.Maximum = value / internalConstraintDisplayFactor;
                break;
            case nameof(ConsolidatedMaterialConstraint.VisualLowerLimit):
                materialConstraint.VisualLowerLimit = value;
                materialConstraint.LowerLimit = value / internalConstraintDisplayFactor;
                break;
            case nameof(ConsolidatedMaterialConstraint.VisualUpperLimit):
                materialConstraint.VisualUpperLimit = value;
                materialConstraint.UpperLimit = value / internalConstraintDisplayFactor;
                break;
            default:
                // Any field name other than the four visual fields is rejected here.
                throw new NotImplementedException($"fieldName {fieldName}");
        }
    }
}
