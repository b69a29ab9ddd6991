/*
 * Sets one field of a stock constraint of the Stock subtype on the recipe multiblend entity, keyed
 * by material, site and dimension. The argument is parsed and its field name checked against the
 * settable set. The new value is read as a bool for Use or as a nullable double for the bounds.
 * The dimension id is mapped through the dimension helper, and the mapped id is used to find the
 * constraint or to create it. Bound edits store the visual value and a base-unit value computed
 * with a factor from the consumption unit converter.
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

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialStockConstraintValue))]
public class RecipeMultiblendSetGlobalMaterialStockConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(
        FunctionArgument args)
    {
        RecipeMultiblendSetGlobalMaterialStockConstraintValueArg arg =
            args.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockConstraintValueArg>();

        Ensure.That(arg != null, $"SharedFunction RecipeMultiblendSetGlobalMaterialStockConstraintValue requires RecipeMultiblendSetGlobalMaterialStockConstraintValueArg");

        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(
                        arg.FieldName),
            "Cannot set unsupported fieldName FieldName");

        var materialTypedId = arg.MaterialTypedId;
        var isConcentrate = arg.IsConcentrate;
        var siteId = arg.SiteId;
        var dimensionId = arg.DimensionId;
        var fieldName = arg.FieldName;
        // Remains null for Use edits or a null NewValue; a null clears both the visual and the
        // base bound.
        var value = (double?)null;
        var use = false;

        var propertyValue = arg.NewValue;
        if (fieldName.Equals("Use"))
        {
            // NewValue must be a boxed bool; anything else, including null, throws at this
            // unboxing.
            use = (bool)propertyValue;
        }
        else
        {
            // Invariant culture means "2.5" reads as 2.5 whatever the server culture is.
            value = propertyValue != null ? Convert.ToDouble(propertyValue, System.Globalization.CultureInfo.InvariantCulture) : (double?)null;
        }


        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);

        var unitConverterConsumption = await visualValuesHelper.GetUnitConverterConsumption();

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // The constraint collection is keyed by this mapped, nullable id rather than the caller's
        // id.
        int? dimensionIdOptimization = dimensionHelper.GetMappedDimensionId(dimensionId);

        var stockConstraint =
            Entity.MaterialStockConstraints.Find(materialTypedId, siteId, BestmixStockSubType.Stock,
                dimensionIdOptimization);

        // A constraint is created, enabled with zero consumption, whenever none matches, so every
        // accepted edit leaves one in place.
        if (stockConstraint == null)
        {
            stockConstraint = new FormulaProjectMaterialStockConstraint(
                materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, BestmixStockSubType.Stock, dimensionIdOptimization)
            {
                Use = true,
                Consumption = 0d,
            };
            Entity.MaterialStockConstraints.Add(stockConstraint);
        }

        switch (fieldName)
        {
            case nameof(stockConstraint.VisualMinimum):
                stockConstraint.VisualMinimum = value;
                // Example: at 1000 display units per base unit, a visual minimum of 2500 stores
                // Minimum 2.5.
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
    /// Converts one base unit to display units to get the ratio used to turn visual bounds into
    /// base bounds; the forced cast throws if the converter returns null.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
    {
        double factor = (double)unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1)!;

        return factor;
    }
}
