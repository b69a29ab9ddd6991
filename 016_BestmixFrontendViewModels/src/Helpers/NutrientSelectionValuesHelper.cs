/*
 * Adds one numeric grid column for each nutrient selection value that the permission filter lets
 * through. Each column reads the row's dynamic nutrient value at the same position as that value
 * in the filtered sequence. The header comes from the template's selection type name, filled in
 * with the nutrient description. Decimals come from the unit system's formatter when one is given.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers;

internal static class NutrientSelectionValuesHelper
{
    public static void AddNutrientSelectionFields<T>(
        NorrorelGridContext<T> ctx,
        ITemplateWithNutrientSelections template,
        PermissionSet permissions,
        ListUnitSystem? wdsUnitSystem
    ) where T : IHasDynamicNutrientValues
    {
        // An unknown selection type name throws here, before any column is added.
        var headerToken = GetDynamicHeaderToken(template.NutrientSelectionTypeName);
        var nutrientIndex = 0;
        foreach (
            var nutrientSelectionValue in DynamicNutrientIterator.FilterNutrientSelectionValues(
                template.NutrientSelectionValues,
                permissions
            )
        )
        {
            // The lambda below captures this per-iteration copy. If it captured nutrientIndex,
            // every column would read the final count. With three values, the columns read indices
            // 0, 1 and 2.
            int nutrientIndexValue = nutrientIndex;
            var fieldToken = headerToken.WithParams(nutrientSelectionValue.Nutrient.DescriptionText ?? "");
            // This is null when no unit system is given or it has no formatter for the nutrient,
            // and the null is passed on as-is.
            var numberOfDecimals = wdsUnitSystem?.GetFormatter(nutrientSelectionValue.NutrientId)?.WeightBaseNumberOfDecimals;
            // The rows' DynamicNutrientValues must be ordered like the filtered selection values.
            // All these columns share the dynamic column key, and each user setting is tied to the
            // nutrient code.
            ctx.AddFieldNumeric(fieldToken, x => x.DynamicNutrientValues![nutrientIndexValue], false, numberOfDecimals)
                .WithHasDynamicUserSetting(nutrientSelectionValue.Nutrient.Code)
                .Key = GridFieldKeys.FormulaCompositionGridFieldKey.__DynamicColumn;
            nutrientIndex = nutrientIndex + 1;
        }
    }

    private static NorrorelTranslateToken GetDynamicHeaderToken(string nutrientSelectionTypeName)
    {
        return nutrientSelectionTypeName switch
        {
            "OnProduct" => BestmixToken.Field_DynamicValueOnProduct,
            "OnDryMatter" => BestmixToken.Field_DynamicValueOnDryMatter,
            _ => throw new NotImplementedException($"NutrientSelectionType {nutrientSelectionTypeName}")
        };
    }
}
