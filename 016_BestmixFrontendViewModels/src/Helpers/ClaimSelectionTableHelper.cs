/*
 * Supplies the claim selection table for view models. One method builds a lookup form whose
 * choices are limited to the table IDs passed in. The others decide which table starts out
 * selected: they fetch the tables the user may read, narrow them to the permitted collection,
 * prefer the ID stored in the user setting and fall back to the entry flagged as default. A
 * separate method returns claim IDs sorted by code.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class ClaimSelectionTableHelper
    {
        /// <summary>
        /// Each of these reads the shared instance anew on every access, so nothing is cached in
        /// this class.
        /// </summary>
        public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;
        public static IGridContextBuilder GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;
        public static Norrorel.Framework.UserSettings.IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
        public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        /// <summary>
        /// The lookup is limited to tables whose Id is among the collection's ClaimSelectionTableId
        /// values, and a null collection gives an empty ID list. selectClaimSelectionTable is
        /// passed through unchanged to the lookup field.
        /// </summary>
        public static async Task<NorrorelFormContext<T>> CreateClaimSelectionTableFormContext<T>(T viewModel, ClaimSelectionTableSelectionValueCollection claimSelectionTables, Func<ListClaimSelectionTable,
            Task> selectClaimSelectionTable, bool hideBorder = false) where T : ViewModelBase, IHasClaimSelectionTable
        {
            //editable ClaimselectionTable filter
            var claimSelectionTablesFilter = new NorrorelFilter<ClaimSelectionTable>(x => x.Id, claimSelectionTables?.Select(x => x.ClaimSelectionTableId).ToArray() ?? [], true);
            NorrorelFormContext<T> csvFormContext = new NorrorelFormContext<T>(viewModel);

            // true.ToString() yields "True", so the API is asked only for tables the user has read
            // permission for.
            var filter = new ApiFilter
            {
                { nameof(ListClaimSelectionTable.HasReadPermission), true.ToString() }
            };
            var claimSelectionTablesForEdit = await ApiClient.GetListObjects<ListClaimSelectionTable>(filter, false);
            var claimSelectionTableContext = GridContextBuilder.CreateLookupEditContext(claimSelectionTablesForEdit);
            // The API fetch is filtered only by read permission; the restriction to the
            // collection's IDs reaches the lookup through this delegate.
            claimSelectionTableContext.DynamicFixedFilter = () => claimSelectionTablesFilter;

            // Null input is refused, and the clear button is hidden when the view model marks the
            // table as mandatory; hideBorder is then assigned on the returned field.
            csvFormContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.ClaimSelectionTable, claimSelectionTableContext, Norrorel.Framework.Enums.DisplayWidth.Medium,
                selectClaimSelectionTable).WithWatermarkToken(BestmixToken.Field_ClaimSelectionTable).WithAllowNullInput(false).
                WithHideClear(viewModel.MandatoryClaimSelectionTable).HideBorder = hideBorder;
            csvFormContext.ShowLabels = false;
            csvFormContext.Entity = viewModel;
            return csvFormContext;
        }

        public static async Task SetSelectedClaimSelectionTable<T>(T viewModel, ClaimSelectionTableSelectionValueCollection claimSelectionTables, NorrorelUserSettingKey userTemplateClaimSelectionTableKey) where T : ViewModelBase, IHasClaimSelectionTable
        {
            viewModel.ClaimSelectionTable = await GetSelectedClaimSelectionTable(claimSelectionTables, userTemplateClaimSelectionTableKey);
        }

        /// <summary>
        /// The user setting's table wins if it is among the readable, permitted tables; otherwise
        /// the table of the first entry flagged IsDefault is used, else null. With a null
        /// collection every readable table qualifies but there is no default fallback, so only the
        /// user setting can select one.
        /// </summary>
        public static async Task<ListClaimSelectionTable> GetSelectedClaimSelectionTable(ClaimSelectionTableSelectionValueCollection possibleClaimSelectionTables, NorrorelUserSettingKey userTemplateClaimSelectionTableKey)
        {
            if (possibleClaimSelectionTables != null)
            {
                var claimSelectionTables = await GetClaimSelectionTables(possibleClaimSelectionTables);
                var claimSelectionTable = GetClaimSelectionTableFromUserSettings(userTemplateClaimSelectionTableKey, claimSelectionTables);
                if (claimSelectionTable != null)
                {
                    return claimSelectionTable;
                }
                return GetDefaultClaimSelectionTable(possibleClaimSelectionTables, claimSelectionTables);
            }
            var claimSelectionTablesFromUserSettings = await GetClaimSelectionTables();
            return GetClaimSelectionTableFromUserSettings(userTemplateClaimSelectionTableKey, claimSelectionTablesFromUserSettings);
        }

        public static async Task<IList<ListClaimSelectionTable>> GetClaimSelectionTables(ClaimSelectionTableSelectionValueCollection possibleClaimSelectionTables = null)
        {
            var filter = new ApiFilter
            {
                { nameof(ListClaimSelectionTable.HasReadPermission), true.ToString() }
            };
            var allowedClaimSelectionTables = await ApiClient.GetListObjects<ListClaimSelectionTable>(filter, false);

            // The set holds EntityId values. A null collection leaves it empty, and the Where
            // clause then keeps every readable table. Example: EntityIds {3, 5} and readable
            // tables {1, 3} return only table 3.
            var possibleClaimSelectionTablesSet = possibleClaimSelectionTables == null ?
                [] :
                new HashSet<int>(possibleClaimSelectionTables.Select(x => x.EntityId));

            return allowedClaimSelectionTables.Where(claimSelectionTable => possibleClaimSelectionTables == null || possibleClaimSelectionTablesSet.Contains(claimSelectionTable.Id)).ToList();
        }

        public static ListClaimSelectionTable GetClaimSelectionTableFromUserSettings(NorrorelUserSettingKey userTemplateClaimSelectionTableKey, IEnumerable<ListClaimSelectionTable> claimSelectionTables)
        {
            // A non-numeric setting value fails TryParse and yields null. A numeric ID that is not
            // in the list also yields null, e.g. "5" against tables {1, 3}.
            if (int.TryParse(UserSettingsService.Data.GetValueForKey(userTemplateClaimSelectionTableKey.Name), out int userSelectedClaimSelectionTable))
            {
                return claimSelectionTables.FirstOrDefault(x => x.Id == userSelectedClaimSelectionTable);
            }
            return null;
        }

        /// <summary>
        /// Only the first entry flagged IsDefault counts, and its table is returned only if it is
        /// also in the readable list; otherwise the result is null.
        /// </summary>
        private static ListClaimSelectionTable GetDefaultClaimSelectionTable(ClaimSelectionTableSelectionValueCollection possibleClaimSelectionTables, IEnumerable<ListClaimSelectionTable> claimSelectionTables)
        {
            if (possibleClaimSelectionTables.Any(x => x.IsDefault))
            {
                var defaultClaimSelectionTable = possibleClaimSelectionTables.FirstOrDefault(x => x.IsDefault)?.ClaimSelectionTableId;
                if (defaultClaimSelectionTable != null)
                {
                    var claimSelectionTable = claimSelectionTables.FirstOrDefault(x => x.Id == defaultClaimSelectionTable);
                    return claimSelectionTable;
                }
            }
            return null;
        }

        public static async Task<List<int>> GetAllSequencedClaimIds(bool includeBlocked = false)
        {
            var sequencedClaims = (await ApiClient.GetListObjects<ListClaim>()).AsQueryable();
            // Unless includeBlocked is set, claims without read permission are dropped; the result
            // is ordered by Code and holds only the Ids.
            if (!includeBlocked)
            {
                sequencedClaims = sequencedClaims.Where(x => x.HasReadPermission);
            }
            return sequencedClaims.OrderBy(x => x.Code).Select(x => x.Id).ToList();
        }
    }
}
