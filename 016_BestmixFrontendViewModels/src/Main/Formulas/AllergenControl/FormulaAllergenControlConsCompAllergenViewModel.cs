/*
 * Drives the allergen view of a formula's consolidated composition. One grid lists the formula's
 * allergen values. A second grid lists the composition rows and shows, for the allergen picked in
 * the first grid, each ingredient's presence, cross-contamination and value contributions. The
 * constructor builds both grid contexts from saved tab data, restoring filters, sort order and the
 * last picked allergen row, then marks the data to be loaded later. Picking an allergen, by grid
 * callback or through ReloadData, rewrites the composition header and attaches the matching
 * allergen control value to every row before the grid refreshes. Invalidate swaps in new control
 * values and reloads at once when active, or defers the reload to OnViewLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AllergenControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl;

public class FormulaAllergenControlConsCompAllergenViewModel : ViewModelBase
{
	/// <summary>
	/// Order matters here: Entity and _compositionDecimals must be set before the Create calls,
	/// because both grids read them when building columns. _selectedItem must be set first so the
	/// allergens grid starts with that row selected. Row values are not loaded here; _reloadData
	/// defers that to OnViewLoaded.
	/// </summary>
	public FormulaAllergenControlConsCompAllergenViewModel(RecipeBase entity, FormulaAllergenControlConsolidatedCompositionTabData consolidatedCompositionTabData,
		List<AllergenControlConsCompAllergenValue> allergenControlValues, int compositionDecimals)
	{
		Entity = entity;
		
		// The layout key is built from the entity's mapped domain type category, so each recipe
		// type keeps its own saved layout.
		var key = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_AllergenControlConsolidatedComposition_AllergensView_Layout.Name);
		LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(key);
		_allergenControlValues = allergenControlValues;
		_selectedItem = consolidatedCompositionTabData.SelectedAllergenRow;

		_compositionDecimals = compositionDecimals;
		
		CreateAllergensContext(consolidatedCompositionTabData.DynamicAllergensFilter, consolidatedCompositionTabData.DynamicAllergensSequencer);
		CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);
		_reloadData = true;
	}

	public RecipeBase Entity
	{
		get => _Entity;
		private set
		{
			if (Equals(_Entity, value)) return;
			_Entity = value;
			OnPropertyChanged();
		}
	}

	public NorrorelGridContext<AllergenValue> AllergensContext
	{
		get => _AllergensContext;
		private set
		{
			if (Equals(_AllergensContext, value)) return;
			_AllergensContext = value;
			OnPropertyChanged();
		}
	}

	public NorrorelTranslateToken ConsolidatedCompositionHeader
	{
		get => _ConsolidatedCompositionHeader;
		set
		{
			if (Equals(_ConsolidatedCompositionHeader, value)) return;
			_ConsolidatedCompositionHeader = value;
			OnPropertyChanged();
		}
	}

	public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext
	{
		get => _ConsolidatedCompositionContext;
		private set
		{
			if (Equals(_ConsolidatedCompositionContext, value)) return;
			_ConsolidatedCompositionContext = value;
			OnPropertyChanged();
		}
	}

	public ControlUserSetting LayoutUserSetting
	{
		get => _LayoutUserSetting;
		set
		{
			if (Equals(_LayoutUserSetting, value)) return;
			_LayoutUserSetting = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Rebuilds both grid contexts for the new entity while carrying over the current filter,
	/// sequencer and row source. The remembered _selectedItem seeds the new allergens grid, so the
	/// selection survives. If a context is still null, null is passed on.
	/// </summary>
	public void UpdateEntity(RecipeBase entity)
	{
		Entity = entity;

		var dynamicAllergensFilter = AllergensContext?.DynamicFixedFilter;
		var dynamicAllergensSequencer = AllergensContext?.DynamicSequencer;
		CreateAllergensContext(dynamicAllergensFilter, dynamicAllergensSequencer);

		var dynamicRows = ConsolidatedCompositionContext?.DynamicItems;
		var dynamicFilter = ConsolidatedCompositionContext?.DynamicFixedFilter;
		CreateConsolidatedCompositionContext(dynamicRows, dynamicFilter);
	}

	/// <summary>
	/// When inactive, the new values are only stored, and the reload happens on the next
	/// OnViewLoaded.
	/// </summary>
	public async Task Invalidate(List<AllergenControlConsCompAllergenValue> allergenControlValues)
	{
		_allergenControlValues = allergenControlValues;
		
		if(IsActive) await ReloadData();
		else _reloadData = true;
	}

	/// <summary>
	/// Runs the reload that the constructor or Invalidate deferred while the view was not active.
	/// </summary>
	public override async Task OnViewLoaded()
	{
		await base.OnViewLoaded();

		if(_reloadData) await ReloadData();
	}

	public async Task ReloadData()
	{
		// initialise
		_reloadData = false;
		
		// Select the previous or first readable allergen if nothing is selected
		var selectedAllergen = AllergensContext?.SelectedItem;
		// A selection is only chosen when the grid has none. The fallback is the remembered
		// _selectedItem, else the first visible allergen the user may read. If neither exists,
		// null is passed on and SelectAllergen does nothing.
		if (selectedAllergen == null && AllergensContext != null)
		{
			// VisibleItems is a delegate that may be unset, hence the null-conditional call; the
			// cast assumes every visible item is an AllergenValue.
			var items = AllergensContext.VisibleItems?.Invoke().Cast<AllergenValue>();
			selectedAllergen = _selectedItem ?? items?.FirstOrDefault(x => x.HasReadPermission);
			AllergensContext.SelectedItem = selectedAllergen;
		}
		
		await SelectAllergen(selectedAllergen);
	}

	// Private
	private RecipeBase _Entity;
	private NorrorelGridContext<AllergenValue> _AllergensContext;
	private NorrorelTranslateToken _ConsolidatedCompositionHeader;
	private NorrorelGridContext<ConsolidatedCompositionRow> _ConsolidatedCompositionContext;
	private ControlUserSetting _LayoutUserSetting;

	/// <summary>
	/// True when row values must be loaded but the view was not active to do it; ReloadData clears
	/// it first.
	/// </summary>
	private bool _reloadData;
	/// <summary>
	/// One entry per ingredient, each holding that ingredient's per-allergen values; matched to
	/// composition rows by IngredientId.
	/// </summary>
	private List<AllergenControlConsCompAllergenValue> _allergenControlValues;
	/// <summary>
	/// Last picked allergen. It outlives context rebuilds, so UpdateEntity and ReloadData can
	/// restore the selection.
	/// </summary>
	private AllergenValue _selectedItem;
	private readonly int _compositionDecimals;

	private void CreateAllergensContext(Expression<System.Func<INorrorelFilter>> dynamicAllergensFilter, Expression<System.Func<INorrorelSequencer>> dynamicAllergensSequencer)
	{
		var allergensContext = new NorrorelGridContext<AllergenValue>();
		allergensContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Allergen.Code);
		allergensContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Allergen.DescriptionText);
		allergensContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Allergen.ExtendedDescriptionText).WithIsVisible(false);
		allergensContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Allergen.Unit.DescriptionOrNoDescription);
		allergensContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus, x => x.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue).WithDecorator(AllergenValueDecorator);
		allergensContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.DisplayConcentrationValue, false, _compositionDecimals);
		allergensContext.AddFieldNumeric(BestmixToken.Field_MaxCcValue, x => x.DisplayMaxCcValue, false, _compositionDecimals);
		// Wires user selection in this grid to SelectAllergen, which refills the composition grid
		// for the new allergen.
		allergensContext.SelectedItemChanged = SelectAllergen;
		allergensContext.SelectedItems.Clear();
		if (_selectedItem != null)
		{
			allergensContext.SelectedItems.Add(_selectedItem);
			allergensContext.SelectedItem = _selectedItem;
		}
		allergensContext.UserSettings				= UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_AllergenControlConsolidatedComposition_AllergensView_AllergensGrid);
		// The lambda reads Entity when evaluated, so rows follow whatever entity is current at
		// that time.
		allergensContext.DynamicItems				= () => Entity.AllergenValues;
		allergensContext.DynamicFixedFilter			= dynamicAllergensFilter;
		allergensContext.DynamicSequencer			= dynamicAllergensSequencer;

		AllergensContext = allergensContext;
	}
	
	/// <summary>
	/// Rows whose calculated status came from an equation get an equation image and message token;
	/// all other rows get only a transparent background.
	/// </summary>
	private NorrorelGridCellDecoration AllergenValueDecorator (RowCellValue row)
	{
		var allergenValue = (AllergenValue)row.CurrentRow;
		return allergenValue.CalculatedStatusNameFromEquation == null ? 
			new NorrorelGridCellDecoration(NorrorelColor.Transparent) : 
			new NorrorelGridCellDecoration(NorrorelColor.Transparent, BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation);
	}
	
	/// <summary>
	/// A null allergen changes nothing, not even the header. Example: display value A1, status text
	/// S, concentration 1.234 at two decimals, unit U, no max value gives "A1 (S - Value 1.23 U)".
	/// Empty parts are dropped before joining, so no stray separators appear.
	/// </summary>
	private async Task SelectAllergen(AllergenValue selectedAllergen)
	{
		if (selectedAllergen != null)
		{
			_selectedItem = selectedAllergen;
			var header = $"{selectedAllergen.Allergen.DisplayValue}";

			var displayUnit = selectedAllergen.Allergen.Unit.DescriptionOrNoDescription;
			var displayValue = selectedAllergen.DisplayConcentrationValue != null ? $"Value {selectedAllergen.DisplayConcentrationValue.Round(_compositionDecimals)} {displayUnit}" : string.Empty;
			var displayMaxCcValue = selectedAllergen.DisplayMaxCcValue != null ? $"Max CC value {selectedAllergen.DisplayMaxCcValue.Round(_compositionDecimals)} {displayUnit}" : string.Empty;
			var displayCombined = string.Join(" - ", new string[] { selectedAllergen.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue, displayValue, displayMaxCcValue }.Where(part => !string.IsNullOrWhiteSpace(part)));
			ConsolidatedCompositionHeader = NorrorelTranslateToken.FromText(header + $" ({displayCombined})");
			
			// Update allergen control values
			if (_allergenControlValues != null)
			{
				// Pairs each ingredient with its entry for the selected AllergenId and keys the
				// result by IngredientId. ToDictionary throws if one ingredient yields two entries
				// for that allergen, so at most one is expected.
				var recipeAllergenValues = _allergenControlValues.SelectMany(x => x.Allergens.Where(y => y.AllergenId == selectedAllergen.AllergenId), (recipeAllergenControlConsAllergenValue, recipeAllergenControlAllergenValue) => new { recipeAllergenControlConsAllergenValue, recipeAllergenControlAllergenValue }).ToDictionary(x => x.recipeAllergenControlConsAllergenValue.IngredientId, x => x.recipeAllergenControlAllergenValue);
				// The row expression is compiled and run on every call. A row with no match gets
				// null from TryGetValue, which clears any value left from the previously picked
				// allergen.
				var rows = ConsolidatedCompositionContext.DynamicItems.Compile().Invoke();
				foreach (var row in rows)
				{
					recipeAllergenValues.TryGetValue(row.MaterialId, out var allergenControlValue);
					row.AllergenControlAllergenValue = allergenControlValue;
				}
			}
			
			// Refreshes even when no control values are set, so the grid redraws after a
			// selection.
			ConsolidatedCompositionContext.RefreshData();
		}
		// Nothing is awaited; this returns a completed task to fit the Task-returning selection
		// callback.
		await Task.CompletedTask;
	}
	
	private void CreateConsolidatedCompositionContext(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicRows, Expression<Func<INorrorelFilter>> dynamicFilter)
	{
		var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
		var consolidatedCompositionContext = new NorrorelGridContext<ConsolidatedCompositionRow>();
		consolidatedCompositionContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
		consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
		consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
		consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
		// The status column exists only when the application uses statuses, and it starts hidden.
		if (applicationSettings.UseStatuses) consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
		
		var workingDataSet = new WorkingDataSet(ClientContext);
		// Falls back to an empty unit label when no unit system or composition unit is set.
		var compositionUnit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnit),  x => x.VisualAmountAbsolute, false, _compositionDecimals);
		// Casts Entity to Formula; any other RecipeBase throws InvalidCastException. A
		// batch-weight display override labels the second amount column Batch instead of
		// Percentage.
		var isOnBatchWeight = ((Formula)Entity).CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
		consolidatedCompositionContext.AddFieldNumeric(isOnBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage,  x => x.VisualAmountPercentage, false, _compositionDecimals);
		
		consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Present, x => x.AllergenControlAllergenValue.Present);
		consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_CrossContamination, x => x.AllergenControlAllergenValue.CrossContamination);
		consolidatedCompositionContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
		// Runs before the value fields are added, so only the fields added so far go into the
		// unlabelled first band.
		consolidatedCompositionContext.GridFields.ForEach(x => x.Band = emptyBand);
		consolidatedCompositionContext.GridBands.Add(emptyBand);
		var valueBand = new NorrorelGridBand(NorrorelTranslateToken.Field_Value);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_Ingredient,  x => x.AllergenControlAllergenValue.DisplayValue, false, _compositionDecimals).WithBand(valueBand);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.AllergenControlAllergenValue.DisplayValueContributionAbsolute, false, _compositionDecimals).WithBand(valueBand);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.AllergenControlAllergenValue.ValueContributionPercentage, false, _compositionDecimals).WithBand(valueBand);
		consolidatedCompositionContext.GridBands.Add(valueBand);
		var maxCcValueBand = new NorrorelGridBand(BestmixToken.Field_MaxCcValue);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_Ingredient,  x => x.AllergenControlAllergenValue.DisplayMaxCcValue, false, _compositionDecimals).WithBand(maxCcValueBand);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.AllergenControlAllergenValue.DisplayMaxCcValueContributionAbsolute, false, _compositionDecimals).WithBand(maxCcValueBand);
		consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.AllergenControlAllergenValue.MaxCcValueContributionPercentage, false, _compositionDecimals).WithBand(maxCcValueBand);
		consolidatedCompositionContext.GridBands.Add(maxCcValueBand);

		// User settings
		var userSettingKey = ((Formula)Entity).HasAbsoluteComposition ? UserSettingKey.Formula_AllergenControlConsolidatedComposition_AllergensView_AbsoluteCompositionGrid : UserSettingKey.Formula_AllergenControlConsolidatedComposition_AllergensView_PercentageCompositionGrid;
		consolidatedCompositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
		
		// The row source and filter come from the caller, either the saved tab data or the
		// previous context in UpdateEntity.
		consolidatedCompositionContext.DynamicItems = dynamicRows;
		consolidatedCompositionContext.DynamicFixedFilter = dynamicFilter;

		ConsolidatedCompositionContext = consolidatedCompositionContext;
	}
}
