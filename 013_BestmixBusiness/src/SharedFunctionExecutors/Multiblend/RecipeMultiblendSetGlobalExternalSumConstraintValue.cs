/*
 * Sets one field of a global external material sum constraint on the multiblend entity:
 * VisualMinimum, VisualMaximum or Use. If no constraint exists yet for the constraint id, site and
 * mapped dimension, it creates one first. Minimum and maximum arrive in the user's unit system.
 * Their base values are derived by dividing by what one base unit converts to in that system.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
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

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalExternalSumConstraintValue))]
public class RecipeMultiblendSetGlobalExternalSumConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeMultiblendSetGlobalExternalSumConstraintValueArg arg = args.Json.FromJson<RecipeMultiblendSetGlobalExternalSumConstraintValueArg>(null);
        Ensure.That(arg != null, $"SharedFunction {"RecipeMultiblendSetGlobalExternalSumConstraintValue"} requires RecipeMultiblendSetGlobalExternalSumConstraintValueArg");
        // Only whitelisted field names pass this check; the switch below handles three of them and
        // throws for any other.
        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(arg.FieldName), "Cannot set unsupported fieldName FieldName");
        int constraintId = arg.ConstraintId;
        int siteId = arg.SiteId;
        int dimensionId = arg.DimensionId;
        string fieldName = arg.FieldName;
        // Each branch fills only its own variable: value stays null for Use, and use stays false
        // for the bound fields.
        double? value = null;
        bool use = false;
        if (fieldName == "Use")
        {
            use = (bool)arg.NewValue;
        }
        else
        {
            // A null NewValue clears the bound, storing null in both the visual and base fields.
            // The invariant culture makes a string such as "1.5" parse the same in any locale.
            value = (arg.NewValue != null) ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
        }
        UnitConverterConsumption unitConverterConsumption = await new FormulaDataVisualValuesHelper(base.BusinessServices).GetUnitConverterConsumption();
        // Lookup and creation both use the mapped dimension id, which may be null, rather than the
        // raw DimensionId.
        int? mappedDimensionId = new RecipeMultiblendDimensionHelper(base.Entity).GetMappedDimensionId(dimensionId);
        FormulaProjectExternalMaterialConstraint formulaProjectExternalMaterialConstraint = base.Entity.ExternalMaterialConstraints.Find(constraintId, siteId, mappedDimensionId);
        if (formulaProjectExternalMaterialConstraint == null)
        {
            // A new constraint starts with Use true and Consumption 0, so a first Use=false call
            // creates it and then switches it off.
            formulaProjectExternalMaterialConstraint = new FormulaProjectExternalMaterialConstraint(constraintId, siteId, mappedDimensionId)
            {
                Use = true,
                Consumption = 0.0
            };
            base.Entity.ExternalMaterialConstraints.Add(formulaProjectExternalMaterialConstraint);
        }
        // Example: if one base unit converts to 1000 in the unit system, VisualMinimum 500 stores
        // Minimum 0.5.
        double externalConstraintFactor = ExternalMaterialConstraintFactor(unitConverterConsumption);
        switch (fieldName)
        {
            case "VisualMinimum":
                formulaProjectExternalMaterialConstraint.VisualMinimum = value;
                formulaProjectExternalMaterialConstraint.Minimum = value / externalConstraintFactor;
                break;
            case "VisualMaximum":
                formulaProjectExternalMaterialConstraint.VisualMaximum = value;
                formulaProjectExternalMaterialConstraint.Maximum = value / externalConstraintFactor;
                break;
            case "Use":
                formulaProjectExternalMaterialConstraint.Use = use;
                break;
            default:
                throw new Exception("Unsupported fieldName");
        }
        return FunctionResponse.Ok();
    }
    private double ExternalMaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
    {
        // Converts the value 1.0 to get the factor; .Value throws if the converter returns null.
        return unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1.0).Value;
    }
}
