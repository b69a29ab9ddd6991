/*
 * Shows one contract's detail per site as a grid, built on the shared materials detail-per-site
 * base class. The constructor reads the consumption and price decimal precision from user
 * settings. CreateMaterialDetailsContext then defines the columns, whose editable Use, Minimum and
 * Maximum cells send edits through SetGlobalMaterialConstraintValue to the controller. Constraint
 * changes made elsewhere are applied to the matching row through the controller. SetTabVisibility
 * always sets IsVisible to true, whatever the solution or filter state.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Contracts;

public class MultiblendContractsDetailPerSiteControlViewModel
	: MultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendContractDetailPerSiteRow, RecipeMultiblendContractDetailPerSiteRowCollection>,
		IMultiblendContractsDetailPerSiteControlViewModel
{
	private readonly int _consumptionDecimals;

	private readonly int _priceValuesDecimals;

	private readonly IMultiblendMaterialsController _controller;
	private readonly NorrorelUserSettingKey _contractsDetailGridSettingKey;
	private readonly bool _showCompareWithPreviousSolutionColumns;

	private bool _solutionAvailable;
	private bool _isVisible;

	public MultiblendContractsDetailPerSiteControlViewModel(
		IMultiblendMaterialsController controller,
		NorrorelUserSettingKey contractsDetailGridSettingKey,
		bool showCompareWithPreviousSolutionColumns)
	{
		_controller = controller;
		_contractsDetailGridSettingKey = contractsDetailGridSettingKey;
		_showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;

		// The inherited site filter starts at -1 until a site is selected.
		FormulaSiteIdForFilter = -1;

		string? consumptionDecimalsJson =
			UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
		// A missing setting falls back to 4 decimals for consumption. Otherwise the stored JSON is
		// parsed as an int, so a stored value of 6 gives 6 decimals. Prices below follow the same
		// pattern with a default of 2.
		_consumptionDecimals = consumptionDecimalsJson == null ? 4 : consumptionDecimalsJson.FromJson<int>();

		string? priceValuesDecimalsJson =
			UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
		_priceValuesDecimals = priceValuesDecimalsJson == null ? 2 : priceValuesDecimalsJson.FromJson<int>();

		SetTabVisibility();
	}

	public bool SolutionAvailable
	{
		get => _solutionAvailable;
		private set
		{
			if (SetField(ref _solutionAvailable, value, nameof(SolutionAvailable)) == false) { return; }
		}
	}

	public bool IsVisible
	{
		get => _isVisible;
		private set
		{
			if (SetField(ref _isVisible, value, nameof(IsVisible)) == false) { return; }
		}
	}

	/// <summary>
	/// Called from the constructor, from SolutionAvailabilityChanged and after site filter
	/// selection, and it sets the same value each time.
	/// </summary>
	public void SetTabVisibility()
	{
		IsVisible = true;
	}

	public Task SolutionAvailabilityChanged(bool available)
	{
		SolutionAvailable = available;

		SetTabVisibility();

		return Task.CompletedTask;
	}

	public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		await base.OnAfterSiteFilterSelected(selectedSiteId);

		SetTabVisibility();
	}

	public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
	{
		// Nothing happens unless the view model is initialised, active and has rows. Only the
		// first row whose DomainKey matches is updated, and if no row matches, the change is
		// ignored.
		if (IsInitialized && IsActive && MaterialsDetailRows.IsNotNullOrEmpty())
		{
			RecipeMultiblendContractDetailPerSiteRow? updatedRow =
				MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);

			if (updatedRow != null)
			{
				_controller.UpdateRowWithGlobalContractConstraint(updatedRow!, globalConstraintDomainKey);
			}
		}
	}

	protected override NorrorelGridContext<RecipeMultiblendContractDetailPerSiteRow> CreateMaterialDetailsContext()
	{
		NorrorelGridContext<RecipeMultiblendContractDetailPerSiteRow> result = new();

		result.AddFieldCheckBox(BestmixToken.Field_Use, row => row.Use, true,
			arg => SetGlobalMaterialConstraintValue("Use", arg));

		result.AddFieldLabel(BestmixToken.Field_Site, row => row.Site);

		result.AddFieldNumeric(BestmixToken.Field_Price, row => row.VisualPrice, false, _priceValuesDecimals);

		// These three expressions are passed along with every restriction decorator below.
		Expression<Func<RecipeMultiblendContractDetailPerSiteRow, object>>[] featureFieldNames =
		{
			row => row.VisualConsumption, row => row.VisualMinimum, row => row.VisualMaximum
		};

		// The consumption column's decorator uses the VisualAmountOnType name from the row
		// interface, while the Min and Max columns use their own property names.
		result.AddFieldNumeric(BestmixToken.Field_Consumption, row => row.VisualConsumption, false, _consumptionDecimals)
			.WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)),
				featureFieldNames);

		// When enabled, the previous-solution and difference columns sit directly after current
		// consumption and share its precision.
		if (_showCompareWithPreviousSolutionColumns)
		{
			result.AddFieldNumeric(BestmixToken.Field_Consumption, row => row.VisualPreviousSolutionConsumption, false, _consumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution);
			result.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, row => row.VisualConsumptionDiff, false, _consumptionDecimals).WithHeaderImage(BestmixImage.PreviousSolution);
		}

		// Min and Max, like Use, pass true along with a callback that forwards edits under the
		// field names "VisualMinimum" and "VisualMaximum".
		result.AddFieldNumeric(NorrorelTranslateToken.Field_Min, row => row.VisualMinimum, true, _consumptionDecimals,
				arg => SetGlobalMaterialConstraintValue("VisualMinimum", arg))
			.WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendContractDetailPerSiteRow.VisualMinimum)), featureFieldNames);

		result.AddFieldNumeric(NorrorelTranslateToken.Field_Max, row => row.VisualMaximum, true, _consumptionDecimals,
				arg => SetGlobalMaterialConstraintValue("VisualMaximum", arg))
			.WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(RecipeMultiblendContractDetailPerSiteRow.VisualMaximum)), featureFieldNames);

		result.AddFieldNumeric(BestmixToken.Field_CostUnit, row => row.VisualCostPerUnit, false, _priceValuesDecimals);

		result.AddFieldNumeric(BestmixToken.Field_From, row => row.VisualFrom, false, _consumptionDecimals);

		result.AddFieldNumeric(BestmixToken.Field_Till, row => row.VisualTill, false, _consumptionDecimals);

		result.AddFieldNumeric(BestmixToken.Field_LowerPrice, row => row.VisualLowerPrice, false, _priceValuesDecimals);

		result.AddFieldNumeric(BestmixToken.Field_UpperPrice, row => row.VisualUpperPrice, false, _priceValuesDecimals);
		
		// Delegates let the grid read the current rows and site filter each time it asks, instead
		// of capturing a fixed snapshot.
		result.DynamicItems = () => this.MaterialsDetailRows;
		result.DynamicFixedFilter = () => this.SiteFilter;

		result.EnableCustomRowColoring = true;

		result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_contractsDetailGridSettingKey);

		result.ShowAutoFilterRow = true;

		return result;
	}

	/// <summary>
	/// The using block limits the disabler to this edit and disposes it even if the awaited
	/// controller call throws.
	/// </summary>
	protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
	{
		using (new ConditionalFormattingDisabler(MaterialsDetailContext))
		{
			// Edits from rows of any other type are ignored.
			if (arg.CurrentRow is RecipeMultiblendContractDetailPerSiteRow row)
			{
				// The global constraint type is chosen from the row's contract constraint type
				// name by the helper.
				MultiblendGlobalConstraintType globalConstraintType =
					RecipeMultiblendMaterialsHelper.GetGlobalConstraintTypeForContractSubTypeName(
						row.ContractConstraintTypeName);

				RecipeMultiblendSetGlobalMaterialContractConstraintValueArg arguments = new(row.ContractTypedId,
					row.SiteId, 0, globalConstraintType.Name, fieldName,
					arg.CellValue);

				// The ContractPerSite source tags the edit as coming from this per-site grid.
				await _controller.OnGlobalMaterialContractConstraintValueEdited(arguments,
					RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractPerSite);
				
				// Sensitivity is cleared for the edited row only after the controller has
				// processed the edit.
				ClearSensitivity(row);
			}
		}
	}
}
