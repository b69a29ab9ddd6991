/*
 * Drives the claims tab of a formula edit screen. It shows a grid of the formula's claim values,
 * ordered by a sequencer built from the chosen claim selection table (or from the full claim
 * sequence when none is chosen) and narrowed by a claim view picked in a filter dropdown button.
 * The view name and the selected table are stored in user settings under keys built per formula
 * template, so each template keeps its own choices. OnInitialized fixes the order: restore
 * settings, build the sequencer, build the grid, build the buttons, then push the current view
 * into the button and the grid filter. The grid reads its items, sequencer and filter through
 * lambdas, so later choices only replace those properties.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Data;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract class FormulaClaimsViewModel<TRecipeBase> : FormulaEditViewModelPartBase<TRecipeBase>, IHasClaimSelectionTable, IFormulaClaimsViewModel
	where TRecipeBase : RecipeBase
{
    private NorrorelGridContext<ClaimValue> claimsGridContext;
    private NorrorelFilter<ClaimValue> claimsFilter;
    private INorrorelFormContext claimSelectionTableFormContext;
    private NorrorelMenuItemCollection claimFilterButton;
    private NorrorelFilterDropdownContext claimsFilterDropdownContext;
    private NorrorelEnum claimViewToken;
    private ListClaimSelectionTable claimSelectionTable;
    private bool mandatoryClaimSelectionTable;
    private NorrorelSequencer<ClaimValue, int> claimContextSequencer;
    /// <summary>
    /// Starts as the All view, so the grid is unfiltered until a saved view name is restored.
    /// </summary>
    private string claimViewName = ClaimFilter.All.Name;

    public abstract NorrorelUserSettingKey UserSettings_ClaimView { get; }
    public abstract NorrorelUserSettingKey UserSettings_ClaimSelectionTable { get; }
    public abstract NorrorelUserSettingCategory UserSettingCategory { get; }
    public abstract bool IsClaimsGridReadOnly { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Claims;
    /// <summary>
    /// Null when the parent is not a FormulaEditViewModel of the same recipe type; initialization,
    /// button building and grid building dereference it directly, so they require such a parent.
    /// </summary>
    public FormulaEditViewModel<TRecipeBase> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<TRecipeBase>;
    /// <summary>
    /// Each setter below returns early on an equal value, so bindings are notified only on a real
    /// change.
    /// </summary>
    public NorrorelGridContext<ClaimValue> ClaimsGridContext
    {
        get { return claimsGridContext; }
        private set
        {
            if (Equals(claimsGridContext, value))
            {
                return;
            }
            claimsGridContext = value;
            OnPropertyChanged(nameof(ClaimsGridContext));
        }
    }

    public NorrorelFilter<ClaimValue> ClaimsFilter
    {
        get { return claimsFilter; }
        private set
        {
            if (Equals(claimsFilter, value))
            {
                return;
            }
            claimsFilter = value;
            OnPropertyChanged(nameof(ClaimsFilter));
        }
    }

    public INorrorelFormContext ClaimSelectionTableFormContext
    {
        get { return claimSelectionTableFormContext; }
        private set
        {
            if (Equals(claimSelectionTableFormContext, value))
            {
                return;
            }
            claimSelectionTableFormContext = value;
            OnPropertyChanged(nameof(ClaimSelectionTableFormContext));
        }
    }
    public NorrorelMenuItemCollection ClaimFilterButton
    {
        get { return claimFilterButton; }
        set
        {
            if (Equals(claimFilterButton, value))
            {
                return;
            }
            claimFilterButton = value;
            OnPropertyChanged(nameof(ClaimFilterButton));
        }
    }
    public NorrorelFilterDropdownContext ClaimsFilterDropdownContext
    {
        get { return claimsFilterDropdownContext; }
        private set
        {
            if (Equals(claimsFilterDropdownContext, value))
            {
                return;
            }
            claimsFilterDropdownContext = value;
            OnPropertyChanged(nameof(ClaimsFilterDropdownContext));
        }
    }
    public NorrorelEnum ClaimViewToken
    {
        get { return claimViewToken; }
        private set
        {
            if (Equals(claimViewToken, value))
            {
                return;
            }
            claimViewToken = value;
            OnPropertyChanged(nameof(ClaimViewToken));
        }
    }
    public ListClaimSelectionTable ClaimSelectionTable
    {
        get { return claimSelectionTable; }
        set
        {
            if (Equals(claimSelectionTable, value))
            {
                return;
            }
            claimSelectionTable = value;
            OnPropertyChanged(nameof(ClaimSelectionTable));
        }
    }
    public bool MandatoryClaimSelectionTable
    {
        get { return mandatoryClaimSelectionTable; }
        set
        {
            if (mandatoryClaimSelectionTable == value)
            {
                return;
            }
            mandatoryClaimSelectionTable = value;
            OnPropertyChanged(nameof(MandatoryClaimSelectionTable));
        }
    }

    /// <summary>
    /// Null when Entity is not a Formula; the per-template settings keys are built from this value.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => (Entity as Formula)?.GetTemplateTypedId();

    public string ClaimViewName
    {
        get
        {
            return claimViewName;
        }
        set
        {
            if (string.Equals(claimViewName, value, System.StringComparison.Ordinal))
            {
                return;
            }
            claimViewName = value;
            OnPropertyChanged(nameof(ClaimViewName));
        }
    }

    public NorrorelSequencer<ClaimValue, int> ClaimContextSequencer
    {
        get { return claimContextSequencer; }
        set
        {
            if (Equals(claimContextSequencer, value))
            {
                return;
            }
            claimContextSequencer = value;
            OnPropertyChanged(nameof(ClaimContextSequencer));
        }
    }

    public override async Task OnInitialized()
	{
		using (WaitCursor.CreateWaitCursor())
		{
			await base.OnInitialized();
			// A template that does not offer claim selection tables leaves the flag false.
			MandatoryClaimSelectionTable = (FormulaEditViewModel.FormulaRelatedTemplate as IHasClaimSelectionTableSelection)?.MandatoryClaimSelectionTable ?? false;
			// Settings are read first because the sequencer and the dropdown's initially checked
			// value both use the restored table and view name.
			await GetFiltersFromUserSettings(refreshFilters: false);
			await ApplyClaimSelectionTable();
			BuildClaimsGridContext();
			await BuildClaimsButtons();
			// First() relies on the filter button created by BuildClaimsButtons just above; this
			// is the same notification sent after a user edits the view.
			ClaimFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			ApplyFilterClaimView();
		}
	}

	public void RefreshClaims()
	{
		ClaimsGridContext?.RefreshData();
	}

	public void ApplyFilterClaimView()
	{
		// A new filter is built on every call. Any view other than Yes leaves it empty, which
		// shows every claim value; with Yes, only rows whose Yes is true remain.
		var filter = new NorrorelFilter<ClaimValue>();

		if (ClaimViewName == ClaimFilter.Yes.Name)
		{
			filter.AddFilterField(NorrorelBooleanOperator.And, value => value.Yes, NorrorelFilterOperator.Equals, true);
		}

		ClaimsFilter = filter;
	}

    private Task GetFiltersFromUserSettings(bool refreshFilters = false)
    {
        var userClaimViewKey = GetOrCreateUserTemplateKey(UserSettings_ClaimView);
        // Null when nothing is saved for this template, which keeps the current view name.
        var userClaimViewValue = UserSettingsService.Data.GetValueForKey(userClaimViewKey.Name);
        if (userClaimViewValue != null)
        {
            ClaimViewName = userClaimViewValue;
        }
        return GetClaimSelectionTableFromUserSettings(refreshFilters);
    }

    private async Task GetClaimSelectionTableFromUserSettings(bool refreshFilters)
    {
        // A template without claim selection tables yields null here, as in the other lookups.
        var claimSelectionTableIds = (FormulaEditViewModel.FormulaRelatedTemplate as IHasClaimSelectionTableSelection)?.ClaimSelectionTables;
        var userSettingKey = GetOrCreateUserTemplateKey(UserSettings_ClaimSelectionTable);
        var userDbValue = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);

        // request the saved claimSelectionTable unless we refresh the filters and there is no user setting saved
        if (!refreshFilters || userDbValue != null)
        {
            // Initialization passes false, so the helper always runs then; with true it runs only
            // when a table id was saved.
            await ClaimSelectionTableHelper.SetSelectedClaimSelectionTable(this, claimSelectionTableIds, userSettingKey);
        }

        // if user didnt select anything, use template claimSelectionTable and save it as userSetting
        if (refreshFilters || userDbValue != null || ClaimSelectionTable is null) return;
        // Reached only on a non-refresh load with nothing saved and a table chosen. For example,
        // with no saved value and the helper picking table 12, "12" is saved so later loads
        // restore it.
        UserSettingsService.Data.SetValueForKey(userSettingKey.Name, ClaimSelectionTable.Id.ToString());
    }
        
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // The key embeds the template id and type name, so choices do not leak between templates;
        // for example, setting Name "S", id 7 and type "T" give "S_7_T".
        return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    private async Task BuildClaimsButtons()
	{
        // Builds the dropdown context that the filter button wraps, so it has to finish first.
        await CreateClaimsFilterContext();

        var buttons = new NorrorelMenuItemCollection();

        var claimsFilterButton = new NorrorelMenuFilterButton(ClaimsFilterDropdownContext);
        buttons.Add(claimsFilterButton);

        ClaimFilterButton = buttons;

        var claimSelectionTable = (FormulaEditViewModel.FormulaRelatedTemplate as IHasClaimSelectionTableSelection)?.ClaimSelectionTables;
        // SelectClaimSelectionTable is the handler that runs when the user picks a table in this
        // form.
        ClaimSelectionTableFormContext = await ClaimSelectionTableHelper.CreateClaimSelectionTableFormContext(this, claimSelectionTable, SelectClaimSelectionTable);
	}

	private Task CreateClaimsFilterContext()
	{
		var dropDownMenuContext = new NorrorelFilterDropdownContext();

		// Every ClaimFilter value becomes an OR check field, with the current view name checked
		// and OnClaimsViewFilterEdited as the change handler.
		dropDownMenuContext.AddEnumFilterCheckFieldsOr(NorrorelEnum.GetAll<ClaimFilter>(), NorrorelEnum.GetByName<ClaimFilter>(ClaimViewName), BestmixToken.Field_ClaimCalculatedStatus, OnClaimsViewFilterEdited);
		dropDownMenuContext.DefaultFilterValues.Add(ClaimFilter.All);

		ClaimViewToken = BestmixToken.Field_ClaimCalculatedStatus;
		// The selection set under the status token holds exactly one view name;
		// OnClaimsViewFilterEdited keeps it that way by clearing before adding.
		dropDownMenuContext.SelectedFilterValues.Add(ClaimViewToken, new HashSet<string>());
		dropDownMenuContext.SelectedFilterValues[ClaimViewToken].Add(ClaimViewName);

		ClaimsFilterDropdownContext = dropDownMenuContext;

		return Task.CompletedTask;
	}

	private Task OnClaimsViewFilterEdited(FilterArgs arg)
	{
		// The edited field's name becomes the view name, which ApplyFilterClaimView compares
		// against ClaimFilter.Yes.Name.
		ClaimViewName = arg.FilterFieldName;

		ClaimsFilterDropdownContext.SelectedFilterValues[ClaimViewToken].Clear();
		ClaimsFilterDropdownContext.SelectedFilterValues[ClaimViewToken].Add(ClaimViewName);

		var key = GetOrCreateUserTemplateKey(UserSettings_ClaimView);

		// Stored under the per-template key so the next load restores this view.
		UserSettingsService.Data.SetValueForKey(key.Name, ClaimViewName, false);

		// The button is notified first, and then the grid filter is rebuilt from the new name.
		ClaimFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

		ApplyFilterClaimView();

		return Task.CompletedTask;
	}

	private async Task SelectClaimSelectionTable(ListClaimSelectionTable claimSelectionTable)
    {
        ClaimSelectionTable = claimSelectionTable;
        // Clearing user sorting lets the new table's sequence set the row order instead of a
        // column sort.
        ClaimsGridContext?.ClearUserSorting?.Invoke();

        var key = GetOrCreateUserTemplateKey(UserSettings_ClaimSelectionTable);
        // A cleared choice passes null here instead of an id.
        UserSettingsService.Data.SetValueForKey(key.Name, claimSelectionTable?.Id.ToString());

        // Rebuilds the sequencer; with a null table it falls back to the sequence of all claims.
        await ApplyClaimSelectionTable();
    }

	private void BuildClaimsGridContext()
	{
		var gridContext = new NorrorelGridContext<ClaimValue>();
		// Claim overview columns come from each row's Claim sub-entity.
		gridContext.AddSubEntityOverviewFields(claimValue => claimValue.Claim);

		gridContext.AddFieldLabel(BestmixToken.Field_CalculatedStatusAsterisk, x => x.Status);

		gridContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus, x => x.DisplayCalculatedStatus)
			.WithDecorator(ClaimValueDecorator);

        // Read-only grids show the declaration status as a plain label; otherwise it becomes a
        // lookup with a clear button.
        if (!IsClaimsGridReadOnly)
        {
            // Only declaration status values are offered in the lookup.
            List<BestmixClaimStatus> declarationStatuses = BestmixClaimStatus.GetDeclarationStatusValues();
            gridContext.AddFieldEnumLookup(BestmixToken.Field_DeclarationStatus, x => x.DeclarationStatus, declarationStatuses,
                    (_, _) =>
                    {
                        // Any edit marks the formula's claims as changed for change management.
                        Entity.ChangeManagement.FormulaChanges.MakeDirty(Domain.Enums.SingleFormulaChanges.Claims);
                        return Task.CompletedTask;
                    }, false)
                .WithShowClearButton(true);
        }
        else
        {
            gridContext.AddFieldLabel(BestmixToken.Field_DeclarationStatus, x => x.DeclarationStatus);
        }

		// The grid calls these lambdas when it needs them, so replacing the entity's claim values,
		// ClaimContextSequencer or ClaimsFilter takes effect without rebuilding the grid.
		gridContext.DynamicItems = () => Entity.ClaimValues;
		gridContext.DynamicSequencer = () => ClaimContextSequencer;

		gridContext.ShowAutoFilterRow = true;
		// Column settings use the parent controller's per-template key for the ClaimValue overview
		// grid.
		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaEditViewModel.Controller.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ClaimValue>()));
		gridContext.DynamicFixedFilter = () => ClaimsFilter;

		ClaimsGridContext = gridContext;
	}

    public async Task ApplyClaimSelectionTable()
    {
        // Without a table, the helper supplies every claim's sequence. With one, the full table is
        // fetched by id and its selection values give the order, which is null when it has none.
        var sequencedClaimIds = ClaimSelectionTable is null
            ? await ClaimSelectionTableHelper.GetAllSequencedClaimIds()
            : (await ApiClient.Get<ClaimSelectionTable>(ClaimSelectionTable.Id)).ClaimSelectionValues?.GetClaimSequence();

        // Rows are matched to the sequence by ClaimId.
        ClaimContextSequencer = new NorrorelSequencer<ClaimValue, int>(x => x.ClaimId, sequencedClaimIds, null, true);
    }

	public override Task OnAfterOptimize()
	{
		// After an optimize, the grid reloads its data and the claims are marked as changed.
		RefreshClaims();
		Entity.ChangeManagement.FormulaChanges.MakeDirty(Domain.Enums.SingleFormulaChanges.Claims);
		return Task.CompletedTask;
	}

	private NorrorelGridCellDecoration ClaimValueDecorator(RowCellValue row)
	{
		var item = (ClaimValue)row.CurrentRow;
		// A status not produced by an equation gets a plain transparent cell.
		if (item.CalculatedStatusNameFromEquation is null)
		{
			return new NorrorelGridCellDecoration(NorrorelColor.Transparent);
		}

		// Otherwise, the cell shows the equation image with the calculated-by-equation message
		// token.
		return new NorrorelGridCellDecoration(NorrorelColor.Transparent, BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation);
	}
}
