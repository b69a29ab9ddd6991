/*
 * Sets one field of a material's stock-transfer constraint between two dimensions at a site. The
 * field name is checked against the settable set. NewValue is read as a bool for Use, or as an
 * invariant-culture double for the visual bounds. The entity's matching Stock override is looked
 * up, and one is created and added to the entity if none exists. The chosen field is then written
 * on that object. Visual bounds are stored as given and also divided by the consumption unit
 * factor to get the stored base value. The response carries no payload.
 */
using System.Globalization;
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
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue))]
public class RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue
    : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <inheritdoc />
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var constraintValueArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg>();
        Ensure.That(constraintValueArg != null, $"SharedFunction {nameof(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue)} requires {nameof(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg)}");
        // Rejects any field name outside the settable set before NewValue is parsed.
        Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(constraintValueArg.FieldName), $"Cannot set unsupported fieldName {nameof(constraintValueArg.FieldName)}");

        var materialTypedId = constraintValueArg.MaterialTypedId;
        var isConcentrate = constraintValueArg.IsConcentrate;
        var siteId = constraintValueArg.SiteId;
        var fromDimensionId = constraintValueArg.FromDimensionId;
        var toDimensionId = constraintValueArg.ToDimensionId;
        var fieldName = constraintValueArg.FieldName;

        // Parse value
        double? value = default;
        bool use = false;
        if (fieldName == nameof(MaterialConstraint.Use))
        {
            // For Use, NewValue must be a boxed bool, or this cast throws.
            use = (bool)constraintValueArg.NewValue;
        }
        else
        {
            // A null NewValue stays null, which clears the bound. A string such as "1.5" parses
            // the same way under any locale.
            value = constraintValueArg.NewValue != null ? Convert.ToDouble(constraintValueArg.NewValue, CultureInfo.InvariantCulture) : null;
        }

        var helper = new FormulaDataVisualValuesHelper(BusinessServices);
        var unitConverterConsumption = await helper.GetUnitConverterConsumption();

        // Are there overrides for min/max?
        var transferConstraints = Entity.MaterialStockTransferConstraints;
        // The lookup always uses the Stock subtype, so every override created or changed here is a
        // Stock one.
        var materialConstraintOverride = transferConstraints
            .Find(materialTypedId, siteId, BestmixStockSubType.Stock, fromDimensionId, toDimensionId);

        // No override saved? Create one now
        if (materialConstraintOverride == null)
        {
            // A new override starts with Use true and Consumption 0. It is added to the entity's
            // list before the switch, so the field written next lands on the stored object.
            materialConstraintOverride = new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, BestmixStockSubType.Stock, fromDimensionId, toDimensionId)
            {
                Use = true,
                Consumption = 0,
            };
            transferConstraints.Add(materialConstraintOverride);
        }

        switch (fieldName)
        {
            case nameof(MaterialConstraint.VisualMinimum):
                materialConstraintOverride.VisualMinimum = value;
                // Example: with a factor of 1000, a visual minimum of 500 gives a Minimum of 0.5.
                // A null value gives null for both fields.
                materialConstraintOverride.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                break;
            case nameof(MaterialConstraint.VisualMaximum):
                materialConstraintOverride.VisualMaximum = value;
                materialConstraintOverride.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                break;
            case nameof(MaterialConstraint.Use):
                materialConstraintOverride.Use = use;
                break;
            default:
                throw new Exception("Unsupported fieldName");
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// The factor is one base unit converted into the current unit system, so dividing a display
    /// value by it yields base units.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption) => unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1).Value;
}
