/*
 * Drives the dialog that creates a new ingredient. CreateNew asks the API to create an ingredient
 * with folder, template and, when not customer-specific, customer foreign keys set. It copies
 * template data when a template is present and builds an IngredientIntermediateViewModel to host
 * the form, then loads per-template window, grid and layout settings and finally the buttons. Save
 * validates through the intermediate, saves through the API and runs follow-up functions for
 * customer-own materials and default site availability. CanClose releases the server-side entity
 * unless Save got past validation. Entity must be set by CreateNew before Save or any settings
 * lookup, since all of them read it.
 */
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
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientCreateDialogViewModel : ViewModelBase, IHasWindowUserSetting, IEntityCreateDialogViewModel<Ingredient>, IHasEntity, ICanSaveAndClose
{
  private bool _keepEntityOpenAfterClose;
  // ReSharper disable once InconsistentNaming
  private Ingredient _entity;
  private bool _isNewlyCreatedEntity;
  private NorrorelMenuItemCollection _buttons;
  private IngredientIntermediateViewModel _ingredientIntermediate;
  private IControlUserSetting _createNewGridUserSettings;
  private WindowUserSetting _windowUserSetting;
  private IControlUserSetting _layoutUserSetting;
  private readonly ApplicationSettings _applicationSettings;

  public IngredientCreateDialogViewModel() : base()
  {
    IsNewlyCreatedEntity = true;
    // Save reads IngredientsDefaultSiteAvailability from these settings.
    _applicationSettings = new ApplicationSettings(ClientContext);
  }

  /// <summary>
  /// The key name is suffixed with the template id: a key named X on an ingredient with template 7
  /// becomes X_7, so each template keeps separate dialog settings; Entity must already be set.
  /// </summary>
  private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) =>
    NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{Entity.TemplateId}");

  // ── Visibility Methods ───────────────────────────────────────────────

  /// <summary>
  /// Creates the buttons of the dialog.
  /// </summary>
  /// <returns></returns>
  private NorrorelMenuItemCollection CreateButtons()
  {
    NorrorelMenuItemCollection items = new NorrorelMenuItemCollection();

    // Both buttons are always enabled because their predicates return true.
    items.Add(
      ButtonBuilder.CreateSaveOpenButton(this, () => true, priority: 10)
    );

    items.Add(
      ButtonBuilder.CreateCloseButton(this, () => true, priority: 50)
    );

    return items;
  }

  #region CreateVM

  public async Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
  {
    // A folder id of -1 is turned into null, so the new ingredient gets no folder foreign key.
    folderId = folderId == -1 ? null : folderId;

    ApiFunctionWithArgument apiFunctionType1 = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "FolderId", Int = folderId });
    ApiFunctionWithArgument apiFunctionType2 = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "TemplateId", Int = templateId });
    // The foreign-key functions are composed into one chained argument so Create applies them all
    // in a single call.
    ApiFunctionWithArgumentCollection argumentCollection = new ApiFunctionWithArgumentCollection(new[] { apiFunctionType1, apiFunctionType2 });

    // CustomerId -1 marks a non-customer-specific ingredient; Save uses the same -1 test to skip
    // the customer-own-materials update.
    if (!isCustomerSpecific)
    {
      ApiFunctionWithArgument apiFunctionType3 = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "CustomerId", Int = -1 });
      argumentCollection.Add(apiFunctionType3);
    }

    Entity = await ApiClient.Create<Ingredient>(argumentCollection.ComposeChainedFunctionArgument());

    // Template data is copied only when the created ingredient actually has a template id.
    if (Entity.GetTemplateTypedId() != null)
    {
      await ApiClient.ExecuteFunction(ApiFunction.CopyTemplateDataInNewIngredient,
        Entity,
        new CopyTemplateDataInNewIngredientArg(false));
    }

    // The intermediate gets Create as its origin and null as its second argument.
    IngredientIntermediate = new IngredientIntermediateViewModel(Entity, null, IngredientFormOrigin.Create, isCustomerSpecific, isCustomerSelectedInFilter);

    await IngredientIntermediate.Initialize(false);

    WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_Dialog), 900d, 500d);
    CreateNewGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_DialogGrid));

    // The layout setting is loaded only when the parameter grid is visible; otherwise
    // LayoutUserSetting stays null.
    if (IngredientIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
    {
      LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_Dialog_LayoutControl));
    }

    // Buttons are created last, after the entity and settings exist.
    Buttons = CreateButtons();
  }

  #endregion //CreateVM

  #region Buttons

  public async Task<bool> Save()
  {
    // Validation runs through the intermediate, and its outcome is read back through
    // HasValidationErrors, which checks Entity.IsValid.
    await IngredientIntermediate.Validate();

    if (HasValidationErrors)
    {
      ShowSaveFailedMessage(Entity);
      return false;
    }

    // Set as soon as validation passes and before the save call, so a later CanClose does not
    // close the entity on the server.
    _keepEntityOpenAfterClose = true;

    try
    {
      var response = await ApiClient.ExecuteFunction(NorrorelApiFunction.Save, Entity);

      if (Entity.CustomerId != -1)
      {
        // The argument carries a JSON list with the single pair (Entity.Id, true) together with
        // the customer id.
        await ApiClient.ExecuteFunction(ApiFunction.UpdateCustomerOwnMaterials,
          Entity,
          new FunctionArgument().WithJsonObject(new List<(int, bool)> { (Entity.Id, true) }).WithInt(Entity.CustomerId));
      }

      if (_applicationSettings.IngredientsDefaultSiteAvailability)
      {
        // Applies default site availability to the single new ingredient id when the application
        // setting is enabled.
        await ExecuteFunction(ApiFunction.SetIngredientsDefaultSiteAvailability, new IngredientProductionProperty(),
          new FunctionArgument().WithIntList(new List<int> { Entity.Id }));
      }

      // The returned value depends only on the Save response, not on the follow-up functions.
      return response.Success;//Has to be entity in intermediate
    }
    catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
    {
      // Security errors get a dedicated warning about missing create rights on the template; any
      // other exception shows its own message.
      DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.SaveNoCreateRightsOnTemplate, NorrorelExceptionCode.Security.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
      return false;
    }
    catch (Exception ex)
    {
      DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
      return false;
    }
  }

  public bool CanSave => true;

  public override async Task<bool> CanClose()
  {
    // Closing without a successful validation releases the entity created in CreateNew.
    if (!_keepEntityOpenAfterClose)
    {
      await ApiClient.Close(Entity);
    }

    return true;
  }

  public async Task SaveAndClose()
  {
    // The window closes only when Save reports success; on failure the dialog stays open with its
    // message.
    if (await Save())
    {
      await TryCloseAsync(true);
    }
  }

  #endregion //Buttons

  public override void NotifyValidation()
  {
    // Refresh re-raises all bindings so validation errors shown in the view update.
    Refresh();
  }

  #region *** Properties ***

  /// <summary>
  /// Explicit interface implementation exposes the typed entity as a plain domain object.
  /// </summary>
  IDomainObject IHasEntity.Entity => Entity;

  public Ingredient Entity
  {
    get => _entity;
    set
    {
      if (Equals(_entity, value)) return;
      _entity = value;
      // DisplayToken, HasValidationErrors and ValidationErrors depend on the entity, so they are
      // raised with it.
      OnPropertyChanged(nameof(DisplayToken));//DisplayToken is dynamic
      OnPropertyChanged(nameof(HasValidationErrors));
      OnPropertyChanged(nameof(ValidationErrors));
      OnPropertyChanged(nameof(Entity));
    }
  }

  public bool IsNewlyCreatedEntity
  {
    get => _isNewlyCreatedEntity;
    set
    {
      if (_isNewlyCreatedEntity == value) return;
      _isNewlyCreatedEntity = value;
      OnPropertyChanged(nameof(IsNewlyCreatedEntity));
    }
  }

  public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

  public override NorrorelImage Image => BestmixImage.Ingredient;


  public NorrorelMenuItemCollection Buttons
  {
    get => _buttons;
    set
    {
      if (Equals(_buttons, value)) return;
      _buttons = value;
      OnPropertyChanged(nameof(Buttons));
    }
  }

  public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

  public IngredientIntermediateViewModel IngredientIntermediate
  {
    get => _ingredientIntermediate;
    set
    {
      if (Equals(_ingredientIntermediate, value)) return;
      _ingredientIntermediate = value;
      OnPropertyChanged(nameof(IngredientIntermediate));
    }
  }

  /// <summary>
  /// A null entity also counts as having errors, because IsValid != true holds for null.
  /// </summary>
  public override bool HasValidationErrors => Entity?.IsValid != true;

  public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

  /// <summary>
  /// The usersettings of the Grid in the Create-Dialog
  /// </summary>
  public IControlUserSetting CreateNewGridUserSettings
  {
    get => _createNewGridUserSettings;
    set
    {
      if (Equals(_createNewGridUserSettings, value)) return;
      _createNewGridUserSettings = value;
      OnPropertyChanged(nameof(CreateNewGridUserSettings));
    }
  }

  /// <summary>
  /// The properties for saving the window Sizes
  /// </summary>
  public WindowUserSetting WindowUserSetting
  {
    get => _windowUserSetting;
    set
    {
      if (Equals(_windowUserSetting, value)) return;
      _windowUserSetting = value;
      OnPropertyChanged(nameof(WindowUserSetting));
    }
  }

  /// <summary>
  /// The usersettings of the layout control for the Parameters
  /// </summary>
  public IControlUserSetting LayoutUserSetting
  {
    get => _layoutUserSetting;
    set
    {
      if (Equals(_layoutUserSetting, value)) return;
      _layoutUserSetting = value;
      OnPropertyChanged(nameof(LayoutUserSetting));
    }
  }

  #endregion
}
