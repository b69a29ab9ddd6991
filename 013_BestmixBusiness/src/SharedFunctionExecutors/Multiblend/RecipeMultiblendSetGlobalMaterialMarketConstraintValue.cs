/*
 * Sets one field of a market constraint on the recipe multiblend entity, keyed by material, site
 * and a dimension. The argument is parsed and its field name checked against the settable set. The
 * new value is read as a bool for Use or as a nullable double for the bounds. The incoming
 * dimension id is first mapped through the dimension helper, and the mapped id is used both to
 * find the constraint and to create it when absent. Bound edits keep the visual value and also
 * store a base-unit value derived from the consumption converter.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialMarketConstraintValue))]
public class RecipeMultiblendSetGlobalMaterialMarketConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(
        FunctionArgument args)
    {
        RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg arg =
            args.Json.FromJson<RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg>();

        Ensure.That(arg != null, $"SharedFunction RecipeMultiblendSetGlobalMaterialMarketConstraintValue requires RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg");

        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(
                        arg.FieldName),
            "Cannot set unsupported fieldName FieldName");

        var materialTypedId = arg.MaterialTypedId;
        var isConcentrate = arg.IsConcentrate;
        var siteId = arg.SiteId;
        var dimensionId = arg.DimensionId;
        var fieldName = arg.FieldName;
        // Left null for Use updates or a null NewValue, which then clears both the visual and the
        // base bound.
        var value = (double?)null;
        var use = false;

        var propertyValue = arg.NewValue;
        if (fieldName.Equals("Use"))
        {
            // A null or non-bool NewValue fails the unboxing and throws before any change is made.
            use = (bool)propertyValue;
        }
        else
        {
            // Parsing with the invariant culture reads "2.5" as 2.5 on any server culture.
            value = propertyValue != null ? Convert.ToDouble(propertyValue, System.Globalization.CultureInfo.InvariantCulture) : (double?)null;
        }


        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);

        var unitConverterConsumption = await visualValuesHelper.GetUnitConverterConsumption();

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // The mapped id may differ from the caller's id and is nullable; it is what the constraint
        // collection is keyed by.
        int? dimensionIdOptimization = dimensionHelper.GetMappedDimensionId(dimensionId);

        var stockConstraint = Entity.MaterialMarketConstraints.Find(materialTypedId, siteId, dimensionIdOptimization);

        // Creating the constraint before the switch means any accepted field edit leaves a
        // constraint in place, starting enabled with zero consumption.
        if (stockConstraint == null)
        {
            stockConstraint = new FormulaProjectMaterialMarketConstraint(
                materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, dimensionIdOptimization)
            {
                Use = true,
                Consumption = 0d,
            };
            Entity.MaterialMarketConstraints.Add(stockConstraint);
        }

        switch (fieldName)
        {
            case nameof(stockConstraint.VisualMinimum):
                stockConstraint.VisualMinimum = value;
                // Example: with a factor of 1000 display units per base unit, a visual minimum of
                // 3000 stores Minimum 3; a null value stores null.
                stockConstraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                break;
            case nameof(stockConstraint.VisualMaximum):
                stockConstraint.VisualMaximum = value;
                stockConstraint.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                break;
            case nameof(stockConstraint.Use):
                stockConstraint.Use = use;
                break;
            default:
                throw new Exception("Unsupported fieldName");
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Converting a single base unit gives the display-to-base ratio; the forced cast throws if the
    /// converter returns null.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
    {
        double factor = (double)unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1)!;

        return factor;
    }
        
}
