/*
 * Drives a dialog that creates a new multiblend recipe through the API client and lets the user
 * fill it in and save it. CreateNew must run first: it sends the subtype, folder, template and
 * customer as chained API arguments, loads the project template, applies a default batch weight,
 * builds the intermediate view model, loads window, grid and layout settings keyed per template,
 * and only then fills the buttons. Save validates through the intermediate view model, initializes
 * the entity and saves it. Once validation passes, a flag stops CanClose from closing the entity
 * on the server, and SaveAndClose closes the dialog only after a successful save.
 */
#region Using Directives
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;  
using System.Threading.Tasks;  
#endregion

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public class RecipeMultiblendCreateDialogViewModel : ViewModelBase, IEntityCreateDialogViewModel<RecipeMultiblend>, IHasEntity, ICanSaveAndClose
{
	#region Private References
	/// <summary>
	/// Created from ClientContext in the constructor; CreateNew reads its CustomerId to build the
	/// customer argument.
	/// </summary>
	private readonly WorkingDataSet _wds;
	/// <summary>
	/// Stays false until Save gets past validation; CanClose reads it to decide whether to close
	/// the entity through the API.
	/// </summary>
	private bool _keepEntityOpenAfterclose;
	#endregion

	#region Public Properties
	//--------------------------------------------------------------------------------------
	//  TabProperties - Title and Image
	//--------------------------------------------------------------------------------------
	public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
	public override NorrorelImage Image => BestmixImage.RecipeMultiblend;
	//--------------------------------------------------------------------------------------
	//  Buttons
	//--------------------------------------------------------------------------------------
	private NorrorelMenuItemCollection _buttons;
	/// <summary>
	/// Like the other setters here, an equal value raises no change notification.
	/// </summary>
	public NorrorelMenuItemCollection Buttons
	{
		get => _buttons;
		set
		{
			if (Equals(_buttons, value))
			{
				return;
			}

			_buttons = value;
			OnPropertyChanged(nameof(Buttons));
		}
	}
	public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);
	//--------------------------------------------------------------------------------------
	//  Values
	//--------------------------------------------------------------------------------------
	private RecipeMultiblendIntermediateViewModel _recipeMultiblendIntermediate;
	public RecipeMultiblendIntermediateViewModel RecipeMultiblendIntermediate
	{
		get => _recipeMultiblendIntermediate;
		private set
		{
			if (Equals(_recipeMultiblendIntermediate, value))
			{
				return;
			}

			_recipeMultiblendIntermediate = value;
			OnPropertyChanged(nameof(RecipeMultiblendIntermediate));
		}
	}
	private RecipeMultiblend _entity;
	/// <summary>
	/// HasValidationErrors, ValidationErrors and TemplateTypedId are all derived from the entity,
	/// so the setter also announces them to bindings.
	/// </summary>
	public RecipeMultiblend Entity
	{
		get => _entity;
		set
		{
			if (Equals(_entity, value))
			{
				return;
			}

			_entity = value;
			OnPropertyChanged(nameof(Entity));
			OnPropertyChanged(nameof(HasValidationErrors));
			OnPropertyChanged(nameof(ValidationErrors));
			OnPropertyChanged(nameof(TemplateTypedId));
			OnPropertyChanged(nameof(Entity));
		}
	}
	/// <summary>
	/// Lets callers that only know IHasEntity reach the same entity as an IDomainObject.
	/// </summary>
	IDomainObject IHasEntity.Entity => Entity;
	private bool _isNewlyCreatedEntity;
	public bool IsNewlyCreatedEntity
	{
		get => _isNewlyCreatedEntity;
		set
		{
			if (_isNewlyCreatedEntity == value)
			{
				return;
			}

			_isNewlyCreatedEntity = value;
			OnPropertyChanged(nameof(IsNewlyCreatedEntity));
		}
	}
	/// <summary>
	/// Refreshes every binding, so the derived validation properties are read again from the
	/// entity.
	/// </summary>
	public override void NotifyValidation()
	{
		Refresh();
	}
	/// <summary>
	/// A null entity counts as invalid, because null compared with true is not true.
	/// </summary>
	public override bool HasValidationErrors => Entity?.IsValid != true;
	public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;
	//--------------------------------------------------------------------------------------
	//  User Settings
	//--------------------------------------------------------------------------------------
	private WindowUserSetting _windowUserSetting;
	public WindowUserSetting WindowUserSetting
	{
		get => _windowUserSetting;
		set
		{
			if (Equals(_windowUserSetting, value))
			{
				return;
			}

			_windowUserSetting = value;
			OnPropertyChanged(nameof(WindowUserSetting));
		}
	}
	private IControlUserSetting _createNewGridUserSettings;
	public IControlUserSetting CreateNewGridUserSettings
	{
		get => _createNewGridUserSettings;
		set
		{
			if (Equals(_createNewGridUserSettings, value))
			{
				return;
			}

			_createNewGridUserSettings = value;
			OnPropertyChanged(nameof(CreateNewGridUserSettings));
		}
	}
	private IControlUserSetting _layoutUserSetting;
	public IControlUserSetting LayoutUserSetting
	{
		get => _layoutUserSetting;
		set
		{
			if (Equals(_layoutUserSetting, value))
			{
				return;
			}

			_layoutUserSetting = value;
			OnPropertyChanged(nameof(LayoutUserSetting));
		}
	}
	#endregion

	#region Protected Properties
	protected NorrorelDomainType DomainType => BestmixDomainType.RecipeMultiblend;

	/// <summary>
	/// This is null until an entity is set, so template keys can only be built after CreateNew has
	/// assigned Entity.
	/// </summary>
	protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();
	protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;
	#endregion

	#region Constructors
	/// <summary>
	/// Buttons start empty and are filled only at the end of CreateNew.
	/// </summary>
	public RecipeMultiblendCreateDialogViewModel()
	{
		_wds = new WorkingDataSet(ClientContext);
		Buttons = [];
		IsNewlyCreatedEntity = true;
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// The key name joins the setting name, template id and domain type name with underscores. For
	/// example, setting name "A" with template id 12 and type name "T" gives "A_12_T", so each
	/// template gets its own settings.
	/// </summary>
	private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
	{
		return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
	}
	/// <summary>
	/// Both buttons use a condition that always returns true, so they are never disabled.
	/// </summary>
	private NorrorelMenuItemCollection CreateButtons()
	{
		var buttons = new NorrorelMenuItemCollection();

		buttons.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
		buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));
		return buttons;
	}
	#endregion

	#region Public Functions
	public async Task CreateNew(NorrorelDomainSubType type, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
	{
		// A folder id of -1 is sent as null, so the new entity gets no folder key.
		if (folderId == -1)
		{
			folderId = null;
		}

		var argType = new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(type?.Name));
		var argFolderId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "FolderId", Int = folderId });
		var argProjectTemplateId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "ProjectTemplateId", Int = templateId });
		// For a customer-specific recipe the working data set's customer id is sent, or null when
		// it is zero or below (CustomerId 0 gives null). Otherwise -1 is sent.
		var argCustomerIdId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "CustomerId", Int = isCustomerSpecific ? (_wds.CustomerId <= 0 ? null : _wds.CustomerId) : -1 });

		// All four settings are composed into one chained argument, so the server applies them in
		// a single Create call.
		var arguments = new ApiFunctionWithArgumentCollection(argType, argFolderId, argProjectTemplateId, argCustomerIdId);
		Entity = await ApiClient.Create<RecipeMultiblend>(arguments.ComposeChainedFunctionArgument());

		// templateId.Value throws InvalidOperationException when no template id is given, so
		// callers must always supply one.
		var projectTemplate = await ApiClient.Get<RecipeProjectTemplate>(templateId.Value);

		// The default batch weight is set on the new entity before the intermediate view model is
		// built from it.
		await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiBlendSetDefaultBatchWeight, Entity);

		RecipeMultiblendIntermediate = new RecipeMultiblendIntermediateViewModel(Entity, projectTemplate, isCustomerSpecific, isCustomerSelectedInFilter, null);
		// The intermediate view model must be initialized before its parameter grid visibility is
		// read below.
		await RecipeMultiblendIntermediate.Initialize();

		// The window setting is created with the given default values when no stored setting
		// exists for this template key.
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Create_Dialog), 800, 400);
		CreateNewGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Create_DialogGrid));

		// The layout setting is loaded only when the parameter grid is shown; otherwise
		// LayoutUserSetting keeps its previous value, null on a fresh dialog.
		if (RecipeMultiblendIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
		{
			LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_Dialog_LayoutControl));
		}

		Buttons = CreateButtons();
	}
	/// <summary>
	/// Always allows closing. Unless Save got past validation, the unsaved entity is first closed
	/// through the API.
	/// </summary>
	public override async Task<bool> CanClose()
	{
		if (!_keepEntityOpenAfterclose)
		{
			await ApiClient.Close(Entity);
		}
		return true;
	}
	/// <summary>
	/// Validation runs through the intermediate view model first, and a failure shows the
	/// save-failed message without calling the API.
	/// </summary>
	public async Task<bool> Save()
	{
		await RecipeMultiblendIntermediate.Validate();
		if (HasValidationErrors)
		{
			ShowSaveFailedMessage(Entity);
			return false;
		}

		// This is set before the save call, so from here on CanClose leaves the entity open
		// whatever the save result.
		_keepEntityOpenAfterclose = true;

		// The initialize shared function runs on the entity before every save attempt that passes
		// validation.
		await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendInitialize, Entity);
		try
		{
			// The result is the API response's Success flag, which SaveAndClose uses to decide
			// whether to close.
			var functionResponse = await ExecuteFunction(NorrorelApiFunction.Save, Entity);
			return functionResponse.Success;
		}
		catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
		{
			// A security error is reported as missing create rights on the template rather than
			// showing the raw exception text.
			DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.SaveNoCreateRightsOnTemplate, NorrorelExceptionCode.Security.TranslateToken);
			return false;
		}
		catch (Exception ex)
		{
			// Any other exception is shown with its message text under the save-failed title, and
			// the save counts as failed.
			DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
			return false;
		}
	}

	//--------------------------------------------------------------------------------------
	//  ICanSaveAndClose
	//--------------------------------------------------------------------------------------
	public bool CanSave => true;
	/// <summary>
	/// The dialog closes only when Save returns true, so after a failed save it stays open for
	/// corrections.
	/// </summary>
	public async Task SaveAndClose()
	{
		if (await Save())
		{
			await TryCloseAsync(true);
		}
	}
	#endregion
}
