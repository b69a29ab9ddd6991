/*
 * Argument for a replace operation on ingredient overlay values. It carries the chosen option
 * name, new and old numeric values, the affected ingredient ids, the overlay id and type, and an
 * optional currency override.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasIngredientPrices;

public class ReplaceIngredientOverlayValuesArg : CustomFunctionArgument
{
    public ReplaceIngredientOverlayValuesArg(
        string selectedReplaceOptionName,
        double? numericDoubleInput,
        double? numericDoubleOldValue,
        List<int> ingredientIds,
        int overlayId,
        OverlayType overlayType,
        int? overrideCurrencyId
    )
    {
        SelectedReplaceOptionName = selectedReplaceOptionName;
        NumericDoubleInput = numericDoubleInput;
        NumericDoubleOldValue = numericDoubleOldValue;
        IngredientIds = ingredientIds;
        OverlayId = overlayId;
        OverlayType = overlayType;
        OverrideCurrencyId = overrideCurrencyId;
    }

    public string SelectedReplaceOptionName { get; }

    /// <summary>
    /// Both numeric values are nullable, so an absent input or old value arrives as null rather
    /// than zero.
    /// </summary>
    public double? NumericDoubleInput { get; }

    public double? NumericDoubleOldValue { get; }

    public List<int> IngredientIds { get; }

    public int OverlayId { get; }

    /// <summary>
    /// Unlike every other property here, OverlayType keeps a public setter after construction.
    /// </summary>
    public OverlayType OverlayType { get; set; }

    public int? OverrideCurrencyId { get; }
}
