/*
 * Runs a used-in-recipe query for the wizard's shared query definition and shows the answer in
 * three linked grids: recipes, then the nutrients and materials of the recipe picked in the first
 * grid. The constructor builds the grids from stored user settings, OnInitialized builds the unit
 * converters, and OnActivated starts LoadResults, which fetches the results and fills the recipe
 * grid through SetResultIsLoading and SetResults. Picking a recipe runs OnSelectedRecipeChanged,
 * which rebuilds both detail grids from the stored result entry for that recipe. Rows are kept
 * only for objects the user may read, and values are converted to the working unit system, so the
 * converters must be built before a recipe is picked.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class FindUsedInRecipeResultSideBySideViewModel : WizardPageViewModelBase, IWizardDynamicFinisher, IWizardFinisher, ICanSave
{
	/// <summary>
	/// Holds the load started by the last activation. LoadResults awaits it before starting, so a
	/// new load only begins after the previous one has finished.
	/// </summary>
	private Task _loadResultTask;

	private readonly Norrorel.Framework.ApiInterfaces.IListObjectCache _listObjectCache;

	private UnitConverterNutrient _unitConverterNutrient;

	private UnitConverterComposition _unitConverterComposition;

	private NorrorelGridContext<ListRecipe> _recipesGridContext;

	private NorrorelGridContext<NutrientRow> _nutrientsGridContext;

	private NorrorelGridContext<MaterialRow> _materialGridContext;

	private ListRecipe _selectedRecipe;

	/// <summary>
	/// While this is true, CanClose answers false and the page cannot be closed.
	/// </summary>
	private bool _isSwitchingFinisher;

	public string DisplayValue { get; } = (string)BestmixToken.Field_SideBySide;

	public NorrorelTranslateToken NutrientsToken { get; } = BestmixDomainType.Nutrient.TranslateTokenPlural;

	public NorrorelTranslateToken MaterialsToken { get; } = BestmixToken.Navigation_Materials;

	public NorrorelTranslateToken RecipesToken { get; } = BestmixDomainType.Recipe.TranslateTokenPlural;

	/// <summary>
	/// Unit system of the working data set, loaded once in the constructor. It supplies the
	/// per-nutrient formatters and the composition unit used for the detail rows.
	/// </summary>
	private ListUnitSystem _listUnitSystem { get; }

	public UnitConverterNutrient UnitConverterNutrient
	{
		get
		{
			return _unitConverterNutrient;
		}
		set
		{
			// Assigning the same converter again raises no PropertyChanged; the other bindable
			// setters below follow the same pattern.
			if (Equals(_unitConverterNutrient, value))
			{
				return;
			}
			_unitConverterNutrient = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnitConverterNutrient)));
		}
	}

	public UnitConverterComposition UnitConverterComposition
	{
		get
		{
			return _unitConverterComposition;
		}
		set
		{
			if (Equals(_unitConverterComposition, value))
			{
				return;
			}
			_unitConverterComposition = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnitConverterComposition)));
		}
	}

	/// <summary>
	/// Null while a load is running. Each entry carries one recipe id and that recipe's nutrient
	/// and material values, and the detail grids look entries up by that id.
	/// </summary>
	private List<UsedInRecipeResult> _usedInRecipeResults { get; set; }

	private ISharedQueryDefinition _sharedState { get; }

	/// <summary>
	/// Number of decimals shown for every material value, read from the recipe composition user
	/// setting.
	/// </summary>
	private int _compositionDecimals { get; }

	public NorrorelGridContext<ListRecipe> RecipesGridContext
	{
		get
		{
			return _recipesGridContext;
		}
		set
		{
			if (Equals(_recipesGridContext, value))
			{
				return;
			}
			_recipesGridContext = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecipesGridContext)));
		}
	}

	public NorrorelGridContext<NutrientRow> NutrientsGridContext
	{
		get
		{
			return _nutrientsGridContext;
		}
		set
		{
			if (Equals(_nutrientsGridContext, value))
			{
				return;
			}
			_nutrientsGridContext = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(NutrientsGridContext)));
		}
	}

	public NorrorelGridContext<MaterialRow> MaterialGridContext
	{
		get
		{
			return _materialGridContext;
		}
		set
		{
			if (Equals(_materialGridContext, value))
			{
				return;
			}
			_materialGridContext = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaterialGridContext)));
		}
	}

	/// <summary>
	/// Setting for the page's grid layout as a whole, kept apart from the three per-grid settings
	/// passed to the grid factories.
	/// </summary>
	public Norrorel.Framework.UserSettings.Controls.IControlUserSetting NorrorelGridUserSettings { get; }

	public ListRecipe SelectedRecipe
	{
		get
		{
			return _selectedRecipe;
		}
		private set
		{
			if (Equals(_selectedRecipe, value))
			{
				return;
			}
			_selectedRecipe = value;
			// SelectedRecipeToken is derived from SelectedRecipe, so both notifications are raised
			// to keep its binding current.
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedRecipeToken)));
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedRecipe)));
		}
	}

	/// <summary>
	/// Joins code and description, so code "R1" and description "Base" give "R1 - Base"; with no
	/// recipe both parts are null and the text is just " - ".
	/// </summary>
	public NorrorelTranslateToken SelectedRecipeToken => TokenExtensions.AsToken(SelectedRecipe?.Code + " - " + SelectedRecipe?.DescriptionText);

	public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Results;

	public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Results;

	public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;

	public bool FinishFast => false;

	/// <summary>
	/// Saving has nothing to persist here; Save below reports success without doing any work.
	/// </summary>
	public bool CanSave => true;

	public bool IsSwitchingFinisher
	{
		get
		{
			return _isSwitchingFinisher;
		}
		set
		{
			if (_isSwitchingFinisher == value)
			{
				return;
			}
			_isSwitchingFinisher = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSwitchingFinisher)));
		}
	}

	public FindUsedInRecipeResultSideBySideViewModel(ISharedQueryDefinition sharedState)
	{
		base.Header = BestmixToken.UILabel_Results;
		_sharedState = sharedState;
		_listObjectCache = base.ApiClient.ListObjectCache;
		// Nullable .Value throws if the working data set has no unit system id, so one must be set
		// before this page is built.
		int value = new WorkingDataSet(base.ClientContext).UnitSystemId.Value;
		_listUnitSystem = base.ApiClient.ListObjectCache.Get<ListUnitSystem>(value, true);
		NorrorelGridUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.QueryDefinition_Query_UsedInRecipeResultSideBySideGrid);
		RecipesGridContext = CreateRecipesGridContext(base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.QueryDefinition_Query_UsedInRecipeResultSideBySideRecipesGridControl));
		NutrientsGridContext = CreateNutrientsGridContext(base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.QueryDefinition_Query_UsedInRecipeResultSideBySideNutrientsGridControl));
		MaterialGridContext = CreateMaterialsGridContext(base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.QueryDefinition_Query_UsedInRecipeResultSideBySideMaterialsGridControl));
		// The handler ignores its argument and reads the grid's SelectedItem instead. It finishes
		// synchronously, so it returns an already completed task.
		RecipesGridContext.SelectedItemChanged += (ListRecipe _) =>
		{
			OnSelectedRecipeChanged();
			return Task.CompletedTask;
		};
		string valueForKey = base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
		// The setting is stored as JSON; when the key is absent the page falls back to 4 decimals.
		_compositionDecimals = ((valueForKey != null) ? valueForKey.FromJson<int>() : 4);
	}

	public override async Task OnInitialized()
	{
		// Both converters are built asynchronously here, and the nutrient and material row updates
		// depend on them.
		UnitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(base.SharedBusinessServices));
		UnitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(base.SharedBusinessServices));
	}

	public override async Task OnActivated()
	{
		await base.OnActivated();
		// The load is not awaited, so activation returns at once; the stored task lets the next
		// load wait for this one.
		_loadResultTask = LoadResults();
	}

	public override Task<bool> CanClose()
	{
		if (IsSwitchingFinisher)
		{
			return Task.FromResult(result: false);
		}
		return base.CanClose();
	}

	/// <summary>
	/// Finishing only closes the page, so it reports success without further work.
	/// </summary>
	public Task<bool> OnFinish()
	{
		return Task.FromResult(result: true);
	}

	public Task<bool> Save()
	{
		return Task.FromResult(result: true);
	}

	/// <summary>
	/// Drops the current results and the selection, empties all three grids and marks the recipe
	/// grid busy. SetResults later ends the busy state.
	/// </summary>
	public void SetResultIsLoading()
	{
		_usedInRecipeResults = null;
		SelectedRecipe = null;
		RecipesGridContext.Items = null;
		NutrientsGridContext.Items = null;
		MaterialGridContext.Items = null;
		RecipesGridContext.BusyStatus.SetBusy();
	}

	/// <summary>
	/// Stores the query results, rebuilds the recipe grid from them and marks it idle again. The
	/// detail grids stay empty until a recipe is picked.
	/// </summary>
	public void SetResults(List<UsedInRecipeResult> usedInRecipeResults)
	{
		_usedInRecipeResults = usedInRecipeResults;
		UpdateRecipeItems();
		RecipesGridContext.BusyStatus.SetIdle();
	}

	private async Task LoadResults()
	{
		// When this runs from OnActivated the field still holds the previous load's task, because
		// the new task is only assigned after this call returns.
		if (_loadResultTask != null)
		{
			await _loadResultTask;
		}
		SetResultIsLoading();
		QueryDefinition queryDefinition = _sharedState.QueryDefinition;
		UsedInRecipeFilter usedInRecipeFilter = (UsedInRecipeFilter)queryDefinition.Filter;
		Norrorel.Framework.Core.FunctionResponse response = await ExecuteFunction(ApiFunction.ExecuteUsedInRecipeQuery, queryDefinition, new ExecuteUsedInRecipeQueryArgs(usedInRecipeFilter));
		// On a failed call the method stops here, so the grids keep the cleared state from
		// SetResultIsLoading and SetResults is not reached.
		if (!response.Success)
		{
			return;
		}
		// The function's result arrives as JSON and is read back into the typed result holding one
		// entry per recipe.
		ExecuteUsedInRecipeQueryResult executeUsedInRecipeQueryResult = response.Result.Json.FromJson<ExecuteUsedInRecipeQueryResult>();
		SetResults(executeUsedInRecipeQueryResult.UsedInRecipeResults);
	}

	/// <summary>
	/// Builds the recipe grid: code with a recipe icon, description, site and customer are shown,
	/// while extended description and version start hidden. A hidden status column is added only
	/// when recipe statuses are switched on in the application settings.
	/// </summary>
	private NorrorelGridContext<ListRecipe> CreateRecipesGridContext(ControlUserSetting userSettings)
	{
		ApplicationSettings appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
		NorrorelGridContext<ListRecipe> agc = new NorrorelGridContext<ListRecipe>();
		agc.AddFieldLabel(NorrorelTranslateToken.Field_Code, (ListRecipe x) => x.Code).WithDecorator((RowCellValue _) => new NorrorelGridCellDecoration(BestmixImage.Recipe));
		agc.AddFieldLabel(NorrorelTranslateToken.Field_Description, (ListRecipe x) => x.DescriptionText);
		agc.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (ListRecipe x) => x.ExtendedDescriptionText).WithIsVisible(isVisible: false);
		agc.AddFieldLabel(BestmixToken.Field_Site, (ListRecipe x) => x.SiteDescription);
		agc.AddFieldLabel(BestmixToken.Field_Customer, (ListRecipe x) => x.CustomerDescription);
		agc.AddFieldLabel(NorrorelTranslateToken.Field_Version, (ListRecipe x) => (IComparable)x.Version).WithIsVisible(isVisible: false);
		if (appSettings.UseRecipeStatuses)
		{
			agc.AddFieldLabel(BestmixToken.Field_Status, (ListRecipe x) => x.Status).WithIsVisible(isVisible: false);
		}
		// All three grids share one empty-state callback, so they report empty and no-results
		// states the same way.
		agc.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineResultCtxCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));
		agc.UserSettings = userSettings;
		return agc;
	}

	private NorrorelGridContext<NutrientRow> CreateNutrientsGridContext(ControlUserSetting userSettings)
	{
		NorrorelGridContext<NutrientRow> norrorelGridContext = new NorrorelGridContext<NutrientRow>();
		// Nutrient grid columns map one to one onto NutrientRow. The result column is read-only
		// numeric and takes its decimals from each row.
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, (NutrientRow x) => x.Code).WithDecorator((RowCellValue _) => new NorrorelGridCellDecoration(BestmixImage.Nutrient));
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, (NutrientRow x) => x.DescriptionText);
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (NutrientRow x) => x.ExtendedDescriptionText).WithIsVisible(isVisible: false);
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, (NutrientRow x) => x.ValueType);
		norrorelGridContext.AddFieldLabel(BestmixToken.Field_Unit, (NutrientRow x) => x.Unit);
		norrorelGridContext.AddFieldLabel(BestmixToken.Field_Requirement, (NutrientRow x) => x.Requirement);
		norrorelGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Result, (NutrientRow x) => x.Value, isEditable: false, (NutrientRow x) => x.NumberOfDecimals);
		norrorelGridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineResultCtxCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));
		norrorelGridContext.UserSettings = userSettings;
		return norrorelGridContext;
	}

	private NorrorelGridContext<MaterialRow> CreateMaterialsGridContext(ControlUserSetting userSettings)
	{
		NorrorelGridContext<MaterialRow> norrorelGridContext = new NorrorelGridContext<MaterialRow>();
		ApplicationSettings appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
		// Unlike the other grids, the code icon comes from each row's CodeDecoration, so it can
		// differ per material type.
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, (MaterialRow x) => x.Code).WithDecorator((RowCellValue<MaterialRow> arg) => arg.CurrentRow.CodeDecoration);
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, (MaterialRow x) => x.DescriptionText);
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (MaterialRow x) => x.ExtendedDescriptionText).WithIsVisible(isVisible: false);
		norrorelGridContext.AddFieldLabel(BestmixToken.Field_Customer, (MaterialRow x) => x.CustomerDescription);
		// Materials may be recipes or other items, so the hidden status column is added when
		// either kind of status is switched on.
		if (appSettings.UseRecipeStatuses || appSettings.UseStatuses)
		{
			norrorelGridContext.AddFieldLabel(BestmixToken.Field_Status, (MaterialRow x) => x.Status).WithIsVisible(isVisible: false);
		}
		norrorelGridContext.AddFieldLabel(BestmixToken.Field_Unit, (MaterialRow x) => x.Unit);
		norrorelGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, (MaterialRow x) => x.Value, isEditable: false, (MaterialRow x) => x.NumberOfDecimals);
		norrorelGridContext.AddFieldLabel(BestmixToken.Field_Product, (MaterialRow x) => x.ParentProduct.DisplayValue);
		norrorelGridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineResultCtxCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));
		norrorelGridContext.UserSettings = userSettings;
		return norrorelGridContext;
	}

	private void UpdateRecipeItems()
	{
		// Looks the result recipe ids up in the list-object cache and keeps only recipes the user
		// may read. A result for an unreadable recipe therefore never shows in the grid.
		IEnumerable<int> idList = _usedInRecipeResults.Select((UsedInRecipeResult x) => x.RecipeId);
		List<ListRecipe> flattenedResults = _listObjectCache.Get<ListRecipe>(idList).Where((ListRecipe x) => x.HasReadPermission).ToList();
		RecipesGridContext.Items = flattenedResults;
	}

	private void OnSelectedRecipeChanged()
	{
		// The property mirrors the grid's selection, while both updates read the grid's
		// SelectedItem directly.
		SelectedRecipe = RecipesGridContext.SelectedItem;
		UpdateNutrientItems();
		UpdateMaterialItems();
	}

	private void UpdateNutrientItems()
	{
		ListRecipe selectedRecipe = RecipesGridContext.SelectedItem;
		// With no recipe selected, or while results are loading, the nutrient grid is cleared
		// instead of rebuilt.
		if (selectedRecipe == null || _usedInRecipeResults == null)
		{
			NutrientsGridContext.Items = null;
			return;
		}
		// First expects an entry for the selected recipe; the recipe grid items come from the ids
		// in these same results.
		List<NutrientValue> nutrientValues = _usedInRecipeResults.First((UsedInRecipeResult x) => x.RecipeId == selectedRecipe.Id).NutrientValues;
		// Distinct ids mean each nutrient is fetched from the cache once, even when several values
		// refer to it.
		IEnumerable<int> idList = nutrientValues.Select((NutrientValue x) => x.NutrientId).Distinct();
		// Nutrients without read permission are dropped here. Any nutrient value that refers to
		// one of them is then skipped in the projection below.
		Dictionary<int, ListNutrient> nutrients = (from x in _listObjectCache.Get<ListNutrient>(idList)
			where x.HasReadPermission
			select x).ToDictionary((ListNutrient x) => x.Id);
		// Each remaining nutrient value becomes one row. The value is converted from base to the
		// unit system's weight base, the decimals and unit come from that nutrient's formatter,
		// and the stored value type and requirement names are resolved to their display texts.
		List<NutrientRow> flattenedResults = (from x in nutrientValues
			where nutrients.ContainsKey(x.NutrientId)
			select new NutrientRow
			{
				Code = nutrients[x.NutrientId].Code,
				DescriptionText = nutrients[x.NutrientId].DescriptionText,
				ExtendedDescriptionText = nutrients[x.NutrientId].ExtendedDescriptionText,
				Value = UnitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(x.Value, x.NutrientId),
				NumberOfDecimals = _listUnitSystem.GetFormatter(x.NutrientId).WeightBaseNumberOfDecimals,
				ValueType = BestmixFormulaNutrientValueType.GetByName(x.ValueTypeName).DisplayValue,
				Unit = _listUnitSystem.GetFormatter(x.NutrientId).WeightBaseUnit.DescriptionOrNoDescription,
				Requirement = NutrientRequirement.GetByName(x.RequirementName).DisplayValue
			}).ToList();
		NutrientsGridContext.Items = flattenedResults;
	}

	private void UpdateMaterialItems()
	{
		ListRecipe selectedRecipe = RecipesGridContext.SelectedItem;
		if (selectedRecipe == null || _usedInRecipeResults == null)
		{
			MaterialGridContext.Items = null;
			return;
		}
		// Keys pair the material type with the id, so an ingredient and a recipe with the same
		// number do not collide.
		Dictionary<NorrorelTypedId, IMaterial> materials = new Dictionary<NorrorelTypedId, IMaterial>();
		UsedInRecipeResult usedInRecipeResult = _usedInRecipeResults.First((UsedInRecipeResult x) => x.RecipeId == selectedRecipe.Id);
		// Direct material values and consolidated ingredient values are handled as one list, so
		// both end up in the same grid.
		List<MaterialValue> materialValues = usedInRecipeResult.MaterialValues.Concat(usedInRecipeResult.ConsolidatedIngredientValues).ToList();
		// Ingredient ids are fetched and filtered here, recipe ids next, each type from its own
		// cache list.
		IEnumerable<int> idList = materialValues.Where((MaterialValue x) => x.MaterialTypeName == BestmixDomainType.Ingredient.Name).Select((MaterialValue x) => x.MaterialId).Distinct();
		materials.AddRange((from x in _listObjectCache.Get<ListIngredient>(idList)
			where x.HasReadPermission
			select x).Select((ListIngredient x) => new KeyValuePair<NorrorelTypedId, IMaterial>(x.GetTypedId(), x)));
		IEnumerable<int> idList2 = materialValues.Where((MaterialValue x) => x.MaterialTypeName == BestmixDomainType.Recipe.Name).Select((MaterialValue x) => x.MaterialId).Distinct();
		materials.AddRange((from x in _listObjectCache.Get<ListRecipe>(idList2)
			where x.HasReadPermission
			select x).Select((ListRecipe x) => new KeyValuePair<NorrorelTypedId, IMaterial>(x.GetTypedId(), x)));
		// Product masters have no list object of their own. Among all cached products, only active
		// versions of the referenced masters that the user may read are kept, each stored under a
		// "ProductMaster" typed id so values naming the master find its active product.
		IEnumerable<int> productMasterIds = materialValues.Where((MaterialValue x) => x.MaterialTypeName == BestmixDomainType.ProductMaster.Name).Select((MaterialValue x) => x.MaterialId).Distinct();
		materials.AddRange((from x in _listObjectCache.Get<ListProduct>()
			where productMasterIds.Contains(x.ProductMasterId) && x.ActiveVersion && x.HasReadPermission
			select x).Select((ListProduct x) => new KeyValuePair<NorrorelTypedId, IMaterial>(NorrorelTypedId.Create("ProductMaster", x.ProductMasterId), x)));
		_listObjectCache.Get<ListProduct>(materialValues.Where((MaterialValue x) => x.ParentProductId.HasValue).Select((MaterialValue x) => x.ParentProductId.Value));
		// Rows are built only for values whose typed id, made from the type name and id, is in the
		// dictionary.
		List<MaterialRow> flattenedMaterialResults = materialValues.Where((MaterialValue x) => materials.ContainsKey(NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId))).Select(delegate(MaterialValue x)
		{
			// Ingredients, recipes and product masters without read permission were left out of
			// the dictionary above. A value that refers to one of them is skipped before this
			// point.
			IMaterial material = materials[NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId)];
			// Percentage values are stored as fractions and only scaled, so 0.25 becomes 25. Any
			// other value type goes through the composition converter to the working unit system.
			double? value = ((!(x.ValueTypeName != FormulaCompositionValueType.Percentage.Name)) ? (x.Value * 100.0) : UnitConverterComposition.ConvertValueFromBaseToUnitSystem(x.Value));
			// The cast to IHasCustomer is direct, so every material reaching this point must have
			// a customer. Status text may be null when the material has no status, and the unit is
			// the percentage label or the composition unit, falling back to an empty string.
			return new MaterialRow
			{
				Code = material.Code,
				CodeDecoration = x.MaterialTypeName switch
				{
					"Ingredient" => new NorrorelGridCellDecoration(BestmixImage.Ingredient), 
					"Recipe" => new NorrorelGridCellDecoration(BestmixImage.Recipe), 
					"ProductMaster" => new NorrorelGridCellDecoration(BestmixImage.ActiveProduct), 
					_ => throw new ArgumentOutOfRangeException(), 
				}, 
				DescriptionText = material.DescriptionText, 
				ExtendedDescriptionText = material.ExtendedDescriptionText, 
				Value = value, 
				NumberOfDecimals = _compositionDecimals, 
				CustomerDescription = ((IHasCustomer)material).Customer.DescriptionOrNoDescription, 
				Status = ((IHasStatus)material)?.Status?.DescriptionOrNoDescription, 
				Unit = ((x.ValueTypeName != FormulaCompositionValueType.Percentage.Name) ? (_listUnitSystem.CompositionUnit.DescriptionOrNoDescription ?? string.Empty) : ((string)BestmixToken.Field_Percentage)), 
				ParentProduct = (x.ParentProductId.HasValue ? _listObjectCache.Get<ListProduct>(x.ParentProductId.Value) : null)
			};
		}).ToList();
		// Rows keep the order of the material values, with direct values ahead of consolidated
		// ingredient values.
		MaterialGridContext.Items = flattenedMaterialResults;
	}

	/// <summary>
	/// Active grid filters or an empty item list mean "no results". When Items is null, as while
	/// loading or with no recipe picked, ?.Count gives null, null == 0 is false, and the plain
	/// empty state is shown.
	/// </summary>
	private void DetermineResultCtxCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
	{
		if (gridFiltersActive || ctx.Items?.Count == 0)
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
		}
		else
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
		}
	}

	/// <summary>
	/// Flattened, display-ready nutrient line for the nutrient grid, filled from one nutrient value
	/// of the selected recipe.
	/// </summary>
	public class NutrientRow
	{
		public string Code { get; set; }

		public string DescriptionText { get; set; }

		public string ExtendedDescriptionText { get; set; }

		public string ValueType { get; set; }

		/// <summary>
		/// Already converted to the unit system's weight base, so the grid shows it as is.
		/// </summary>
		public double? Value { get; set; }

		public int NumberOfDecimals { get; set; }

		public string Unit { get; set; }

		public string Requirement { get; set; }
	}

	/// <summary>
	/// Flattened, display-ready material line for the material grid, filled from one material or
	/// consolidated ingredient value of the selected recipe.
	/// </summary>
	public class MaterialRow
	{
		public string Code { get; set; }

		/// <summary>
		/// Read by the code column's decorator, which shows an ingredient, recipe or active product
		/// icon according to the material type.
		/// </summary>
		public NorrorelGridCellDecoration CodeDecoration { get; set; }

		public string DescriptionText { get; set; }

		public string ExtendedDescriptionText { get; set; }

		public string CustomerDescription { get; set; }

		public string Status { get; set; }

		/// <summary>
		/// Already scaled to a percentage or converted to the composition unit, matching Unit.
		/// </summary>
		public double? Value { get; set; }

		/// <summary>
		/// Taken from the composition decimals user setting, so every material row shows the same
		/// precision.
		/// </summary>
		public int NumberOfDecimals { get; set; }

		public string Unit { get; set; }

		/// <summary>
		/// Set only when the value names a parent product; the Product column shows its
		/// DisplayValue.
		/// </summary>
		public ListProduct ParentProduct { get; set; }
	}
}
