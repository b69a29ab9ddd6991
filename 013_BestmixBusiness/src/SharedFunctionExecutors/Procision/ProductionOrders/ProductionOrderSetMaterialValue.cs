/*
 * Applies one edited material-constraint field from a client request to production orders held in
 * the client-side shared state. The JSON argument names the parent order, the field, the
 * constraint type and the composition view. In the per-material view every order of the parent's
 * product within the main order's tree is edited; in the per-lot view only the parent is edited.
 * For each target order the constraint is found or created in the lot or material list, then the
 * field is stored both as the visual value and as a converted base value. All changes are made in
 * place on the shared objects, and the response carries no data.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetMaterialValue))]
public sealed class ProductionOrderSetMaterialValue : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as the pass-through object, so this executor must run in a
        // client context where that object is actually present.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderSetMaterialValue requires ProductionOrderSharedState");

        var sharedState = (IProcisionSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetMaterialValueArg>();

        var parentProductionOrderId = arg.ParentProductionOrderId;
        var constraintTypeName = arg.ConstraintTypeName;
        var fieldName = arg.FieldName;
        var compositionViewName = arg.CompositionViewName;

        var mainProductionOrder = Entity;
        var parentProductionOrder = sharedState.ProductionOrdersById[parentProductionOrderId];
        double? newDoubleValue = null;
        bool newBoolValue = false;
        // The Use field takes a boolean; every other field takes a double parsed with the
        // invariant culture, so "1.5" reads as 1.5 whatever the current culture. A null NewValue
        // leaves newDoubleValue null, which then clears the chosen bound.
        if (fieldName == nameof(MaterialConstraint.Use))
        {
            newBoolValue = Convert.ToBoolean(arg.NewValue);
        }
        else if (arg.NewValue != null)
        {
            newDoubleValue = Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture);
        }


        List<ProductionOrder> productionOrders;
        // In the per-material view the edit spreads to the main order and each included order
        // whose product matches the parent's, so one product's constraint stays the same across
        // the tree. ToList fixes this set before parentProductionOrder is reassigned inside the
        // loop.
        if (compositionViewName == BestmixProductionOrderCompositionView.PerMaterial.Name)
        {
            productionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainProductionOrder, sharedState)
                .Append(mainProductionOrder)
                .Where(x => x.ProductId == parentProductionOrder.ProductId)
                .ToList();
        }
        else
        {
            productionOrders = new List<ProductionOrder> { parentProductionOrder };
        }

        foreach (var potentialParentProductionOrder in productionOrders)
        {
            // Reset on each pass because the multilevel branch below may replace it with a
            // production-order id for this order only.
            var materialTypedId = arg.MaterialTypedId;

            // Material is a production order, but one which is already added to the MAIN Production Order...
            // ... find a production order inside the 'parentProductionOrders'-tree with the same Product.
            if (potentialParentProductionOrder.AllowMultilevel && materialTypedId.DomainTypeName.IsProduct())
            {
                // Looks through both material and added-material constraints that are production
                // orders, resolves each through the shared state, and takes the first whose
                // ProductId equals the material's product id; a constraint whose id is not in the
                // shared state gives null and is skipped by the ?. check.
                parentProductionOrder = potentialParentProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints()
                    .Where(x => x.IsProductionOrder)
                    .Select(x => sharedState.ProductionOrdersById.GetValueForKey(x.Id))
                    .FirstOrDefault(x => x?.ProductId == materialTypedId.Id);

                if (parentProductionOrder is null)
                {
                    throw new KeyNotFoundException("No Production Order found for Product");
                }

                // From here on the constraint is keyed by the found production order, not by the
                // product the caller sent.
                materialTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder.Name, parentProductionOrder.Id);
            }

            MaterialConstraint materialConstraint;

            if (compositionViewName == BestmixProductionOrderCompositionView.PerLot.Name)
            {
                // Per-lot constraints live in their own list; a missing one is created as an
                // absolute constraint already switched on.
                materialConstraint = potentialParentProductionOrder.ProductionOrderLotConstraints.Find(materialTypedId);

                // Add to MASTER Production Order
                if (materialConstraint is null)
                {
                    materialConstraint = new(materialTypedId)
                    {
                        ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name,
                        Use = true
                    };

                    potentialParentProductionOrder.ProductionOrderLotConstraints.Add(materialConstraint);
                }
            }
            else if (compositionViewName == BestmixProductionOrderCompositionView.PerMaterial.Name)
            {
                // The material list is searched first, then the added-material list. A constraint
                // missing from both is added to the material list with the caller's constraint
                // type, and its Use flag is not set here.
                materialConstraint = potentialParentProductionOrder.ProductionOrderMaterialConstraints.Find(materialTypedId) ?? potentialParentProductionOrder.ProductionOrderAddedMaterialConstraints.Find(materialTypedId);

                // Add to MASTER Production Order or ONE OF THE OTHER Production Orders (from inner search: PreMix/Flake)
                if (materialConstraint is null)
                {
                    materialConstraint = new(materialTypedId)
                    {
                        ConstraintTypeName = constraintTypeName,
                    };

                    potentialParentProductionOrder.ProductionOrderMaterialConstraints.Add(materialConstraint);
                }
            }
            else
            {
                // Any other view name throws before the current order's constraint is touched.
                // Changes already made to earlier orders in the loop stay in place when an
                // exception is thrown.
                throw new NotImplementedException($"{nameof(BestmixProductionOrderCompositionView)} {compositionViewName}");
            }

            // The converters and the composition helper are rebuilt for every order in the loop.
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitCompositionConverter);

            switch (fieldName)
            {
                case nameof(MaterialConstraint.Use):
                    // Only the flag changes; no bound is converted.
                    materialConstraint.Use = newBoolValue;
                    break;
                case nameof(MaterialConstraint.VisualMinimum):
                    // Enzymes set on inclusion rate take no separate minimum; for them the minimum
                    // follows from the maximum below.
                    if (materialConstraint.IsEnzymeOnInclusionRate)
                    {
                        throw new Exception("Not allowed to set a minimum when material is this type of enzyme");
                    }

                    materialConstraint.VisualMinimum = newDoubleValue;
                    // The visual value is kept as entered, and the stored Minimum is that value
                    // converted according to the constraint type.
                    materialConstraint.Minimum = productionOrderCompositionHelper.ConvertFromVisual(newDoubleValue, materialConstraint.ConstraintTypeName);
                    break;

                case nameof(MaterialConstraint.VisualMaximum):
                    var visualMaximumAsDouble = newDoubleValue;

                    if (materialConstraint.IsEnzymeOnInclusionRate)
                    {
                        // For an inclusion-rate enzyme the entered maximum is converted to a base
                        // value, snapped to the nearest enzyme inclusion step, and converted back
                        // to a visual value.
                        visualMaximumAsDouble = productionOrderCompositionHelper.ConvertToVisual(FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, productionOrderCompositionHelper.ConvertFromVisual(visualMaximumAsDouble, materialConstraint.ConstraintTypeName))!, materialConstraint.ConstraintTypeName);
                        // Minimum and maximum are then set to the same snapped step, so the
                        // constraint allows exactly that one inclusion.
                        materialConstraint.VisualMinimum = visualMaximumAsDouble;
                        materialConstraint.Minimum = productionOrderCompositionHelper.ConvertFromVisual(visualMaximumAsDouble, materialConstraint.ConstraintTypeName)!;
                    }

                    materialConstraint.VisualMaximum = visualMaximumAsDouble;
                    // The maximum is stored in both forms; for an enzyme this is the snapped
                    // value, not the raw entry.
                    materialConstraint.Maximum = productionOrderCompositionHelper.ConvertFromVisual(visualMaximumAsDouble, materialConstraint.ConstraintTypeName)!;

                    break;

                case nameof(MaterialConstraint.VisualLowerLimit):
                    // Lower and upper limits follow the same pattern: the entered visual value
                    // plus its converted base value.
                    materialConstraint.VisualLowerLimit = newDoubleValue;
                    materialConstraint.LowerLimit = productionOrderCompositionHelper.ConvertFromVisual(newDoubleValue, materialConstraint.ConstraintTypeName);
                    break;
                case nameof(MaterialConstraint.VisualUpperLimit):
                    materialConstraint.VisualUpperLimit = newDoubleValue;
                    materialConstraint.UpperLimit = productionOrderCompositionHelper.ConvertFromVisual(newDoubleValue, materialConstraint.ConstraintTypeName);
                    break;
                default:
                    // An unknown field name throws after the constraint may already have been
                    // created and added to the order.
                    throw new NotImplementedException($"{nameof(fieldName)} {fieldName}");
            }
        }

        // Success is returned only once every target order has been updated.
        return FunctionResponse.Ok();
    }
}
