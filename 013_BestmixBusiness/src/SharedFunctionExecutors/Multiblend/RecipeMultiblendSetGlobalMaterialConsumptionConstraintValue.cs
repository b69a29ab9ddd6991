/*
 * Sets one field of a material consumption constraint on a recipe multiblend: the visual minimum,
 * the visual maximum or the Use flag. Execute parses the argument and reads NewValue as a bool or
 * as a nullable double, depending on the field. It then gets the consumption unit converter and
 * the mapped dimension, and finds or creates the constraint for the material, site and mapped
 * dimension. Bounds are stored twice: as entered, and converted to base units through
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
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue))]
    public class RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var functionArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue requires RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg");
            // The accepted names come from a list in RecipeMultiblendMaterialsHelper. The
            // contract, contract stock and transfer executors check against the same list.
            Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(functionArg.FieldName), "Cannot set unsupported fieldName FieldName");

            var materialTypedId = functionArg.MaterialTypedId;
            var isConcentrate = functionArg.IsConcentrate;
            var siteId = functionArg.SiteId;
            var dimensionId = functionArg.DimensionId;
            var fieldName = functionArg.FieldName;

            double? value = null;
            var use = false;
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

            // Keyed by the mapped dimension id, so a later edit finds a constraint created here.
            var constraint = Entity.MaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
            if (constraint == null)
            {
                // A constraint created on its first edit is switched on and has zero consumption.
                // Setting only a bound therefore leaves the material in use, until Use is set to
                // false in a separate call.
                constraint = new FormulaProjectMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                {
                    Use = true,
                    Consumption = 0
                };

                Entity.MaterialConstraints.Add(constraint);
            }
            
            // For example, with a factor of 1000, a visual maximum of 2500 stores a Maximum of
            // 2.5. An edit to Use leaves both bounds as they were.
            switch (fieldName)
            {
                case FormulaProjectMaterialConstraint.PropertyVisualMinimum:
                    constraint.VisualMinimum = value;
                    constraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectMaterialConstraint.PropertyVisualMaximum:
                    constraint.VisualMaximum = value;
                    constraint.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectMaterialConstraint.PropertyUse:
                    constraint.Use = use;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Gives display units per base unit by converting the value 1. Dividing by it turns a
        /// display value back into a base value.
        /// </summary>
        private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
        {
            return unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1).Value;
        }
    }
}
