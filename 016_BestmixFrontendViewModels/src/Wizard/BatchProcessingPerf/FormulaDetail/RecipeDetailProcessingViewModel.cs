/*
 * Drives the processing step of a batch recipe-change wizard: it loads one detail row per affected
 * recipe, shows them in an editable grid and saves the edits. The shared configuration carries the
 * settings chosen on earlier pages, and its flags decide which grid columns exist and which are
 * editable. Each lookup column has two edit handlers, one for a single row and one for a list of
 * edited cells; both write ids back to the rows and ask the helper to refresh update rights or
 * site data. Activation reloads rows and rebuilds the grid only when the shared state reports
 * pending changes. Finishing may ask for an audit-trail reason first; Save then passes the rows
 * and that reason to the helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail;

public class RecipeDetailProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
	private readonly ApplicationSettings _applicationSettings;
	/// <summary>
	/// Wizard-wide state shared with the earlier pages; its HasPendingChanges flag decides whether
	/// activation reloads rows, and this page clears it once the reload is done.
	/// </summary>
	private readonly ISharedConfiguration _sharedState;
	/// <summary>
	/// Does the data work for this page: builds rows, refreshes update rights, reacts to site
	/// changes and saves.
	/// </summary>
	private readonly BatchProcessingRecipeDetailHelper _batchProcessingRecipeDetailHelper;
	private NorrorelGridContext<BatchProcessingRecipeDetailRow> _processingGridContext;

	/// <summary>
	/// Starts empty so OnActivated's Any() check and the grid's DynamicItems lambda have a list to
	/// read before the first load.
	/// </summary>
	private List<BatchProcessingRecipeDetailRow> _processingRows = new List<BatchProcessingRecipeDetailRow>();
	private AuditTrailReasonForChange _reasonForChange;

	public RecipeDetailProcessingViewModel(ISharedConfiguration sharedState, UnitConverter unitConverter, UnitConverterNutrient unitConverterNutrient, UnitConverterComposition unitConverterComposition)
	{
		this._sharedState = sharedState;

		// Application settings decide whether version, status and audit-trail behaviour is active
		// on this page.
		_applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
		// Starts with an empty reason so Save always has an object to pass on, even when the
		// reason dialog is never shown.
		ReasonForChange = new AuditTrailReasonForChange();
		// The helper gets the same shared state and unit converters, so its rows match the
		// configuration this page reads.
		_batchProcessingRecipeDetailHelper = new BatchProcessingRecipeDetailHelper(base.SharedBusinessServices, sharedState, unitConverter, unitConverterNutrient, unitConverterComposition);
	}

	public NorrorelGridContext<BatchProcessingRecipeDetailRow> ProcessingGridContext
	{
		get => _processingGridContext;
		set
		{
			// The Equals guard skips the notification when the same context is assigned again.
			if (Equals(_processingGridContext, value)) return;
			_processingGridContext = value;
			OnPropertyChanged(nameof(ProcessingGridContext));
		}
	}

	public List<BatchProcessingRecipeDetailRow> ProcessingRows
	{
		get => _processingRows;
		set
		{
			if (Equals(_processingRows, value)) return;
			_processingRows = value;
			OnPropertyChanged(nameof(ProcessingRows));
		}
	}

	public AuditTrailReasonForChange ReasonForChange
	{
		get => _reasonForChange;
		set
		{
			if (Equals(_reasonForChange, value)) return;
			_reasonForChange = value;
			OnPropertyChanged(nameof(ReasonForChange));
		}
	}

	/// <summary>
	/// Builds the grid before any rows are loaded; rows are reached later through the DynamicItems
	/// lambda, so loading them afterwards needs no rebuild.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		await CreateProcessingGridContext();
	}

	public override async Task OnActivated()
	{
		await base.OnActivated();

		// Rows are fetched before the grid is rebuilt, so the new context never shows stale rows.
		// The flag is reset only after both steps finish, so an exception leaves it set and the
		// next activation tries again.
		if (_sharedState.HasPendingChanges)
		{
			await GetBatchProcessingRows();
			await CreateProcessingGridContext();
			_sharedState.HasPendingChanges = false;
		}
		else if (ProcessingRows.Any())
		{
			// Om ervoor te zorgen dat de noodzakelijke updaten worden doorgevoerd bij het heractiveren zonder dataupdates
			var detailProcessingRows = ProcessingRows;
			// The setter ignores assigning the same list, so it is set to null first; this raises
			// PropertyChanged twice and forces bindings to re-read the unchanged rows.
			ProcessingRows = null;
			ProcessingRows = detailProcessingRows;
		}
	}

	private async Task GetBatchProcessingRows()
	{
		// Builds the rows from the current wizard configuration; the setter raises PropertyChanged
		// because the reference is new.
		ProcessingRows = await _batchProcessingRecipeDetailHelper.GetRecipeDetailRows(_sharedState.Configuration);
	}

	/// <summary>
	/// Columns appear in the order of the Add calls below. Optional columns depend on the
	/// configuration's DoChange flags, application settings and permissions; flags that are off
	/// give a read-only label or no column. Lookup lists are fetched from the API only for columns
	/// that need them.
	/// </summary>
	private async Task CreateProcessingGridContext()
	{
		var processingGridContext = new NorrorelGridContext<BatchProcessingRecipeDetailRow>();
		// These properties are passed with the result decorator as the values the status icon
		// depends on.
		var validationProperties = new Expression<Func<BatchProcessingRecipeDetailRow, object>>[]
		{
			x => x.AnimalTypeId,
			x => x.SiteId,
			x => x.NotUnique,
			x => x.PriceListId,
			x => x.ProductMasterNotUnique,
			x => x.NoUpdateRights,
			x => x.NoUpdateRightsOnProduct,
			x => x.NoUpdateRightsOnLabel,
			x => x.NoChangedFields,
			x => x.WrongTemplate
		};
		// The result column has no text of its own; its cell shows the row's validation image and
		// state.
		processingGridContext.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty).WithWidthInPixels(60).WithDecorator<BatchProcessingRecipeDetailRow>(x =>
		{
			var row = x.CurrentRow;
			return new NorrorelGridCellDecoration(row.ValidationStateImage, row.ValidationState);
		}, validationProperties);
		processingGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Recipe.Folder.DisplayValue);
		processingGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
		processingGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
		processingGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);

		// Site is editable only when the wizard changes sites and the ManageSites feature is
		// enabled; otherwise it is a label.
		if (_sharedState.Configuration.Settings.DoChangeSite && Permissions.HasFeature(BestmixFeature.ManageSites))
		{
			var sites = await ApiClient.GetListObjects<ListSite>();
			// Sites with Id -1 are filtered out of the lookup. A single pick calls the row
			// overload of SiteChanged; multi-cell edits call the list overload.
			processingGridContext.AddFieldForeignKeyLookup<BatchProcessingRecipeDetailRow, ListSite>(this, BestmixToken.Field_Site,
				x => x.Site, sites, new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, -1), null, onSelectItemChanged: SiteChanged).OnGridCellsUserEdited = SiteChanged;
		}
		else
		{
			processingGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
		}

		processingGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);
		if (_applicationSettings.UseRecipeVersions)
		{
			processingGridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
		}

		if (_sharedState.Configuration.Settings.DoChangeAnimalType)
		{
			var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
			// Animal type is required when editable, so the lookup offers no empty choice.
			processingGridContext.AddFieldForeignKeyLookup<BatchProcessingRecipeDetailRow, ListAnimalType>(this, BestmixToken.Field_AnimalType, x => x.AnimalType, animalTypes, onSelectItemChanged: AnimalTypeChanged, isRequired: true).OnGridCellsUserEdited = AnimalTypeChanged;
		}
		else
		{
			processingGridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
		}

		if (_sharedState.Configuration.Settings.DoChangeTemplate)
		{
			var recipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();
			// The dynamic filter offers only templates whose DomainSubTypeName equals the row's
			// recipe DomainSubTypeName, so the list can differ per row.
			processingGridContext.AddFieldForeignKeyLookup<BatchProcessingRecipeDetailRow, ListRecipeTemplate>(this, BestmixToken.Field_Template, x => x.RecipeTemplate, recipeTemplates,
				onSelectItemChanged: RecipeTemplateChanged, isRequired: true).WithDynamicLookupFilter<ListRecipeTemplate, BatchProcessingRecipeDetailRow>(andOr: NorrorelBooleanOperator.And,
				filterLookupFieldBindingPath: x => x.DomainSubTypeName, operation: NorrorelFilterOperator.Equal, dynamicfilterValueBindingPath: x => x.Recipe.DomainSubTypeName).OnGridCellsUserEdited = RecipeTemplateChanged;
		}
		else
		{
			processingGridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.RecipeTemplate.DescriptionOrNoDescription);
		}

		if (_applicationSettings.UseRecipeStatuses)
		{
			if (_sharedState.Configuration.Settings.DoChangeStatus)
			{
				// The server returns only statuses the user may read; the client then keeps those
				// for the recipe domain type.
				var statusList = (await ApiClient.GetListObjects<ListStatus>(new ApiFilter
				{
					{ nameof(ListStatus.HasReadPermission), bool.TrueString }
				})).Where(status => status.ForDomainTypeName == BestmixDomainType.Recipe.Name).ToList();

				// The status cell is read-only on rows where HasWorkflow is true.
				processingGridContext.AddFieldForeignKeyLookup<BatchProcessingRecipeDetailRow, ListStatus>(this, BestmixToken.Field_Status, x => x.Status, statusList, onSelectItemChanged: StatusChanged,
					isRequired: true).WithDynamicIsReadonly<BatchProcessingRecipeDetailRow>(x => x.HasWorkflow);
			}
			else
			{
				processingGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DisplayValue);
			}
		}

		if (_sharedState.Configuration.Settings.DoChangeDefaultVersion)
		{
			// Replace is turned off for this checkbox because OnDefaultVersionChanged keeps only
			// one default row per formula master.
			processingGridContext.AddFieldCheckBox(BestmixToken.Field_DefaultVersion, x => x.DefaultVersion, true, OnDefaultVersionChanged).WithAllowReplace(false);
		}

		// Price lists need both ShowPrices and the price-list setting.
		if (ShowPrices && _sharedState.Configuration.Settings.DoChangeIngredientPriceList)
		{
			var priceLists = await ApiClient.GetListObjects<ListIngredientPricelist>(new ApiFilter
			{
				{ nameof(Norrorel.Framework.DomainObjectInterfaces.ISecurityItem.HasReadPermission), bool.TrueString }
			});
			// The two Or filters keep price lists whose CustomerId equals the row's recipe
			// customer, or whose CustomerId is -1.
			processingGridContext.AddFieldForeignKeyLookup<BatchProcessingRecipeDetailRow, ListIngredientPricelist>(this, BestmixToken.Field_Pricelist, x => x.PriceList, priceLists, onSelectItemChanged: PriceListChanged, isRequired: true)
				.WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingRecipeDetailRow>(andOr: NorrorelBooleanOperator.Or, filterLookupFieldBindingPath: x => x.CustomerId, operation: NorrorelFilterOperator.Equal, dynamicfilterValueBindingPath: x => x.Recipe.CustomerId)
				.WithLookupFilter<ListIngredientPricelist>(andOr: NorrorelBooleanOperator.Or, filterLookupFieldBindingPath: x => x.CustomerId, operation: NorrorelFilterOperator.Equal, filterValue: -1);
		}

		// Units and currency come from the working data set; they only build column captions and
		// do not convert values.
		var workingDataSet = new WorkingDataSet(ClientContext);
		var massUnit = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
		var currency = workingDataSet.Currency.DescriptionOrNoDescription;
		var priceUnit = workingDataSet.UserSettingsPriceWeightUnit.DescriptionOrNoDescription;

		// The caption is the translated label plus the unit, for example "Batch weight (kg)". If
		// the unit system is null, the ?. gives a null unit and the brackets are empty.
		var columnCaptionBatchWeight = $"{BestmixToken.Field_BatchWeight.TokenTranslatedValue} ({massUnit})";
		if (_sharedState.Configuration.Settings.DoChangeBatchWeight)
		{
			processingGridContext.AddFieldNumeric(NorrorelTranslateToken.FromText(columnCaptionBatchWeight), x => x.BatchWeight, true, 2);
		}

		if (_sharedState.Configuration.Settings.DoChangeReferenceNutrient)
		{
			var referenceNutrients = await ApiClient.GetListObjects<ListNutrient>();
			processingGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_ReferenceNutrient, x => x.ReferenceNutrient, referenceNutrients,
				new NorrorelFilter<ListNutrient>(NorrorelBooleanOperator.And, new INorrorelFilter[] { new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true), new NorrorelFilter<ListNutrient>(x => x.CanBeReferenceNutrient, NorrorelFilterOperator.Equal, true) }),
				null, onSelectItemChanged: ReferenceNutrientChanged);

			processingGridContext.AddFieldLabel(BestmixToken.Field_ReferenceNutrientUnit, x => x.ReferenceNutrientUnitDescription);
			// Decimals come from each row's display formatter, so the precision can differ per
			// row; the cell is read-only when ReferenceNutrientValueReadOnly is set.
			processingGridContext.AddFieldNumeric(BestmixToken.Field_ReferenceNutrientValue, x => x.ReferenceNutrientValue, true, x => x.ReferenceNutrientDisplayFormatter.WeightBaseNumberOfDecimals).
				WithDynamicIsReadonly<BatchProcessingRecipeDetailRow>(x => x.ReferenceNutrientValueReadOnly);
		}

		if (_sharedState.Configuration.Settings.DoChangeEvaporationMethod)
		{
			var evaporationMethodList = BestmixFormulaEvaporationMethod.GetAllForDropdown();
			processingGridContext.AddFieldEnumLookup<BatchProcessingRecipeDetailRow, BestmixFormulaEvaporationMethod>(BestmixToken.Field_EvaporationMethod, x => x.EvaporationMethod, evaporationMethodList, null, null, true, null, false);
			// Percent and till are read-only per row through their own flags, which depend on the
			// chosen evaporation method.
			processingGridContext.AddFieldNumeric(BestmixToken.Field_EvaporationPercent, x => x.EvaporationPercent, true, 2).WithDynamicIsReadonly<BatchProcessingRecipeDetailRow>(x => x.EvaporationPercentReadOnly);
			processingGridContext.AddFieldNumeric(BestmixToken.Field_EvaporationTill, x => x.EvaporationTill, true, 2).WithDynamicIsReadonly<BatchProcessingRecipeDetailRow>(x => x.EvaporationTillReadOnly);
		}

		if (ShowPrices)
		{
			if (_sharedState.Configuration.Settings.DoChangeProductionCost)
			{
				// Cost captions show currency per price weight unit, for example "Production cost
				// (EUR/kg)".
				var columnCaption = $"{BestmixToken.Field_ProductionCost.TokenTranslatedValue} ({currency}/{priceUnit})";
				processingGridContext.AddFieldNumeric(NorrorelTranslateToken.FromText(columnCaption), x => x.ProductionCost, true, 2);
			}

			if (_sharedState.Configuration.Settings.DoChangeMargin)
			{
				var columnCaption = $"{BestmixToken.Field_Margin.TokenTranslatedValue} ({currency}/{priceUnit})";
				processingGridContext.AddFieldNumeric(NorrorelTranslateToken.FromText(columnCaption), x => x.Margin, true, 2);
			}

			if (_sharedState.Configuration.Settings.DoChangeAddedCost)
			{
				var columnCaption = $"{BestmixToken.Field_AddedCost.TokenTranslatedValue} ({currency}/{priceUnit})";
				processingGridContext.AddFieldNumeric(NorrorelTranslateToken.FromText(columnCaption), x => x.AddedCost, true, 2);
			}
		}

		if (_sharedState.Configuration.Settings.DoChangeBlockedRecipe)
		{
			processingGridContext.AddFieldCheckBox(BestmixToken.Field_BlockedRecipe, x => x.BlockedRecipe, true);
		}

		// Each flag is true when the user holds either the single-level or the multilevel
		// permission; the flags limit the composition states offered below.
		var canChangeToOptimizable = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe)
									 || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe);
		var canChangeToManual = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe)
								|| Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe);
		var canChangeToFixed = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe)
							   || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe);

		if (_sharedState.Configuration.Settings.DoChangeRecipeComposition)
		{
			processingGridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_RecipeComposition, x => x.CompositionState, BestmixFormulaCompositionState.GetAllMainWithPermissions(canChangeToOptimizable, canChangeToManual, canChangeToFixed), null, null, true, null, true);
		}

		if (_sharedState.Configuration.Settings.DoChangeWhenUsedAsSubRecipe)
		{
			processingGridContext.AddFieldEnumLookup(BestmixToken.Field_WhenUsedAsSubRecipe, x => x.CompositionStateInc, BestmixFormulaCompositionState.GetAllIncWithPermissions(canChangeToOptimizable, canChangeToManual, canChangeToFixed), null, null, true, null, true);
		}

		if (_sharedState.Configuration.Settings.DoChangeTypeWhenUsedInMultiblend)
		{
			// This column can be cleared, and its column replace uses WhenUsedInMultiblendReplace
			// instead of the default.
			var multiblendField = processingGridContext.AddFieldEnumLookup(BestmixToken.Field_TypeWhenUsedInMultiblend, x => x.WhenUsedInMultiblend, BestmixMultiblendOptimizationType.GetAll(), null, null, true, null, true);
			multiblendField.ShowClearButton = true;
			multiblendField.WithColumnReplaceValues(WhenUsedInMultiblendReplace);
		}

		// The lambda reads ProcessingRows each time it runs, so replacing the list later needs no
		// new context.
		processingGridContext.DynamicItems = () => ProcessingRows;
		processingGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_BatchProcessingDetail_ProcessingGrid);
		// The context is assigned only when complete, so bindings see one change and never a
		// half-built grid.
		ProcessingGridContext = processingGridContext;
	}

	/// <summary>
	/// Stores the status id and refreshes update rights for this row alone.
	/// </summary>
	private Task StatusChanged(BatchProcessingRecipeDetailRow row, ListStatus status)
	{
		row.StatusId = status.Id;
		_batchProcessingRecipeDetailHelper.RefreshUpdateRights(new List<BatchProcessingRecipeDetailRow> { row });
		return Task.CompletedTask;
	}

	/// <summary>
	/// Toggles so that exactly one row per formula master is the default. Checking a row clears the
	/// other default row with the same FormulaMasterGuid; unchecking a row sets it back to true.
	/// </summary>
	private Task OnDefaultVersionChanged(RowCellValue rowCellValue)
	{
		if (rowCellValue.CurrentRow is BatchProcessingRecipeDetailRow detailProcessingRow)
		{
			if (detailProcessingRow.DefaultVersion)
			{
				var formulaMasterGuid = detailProcessingRow.FormulaMasterGuid;
				// Single throws if no other row of the same master is the default, or if more than
				// one is.
				var detailRow = ProcessingRows.Single(x => x.FormulaMasterGuid == formulaMasterGuid && x.DefaultVersion == true && x.RecipeId != detailProcessingRow.RecipeId);
				detailRow.DefaultVersion = false;
			}
			else
			{
				// A default version can't be cleared directly; it moves only by checking another
				// version.
				detailProcessingRow.DefaultVersion = true;
			}
		}

		return Task.CompletedTask;
	}

	private Task ReferenceNutrientChanged(BatchProcessingRecipeDetailRow row, ListNutrient nutrient)
	{
		row.ReferenceNutrientId = nutrient.Id;
		return Task.CompletedTask;
	}

	private Task SiteChanged(BatchProcessingRecipeDetailRow row, ListSite site)
	{
		// The row overload sets only this row's site; the helper also gets all rows so it can
		// update related ones.
		row.SiteId = site.Id;

		_batchProcessingRecipeDetailHelper.SiteChanged([row], ProcessingRows);

		return Task.CompletedTask;
	}

	/// <summary>
	/// Called when grid cells are edited directly, with one entry per edited cell.
	/// </summary>
	private Task SiteChanged(List<RowCellValue> cellValues)
	{
		var processingRows = new List<BatchProcessingRecipeDetailRow>();
		// With recipe versions on and a single edited cell, the new site goes to every row sharing
		// that row's FormulaMasterGuid. Example: three versions of one master, one cell set to
		// site 7, all three get SiteId 7. Otherwise each cell updates only its own row.
		if (_applicationSettings.UseRecipeVersions && cellValues.Count == 1)
		{
			var cellValue = cellValues.SingleOrDefault();
			var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
			var siteId = ((ListSite)cellValue.CellValue).Id;

			// Rows without a FormulaMasterGuid never match, so unversioned rows are not grouped.
			processingRows = ProcessingRows.Where(x => x.FormulaMasterGuid.HasValue && x.FormulaMasterGuid == processingRow.FormulaMasterGuid).ToList();

			processingRows.ForEach(r => r.SiteId = siteId);
		}
		else
		{
			foreach (var cellValue in cellValues)
			{
				var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
				processingRow.SiteId = ((ListSite)cellValue.CellValue).Id;
				processingRows.Add(processingRow);
			}
		}

		// The changed rows and the full row list go to the helper together, as in the row
		// overload.
		_batchProcessingRecipeDetailHelper.SiteChanged(processingRows, ProcessingRows);

		return Task.CompletedTask;
	}

	private Task AnimalTypeChanged(BatchProcessingRecipeDetailRow row, ListAnimalType animalType)
	{
		row.AnimalTypeId = animalType.Id;
		// Update rights can depend on the animal type, so they are recomputed right after the id
		// changes.
		_batchProcessingRecipeDetailHelper.RefreshUpdateRights(new List<BatchProcessingRecipeDetailRow> { row });
		return Task.CompletedTask;
	}

	/// <summary>
	/// Follows the same grouping rule as the list overload of SiteChanged, but sets AnimalTypeId
	/// and refreshes update rights.
	/// </summary>
	private Task AnimalTypeChanged(List<RowCellValue> cellValues)
	{
		var processingRows = new List<BatchProcessingRecipeDetailRow>();
		if (_applicationSettings.UseRecipeVersions && cellValues.Count == 1)
		{
			var cellValue = cellValues.SingleOrDefault();
			var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
			var animalTypeId = ((ListAnimalType)cellValue.CellValue).Id;

			processingRows = ProcessingRows.Where(x => x.FormulaMasterGuid.HasValue && x.FormulaMasterGuid == processingRow.FormulaMasterGuid).ToList();

			processingRows.ForEach(r => r.AnimalTypeId = animalTypeId);
		}
		else
		{
			foreach (var cellValue in cellValues)
			{
				var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
				processingRow.AnimalTypeId = ((ListAnimalType)cellValue.CellValue).Id;
				processingRows.Add(processingRow);
			}
		}

		_batchProcessingRecipeDetailHelper.RefreshUpdateRights(processingRows);
		return Task.CompletedTask;
	}

	private Task RecipeTemplateChanged(BatchProcessingRecipeDetailRow row, ListRecipeTemplate recipeTemplate)
	{
		var processingRows = new List<BatchProcessingRecipeDetailRow>();

		// With recipe versions on, every row of the same formula master is updated; otherwise only
		// the edited row is.
		if (_applicationSettings.UseRecipeVersions)
		{
			processingRows = ProcessingRows.Where(x => x.FormulaMasterGuid.HasValue && x.FormulaMasterGuid == row.FormulaMasterGuid).ToList();
		}
		else
		{
			processingRows.Add(row);
		}

		// Each selected row takes the edited row's TemplateId, and update rights are refreshed for
		// all of them.
		processingRows.ForEach(r => r.TemplateId = row.TemplateId);
		_batchProcessingRecipeDetailHelper.RefreshUpdateRights(processingRows);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Follows the same grouping rule as the other list handlers and sets TemplateId from the
	/// picked template.
	/// </summary>
	private Task RecipeTemplateChanged(List<RowCellValue> cellValues)
	{
		var processingRows = new List<BatchProcessingRecipeDetailRow>();
		if (_applicationSettings.UseRecipeVersions && cellValues.Count == 1)
		{
			var cellValue = cellValues.SingleOrDefault();
			var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
			var templateId = ((ListRecipeTemplate)cellValue.CellValue).Id;

			processingRows = ProcessingRows.Where(x => x.FormulaMasterGuid.HasValue && x.FormulaMasterGuid == processingRow.FormulaMasterGuid).ToList();

			processingRows.ForEach(r => r.TemplateId = templateId);
		}
		else
		{
			foreach (var cellValue in cellValues)
			{
				var processingRow = (BatchProcessingRecipeDetailRow)cellValue.CurrentRow;
				processingRow.TemplateId = ((ListRecipeTemplate)cellValue.CellValue).Id;
				processingRows.Add(processingRow);
			}
		}

		// A template picked here clears the WrongTemplate mark before update rights are refreshed.
		processingRows.ForEach(r => r.WrongTemplate = false);

		_batchProcessingRecipeDetailHelper.RefreshUpdateRights(processingRows);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Only the id is stored; the lookup filter limits which price lists can be picked.
	/// </summary>
	private Task PriceListChanged(BatchProcessingRecipeDetailRow row, ListIngredientPricelist priceList)
	{
		row.PriceListId = priceList.Id;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Runs the replace dialog for the multiblend column over the given rows; a null or empty list
	/// does nothing.
	/// </summary>
	private async Task WhenUsedInMultiblendReplace(IList rows)
	{
		if (rows != null && rows.Count > 0)
		{
			var replaceOptions = BestmixMultiblendOptimizationType.GetAll();
			var replaceDialogViewModel = new ReplaceFieldListDialogViewModel(BestmixToken.Field_TypeWhenUsedInMultiblend,
				inputFields =>
				{
					var newTypeWhenUsedInMultiblend = inputFields.NewValue as BestmixMultiblendOptimizationType;

					// Rows that already hold the new value are skipped; comparing by Name lets
					// null (cleared) count as a value.
					var rowsToUpdate = rows.Cast<BatchProcessingRecipeDetailRow>().Where(r => r.TypeWhenUsedInMultiblendName != newTypeWhenUsedInMultiblend?.Name);
					// In replace-value mode only rows holding the old value change. Example: old
					// A, new B, rows A, C, B: only the first row becomes B. Other options change
					// every row not already B.
					if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
					{
						var oldTypeWhenUsedInMultiblend = inputFields.OldValue as BestmixMultiblendOptimizationType;

						rowsToUpdate = rowsToUpdate.Where(r => r.TypeWhenUsedInMultiblendName == oldTypeWhenUsedInMultiblend?.Name);
					}

					foreach (var row in rowsToUpdate)
					{
						row.TypeWhenUsedInMultiblendName = newTypeWhenUsedInMultiblend?.Name;
					}

					return Task.CompletedTask;
				}
				, replaceOptions, Norrorel.Framework.Enums.LookupType.DomainObject, allowNull: true);

			// The callback runs inside the dialog, so rows change only when the user confirms
			// there.
			await DialogProvider.ShowDialog(replaceDialogViewModel);
		}
	}

	#region IWizardFinisher

	/// <summary>
	/// Returns false only when the reason dialog was shown and the user cancelled it; otherwise the
	/// wizard may finish and Save runs.
	/// </summary>
	public async Task<bool> OnFinish()
	{
		// The reason is asked only when both audit-trail settings are on.
		var showReasonForChangePopup = _applicationSettings.RecipeAuditTrailGeneralInformation && _applicationSettings.RecipeAuditTrailAskReasonForChange;
		// Only these five settings count as recipe field changes for the reason prompt; other
		// changes such as status or batch weight do not trigger it.
		var recipeFieldChanged = this._sharedState.Configuration.Settings.DoChangeSite
								 || this._sharedState.Configuration.Settings.DoChangeTemplate
								 || this._sharedState.Configuration.Settings.DoChangeAnimalType
								 || this._sharedState.Configuration.Settings.DoChangeEvaporationMethod
								 || this._sharedState.Configuration.Settings.DoChangeIngredientPriceList;


		if (showReasonForChangePopup && recipeFieldChanged)
		{
			// The dialog edits the ReasonForChange object that Save later sends with the rows.
			var reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);
			var proceed = await DialogProvider.ShowDialog(reasonForChangeViewModel, this);
			if (proceed == false)
			{
				return false;
			}
		}

		return true;
	}

	public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
	public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
	/// <summary>
	/// False keeps the user on the normal path through the pages before finishing.
	/// </summary>
	public bool FinishFast => false;

	#endregion

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

	public bool CanSave => true;

	/// <summary>
	/// The wait cursor and busy indicator are released by the using blocks after the helper
	/// returns, even if it throws; the helper's bool is returned as is.
	/// </summary>
	public async Task<bool> Save()
	{
		using (WaitCursor.CreateWaitCursor())
		using (new BusyIndicator(this))
		{
			return await _batchProcessingRecipeDetailHelper.SaveChanges(ProcessingRows, ReasonForChange);
		}
	}
}
