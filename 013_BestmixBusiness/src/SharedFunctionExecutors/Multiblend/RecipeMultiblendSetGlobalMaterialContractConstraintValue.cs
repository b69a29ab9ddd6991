/*
 * Sets the visual minimum, the visual maximum or the Use flag of a contract material constraint on
 * a recipe multiblend. The flow follows the material consumption executor, but it keys by the
 * contract's typed id and works on the ContractMaterialConstraints collection. NewValue is read as
 * a bool or a nullable double, depending on the field. The dimension is mapped and the constraint
 * is found or created. Bounds are stored both as entered and divided into base units by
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

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialContractConstraintValue))]
    public class RecipeMultiblendSetGlobalMaterialContractConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var functionArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialContractConstraintValueArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialContractConstraintValue requires RecipeMultiblendSetGlobalMaterialContractConstraintValueArg");
            Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(functionArg.FieldName), "Cannot set unsupported fieldName FieldName");

            // The contract's typed id is the lookup key. Its DomainTypeName and Id also seed a new
            // constraint, in the same way a material id does in the other executors.
            var materialTypedId = functionArg.ContractTypedId;
            var siteId = functionArg.SiteId;
            var dimensionId = functionArg.DimensionId;
            var fieldName = functionArg.FieldName;

            double? value = null;
            var use = false;
            // The Use branch is chosen by comparing against
            // FormulaProjectMaterialConstraint.PropertyUse. For Use, the cast requires a boxed
            // bool. Any other field is parsed as a nullable double with the invariant culture.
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

            // Contract constraints live in their own collection, separate from
            // MaterialConstraints. They are keyed by contract, site and mapped dimension.
            var contractConstraint = Entity.ContractMaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
            if (contractConstraint == null)
            {
                // A constraint created on its first edit starts enabled with zero consumption. It
                // is added to the entity before the switch writes the requested field.
                contractConstraint = new FormulaProjectContractMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                {
                    Use = true,
                    Consumption = 0
                };

                Entity.ContractMaterialConstraints.Add(contractConstraint);
            }
            
            // For example, with a factor of 1000, a visual minimum of 300 stores a Minimum of 0.3.
            // A null value clears both the visual and the stored bound.
            switch (fieldName)
            {
                case FormulaProjectContractMaterialConstraint.PropertyVisualMinimum:
                    contractConstraint.VisualMinimum = value;
                    contractConstraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectContractMaterialConstraint.PropertyVisualMaximum:
                    contractConstraint.VisualMaximum = value;
                    contractConstraint.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectContractMaterialConstraint.PropertyUse:
                    contractConstraint.Use = use;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Display units per base unit, found by converting the value 1. The bounds above divide by
        /// it.
        /// </summary>
        private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
        {
            return unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1).Value;
        }
    }
}
