/*
 * Drives the processing step of a batch wizard that changes per-formula details (site, animal
 * type, template, price lists and evaporation settings) for many recipes or rations at once, with
 * the generic formula type deciding which family of API functions and columns is used.
 * CreateFormulaProcessingGridContext builds one grid whose columns are editable lookups when the
 * matching configuration flag allows a change and plain labels otherwise, and it caches that grid
 * until a refresh is requested. Each grid edit goes through a change handler that packs the full
 * set of row values into argument objects for SetValueBatchProcessing, which calls the server and
 * merges the returned rows into BaseProcessingRows by Id. OnFinish may first ask for a reason for
 * change, and Save then sends a per-formula selection map together with that reason to the execute
 * function.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class FormulaDetailProcessingViewModel<TListFormula, TListFormulaTemplate>
	: BatchProcessingBaseViewModel<BatchProcessingFormulaDetailRow<TListFormula>>
	where TListFormula : class, IListFormula, IHasFolder, new()
	where TListFormulaTemplate : class, IListFormulaTemplate, new()
{
	private readonly bool _isRecipe;
	private readonly ApplicationSettings _applicationSettings;
	private NorrorelGridContext<BatchProcessingFormulaDetailRow<TListFormula>> _formulaProcessingGridContext;

	protected override NorrorelApiFunction CalculateBatchProcessingRows =>
		_isRecipe ? ApiFunction.CalculateBatchProcessingRecipeDetailRows : ApiFunction.CalculateBatchProcessingRationDetailRows;

	protected override NorrorelApiFunction ExecuteBatchProcessing =>
		_isRecipe ? ApiFunction.ExecuteBatchProcessingRecipeDetail : ApiFunction.ExecuteBatchProcessingRationDetail;

	protected override NorrorelApiFunction SetBatchProcessingValue =>
		_isRecipe ? ApiFunction.SetRecipeDetailValueBatchProcessing : ApiFunction.SetRationDetailValueBatchProcessing;

	public FormulaDetailProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey)
		: base(sharedState)
	{
		// Exact type comparison: only TListFormula == ListRecipe counts as a recipe; any other
		// type, even a subclass of ListRecipe, takes the ration functions and the ration-only
		// columns.
		_isRecipe = typeof(TListFormula) == typeof(ListRecipe);
		_applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

		ProcessingUserSettingKey = processingUserSettingKey;
		// Paired with SetNavigationGridContext returning null, so the base class shows only the
		// processing grid.
		HasNavigationGrid = false;
	}

	protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
	{
		// Dropping the cached context forces the ??= below to rebuild it, which also re-fetches
		// every lookup list; without refreshData the previously built context and its lookups are
		// reused.
		if (refreshData)
		{
			_formulaProcessingGridContext = null;
		}

		_formulaProcessingGridContext ??= await CreateFormulaProcessingGridContext();

		return _formulaProcessingGridContext;
	}

	private async Task<NorrorelGridContext<BatchProcessingFormulaDetailRow<TListFormula>>> CreateFormulaProcessingGridContext()
	{
		var formulaProcessingGridContext = new NorrorelGridContext<BatchProcessingFormulaDetailRow<TListFormula>>();

		// Row properties handed to the Result column decorator as its dependencies, next to the
		// status image and token that the decoration displays.
		var statusDependentProperties = new Expression<Func<BatchProcessingFormulaDetailRow<TListFormula>, object>>[]
		{
			x => x.AnimalTypeId,
			x => x.SiteId,
			x => x.NotUnique,
			x => x.PriceListId,
			x => x.ConcentrateIngredientPricelistId,
			x => x.ProductMasterNotUnique,
			x => x.NoUpdateRights,
			x => x.NoUpdateRightsOnProduct,
			x => x.NoUpdateRightsOnLabel,
			x => x.LabelNotUnique
		};

		// The Result column binds the whole row and always renders empty text, so the only visible
		// content is the 60-pixel status decoration.
		formulaProcessingGridContext
			.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
			.WithWidthInPixels(60)
			.WithDecorator<BatchProcessingFormulaDetailRow<TListFormula>>(
				x => new NorrorelGridCellDecoration(x.CurrentRow.StatusImage, x.CurrentRow.StatusToken, false),
				statusDependentProperties);

		formulaProcessingGridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Formula.Folder.DisplayValue);
		formulaProcessingGridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code);
		formulaProcessingGridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
		// The extended description column exists but starts hidden.
		formulaProcessingGridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText)
			.WithIsVisible(false);

		// Site is editable only when the configuration allows the change and the user has the
		// ManageSites feature; if either is missing, the site appears as a read-only label.
		if (Configuration.Settings.DoChangeSite && Permissions.HasFeature(BestmixFeature.ManageSites))
		{
			var allComboBoxSites = await ApiClient.GetListObjects<ListSite>();
			// The site lookup offers only sites whose Id is greater than -1.
			var valueSiteFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);

			// SiteChanged is overloaded: the (row, site) overload is passed as the single-cell
			// change callback, while OnGridCellsUserEdited receives the List<RowCellValue>
			// overload for edits spanning several cells; the delegate type picks the overload.
			// Animal type is wired the same way.
			formulaProcessingGridContext
				.AddFieldForeignKeyLookup(
					this,
					BestmixToken.Field_Site,
					x => x.Site,
					allComboBoxSites,
					valueSiteFilter,
					null,
					SiteChanged)
				.OnGridCellsUserEdited = SiteChanged;
		}
		else
		{
			formulaProcessingGridContext
				.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
		}

		// The unchecked cast requires every TListFormula to implement IHasCustomer, otherwise
		// building a cell throws.
		formulaProcessingGridContext
			.AddFieldLabel(BestmixToken.Field_Customer, x => ((IHasCustomer)x.Formula).Customer.DescriptionOrNoDescription);

		if (_applicationSettings.UseRecipeVersions)
		{
			formulaProcessingGridContext
				.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version);
		}

		if (Configuration.Settings.DoChangeAnimalType)
		{
			var allAnimalTypes = await ApiClient.GetListObjects<ListAnimalType>();
			formulaProcessingGridContext
				.AddFieldForeignKeyLookup(
					this,
					BestmixToken.Field_AnimalType,
					x => x.AnimalType,
					allAnimalTypes,
					null,
					null,
					AnimalTypeChanged)
				.OnGridCellsUserEdited = AnimalTypeChanged;
		}
		else
		{
			formulaProcessingGridContext
				.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
		}

		// Template choices are filtered per row: a template is offered only when its
		// DomainSubTypeName matches the formula's and its FormulateRationsAsConcentrates equals
		// the formula's FormulateAsConcentrate, both conditions joined with And.
		if (Configuration.Settings.DoChangeTemplate)
		{
			var allFormulaTemplates = await ApiClient.GetListObjects<TListFormulaTemplate>();

			formulaProcessingGridContext
				.AddFieldForeignKeyLookup(
					this,
					BestmixToken.Field_Template,
					x => x.TemplateId,
					allFormulaTemplates,
					null,
					null,
					FormulaTemplateChanged)
				.WithDynamicLookupFilter<TListFormulaTemplate, BatchProcessingFormulaDetailRow<TListFormula>>(
					NorrorelBooleanOperator.And,
					x => x.DomainSubTypeName,
					NorrorelFilterOperator.Equals,
					x => x.Formula.DomainSubTypeName,
					NorrorelFilterFieldParenthesisMode.None)
				.WithDynamicLookupFilter<TListFormulaTemplate, BatchProcessingFormulaDetailRow<TListFormula>>(
					NorrorelBooleanOperator.And,
					x => x.FormulateRationsAsConcentrates,
					NorrorelFilterOperator.Equals,
					x => x.Formula.FormulateAsConcentrate,
					NorrorelFilterFieldParenthesisMode.None);
		}
		else
		{
			formulaProcessingGridContext
				.AddFieldLabel(BestmixToken.Field_Template, x => x.FormulaTemplate.DescriptionOrNoDescription);
		}

		// Price lists are fetched once with HasReadPermission = "True" and shared by both
		// price-list columns, and the fetch happens even when ShowPrices is false.
		var listIngredientPriceListFilter = new ApiFilter { { nameof(Norrorel.Framework.DomainObjectInterfaces.ISecurityItem.HasReadPermission), true.ToString() } };
		var ingredientPriceLists = await ApiClient.GetListObjects<ListIngredientPricelist>(listIngredientPriceListFilter);

		if (ShowPrices)
		{
			if (Configuration.Settings.DoChangeIngredientPriceList)
			{
				// Lookup values are the price lists whose CustomerId equals the row formula's
				// CustomerId or equals the fixed value -1; the formula type must implement
				// IHasCustomerId for the cast.
				formulaProcessingGridContext
					.AddFieldForeignKeyLookup(
						this,
						BestmixToken.Field_Pricelist,
						x => x.PriceList,
						ingredientPriceLists,
						null,
						null,
						PriceListChanged)
					.WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingFormulaDetailRow<TListFormula>>(
						NorrorelBooleanOperator.Or,
						x => x.CustomerId,
						NorrorelFilterOperator.Equals,
						x => ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)x.Formula).CustomerId,
						NorrorelFilterFieldParenthesisMode.None)
					.WithLookupFilter<ListIngredientPricelist>(
						NorrorelBooleanOperator.Or,
						x => x.CustomerId,
						NorrorelFilterOperator.Equals,
						-1);
			}
			else
			{
				formulaProcessingGridContext
					.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.PriceList.DescriptionOrNoDescription);
			}
		}

		// The concentrate price-list column appears only for rations with prices shown. Its two Or
		// conditions are wrapped in explicit parentheses, and a cell is read-only for rows where
		// FormulaNotAConcentrate is true.
		if (!_isRecipe && ShowPrices)
		{
			if (Configuration.Settings.DoChangeIngredientPriceList)
			{
				formulaProcessingGridContext
					.AddFieldForeignKeyLookup(
						this,
						BestmixToken.Field_ConcentrateIngredientPricelist,
						x => x.ConcentrateIngredientPricelist,
						ingredientPriceLists,
						null,
						null,
						ConcentrateIngredientPriceListChanged)
					.WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingFormulaDetailRow<TListFormula>>(
						NorrorelBooleanOperator.Or,
						x => x.CustomerId,
						NorrorelFilterOperator.Equals,
						x => ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)x.Formula).CustomerId,
						NorrorelFilterFieldParenthesisMode.Open)
					.WithLookupFilter<ListIngredientPricelist>(
						NorrorelBooleanOperator.Or,
						x => x.CustomerId,
						NorrorelFilterOperator.Equals,
						-1,
						NorrorelFilterFieldParenthesisMode.Close)
					.WithDynamicIsReadonly<BatchProcessingFormulaDetailRow<TListFormula>>(x => x.FormulaNotAConcentrate);
			}
			else
			{
				formulaProcessingGridContext
					.AddFieldLabel(BestmixToken.Field_ConcentrateIngredientPricelist, x => x.ConcentrateIngredientPricelist.DescriptionOrNoDescription);
			}
		}

		// With evaporation changes allowed, the predicate passed to each numeric field compares
		// EvaporationMethodName with a method name: the percent field is tied to Evaporation and
		// the till field to EvaporationTill. Per-row read-only flags are applied on top of that.
		if (Configuration.Settings.DoChangeEvaporationMethod)
		{
			formulaProcessingGridContext
				.AddFieldEnumLookup(
					BestmixToken.Field_EvaporationMethod,
					x => x.EvaporationMethod,
					x => x.EvaporationMethods,
					null,
					null,
					true,
					EvaporationMethodChanged);

			formulaProcessingGridContext
				.AddFieldNumeric(
					BestmixToken.Field_EvaporationPercent,
					x => x.EvaporationPercent,
					x => x.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name,
					x => x.NumberOfDecimals,
					EvaporationPercentChanged,
					null
				)
				.WithDynamicIsReadonly<BatchProcessingFormulaDetailRow<ListRecipe>>(x => x.EvaporationPercentReadOnly)
				.NumberOfDecimals = 2;

			formulaProcessingGridContext
				.AddFieldNumeric(
					BestmixToken.Field_EvaporationTill,
					x => x.EvaporationTill,
					x => x.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name,
					x => x.NumberOfDecimals,
					EvaporationTillChanged,
					null
				)
				.WithDynamicIsReadonly<BatchProcessingFormulaDetailRow<ListRecipe>>(x => x.EvaporationTillReadOnly)
				.NumberOfDecimals = 2;
		}
		else if (_isRecipe)
		{
			// Recipes without the evaporation setting still see their values, but the method is
			// shown as a label and both numbers are made non-editable after creation; rations in
			// that case get no evaporation columns at all. The ListRecipe cast is sound because
			// this branch runs only when _isRecipe is true.
			formulaProcessingGridContext
				.AddFieldLabel(
					BestmixToken.Field_EvaporationMethod,
					x => (x.Formula as ListRecipe).EvaporationMethod.DisplayValue);

			var percentField = formulaProcessingGridContext
				.AddFieldNumeric(
					BestmixToken.Field_EvaporationPercent,
					x => x.EvaporationPercent,
					x => true,
					x => x.NumberOfDecimals,
					EvaporationPercentChanged,
					null);
			percentField.NumberOfDecimals = 2;
			percentField.IsEditable = false;

			var tillField = formulaProcessingGridContext
				.AddFieldNumeric(
					BestmixToken.Field_EvaporationTill,
					x => x.EvaporationTill,
					x => true,
					x => x.NumberOfDecimals,
					EvaporationTillChanged,
					null);
			tillField.NumberOfDecimals = 2;
			tillField.IsEditable = false;
		}

		// Items are read from BaseProcessingRows each time they are needed, so rows updated in
		// place by SetValueBatchProcessing show up without rebuilding the context.
		formulaProcessingGridContext.DynamicItems = () => BaseProcessingRows;
		// Column layout settings are stored under the batch-processing grid key, regardless of
		// ProcessingUserSettingKey.
		formulaProcessingGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingProcessingGrid);

		return formulaProcessingGridContext;
	}

	private async Task EvaporationMethodChanged(
		BatchProcessingFormulaDetailRow<TListFormula> row,
		BestmixFormulaEvaporationMethod evapMethod)
	{
		// Every handler sends the complete combination of current row values and replaces only the
		// edited one. For example, switching a row to a new method sends that method's name while
		// the row's site, template, price lists, percent and till go along unchanged.
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(row.FormulaId, row.SiteId, row.AnimalTypeId, row.TemplateId,
				row.PriceListId, row.ConcentrateIngredientPricelistId, evapMethod.Name, row.EvaporationPercent, row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task EvaporationTillChanged(List<RowCellValue> cellValues)
	{
		// One argument is built per edited cell; the cell value, passed through ToNullableDouble,
		// becomes the till, and each row's other values are kept.
		var args = cellValues.Select(cv =>
		{
			var row = (BatchProcessingFormulaDetailRow<TListFormula>)cv.CurrentRow;
			return new SetFormulaDetailValueBatchProcessingArg(
				row.FormulaId, row.SiteId, row.AnimalTypeId, row.TemplateId,
				row.PriceListId, row.ConcentrateIngredientPricelistId, row.EvaporationMethodName, row.EvaporationPercent, cv.CellValue.ToNullableDouble());
		}).ToList();

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task EvaporationPercentChanged(List<RowCellValue> cellValues)
	{
		// Same pattern as the till handler, except that the cell value replaces the evaporation
		// percent.
		var args = cellValues.Select(cv =>
		{
			var row = (BatchProcessingFormulaDetailRow<TListFormula>)cv.CurrentRow;
			return new SetFormulaDetailValueBatchProcessingArg(
				row.FormulaId, row.SiteId, row.AnimalTypeId, row.TemplateId,
				row.PriceListId, row.ConcentrateIngredientPricelistId,
				row.EvaporationMethodName, cv.CellValue.ToNullableDouble(), row.EvaporationTill);
		}).ToList();

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task AnimalTypeChanged(BatchProcessingFormulaDetailRow<TListFormula> row, ListAnimalType animalType)
	{
		// Single-cell handlers read the method from row.EvaporationMethod.Name, while the
		// multi-cell handlers use row.EvaporationMethodName.
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(
				row.FormulaId,
				row.SiteId,
				animalType.Id,
				row.TemplateId,
				row.PriceListId,
				row.ConcentrateIngredientPricelistId,
				row.EvaporationMethod.Name,
				row.EvaporationPercent,
				row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task AnimalTypeChanged(List<RowCellValue> cellValues)
	{
		// Each CellValue must be a ListAnimalType, because it is cast directly to take its Id.
		var args = cellValues.Select(cv =>
		{
			var row = (BatchProcessingFormulaDetailRow<TListFormula>)cv.CurrentRow;
			return new SetFormulaDetailValueBatchProcessingArg(
				row.FormulaId, row.SiteId, ((ListAnimalType)cv.CellValue).Id, row.TemplateId,
				row.PriceListId, row.ConcentrateIngredientPricelistId,
				row.EvaporationMethodName, row.EvaporationPercent, row.EvaporationTill);
		}).ToList();

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task PriceListChanged(BatchProcessingFormulaDetailRow<TListFormula> row, ListIngredientPricelist priceList)
	{
		// Replaces only the main price list Id; the concentrate price list keeps its current
		// value.
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(
				row.FormulaId,
				row.SiteId,
				row.AnimalTypeId,
				row.TemplateId,
				priceList.Id,
				row.ConcentrateIngredientPricelistId,
				row.EvaporationMethod.Name,
				row.EvaporationPercent,
				row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task ConcentrateIngredientPriceListChanged(
		BatchProcessingFormulaDetailRow<TListFormula> row,
		ListIngredientPricelist concentrateIngredientPriceList)
	{
		// Replaces only the concentrate price list Id, leaving the main price list as it is.
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(
				row.FormulaId,
				row.SiteId,
				row.AnimalTypeId,
				row.TemplateId,
				row.PriceListId,
				concentrateIngredientPriceList.Id,
				row.EvaporationMethod.Name,
				row.EvaporationPercent,
				row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task SiteChanged(BatchProcessingFormulaDetailRow<TListFormula> row, ListSite site)
	{
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(
				row.FormulaId,
				site.Id,
				row.AnimalTypeId,
				row.TemplateId,
				row.PriceListId,
				row.ConcentrateIngredientPricelistId,
				row.EvaporationMethod.Name,
				row.EvaporationPercent,
				row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task SiteChanged(List<RowCellValue> cellValues)
	{
		// As with animal types, each CellValue is cast to ListSite, so the multi-cell path needs
		// site objects in the edited cells.
		var args = cellValues.Select(cv =>
		{
			var row = (BatchProcessingFormulaDetailRow<TListFormula>)cv.CurrentRow;
			return new SetFormulaDetailValueBatchProcessingArg(
				row.FormulaId, ((ListSite)cv.CellValue).Id, row.AnimalTypeId, row.TemplateId,
				row.PriceListId, row.ConcentrateIngredientPricelistId,
				row.EvaporationMethodName, row.EvaporationPercent, row.EvaporationTill);
		}).ToList();

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	private async Task FormulaTemplateChanged(BatchProcessingFormulaDetailRow<TListFormula> row, TListFormulaTemplate formulaTemplate)
	{
		// The template Id comes from the chosen TListFormulaTemplate; the dynamic lookup filters
		// have already limited which templates can be chosen.
		var args = new List<SetFormulaDetailValueBatchProcessingArg>()
		{
			new(
				row.FormulaId,
				row.SiteId,
				row.AnimalTypeId,
				formulaTemplate.Id,
				row.PriceListId,
				row.ConcentrateIngredientPricelistId,
				row.EvaporationMethod.Name,
				row.EvaporationPercent,
				row.EvaporationTill)
		};

		await SetValueBatchProcessing(new FunctionArgument().WithJsonObject(args));
	}

	protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
	{
		// There is no navigation grid for this view
		return null;
	}

	public override async Task<bool> OnFinish()
	{
		// A reason is requested only when both audit-trail settings are enabled.
		var askReasonForChange = _applicationSettings.RecipeAuditTrailGeneralInformation
		                         && _applicationSettings.RecipeAuditTrailAskReasonForChange;

		// True as soon as any one of the change flags is set, meaning the run will modify at least
		// one detail.
		var shouldUpdateRecipe = Configuration.Settings.DoChangeSite
		                         || Configuration.Settings.DoChangeTemplate
		                         || Configuration.Settings.DoChangeAnimalType
		                         || Configuration.Settings.DoChangeEvaporationMethod
		                         || Configuration.Settings.DoChangeIngredientPriceList;

		// Only recipes ask for a reason. If the dialog returns false, finishing stops and
		// base.OnFinish never runs.
		if (_isRecipe && askReasonForChange && shouldUpdateRecipe)
		{
			// The dialog model receives the current ReasonForChange; Save later sends
			// ReasonForChange?.ReasonForChange, so when no dialog was shown and the value is null,
			// a null string is sent.
			var reasonViewModel = new ReasonForChangeViewModel(this.ReasonForChange);

			if (!await DialogProvider.ShowDialog(reasonViewModel, this))
			{
				return false;
			}
		}

		return await base.OnFinish();
	}

	public override async Task<bool> Save()
	{
		// Maps each FormulaId to whether it may be processed. Dictionary.Add throws if two rows
		// share a FormulaId.
		var select = new Dictionary<int, bool>();

		foreach (var row in BaseProcessingRows)
		{
			// A row is deselected if its label is not unique or the user lacks update rights on
			// the label. For example, LabelNotUnique = true gives false for that FormulaId,
			// whatever the other flags are.
			var canBeSelected = !row.LabelNotUnique && !row.NoUpdateRightsOnLabel;
			select.Add(row.FormulaId, canBeSelected);
		}

		// The wait cursor leaves the application unlocked, and both scopes are disposed even when
		// the call throws.
		using (WaitCursor.CreateWaitCursor(lockApplication: false))
		using (new BusyIndicator(this))
		{
			// Sends the shared configuration, the selection map and the reason, and reduces the
			// response to its Success flag.
			return (await ExecuteFunction(
				ExecuteBatchProcessing,
				_sharedState.Configuration,
				new FunctionArgument().WithJsonObject(select).WithString(ReasonForChange?.ReasonForChange))).Success;
		}
	}

	public async Task SetValueBatchProcessing(FunctionArgument args)
	{
		// The server answers with the affected rows in their recalculated state, serialized as
		// JSON.
		var response = await ExecuteFunction(SetBatchProcessingValue, Configuration, args);
		var changes = response.Result.Json.FromJson<List<BatchProcessingFormulaDetailRow<TListFormula>>>();
		// Current rows are indexed by Id; ToDictionary throws if two rows share an Id.
		var toBeChanged = BaseProcessingRows.ToDictionary(x => x.Id);

		foreach (var changed in changes)
		{
			// Returned rows without a matching current row are skipped by the null-conditional
			// call. Matches are overwritten in place rather than replaced, so the grid, which
			// reads BaseProcessingRows directly, keeps the same row objects.
			var old = toBeChanged.GetValueForKey(changed.Id);
			old?.OverwriteFrom(changed);
		}
	}
}
