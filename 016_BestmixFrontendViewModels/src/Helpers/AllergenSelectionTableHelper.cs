/*
 * Builds the allergen selection table picker for view models and works out which table should
 * start selected. Tables are loaded through the API client with a HasReadPermission filter and are
 * narrowed to the ids of an AllergenSelectionTableSelectionValueCollection when one is given. To
 * choose the starting table, the code first looks for a table id stored under a user setting key.
 * Only when a collection is given does it fall back to the collection's entry marked IsDefault.
 * The static properties reach shared builders and services on ViewModelBase and the current
 * application, so those must be set up before any method runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class AllergenSelectionTableHelper
{
    /// <summary>
    /// These shortcuts read through to ViewModelBase and the current application on every access
    /// instead of caching the instances.
    /// </summary>
    public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;
    public static IGridContextBuilder GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;
    public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
    public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Returns a form without labels that holds a single lookup field bound to the view model's
    /// AllergenSelectionTable; selectAllergenSelectionTable is handed to that field together with
    /// the lookup context.
    /// </summary>
    public static async Task<NorrorelFormContext<T>> CreateAllergenSelectionTableFormContext<T>(
        T viewModel,
        AllergenSelectionTableSelectionValueCollection allergenSelectionTables,
        Func<ListAllergenSelectionTable, Task> selectAllergenSelectionTable,
        bool hideBorder = false)
        where T : ViewModelBase, IHasAllergenSelectionTable
    {
        NorrorelFormContext<T> result = new NorrorelFormContext<T>(viewModel);

        ApiFilter apiFilter = new ApiFilter();
        apiFilter.Add(nameof(ListAllergenSelectionTable.HasReadPermission), "True");
        var possibleKitchenRows = await ApiClient.GetListObjects<ListAllergenSelectionTable>(apiFilter);
        var lookupEdit = GridContextBuilder.CreateLookupEditContext(possibleKitchenRows);

        // The lookup's fixed filter keeps only rows whose Id is among the collection's
        // AllergenSelectionTableId values, and a null collection gives an empty id array. The
        // array is built once here, so the lambda below keeps returning this filter even if the
        // collection changes later.
        var allergenSelectionTablesFilter = new NorrorelFilter<AllergenSelectionTable>(x => x.Id, allergenSelectionTables?.Select(x => x.AllergenSelectionTableId).ToArray() ?? new int[] { });
        lookupEdit.DynamicFixedFilter = () => allergenSelectionTablesFilter;
        
        // WithHideClear ties the clear button to MandatoryAllergenSelectionTable, and HideBorder
        // is set on the object that the chain returns.
        result.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.AllergenSelectionTable, lookupEdit, Norrorel.Framework.Enums.DisplayWidth.Medium, selectAllergenSelectionTable)
            .WithWatermarkToken(BestmixToken.Field_AllergenSelectionTable)
            .WithAllowNullInput(false)
            .WithHideClear(viewModel.MandatoryAllergenSelectionTable)
            .HideBorder = hideBorder;
        result.ShowLabels = false;
        result.Entity = viewModel;
        return result;
    }

    public static async Task SetSelectedAllergenSelectionTable<T>(T viewModel,
        AllergenSelectionTableSelectionValueCollection allergenSelectionTables,
        NorrorelUserSettingKey userTemplateAllergenSelectionTableKey)
        where T : ViewModelBase, IHasAllergenSelectionTable
    {
        // The result is written straight to the view model, so a null result clears any earlier
        // selection.
        viewModel.AllergenSelectionTable = await GetSelectedAllergenSelectionTable(allergenSelectionTables, userTemplateAllergenSelectionTableKey);
    }

    /// <summary>
    /// Get allergen selection table from user settings or the default allergen selection table
    /// </summary>
    public static async Task<ListAllergenSelectionTable?> GetSelectedAllergenSelectionTable(AllergenSelectionTableSelectionValueCollection? possibleAllergenSelectionTables,
        NorrorelUserSettingKey userTemplateAllergenSelectionTableKey)
    {
        // With a collection, only readable tables inside the collection are considered: the user
        // setting is tried first, then the collection default. Without a collection, any readable
        // table may match the user setting and there is no default fallback, so null comes back
        // when the setting is missing or has no match.
        if (possibleAllergenSelectionTables is not null)
        {
            var allergenSelectionTables = await GetAllergenSelectionTables(possibleAllergenSelectionTables);
            var userSettingsAllergenSelectionTable = GetAllergenSelectionTableFromUserSettings(userTemplateAllergenSelectionTableKey, allergenSelectionTables);
            if (userSettingsAllergenSelectionTable is not null)
            {
                return userSettingsAllergenSelectionTable;
            }
            return GetDefaultAllergenSelectionTable(possibleAllergenSelectionTables, allergenSelectionTables);
        }
        else
        {
            var allergenSelectionTables = await GetAllergenSelectionTables();
            return GetAllergenSelectionTableFromUserSettings(userTemplateAllergenSelectionTableKey, allergenSelectionTables);
        }
    }

    /// <summary>
    /// Get all allergen selection tables, filtered by the possible allergen selection tables
    /// </summary>
    public static async Task<IList<ListAllergenSelectionTable>> GetAllergenSelectionTables(AllergenSelectionTableSelectionValueCollection? possibleAllergenSelectionTables = null)
    {
        ApiFilter apiFilter = new ApiFilter();
        apiFilter.Add(nameof(ListAllergenSelectionTable.HasReadPermission), "True");
        var allergenSelectionTables = await ApiClient.GetListObjects<ListAllergenSelectionTable>(apiFilter);
        // Example: collection EntityIds {3, 7} and readable tables with Ids {1, 3, 5} give [3]. A
        // null collection returns all readable tables, while an empty collection returns none.
        var possibleAllergenSelectionTablesSet = possibleAllergenSelectionTables == null
            ? new HashSet<int>()
            : new HashSet<int>(possibleAllergenSelectionTables.Select(x => x.EntityId));
        return allergenSelectionTables.Where(allergenSelectionTable => possibleAllergenSelectionTables == null || possibleAllergenSelectionTablesSet.Contains(allergenSelectionTable.Id)).ToList();
    }

    /// <summary>
    /// Get allergen selection table from user settings
    /// </summary>
    public static ListAllergenSelectionTable? GetAllergenSelectionTableFromUserSettings(
        NorrorelUserSettingKey userTemplateAllergenSelectionTableKey,
        IEnumerable<ListAllergenSelectionTable> allergenSelectionTables)
    {
        ListAllergenSelectionTable? allergenSelectionTable = null;
        // A missing or non-numeric setting value fails TryParse and gives null. A numeric id that
        // is not in the passed list also gives null; for example, a stored "12" with tables {3, 7}
        // gives null.
        if (int.TryParse(UserSettingsService.Data.GetValueForKey(userTemplateAllergenSelectionTableKey.Name), out int userSelectedAllergenSelectionTable))
        {
            allergenSelectionTable = allergenSelectionTables.FirstOrDefault(x => x.Id == userSelectedAllergenSelectionTable);
        }
        return allergenSelectionTable;
    }

    /// <summary>
    /// Get default allergen selection table from allergen selection table values list
    /// </summary>
    private static ListAllergenSelectionTable? GetDefaultAllergenSelectionTable(AllergenSelectionTableSelectionValueCollection possibleAllergenSelectionTables,
        IEnumerable<ListAllergenSelectionTable> allergenSelectionTables)
    {
        // Takes the first entry flagged IsDefault. Its table must also be in
        // allergenSelectionTables; otherwise null is returned even though the collection has a
        // default.
        var defaultAllergenSelectionTable = possibleAllergenSelectionTables.Any(x => x.IsDefault)
            ? possibleAllergenSelectionTables.FirstOrDefault(x => x.IsDefault)?.AllergenSelectionTableId
            : null;
        if (defaultAllergenSelectionTable.HasValue)
        {
            return allergenSelectionTables.FirstOrDefault(x => x.Id == defaultAllergenSelectionTable);
        }

        return null;
    }

    /// <summary>
    /// Returns allergen ids sorted by Code. Unless includeBlocked is true, allergens without
    /// HasReadPermission are dropped first, and this fetch sends no API filter, unlike the table
    /// queries above.
    /// </summary>
    public static async Task<List<int>> GetAllSequencedAllergenIds(bool includeBlocked = false)
    {
        IEnumerable<ListAllergen> allergens = await ApiClient.GetListObjects<ListAllergen>();
        if (!includeBlocked)
        {
            allergens = allergens.Where(x => x.HasReadPermission);
        }
        return allergens.OrderBy(x => x.Code).Select(x => x.Id).ToList();
    }
}
