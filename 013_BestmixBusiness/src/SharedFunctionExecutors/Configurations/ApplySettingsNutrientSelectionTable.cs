/*
 * Replaces the configuration's second object collection with the nutrient ids that
 * NutrientSelectionHelper returns for the chosen nutrient selection table and the settings' animal
 * type. Nothing changes when no table is set.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.NutrientSelectionTables;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Configurations;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction(nameof(ApplySettingsNutrientSelectionTable), false)]
public class ApplySettingsNutrientSelectionTable : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The ingredient table takes precedence; the lot table is used only when no ingredient
        // table is set.
        int? nutrientSelectionTableId = Entity.Settings.NutrientSelectionTableForIngredientId ?? Entity.Settings.NutrientSelectionTableForLotId;
        if (nutrientSelectionTableId != null)
        {
            NutrientSelectionHelper helper = new NutrientSelectionHelper(BusinessServices);
            List<int> nutrientIds = await helper.GetNutrientSelection(nutrientSelectionTableId, Entity.Settings.AnimalTypeId);

            // Clearing before AddRange makes the old selection get replaced rather than extended.
            Entity.Selections.ObjectCollection2.EntityIds.Clear();
            Entity.Selections.ObjectCollection2.EntityIds.AddRange(nutrientIds);
        }

        return FunctionResponse.Ok();
    }
}
