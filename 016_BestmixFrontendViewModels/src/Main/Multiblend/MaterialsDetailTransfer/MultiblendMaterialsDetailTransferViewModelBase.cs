/*
 * Holds the transfer materials detail grid for a multiblend view and narrows its rows by two
 * combined filters: a site filter and a material-view filter. During OnInitialized the chosen
 * material view is read from user settings, falling back to All. The grid context is then built,
 * and a single filter button is created whose dropdown lists the material views. Selecting a site,
 * or editing the dropdown, rebuilds MaterialFilter as the And of SiteFilter and the filter for the
 * chosen view, and a dropdown edit also saves the choice back to user settings. Switching the
 * dimension between none (-1) and a specific id rebuilds the grid context.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

public abstract class MultiblendMaterialsDetailTransferViewModelBase<TRow, TCollection> : ViewModelBase, IMultiblendMaterialsDetailTransferViewModelBase<TRow, TCollection>
	where TRow : class, IMaterialsDetailBaseTransferRow, new()
	where TCollection : NorrorelObservableCollection<TRow>
{
	/// <summary>
	/// The user-settings key under which the chosen material view name is read at start-up and
	/// written on each dropdown edit.
	/// </summary>
	private readonly NorrorelUserSettingKey _materialsDetailTransferViewFilterSettingKey;

	private bool _initialized;
	private NorrorelFilter<TRow> _materialFilter;
	private NorrorelFilter<TRow> _siteFilter;
	private int _formulaSiteIdForFilter;
	private int _dimensionIdForFilter;
	private TCollection _materialsDetailRows;
	private INorrorelGridContext _materialsDetailContext;
	private NorrorelMenuItemCollection _filterButtons;
	private string _materialViewName;
	/// <summary>
	/// Used as the key into the dropdown's SelectedFilterValues, so it must be set before that
	/// dictionary is first used.
	/// </summary>
	private NorrorelEnum _materialViewToken;
	private NorrorelFilterDropdownContext _filterDropdownContext;

	public MultiblendMaterialsDetailTransferViewModelBase(NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey)
	{
		_materialsDetailTransferViewFilterSettingKey = materialsDetailTransferViewFilterSettingKey;
		TransferToken = BestmixToken.Navigation_Transfer;
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;
	}

	public override NorrorelTranslateToken DisplayToken => TransferToken;

	public bool Initialized
	{
		get
		{
			return _initialized;
		}

		private set
		{
			if (_initialized == value) return;

			_initialized = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(Initialized)));
		}
	}

	public NorrorelTranslateToken TransferToken { get; }

	public NorrorelFilter<TRow> MaterialFilter
	{
		get
		{
			return _materialFilter;
		}

		set
		{
			if (Equals(_materialFilter, value)) return;

			_materialFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialFilter)));
		}
	}

	public NorrorelFilter<TRow> SiteFilter
	{
		get
		{
			return _siteFilter;
		}

		set
		{
			if (Equals(_siteFilter, value)) return;

			_siteFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(SiteFilter)));
		}
	}

	public int FormulaSiteIdForFilter
	{
		get
		{
			return _formulaSiteIdForFilter;
		}

		set
		{
			if (_formulaSiteIdForFilter == value) return;

			_formulaSiteIdForFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(FormulaSiteIdForFilter)));
		}
	}

	public int DimensionIdForFilter
	{
		get
		{
			return _dimensionIdForFilter;
		}

		set
		{
			if (_dimensionIdForFilter == value) return;

			_dimensionIdForFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(DimensionIdForFilter)));
		}
	}

	public TCollection MaterialsDetailRows
	{
		get
		{
			return _materialsDetailRows;
		}

		private set
		{
			if (Equals(_materialsDetailRows, value)) return;

			_materialsDetailRows = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialsDetailRows)));
		}
	}

	public INorrorelGridContext MaterialsDetailContext
	{
		get
		{
			return _materialsDetailContext;
		}

		private set
		{
			if (Equals(_materialsDetailContext, value)) return;

			_materialsDetailContext = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialsDetailContext)));
		}
	}

	public NorrorelMenuItemCollection FilterButtons
	{
		get
		{
			return _filterButtons;
		}

		set
		{
			if (Equals(_filterButtons, value)) return;

			_filterButtons = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(FilterButtons)));
		}
	}

	public string MaterialViewName
	{
		get
		{
			return _materialViewName;
		}

		set
		{
			// Names are compared case-sensitively, the same way ApplyMaterialFilter matches them.
			if (string.Equals(_materialViewName, value, StringComparison.Ordinal)) return;

			_materialViewName = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialViewName)));
		}
	}

	public NorrorelEnum MaterialViewToken
	{
		get
		{
			return _materialViewToken;
		}

		private set
		{
			if (Equals(_materialViewToken, value)) return;

			_materialViewToken = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialViewToken)));
		}
	}

	public NorrorelFilterDropdownContext FilterDropdownContext
	{
		get
		{
			return _filterDropdownContext;
		}

		private set
		{
			if (Equals(_filterDropdownContext, value)) return;

			_filterDropdownContext = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(FilterDropdownContext)));
		}
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// The view name must be loaded before the buttons are built, because the dropdown's
		// initial selection and its SelectedFilterValues entry are taken from it.
		MaterialViewName = GetMaterialViewFilterName();
		MaterialsDetailContext = CreateMaterialDetailsContext();
		CreateAndSetMaterialsButtons();
	}

	/// <summary>
	/// The guard is needed because MaterialsDetailRows is null until InitializeDetail runs. Clear
	/// empties the caller's own collection instance.
	/// </summary>
	public void Clear()
	{
		if (Initialized)
		{
			MaterialsDetailRows.Clear();
		}
		Initialized = false;
	}

	public Task InitializeDetail(TCollection detailRows)
	{
		MaterialsDetailRows = detailRows;
		Initialized = true;
		return Task.CompletedTask;
	}

	/// <summary>
	/// A selectedSiteId of -1 gives an empty site filter. The material filter is reapplied so that
	/// MaterialFilter, which wraps SiteFilter, picks up the new site.
	/// </summary>
	public virtual Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		FormulaSiteIdForFilter = selectedSiteId;

		var newSiteFilter = new NorrorelFilter<TRow>();
		if (selectedSiteId != -1)
		{
			newSiteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.EqualTo, FormulaSiteIdForFilter);
		}
		SiteFilter = newSiteFilter;
		ApplyMaterialFilter();

		return Task.CompletedTask;
	}

	public virtual Task OnAfterDimensionFilterSelected(int selectedDimensionId)
	{
		// Rebuilds only when switching between no dimension and a specific one. For example, -1 to
		// 5 or 7 to -1 rebuilds the context, while 5 to 7 or 5 to 5 does not.
		var dimensionSelectionChanged = selectedDimensionId != DimensionIdForFilter && (DimensionIdForFilter == -1 || selectedDimensionId == -1);

		DimensionIdForFilter = selectedDimensionId;
		if (dimensionSelectionChanged)
		{
			MaterialsDetailContext = CreateMaterialDetailsContext();
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Any view other than WithConsumption or Rejected, such as All, adds no material field,
	/// leaving only the site restriction.
	/// </summary>
	protected virtual void ApplyMaterialFilter()
	{
		var materialFilter = new NorrorelFilter<TRow>();
		if (MaterialViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
		{
			materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.EqualTo, true);
		}
		else if (MaterialViewName == BestmixMultiblendViewMaterials.Rejected.Name)
		{
			materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true);
		}
		// The final filter requires both the current SiteFilter and the view filter to match.
		MaterialFilter = new NorrorelFilter<TRow>(NorrorelBooleanOperator.And, SiteFilter, materialFilter);
	}

	protected abstract NorrorelGridContext<TRow> CreateMaterialDetailsContext();
	public abstract void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
	protected abstract Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg);

	/// <summary>
	/// Offers every material view except WithConstraints and LimitedBySwing, and subclasses can
	/// override this list.
	/// </summary>
	protected virtual List<BestmixMultiblendViewMaterials> GetMaterialViewFilterOptions()
	{
		return NorrorelEnum
			.GetAll<BestmixMultiblendViewMaterials>()
			.Except(new List<BestmixMultiblendViewMaterials> { BestmixMultiblendViewMaterials.WithConstraints, BestmixMultiblendViewMaterials.LimitedBySwing })
			.ToList();
	}

	private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
	{
		var filterContext = new NorrorelFilterDropdownContext();
		// Registers OnMaterialViewFilterEdited as the callback and marks the current
		// MaterialViewName as the selected option.
		filterContext.AddEnumFilterCheckFieldsOr(GetMaterialViewFilterOptions(),
			BestmixMultiblendViewMaterials.GetByName(MaterialViewName),
			BestmixToken.UiLabel_MaterialView,
			OnMaterialViewFilterEdited);
		filterContext.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);
		MaterialViewToken = BestmixToken.UiLabel_MaterialView;
		// Creates the selection list under MaterialViewToken with exactly one entry, the current
		// view name, and OnMaterialViewFilterEdited later replaces that entry.
		filterContext.SelectedFilterValues.Add(MaterialViewToken, []);
		filterContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
		FilterDropdownContext = filterContext;

		return FilterDropdownContext;
	}

	private void CreateAndSetMaterialsButtons()
	{
		var buttons = new NorrorelMenuItemCollection();

		var constraintsFilterContext = CreateConstraintsFilterContext();
		var constraintsFilterButton = new NorrorelMenuFilterButton(constraintsFilterContext);
		// FilterEdited is called once right after creation, just as OnMaterialViewFilterEdited
		// calls it after each later edit.
		constraintsFilterButton.Filtercontext.FilterEdited();
		buttons.Add(constraintsFilterButton);

		FilterButtons = buttons;
	}

	private Task OnMaterialViewFilterEdited(FilterArgs arg)
	{
		// Saves the new view name to user settings before updating the dropdown, so the choice is
		// restored on the next OnInitialized.
		MaterialViewName = arg.FilterFieldName;
		UserSettingsService.Data.SetValueForKey(_materialsDetailTransferViewFilterSettingKey.Name, MaterialViewName);
		FilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
		FilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
		// Relies on FilterButtons holding at least one NorrorelMenuFilterButton; First throws
		// otherwise. CreateAndSetMaterialsButtons adds exactly one.
		FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
		ApplyMaterialFilter();
		return Task.CompletedTask;
	}

	private string GetMaterialViewFilterName()
	{
		string materialViewName = UserSettingsService.Data.GetValueForKey(_materialsDetailTransferViewFilterSettingKey.Name);
		// When nothing has been saved yet, the view falls back to All.
		if (materialViewName == null)
		{
			return BestmixMultiblendViewMaterials.All.Name;
		}
		return materialViewName;
	}
}
