/*
 * Runs the edit screen for one ingredient. It loads the ingredient's template and works out which
 * tabs the user may see from function permissions, features and the template's tab settings. It
 * then creates, removes and activates the matching child tab view models. A save goes through
 * declaration checks, an optional automatic equation run, an optional reason-for-change dialog,
 * the base save and then any pending overlay save, all after the audit session started on open has
 * finished. Toolbar buttons start equation runs, reports, sample processing, overlay dialogs,
 * comparison, audit trail and the push wizard. Most of them first pass CanStartProcess, which
 * withdraws save and close access while it decides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using static Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.IngredientAnalysis;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients.Business;
using Bestmix.Frontend.ViewModels.Main.Ingredients.CompareIngredient;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks.Ingredient;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Caliburn.Micro;
using MsgBoxButton = Norrorel.Framework.Frontend.Enums.MsgBoxButton;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class IngredientEditViewModel : EditViewModelBase<Ingredient>, ISupportSampleProcessing, ICanSaveAs
    {
        /// <summary>
        /// Working data set whose data language, site id and customer id are read by the validator,
        /// the report wizard and sample processing. It is set in OnInitialized, and ShowInitialTab
        /// recreates it if it is still null.
        /// </summary>
        private WorkingDataSet _wds;

        /// <summary>
        /// Raises a change notification only when a different instance is assigned. The other
        /// setters in this class follow the same pattern.
        /// </summary>
        private WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value)) return;
                _wds = value;
                OnPropertyChanged(nameof(Wds));
            }
        }

        /// <summary>
        /// Created in OnInitialized. It starts an ingredient audit session when the entity opens in
        /// edit mode and stops it in OnAfterEntityClosed. The audit trail dialog receives the same
        /// instance.
        /// </summary>
        private AuditSessionHelper _auditSessionHelper;

        /// <summary>
        /// Site and customer overlay managers are built only once, in OnAfterEntityOpened, and are
        /// reused on later opens. Both share one calculator, unit system and nutrient dictionary.
        /// Their AllEntitiesFromHierarchy sets decide which cached overlays are refreshed after
        /// overlay dialogs close.
        /// </summary>
        private IManageOverlaysData _siteOverlayAnalysisManager;
        private IManageOverlaysData _customerOverlayAnalysisManager;
        /// <summary>
        /// Built in the constructor. Its ingredient audit-trail flags decide in Save whether a
        /// reason for change must be asked.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Start of the audit session, kept as a task rather than awaited on open. Save and
        /// SaveCurrentOverlays await it before writing. It stays null when the entity was opened in
        /// view mode.
        /// </summary>
        private Task _startAuditSessionTask;

        /// <summary>
        /// Backing field for IsCheckingProcess. CanStartProcess sets it true only while it decides
        /// whether a process may begin.
        /// </summary>
        private bool _isCheckingProcess;
        /// <summary>
        /// Backing field for AlreadyExecutedEquation. ExecuteEquation sets it after a run and
        /// ParameterValueEdited clears it, so the automatic run at save is skipped only while the
        /// last result still applies.
        /// </summary>
        private bool _alreadyExecutedEquation;

        /// <summary>
        /// Null while no entity is loaded. GetOrCreateUserTemplateKey reads Id and DomainTypeName
        /// from it, so per-template user-setting keys need an open entity.
        /// </summary>
        private NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

        /// <summary>
        /// Overlay dropdowns are assigned in CustomizeGroupedButtonBar and hidden by
        /// RemoveUnnecessaryButtons. That method dereferences them, so the button bar must be built
        /// before an entity is opened.
        /// </summary>
        private NorrorelMenuButton _customerOverlayButton;
        private NorrorelMenuButton _siteOverlayButton;

        /// <summary>
        /// Header text with inline bold and italic markup. Example: code "A1", description "Corn"
        /// and CustomerId -1 give "&lt;b&gt;A1 - Corn&lt;/b&gt;". Any other CustomerId appends an
        /// italic part in brackets, made of the translated customer field label and the customer's
        /// description.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                var value = string.Concat(
                    "<b>",
                    Entity.Code + " - " + Entity.DescriptionOrNoDescription,
                    "</b>",
                    Entity.CustomerId != -1
                        ? string.Concat(
                            "<i>",
                            $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})",
                            "</i>")
                        : string.Empty);
                return value;
            }
        }

        /// <summary>
        /// Single reason-for-change holder shared by the whole screen. The reason dialog edits it
        /// and Save copies its text onto the entity. Sample processing and the overlay dialogs and
        /// windows receive this same instance.
        /// </summary>
        public AuditTrailReasonForChange ReasonForChange { get; }

        private IngredientTemplate _ingredientTemplate;

        /// <summary>
        /// Every Is...Visible property reads this template's tab settings. The setter therefore
        /// raises a notification for each of them before its own, so tab bindings re-evaluate when
        /// a template is assigned.
        /// </summary>
        public IngredientTemplate IngredientTemplate
        {
            get => _ingredientTemplate;
            set
            {
                if (Equals(_ingredientTemplate, value)) return;
                _ingredientTemplate = value;
                OnPropertyChanged(nameof(IsAnalysisVisible));
                OnPropertyChanged(nameof(IsParametersVisible));
                OnPropertyChanged(nameof(IsCoefficientsVisible));
                OnPropertyChanged(nameof(IsEnzymeInformationVisible));
                OnPropertyChanged(nameof(IsGhsVisible));
                OnPropertyChanged(nameof(IsDeclarationVisible));
                OnPropertyChanged(nameof(IsAllergensVisible));
                OnPropertyChanged(nameof(IsClaimsVisible));
                OnPropertyChanged(nameof(IsFrameworkVisible));
                OnPropertyChanged(nameof(IsMeasuresVisible));
                OnPropertyChanged(nameof(IsProductSourcesVisible));
                OnPropertyChanged(nameof(IsLinksVisible));
                OnPropertyChanged(nameof(IngredientTemplate));
            }
        }

        /// <summary>
        /// The enzyme model and enzyme cocktail checks are mutually exclusive. A present enzyme
        /// type other than the cocktail type selects the model tab, and both are false when
        /// EnzymeType is null.
        /// </summary>
        public bool IsEnzymeModel => Entity?.EnzymeType != null &&
                                     Entity?.EnzymeTypeName != BestmixEnzymeType.Cocktail.Name;

        public bool IsEnzymeCocktail => Entity?.EnzymeType != null &&
                                        Entity?.EnzymeTypeName == BestmixEnzymeType.Cocktail.Name;

        private bool _isOpenedFromWithinFormula;

        /// <summary>
        /// Also notifies SaveAsIsVisible, which is its negation. While this is true,
        /// CustomizeGroupedButtonBar adds no price buttons, and ProcessSamples reloads the current
        /// ingredient instead of opening a newly created one in another tab.
        /// </summary>
        public bool IsOpenedFromWithinFormula
        {
            get => _isOpenedFromWithinFormula;
            set
            {
                if (_isOpenedFromWithinFormula == value) return;
                _isOpenedFromWithinFormula = value;

                OnPropertyChanged(nameof(SaveAsIsVisible));
                OnPropertyChanged(nameof(IsOpenedFromWithinFormula));
            }
        }

        private int _formulaSiteId;

        public int FormulaSiteId
        {
            get => _formulaSiteId;
            set
            {
                if (_formulaSiteId == value) return;
                _formulaSiteId = value;
                OnPropertyChanged(nameof(FormulaSiteId));
            }
        }

        private bool _hasUpdatedProductionParameters;

        public bool HasUpdatedProductionParameters
        {
            get => _hasUpdatedProductionParameters;
            internal set
            {
                if (_hasUpdatedProductionParameters == value) return;
                _hasUpdatedProductionParameters = value;
                OnPropertyChanged(nameof(HasUpdatedProductionParameters));
            }
        }

        /// <summary>
        /// Only the settings object and the reason holder are created here. The working data set
        /// and the audit helper are created in OnInitialized.
        /// </summary>
        public IngredientEditViewModel()
        {
            _applicationSettings = new ApplicationSettings(ClientContext);
            ReasonForChange = new AuditTrailReasonForChange();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            Wds = new WorkingDataSet(ClientContext);
            _auditSessionHelper = new AuditSessionHelper(ApiClient, _applicationSettings);
        }

        /// <summary>
        /// After each reload, the analysis nutrient selection table is applied again and then the
        /// pending-change flags are reset, so flags from before the reload do not carry over.
        /// </summary>
        public override async Task OnAfterEntityRefreshed()
        {
            await ApplyNutrientSelectionTable();
            ClearPendingChanges();
        }

        /// <summary>
        /// When only the declaration was saved, just the declaration grid flag is cleared and the
        /// marker is consumed; the other flags keep their unsaved state. Otherwise all six flags
        /// are cleared. The rehydration factors flag and the grid flag together feed
        /// HasPendingDeclarationChanges.
        /// </summary>
        private void ClearPendingChanges()
        {
            if (OnlyDeclarationSaved)
            {
                HasPendingDeclarationGridChanges = false;
                OnlyDeclarationSaved = false;
                return;
            }

            HasPendingAnalysisChanges = false;
            HasPendingParameterChanges = false;
            HasPendingAllergensChanges = false;
            HasPendingClaimsChanges = false;
            HasPendingRehydrationFactorsChanges = false;
            HasPendingDeclarationGridChanges = false;
        }

        /// <summary>
        /// Converts the template's intermediate-screen settings into header form settings for an
        /// ingredient in edit mode. It needs IngredientTemplate to be loaded, which
        /// OnAfterEntityOpened ensures before calling it.
        /// </summary>
        public List<NorrorelFormTemplateSetting> GetPropertySettings()
        {
            return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(IngredientTemplate
                .TemplateSettings.IntermediateScreenSettings,
                BestmixDomainType.Ingredient);
        }

        /// <summary>
        /// The parameters grid setting is stored under a key derived from the template's id and
        /// domain type name. Ingredients with different templates therefore keep separate grid
        /// settings.
        /// </summary>
        public IControlUserSetting UserSettingParametersGrid
        {
            get
            {
                return UserSettingsService.Controls.GetOrCreateUserSetting(
                    GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Edit_ParametersValuesGrid));
            }
        }

        public override async Task OnAfterEntityOpened()
        {
            // Runs before the base call and uses the overlay dropdowns already assigned by
            // CustomizeGroupedButtonBar.
            RemoveUnnecessaryButtons();
            await base.OnAfterEntityOpened();

            // The managers survive later opens and refreshes, so they are built only the first
            // time. Their shared dependencies are created only when at least one manager is still
            // missing.
            if (_siteOverlayAnalysisManager == null || _customerOverlayAnalysisManager == null)
            {
                var jaldatiaSharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
                var calculator = new IngredientOverlayCalculator(jaldatiaSharedBusinessServices);

                var unitSystem = new WorkingDataSet(jaldatiaSharedBusinessServices.Context).UnitSystem;
                var applicationSettings = new ApplicationSettings(jaldatiaSharedBusinessServices.Context);

                // Nutrients are indexed by Id for the overlay calculations. ToDictionary throws if
                // the cache holds two nutrients with the same Id.
                var nutrients = jaldatiaSharedBusinessServices.ListObjectCache.Get<ListNutrient>()
                    .ToDictionary(n => n.Id);

                if (_siteOverlayAnalysisManager == null)
                {
                    _siteOverlayAnalysisManager = new IngredientSiteOverlayAnalysisManager(this,
                        jaldatiaSharedBusinessServices, calculator, unitSystem, applicationSettings, nutrients);
                }

                if (_customerOverlayAnalysisManager == null)
                {
                    _customerOverlayAnalysisManager = new IngredientCustomerOverlayAnalysisManager(this,
                        jaldatiaSharedBusinessServices, calculator, unitSystem, applicationSettings, nutrients);
                }
            }

            // Computed before the template is assigned, because IsCoefficientsVisible includes
            // this right and the template setter raises that property's notification.
            HasReadRightsOnCoefficientSet =
                Permissions.HasDataPermission(Entity.CoefficientSet, EntityPermission.Read, false);

            // Everything below reads the template: the header settings, the tab visibility used
            // when adding parts, the initial tab and the validator.
            IngredientTemplate = await ApiClient.Get<IngredientTemplate>(Entity.TemplateId);

            // The header form context is created only once and then reused. Template settings and
            // validity are reapplied to it on every open.
            HeaderFormContext ??= await CreateHeaderFormContext();
            var propertySettings = GetPropertySettings();
            HeaderFormContext.ApplyTemplateSettings(propertySettings);
            HeaderFormContext.CalculateValidity(true);

            // Creates or removes tab view models to match the current visibility, so that
            // ShowInitialTab finds the tab it wants to activate.
            AddIngredientEditViewModelParts(Entity.LockSiteAnalysis, Entity.LockCustomerAnalysis);

            await ShowInitialTab();

            // Name unicity data is loaded before the validator that receives it is built. The
            // validator also uses the working data set's data language.
            var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
            await nameSystemHelper.Init();
            Validator = new IngredientValidator(this, IngredientTemplate, nameSystemHelper, Wds.DataLanguageId);

            // Audit sessions exist only for editable opens. The task is stored rather than
            // awaited, so opening does not wait for the session; later writes await it instead.
            // The collection expression passes a one-element collection holding the ingredient id.
            var ingredientId = Entity.Id;
            if (!IsViewMode)
                _startAuditSessionTask = _auditSessionHelper.StartIngredientSession([ingredientId]);
        }

        /// <summary>
        /// An ingredient whose CustomerId is not -1 hides both overlay dropdowns. For CustomerId -1
        /// their visibility is left as CustomizeGroupedButtonBar set it.
        /// </summary>
        private void RemoveUnnecessaryButtons()
        {
            if (Entity.CustomerId != -1)
            {
                _customerOverlayButton.IsVisible = false;
                _siteOverlayButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Chooses the first tab in priority order. Invalid template-required parameter values win,
        /// then a pending request to show the declaration, then the template's default tab.
        /// </summary>
        private async Task ShowInitialTab()
        {
            Wds ??= new WorkingDataSet(ClientContext);

            // When the parameters tab is hidden, parameters count as valid, so a hidden tab is
            // never activated here.
            var parametersValid = !IsParametersVisible || ParameterValuesValidator.AreParametersValidAccordingToTemplate(
                (IHasParameterSelectionValues)IngredientTemplate,
                Entity.ParameterValues, Wds.DataLanguageId);
            if (!parametersValid)
                await this.ActivateItemAsync(ParameterValuesViewModel);
            else if (ShowDeclarationTabOnOpen)
            {
                // One-shot flag: it is cleared before activation, so the next open falls back to
                // the default tab unless the flag is set again.
                ShowDeclarationTabOnOpen = false;
                await this.ActivateItemAsync(DeclarationViewModel);
            }
            else
            {
                await ActivateDefaultTab();
            }
        }

        /// <summary>
        /// An edited parameter invalidates the last equation result. This lets
        /// ExecuteEquationBeforeSave run the equation again at the next save or close.
        /// </summary>
        public void ParameterValueEdited()
        {
            AlreadyExecutedEquation = false;
        }

        private NorrorelGridCellDecoration ValueDecorating(RowCellValue value)
        {
            return CommonGridCellDecorators.InputResultParameterValueRequired(value, IngredientTemplate, Wds);
        }

        /// <summary>
        /// Declaration validation runs first and can veto the save before the base checks run. The
        /// automatic equation runs only after the base checks pass, and its outcome does not change
        /// the value returned.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            if (IsDeclarationVisible && !ValidateDeclaration())
                return false;

            var success = await base.OnBeforeEntitySave();
            if (success)
            {
                // Execute equation before saving
                await ExecuteEquationBeforeSave();
            }

            return success;
        }

        /// <summary>
        /// Operator precedence makes this "no helper OR (unique AND category valid)". Without a
        /// declaration helper, validation passes. Otherwise both checks must pass, and the category
        /// check runs only when unicity holds.
        /// </summary>
        private bool ValidateDeclaration()
        {
            return DeclarationViewModel?.ViewModelHelper == null
                   || DeclarationViewModel.ViewModelHelper.ValidateDeclarationUnicity(Entity.Declaration)
                   && DeclarationViewModel.ViewModelHelper.ValidateCategoryForAdditiveDeclarationIngredient(Entity
                       .Declaration);
        }

        /// <summary>
        /// Waits for the audit session start before writing overlays. The flag tells the analysis
        /// tab whether a reason for change was already asked during the current save.
        /// </summary>
        private async Task<bool> SaveCurrentOverlays(bool reasonForChangeAsked = false)
        {
            if (_startAuditSessionTask != null) await _startAuditSessionTask;

            return await AnalysisViewModel.SaveCurrentOverlays(reasonForChangeAsked);
        }

        /// <summary>
        /// Mirrors the open logic: a session is stopped only when the entity was opened for
        /// editing, which is the only case in which one was started.
        /// </summary>
        public override async Task OnAfterEntityClosed()
        {
            if (!IsViewMode)
                await _auditSessionHelper.StopSession();
        }

        /// <summary>
        /// Without update permission, but with the separate save-declaration button shown,
        /// declaration edits can only be kept by saving the declaration on its own. The user is
        /// offered that save before the data reloads.
        /// </summary>
        public override async Task RefreshData(bool triggeredByNotification = false,
            bool showPendingChangesMessage = true)
        {
            if (!Permissions.HasDataPermission(Entity, EntityPermission.Update, false) &&
                DeclarationViewModel.ShowSaveDeclarationButton)
            {
                // A declaration change is any change path since the last checkpoint that contains
                // the text "Declaration". Paths that are null count as no match.
                var declarationChanges = ApiClient.GetChangesFromLastCheckpoint(Entity)
                    .Any(x => x.Path?.Contains(nameof(Entity.Declaration)) ?? false);
                if (declarationChanges)
                {
                    var result = DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_PendingDeclarationChanges.WithParams(Entity),
                        BestmixToken.UiLabel_SaveDeclarationChanges,
                        MsgBoxButton.YesNoCancel, MsgBoxImage.None);
                    // A null result means Cancel and aborts the refresh. Yes saves the declaration
                    // first. No goes on to the refresh without saving the declaration.
                    if (result == null) return;
                    if (result == true)
                        await DeclarationViewModel.SaveDeclaration(true);
                }
            }

            await base.RefreshData(triggeredByNotification, showPendingChangesMessage);
        }

        /// <summary>
        /// Close check. It waits for pending analysis value writes, offers a separate declaration
        /// save, then hands any pending changes to the base handler with an optional equation step.
        /// It returns false to keep the screen open.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            // Awaiting this makes sure an analysis value still being written is included in the
            // change checks below.
            if (AnalysisViewModel?.SetAnalysisValueTask != null)
                await AnalysisViewModel.SetAnalysisValueTask;

            if ((DeclarationViewModel?.ShowSaveDeclarationButton ?? false) &&
                !Permissions.HasDataPermission(Entity, EntityPermission.Update, false) && Entity != null)
            {
                var declarationChanges = ApiClient.GetChangesFromLastCheckpoint(Entity)
                    .Any(x => x.Path?.Contains(nameof(Entity.Declaration)) ?? false);
                if (declarationChanges)
                {
                    var result = DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_PendingDeclarationChanges.WithParams(Entity),
                        BestmixToken.UiLabel_SaveDeclarationChanges,
                        MsgBoxButton.YesNoCancel, MsgBoxImage.None);
                    // Cancel keeps the screen open by returning false before the general
                    // pending-change handling.
                    if (result == null) return false;
                    if (result == true)
                        await DeclarationViewModel.SaveDeclaration(true);
                }
            }

            // The settings reads and the pending-change handling below run inside the
            // UiThreadInvoker.FocusCleaner scope, which is disposed when the block ends.
            using (UiThreadInvoker.FocusCleaner)
            {
                //Check De keuze checkbox en een equation gekozen:
                var alternativeEquationId = UserSettingsService.Data
                    .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name)
                    .FromJson<int?>();
                var equationsAlwaysExecute = UserSettingsService.Data
                    .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name)
                    .FromJson<bool?>() ?? false;

                // confirmAction stays null when nothing is pending. With pending changes it
                // becomes ExecuteEquationBeforeSave, unless always-execute is on and neither the
                // ingredient nor the user setting names an equation. Example: always-execute true,
                // EquationId null and no alternative give a null action; EquationId 5 gives the
                // equation step.
                Func<Task> confirmAction = null;
                if (await HasPendingChanges())
                {
                    if (!equationsAlwaysExecute || Entity.EquationId != null || alternativeEquationId != null)
                    {
                        confirmAction = ExecuteEquationBeforeSave;
                    }
                }

                return await HandlePendingChanges(confirmAction);
            }
        }

        /// <summary>
        /// Unsaved overlay edits count as pending too. Close, Save and CanStartProcess use this
        /// override. ShowCompareIngredientModal and ShowAuditTrail call the base check and leave
        /// overlays to their own handling.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            return await base.HasPendingChanges() || AnalysisViewModel?.HasPendingOverlayChanges == true;
        }

        /// <summary>
        /// Save sequence: finish analysis writes, wait for the audit session, save the entity with
        /// an optional reason, then save the overlays. Entity changes and overlay changes are
        /// persisted by separate calls.
        /// </summary>
        public override async Task<bool> Save()
        {
            // Lets a running analysis value write finish before the changes are collected.
            if (AnalysisViewModel?.SetAnalysisValueTask != null)
                await AnalysisViewModel.SetAnalysisValueTask;

            await _startAuditSessionTask;

            var success = true;
            var reasonForChangeAsked = false;
            if (await HasPendingChanges(Entity))
            {
                // A reason is asked only when the global ask flag is on and at least one audited
                // category has pending changes. Example: ask flag on, parameter auditing on and
                // only HasPendingParameterChanges true shows the dialog. With parameter auditing
                // off, no dialog is shown and the entity's reason is cleared.
                if (_applicationSettings.IngredientAuditTrailAskReasonForChange &&
                    ((_applicationSettings.IngredientAuditTrailParameters && HasPendingParameterChanges) ||
                     (_applicationSettings.IngredientAuditTrailAnalysisValues && HasPendingAnalysisChanges) ||
                     (_applicationSettings.IngredientAuditTrailAllergenValues && HasPendingAllergensChanges) ||
                     (_applicationSettings.IngredientAuditTrailClaimValues && HasPendingClaimsChanges) ||
                     (_applicationSettings.IngredientAuditTrailDeclarationValues && HasPendingDeclarationChanges)))
                {
                    var reasonOk = await AskReasonForChange();
                    // Cancelling the reason dialog aborts the whole save, overlays included.
                    if (!reasonOk)
                        return false;

                    // Copies the text the dialog wrote into the shared holder onto the entity, so
                    // it travels with the base save. The flag below is handed on to the overlay
                    // save.
                    Entity.ReasonForChange = ReasonForChange.ReasonForChange;
                    reasonForChangeAsked = true;
                }
                else
                {
                    // Cleared so that a reason left from an earlier save is not sent with changes
                    // that are not audited.
                    Entity.ReasonForChange = null;
                }

                if (success)
                    success = await base.Save();
            }

            // Overlays are saved only when the entity save succeeded or when there were no entity
            // changes at all. A failed entity save leaves overlay changes pending.
            if (AnalysisViewModel?.HasPendingOverlayChanges == true)
            {
                if (success)
                    success = await SaveCurrentOverlays(reasonForChangeAsked);
            }

            return success;
        }

        /// <summary>
        /// While CanStartProcess is running, save, save-as, close and read access are all
        /// withdrawn. The IsCheckingProcess setter raises notifications for all four.
        /// </summary>
        public override bool HasAccessSave => base.HasAccessSave && !IsCheckingProcess;

        public override bool HasAccessSaveAs => base.HasAccessSaveAs && !IsCheckingProcess;

        public override bool HasAccessClose => base.HasAccessClose && !IsCheckingProcess;

        public override bool HasAccessRead => base.HasAccessRead && !IsCheckingProcess;

        /// <summary>
        /// Shows the reason dialog bound to the shared ReasonForChange and returns false when the
        /// user dismisses it.
        /// </summary>
        public async Task<bool> AskReasonForChange()
        {
            var viewModel = new ReasonForChangeViewModel(ReasonForChange);

            if (!await DialogProvider.ShowDialog(viewModel, this))
                return false;

            return true;
        }

        /// <summary>
        /// Automatic equation run at save or close, also handed to the analysis tab. It is skipped
        /// after a run with no later parameter edit, when the equations feature is off, or without
        /// update access. It also needs the always-execute user setting and pending analysis
        /// changes.
        /// </summary>
        private async Task ExecuteEquationBeforeSave()
        {
            if (AlreadyExecutedEquation ||
                !Permissions.HasFeature(BestmixFeature.UseEquations) || !HasAccessUpdate)
                return;

            var equationsAlwaysExecute = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name)
                .FromJson<bool?>() ?? false;

            if (!equationsAlwaysExecute) return;

            if (HasPendingAnalysisChanges)
                await ExecuteEquation(true);
        }

        /// <summary>
        /// Maps the template's default tab name to a tab view model. A hidden tab falls back to the
        /// general tab, and a name matching no case activates nothing.
        /// </summary>
        protected async Task ActivateDefaultTab()
        {
            switch (IngredientTemplate.TemplateSettings.TabSettings.DefaultTabName)
            {
                case "General":
                    await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Analysis":
                    if (IsAnalysisVisible)
                        await this.ActivateItemAsync(AnalysisViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Parameters":
                    if (IsParametersVisible)
                        await this.ActivateItemAsync(ParameterValuesViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Coefficients":
                    if (IsCoefficientsVisible)
                        await this.ActivateItemAsync(CoefficientsViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "EnzymeInformation":
                    // The enzyme tab resolves to the model or cocktail sub-tab according to the
                    // entity's enzyme type. When neither applies, or the tab is hidden, the
                    // general tab opens.
                    if (IsEnzymeInformationVisible && IsEnzymeModel)
                        await this.ActivateItemAsync(EnzymeModelViewModel);
                    else if (IsEnzymeInformationVisible && IsEnzymeCocktail)
                        await this.ActivateItemAsync(EnzymeCocktailViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "GHS":
                    if (IsGhsVisible)
                        await this.ActivateItemAsync(IngredientGhsViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Allergens":
                    if (IsAllergensVisible)
                        await this.ActivateItemAsync(AllergensViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Claims":
                    if (IsClaimsVisible)
                        await this.ActivateItemAsync(ClaimsViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Declaration":
                    if (IsDeclarationVisible)
                        await this.ActivateItemAsync(DeclarationViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Framework":
                    if (IsFrameworkVisible)
                        await this.ActivateItemAsync(FrameworkViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Measures":
                    if (IsMeasuresVisible)
                        await this.ActivateItemAsync(MeasuresViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Sources":
                    if (IsProductSourcesVisible)
                        await this.ActivateItemAsync(ProductSourcesViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
                case "Links":
                    if (IsLinksVisible)
                        await this.ActivateItemAsync(LinkValuesViewModel);
                    else
                        await this.ActivateItemAsync(IngredientGeneralViewModel);
                    break;
            }
        }

        /// <summary>
        /// Aligns tab parts with the current visibility and can be called repeatedly. A part is
        /// created only when its tab is visible and the part is missing. Analysis, parameters,
        /// coefficients, enzyme, GHS, measures and links parts are also removed when their tab
        /// becomes hidden. The general tab is created unconditionally.
        /// </summary>
        protected void AddIngredientEditViewModelParts(bool lockSiteAnalysis, bool lockCustomerAnalysis)
        {
            if (IngredientGeneralViewModel == null)
            {
                IngredientGeneralViewModel = new IngredientGeneralViewModel();
                AddEditViewModelParts([IngredientGeneralViewModel]);
            }

            // The analysis part receives both overlay managers built in OnAfterEntityOpened, the
            // automatic equation step and the entity's site and customer lock flags, so the
            // managers must exist before this runs.
            if (IsAnalysisVisible && AnalysisViewModel == null)
            {
                AnalysisViewModel = new IngredientAnalysisPerfViewModel(_siteOverlayAnalysisManager,
                    _customerOverlayAnalysisManager, ExecuteEquationBeforeSave, lockSiteAnalysis, lockCustomerAnalysis);
                AddEditViewModelParts([AnalysisViewModel]);
            }
            else if (!IsAnalysisVisible && AnalysisViewModel != null)
            {
                RemoveEditViewModelParts([AnalysisViewModel]);
                AnalysisViewModel = null;
            }

            if (IsParametersVisible && ParameterValuesViewModel == null)
            {
                ParameterValuesViewModel = new IngredientParametersViewModel();
                AddEditViewModelParts([ParameterValuesViewModel]);
            }
            else if (!IsParametersVisible && ParameterValuesViewModel != null)
            {
                RemoveEditViewModelParts([ParameterValuesViewModel]);
                ParameterValuesViewModel = null;
            }

            if (IsCoefficientsVisible && CoefficientsViewModel == null)
            {
                CoefficientsViewModel = new IngredientCoefficientsViewModel();
                AddEditViewModelParts([CoefficientsViewModel]);
            }
            else if (!IsCoefficientsVisible && CoefficientsViewModel != null)
            {
                RemoveEditViewModelParts([CoefficientsViewModel]);
                CoefficientsViewModel = null;
            }

            // Only the sub-tab that matches the enzyme type is created; ChangeEnzymeType swaps
            // them when the type changes. When the enzyme tab is hidden, both sub-tabs are
            // removed.
            if (IsEnzymeInformationVisible)
            {
                if (IsEnzymeModel && EnzymeModelViewModel == null)
                {
                    EnzymeModelViewModel = new IngredientEnzymeModelViewModel();
                    AddEditViewModelParts([EnzymeModelViewModel]);
                }
                else if (IsEnzymeCocktail && EnzymeCocktailViewModel == null)
                {
                    EnzymeCocktailViewModel = new IngredientEnzymeCocktailViewModel();
                    AddEditViewModelParts([EnzymeCocktailViewModel]);
                }
            }
            else
            {
                if (EnzymeModelViewModel != null)
                {
                    RemoveEditViewModelParts([EnzymeModelViewModel]);
                    EnzymeModelViewModel = null;
                }

                if (EnzymeCocktailViewModel != null)
                {
                    RemoveEditViewModelParts([EnzymeCocktailViewModel]);
                    EnzymeCocktailViewModel = null;
                }
            }

            if (IsGhsVisible && IngredientGhsViewModel == null)
            {
                IngredientGhsViewModel = new IngredientGhsViewModel();
                AddEditViewModelParts([IngredientGhsViewModel]);
            }
            else if (!IsGhsVisible && IngredientGhsViewModel != null)
            {
                RemoveEditViewModelParts([IngredientGhsViewModel]);
                IngredientGhsViewModel = null;
            }

            if (IsAllergensVisible && AllergensViewModel == null)
            {
                AllergensViewModel = new IngredientAllergensViewModel();
                AddEditViewModelParts([AllergensViewModel]);
            }

            if (IsClaimsVisible && ClaimsViewModel == null)
            {
                ClaimsViewModel = new IngredientClaimsViewModel();
                AddEditViewModelParts([ClaimsViewModel]);
            }

            if (IsDeclarationVisible && DeclarationViewModel == null)
            {
                DeclarationViewModel = new IngredientDeclarationViewModel();
                AddEditViewModelParts([DeclarationViewModel]);
            }

            if (IsFrameworkVisible && FrameworkViewModel == null)
            {
                FrameworkViewModel = new IngredientFrameworkViewModel();
                AddEditViewModelParts([FrameworkViewModel]);
            }

            if (IsMeasuresVisible && MeasuresViewModel == null)
            {
                MeasuresViewModel = new MeasuresViewModel<Ingredient>(true, true);
                AddEditViewModelParts([MeasuresViewModel]);
            }
            else if (!IsMeasuresVisible && MeasuresViewModel != null)
            {
                RemoveEditViewModelParts([MeasuresViewModel]);
                MeasuresViewModel = null;
            }

            if (IsProductSourcesVisible && ProductSourcesViewModel == null)
            {
                ProductSourcesViewModel = new IngredientProductSourcesViewModel();
                AddEditViewModelParts([ProductSourcesViewModel]);
            }

            if (IsLinksVisible && LinkValuesViewModel == null)
            {
                LinkValuesViewModel = new IngredientLinkValuesViewModel();
                AddEditViewModelParts([LinkValuesViewModel]);
            }
            else if (!IsLinksVisible && LinkValuesViewModel != null)
            {
                RemoveEditViewModelParts([LinkValuesViewModel]);
                LinkValuesViewModel = null;
            }
        }

        /// <summary>
        /// Re-reads read rights on the entity's current coefficient set and adds or removes the
        /// coefficients tab to match. Instead of appending, the tab goes right after the closest
        /// visible tab before it. Example: parameters tab at index 2 puts coefficients at 3. An
        /// IndexOf of -1 inserts at 0.
        /// </summary>
        public void SetCoefficientsViewModel()
        {
            HasReadRightsOnCoefficientSet =
                Permissions.HasDataPermission(Entity.CoefficientSet, EntityPermission.Read, false);

            if (IsCoefficientsVisible && CoefficientsViewModel == null)
            {
                CoefficientsViewModel = new IngredientCoefficientsViewModel();
                // The entity and the newly-created flag are assigned by hand, because the part is
                // inserted straight into Items here rather than through AddEditViewModelParts.
                CoefficientsViewModel.UpdateEntity(Entity);
                CoefficientsViewModel.IsNewlyCreatedEntity = IsNewlyCreatedEntity;

                var ingredientGeneralViewModelIndex = IsParametersVisible
                    ? Items.IndexOf(ParameterValuesViewModel)
                    : (IsAnalysisVisible
                        ? Items.IndexOf(AnalysisViewModel)
                        : Items.IndexOf(IngredientGeneralViewModel));
                Items.Insert(ingredientGeneralViewModelIndex + 1, CoefficientsViewModel);
            }
            else if (!IsCoefficientsVisible && CoefficientsViewModel != null)
            {
                RemoveEditViewModelParts([CoefficientsViewModel]);
                CoefficientsViewModel = null;
            }
        }

        /// <summary>
        /// Same in-place insertion for the framework tab. It looks backward through declaration,
        /// GHS, enzyme model, coefficients, parameters and analysis to general and inserts after
        /// the first visible one.
        /// </summary>
        public void SetFrameworkViewModel()
        {
            if (IsFrameworkVisible && FrameworkViewModel == null)
            {
                FrameworkViewModel = new IngredientFrameworkViewModel();
                FrameworkViewModel.UpdateEntity(Entity);
                FrameworkViewModel.IsNewlyCreatedEntity = IsNewlyCreatedEntity;

                var ingredientGeneralViewModelIndex = IsDeclarationVisible
                    ? Items.IndexOf(DeclarationViewModel)
                    : (IsGhsVisible
                        ? Items.IndexOf(IngredientGhsViewModel)
                        : (IsEnzymeInformationVisible
                            ? Items.IndexOf(EnzymeModelViewModel)
                            : (IsCoefficientsVisible
                                ? Items.IndexOf(CoefficientsViewModel)
                                : (IsParametersVisible
                                    ? Items.IndexOf(ParameterValuesViewModel)
                                    : IsAnalysisVisible
                                        ? Items.IndexOf(AnalysisViewModel)
                                        : Items.IndexOf(IngredientGeneralViewModel)))));

                Items.Insert(ingredientGeneralViewModelIndex + 1, FrameworkViewModel);
            }
            else if (!IsFrameworkVisible && FrameworkViewModel != null)
            {
                RemoveEditViewModelParts([FrameworkViewModel]);
                FrameworkViewModel = null;
            }
        }

        /// <summary>
        /// Both lock handlers forward the new value to the analysis tab. They dereference
        /// AnalysisViewModel, so they need the analysis tab to exist.
        /// </summary>
        public void LockSiteAnalysisChanged(bool value)
        {
            AnalysisViewModel.LockSiteAnalysisChanged(value);
        }

        public void LockCustomerAnalysisChanged(bool value)
        {
            AnalysisViewModel.LockCustomerAnalysisChanged(value);
        }

        /// <summary>
        /// Builds a per-template key name in the ingredient category from the base name, the
        /// template id and the template domain type name. Example: base name "Grid", template id 12
        /// and type name "T" give "Grid_12_T".
        /// </summary>
        internal NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient,
                $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
        }

        /// <summary>
        /// Overlay update right. It is never granted for an ingredient whose CustomerId is not -1
        /// or when no entity is loaded. It is granted when no overlay is selected, or the selected
        /// overlay's Id is zero or below. Otherwise it depends on update permission on that
        /// overlay.
        /// </summary>
        private bool HasOverlayAccessUpdate()
        {
            if (Entity?.CustomerId != -1)
                return false;

            if (AnalysisViewModel?.OverlayAnalysisManager?.CurrentOverlay == null)
                return true;

            return AnalysisViewModel.OverlayAnalysisManager.CurrentOverlay.Id <= 0 ||
                   Permissions.HasDataPermission(AnalysisViewModel.OverlayAnalysisManager.CurrentOverlay,
                       EntityPermission.Update, false);
        }

        /// <summary>
        /// By precedence this reads "update access OR (read access AND overlay update right)". In
        /// addition the equation must not be blocked by security; a missing equation counts as not
        /// blocked.
        /// </summary>
        public bool CanExecuteEquation =>
            (HasAccessUpdate || HasAccessRead && HasOverlayAccessUpdate()) &&
            Entity?.Equation?.BlockedBySecurity != true;

        /// <summary>
        /// The flag the equation button binds to: like CanExecuteEquation, but also false while
        /// CanStartProcess is checking.
        /// </summary>
        public bool HasAccessRunEquation => !IsCheckingProcess && CanExecuteEquation;

        /* Properties */
        public bool IsAnalysisVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Analysis) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.IngredientTabKey.Analysis
                .Name) == true;

        /// <summary>
        /// Each visibility property combines a function permission with the template's tab setting,
        /// and some add a feature or entity condition. With no template loaded, the
        /// null-conditional chain compared to true gives false, so every tab is hidden.
        /// </summary>
        public bool IsParametersVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Parameters) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.IngredientTabKey.Parameters.Name) ==
            true;

        /// <summary>
        /// Backing field for coefficient set read rights. It is set on open and by
        /// SetCoefficientsViewModel.
        /// </summary>
        private bool _hasReadRightsOnCoefficientSet;

        public bool HasReadRightsOnCoefficientSet
        {
            get => _hasReadRightsOnCoefficientSet;
            set
            {
                if (_hasReadRightsOnCoefficientSet == value) return;
                _hasReadRightsOnCoefficientSet = value;
                OnPropertyChanged(nameof(IsCoefficientsVisible));
                OnPropertyChanged(nameof(HasReadRightsOnCoefficientSet));
            }
        }

        /// <summary>
        /// The coefficients tab also needs read rights on the entity's coefficient set; the setter
        /// of that flag notifies this property.
        /// </summary>
        public bool IsCoefficientsVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Coefficients) &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.IngredientTabKey.Coefficients
                .Name) ==
            true && HasReadRightsOnCoefficientSet;

        /// <summary>
        /// The enzyme information tab additionally needs the enzymes feature. Which sub-tab appears
        /// depends on IsEnzymeModel and IsEnzymeCocktail.
        /// </summary>
        public bool IsEnzymeInformationVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_EnzymeInfo) &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.EnzymeInformation.Name)
            == true && Permissions.HasFeature(BestmixFeature.Enzymes);

        /// <summary>
        /// The GHS tab additionally needs the GHS feature.
        /// </summary>
        public bool IsGhsVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_GHS) &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.IngredientTabKey.GHS.Name) ==
            true && Permissions.HasFeature(BestmixFeature.GHS);

        /// <summary>
        /// The declaration tab additionally needs the declaration feature. OnBeforeEntitySave and
        /// SaveAs validate the declaration only while it is visible.
        /// </summary>
        public bool IsDeclarationVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Declaration) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Declaration.Name) ==
            true && Permissions.HasFeature(BestmixFeature.UseDeclaration);

        public bool IsAllergensVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Allergens) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Allergens.Name) ==
            true;

        public bool IsClaimsVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Claims) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Claims.Name) ==
            true;

        /// <summary>
        /// The framework tab appears only when the entity has a push/pull framework id, so it needs
        /// a loaded entity.
        /// </summary>
        public bool IsFrameworkVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Framework) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Framework.Name) == true &&
            Entity.PushPullFrameworkId.HasValue;

        /// <summary>
        /// The measures tab requires the food feature, which is checked before the permission and
        /// the tab setting.
        /// </summary>
        public bool IsMeasuresVisible =>
            Permissions.HasFeature(BestmixFeature.Food) &&
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Measures) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Measures.Name) ==
            true;

        public bool IsProductSourcesVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Sources) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Sources.Name) == true;

        public bool IsLinksVisible =>
            Permissions.HasFunctionPermission(IngredientEdit_Tab_Links) == true &&
            IngredientTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(
                TabKeys.IngredientTabKey.Links.Name) == true;

        /* ViewModels */

        private IIngredientAnalysisViewModel _analysisViewModel;

        private IngredientGeneralViewModel _ingredientGeneralViewModel;

        public IngredientGeneralViewModel IngredientGeneralViewModel
        {
            get => _ingredientGeneralViewModel;
            set
            {
                if (Equals(_ingredientGeneralViewModel, value)) return;
                _ingredientGeneralViewModel = value;
                OnPropertyChanged(nameof(IngredientGeneralViewModel));
            }
        }

        /// <summary>
        /// The setter also notifies both equation flags, because CanExecuteEquation reaches the
        /// overlay manager through this view model.
        /// </summary>
        public IIngredientAnalysisViewModel AnalysisViewModel
        {
            get => _analysisViewModel;
            private set
            {
                if (Equals(_analysisViewModel, value)) return;
                _analysisViewModel = value;
                OnPropertyChanged(nameof(CanExecuteEquation));
                OnPropertyChanged(nameof(HasAccessRunEquation));
                OnPropertyChanged(nameof(AnalysisViewModel));
            }
        }

        /// <summary>
        /// Most tab view models below have private setters, so only this class's part methods
        /// create or clear them. The general and GHS parts have public setters.
        /// </summary>
        private IngredientParametersViewModel _parameterValuesViewModel;

        public IngredientParametersViewModel ParameterValuesViewModel
        {
            get => _parameterValuesViewModel;
            private set
            {
                if (Equals(_parameterValuesViewModel, value)) return;
                _parameterValuesViewModel = value;
                OnPropertyChanged(nameof(ParameterValuesViewModel));
            }
        }

        private IIngredientCoefficientsViewModel _coefficientsViewModel;

        public IIngredientCoefficientsViewModel CoefficientsViewModel
        {
            get => _coefficientsViewModel;
            private set
            {
                if (Equals(_coefficientsViewModel, value)) return;
                _coefficientsViewModel = value;
                OnPropertyChanged(nameof(CoefficientsViewModel));
            }
        }

        private IIngredientEnzymeModelViewModel _enzymeModelViewModel;

        public IIngredientEnzymeModelViewModel EnzymeModelViewModel
        {
            get => _enzymeModelViewModel;
            private set
            {
                if (Equals(_enzymeModelViewModel, value)) return;
                _enzymeModelViewModel = value;
                OnPropertyChanged(nameof(EnzymeModelViewModel));
            }
        }

        private IIngredientEnzymeCocktailViewModel _enzymeCocktailViewModel;

        public IIngredientEnzymeCocktailViewModel EnzymeCocktailViewModel
        {
            get => _enzymeCocktailViewModel;
            private set
            {
                if (Equals(_enzymeCocktailViewModel, value)) return;
                _enzymeCocktailViewModel = value;
                OnPropertyChanged(nameof(EnzymeCocktailViewModel));
            }
        }

        private IIngredientAllergensViewModel _allergensViewModel;

        public IIngredientAllergensViewModel AllergensViewModel
        {
            get => _allergensViewModel;
            private set
            {
                if (Equals(_allergensViewModel, value)) return;
                _allergensViewModel = value;
                OnPropertyChanged(nameof(AllergensViewModel));
            }
        }

        private IIngredientClaimsViewModel _claimsViewModel;

        public IIngredientClaimsViewModel ClaimsViewModel
        {
            get => _claimsViewModel;
            private set
            {
                if (Equals(_claimsViewModel, value)) return;
                _claimsViewModel = value;
                OnPropertyChanged(nameof(ClaimsViewModel));
            }
        }

        private IIngredientDeclarationViewModel _declarationViewModel;

        public IIngredientDeclarationViewModel DeclarationViewModel
        {
            get => _declarationViewModel;
            private set
            {
                if (Equals(_declarationViewModel, value)) return;
                _declarationViewModel = value;
                OnPropertyChanged(nameof(DeclarationViewModel));
            }
        }

        private IngredientFrameworkViewModel _frameworkViewModel;

        public IngredientFrameworkViewModel FrameworkViewModel
        {
            get => _frameworkViewModel;
            private set
            {
                if (Equals(_frameworkViewModel, value)) return;
                _frameworkViewModel = value;
                OnPropertyChanged(nameof(FrameworkViewModel));
            }
        }

        private MeasuresViewModel<Ingredient> _measuresViewModel;

        public MeasuresViewModel<Ingredient> MeasuresViewModel
        {
            get => _measuresViewModel;
            private set
            {
                if (Equals(_measuresViewModel, value)) return;
                _measuresViewModel = value;
                OnPropertyChanged(nameof(MeasuresViewModel));
            }
        }

        private IIngredientProductSourcesViewModel _productSourcesViewModel;

        public IIngredientProductSourcesViewModel ProductSourcesViewModel
        {
            get => _productSourcesViewModel;
            private set
            {
                if (Equals(_productSourcesViewModel, value)) return;
                _productSourcesViewModel = value;
                OnPropertyChanged(nameof(ProductSourcesViewModel));
            }
        }

        private IngredientLinkValuesViewModel _linkValuesViewModel;

        public IngredientLinkValuesViewModel LinkValuesViewModel
        {
            get => _linkValuesViewModel;
            private set
            {
                if (Equals(_linkValuesViewModel, value)) return;
                _linkValuesViewModel = value;
                OnPropertyChanged(nameof(LinkValuesViewModel));
            }
        }

        private IngredientGhsViewModel _ingredientGhsViewModel;

        public IngredientGhsViewModel IngredientGhsViewModel
        {
            get => _ingredientGhsViewModel;
            set
            {
                if (Equals(_ingredientGhsViewModel, value)) return;
                _ingredientGhsViewModel = value;
                OnPropertyChanged(nameof(IngredientGhsViewModel));
            }
        }

        /* Promises */
        public bool IsCheckingProcess
        {
            get => _isCheckingProcess;
            // Notifies every access flag that depends on this value, then the base access
            // notifications. The toolbar can then disable save, close and equation buttons while a
            // process check runs.
            set
            {
                if (_isCheckingProcess == value) return;
                _isCheckingProcess = value;

                OnPropertyChanged(nameof(HasAccessSave));
                OnPropertyChanged(nameof(HasAccessSaveAs));
                OnPropertyChanged(nameof(HasAccessClose));
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(CanExecuteEquation));
                OnPropertyChanged(nameof(HasAccessRunEquation));
                OnPropertyChanged(nameof(IsCheckingProcess));

                NotifyHasAccessProperties();
            }
        }

        /// <summary>
        /// Adds the run-equation flag to the base access notifications, because that flag depends
        /// on access state held here as well as in the base class.
        /// </summary>
        public override void NotifyHasAccessProperties()
        {
            NotifyOfPropertyChange(nameof(HasAccessRunEquation));
            base.NotifyHasAccessProperties();
        }

        /// <summary>
        /// Set at the end of a completed ExecuteEquation and reset by ParameterValueEdited.
        /// ExecuteEquationBeforeSave reads it to skip repeat runs.
        /// </summary>
        public bool AlreadyExecutedEquation
        {
            get => _alreadyExecutedEquation;
            set
            {
                if (_alreadyExecutedEquation == value) return;
                _alreadyExecutedEquation = value;
                OnPropertyChanged(nameof(AlreadyExecutedEquation));
            }
        }

        /// <summary>
        /// Save reads the pending-change flags below to decide whether an audit reason is needed,
        /// and ClearPendingChanges resets them after a reload. ProcessSamples sets the analysis
        /// flag itself.
        /// </summary>
        private bool _hasPendingAnalysisChanges;

        public bool HasPendingAnalysisChanges
        {
            get => _hasPendingAnalysisChanges;
            set
            {
                if (_hasPendingAnalysisChanges == value) return;
                _hasPendingAnalysisChanges = value;
                OnPropertyChanged(nameof(HasPendingAnalysisChanges));
            }
        }

        private bool _hasPendingParameterChanges;

        public bool HasPendingParameterChanges
        {
            get => _hasPendingParameterChanges;
            set
            {
                if (_hasPendingParameterChanges == value) return;
                _hasPendingParameterChanges = value;
                OnPropertyChanged(nameof(HasPendingParameterChanges));
            }
        }

        private bool _hasPendingAllergensChanges;

        public bool HasPendingAllergensChanges
        {
            get => _hasPendingAllergensChanges;
            set
            {
                if (_hasPendingAllergensChanges == value) return;
                _hasPendingAllergensChanges = value;
                OnPropertyChanged(nameof(HasPendingAllergensChanges));
            }
        }

        private bool _hasPendingClaimsChanges;

        public bool HasPendingClaimsChanges
        {
            get => _hasPendingClaimsChanges;
            set
            {
                if (_hasPendingClaimsChanges == value) return;
                _hasPendingClaimsChanges = value;
                OnPropertyChanged(nameof(HasPendingClaimsChanges));
            }
        }

        private bool _hasPendingRehydrationFactorsChanges;
        /// <summary>
        /// Both declaration sub-flags raise a notification for the derived
        /// HasPendingDeclarationChanges as well as for themselves.
        /// </summary>
        public bool HasPendingRehydrationFactorsChanges
        {
            get => _hasPendingRehydrationFactorsChanges;
            set
            {
                if (_hasPendingRehydrationFactorsChanges == value) return;
                _hasPendingRehydrationFactorsChanges = value;
                OnPropertyChanged(nameof(HasPendingDeclarationChanges));
                OnPropertyChanged(nameof(HasPendingRehydrationFactorsChanges));
            }
        }

        private bool _hasPendingDeclarationGridChanges;
        public bool HasPendingDeclarationGridChanges
        {
            get => _hasPendingDeclarationGridChanges;
            set
            {
                if (_hasPendingDeclarationGridChanges == value) return;
                _hasPendingDeclarationGridChanges = value;
                OnPropertyChanged(nameof(HasPendingDeclarationChanges));
                OnPropertyChanged(nameof(HasPendingDeclarationGridChanges));
            }
        }

        /// <summary>
        /// The declaration counts as changed when either the rehydration factors or the declaration
        /// grid has pending changes. Save audits this combined value.
        /// </summary>
        public bool HasPendingDeclarationChanges =>
            HasPendingRehydrationFactorsChanges || HasPendingDeclarationGridChanges;

        /// <summary>
        /// Read and then cleared by ShowInitialTab, so it affects only one open.
        /// </summary>
        private bool _showDeclarationTabOnOpen;

        public bool ShowDeclarationTabOnOpen
        {
            get => _showDeclarationTabOnOpen;
            set
            {
                if (_showDeclarationTabOnOpen == value) return;
                _showDeclarationTabOnOpen = value;
                OnPropertyChanged(nameof(ShowDeclarationTabOnOpen));
            }
        }

        /// <summary>
        /// Consumed by ClearPendingChanges on the next refresh, where it limits clearing to the
        /// declaration grid flag.
        /// </summary>
        private bool _onlyDeclarationSaved;

        public bool OnlyDeclarationSaved
        {
            get => _onlyDeclarationSaved;
            set
            {
                if (_onlyDeclarationSaved == value) return;
                _onlyDeclarationSaved = value;
                OnPropertyChanged(nameof(OnlyDeclarationSaved));
            }
        }

        /// <summary>
        /// Same CustomerId -1 test used by the overlay, price and origin checks. It is false when
        /// no entity is loaded.
        /// </summary>
        public bool IsNotCustomerSpecific => Entity?.CustomerId == -1;

        /// <summary>
        /// The site prices button needs an ingredient that is not customer-specific, the
        /// manage-sites feature and the site prices permission. The button re-evaluates this
        /// dynamically.
        /// </summary>
        public bool ShowSitePricesButton =>
            IsNotCustomerSpecific &&
            Permissions.HasFeature(BestmixFeature.ManageSites) && Permissions.HasFunctionPermission(
                BestmixFunctionPermission.IngredientFunction_SitePrices);

        public bool ShowCustomerPricesButton =>
            IsNotCustomerSpecific &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerPrices);

        public bool HasFunctionPushFrameworkValues =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_PushFrameworkValues);

        public bool HasFunctionCompareIngredient =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CompareIngredient);

        /// <summary>
        /// Builds the toolbar. Numbered groups position the buttons; group 45 is the right-side
        /// menu holding overlay, price, production parameter and origin buttons. Visibility is
        /// mostly fixed at build time from features and permissions, while the enabled state is
        /// evaluated through lambdas.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            var rightSideMenu = buttonGroupsCollection.GetOrCreateGroupWithPriority(45);

            // The customer list is fetched once. existingCustomers is true if any customer with an
            // Id other than -1 exists, and the customer overlay and customer price conditions
            // capture it. It therefore reflects the list as it was when the bar was built.
            var customers = await ApiClient.GetListObjects<ListCustomer>();
            var existingCustomers = customers.Any(x => x.Id != -1);

            // Both the equation command's can-execute and the button's enabled state follow
            // HasAccessRunEquation. The button is shown only with the equations feature and the
            // calculate permission.
            buttonGroupsCollection.AddToSpecificGroup(40,
                new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation,
                        CommandBuilder.CreateAsync(async () => await ExecuteEquation(false),
                            () => HasAccessRunEquation),
                        () => HasAccessRunEquation, 170)
                    .WithIsVisible(
                        Permissions.HasFeature(BestmixFeature.UseEquations) &&
                        Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_Calculate)));

            // The push button is always enabled; ShowPushFrameworkWizard checks the framework and
            // the rights itself. The button is added only when the user has the push permission.
            var pushFrameworkButton = new NorrorelMenuButton(BestmixToken.Button_Push,
                BestmixImage.PushIngredient, CommandBuilder.CreateAsync(ShowPushFrameworkWizard),
                () => true, 190);

            if (HasFunctionPushFrameworkValues) buttonGroupsCollection.AddToSpecificGroup(60, pushFrameworkButton);

            var configurationButtonCreator = new ConfigurationButtonCreator();

            // The item report is bound to Ctrl+R and the overview report to Ctrl+D. Both commands
            // run with the focus cleaner.
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ItemReport))
                buttonGroupsCollection.AddToSpecificGroup(70,
                    new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report,
                        CommandBuilder.CreateAsync(async () => await ShowReportWizard(true), null, Key.R,
                            ModifierKeys.Control, useFocusCleanerDuringCommand: true),
                        () => true, 210));

            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_OverviewReport))
                buttonGroupsCollection.AddToSpecificGroup(70,
                    new NorrorelMenuButton(BestmixToken.UILabel_OverviewReport, BestmixImage.OverviewReports,
                        CommandBuilder.CreateAsync(async () => await ShowReportWizard(false), null, Key.D,
                            ModifierKeys.Control, useFocusCleanerDuringCommand: true),
                        () => true, 220));

            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_AuditTrail))
                buttonGroupsCollection.AddToSpecificGroup(70,
                    new NorrorelMenuButton(NorrorelTranslateToken.UILabel_AuditTrail, NorrorelImage.AuditTrail,
                        CommandBuilder.CreateAsync(ShowAuditTrail, () => Entity != null),
                        () => true, 220));

            // Sample processing can execute only outside view mode and needs read access to be
            // enabled.
            buttonGroupsCollection.AddToSpecificGroup(100,
                new NorrorelMenuButton(BestmixToken.UILabel_SampleProcessing, BestmixImage.Sample,
                        CommandBuilder.CreateAsync(ProcessSamples, () => !IsViewMode),
                        () => HasAccessRead, 221)
                    .WithIsVisible(
                        Permissions.HasFeature(BestmixFeature.SampleProcessing) &&
                        Permissions.HasFunctionPermission(
                            BestmixFunctionPermission.IngredientFunction_SpBasis)));

            if (HasFunctionCompareIngredient)
                buttonGroupsCollection.AddToSpecificGroup(100,
                    new NorrorelMenuButton(BestmixToken.UiLabel_CompareIngredient,
                        BestmixImage.CompareReport,
                        CommandBuilder.CreateAsync(ShowCompareIngredientModal, () => true),
                        () => HasAccessRead, 221));

            // A dropdown with no command of its own. Its children open the single-site overlay
            // dialog and the multi-site window. The parent and both children share the
            // manage-sites and site-analysis visibility condition.
            _siteOverlayButton = new NorrorelMenuButton(BestmixToken.BatchProcessing_IngredientSiteOverlayAnalysis,
                BestmixImage.SiteAnalysis, null, () => HasAccessRead)
            {
                Type = NorrorelMenuButton.ButtonType.Dropdown
            };

            _siteOverlayButton.Add(
                new NorrorelMenuButton(
                        BestmixToken.Button_OverlayPerEntity.WithParams(BestmixDomainType.Site.TranslateToken
                            .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), null,
                        CommandBuilder.CreateAsync(
                            async () =>
                                await ShowIngredientOverlay<ListSite, IngredientSiteOverlay,
                                    ListIngredientSiteOverlay>(BestmixDomainType.Site,
                                    BestmixToken.BatchProcessing_IngredientSiteOverlayAnalysis),
                            () => IsNotCustomerSpecific),
                        () => HasAccessRead)
                    {
                        AutomationTokenParams = new List<NorrorelTranslateToken> { BestmixDomainType.Site.TranslateToken }
                    }
                    .WithIsVisible(Permissions.HasFeature(BestmixFeature.ManageSites) &&
                                   Permissions.HasFunctionPermission(BestmixFunctionPermission
                                       .IngredientFunction_SiteAnalysis)));

            var siteOverlayButtonAll = new NorrorelMenuButton(BestmixToken.Button_OverlayMultipleSites, null,
                CommandBuilder.CreateAsync(async () =>
                        await ShowOverlaysMultipleSites(BestmixDomainType.Site,
                            BestmixToken.BatchProcessing_IngredientSiteOverlayAnalysis), () => IsNotCustomerSpecific),
                () => HasAccessRead);

            _siteOverlayButton.Add(
                siteOverlayButtonAll.WithIsVisible(
                    Permissions.HasFeature(BestmixFeature.ManageSites) &&
                    Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.IngredientFunction_SiteAnalysis))
            );

            // The priorities set here, 171 to 176, order the right-side buttons: production
            // parameters, site overlays, customer overlays, base prices, site prices, customer
            // prices.
            _siteOverlayButton.Priority = 172;

            rightSideMenu.Add(_siteOverlayButton.WithIsVisible(
                Permissions.HasFeature(BestmixFeature.ManageSites) && Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.IngredientFunction_SiteAnalysis)));

            _customerOverlayButton = new NorrorelMenuButton(BestmixToken.BatchProcessing_IngredientCustomerOverlayAnalysis,
                BestmixImage.CustomerAnalysis, null, () => HasAccessRead)
            {
                Type = NorrorelMenuButton.ButtonType.Dropdown
            };

            // The per-customer overlay entry also requires existing customers, whereas the
            // multiple-customers entry below only needs a non-customer-specific ingredient.
            _customerOverlayButton.Add(
                new NorrorelMenuButton(
                        BestmixToken.Button_OverlayPerEntity.WithParams(BestmixDomainType.Customer.TranslateToken
                            .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), null,
                        CommandBuilder.CreateAsync(async () => await ShowIngredientOverlay<ListCustomer,
                                IngredientCustomerOverlay, ListIngredientCustomerOverlay>(BestmixDomainType.Customer,
                                BestmixToken.BatchProcessing_IngredientCustomerOverlayAnalysis),
                            () => IsNotCustomerSpecific && existingCustomers),
                        () => HasAccessRead)
                    {
                        AutomationTokenParams =
                            new List<NorrorelTranslateToken> { BestmixDomainType.Customer.TranslateToken }
                    }
                    .WithIsVisible(Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.IngredientFunction_CustomerAnalysis)));

            var customerOverlayButtonAll = new NorrorelMenuButton(BestmixToken.Button_OverlayMultipleCustomers,
                null,
                CommandBuilder.CreateAsync(async () =>
                        await ShowOverlaysMultipleCustomers(BestmixDomainType.Customer,
                            BestmixToken.BatchProcessing_IngredientCustomerOverlayAnalysis),
                    () => IsNotCustomerSpecific),
                () => HasAccessRead);

            _customerOverlayButton.Add(
                customerOverlayButtonAll.WithIsVisible(Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.IngredientFunction_CustomerAnalysis))
            );

            _customerOverlayButton.Priority = 173;

            rightSideMenu.Add(_customerOverlayButton.WithIsVisible(Permissions.HasFunctionPermission(
                BestmixFunctionPermission.IngredientFunction_CustomerAnalysis)));

            // Price buttons are left out when the ingredient is opened from within a formula.
            if (!IsOpenedFromWithinFormula)
            {
                var pricelistButton = configurationButtonCreator
                    .CreateNewButtonForDetailSubTypeWithImmediateProcessing<Ingredient>(this,
                        BestmixDomainType.IngredientPricelist, BestmixImage.IngredientPriceList,
                        BestmixDomainType.Ingredient, null, null, () => true);
                pricelistButton.Priority = 174;

                rightSideMenu.Add(pricelistButton.WithIsVisible(Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.IngredientFunction_BasePrices)));

                var sitePricesButton = configurationButtonCreator
                    .CreateNewButtonForDetailSubTypeWithImmediateProcessing<Ingredient>(this,
                        BestmixDomainType.IngredientPricelist, BestmixImage.SitePrice,
                        BestmixDomainType.Ingredient, BestmixDomainType.Site, null, () => IsNotCustomerSpecific);
                sitePricesButton.Priority = 175;
                // Visibility is re-evaluated dynamically because it depends on the loaded entity's
                // customer. The customer prices button below also depends on existing customers.
                sitePricesButton.WithDynamicIsVisible(() => ShowSitePricesButton);

                rightSideMenu.Add(sitePricesButton);

                var customerPricesButton = configurationButtonCreator
                    .CreateNewButtonForDetailSubTypeWithImmediateProcessing<Ingredient>(this,
                        BestmixDomainType.IngredientPricelist, BestmixImage.CustomerPrice,
                        BestmixDomainType.Ingredient, BestmixDomainType.Customer, null,
                        () => IsNotCustomerSpecific && existingCustomers);
                customerPricesButton.Priority = 176;
                customerPricesButton.WithDynamicIsVisible(() => ShowCustomerPricesButton);

                rightSideMenu.Add(customerPricesButton);
            }

            // Production parameters configuration per site. It is always enabled and shown only
            // with the production parameters permission.
            var ingredientEditConfigSetting = configurationButtonCreator
                .CreateNewButtonForDetailMainTypeWithImmediateProcessing<Ingredient>(this,
                    BestmixDomainType.Ingredient, BestmixImage.ProductionParameters, BestmixDomainType.Site,
                    null, BestmixConfigurationCustomType.ProductionProperties, () => true);
            ingredientEditConfigSetting.Priority = 171;

            rightSideMenu.Add(ingredientEditConfigSetting.WithIsVisible(Permissions.HasFunctionPermission(
                BestmixFunctionPermission.IngredientFunction_ProdParameters)));

            // The site origins button is enabled and visible only for ingredients that are not
            // customer-specific. The customer origins button below is enabled through
            // CanEditCustomerOrigin.
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteOrigins))
            {
                var editSiteOriginsButton = new NorrorelMenuButton(BestmixToken.Button_SiteOrigins,
                    BestmixDomainType.IngredientSiteOrigin.Image,
                    CommandBuilder.CreateAsync(EditIngredientSiteOrigins,
                        () => Entity?.CustomerId == -1),
                    () => HasAccessRead, 177);

                editSiteOriginsButton.WithDynamicIsVisible(() => IsNotCustomerSpecific);

                rightSideMenu.Add(editSiteOriginsButton);
            }

            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerOrigins))
            {
                var editCustomerOriginsButton = new NorrorelMenuButton(
                    BestmixToken.Button_CustomerOrigins,
                    BestmixDomainType.IngredientCustomerOrigin.Image,
                    CommandBuilder.CreateAsync(EditIngredientCustomerOrigins, CanEditCustomerOrigin),
                    () => HasAccessRead, 178);

                rightSideMenu.Add(editCustomerOriginsButton);
            }
        }

        /// <summary>
        /// Compare flow. Unsaved entity changes are handled first, with RevertChanges as the
        /// discard action. Overlay changes then get their own save-or-revert prompt. After the
        /// dialog, the ingredient reloads only if the dialog asks for it.
        /// </summary>
        private async Task ShowCompareIngredientModal()
        {
            if (await base.HasPendingChanges())
            {
                var proceedWithDiscardChanges =
                    await HandlePendingChanges(null, RevertChanges);
                if (!proceedWithDiscardChanges) return;
            }

            await SaveOrRevertOverlay();

            var viewModel = new CompareIngredientViewModel(this)
            {
                TabManager = TabManager
            };

            await DialogProvider.ShowDialog(viewModel, this);

            if (viewModel.RefreshSourceIngredient)
                await RefreshData();
        }

        /// <summary>
        /// Pending entity changes are handled first, with revert as the discard action, so the
        /// audit trail shows stored data. A true dialog result reloads the ingredient.
        /// </summary>
        private async Task ShowAuditTrail()
        {
            if (await base.HasPendingChanges())
            {
                var proceedWithDiscardChanges =
                    await HandlePendingChanges(null,
                        RevertChanges); // Do not save any pending changes in equation, because we need the result now
                if (!proceedWithDiscardChanges) return;
            }

            var viewModel = new IngredientAuditTrailViewModel(Entity, _auditSessionHelper, IsViewMode)
            {
                TabManager = TabManager
            };
            if (await DialogProvider.ShowDialog(viewModel, this))
                await RefreshData();
        }

        /// <summary>
        /// Customer origins are editable for ingredients that are not customer-specific. For a
        /// customer-specific ingredient, update permission on customer origins for that customer id
        /// is required. Without an entity this returns false.
        /// </summary>
        private bool CanEditCustomerOrigin()
        {
            if (Entity != null)
                return Entity.CustomerId == -1 || this.Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(
                    Entity.Customer,
                    BestmixDomainType.IngredientCustomerOrigin, nameof(Entity.CustomerId),
                    Entity.CustomerId.ToString(), EntityPermission.Update);
            return false;
        }

        /// <summary>
        /// Both origin editors open in a window and inherit the screen's view mode, so they stay
        /// read-only when this screen is.
        /// </summary>
        private Task EditIngredientSiteOrigins()
        {
            var viewModel = new EditIngredientSiteOriginViewModel(Entity)
            {
                IsViewMode = IsViewMode
            };

            return DialogProvider.ShowWindow(viewModel, true, this);
        }

        private Task EditIngredientCustomerOrigins()
        {
            var viewModel = new EditIngredientCustomerOriginViewModel(Entity)
            {
                IsViewMode = IsViewMode
            };

            return DialogProvider.ShowWindow(viewModel, true, this);
        }

        private async Task<IEnumerable<int>> GetNutrients()
        {
            return (await ApiClient.GetListObjects<ListNutrient>())
                .Where(n => n.HasReadPermission).Select(n => n.Id).ToList();
        }

        private async Task ExecuteEquation(bool isAutomaticallyCalled)
        {
            //Check De keuze checkbox en een equation gekozen:
            var alternativeEquationId = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name)
                .FromJson<int?>();

            // With neither the ingredient's equation nor the user-setting alternative there is
            // nothing to run. Automatic runs show a hideable information dialog, while manual runs
            // show a warning box.
            var doShowNoEquationSelectedMessage =
                Entity.EquationId == null && alternativeEquationId == null;

            if (doShowNoEquationSelectedMessage)
            {
                if (isAutomaticallyCalled)
                {
                    DialogProvider.ShowHideableDialog(this, BestmixDomainType.Ingredient.TranslateToken,
                        BestmixToken.MsgBox_NoEquationRun,
                        BestmixToken.MsgBox_NoEquationTitle, MsgBoxButton.Ok, MsgBoxImage.Information);
                }
                else
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected,
                        BestmixToken.MsgBox_TitleWarning, MsgBoxButton.Ok, MsgBoxImage.Hand);
                }

                return;
            }

            // Checked after the no-equation message, so a missing equation is reported even to a
            // user without run rights.
            if (!CanExecuteEquation)
                return;

            try
            {
                // This user setting decides whether a simulation result is shown for confirmation
                // before the real run.
                var mustShowShowIntermediateScreen = UserSettingsService.Data
                    .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen
                        .Name).FromJson<bool?>() ?? false;

                var hasCalledEquation = true;
                Dictionary<IDomainObject, IngredientEquationResultWrapper> results;

                if (mustShowShowIntermediateScreen)
                {
                    // Simulation run on the ingredient alone. Results are keyed by domain object,
                    // and the overlay result is added under the current overlay.
                    results = await ExecuteEquation([Entity], true, alternativeEquationId);

                    // expectedCount is 1 for the ingredient alone and 2 when an overlay is
                    // selected and its manager is not general-only. A failed overlay run leaves
                    // one result, and the check below stops early. Example: overlay selected and
                    // overlay run failed give 1 result against 2 expected, so no dialog opens.
                    var expectedCount = 1;
                    if (AnalysisViewModel?.OverlayAnalysisManager?.CurrentOverlay != null &&
                        !(AnalysisViewModel.OverlayAnalysisManager.HasGeneralOnly))
                    {
                        var wrapper =
                            await AnalysisViewModel.OverlayAnalysisManager.ExecuteEquation(alternativeEquationId,
                                true);
                        var generalSuccess = !wrapper.IsFailed;

                        if (generalSuccess)
                        {
                            results[AnalysisViewModel.OverlayAnalysisManager
                                .CurrentOverlay] = wrapper;
                        }

                        expectedCount = 2;
                    }

                    if (results.Count != expectedCount) return;

                    var selectedNutrientSelectionTable = await GetNutrientSelectionTableFromUserSettings();

                    // The dialog title uses the ingredient's equation, unless an alternative id is
                    // set; that id is looked up in the equation list. First throws if the id is
                    // not in the list.
                    var equation = Entity.Equation;
                    if (alternativeEquationId != null)
                        equation = (await ApiClient.GetListObjects<ListEquation>()).First(s =>
                            s.Id == alternativeEquationId);

                    var viewModel = GetIngredientEquationResultDialog(results, equation,
                        selectedNutrientSelectionTable, !isAutomaticallyCalled);

                    // The dialog result decides whether the real run follows. Only manual runs get
                    // a cancel button.
                    hasCalledEquation = await DialogProvider.ShowDialog(viewModel, this);
                }

                // The real run happens when no intermediate screen was shown (hasCalledEquation
                // stays true), when the user confirmed, and always for automatic runs.
                if (hasCalledEquation || isAutomaticallyCalled)
                {
                    results = await ExecuteEquation([Entity], false, alternativeEquationId);

                    var expectedCount = 1;
                    if (AnalysisViewModel?.OverlayAnalysisManager?.CurrentOverlay != null &&
                        !(AnalysisViewModel.OverlayAnalysisManager.HasGeneralOnly))
                    {
                        var wrapper =
                            await AnalysisViewModel.OverlayAnalysisManager.ExecuteEquation(alternativeEquationId,
                                false);

                        var generalSuccess = !wrapper.IsFailed;

                        if (generalSuccess)
                        {
                            results[AnalysisViewModel.OverlayAnalysisManager
                                .CurrentOverlay] = wrapper;
                        }

                        expectedCount = 2;
                    }

                    // Stops before touching the analysis tab if the screen started closing during
                    // the awaited calls.
                    if (IsClosing || IsClosed) return;

                    // Refreshes the site and customer overlay analysis views, then the filters
                    // when an overlay is selected, so the new values appear.
                    AnalysisViewModel.RefreshOverlayAnalysis(BestmixOverlayType.Site);
                    AnalysisViewModel.RefreshOverlayAnalysis(BestmixOverlayType.Customer);

                    if (AnalysisViewModel?.OverlayAnalysisManager?.CurrentOverlay != null)
                    {
                        await AnalysisViewModel.RefreshFilters();
                    }

                    // A count mismatch leaves AlreadyExecutedEquation false, so
                    // ExecuteEquationBeforeSave will try again.
                    if (results.Count != expectedCount) return;
                }

                // Reached when all expected results came back, or when a manual run's intermediate
                // dialog was cancelled.
                AlreadyExecutedEquation = true;
            }
            catch (NorrorelException exception)
            {
                // Framework exceptions are passed to the handler instead of propagating to the
                // button command or the save.
                ExceptionHandler.Handle(exception);
            }
        }

        /// <summary>
        /// Runs the equation for each object, as a simulation or for real. A failed response adds
        /// no entry, so callers detect failures by comparing counts.
        /// </summary>
        private async Task<Dictionary<IDomainObject, IngredientEquationResultWrapper>> ExecuteEquation(
            List<IDomainObject> domainObjects, bool simulation, int? alternativeEquationId)
        {
            var results = new Dictionary<IDomainObject, IngredientEquationResultWrapper>();
            // The extra arguments carry whether the batch contains any site overlay.
            var extraArg = new ExecuteEquationExtraArgs(null,
                domainObjects.Any(x => x is IngredientSiteOverlay));
            foreach (var domainObject in domainObjects)
            {
                FunctionResponse response;
                // An ingredient with CustomerId -1 goes through the shared function without extra
                // arguments. Any other object uses the API function with them.
                if (domainObject is Ingredient { CustomerId: -1 })
                    response = await ExecuteSharedFunction(SharedFunction.ExecuteIngredientEquation, domainObject,
                        new FunctionArgument().WithBool(simulation).WithInt(alternativeEquationId));
                else
                    response = await ExecuteFunction(ApiFunction.ExecuteEquation, domainObject,
                        new FunctionArgument().WithBool(simulation).WithInt(alternativeEquationId)
                            .WithJsonObject(extraArg));


                if (response.Success)
                {
                    var wrapper = response.Result.Json.FromJson<IngredientEquationResultWrapper>();
                    results.Add(domainObject, wrapper);
                }
            }

            return results;
        }

        /// <summary>
        /// One result produces the ingredient-only dialog. Otherwise ingredient and current overlay
        /// results are shown side by side, so the dictionary must hold both keys.
        /// </summary>
        private IDialogWrappable GetIngredientEquationResultDialog(
            Dictionary<IDomainObject, IngredientEquationResultWrapper> results, ListEquation equation,
            ListNutrientSelectionTable selectedNutrientSelectionTable, bool withCancelButton)
        {
            if (results.Count == 1)
            {
                return new IngredientEquationOverlayResultDialogViewModel(Entity,
                    results[Entity], selectedNutrientSelectionTable, AnalysisViewModel.NutrientViewName,
                    withCancelButton,
                    BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient.WithParams(
                        equation.Code, equation.DescriptionOrNoDescription, Entity.DisplayValue));
            }
            else
            {
                return new IngredientEquationOverlayResultDialogViewModel(Entity,
                    AnalysisViewModel.OverlayListObject,
                    results[Entity], results[AnalysisViewModel.OverlayAnalysisManager.CurrentOverlay],
                    selectedNutrientSelectionTable, AnalysisViewModel.NutrientViewName, withCancelButton,
                    BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient.WithParams(
                        equation.Code, equation.DescriptionOrNoDescription, Entity.DisplayValue));
            }
        }

        /// <summary>
        /// Opens the report wizard with overlay and working data set context. Report definitions
        /// are limited to the template's current selection, which is reloaded first.
        /// </summary>
        private async Task ShowReportWizard(bool isItemReport)
        {
            var sharedReportConfig = new SharedIngredientItemReportsConfiguration(
                overlayTypeName: AnalysisViewModel?.OverlayTypeName,
                overlayObjectId: AnalysisViewModel?.OverlayListObject?.Id,
                wdsSiteId: Wds.SiteId,
                wdsCustomerId: Wds.CustomerId);

            var selectedIds = new List<int> { Entity.Id };
            var reportWizardHelper =
                new ReportWizardHelper<Ingredient, ListIngredient>(this, sharedReportConfig, isItemReport, this);
            await RefreshTemplateReportDefinitions();

            var reportDefinitionIds = IngredientTemplate.ReportDefinitionSelections
                .Select(rd => rd.ReportDefinitionId)
                .ToList();
            var reportDefinitionFilter =
                new NorrorelFilter<ListReportDefinition>(x => x.Id, reportDefinitionIds, true);
            var ingredientFilter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

            await reportWizardHelper.ShowReportWizard(Entity,
                reportDefinitionFilter,
                reportEntityFilter: ingredientFilter,
                selectedEntityItems: selectedIds);
        }

        /// <summary>
        /// Reloads the template from the server but copies only its report definition selections
        /// into the loaded template, leaving the rest of it as it was.
        /// </summary>
        private async Task RefreshTemplateReportDefinitions()
        {
            var typedId = Entity.GetTemplateTypedId();
            var template =
                (IngredientTemplate)await ApiClient.Get(typedId.DomainType.DomainObjectType, typedId.Id);
            IngredientTemplate.ReportDefinitionSelections = template.ReportDefinitionSelections;
        }

        /// <summary>
        /// Sample processing. It checks that a process may start, prepares the analysis tab,
        /// filters samples by the working customer and then either opens a new ingredient or
        /// reloads this one.
        /// </summary>
        public async Task ProcessSamples()
        {
            if (!await CanStartProcess(BestmixToken.UILabel_SampleProcessing)) return;

            // An analysis tab that is not yet initialised is initialised first, because its
            // nutrient selection table goes into the wizard context.
            if (AnalysisViewModel is { Initialized: false })
                await ((INorrorelViewModel)AnalysisViewModel).OnInitialized();

            var processingWizardConductor = new SampleProcessingWizardConductor<IngredientEditViewModel>(this, ReasonForChange);
            // The sample filter follows the working data set's customer. -2 applies no filter, -1
            // keeps samples whose CustomerId is -1, and any other id keeps samples of -1 or that
            // id. Example: CustomerId 7 keeps customers -1 and 7.
            var sampleFilter = Wds.CustomerId switch
            {
                -2 => null,
                -1 => new NorrorelFilter<ListSample>(x => x.CustomerId, NorrorelFilterOperator.Equal, -1),
                _ => new NorrorelFilter<ListSample>(x => x.CustomerId, [-1, Wds.CustomerId])
            };

            // Preselects the samples already linked to the ingredient and passes the ids of its
            // equation, coefficient set and current nutrient selection table.
            var wizardCtx = new SharedProcessingContext
            {
                OpenedFrom = SampleProcessingWizardOpenedFrom.Ingredient,
                SampleFilter = sampleFilter,
                SelectedSamples = Entity.SampleSelectionValues.Select(s => s.SampleId)
                    .ToList(),
                ProcessingConfiguration =
                {
                    ProcessingIngredientId = Entity.Id,
                    EquationId = Entity.EquationId,
                    CoefficientSetId = Entity.CoefficientSetId,
                    NutrientSelectionTableId = AnalysisViewModel?.NutrientSelectionTable?.Id
                },
                IngredientTemplate = IngredientTemplate
            };
            var processingCompleted = await processingWizardConductor.ShowSampleProcessingWizard(wizardCtx);
            if (processingCompleted)
            {
                // A newly created ingredient opens in its own tab unless the screen was opened
                // inside a formula. Otherwise this ingredient reloads and its analysis is marked
                // changed, so Save treats the analysis as modified.
                if (wizardCtx.ProcessTo == EProcessToIngredient.New &&
                    wizardCtx.NewIngredientId.HasValue && !IsOpenedFromWithinFormula)
                {
                    var vm = new IngredientEditViewModel
                    {
                        TabManager = TabManager
                    };
                    await TabManager.OpenTab(vm, vm.DomainType);
                    await vm.OpenEntity(wizardCtx.NewIngredientId.Value);
                }
                else
                {
                    await RefreshData();
                    HasPendingAnalysisChanges = true;
                }
            }
        }

        /// <summary>
        /// Multi-site overlay management window. When the process may not start, the filters are
        /// refreshed anyway before returning.
        /// </summary>
        private async Task ShowOverlaysMultipleSites(NorrorelDomainType domainType, NorrorelTranslateToken actionTopicToken)
        {
            if (!await CanStartProcess(actionTopicToken))
            {
                await AnalysisViewModel.RefreshFilters();
                return;
            }

            // A locked site analysis, for a user without the ignore-lock permission, shows a
            // warning and stops.
            if (IsLockedAnalysis(domainType)) return;

            var mgmtViewModel =
                new ManageMultipleSiteOverlayAnalysisViewModel(Entity, IngredientTemplate, IsViewMode,
                    ReasonForChange, domainType);

            await DialogProvider.ShowWindow(mgmtViewModel, true, this);

            // after running a new calculation on site level, parent calculation should run again
            await OnAfterNutrientBatchProcessing();
            if (AnalysisViewModel is { IsInitialized: true })
            {
                //Timing can be the problem: In OnInitializedAsync this workload can be executed if the model isn't yet ready.
                await AnalysisViewModel.RefreshFilters();

                // Checks whether any processed site lies in each manager's hierarchy. Example:
                // selected sites {3, 5} and site hierarchy {5, 8} share 5, so the result is true.
                var hasCommonSiteIds =
                    mgmtViewModel.SelectedOverlayEntityIds.Intersect(_siteOverlayAnalysisManager
                        .AllEntitiesFromHierarchy).Any();
                var hasCommonConnectedSiteIds =
                    mgmtViewModel.SelectedOverlayEntityIds.Intersect(_customerOverlayAnalysisManager
                        .AllEntitiesFromHierarchy).Any();

                // Cached overlays are refreshed only when the window reports a parent update and a
                // processed site is in the site hierarchy. In that case the customer cache is also
                // refreshed if a site is in the customer hierarchy. The & operator on bools
                // evaluates both sides.
                if (mgmtViewModel.ShouldUpdateParentAnalysis & hasCommonSiteIds)
                {
                    if (hasCommonSiteIds)
                    {
                        await AnalysisViewModel.RefreshCachedIngredientOverlays(BestmixOverlayType.Site);
                    }

                    if (hasCommonConnectedSiteIds)
                    {
                        await AnalysisViewModel.RefreshCachedIngredientOverlays(BestmixOverlayType.Customer);
                    }
                }
            }
        }

        /// <summary>
        /// Customer version of the management window. The cache is refreshed only when the manager
        /// has a selected customer overlay whose id is among those processed and the window reports
        /// a parent update.
        /// </summary>
        private async Task ShowOverlaysMultipleCustomers(NorrorelDomainType domainType,
            NorrorelTranslateToken actionTopicToken)
        {
            if (!await CanStartProcess(actionTopicToken))
            {
                await AnalysisViewModel.RefreshFilters();
                return;
            }

            if (IsLockedAnalysis(domainType)) return;

            var mgmtViewModel =
                new ManageMultipleCustomerOverlayAnalysisViewModel(Entity, IngredientTemplate, IsViewMode,
                    ReasonForChange, domainType);
            await DialogProvider.ShowWindow(mgmtViewModel, true, this);

            if (_customerOverlayAnalysisManager.SelectedOverlayListObject != null)
            {
                if (AnalysisViewModel is { IsInitialized: true })
                {
                    //Timing can be the problem: In OnInitializedAsync this workload can be executed if the model isn't yet ready.
                    var hasCommonCustomerIds =
                        mgmtViewModel.SelectedOverlayEntityIds.Contains(_customerOverlayAnalysisManager
                            .SelectedOverlayListObject.Id);
                    if (mgmtViewModel.ShouldUpdateParentAnalysis & hasCommonCustomerIds)
                    {
                        await AnalysisViewModel.RefreshCachedIngredientOverlays(BestmixOverlayType.Customer);
                    }
                }
            }

            // after running a new calculation on customer level, parent calculation should run again
            await OnAfterNutrientBatchProcessing();
        }

        /// <summary>
        /// Single overlay dialog for a site or a customer, generic over the list, overlay and
        /// list-overlay types. It receives the ingredient's identity, its template id and the
        /// shared reason holder.
        /// </summary>
        private async Task ShowIngredientOverlay<TList, TOverlay, TListOverlay>(NorrorelDomainType domainType,
            NorrorelTranslateToken actionTopicToken)
            where TList : ListObject
            where TOverlay : IngredientOverlay, new()
            where TListOverlay : ListIngredientOverlay<TOverlay>
        {
            if (!await CanStartProcess(actionTopicToken))
            {
                await AnalysisViewModel.RefreshFilters();
                return;
            }

            if (IsLockedAnalysis(domainType)) return;

            var overlayDialogViewModel = new IngredientOverlayDialogViewModel<TList, TOverlay, TListOverlay>(
                Entity.Id, Entity.Code, Entity.DescriptionOrNoDescription, Entity.GetTemplateTypedId(),
                reasonForChange: ReasonForChange)
            {
                TabManager = TabManager,
                IsViewMode = IsViewMode
            };

            // The handler is attached only while the window is open, so ingredient updates made in
            // the dialog reach this entity, and it is detached afterwards.
            overlayDialogViewModel.IngredientChanged += OnIngredientChanged;
            await DialogProvider.ShowWindow(overlayDialogViewModel, true, this);
            overlayDialogViewModel.IngredientChanged -= OnIngredientChanged;

            if (AnalysisViewModel is { IsInitialized: true })
            {
                //Timing can be the problem: In OnInitializedAsync this workload can be executed if the model isn't yet ready.

                var shouldRefreshSiteOverlay = new HashSet<int> { overlayDialogViewModel.CurrentOverlay.SiteId }
                    .Intersect(_siteOverlayAnalysisManager.AllEntitiesFromHierarchy).Any();
                // Refresh decisions use the dialog's current overlay. The site cache is refreshed
                // if its SiteId is in the site hierarchy. The customer cache is refreshed if that
                // SiteId is in the customer hierarchy or the overlay has a CustomerId other than
                // -1. Filters are refreshed in every initialised case.
                var hasCommonConnectedSiteIds = new HashSet<int> { overlayDialogViewModel.CurrentOverlay.SiteId }
                    .Intersect(_customerOverlayAnalysisManager.AllEntitiesFromHierarchy).Any();
                var shouldRefreshCustomerOverlay = overlayDialogViewModel.CurrentOverlay.CustomerId != -1;

                if (overlayDialogViewModel.ShouldUpdateParentAnalysis)
                {
                    if (shouldRefreshSiteOverlay)
                    {
                        await AnalysisViewModel.RefreshCachedIngredientOverlays(BestmixOverlayType.Site);
                    }

                    if (hasCommonConnectedSiteIds || shouldRefreshCustomerOverlay)
                    {
                        await AnalysisViewModel.RefreshCachedIngredientOverlays(BestmixOverlayType.Customer);
                    }
                }

                await AnalysisViewModel.RefreshFilters();
            }
        }

        private async Task OnIngredientChanged(object sender, IngredientChangedEventArgs ingredientEventArgs)
        {
            // We don't need to reload the ingredient from the server, because it has just been updated.
            // We can use the event arguments to update our local entity and its version/ts

            var sourceIngredient = ingredientEventArgs.Ingredient;
            // The updated ingredient's save data is applied through UpdateWorkingCopyWithSaveData.
            // The version and audit fields are then copied so the local entity matches the saved
            // one.
            var saveData = sourceIngredient.GetGenericSaveData();
            await ApiClient.ExecuteTypedFunction(ApiFunction.UpdateWorkingCopyWithSaveData, Entity,
                saveData);

            Entity.Ts = sourceIngredient.Ts;
            Entity.ModifiedOn = sourceIngredient.ModifiedOn;
            Entity.ModifiedBy = sourceIngredient.ModifiedBy;
            Entity.CreatedOn = sourceIngredient.CreatedOn;
            Entity.CreatedBy = sourceIngredient.CreatedBy;
        }

        /// <summary>
        /// Gate for processes. It sets IsCheckingProcess so save, close and equation access are
        /// withdrawn while deciding. A new, unsaved entity is refused with a message. Pending
        /// changes must be handled with RevertChanges as the discard action. Every return path
        /// resets the flag.
        /// </summary>
        private async Task<bool> CanStartProcess(NorrorelTranslateToken actionTopicToken)
        {
            IsCheckingProcess = true;
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(actionTopicToken
                        .TokenTranslatedValue),
                    BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(actionTopicToken.TokenTranslatedValue));
                IsCheckingProcess = false;
                return false;
            }

            if (await HasPendingChanges())
            {
                var proceedWithDiscardChanges =
                    await HandlePendingChanges(null,
                        RevertChanges); // Do not save any pending changes in equation, because we need the result now
                if (!proceedWithDiscardChanges)
                {
                    IsCheckingProcess = false;
                    return false;
                }
            }

            IsCheckingProcess = false;
            return true;
        }

        private bool IsLockedAnalysis(NorrorelDomainType domainType)
        {
            // The site domain type uses the site lock and its ignore-lock permission. Any other
            // domain type uses the customer ones.
            var lockAnalysis = domainType.Name == BestmixDomainType.Site.Name
                ? Entity.LockSiteAnalysis
                : Entity.LockCustomerAnalysis;
            var functionPermission = domainType.Name == BestmixDomainType.Site.Name
                ? BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis
                : BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis;

            var functionArg = Permissions.HasFunctionPermission(functionPermission);
            // Blocks, after a warning, only when the analysis is locked and the ignore permission
            // is absent.
            if (lockAnalysis && functionArg == false)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_LockOverlays.WithParams(domainType.TranslateToken),
                    BestmixToken.MsgBox_LockOverlaysTitle, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Discards edits by closing the working copy, reopening the ingredient by id, reverting
        /// overlay edits and reloading. The id is read from the old entity while it opens.
        /// </summary>
        public async Task RevertChanges()
        {
            await ApiClient.Close(Entity);
            Entity = await ApiClient.Open<Ingredient>(Entity.Id);
            if (AnalysisViewModel != null)
                await AnalysisViewModel.RevertOverlayChanges();
            await RefreshData();
        }

        /// <summary>
        /// Ingredient-specific form field keys are assigned after the base setup, and depend on
        /// whether the entity was newly created.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Ingredient> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);
            await IngredientHelper.AssignFormFieldKeysToHeaderFormContext(formContext, IsNewlyCreatedEntity);
        }

        /// <summary>
        /// Recomputes the analysis context when the base changes. SetPriceBase does the same, and
        /// both do nothing without an analysis tab.
        /// </summary>
        public async Task SetAnalysisBase()
        {
            if (AnalysisViewModel != null)
                await AnalysisViewModel.UpdateAnalysisContext();
        }

        /// <summary>
        /// Rebuilds the enzyme sub-tab after a type change. Both existing sub-tabs are removed,
        /// then the one matching the new type is created. Nothing happens while the tab is hidden,
        /// and the work completes synchronously.
        /// </summary>
        public Task ChangeEnzymeType()
        {
            if (!IsEnzymeInformationVisible)
                return Task.CompletedTask;

            if (EnzymeModelViewModel != null)
            {
                RemoveEditViewModelParts([EnzymeModelViewModel]);
                EnzymeModelViewModel = null;
            }

            if (EnzymeCocktailViewModel != null)
            {
                RemoveEditViewModelParts([EnzymeCocktailViewModel]);
                EnzymeCocktailViewModel = null;
            }

            if (IsEnzymeModel)
            {
                EnzymeModelViewModel = new IngredientEnzymeModelViewModel();
                AddEditViewModelParts([EnzymeModelViewModel]);
            }
            else if (IsEnzymeCocktail)
            {
                EnzymeCocktailViewModel = new IngredientEnzymeCocktailViewModel();
                AddEditViewModelParts([EnzymeCocktailViewModel]);
            }

            return Task.CompletedTask;
        }

        public async Task SetPriceBase()
        {
            if (AnalysisViewModel != null)
                await AnalysisViewModel.UpdateAnalysisContext();
        }

        private async Task ApplyNutrientSelectionTable()
        {
            if (AnalysisViewModel != null)
                await AnalysisViewModel.ApplyNutrientSelectionTable();
        }

        /// <summary>
        /// Prefers the table already chosen on the analysis tab. Otherwise the stored choice is
        /// used only if a value exists for the per-template key, and the result is null when none
        /// is stored.
        /// </summary>
        private async Task<ListNutrientSelectionTable> GetNutrientSelectionTableFromUserSettings()
        {
            if (AnalysisViewModel?.NutrientSelectionTable != null) return AnalysisViewModel.NutrientSelectionTable;

            var userSettingsKey = GetOrCreateUserTemplateKey(UserSettingKey
                .UserSettingsIngredient_NutrientSelectionTable);
            var possibleNutrientSelectionTables =
                NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientTemplate);

            var opensAsAnalyseValueGrid = UserSettingsService.Data.GetValueForKey(userSettingsKey.Name) != null;
            if (opensAsAnalyseValueGrid)
                return await
                    NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this,
                        possibleNutrientSelectionTables, userSettingsKey);

            return null;
        }

        public async Task OnAfterNutrientBatchProcessing()
        {
            if (AnalysisViewModel != null) await AnalysisViewModel.RefreshFilters();
        }

        /// <summary>
        /// Runs before a comparison. Without a selected overlay it does nothing. With pending
        /// overlay changes the user chooses save or revert. Without pending changes, an initialised
        /// analysis tab is reverted anyway.
        /// </summary>
        private async Task SaveOrRevertOverlay()
        {
            if (AnalysisViewModel?.OverlayListObject == null) return;
            if (AnalysisViewModel?.HasPendingOverlayChanges == true)
            {
                var warningAnswer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveOverlays,
                    NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                    MsgBoxButton.YesNo, MsgBoxImage.Question);

                if (warningAnswer == true)
                    await SaveCurrentOverlays();
                else
                {
                    if (AnalysisViewModel is { IsInitialized: true })
                    {
                        await AnalysisViewModel.RevertOverlayChanges();
                    }
                }
            }
            else
            {
                if (AnalysisViewModel is { IsInitialized: true })
                {
                    await AnalysisViewModel.RevertOverlayChanges();
                }
            }
        }

        /// <summary>
        /// Save-as needs create permission for the domain type and edit mode.
        /// </summary>
        public bool CanSaveAs => HasAccessCreateForDomainType && !IsViewMode;

        /// <summary>
        /// General and customer-specific copies each check create permission limited to that
        /// permission version, and the save-as dialog receives both results.
        /// </summary>
        public bool CanSaveAsNewGeneral => Permissions.HasPermissionForGivenDomainType(DomainType,
            EntityPermission.Create, false, [
                PermissionVersions.HasCustomerPermissionVersion.General.Name
            ]);

        public bool CanSaveAsNewCustomerSpecific => Permissions.HasPermissionForGivenDomainType(DomainType,
            EntityPermission.Create, false, [
                PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            ]);

        /// <summary>
        /// Hidden when opened from within a formula, matching IsOpenedFromWithinFormula's
        /// notification.
        /// </summary>
        public bool SaveAsIsVisible => !IsOpenedFromWithinFormula;

        /// <summary>
        /// The declaration is validated as in a normal save. The dialog calls back with the
        /// customer-specific choice.
        /// </summary>
        public Task<bool> SaveAs()
        {
            if (IsDeclarationVisible && !ValidateDeclaration())
                return Task.FromResult(false);

            var viewModel = new SaveAsIntermediateDialogViewModel<IngredientEditViewModel>(this, isCustomerSpecific =>
                SaveAsCallback(this, isCustomerSpecific), CanSaveAsNewGeneral, CanSaveAsNewCustomerSpecific);
            return DialogProvider.ShowDialog(viewModel);
        }

        /// <summary>
        /// After a successful copy: close the copy's working copy, refresh this screen without the
        /// pending-change message, close this entity, then replace this tab with a new one that
        /// opens the copy. A null copy leaves everything unchanged.
        /// </summary>
        private static async Task SaveAsCallback(IngredientEditViewModel viewModel, bool isCustomerSpecific)
        {
            var copy = await
                CopyFactory.Copy(viewModel, viewModel.Entity, isCustomerSpecific);

            if (copy != null)
            {
                await viewModel.ApiClient.Close(copy);
                await viewModel.RefreshData(false, false);
                await viewModel.CloseEntity();

                var newVm = new IngredientEditViewModel
                {
                    TabManager = viewModel.TabManager
                };

                // ContinueWith opens the new tab after the close task completes; the copy is then
                // opened by id in the new view model.
                await viewModel.TabManager.CloseTab(viewModel).ContinueWith(x =>
                    newVm.TabManager.OpenTab(newVm, newVm.DomainType, copy.Id));

                await newVm.OpenEntity(copy.Id);
            }
        }

        /// <summary>
        /// Push wizard guards: the framework id must be set and readable, and then the normal
        /// process check runs. The two wizard pages share one PushFrameworkSharedState.
        /// </summary>
        private async Task ShowPushFrameworkWizard()
        {
            if (!Entity.PushPullFrameworkId.HasValue)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_IngredientPushFrameworkNotSelected,
                    BestmixToken.UiLabel_PushFramework, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return;
            }

            if (!Entity.PushPullFramework.HasReadPermission)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PushFrameworkNoRights,
                    BestmixToken.UiLabel_PushFramework, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return;
            }

            if (!await CanStartProcess(BestmixToken.UiLabel_PushFramework)) return;

            var sharedState = new PushFrameworkSharedState();

            var wizardPages = new List<IWizardExPageViewModel>
            {
                new PushFrameworkSettingsViewModel(Entity.PushPullFramework, sharedState),
                new PushFrameworkPushViewModel(sharedState, Entity, this)
            };

            // The title combines the translated domain type name with the entity's display value.
            // The window size setting defaults to 1400 by 800.
            var wizardSettings = new WizardExSettings(
                BestmixToken.UiLabel_PushFrameworkValues.WithParams(Entity.GetMappedDomainType().TranslateToken
                    .TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue),
                BestmixImage.PushIngredient,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.Ingredient_PushFramework_Wizard_Window, 1400, 800),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardCtx = new WizardExContext(wizardPages, wizardSettings);

            // The flag is false, so the wizard is not closed automatically on a successful fast
            // finish.
            wizardCtx.CloseWizardOnSuccessFullFastFinish = false;

            await DialogProvider.ShowWizardExtended(wizardCtx, this, true);
        }
    }
}
