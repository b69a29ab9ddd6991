/*
 * Shows an ingredient's claim values in a grid and keeps the user's claim view and claim selection
 * table for each ingredient template. On start the saved choices are restored and the selected
 * table is turned into a sequencer that orders rows by claim id. The grid is then built, the
 * filter dropdown is built preselected on the restored view, and a fixed filter is derived from
 * that view. The grid reads its items, sequencer and fixed filter through lambdas, so it gets
 * whatever the properties hold when it calls them. Changing the view or the table saves the choice
 * and replaces the filter or sequencer; editing a status flags pending changes on the parent.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class IngredientClaimsViewModel : EditViewModelPartBase<Ingredient>, IIngredientClaimsViewModel, IHasClaimSelectionTable
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Claims;

        /// <summary>
        /// Null when the parent is not an IngredientEditViewModel; most methods below use it
        /// without a null check, so this part only works under that parent.
        /// </summary>
        public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

        /// <summary>
        /// Starts as the All view name and is replaced by the saved setting in
        /// GetFiltersFromUserSettings when one exists.
        /// </summary>
        private string claimViewName = ClaimFilter.All.Name;

        private NorrorelGridContext<ClaimValue> claimsGridContext;

        public NorrorelGridContext<ClaimValue> ClaimsGridContext
        {
            get => claimsGridContext;
            private set
            {
                // Each setter in this class returns early when the value is equal, so
                // PropertyChanged is raised only on a real change.
                if (Equals(claimsGridContext, value)) return;
                claimsGridContext = value;
                OnPropertyChanged(nameof(ClaimsGridContext));
            }
        }

        private NorrorelFilter<ClaimValue> claimsFilter;
        public NorrorelFilter<ClaimValue> ClaimsFilter
        {
            get => claimsFilter;
            private set
            {
                if (Equals(claimsFilter, value)) return;
                claimsFilter = value;
                OnPropertyChanged(nameof(ClaimsFilter));
            }
        }

        private INorrorelFormContext claimSelectionTableFormContext;
        public INorrorelFormContext ClaimSelectionTableFormContext
        {
            get => claimSelectionTableFormContext;
            private set
            {
                if (Equals(claimSelectionTableFormContext, value)) return;
                claimSelectionTableFormContext = value;
                OnPropertyChanged(nameof(ClaimSelectionTableFormContext));
            }
        }

        private NorrorelMenuItemCollection claimFilterButton;
        public NorrorelMenuItemCollection ClaimFilterButton
        {
            get => claimFilterButton;
            set
            {
                if (Equals(claimFilterButton, value)) return;
                claimFilterButton = value;
                OnPropertyChanged(nameof(ClaimFilterButton));
            }
        }

        private NorrorelFilterDropdownContext claimsFilterDropdownContext;
        public NorrorelFilterDropdownContext ClaimsFilterDropdownContext
        {
            get => claimsFilterDropdownContext;

            private set
            {
                if (Equals(claimsFilterDropdownContext, value)) return;
                claimsFilterDropdownContext = value;
                OnPropertyChanged(nameof(ClaimsFilterDropdownContext));
            }
        }

        /// <summary>
        /// Set in CreateClaimsFilterContext and used as the key of the dropdown's
        /// SelectedFilterValues entry that holds the one selected view name.
        /// </summary>
        private NorrorelEnum claimViewToken;
        public NorrorelEnum ClaimViewToken
        {
            get => claimViewToken;
            private set
            {
                if (Equals(claimViewToken, value)) return;
                claimViewToken = value;
                OnPropertyChanged(nameof(ClaimViewToken));
            }
        }

        /// <summary>
        /// Null means no table is selected; ApplyClaimSelectionTable then orders by all sequenced
        /// claim ids.
        /// </summary>
        private ListClaimSelectionTable claimSelectionTable;
        public ListClaimSelectionTable ClaimSelectionTable
        {
            get => claimSelectionTable;
            set
            {
                if (Equals(claimSelectionTable, value)) return;
                claimSelectionTable = value;
                OnPropertyChanged(nameof(ClaimSelectionTable));
            }
        }

        /// <summary>
        /// Filled from the template during OnInitialized, false when the parent has no template.
        /// </summary>
        private bool mandatoryClaimSelectionTable;
        public bool MandatoryClaimSelectionTable
        {
            get => mandatoryClaimSelectionTable;
            set
            {
                if (mandatoryClaimSelectionTable == value) return;
                mandatoryClaimSelectionTable = value;
                OnPropertyChanged(nameof(MandatoryClaimSelectionTable));
            }
        }

        /// <summary>
        /// Null when Entity is null; GetOrCreateUserTemplateKey dereferences it, so the entity must
        /// be loaded before any setting is read or written.
        /// </summary>
        protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

        public string ClaimViewName
        {
            get => claimViewName;
            set
            {
                // Ordinal comparison, so names that differ only by case count as a change.
                if (string.Equals(claimViewName, value, StringComparison.Ordinal)) return;
                claimViewName = value;
                OnPropertyChanged(nameof(ClaimViewName));
            }
        }

        private NorrorelSequencer<ClaimValue, int> claimContextSequencer;
        public NorrorelSequencer<ClaimValue, int> ClaimContextSequencer
        {
            get => claimContextSequencer;
            set
            {
                if (Equals(claimContextSequencer, value)) return;
                claimContextSequencer = value;
                OnPropertyChanged(nameof(ClaimContextSequencer));
            }
        }


        /// <summary>
        /// The order matters: settings must set ClaimViewName and ClaimSelectionTable before
        /// ApplyClaimSelectionTable builds the sequencer and BuildClaimsButtons preselects the
        /// dropdown. ApplyFilterClaimView runs last so the grid's fixed filter matches the restored
        /// view.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor(false))
            {
                await base.OnInitialized();

                MandatoryClaimSelectionTable = IngredientEditViewModel.IngredientTemplate?.MandatoryClaimSelectionTable ?? false;
                await GetFiltersFromUserSettings(false);
                await ApplyClaimSelectionTable();
                BuildClaimsGridContext();
                await BuildClaimsButtons();
                // The filter button is refreshed once here so it shows the restored claim view.
                // First() throws if BuildClaimsButtons did not add a NorrorelMenuFilterButton.
                ClaimFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
                ApplyFilterClaimView();
            }
        }

        /// <summary>
        /// Only the Yes view adds a condition; any other name, e.g. All, gives a filter with no
        /// fields, so every claim value is shown.
        /// </summary>
        public void ApplyFilterClaimView()
        {
            NorrorelFilter<ClaimValue> filter = new NorrorelFilter<ClaimValue>();

            if (ClaimViewName == ClaimFilter.Yes.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Yes, NorrorelFilterOperator.Equal, true);
            }

            ClaimsFilter = filter;
        }

        /// <summary>
        /// This method will load the filtervalue saved earlier for this template for ClaimView
        /// </summary>
        private Task GetFiltersFromUserSettings(bool refreshFilters = false)
        {
            NorrorelUserSettingKey filtervalueKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_ClaimView);
            string valueFromSetting = UserSettingsService.Data.GetValueForKey(filtervalueKey.Name);
            // A null value means nothing was saved for this template, so the current view, All by
            // default, is kept.
            if (valueFromSetting != null)
            {
                ClaimViewName = valueFromSetting;
            }

            return GetClaimSelectionTableFromUserSettings(refreshFilters);
        }

        /// <summary>
        /// On first load (refreshFilters false) the helper always picks a table; on refresh it is
        /// only asked when a saved table exists.
        /// </summary>
        private async Task GetClaimSelectionTableFromUserSettings(bool refreshFilters)
        {
            ClaimSelectionTableSelectionValueCollection claimSelectionTables = IngredientEditViewModel.IngredientTemplate.ClaimSelectionTables;
            NorrorelUserSettingKey filtervalueKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_ClaimSelectionTable);
            string savedClaimSelectionTable = UserSettingsService.Data.GetValueForKey(filtervalueKey.Name);
            if (!refreshFilters || savedClaimSelectionTable != null)
            {
                await ClaimSelectionTableHelper.SetSelectedClaimSelectionTable(this, claimSelectionTables, filtervalueKey);
            }

            // On first load without a saved table, whatever table the helper picked is stored so
            // later loads restore it.
            if (!refreshFilters && savedClaimSelectionTable == null && ClaimSelectionTable != null)
            {
                UserSettingsService.Data.SetValueForKey(filtervalueKey.Name, ClaimSelectionTable?.Id.ToString());
            }
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // The key joins setting name, template id and template type name, e.g. name N, id 5
            // and type T give N_5_T, so each template keeps its own choices.
            NorrorelUserSettingKey filtervalueKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
            return filtervalueKey;
        }

        /// <summary>
        /// The dropdown context must exist first because the filter button wraps it. The collection
        /// holds one filter button, which is later found with OfType().First(). The form context
        /// calls SelectClaimSelectionTable when the user picks a table.
        /// </summary>
        private async Task BuildClaimsButtons()
        {
            await CreateClaimsFilterContext();
            NorrorelMenuItemCollection claimsButtons = new NorrorelMenuItemCollection();
            NorrorelMenuFilterButton claimsFilter = new NorrorelMenuFilterButton(ClaimsFilterDropdownContext);

            claimsButtons.Add(claimsFilter);

            ClaimFilterButton = claimsButtons;

            ClaimSelectionTableSelectionValueCollection claimSelectionTables = IngredientEditViewModel.IngredientTemplate.ClaimSelectionTables;

            ClaimSelectionTableFormContext = await ClaimSelectionTableHelper.CreateClaimSelectionTableFormContext(this,
                claimSelectionTables, SelectClaimSelectionTable, true);
        }

        private Task CreateClaimsFilterContext()
        {
            NorrorelFilterDropdownContext claimFilterContext = new NorrorelFilterDropdownContext();
            // Offers every ClaimFilter value and preselects the one whose name equals
            // ClaimViewName.
            claimFilterContext.AddEnumFilterCheckFieldsOr(NorrorelEnum.GetAll<ClaimFilter>(),
                NorrorelEnum.GetByName<ClaimFilter>(ClaimViewName), BestmixToken.Field_ClaimStatus,
                OnClaimsViewFilterEdited);

            claimFilterContext.DefaultFilterValues.Add(ClaimFilter.All);
            ClaimViewToken = BestmixToken.Field_ClaimStatus;
            // The context is new, so this Add cannot hit an existing key; the set then holds only
            // the current view name.
            claimFilterContext.SelectedFilterValues.Add(ClaimViewToken, new HashSet<string>());
            claimFilterContext.SelectedFilterValues[ClaimViewToken].Add(ClaimViewName);

            ClaimsFilterDropdownContext = claimFilterContext;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing before adding keeps exactly one selected view in the set. ClaimViewName is
        /// assigned first because the saved value, the button refresh and ApplyFilterClaimView all
        /// read it.
        /// </summary>
        private Task OnClaimsViewFilterEdited(FilterArgs arg)
        {
            ClaimViewName = arg.FilterFieldName;

            ClaimsFilterDropdownContext.SelectedFilterValues[ClaimViewToken].Clear();
            ClaimsFilterDropdownContext.SelectedFilterValues[ClaimViewToken].Add(ClaimViewName);
            NorrorelUserSettingKey filtervalueKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_ClaimView);
            UserSettingsService.Data.SetValueForKey(filtervalueKey.Name, ClaimViewName);

            ClaimFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyFilterClaimView();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the table, saves its id for the template (null when no table) and rebuilds the
        /// sequencer for the new table.
        /// </summary>
        private async Task SelectClaimSelectionTable(ListClaimSelectionTable claimSelectionTable)
        {
            ClaimSelectionTable = claimSelectionTable;
            // Null-conditional on both steps, so this is skipped when the grid is not built yet or
            // has no sorting delegate; clearing lets the table's sequence order show instead of a
            // user column sort.
            ClaimsGridContext?.ClearUserSorting?.Invoke();

            NorrorelUserSettingKey filtervalueKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_ClaimSelectionTable);
            UserSettingsService.Data.SetValueForKey(filtervalueKey.Name, ClaimSelectionTable?.Id.ToString());
            await ApplyClaimSelectionTable();

        }

        private void BuildClaimsGridContext()
        {
            NorrorelGridContext<ClaimValue> gridContext = new NorrorelGridContext<ClaimValue>();

            string savedDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            int decimals = savedDecimalsJson is null ? 1 : savedDecimalsJson.FromJson<int>();

            // Adds the overview columns of each value's Claim sub-entity.
            gridContext.AddSubEntityOverviewFields(claimValue => claimValue.Claim);
            
            // Status column lists claim statuses in their defined order; user edits go to
            // OnStatusChanged.
            var statusColumn = gridContext.AddFieldEnumLookup(BestmixToken.Field_Status, x => x.DisplayCalculatedStatus, BestmixClaimStatus.GetAllInOrder());
            statusColumn.OnGridCellsUserEdited = OnStatusChanged;

            // These lambdas read the entity and properties at call time, so later assignments to
            // ClaimContextSequencer or ClaimsFilter reach the grid without building a new context.
            gridContext.DynamicItems = () => Entity.ClaimValues;
            gridContext.DynamicSequencer = () => ClaimContextSequencer;
            gridContext.ShowAutoFilterRow = true;
            gridContext.HideEntitiesBlockedBySecurity = true;
            // Column layout is stored under a key built by the parent's
            // GetOrCreateUserTemplateKey.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ClaimValue>()));

            gridContext.DynamicFixedFilter = () => ClaimsFilter;

            ClaimsGridContext = gridContext;
        }

        /// <summary>
        /// With no table, all sequenced claim ids come from the helper. Otherwise the full table is
        /// fetched by id and its claim sequence is used; if it has no ClaimSelectionValues, null is
        /// passed. The sequencer orders claim values by ClaimId following that id list.
        /// </summary>
        public async Task ApplyClaimSelectionTable()
        {
            List<int> claimIds;
            if (ClaimSelectionTable is null)
            {
                claimIds = await ClaimSelectionTableHelper.GetAllSequencedClaimIds();
            } else
            {
                ClaimSelectionTable selectedClaimSelectionTable = await ApiClient.Get<ClaimSelectionTable>(ClaimSelectionTable.Id);
                claimIds = selectedClaimSelectionTable.ClaimSelectionValues?.GetClaimSequence();
            }
            ClaimContextSequencer = new NorrorelSequencer<ClaimValue, int>(x => x.ClaimId,
                claimIds, null, true);
        }

        /// <summary>
        /// The edited cells are not inspected; any status edit only marks the parent as having
        /// unsaved claim changes.
        /// </summary>
        private Task OnStatusChanged(List<RowCellValue> value)
        {
            IngredientEditViewModel.HasPendingClaimsChanges = true;
            return Task.CompletedTask;
        }
    }
}
