/*
 * Builds and drives the grid of material consumption transfer rows in the multiblend materials
 * detail view, with columns for site, dimensions, type, consumption and price. The base class
 * supplies the rows, the filter and the initialization state. This class defines the grid columns
 * and forwards edits and grid focus to the materials controller. Ticking the Use check box sends
 * the row's identifying ids and the new value to the controller, while conditional formatting is
 * suspended. A global constraint change raised elsewhere is applied back to the matching row here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using static Bestmix.Domain.NorrorelEnums.UserSettingKey;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using static Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;

public class MultiblendMaterialsConsumptionDetailTransferControlViewModel :
	MultiblendMaterialsDetailTransferViewModelBase<RecipeMultiblendMaterialConsumptionDetailTransferRow, RecipeMultiblendMaterialConsumptionDetailTransferRowCollection>,
	IMultiblendMaterialsConsumptionDetailTransferControlViewModel
{
	private readonly int _consumptionDecimals;
	private readonly int _priceValuesDecimals;
	private readonly IMultiblendMaterialsController _controller;
	private readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;

	public MultiblendMaterialsConsumptionDetailTransferControlViewModel(IMultiblendMaterialsController materialsController,
		NorrorelUserSettingKey materialsDetailGridSettingKey,
		NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey) : base(materialsDetailTransferViewFilterSettingKey)
	{
		_controller = materialsController;
		_materialsDetailGridSettingKey = materialsDetailGridSettingKey;

		var consumptionDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
		// Falls back to 4 decimals when the user has no stored setting; the value is read once, so
		// a later change to the setting is not picked up by this instance.
		_consumptionDecimals = consumptionDecimalsSetting == null ? 4 : consumptionDecimalsSetting.FromJson<int>();
		var decimalPlacesSetting = UserSettingsService.Data.GetValueForKey(UserSettingsGeneral_PriceValuesDecimals.Name);
		// Price decimals default to 2 when the setting is unset.
		_priceValuesDecimals = decimalPlacesSetting == null ? 2 : decimalPlacesSetting.FromJson<int>();
	}

	private bool _tabVisible;

	public bool IsVisible
	{
		get => _tabVisible;
		private set
		{
			// Returns early on an unchanged value, so bindings are notified only on real changes.
			if (_tabVisible == value)
			{
				return;
			}
			_tabVisible = value;
			OnPropertyChanged(nameof(IsVisible));
		}
	}

	#region Implementation of IMultiblendMaterialsConsumptionDetailTransferControlViewModel

	/// <summary>
	/// Only ever shows the tab; nothing in this class sets IsVisible back to false.
	/// </summary>
	public void SetTabVisibility()
	{
		IsVisible = true;
	}

	public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
	{
		// Ignores notifications that arrive before initialization or while there are no rows; only
		// the first row with a matching DomainKey is updated.
		if (IsInitialized && MaterialsDetailRows.IsNotNullOrEmpty())
		{
			var row = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
			if (row != null)
				_controller.UpdateRowWithGlobalConsumptionConstraint(row, globalConstraintDomainKey);
		}
	}

	public void OnGridControlGotFocus(INorrorelGridContext gridContext)
	{
		_controller.SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection.DetailTransfer, gridContext);
	}

	#endregion

	protected override NorrorelGridContext<RecipeMultiblendMaterialConsumptionDetailTransferRow> CreateMaterialDetailsContext()
	{
		var grid = new NorrorelGridContext<RecipeMultiblendMaterialConsumptionDetailTransferRow>();
		// The check box edit calls SetGlobalMaterialConstraintValue with "Use" as the field name.
		grid.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true,
			arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionDetailTransferRow.Use), arg));
		grid.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
		grid.AddFieldLabel(BestmixToken.Field_FromDimension, x => x.FromDimension);
		// The column set is fixed when the context is built, so a later change to
		// DimensionIdForFilter does not add or remove the To dimension column.
		if (DimensionIdForFilter == -1)
		{
			grid.AddFieldLabel(BestmixToken.Field_ToDimension, x => x.ToDimension);
		}
		grid.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TransferType.TranslateToken.TokenTranslatedValue);
		grid.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals);
		grid.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, false, _priceValuesDecimals);
		// Items and filter are passed as delegates, so the grid reads the current
		// MaterialsDetailRows and MaterialFilter each time rather than a snapshot.
		grid.DynamicItems = () => MaterialsDetailRows;
		grid.DynamicFixedFilter = () => MaterialFilter;
		grid.EnableCustomRowColoring = true;
		grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsDetailGridSettingKey);
		grid.ShowAutoFilterRow = true;
		return grid;
	}

	protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
	{
		// Formatting stays disabled across the whole awaited call and is restored on dispose, even
		// if the controller throws.
		using (new ConditionalFormattingDisabler(MaterialsDetailContext))
		{
			// Edits from a row of any other type are ignored.
			if (arg.CurrentRow is RecipeMultiblendMaterialConsumptionDetailTransferRow row)
			{
				var args = new RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg(
					row.MaterialTypedId,
					false,
					row.TransferTypeName,
					row.SiteId,
					row.FromDimensionId,
					row.ToDimensionId,
					fieldName,
					arg.CellValue);
				// The event source marks the change as coming from the consumption transfer grid.
				await _controller.OnGlobalMaterialConsumptionTransferConstraintValueEdited(args, Bestmix.Domain.NorrorelEnums.RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionTransfer);
			}
		}
	}
}
