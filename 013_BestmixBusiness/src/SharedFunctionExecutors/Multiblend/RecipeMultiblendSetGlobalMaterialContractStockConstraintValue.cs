/*
 * Sets the visual minimum, the visual maximum or the Use flag of a material stock constraint that
 * carries the Contract sub type on a recipe multiblend. Execute deserializes the general stock
 * argument and reads NewValue as a bool or a nullable double, depending on the field. It then maps
 * the dimension and finds or creates the constraint for the material, site, Contract sub type and
 * mapped dimension. Bounds are stored as entered and also divided into base units by
 * MaterialConstraintFactor.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockConstraintValue))]
    public class RecipeMultiblendSetGlobalMaterialContractStockConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The argument is the general stock type. The Contract sub type is fixed by this
            // executor and is not carried in the argument.
            var functionArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockConstraintValueArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialStockConstraintValue requires RecipeMultiblendSetGlobalMaterialStockConstraintValueArg");
            Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(functionArg.FieldName), "Cannot set unsupported fieldName FieldName");

            var materialTypedId = functionArg.MaterialTypedId;
            var isConcentrate = functionArg.IsConcentrate;
            var siteId = functionArg.SiteId;
            var dimensionId = functionArg.DimensionId;
            var fieldName = functionArg.FieldName;

            double? value = null;
            var use = false;
            // For Use, NewValue must be a boxed bool, because the cast unboxes it. For the bounds
            // it must be null or convertible to double under the invariant culture.
            if (fieldName == FormulaProjectMaterialConstraint.PropertyUse)
            {
                use = (bool)functionArg.NewValue;
            }
            else
            {
                value = functionArg.NewValue != null ? Convert.ToDouble(functionArg.NewValue, CultureInfo.InvariantCulture) : (double?)null;
            }

            var formulaDataVisualValueHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var unitConverterConsumption = await formulaDataVisualValueHelper.GetUnitConverterConsumption();

            var mappedHelper = new RecipeMultiblendDimensionHelper(Entity);
            var mappedDimensionId = mappedHelper.GetMappedDimensionId(dimensionId);

            // MaterialStockConstraints holds every stock sub type. Including
            // BestmixStockSubType.Contract in both the lookup and the constructor keeps
            // contract-stock rows apart from other stock rows for the same material, site and
            // dimension.
            var constraint = Entity.MaterialStockConstraints.Find(materialTypedId, siteId, BestmixStockSubType.Contract, mappedDimensionId);
            if (constraint == null)
            {
                // A new row starts enabled with zero consumption and is added before the field is
                // written. Setting only a bound therefore leaves it in use.
                constraint = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, BestmixStockSubType.Contract, mappedDimensionId)
                {
                    Use = true,
                    Consumption = 0
                };

                Entity.MaterialStockConstraints.Add(constraint);
            }
            
            // For example, with a factor of 1000, a visual maximum of 4000 stores a Maximum of 4.
            // A Use edit leaves the bounds unchanged.
            switch (fieldName)
            {
                case FormulaProjectMaterialStockConstraint.PropertyVisualMinimum:
                    constraint.VisualMinimum = value;
                    constraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectMaterialStockConstraint.PropertyVisualMaximum:
                    constraint.VisualMaximum = value;
                    constraint.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectMaterialStockConstraint.PropertyUse:
                    constraint.Use = use;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Converts the value 1 from base units to the unit system, giving the divisor for the
        /// bounds above.
        /// </summary>
        private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
        {
            return unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1).Value;
        }
    }
}
