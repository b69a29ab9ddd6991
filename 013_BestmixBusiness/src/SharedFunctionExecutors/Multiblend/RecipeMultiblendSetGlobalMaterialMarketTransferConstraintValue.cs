/*
 * Sets one field of a market transfer constraint on the recipe multiblend entity, keyed by
 * material, site and a from/to dimension pair. The argument is parsed and its field name checked
 * against the settable set. The new value is read as a bool for Use or as a nullable double for
 * the bounds. The constraint is found, or created and added when absent, and then the chosen field
 * is written. Bound edits keep the visual value and derive the base-unit Minimum or Maximum with a
 * factor from the consumption unit converter.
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

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue))]
public class RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(
        FunctionArgument args)
    {
        RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg arg =
            args.Json.FromJson<RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg>();

        Ensure.That(arg != null, 
            $"SharedFunction RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue requires RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg");

        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(arg.FieldName),
            "Cannot set unsupported fieldName FieldName");

        var materialTypedId = arg.MaterialTypedId;
        var isConcentrate = arg.IsConcentrate;
        var siteId = arg.SiteId;
        var fromDimensionId = arg.FromDimensionId;
        var toDimensionId = arg.ToDimensionId;
        var fieldName = arg.FieldName;
        // Null for a Use edit or a null NewValue, in which case both bounds written below become
        // null.
        var value = (double?)null;
        var use = false;

        var propertyValue = arg.NewValue;
        if (fieldName.Equals("Use"))
        {
            // Throws for a null or non-bool NewValue, before the entity changes.
            use = (bool)propertyValue;
        }
        else
        {
            // Invariant culture keeps "2.5" parsing as 2.5 regardless of server culture.
            value = propertyValue != null ? Convert.ToDouble(propertyValue, System.Globalization.CultureInfo.InvariantCulture) : (double?)null;
        }


        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);

        var unitConverterConsumption = await visualValuesHelper.GetUnitConverterConsumption();

        // There is no stock subtype here, and both dimension ids are passed through unmapped.
        var stockConstraint = Entity.MaterialMarketTransferConstraints.Find(materialTypedId, siteId, fromDimensionId, toDimensionId);

        // The first edit of any field creates the constraint, enabled and with zero consumption; a
        // first Use=false edit adds it and then disables it.
        if (stockConstraint == null)
        {
            stockConstraint = new FormulaProjectMaterialMarketTransferConstraint(
                materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId,
                fromDimensionId, toDimensionId)
            {
                Use = true,
                Consumption = 0d,
            };
            Entity.MaterialMarketTransferConstraints.Add(stockConstraint);
        }

        switch (fieldName)
        {
            case nameof(stockConstraint.VisualMinimum):
                stockConstraint.VisualMinimum = value;
                stockConstraint.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                break;
            case nameof(stockConstraint.VisualMaximum):
                stockConstraint.VisualMaximum = value;
                // Example: with 1000 display units per base unit, a visual maximum of 8000 stores
                // Maximum 8.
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
    /// Dividing a visual value by this display-units-per-base-unit ratio gives the base value; a
    /// null conversion result makes the cast throw.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
    {
        double factor = (double)unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1)!;

        return factor;
    }
}
