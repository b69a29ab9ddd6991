/*
 * Applies one edited nutrient-constraint field to the main production order and to each included
 * order whose product matches the executing entity's product. The entered display value is
 * converted to a stored value once, using an analysis calculator built for the entity. That one
 * converted value is then written into every matching order's constraint, identified by nutrient
 * id and constraint type. A missing constraint is created only when a value is being set.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetNutrientValue))]
public sealed class ProductionOrderSetNutrientValue : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderSetMaterialValue requires ProductionOrderSharedState");

        var sharedState = (IProcisionSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetNutrientValueArg>();

        var mainFormulaTypedId = arg.MainFormulaTypedId;
        var nutrientId = arg.NutrientId;
        var fieldName = arg.FieldName;
        var constraintTypeName = arg.ConstraintTypeName;

        double? displayValue = null;
        bool use = false;
        double? valueBlubb = null;
        if (fieldName == nameof(NutrientConstraint.Use))
        {
            // This is an unboxing cast, so for the Use field NewValue must hold a boolean; no
            // conversion is attempted.
            use = (bool)arg.NewValue!;
        }
        else
        {
            // A null NewValue keeps displayValue null, which clears the bound. The converted
            // valueBlubb is shared by every order below.
            displayValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue) : null;
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);
            valueBlubb = analysisCalculator.ConvertDisplayValueToValue(displayValue, nutrientId, constraintTypeName);
        }

        // The main order comes from the shared state by the id in MainFormulaTypedId. The product
        // filter below uses the executing entity's ProductId, not the main order's.
        var mainProductionOrder = sharedState.ProductionOrdersById[mainFormulaTypedId.Id];

        var allIncludedFormulasForTheProductIncludingSub = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainProductionOrder, sharedState)
            .Append(mainProductionOrder)
            .Where(x => x.ProductId == Entity.ProductId);

        foreach (var productionOrder in allIncludedFormulasForTheProductIncludingSub)
        {
            var nutrientConstraintCollection = productionOrder.ProductionOrderNutrientConstraints;
            // Only the first constraint with this nutrient and constraint type is edited.
            var editMe = nutrientConstraintCollection.FirstOrDefault(x => x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);

            if (editMe is null)
            {
                // Clearing a value creates nothing where no constraint exists. For the Use field
                // displayValue is always null, so toggling Use reaches only orders that already
                // have the constraint.
                if (displayValue is null)
                {
                    continue;
                }

                // A constraint created here starts switched on, so setting a bound on an order
                // that lacks it also activates it.
                editMe = new NutrientConstraint
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = constraintTypeName,
                    Use = true
                };

                nutrientConstraintCollection.Add(editMe);
            }

            switch (fieldName)
            {
                // Each bound stores the display value and its converted value, and drops any
                // equation-derived value for that bound.
                case nameof(NutrientConstraint.VisualMinimum):
                    editMe.VisualMinimum = displayValue;
                    editMe.Minimum = valueBlubb;
                    editMe.MinimumFromEquation = null;
                    break;
                case nameof(NutrientConstraint.VisualMaximum):
                    editMe.VisualMaximum = displayValue;
                    editMe.Maximum = valueBlubb;
                    editMe.MaximumFromEquation = null;
                    break;
                case nameof(NutrientConstraint.VisualTarget):
                    editMe.VisualTarget = displayValue;
                    editMe.Target = valueBlubb;
                    editMe.TargetFromEquation = null;
                    break;
                case nameof(NutrientConstraint.VisualLowerLimit):
                    editMe.VisualLowerLimit = displayValue;
                    editMe.LowerLimit = valueBlubb;
                    editMe.LowerLimitFromEquation = null;
                    break;
                case nameof(NutrientConstraint.VisualUpperLimit):
                    editMe.VisualUpperLimit = displayValue;
                    editMe.UpperLimit = valueBlubb;
                    editMe.UpperLimitFromEquation = null;
                    break;
                case nameof(NutrientConstraint.Use):
                    editMe.Use = use;
                    break;
                default:
                    // An unknown field name throws after a new constraint may already have been
                    // added to the first order.
                    throw new NotImplementedException($"{nameof(NutrientConstraint)} {fieldName}");
            }
        }

        return FunctionResponse.Ok();
    }
}
