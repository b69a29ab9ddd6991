/*
 * Shows and edits a packaging material's property values in a grid, limited to the properties that
 * the parent edit view model's template selects. OnInitialized loads a layout setting and a unit
 * converter, then Initialize builds a property-id filter, a folder navigation over the matching
 * property list objects, and the grid context. Initialize runs again after every entity refresh.
 * Picking a folder sets the grid's fixed filter to the id filter ANDed with a folder filter, and
 * edited cells are written back to the entity in base units.
 */
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingMaterialPropertiesViewModel : EditViewModelPartBase<PackagingMaterial>
{
	/// <summary>
	/// Built once in OnInitialized and not rebuilt on refresh; it is used only to turn edited cell
	/// values into base units.
	/// </summary>
	private UnitConverter _unitConverter;

	private NorrorelGridContext<PackagingPropertyValue> _packagingPropertyValuesContext;

	private FolderNavigationViewModel<ListPackagingProperty> _packagingPropertyFolderNavigation;

	/// <summary>
	/// Kept as a field so that each folder change can AND this template filter with the new folder
	/// filter.
	/// </summary>
	private NorrorelFilter<PackagingPropertyValue> _packagingPropertyValuesFilter;

	private IControlUserSetting _gridLayoutSetting;

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_PackagingProperties;

	public NorrorelGridContext<PackagingPropertyValue> PackagingPropertyValuesContext
	{
		get
		{
			return _packagingPropertyValuesContext;
		}
		set
		{
			if (!object.Equals(_packagingPropertyValuesContext, value))
			{
				_packagingPropertyValuesContext = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(PackagingPropertyValuesContext)));
			}
		}
	}

	public FolderNavigationViewModel<ListPackagingProperty> PackagingPropertyFolderNavigation
	{
		get
		{
			return _packagingPropertyFolderNavigation;
		}
		set
		{
			if (!object.Equals(_packagingPropertyFolderNavigation, value))
			{
				_packagingPropertyFolderNavigation = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(PackagingPropertyFolderNavigation)));
			}
		}
	}

	public NorrorelFilter<PackagingPropertyValue> PackagingPropertyValuesFilter
	{
		get
		{
			return _packagingPropertyValuesFilter;
		}
		set
		{
			if (!object.Equals(_packagingPropertyValuesFilter, value))
			{
				_packagingPropertyValuesFilter = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(PackagingPropertyValuesFilter)));
			}
		}
	}

	public IControlUserSetting GridLayoutSetting
	{
		get
		{
			return _gridLayoutSetting;
		}
		set
		{
			if (!object.Equals(_gridLayoutSetting, value))
			{
				_gridLayoutSetting = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridLayoutSetting)));
			}
		}
	}

	/// <summary>
	/// Null when the parent view model is not a PackagingMaterialEditViewModel.
	/// </summary>
	public PackagingMaterialEditViewModel ParentEditViewModel => base.ParentViewModel as PackagingMaterialEditViewModel;

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// The setting key comes from the parent's GetOrCreateUserTemplateKey and not from the bare
		// UserSettingKey.
		GridLayoutSetting = base.UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Edit_PackagingPropertiesGridLayout));
		// Built before Initialize creates the grid, so the converter exists before any edit
		// callback can run.
		_unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(base.SharedBusinessServices));
		await Initialize();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();
		// Rebuilds the filter, the navigation and the grid context for the refreshed entity and
		// template. This also drops any folder filter that was set before the refresh.
		await Initialize();
	}

	private async Task Initialize()
	{
		List<int> propertyIds = ParentEditViewModel.PackagingMaterialTemplate.PackagingPropertySelections.Select((PackagingPropertySelectionValue x) => x.PackagingPropertyId).ToList();
		// Fetches every packaging property list object and keeps those whose Id is in the
		// template's list.
		List<ListPackagingProperty> templateProperties = (from x in (await base.ApiClient.GetListObjects<ListPackagingProperty>()).AsQueryable()
			where propertyIds.Contains(x.Id)
			select x).ToList();
		PackagingPropertyValuesFilter = new NorrorelFilter<PackagingPropertyValue>((PackagingPropertyValue x) => x.PackagingPropertyId, propertyIds);
		// folderIdsToFilterOn limits navigation to the folders that hold template properties.
		// PackagingPropertyFolderChanged is the change callback.
		PackagingPropertyFolderNavigation = new FolderNavigationViewModel<ListPackagingProperty>(templateProperties, PackagingPropertyFolderChanged, folderIdsToFilterOn: templateProperties.Select((ListPackagingProperty x) => x.FolderId));
		// Runs last because the context takes PackagingPropertyValuesFilter, assigned above, as
		// its starting fixed filter.
		CreatePackagingPropertiesContext();
	}

	private void PackagingPropertyFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
	{
		// A null folder or a HierarchicalId of -1 means all folders, so it matches any id in
		// allFolderIds with showNoneIfEmptyFilter false. Otherwise it matches folder.Id exactly.
		NorrorelFilter<PackagingPropertyValue> folderFilter = ((folder == null || folder.HierarchicalId == -1) ? new NorrorelFilter<PackagingPropertyValue>((PackagingPropertyValue x) => x.PackagingProperty.FolderId, allFolderIds, showNoneIfEmptyFilter: false) : new NorrorelFilter<PackagingPropertyValue>((PackagingPropertyValue x) => x.PackagingProperty.FolderId, folder.Id));
		// The template filter is always ANDed in, so no folder shows non-template properties.
		// Example: with template ids {3, 7} and folder 12, only rows with PackagingPropertyId 3 or
		// 7 whose property's FolderId is 12 remain.
		PackagingPropertyValuesContext.FixedFilter = new NorrorelFilter<PackagingPropertyValue>(NorrorelBooleanOperator.And, PackagingPropertyValuesFilter, folderFilter);
	}

	private void CreatePackagingPropertiesContext()
	{
		// The setting value is stored as JSON; when it is absent the grid uses 4 decimals.
		string valueForKey = base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
		int defaultDecimals = ((valueForKey == null) ? 4 : valueForKey.FromJson<int>());
		NorrorelGridContext<PackagingPropertyValue> norrorelGridContext = new NorrorelGridContext<PackagingPropertyValue>();
		norrorelGridContext.AddSubEntityLookupEditFields((PackagingPropertyValue pmValue) => pmValue.PackagingProperty);
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, (PackagingPropertyValue x) => x.Folder.DisplayValue, 0);
		// Shows VisualValue, accepts null input and calls SetPackagingPropertyValue on edits. Each
		// row is read-only while its IsBlocked is true.
		norrorelGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, (PackagingPropertyValue x) => x.VisualValue, isEditable: true, defaultDecimals, SetPackagingPropertyValue).WithAllowNullInput(true).WithDynamicIsReadonly((PackagingPropertyValue x) => x.IsBlocked);
		norrorelGridContext.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel?.GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Edit_PackagingPropertiesGrid));
		norrorelGridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback, EEmptyStatesViewSize.Medium));
		norrorelGridContext.EnableCustomRowColoring = true;
		// The lambda reads Entity on each call, so the grid follows whatever collection the entity
		// holds at that moment.
		norrorelGridContext.DynamicItems = () => Entity.PackagingPropertyValues;
		norrorelGridContext.FixedFilter = PackagingPropertyValuesFilter;
		PackagingPropertyValuesContext = norrorelGridContext;
	}

	private Task SetPackagingPropertyValue(List<RowCellValue> arg)
	{
		// Keyed by PackagingPropertyId, so ToDictionary throws if two edited rows share a property
		// id.
		Dictionary<int, double?> newValuesByPropertyId = arg.ToDictionary((RowCellValue x) => ((PackagingPropertyValue)x.CurrentRow).PackagingPropertyId, (RowCellValue x) => (double?)x.CellValue);
		IEnumerable<PackagingPropertyValue> changedValues = from x in base.Entity.PackagingPropertyValues
			where newValuesByPropertyId.ContainsKey(x.PackagingPropertyId)
			select x;
		// changedValues is a lazy query and is evaluated here.
		foreach (PackagingPropertyValue item in changedValues)
		{
			double? visualValue = newValuesByPropertyId[item.PackagingPropertyId];
			// The value typed in the property's own unit (UnitId) is converted to the base unit
			// before it is stored in Value. A null input is passed on to the converter as is.
			item.Value = _unitConverter.ConvertValueFromUnitToBase(visualValue, item.PackagingProperty.UnitId);
		}
		return Task.CompletedTask;
	}
}
