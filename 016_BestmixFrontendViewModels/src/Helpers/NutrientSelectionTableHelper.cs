using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class NutrientSelectionTableHelper
    {
        public static ICommandBuilder CommandBuilder => ViewModelBase.Builders.CommandBuilder;
        public static IGridContextBuilder GridContextBuilder => ViewModelBase.Builders.GridContextBuilder;
        public static IHeaderFormContextBuilder FormContextBuilder => ViewModelBase.Builders.HeaderFormContextBuilder;
        public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
        public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
 
        public static async Task<NorrorelFormContext<T>> CreateNutrientSelectionTableFormContext<T>(T viewModel,
            NutrientSelectionTableSelectionValueCollection nutrientSelectionTables ,
            Func<ListNutrientSelectionTable, Task> selectNutrientSelectionTable, bool hideBorder = false,
            bool isReadOnly = false)
            where T : ViewModelBase, IHasNutrientSelectionTable
        {
            NorrorelFormContext<T> formContext = new NorrorelFormContext<T>(viewModel);

            // Create ApiFilter to only get ListNutrientSelectionTables with read permission
            ApiFilter apiFilter = new ApiFilter();
            // Then, since intellitest can't handle calling the Dictionary constructor that has code contracts just use the add method.
            apiFilter.Add("HasReadPermission", "True");
            // No type specified. Since HasReadPermission is a property on ListObject, the API will automatically interpret it as type ListObject and correctly filter.

            IList<ListNutrientSelectionTable> listNutrientSelectionTableObjects = await ApiClient.GetListObjects<ListNutrientSelectionTable>(apiFilter, false);
            // Create a context. 
            // The LookUpEdits will only see the listobjects specified in the context. 
            NorrorelGridContext<ListNutrientSelectionTable> gridContext =
                GridContextBuilder.CreateLookupEditContext<ListNutrientSelectionTable>(listNutrientSelectionTableObjects, null, null, null);

            // Set the value for the popup column to the Id (can also select the description of a nutrientSelectionTable,
            // but Id is more safe)
            int[] selectableNutrientSelectionTables;
            if (nutrientSelectionTables != null)
                selectableNutrientSelectionTables = nutrientSelectionTables.Select(x => x.NutrientSelectionTableId).ToArray();
            else
                selectableNutrientSelectionTables = new int[0];
            // The fixed filter starts from the ids of the passed selection; a null collection
            // gives an empty id list, so only the Or clause added below can match.
            NorrorelFilter<NutrientSelectionTable> nutrientSelectionTablesFilter = new NorrorelFilter<NutrientSelectionTable>
                (x => x.Id, selectableNutrientSelectionTables, true);
            // Both full data and full function permission are required to widen the lookup to all
            // private tables; either one alone falls back to ownership.
            if (viewModel.ClientContext.Permissions.HasFullDataPermission && viewModel.ClientContext.Permissions.HasFullFunctionPermission)
            {
                nutrientSelectionTablesFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsPrivate, NorrorelFilterOperator.Equal, true);
            }
            else
            {
                // Under impersonation the table owner is compared with the impersonated user's id
                // rather than the real login, matching the rule in GetNutrientSelectionTables.
                int userId = viewModel.ClientContext.Session.IsRunningInImpersonationMode ? viewModel.ClientContext.Session.LoggedInAsUserId : viewModel.ClientContext.Session.LoggedInUserId;
                nutrientSelectionTablesFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.UserId, NorrorelFilterOperator.Equal, userId);
            }
            // The filter is supplied through a delegate that returns the same instance built
            // above, so later changes to that instance apply to the lookup.
            gridContext.DynamicFixedFilter = () => nutrientSelectionTablesFilter;

            // Create a lambda where the editor is a LookUpEdit to the context created above.
            NorrorelFormField<ListNutrientSelectionTable> nutrientSelection = formContext.AddFieldLookupedit<ListNutrientSelectionTable>(NorrorelTranslateToken.Empty, x => x.NutrientSelectionTable, gridContext,
                (DisplayWidth)300, selectNutrientSelectionTable).WithWatermarkToken(BestmixToken.Field_NutrientSelectionTable).WithAllowNullInput(false).WithHideClear(viewModel.MandatoryNST);
            nutrientSelection.HideBorder = hideBorder;
            nutrientSelection.IsReadOnly = isReadOnly;
            
            // Not necessary to display label as we have a watermark, but could be used for instance if we are short on space in the form.
            formContext.ShowLabels = false;
            // The entity is set only after the field is configured, on the same view model passed
            // to the constructor.
            formContext.Entity = viewModel;
            return formContext;
        }

        /// <summary>
        /// Takes a collection of Nutrient Selection Tables (possibly touched by the user), resets their touch state, and
        /// returns it as a new collection.
        /// </summary>
        /// <param name="hasNstSelection"></param>
        /// <returns></returns>
        public static NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables(IHasNutrientSelectionTableSelection hasNstSelection)
        {
            NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;

            // Null-conditional access lets a null argument fall through to the final branch, which
            // yields an empty collection rather than throwing.
            if (hasNstSelection?.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name)
            {
                // For a per-table selection the stored collection is returned as it is; it may
                // itself be null.
                nutrientSelectionTables = hasNstSelection?.NutrientSelectionTables;
            }
            else if (hasNstSelection?.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
            {
                // Tables for a per-folder selection come from the client list object cache, not
                // from a fresh API call.
                IEnumerable<ListNutrientSelectionTable> nsts = NorrorelApplication.CurrentApplication.GetListObjectCache().Get<ListNutrientSelectionTable>();
                nutrientSelectionTables =
                  GetPossibleNutrientSelectionTablesSelections(hasNstSelection, nsts);
            }
            else
            {
                nutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            }

            return nutrientSelectionTables;
        }

   public static NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables(IHasNutrientSelectionTableSelection hasNstSelection, IEnumerable<ListNutrientSelectionTable> nsts)
        {
            NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;

            // Same rules as the overload above, but the caller supplies the tables, which avoids
            // reading the cache.
            if (hasNstSelection?.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name)
            {
                nutrientSelectionTables = hasNstSelection?.NutrientSelectionTables;
            }
            else if (hasNstSelection?.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
            {
                nutrientSelectionTables =
                    GetPossibleNutrientSelectionTablesSelections(hasNstSelection, nsts);
            }
            else
            {
                nutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            }

            return nutrientSelectionTables;
        }

        /// <summary>
        /// Keeps the tables whose folder id is in the selection's folder ids; order follows the
        /// input sequence.
        /// </summary>
        private static NutrientSelectionTableSelectionValueCollection
            GetPossibleNutrientSelectionTablesSelections(IHasNutrientSelectionTableSelection hasNstSelection, IEnumerable<ListNutrientSelectionTable> nsts)
        {
            // Create a temporary collection of NutrientSelectionTableSelections which contains the tables from the correct folder.
            var possibleNutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection(nsts
                .Where(nst => hasNstSelection != null && hasNstSelection.NutrientSelectionTableFolders.EntityIds
                    .Contains(nst.FolderId)).Select(
                    nst => new NutrientSelectionTableSelectionValue
                    {
                        NutrientSelectionTableId = nst.Id
                    }));

                // A default id that is not among the kept tables is ignored, so no entry is marked
                // as default.
                if (hasNstSelection?.DefaultNutrientSelectionTableId != null)
                {
                    // Check to see if the default NST is among the possible nsts
                    NutrientSelectionTableSelectionValue nst = possibleNutrientSelectionTables.FirstOrDefault(x =>
                        x.NutrientSelectionTableId == hasNstSelection.DefaultNutrientSelectionTableId);

                    if (nst != null)
                    {
                        // Only the first matching entry is marked; the collection holds one entry
                        // per input table, so repeated ids in the input would mark only the first.
                        nst.IsDefault = true;
                    }
                }

            return possibleNutrientSelectionTables;
        }

        /// <summary>
        /// Without a selection source every readable table in the cache is possible, and none is
        /// marked as default.
        /// </summary>
        public static NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
        {
            return new NutrientSelectionTableSelectionValueCollection(NorrorelApplication.CurrentApplication.GetListObjectCache().Get<ListNutrientSelectionTable>()
                .Where(nst => nst.HasReadPermission).Select(
                    nst => new NutrientSelectionTableSelectionValue(){NutrientSelectionTableId = nst.Id}));
        }

        /// <summary>
        /// Sets the exiting nutrient selection table or if none exists, sets the possible nutrient selection tables and default nutrient selection table
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="nutrientSelectionTables"></param>
        /// <param name="userTemplateNstKey"></param>
        public static async Task SetSelectedNutrientSelectionTable<T>(T viewModel, NutrientSelectionTableSelectionValueCollection nutrientSelectionTables, NorrorelUserSettingKey userTemplateNstKey)
            where T : ViewModelBase, IHasNutrientSelectionTable
        {

            // Can assign null when neither the user setting nor a default matches a visible table.
            viewModel.NutrientSelectionTable = await GetSelectedNutrientSelectionTable<T>(viewModel, nutrientSelectionTables, userTemplateNstKey);
        }

        /// <summary>
        /// Returns the exiting nutrient selection table or if none exists, returns the default nutrient selection table
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="possibleNutrientSelectionTables"></param>
        /// <param name="userTemplateNstKey"></param>
        /// <returns></returns>
        public static async Task<ListNutrientSelectionTable> GetSelectedNutrientSelectionTable<T>(T viewModel, NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables, NorrorelUserSettingKey userTemplateNstKey)
            where T : ViewModelBase
        {
            // With a collection, a user-setting match takes priority and the table marked default
            // is the fallback; without one, only the user setting can pick a table, otherwise null
            // is returned.
            if (possibleNutrientSelectionTables != null)
            {
                IList<ListNutrientSelectionTable> nsts = await GetNutrientSelectionTables(viewModel, possibleNutrientSelectionTables);

                // determine default nutrient selection table
                ListNutrientSelectionTable selectedNutrientSelectionTable = GetNutrientSelectionTableFromUserSettings(userTemplateNstKey, nsts);
                        
                if (selectedNutrientSelectionTable != null)
                {
                    return selectedNutrientSelectionTable;
                }
                else
                {
                    // Returns null when no entry is marked default or the default table is not
                    // among the visible ones.
                    return GetDefaultNutrientSelectionTable(possibleNutrientSelectionTables, nsts);
                }
            }
            else
            {
                IList<ListNutrientSelectionTable> nsts = await GetNutrientSelectionTables(viewModel);
                return GetNutrientSelectionTableFromUserSettings(userTemplateNstKey, nsts);
            }
        }

        /// <summary>
        /// Returns all nutrient selection tables (excl. not having read permission)
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="possibleNutrientSelectionTables"></param>
        /// <returns></returns>
        public static async Task<IList<ListNutrientSelectionTable>> GetNutrientSelectionTables<T>(T viewModel, NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables = null) where T : ViewModelBase
        {
            // Create ApiFilter to only get ListNutrientSelectionTables with read permission
            ApiFilter apiFilter = new ApiFilter();
            // Then, since intellitest can't handle calling the Dictionary constructor that has code contracts just use the add method.
            apiFilter.Add("HasReadPermission", "True");
            // No type specified. Since HasReadPermission is a property on ListObject, the API will automatically interpret it as type ListObject and correctly filter.

            IList<ListNutrientSelectionTable> nsts = await ApiClient.GetListObjects<ListNutrientSelectionTable>(apiFilter, false);

            // An absent collection becomes an empty set, so only the ownership or private-table
            // test below can admit a table; no listed id is forced in.
            HashSet<int> possibleNutrientSelectionTablesSet = possibleNutrientSelectionTables == null
                ? new HashSet<int>()
                : new HashSet<int>(
                    possibleNutrientSelectionTables.Select(x => x.EntityId));

            if (viewModel.ClientContext.Permissions.HasFullFunctionPermission &&
                viewModel.ClientContext.Permissions.HasFullDataPermission)
            {
                // A user with full function and full data permission sees every private table plus
                // the possible ones; the read-permission filter on the API call has already
                // dropped unreadable tables.
                nsts = nsts.Where(nst =>
                        nst.IsPrivate || possibleNutrientSelectionTablesSet.Contains(nst.Id))
                    .ToList();
            }
            else
            {
                // In impersonation mode the impersonated user's id is used, so ownership is judged
                // as that user would see it.
                int userId = viewModel.ClientContext.Session.IsRunningInImpersonationMode ? viewModel.ClientContext.Session.LoggedInAsUserId : viewModel.ClientContext.Session.LoggedInUserId;
                // Other users see only the tables they own plus the possible ones; for example,
                // owned ids {3} and possible ids {5, 8} leave tables 3, 5 and 8, provided each was
                // readable.
                nsts = nsts.Where(nst =>
                        nst.UserId == userId || possibleNutrientSelectionTablesSet.Contains(nst.Id))
                    .ToList();
            }

            return nsts;
        }

        /// <summary>
        /// Gets the nutrient selection table from user settings.
        /// </summary>
        /// <param name="userTemplateNstKey"></param>
        /// <param name="nutrientSelectionTables"></param>
        /// <returns></returns>
        public static ListNutrientSelectionTable GetNutrientSelectionTableFromUserSettings(
            NorrorelUserSettingKey userTemplateNstKey, IEnumerable<ListNutrientSelectionTable> nutrientSelectionTables)
        {
            ListNutrientSelectionTable value = null;

            int userSelectedNutrientSelectionTable;

            // A missing or non-numeric setting fails the parse and yields null; a numeric id that
            // is not among the given tables also yields null.
            if (int.TryParse(UserSettingsService.Data.GetValueForKey(userTemplateNstKey.Name),
                out userSelectedNutrientSelectionTable))
            {
                value = nutrientSelectionTables.FirstOrDefault(x => x.Id == userSelectedNutrientSelectionTable);
            }

            return value;
        }

        /// <summary>
        /// Gets the default nutrient selection table from the possible nutrient selection tables.
        /// </summary>
        /// <param name="possibleNutrientSelectionTables"></param>
        /// <param name="nutrientSelectionTables"></param>
        /// <returns></returns>
        private static ListNutrientSelectionTable GetDefaultNutrientSelectionTable(
            NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables,
            IEnumerable<ListNutrientSelectionTable> nutrientSelectionTables)
        {
            // The first entry marked default wins if several are marked.
            if (possibleNutrientSelectionTables.Any(x => x.IsDefault))
            {
                    int? defaultNutrientSelectionTable = possibleNutrientSelectionTables.FirstOrDefault(x => x.IsDefault)
                        ?.NutrientSelectionTableId;
                    if (defaultNutrientSelectionTable.HasValue)
                    {
                        return nutrientSelectionTables.FirstOrDefault(x =>
                            x.Id == defaultNutrientSelectionTable.Value);
                    }
                
            }

            return null;
        }

        /// <summary>
        /// Get the ids of all nutrients, ordered by code, and return them as a list of ints.
        /// </summary>
        /// <returns></returns>
        public static async Task<List<int>> GetAllSequencedNutrientIds(bool includeBlocked = false)
        {
          IEnumerable<ListNutrient> listNutrientObjects = await ApiClient.GetListObjects<ListNutrient>(null, false);
            
          return GetAllSequencedNutrientIds(listNutrientObjects, includeBlocked);
        }

        /// <summary>
        /// Get the ids of the given nutrients, ordered by code, and return them as a list of ints.
        /// </summary>
        /// <returns></returns>
        public static List<int> GetAllSequencedNutrientIds(IEnumerable<ListNutrient> nutrients, bool includeBlocked = false)
        {
            // When blocked nutrients are excluded, only nutrients with read permission are kept;
            // passing true keeps all of them.
            if (!includeBlocked)
            {
                nutrients = nutrients.Where(x => x.HasReadPermission);
            }

            // Ordering is by Code alone, so nutrients with equal codes keep their input order
            // because OrderBy is stable.
            List<int> availableNutrientIds = nutrients.OrderBy(x => x.Code).Select(x => x.Id).ToList();

            return availableNutrientIds;
        }

        /// <summary>
        /// Get the sequence ids for all sequenced nutrients and return as a list of ints;
        /// </summary>
        /// <returns></returns>
        public static async Task<List<int>> GetAllSequencedNutrientSequenceIds(bool includeBlocked = false)
        {
            List<int> availableNutrientIds = await GetAllSequencedNutrientIds(includeBlocked);

            // The sequence ids are derived from the nutrient ids in code order, so that order is
            // what NutrientSequenceHelper receives.
            return NutrientSequenceHelper.GetAllSequencedNutrientSequenceIds(availableNutrientIds);
        }


        /// <summary>
        /// Get the sequence ids for all sequenced nutrients and return as a list of ints;
        /// </summary>
        /// <returns></returns>
        public static List<int> GetAllSequencedNutrientSequenceIds(IEnumerable<ListNutrient> nutrients, bool includeBlocked = false)
        {
            List<int> availableNutrientIds = GetAllSequencedNutrientIds(nutrients, includeBlocked);
            
            // Same result as the async overload, but built from nutrients the caller already
            // holds, without an API call.
            return NutrientSequenceHelper.GetAllSequencedNutrientSequenceIds(availableNutrientIds);
        }

    }
}
