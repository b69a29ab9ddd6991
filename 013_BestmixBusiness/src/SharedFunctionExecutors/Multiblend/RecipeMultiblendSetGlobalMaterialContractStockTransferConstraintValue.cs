/*
 * Sets one field of a contract-stock transfer constraint on the recipe multiblend entity. The
 * constraint is keyed by material, site and a from/to dimension pair. The argument is parsed and
 * its field name checked, and the new value is read as a bool for Use or as a nullable double for
 * the bounds. The constraint is looked up, or created and added if absent, before the field is
 * written. Visual bounds are kept as entered and also converted to base-unit Minimum or Maximum
 * through a factor from the consumption unit converter.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue))]
public class RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(
        FunctionArgument args)
    {
        RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg arg =
            args.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg>();

        Ensure.That(arg != null, 
            $"SharedFunction RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue requires RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg");

        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(arg.FieldName),
            "Cannot set unsupported fieldName FieldName");

        var materialTypedId = arg.MaterialTypedId;
        var isConcentrate = arg.IsConcentrate;
        var siteId = arg.SiteId;
        var fromDimensionId = arg.FromDimensionId;
        var toDimensionId = arg.ToDimensionId;
        var fieldName = arg.FieldName;
        // Stays null for a Use update or a null NewValue; a null here gives null for both the
        // visual and the base bound.
        var value = (double?)null;
        var use = false;

        var propertyValue = arg.NewValue;
        if (fieldName.Equals("Use"))
        {
            // Unboxing needs NewValue to be a boxed bool; a null or any other type throws here,
            // before the entity is touched.
            use = (bool)propertyValue;
        }
        else
        {
            // Invariant culture makes a string such as "2.5" parse as 2.5 whatever the server
            // culture is.
            value = propertyValue != null ? Convert.ToDouble(propertyValue, System.Globalization.CultureInfo.InvariantCulture) : (double?)null;
        }

        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);

        var unitConverterConsumption = await visualValuesHelper.GetUnitConverterConsumption();

        // The from and to dimension ids are used as given, with no mapping, and the subtype is
        // fixed to Contract.
        var stockConstraint =
            Entity.MaterialStockTransferConstraints.Find(
                materialTypedId,
                siteId, BestmixStockSubType.Contract,
                fromDimensionId, toDimensionId);

        // A missing constraint is created on demand, enabled and with zero consumption, so the
        // first edit of any field also adds the constraint; a first Use=false edit adds it and
        // then disables it.
        if (stockConstraint == null)
        {
            stockConstraint = new FormulaProjectMaterialStockTransferConstraint(
                materialTypedId.DomainTypeName,
                materialTypedId.Id,
                siteId, BestmixStockSubType.Contract,
                fromDimensionId, toDimensionId)
            {
                Use = true,
                Consumption = 0d,
            };
            Entity.MaterialStockTransferConstraints.Add(stockConstraint);
        }

        switch (fieldName)
        {
            case nameof(stockConstraint.VisualMinimum):
                stockConstraint.VisualMinimum = value;
                // Example: if converting 1 base unit yields 1000 display units, a visual minimum
                // of 5000 stores Minimum 5.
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
    /// Returns how many display units equal one base unit, so dividing a visual value by it gives
    /// the base value; a null from the converter makes the cast throw.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
    {
        double factor = (double)unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1)!;

        return factor;
    }
}
