/*
 * Sets the displayed minimum or maximum of a consolidated material constraint on a recipe
 * multiblend and keeps its stored base-unit limit in step. Execute reads the JSON argument, checks
 * the field name, maps the requested dimension and fetches the consumption unit converter. It then
 * finds the constraint for the material, site and mapped dimension, or creates one. Finally it
 * writes the visual value and that value divided by MaterialConstraintFactor.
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
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue))]
    public class RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Field names accepted by the check in Execute. Each one matches a case in the switch
        /// below.
        /// </summary>
        private static readonly HashSet<string> ConsolidatedMaterialConstraintSettableProperties = new HashSet<string>
        {
            FormulaProjectConsolidatedMaterialConstraint.PropertyVisualMinimum,
            FormulaProjectConsolidatedMaterialConstraint.PropertyVisualMaximum
        };

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var functionArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue requires RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg");
            Ensure.That(ConsolidatedMaterialConstraintSettableProperties.Contains(functionArg.FieldName), "Cannot set unsupported fieldName FieldName");

            var materialTypedId = functionArg.MaterialTypedId;
            var siteId = functionArg.SiteId;
            var dimensionId = functionArg.DimensionId;
            var fieldName = functionArg.FieldName;

            var mappedHelper = new RecipeMultiblendDimensionHelper(Entity);
            var mappedDimensionId = mappedHelper.GetMappedDimensionId(dimensionId);
            // NewValue may arrive as a number or as a numeric string. The invariant culture parses
            // "1.5" with a dot whatever the server locale is. A null NewValue stays null, and both
            // the visual and the stored bound are then cleared.
            double? value = functionArg.NewValue != null
                ? Convert.ToDouble(functionArg.NewValue, CultureInfo.InvariantCulture)
                : (double?)null;

            var formulaDataVisualValueHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var unitConverterConsumption = await formulaDataVisualValueHelper.GetUnitConverterConsumption();

            // Lookup and creation both use mappedDimensionId rather than the raw dimension id, so
            // a later call finds the constraint created here.
            var constraint = Entity.ConsolidatedMaterialConstraints.Find(materialTypedId, siteId, mappedDimensionId);
            if (constraint == null)
            {
                // On the first edit for this key, the constraint starts with zero consumption and
                // is added to the entity before the field is set. The switch then edits that same
                // object.
                constraint = new FormulaProjectConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId)
                {
                    Consumption = 0
                };

                Entity.ConsolidatedMaterialConstraints.Add(constraint);
            }
            
            // Visual values are in the user's unit system, while Minimum and Maximum are in base
            // units. For example, if one base unit converts to 1000, a visual minimum of 5000
            // stores a Minimum of 5. A null value stays null through the lifted division.
            switch (fieldName)
            {
                case FormulaProjectConsolidatedMaterialConstraint.PropertyVisualMinimum:
                    constraint.VisualMinimum = value;
                    constraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case FormulaProjectConsolidatedMaterialConstraint.PropertyVisualMaximum:
                    constraint.VisualMaximum = value;
                    constraint.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Returns how many display units one base unit equals, by converting the value 1. Dividing
        /// a visual value by this factor gives the base value.
        /// </summary>
        private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
        {
            return unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1).Value;
        }
    }
}
