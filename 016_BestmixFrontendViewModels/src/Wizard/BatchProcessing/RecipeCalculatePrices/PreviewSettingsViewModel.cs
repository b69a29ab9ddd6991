/*
 * Lets the user choose the preview settings for a batch recipe price calculation: a required
 * report language, an optional spreadsheet definition, and a list of recipe pricelists kept in the
 * shared configuration's ObjectCollection2. On activation it takes the configuration from the
 * shared state, hooks its field errors and the validator, syncs pricelists from the chosen
 * calculation equation, and drops the pricelists and spreadsheet definition the user cannot read.
 * Every edit goes through a server function on the configuration and first marks this page and the
 * shared state as having pending changes. The general form is built at initialization, while the
 * pricelist grid and its add button are created the first time the pricelist tab is selected. The
 * page passes evaluation only with a report language and at least one pricelist.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices;

public class PreviewSettingsViewModel : WizardPageViewModelBase, IHasSelection
{
	private INorrorelFormContext _generalPreviewSettingsFormContext;
	private INorrorelGridContext _pricelistPreviewSettingsGridContext;
	private NorrorelMenuItemCollection _pricelistPlusButton;
	private int _selectedTabIndex;
	private Configuration _configuration;
	private IValidator _validator;
	/// <summary>
	/// Shared by the wizard's pages; this page reads the current Configuration and
	/// HasPendingChanges from it and writes HasPendingChanges back.
	/// </summary>
	private readonly ISharedConfiguration _sharedState;
	private const int TabIndexGeneral = 0;
	private const int TabIndexPricelist = 1;
	/// <summary>
	/// Equation id seen on the previous activation; null means none has been seen for the current
	/// configuration, which is why it is reset whenever the configuration object changes.
	/// </summary>
	private int? oldEquationId;

	public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_PreviewSettings;

	public INorrorelFormContext GeneralPreviewSettingsFormContext
	{
		get
		{
			return _generalPreviewSettingsFormContext;
		}
		private set
		{
			if (!object.Equals(_generalPreviewSettingsFormContext, value))
			{
				_generalPreviewSettingsFormContext = value;
				OnPropertyChanged("GeneralPreviewSettingsFormContext");
			}
		}
	}

	public INorrorelGridContext PricelistPreviewSettingsGridContext
	{
		get
		{
			return _pricelistPreviewSettingsGridContext;
		}
		private set
		{
			if (!object.Equals(_pricelistPreviewSettingsGridContext, value))
			{
				_pricelistPreviewSettingsGridContext = value;
				OnPropertyChanged("PricelistPreviewSettingsGridContext");
			}
		}
	}

	public NorrorelMenuItemCollection PricelistPlusButton
	{
		get
		{
			return _pricelistPlusButton;
		}
		private set
		{
			if (!object.Equals(_pricelistPlusButton, value))
			{
				_pricelistPlusButton = value;
				OnPropertyChanged("PricelistPlusButton");
			}
		}
	}

	public int SelectedTabIndex
	{
		get
		{
			return _selectedTabIndex;
		}
		set
		{
			if (_selectedTabIndex != value)
			{
				_selectedTabIndex = value;
				OnPropertyChanged("SelectedTabIndex");
			}
		}
	}

	public ConfigurationObjectIndex ObjectIndex => ConfigurationObjectIndex.Index2;

	public Configuration Configuration
	{
		get
		{
			return _configuration;
		}
		private set
		{
			if (!object.Equals(_configuration, value))
			{
				_configuration = value;
				OnPropertyChanged("Configuration");
			}
		}
	}

	/// <summary>
	/// Only the header is set here; _validator and the general form are created in OnInitialized,
	/// so _validator stays null until then.
	/// </summary>
	public PreviewSettingsViewModel(ISharedConfiguration sharedState)
	{
		_sharedState = sharedState;
		base.Header = BestmixToken.UILabel_SetTheCalculationSettings;
	}

	/// <summary>
	/// Creates the add button and the grid once, the first time tab 1 is shown; later selections
	/// reuse them because the grid context is no longer null.
	/// </summary>
	public void OnSelectedTabIndexChanged()
	{
		if (PricelistPreviewSettingsGridContext == null && SelectedTabIndex == 1)
		{
			PricelistPlusButton = new NorrorelMenuItemCollection { CreatePlusButton() };
			PricelistPreviewSettingsGridContext = CreatePricelistGridContext();
		}
	}

	public override async Task OnActivated()
	{
		// Detaches the handler from the previous configuration before switching, so errors on the
		// old object no longer rebuild this page's Errors.
		if (Configuration != _sharedState.Configuration)
		{
			if (Configuration != null)
			{
				Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
			}
			Configuration = _sharedState.Configuration;
			Configuration.FieldErrors.CollectionChanged += FieldErrorsChanged;
			_validator.Subscribe((object)Configuration, SubscriptionMode.Immediate);
			// Makes SelectRecipePricelistsFromEquationsUsedEntities treat the new configuration as
			// if no equation had been seen yet.
			oldEquationId = null;
		}
		if (_sharedState.HasPendingChanges)
		{
			await SelectRecipePricelistsFromEquationsUsedEntities();
		}
		if (Configuration != null)
		{
			// Runs after the equation sync, so pricelists just added from the equation are also
			// checked for read permission.
			await RemoveFromConfigurationItemsWithoutSufficientRights();
		}
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// CreateValidator must finish first, because it assigns the _validator that OnActivated,
		// OnLeave and Cleanup use.
		await CreateValidator();
		await BuildGeneralSubtabFormContext();
	}

	public override Task<bool> EvaluatePage()
	{
		// Errors is rebuilt from scratch, so the page is valid only when neither the language
		// check nor the pricelist check adds a token.
		base.Errors.Clear();
		base.Errors.AddRange(GetPreviewSettingsStepValidationErrors());
		return Task.FromResult(!base.Errors.Any());
	}

	public override async Task<bool> OnLeave(WizardPageDirection direction)
	{
		if (direction == WizardPageDirection.Forward)
		{
			// Runs the full validator when moving forward, but the method returns true in every
			// case, so it never blocks navigation.
			await _validator.Validate((object)Configuration);
		}
		return true;
	}

	public override Task Cleanup()
	{
		if (Configuration != null)
		{
			Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
		}
		((IDisposable)_validator)?.Dispose();
		return base.Cleanup();
	}

	private async Task CreateValidator()
	{
		IList<ListParameter> parameters = await base.ApiClient.GetListObjects<ListParameter>((IApiFilter)null, false);
		// The validator gets every list parameter, and the rule for
		// RecipePriceCalculationEquationId is removed so that field is not checked on this page.
		_validator = new ConfigurationValidator((ICanExecuteApiFunction)(object)this, parameters, false).RemoveRules("RecipePriceCalculationEquationId");
	}

	private async Task SelectRecipePricelistsFromEquationsUsedEntities()
	{
		// Requires the equation id to be set; .Value throws when it is null.
		int newEquationId = Configuration.Settings.RecipePriceCalculationEquationId.Value;
		// A new configuration syncs on its first activation and whenever the equation changes. A
		// saved one syncs only after an earlier equation was seen, so its stored pricelists
		// survive the first visit. Example: saved, old null, new 5: no sync, old becomes 5; later
		// new 7: sync with [5, 7], removing equation 5's pricelists and adding equation 7's.
		if ((Configuration.IsNew && (!oldEquationId.HasValue || oldEquationId != newEquationId)) || (Configuration.IsNotNew && oldEquationId.HasValue && oldEquationId != newEquationId))
		{
			FunctionResponse functionResponse = await (this as ViewModelBase).ExecuteFunction(ApiFunction.GetUsedEntitiesIdsFromEquation, (IDomainObject)new Equation(), new FunctionArgument().WithIntList((IEnumerable<int?>)new List<int?> { oldEquationId, newEquationId }).WithString(((NorrorelEnum)BestmixDomainType.RecipePricelist).Name), (IProgressNotificationHandler)null);
			// The server answers with a JSON map from equation id to the set of RecipePricelist
			// ids that equation uses.
			Dictionary<int, HashSet<int>> recipePricelistIdsByEquation = functionResponse.Result.Json.FromJson<Dictionary<int, HashSet<int>>>((JsonSerializerSettings)null);
			// GetValueOrDefault turns a null old id into key 0.
			if (recipePricelistIdsByEquation.TryGetValue(oldEquationId.GetValueOrDefault(), out var recipePricelistIdsFromOldEquation) && recipePricelistIdsFromOldEquation.Any())
			{
				await RemoveRecipePricelistsFromConfiguration(recipePricelistIdsFromOldEquation);
			}
			if (recipePricelistIdsByEquation.TryGetValue(newEquationId, out var recipePricelistIdsFromNewEquation) && recipePricelistIdsFromNewEquation.Any())
			{
				await (this as ViewModelBase).ExecuteFunction(ApiFunction.AddIdsToObjectCollection2, (IDomainObject)Configuration, new FunctionArgument().WithIntList((IEnumerable<int>)recipePricelistIdsFromNewEquation), (IProgressNotificationHandler)null);
			}
			// Recomputed here, so the flag can end up false when the new equation adds nothing and
			// the collection is empty, even after a removal above set it to true.
			_sharedState.HasPendingChanges = (recipePricelistIdsFromNewEquation != null && recipePricelistIdsFromNewEquation.Any()) || Configuration.Selections.ObjectCollection2.EntityIds.Any();
		}
		// Updated on every call, including calls where no sync took place.
		oldEquationId = newEquationId;
	}

	private NorrorelMenuItem CreatePlusButton()
	{
		// The flyout's list comes from GetRecipePricelists, and the ids of the chosen entities go
		// to OnAddedRecipePricelistsSelected.
		ISelectModelsFromSearchableFlyoutViewModel selectModelsFromSearchableFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipePricelist>(GetRecipePricelists, null, null, false, false, null, true, null);
		selectModelsFromSearchableFlyoutViewModel.ActOnAsyncNotification = true;
		selectModelsFromSearchableFlyoutViewModel.EntitiesSelected += async delegate(object _, EntitiesSelectedEventArgs args)
		{
			await OnAddedRecipePricelistsSelected(args.Entities.Select((IListObject x) => ((IHasId)x).Id).ToList());
		};
		// The button label is the Add text with the recipe pricelist type name, lowercased for the
		// UI language.
		return NorrorelPlusButtonBuilder.Create(BestmixToken.UILabel_Add.WithParams(new object[1] { BestmixDomainType.RecipePricelist.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization() }), new ISelectModelsFromSearchableFlyoutViewModel[1] { selectModelsFromSearchableFlyoutViewModel });
	}

	private async Task OnAddedRecipePricelistsSelected(List<int> pricelistsIds)
	{
		// The flag is set before the server call, so it stays set even if the call fails.
		SetPendingChangesFlag();
		await (this as ViewModelBase).ExecuteFunction(ApiFunction.AddIdsToObjectCollection2, (IDomainObject)Configuration, new FunctionArgument().WithIntList((IEnumerable<int>)pricelistsIds), (IProgressNotificationHandler)null);
	}

	private async Task<IEnumerable<ListRecipePricelist>> GetRecipePricelists()
	{
		// Offers only the pricelists the user has read permission for.
		return await base.ApiClient.GetListObjects<ListRecipePricelist>(ApiFilter.ForField("HasReadPermission", true), false);
	}

	private INorrorelGridContext CreatePricelistGridContext()
	{
		// The grid binds through an expression to ObjectCollection2.ListObjects, so it reads the
		// collection through the current Configuration property.
		INorrorelGridContext norrorelGridContext = CommonGridContexts.CreateGridContextForEntityIdBlobCollection((Expression<Func<IEnumerable>>)(() => Configuration.Selections.ObjectCollection2.ListObjects), Configuration.Selections.ObjectCollection2.DomainType.ListObjectType);
		norrorelGridContext.ContextMenuItems = new NorrorelMenuItemCollection();
		// The Remove entry, also bound to the Delete key, is always enabled; it acts on whatever
		// rows the grid has selected when it runs.
		norrorelGridContext.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_RemoveRecipePricelist, NorrorelImage.Delete, base.CommandBuilder.CreateAsync(async () =>
		{
			await RemoveRecipePricelistsFromGrid(PricelistPreviewSettingsGridContext?.SelectedItems);
		}, null, Key.Delete, ModifierKeys.None, true), (Expression<Func<bool>>)(() => true), false));
		return norrorelGridContext;
	}

	private async Task RemoveRecipePricelistsFromGrid(IList selectedItems)
	{
		// Returns without changes when nothing is selected or the user does not answer Yes to the
		// confirmation box.
		if (selectedItems.Count <= 0 || !base.DialogProvider.ShowMessageBox((INorrorelViewModel)this, BestmixToken.MsgBox_RemoveRecipePricelistsInBatchProcessing, BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes).Value)
		{
			return;
		}
		IEnumerable<int> entityIdsToRemove = from x in selectedItems.Cast<IHasId>()
			select x.Id;
		await RemoveRecipePricelistsFromConfiguration(entityIdsToRemove);
	}

	private async Task RemoveFromConfigurationItemsWithoutSufficientRights()
	{
		await RemoveFromConfigurationRecipePricelistsWithoutUpdateRights();
		await RemoveFromConfigurationSpreadsheetDefinitionWithoutReadRights();
	}

	private async Task RemoveFromConfigurationSpreadsheetDefinitionWithoutReadRights()
	{
		// Clears the spreadsheet definition only when one is set and the user cannot read it;
		// passing null sends no id to the server.
		if (Configuration.Settings.RecipePriceCalculationSpreadsheetDefinitionId.HasValue && !Configuration.Settings.RecipePriceCalculationSpreadsheetDefinition.HasReadPermission)
		{
			await SetConfigurationSettingsForeignKey(null, "RecipePriceCalculationSpreadsheetDefinitionId");
		}
	}

	private async Task RemoveFromConfigurationRecipePricelistsWithoutUpdateRights()
	{
		// Collects the ids of the pricelists in the collection that the user cannot read.
		IEnumerable<int> entityIdsToRemove = from x in Configuration.Selections.ObjectCollection2.ListObjects
			where !((ISecurityItem)x).HasReadPermission
			select ((IHasId)x).Id;
		await RemoveRecipePricelistsFromConfiguration(entityIdsToRemove);
	}

	private async Task RemoveRecipePricelistsFromConfiguration(IEnumerable<int> entityIdsToRemove)
	{
		// An empty set makes no server call and leaves the pending-changes flags untouched.
		if (entityIdsToRemove.Any())
		{
			SetPendingChangesFlag();
			await (this as ViewModelBase).ExecuteFunction(ApiFunction.RemoveIdsFromObjectCollection2, (IDomainObject)Configuration, new FunctionArgument().WithIntList(entityIdsToRemove), (IProgressNotificationHandler)null);
		}
	}

	private void FieldErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Only removals rebuild Errors, so fixing a field clears stale messages, while newly added
		// field errors do not trigger a rebuild here.
		if (e.Action == NotifyCollectionChangedAction.Remove)
		{
			base.Errors.Clear();
			base.Errors.AddRange(GetPreviewSettingsStepValidationErrors());
		}
	}

	private IEnumerable<NorrorelTranslateToken> GetPreviewSettingsStepValidationErrors()
	{
		List<NorrorelTranslateToken> list = new List<NorrorelTranslateToken>();
		// Reads the shared state's configuration, which after activation is the same object as
		// Configuration.
		if (!_sharedState.Configuration.Settings.ReportLanguageId.HasValue)
		{
			list.Add(BestmixToken.UILabel_NeedToReportLanguage);
		}
		if (!_sharedState.Configuration.Selections.ObjectCollection2.EntityIds.Any())
		{
			list.Add(BestmixToken.UILabel_NeedToSelectRecipePricelist);
		}
		return list;
	}

	private async Task BuildGeneralSubtabFormContext()
	{
		NorrorelFormContext<Configuration> ctx = new NorrorelFormContext<Configuration>((IHasValidity)null);
		IList<ListDataLanguage> reportLanguages = await base.ApiClient.GetListObjects<ListDataLanguage>((IApiFilter)null, false);
		// The language lookup lists only languages the user can read.
		NorrorelFilter<ListDataLanguage> reportLanguagesFilter = new NorrorelFilter<ListDataLanguage>((Expression<Func<ListDataLanguage, object>>)((ListDataLanguage x) => x.HasReadPermission), NorrorelFilterOperator.EqualTo, true);
		IList<ListSpreadsheetDefinition> spreadsheetDefinitions = await base.ApiClient.GetListObjects<ListSpreadsheetDefinition>((IApiFilter)null, false);
		// Spreadsheet definitions must have the recipe price calculation subtype and be readable
		// by the user.
		NorrorelFilter<ListSpreadsheetDefinition> spreadsheetDefinitionsFilter = new NorrorelFilter<ListSpreadsheetDefinition>((Expression<Func<ListSpreadsheetDefinition, object>>)((ListSpreadsheetDefinition x) => x.DomainSubTypeName), NorrorelFilterOperator.EqualTo, BestmixSpreadsheetDefinitionType.SpreadsheetRecipePriceCalculation);
		spreadsheetDefinitionsFilter.AddFilterField(NorrorelBooleanOperator.AND, "HasReadPermission", NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.None);
		// Report language is required and shows a failure indicator; picking a value writes
		// ReportLanguageId through the server instead of setting the property directly.
		ctx.AddFieldForeignKeyLookup<Configuration, ListDataLanguage>((IHasEntity)null, (INorrorelViewModel)this, BestmixToken.Field_ReportLanguage, (Configuration x) => x.Settings.ReportLanguage, reportLanguages, reportLanguagesFilter, null, async delegate(ListDataLanguage x)
		{
			await SetConfigurationSettingsForeignKey(x, "ReportLanguageId");
		}, false, false, null, false, false, null, false).WithIsRequired(isRequired: true).WithShowFailureIndicator(show: true);
		ctx.AddFieldForeignKeyLookup<Configuration, ListSpreadsheetDefinition>((IHasEntity)null, (INorrorelViewModel)this, BestmixToken.Field_SpreadsheetDefinition, (Configuration x) => x.Settings.RecipePriceCalculationSpreadsheetDefinition, spreadsheetDefinitions, spreadsheetDefinitionsFilter, null, async delegate(ListSpreadsheetDefinition x)
		{
			await SetConfigurationSettingsForeignKey(x, "RecipePriceCalculationSpreadsheetDefinitionId");
		}, false, false, null, false, false, null, false);
		// The form reads its entity through this expression, so it follows the current
		// Configuration.
		ctx.DynamicEntity = (Expression<Func<Configuration>>)(() => Configuration);
		GeneralPreviewSettingsFormContext = ctx;
	}

	private Task SetConfigurationSettingsForeignKey(ListObject listObject, string fieldName)
	{
		SetPendingChangesFlag();
		// Sends the chosen item's id, or null when listObject is null, together with the name of
		// the settings field to write.
		return (this as ViewModelBase).ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, (IDomainObject)Configuration, new FunctionArgument().WithInt(listObject?.Id).WithString(fieldName), (IProgressNotificationHandler)null);
	}

	private void SetPendingChangesFlag()
	{
		// Sets both flags to true; in this page, only the equation sync can set the shared flag
		// back to false.
		_sharedState.HasPendingChanges = (base.HasPendingChanges = true);
	}
}
