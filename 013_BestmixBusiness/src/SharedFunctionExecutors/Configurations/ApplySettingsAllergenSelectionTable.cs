/*
 * Replaces the configuration's second object collection with the AllergenId of each selection
 * value in the allergen selection table chosen in the settings, which is loaded through the domain
 * object cache. With no table chosen, the collection is left as it is.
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

[ExecutesSharedFunction(nameof(ApplySettingsAllergenSelectionTable), false)]
public class ApplySettingsAllergenSelectionTable : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        if (Entity.Settings.AllergenSelectionTableId != null)
        {
            var allergenSelectionTable = await BusinessServices.DomainObjectCache.Cache<AllergenSelectionTable>(Entity.Settings.AllergenSelectionTableId.Value);
            var allergenIds = allergenSelectionTable.AllergenSelectionValues.Select(x => x.AllergenId).ToList();

            // Clearing first makes this a replacement, so repeated calls do not pile up ids.
            Entity.Selections.ObjectCollection2.EntityIds.Clear();
            Entity.Selections.ObjectCollection2.EntityIds.AddRange(allergenIds);
        }

        return FunctionResponse.Ok();
    }
}
