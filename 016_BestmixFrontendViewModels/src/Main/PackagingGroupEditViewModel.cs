/*
 * Edits a packaging group through two tabs, a general header and a grid of the packaging materials
 * in the group. OnInitialized builds the unit converter and working data set that later quantity
 * edits depend on, and picks the starting tab. OnAfterEntityOpened then builds the plus button and
 * the grid. Adding and removing materials run shared functions on the entity and then refresh the
 * grid, which reads the entity's material values directly. Tab validation only reports bound
 * fields for the general tab.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Main;

public class PackagingGroupEditViewModel : EditViewModelBase<PackagingGroup>, IHasTabIndexValidation
{
	#region Private Fields

	private const int TabIndexGeneral = 0;
	private const int TabIndexPackagingMaterials = 1;
	/// <summary>
	/// Set in OnInitialized and used by OnQuantityIsEdited, so quantity edits rely on
	/// initialization having run first.
	/// </summary>
	private UnitConverter _unitConverter;
	private WorkingDataSet _wds;

	#endregion

	private int _selectedTabIndex;
	public int SelectedTabIndex
	{
		get => _selectedTabIndex;
		set
		{
			if (_selectedTabIndex == value) return;
			_selectedTabIndex = value;
			OnPropertyChanged(nameof(SelectedTabIndex));
		}
	}

	/// <summary>
	/// Checked without throwing (false argument) and used both to choose the starting tab and,
	/// presumably by the view, to show the tab.
	/// </summary>
	public bool IsPackagingMaterialsVisible => Permissions.HasFunctionPermission(
			Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.PackagingGroupEdit_Tab_PackagingMaterials,
			false);

	private NorrorelMenuItemCollection _packagingMaterialsButtons;
	public NorrorelMenuItemCollection PackagingMaterialsButtons
	{
		get => _packagingMaterialsButtons;
		set
		{
			if (Equals(_packagingMaterialsButtons, value)) return;
			_packagingMaterialsButtons = value;
			OnPropertyChanged(nameof(PackagingMaterialsButtons));
		}
	}

	private INorrorelGridContext _packagingMaterialsGridContext;
	public INorrorelGridContext PackagingMaterialsGridContext
	{
		get => _packagingMaterialsGridContext;
		private set
		{
			if (Equals(_packagingMaterialsGridContext, value)) return;
			_packagingMaterialsGridContext = value;
			OnPropertyChanged(nameof(PackagingMaterialsGridContext));
		}
	}

	#region Overrides

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// Awaited before the working data set and tab selection, so both helpers exist before any
		// grid edit can recalculate weights.
		_unitConverter = await UnitConverterFactory.BuildUnitConverter(new Bestmix.Business.SharedFunctionExecutors.BestmixSharedBusinessServices(SharedBusinessServices));
		_wds = new Domain.Helpers.WorkingDataSet(ClientContext);

		// A new entity, or a user without the tab permission, starts on tab 0 (general); an
		// existing entity with the permission opens on tab 1 (materials).
		SelectedTabIndex = IsNewlyCreatedEntity || !IsPackagingMaterialsVisible ? TabIndexGeneral : TabIndexPackagingMaterials;
	}
	public override async Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened();

		// Built after the entity is opened because the flyout handler and grid both act on Entity.
		PackagingMaterialsButtons = new NorrorelMenuItemCollection
		{
			CreatePlusButton()
		};

		CreatePackagingMaterialsContext();
	}

	#endregion

	#region Packaging Materials Grid

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		var popupAddButtonToken = Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_Add.WithParams(Bestmix.Domain.DomainTypes.BestmixDomainType.PackagingMaterial.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
		var flyout = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create(BestmixDomainType.PackagingMaterial);

		// Selected material ids go to the shared function that adds them to this group; the grid
		// is refreshed afterwards so the new rows appear.
		flyout.EntitiesSelected += async (_, args) =>
		{
			await ExecuteSharedFunction<PackagingGroup>(SharedFunction.AddPackagingMaterialValuesToPackagingGroup, Entity,
				new Norrorel.Framework.Core.FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
			PackagingMaterialsGridContext.RefreshData();
		};

		return NorrorelPlusButtonBuilder.Create(popupAddButtonToken, [ flyout ]);
	}

	private void CreatePackagingMaterialsContext()
	{
		// Quantities are shown with 2 decimals, while total weight uses the user's composition
		// decimals setting, falling back to 4 when the setting is missing.
		var showDecimals = 2;
		var decimalsComposition = UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>()
			?? 4;

		var gridContext = new NorrorelGridContext<PackagingGroupMaterialValue>();
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.PackagingMaterial.Code);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.PackagingMaterial.DescriptionText);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.PackagingMaterial.ExtendedDescriptionText).WithIsVisible(false);

		// Quantity is editable, and each edit calls OnQuantityIsEdited to recompute the row's
		// total weight.
		gridContext.AddFieldNumeric(Domain.TranslateTokens.BestmixToken.Field_Quantity, x => x.Quantity, true, showDecimals, OnQuantityIsEdited);
		gridContext.AddFieldLabel(Domain.TranslateTokens.BestmixToken.Field_Measure, x => x.MeasureDescription);

		// The weight column title carries the description of the composition unit of the current
		// unit system.
		var unitSystem = new WorkingDataSet(ClientContext).UnitSystem.CompositionUnit;
		gridContext.AddFieldNumeric(Domain.TranslateTokens.BestmixToken.Field_Weight_Unit.WithParams(unitSystem.Description), x => x.TotalWeight, false, decimalsComposition);
		gridContext.AddFieldLabel(Domain.TranslateTokens.BestmixToken.Field_Status, x => x.PackagingMaterial.Status.DescriptionOrNoDescription);

		// Only internally do we allow opening the packaging materials
		if (NorrorelApplication.CurrentApplication.IsInternalScope)
		{
			// A double click opens the material only when the user has read permission on it;
			// otherwise nothing happens.
			gridContext.RowDoubleClicked = async (packagingMaterialValue) =>
			{
				if (packagingMaterialValue.PackagingMaterial.HasReadPermission)
				{
					await EditEntity(packagingMaterialValue.PackagingMaterial);
				}
			};
		}

		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.PackagingGroup_Edit_PackagingMaterialsGrid);

		// Rows come straight from the entity's material values, so RefreshData after a shared
		// function shows the entity's current state.
		gridContext.DynamicItems = () => Entity.PackagingMaterialValues;
		gridContext.ShowAutoFilterRow = true;
		gridContext.HideEntitiesBlockedBySecurity = true;

		gridContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(
			/* TEXT */ Domain.TranslateTokens.BestmixToken.Button_RemoveEntities.WithParams(BestmixDomainType.PackagingMaterial.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
			/* IMAGE */ NorrorelImage.Delete,
			/* COMMAND */ CommandBuilder.CreateAsync(async _ => await RemoveEntityFromSelection(gridContext.SelectedItems), null, Key.Delete),
			/* CAN EXECUTE */ () => HasAccessRead)
		{
			AutomationTokenParams = new()
			{
				BestmixDomainType.PackagingMaterial.TranslateToken
			}
		});

		gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallBack, EEmptyStatesViewSize.MediumAndUp));
		// Values flagged as deleted stay in the entity's collection but are filtered out of the
		// grid.
		gridContext.FixedFilter = new NorrorelFilter<PackagingGroupMaterialValue>(x => x.IsDeleted, NorrorelFilterOperator.Equal, false);

		PackagingMaterialsGridContext = gridContext;
	}

	private async Task OnQuantityIsEdited(RowCellValue value)
	{
		// Total weight is only recalculated when the row has a weight; a row without one keeps its
		// total unchanged.
		if (((PackagingGroupMaterialValue)value.CurrentRow).Weight.HasValue)
			PackagingGroupHelper.CalculateTotalWeight((PackagingGroupMaterialValue)value.CurrentRow, _unitConverter, _wds);
		await Task.CompletedTask;
	}

	/// <summary>
	/// Decides which empty-state picture the grid shows. A held state wins over everything; then
	/// missing read permission on packaging materials gives Blocked, active grid filters give
	/// NoResults, and otherwise the grid is plainly Empty.
	/// </summary>
	private void DetermineCurrentEmptyStateCallBack(INorrorelGridContext ctx, bool gridFiltersActive)
	{
		var hasAccessToPackagingMaterials = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.PackagingMaterial, Norrorel.Framework.Enums.EntityPermission.Read, false);

		if (ctx.EmptyStatesManager.HoldCurrentState) return;

		if (!hasAccessToPackagingMaterials)
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
			return;
		}

		if (gridFiltersActive)
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
			return;
		}

		ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
	}

	private async Task RemoveEntityFromSelection(IEnumerable<PackagingGroupMaterialValue> entitiesToRemove)
	{
		// A null or empty selection returns before any dialog is shown.
		if (entitiesToRemove == null || !entitiesToRemove.Any()) return;
		// Domain keys are collected before the confirmation so the shared function receives
		// exactly the rows selected at that moment.
		var valuesToRemove = entitiesToRemove.Select(x => x.DomainKey).ToList();

		// Only a Yes (true) removes; No or a null result leaves the group untouched.
		if (ShouldEntitiesBeRemoved() == true)
		{
			await ExecuteSharedFunction<PackagingGroup>(SharedFunction.RemovePackagingMaterialValuesFromPackagingGroup, Entity,
				new Norrorel.Framework.Core.FunctionArgument().WithDomainKeyList(valuesToRemove));
			PackagingMaterialsGridContext.RefreshData();
		}
	}

	private bool? ShouldEntitiesBeRemoved() => DialogProvider.ShowMessageBox(this,
				/* TEXT */ Domain.TranslateTokens.BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(BestmixDomainType.PackagingMaterial.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
				/* TITLE */ Domain.TranslateTokens.BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParams(BestmixDomainType.PackagingMaterial.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
				/* BUTTON */ MsgBoxButton.YesNo,
				/* IMAGE */ MsgBoxImage.Question);
	#endregion

	#region IHasTabIndexValidation

	/// <summary>
	/// Only the general tab reports fields, taken from the header form; any other index, including
	/// the materials tab, yields an empty list.
	/// </summary>
	public List<string> GetFieldsOnTab(int tabIndex)
	{
		if (tabIndex == TabIndexGeneral)
		{
			return TabValidator.GetBoundFields(HeaderFormContext);
		}
		return [];
	}
	/// <summary>
	/// One error flag per tab index, with room for ten tabs.
	/// </summary>
	public bool[] TabErrors { get; } = new bool[10];

	#endregion

}
