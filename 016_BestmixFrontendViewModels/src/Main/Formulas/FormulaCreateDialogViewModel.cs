/*
 * Runs the dialog that creates a new formula of type TFormula, from building the first entity to
 * saving it through the API. CreateNew has to run first. It builds FormulaIntermediate through
 * FormulaCreateHelper and takes Entity from it. Only after that does it load the window, grid and
 * layout user settings, which are keyed by the entity's template, and then the button bar. Save
 * validates the entity, may ask for a recipe reason for change, initializes the formula through a
 * shared function, checks for lock conflicts, and only then saves and post-processes it.
 * SaveAndClose closes the dialog only when Save returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionProperties;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Jaldatia.Shared.Environment;

using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class FormulaCreateDialogViewModel<TFormula> : ViewModelBase,
        IHasEntity<TFormula>,
        ICanSaveAndClose,
        IHasButtonBar,
        IHasButtonBarAutomationID,
        IEntityCreateDialogViewModel<TFormula>,
        IHasWindowUserSetting
        where TFormula : Formula, new()
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly EntityLockHelper _entityLockHelper;
        /// <summary>
        /// Passed into the InitializeFormulaFromIntermediateScreen argument during Save. It is set
        /// only by CreateNew.
        /// </summary>
        private bool _calledFromRecipe;
        /// <summary>
        /// A non-null value marks the dialog as opened from a project, which CalledFromProject
        /// derives. The same value becomes the new formula's parent CustomerId.
        /// </summary>
        private int? _projectCustomerId;
        private AuditTrailReasonForChange _auditTrailReasonForChange;
        private NorrorelMenuItemCollection _buttons;
        private FormulaIntermediateViewModel<TFormula> _formulaIntermediate;
        private TFormula _entity;
        /// <summary>
        /// Starts as true in the constructor; nothing in this class resets it.
        /// </summary>
        private bool _isNewlyCreatedEntity;
        private IControlUserSetting _createNewGridUserSettings;
        private WindowUserSetting _windowUserSetting;
        private IControlUserSetting _layoutUserSetting;

        /// <summary>
        /// Chains to the filtered constructor with no customer filter, so CustomerFilter is null.
        /// </summary>
        public FormulaCreateDialogViewModel() : this(null)
        {
        }

        /// <summary>
        /// Sets up state that Save depends on later: the application settings, the lock helper, and
        /// an empty reason-for-change object that the reason dialog and the recipe share.
        /// </summary>
        public FormulaCreateDialogViewModel(NorrorelFilter<ListCustomer> customerFilter)
        {
            CustomerFilter = customerFilter;
            IsNewlyCreatedEntity = true;
            _applicationSettings = new ApplicationSettings(ClientContext);
            _entityLockHelper = new EntityLockHelper();
            _reasonForChange = new AuditTrailReasonForChange();
        }

        /// <summary>
        /// Forwarded unchanged to FormulaCreateHelper.CreateNew. It may be null when the
        /// parameterless constructor was used.
        /// </summary>
        private NorrorelFilter<ListCustomer> CustomerFilter { get; }

        private bool CalledFromRecipe
        {
            get => _calledFromRecipe;
            set
            {
                if (_calledFromRecipe == value)
                    return;

                _calledFromRecipe = value;
                OnPropertyChanged(() => CalledFromRecipe);
            }
        }

        /// <summary>
        /// The setter also raises CalledFromProject, because that property is computed from this
        /// value and would otherwise stay stale in bindings.
        /// </summary>
        private int? ProjectCustomerId
        {
            get => _projectCustomerId;
            set
            {
                if (_projectCustomerId == value)
                    return;

                _projectCustomerId = value;
                OnPropertyChanged(() => CalledFromProject);
                OnPropertyChanged(() => ProjectCustomerId);
            }
        }

        private bool CalledFromProject => ProjectCustomerId.HasValue;

        /// <summary>
        /// A property despite its underscore name. The same instance is handed to
        /// ReasonForChangeViewModel, and its ReasonForChange is read back from it afterwards.
        /// </summary>
        private AuditTrailReasonForChange _reasonForChange
        {
            get => _auditTrailReasonForChange;
            set
            {
                if (Equals(_auditTrailReasonForChange, value))
                    return;

                _auditTrailReasonForChange = value;
                OnPropertyChanged(() => _reasonForChange);
            }
        }

        /// <summary>
        /// Builds the "create new" label with the domain type's translated name, lowercased
        /// according to the UI language's capitalization rules.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            BestmixToken.UiLabel_CreateNew.WithParams(DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        /// <summary>
        /// Chosen from the generic type, not from the entity instance: TFormula of Ration shows the
        /// ration image, and every other formula type shows the recipe image.
        /// </summary>
        public override NorrorelImage Image => typeof(TFormula).Is<Ration>()
            ? BestmixImage.Ration
            : BestmixImage.Recipe;

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value))
                    return;

                _buttons = value;
                OnPropertyChanged(() => Buttons);
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        public FormulaIntermediateViewModel<TFormula> FormulaIntermediate
        {
            get => _formulaIntermediate;
            set
            {
                if (Equals(_formulaIntermediate, value))
                    return;

                _formulaIntermediate = value;
                OnPropertyChanged(() => FormulaIntermediate);
            }
        }

        /// <summary>
        /// Replacing the entity also raises change notifications for Image, TemplateTypedId,
        /// HasValidationErrors and ValidationErrors, because these read from Entity.
        /// </summary>
        public TFormula Entity
        {
            get => _entity;
            set
            {
                if (Equals(_entity, value))
                    return;

                _entity = value;

                OnPropertyChanged(() => Image);
                OnPropertyChanged(() => TemplateTypedId);
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => ValidationErrors);
                OnPropertyChanged(() => Entity);
            }
        }

        /// <summary>
        /// Explicit interface member that exposes the same typed Entity as a plain IDomainObject.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                    return;

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(() => IsNewlyCreatedEntity);
            }
        }

        /// <summary>
        /// Resolved from the generic type argument, so it is the same for every instance of a given
        /// TFormula.
        /// </summary>
        protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TFormula>();

        /// <summary>
        /// Null while no entity exists, for example before CreateNew has finished.
        /// </summary>
        protected NorrorelTypedId? TemplateTypedId =>
            Entity?.GetTemplateTypedId();

        protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;

        /// <summary>
        /// Refreshes all bindings, so that HasValidationErrors and ValidationErrors are re-read
        /// from the entity.
        /// </summary>
        public override void NotifyValidation() => Refresh();

        /// <summary>
        /// A missing entity also counts as having errors, because null is not equal to true. So
        /// does an entity whose IsValid is false.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;

        public override NorrorelFieldErrors ValidationErrors =>
            (Entity as DomainObject)?.FieldErrors;

        /// <summary>
        /// Makes a user-setting key specific to the entity's template, so each template keeps its
        /// own dialog size and layout. A template with a UserSettingsTableId uses that table id;
        /// otherwise the template's own typed id is used. For example, Name "X" with table id 7
        /// gives "X_7_" followed by the UserSettingsTable domain type. Throws while Entity is still
        /// null, which is why CreateNew assigns Entity before asking for any setting.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            if (Entity == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                    $"Tried to get a settings key for which {nameof(Entity)} is required but was null. Please verify!");
            }

            if (Entity.FormulaTemplate.UserSettingsTableId.HasValue)
            {
                var category = UserSettingCategory;
                return NorrorelUserSettingKey.GetOrCreateKey(category, $"{userSettingKey.Name}_{Entity.FormulaTemplate.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}");
            }

            return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
        }

        public IControlUserSetting CreateNewGridUserSettings
        {
            get => _createNewGridUserSettings;
            set
            {
                if (Equals(_createNewGridUserSettings, value))
                    return;

                _createNewGridUserSettings = value;
                OnPropertyChanged(() => CreateNewGridUserSettings);
            }
        }

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value))
                    return;

                _windowUserSetting = value;
                OnPropertyChanged(() => WindowUserSetting);
            }
        }

        public IControlUserSetting LayoutUserSetting
        {
            get => _layoutUserSetting;
            set
            {
                if (Equals(_layoutUserSetting, value))
                    return;

                _layoutUserSetting = value;
                OnPropertyChanged(() => LayoutUserSetting);
            }
        }

        /// <summary>
        /// Both buttons are always enabled. Priority 10 for save-and-open and 50 for close set
        /// their relative order in the bar.
        /// </summary>
        private NorrorelMenuItemCollection CreateButtons()
        {
            NorrorelMenuItemCollection menuItems = new NorrorelMenuItemCollection();
            menuItems.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, priority: 10));
            menuItems.Add(ButtonBuilder.CreateCloseButton(this, () => true, priority: 50));
            return menuItems;
        }

        /// <summary>
        /// Overload for callers outside a recipe or project. It passes calledFromRecipe false, no
        /// project customer, no price list, and a price list that is not read-only.
        /// </summary>
        public Task CreateNew(NorrorelDomainSubType type, int? templateId, int? folderId, bool isCustomerSpecific,
            bool customerIsReadonly) =>
            CreateNew(type, templateId, folderId, calledFromRecipe: false, isCustomerSpecific: isCustomerSpecific,
                customerIsReadonly: customerIsReadonly);

        /// <summary>
        /// The steps run in a fixed order. The flags are stored first, then the intermediate view
        /// model and its entity are built. The template-keyed settings can only be loaded after
        /// Entity is set, and the buttons are added last.
        /// </summary>
        public async Task CreateNew(NorrorelDomainSubType type, int? templateId, int? folderId,
            bool calledFromRecipe,
            int? projectCustomerId = null,
            int? priceListId = null,
            bool pricelistIsReadOnly = false,
            bool isCustomerSpecific = false,
            bool customerIsReadonly = false)
        {
            CalledFromRecipe = calledFromRecipe;
            ProjectCustomerId = projectCustomerId;

            // Carries folder, project customer and price list as the parent context of the new
            // formula; any of them may be null.
            var createNewFormulaParentData = new CreateNewFormulaParentData
            {
                FolderId = folderId,
                CustomerId = projectCustomerId,
                PricelistId = priceListId
            };

            FormulaIntermediate = await new FormulaCreateHelper<TFormula>(this)
                .CreateNew(type, templateId, CustomerFilter, customerIsReadonly,
                    isCustomerSpecific, pricelistIsReadOnly, isCalledFromProject: projectCustomerId.HasValue, isCalledFromManageSubRecipe: false,
                    parentData: createNewFormulaParentData);

            Entity = FormulaIntermediate.Entity;
            // The window size falls back to 1000 by 900 when no saved setting exists for this
            // template key.
            WindowUserSetting =
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(
                    UserSettingKey.Formula_Create_Dialog), defaultwidth: 1000, defaultheight: 900);

            CreateNewGridUserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(
                    GetOrCreateUserTemplateKey(UserSettingKey.Formula_Create_DialogGrid));

            // The layout setting is loaded only when the parameter grid is visible. Otherwise
            // LayoutUserSetting keeps its earlier value, which is null on a fresh dialog.
            if (FormulaIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
            {
                LayoutUserSetting =
                    UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey
                        .Formula_Create_Dialog_LayoutControl));
            }

            Buttons = CreateButtons();
        }

        /// <summary>
        /// Awaits validation of the intermediate screen before reading HasValidationErrors, so that
        /// the check sees the result of that run. Returns false and shows a message at the first
        /// failing check.
        /// </summary>
        public async Task<bool> ValidateAndCheckErrors()
        {
            await FormulaIntermediate.Validate();

            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            // A recipe must also pass the product master check for its template. On failure, the
            // message names the template's code and its description.
            if (Entity is Recipe recipe &&
                !RecipeProductMasterValidationHelper.ValidateProductMasterCreation(recipe.TemplateId, Permissions, _applicationSettings))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate.WithParams(recipe.FormulaTemplate.Code,
                        recipe.FormulaTemplate.DescriptionOrNoDescription),
                    BestmixToken.UiLabel_CreateProductMaster, MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false as soon as a step fails or the user cancels. The entity is sent to the API
        /// only after validation, the optional reason for change, the initialization step and the
        /// lock check have all passed.
        /// </summary>
        public async Task<bool> Save()
        {
            bool validationSuccess;
            // When an automatically generated code is selected, validation runs inside the
            // code-generation helper, with ValidateAndCheckErrors passed as a callback. The Code
            // field's ResetBinding is passed as well; it is null if the form has no Code field.
            if (Entity is ISupportsAutogeneratedCode supportsAutogeneratedCode
                && supportsAutogeneratedCode.IsAutoGenerationSelected)
            {
                validationSuccess = await CodeGenerationHelper.HandleCodeGenerationAndValidation(
                    supportsAutogeneratedCode, ClientContext, ValidateAndCheckErrors,
                    FormulaIntermediate.FormContext.GetField(x => x.Code)?.ResetBinding);
            }
            else
            {
                validationSuccess = await ValidateAndCheckErrors();
            }

            if (!validationSuccess)
                return false;

            // Runs only after validation has succeeded, so the code origin is recorded just for
            // entities that are about to be saved.
            CodeGenerationHelper.TrySetCodeOrigin(Entity, ClientContext);

            // The reason dialog appears only for recipes, and only when the application setting
            // asks for it. Cancelling the dialog aborts the whole save.
            if (Entity is Recipe recipe && _applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                var reasonForChange = new ReasonForChangeViewModel(this._reasonForChange);
                var reasonForChangeDialogResult =
                    await DialogProvider.ShowDialog(reasonForChange, owner: this);
                if (!reasonForChangeDialogResult)
                    return false;

                recipe.ReasonForChange = this._reasonForChange.ReasonForChange;
            }

            // Looks for the parameter value that belongs to the template's constraints parameter.
            // If there is no match, or its value is not a ParameterListValue,
            // parameterConstraintsCode ends up null.
            var constraintParameterId = Entity.FormulaTemplate?.ConstraintsParameterId;

            var parameterListValue = Entity.ParameterValues
                .FirstOrDefault(x =>
                    x.ParameterId == constraintParameterId)
                ?.Value as ParameterListValue;

            var parameterConstraintsCode = parameterListValue?.Code;

            // Requirements are recalculated only when a parameter value changed in the grid and
            // the equation helper allows automatic runs.
            var shouldCalculateRequirements =
                FormulaIntermediate.IntermediateParameterGridViewModel.ParameterValueChanged &&
                EquationHelper.RequirementsEquationShouldRunAutomatically(Entity, Permissions);

            // Financials are recalculated when the price list or a parameter value changed, and
            // again only if the helper allows it.
            var shouldCalculateFinancial =
                (FormulaIntermediate.PriceListChanged ||
                 FormulaIntermediate.IntermediateParameterGridViewModel.ParameterValueChanged) &&
                EquationHelper.FinancialEquationShouldRunAutomatically(Entity, Permissions, UserSettingsService);

            var initializeArgs =
                await ExecuteSharedFunction(SharedFunction.InitializeFormulaFromIntermediateScreen, Entity,
                    new InitializeFormulaFromIntermediateScreenArg(parameterConstraintsCode,
                        CalledFromRecipe, CalledFromProject, shouldCalculateRequirements, shouldCalculateFinancial));

            // A failed initialization stops the save before any lock check or API call.
            if (!initializeArgs.Success)
                return false;

            // Before saving, the lock check covers the template-constrained formula and each
            // included sub-recipe. A true result from CheckForLockConflicts means a conflict, and
            // the save is abandoned.
            if (Entity.TemplateConstrainedFormulaId.HasValue)
            {
                var formulaTypeIds = new List<NorrorelTypedId>();

                formulaTypeIds.Add(NorrorelTypedId.Create(DomainType, Entity.TemplateConstrainedFormulaId));
                Entity.IncludedSubRecipes.ForEach(x => formulaTypeIds.Add(x.GetTypedId()));

                if (formulaTypeIds.Any())
                {
                    var result = await _entityLockHelper.CheckForLockConflicts(
                        EntityLockActionType.Creating(Entity), formulaTypeIds,
                        dialogOwner: this);

                    if (result)
                        return false;
                }
            }

            try
            {
                // Related data is left out of the JSON that is sent to the API.
                var saveResult = await ExecuteFunction(NorrorelApiFunction.SaveEntityWithoutWorkingCopy, Entity, new FunctionArgument
                {
                    Json = Entity.ToJsonWithoutRelatedData()
                });

                if (saveResult.Success)
                {
                    // After a successful save, the returned SaveFormulaResult is copied back onto
                    // the entity before any follow-up call.
                    SaveFormulaResult result = saveResult.Result.Json.FromJson<SaveFormulaResult>();
                    FormulaViewModelHelper<TFormula>.UpdateFormulaAfterSuccessfulSave(Entity, result);

                    // A newly saved recipe also gets the default site availability from the
                    // application settings. The result of that call does not affect the value Save
                    // returns.
                    if (Entity is Recipe)
                    {
                        await ExecuteFunction(ApiFunction.SetRecipesDefaultSiteAvailability,
                            new RecipeProductionProperty(),
                            new SetRecipesDefaultSiteAvailabilityArg(Entity.Id,
                                Entity.SiteId,
                                _applicationSettings.RecipesDefaultSiteAvailability));
                    }
                }

                return saveResult.Success;
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.Security)
            {
                DialogProvider.ShowMessageBox(this,
                    message: NorrorelTranslateToken.SaveNoCreateRightsOnTemplate,
                    NorrorelExceptionCode.Security.TranslateToken, MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(),
                    NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Combines up to three message groups into one message box: the non-unique combination
        /// line, the still-required fields line, and a ration livestock-stage line. Which groups
        /// appear depends on the entity's unique errors.
        /// </summary>
        protected override void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse response = null)
        {
            var uniqueErrors = entity.GetUniqueErrors();

            StringBuilder sb = new StringBuilder();

            if (HasUniqueErrorType(uniqueErrors))
                sb.AppendLine(NorrorelTranslateToken.MsgBox_CombinationNotUnique.TokenTranslatedValue);

            if (HasNonUniqueErrorType(uniqueErrors))
                sb.AppendLine(NorrorelTranslateToken.MsgBox_StillRequiredFields.TokenTranslatedValue);

            if (Entity is Ration ration && HasLivestockErrorType(uniqueErrors))
            {
                // A CustomerId of -1 selects the general-ration message; any other value selects
                // the customer-ration message.
                if (ration.CustomerId != -1)
                    sb.AppendLine(
                        BestmixToken.MsgBox_RationCustomerCannotUseLivestockStage.TokenTranslatedValue);
                else
                    sb.AppendLine(BestmixToken.MsgBox_RationGeneralCannotUseLivestockStage
                        .TokenTranslatedValue);
            }

            DialogProvider.ShowMessageBox(this, message: sb.ToString().AsToken(),
                NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
        }

        /// <summary>
        /// True if any error carries one of the two livestock-stage tokens, whether for general or
        /// customer rations.
        /// </summary>
        protected bool HasLivestockErrorType(NorrorelFieldErrors uniqueErrors)
        {
            return uniqueErrors.Any(x =>
                x.ErrorTokenName == BestmixToken.ErrMsg_RationGeneralAlreadyUsedLivestockStage.TokenName ||
                x.ErrorTokenName == BestmixToken.ErrMsg_RationCustomerAlreadyUsedLivestockStage.TokenName);
        }


        /// <summary>
        /// Always true. Whether a save actually happens is decided inside Save itself.
        /// </summary>
        public bool CanSave => true;

        /// <summary>
        /// The dialog stays open whenever Save returns false, so the user can correct the input or
        /// retry.
        /// </summary>
        public async Task SaveAndClose()
        {
            var result = await Save();
            if (!result)
                return;

            await TryCloseAsync(true);
        }
    }
}
