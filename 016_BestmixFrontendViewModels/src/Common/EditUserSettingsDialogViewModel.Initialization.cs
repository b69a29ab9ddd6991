/*
 * Initialization half of the user preferences dialog view model. OnInitialized loads layout and
 * window settings, builds the navigation, checks the open tabs for detail screens and ingredient
 * overviews, and then calls InitializeUserSettingsAndForms. That method makes editable copies of
 * the working data set and the local settings. It reads every stored preference with a fallback
 * default and builds one form context per setting group, skipping groups whose visibility flag is
 * off. Read-only labels for version, subscription plan and user options come from the application,
 * the session's license and an API call. Restoring a settings profile reruns the same form setup
 * through a callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.User.ASM;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Management;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

#pragma warning disable CS1591 // Missing XML comment warnings

namespace Bestmix.Frontend.ViewModels.Common
{
    /// <summary>
    /// View model for the 'Edit user preferences' dialog. Holds all settings as form contexts.
    /// </summary>
    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Only the name is stored; AnalysisBase resolves it again on every read.
        /// </summary>
        private string _analysisBaseName;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _ingredientEquationsForm;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _ingredientFilterForm;
        /// <summary>
        /// Null means no nutrient selection table is chosen; NutrientSelectionTable and
        /// IsNutrientSelectionTableSelected are both derived from this value.
        /// </summary>
        private int? _nutrientSelectionTableId;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _procisionDefaultAnalysisOnLotOverview;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _procisionDefaultConstraintTypeForm;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _procisionTakeSnapshotAutomaticallyForm;
        private HasCompositionToggleView _productionOrderCompositionToggleView;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _projectEquationsForm;
        private NorrorelFormContext<EditUserSettingsDialogViewModel> _sampleShowAnalysisValueForm;
        /// <summary>
        /// Assigned once, at the end of OnInitialized, after the subscription options have been
        /// fetched.
        /// </summary>
        private NorrorelTranslateToken _userOptions;
        private UserSettingsProfileRestoreViewModel _userSettingsProfileRestoreViewModel;

        #region public properties

        /// <summary>
        /// Every form property follows the same pattern: the Equals guard skips a change
        /// notification when the same instance is assigned again.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientEquationsForm
        {
            get => _ingredientEquationsForm;
            set
            {
                if (Equals(_ingredientEquationsForm, value)) return;
                _ingredientEquationsForm = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientFilterForm
        {
            get => _ingredientFilterForm;
            set
            {
                if (Equals(_ingredientFilterForm, value)) return;
                _ingredientFilterForm = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationProjectEquationsForm
        {
            get => _projectEquationsForm;
            set
            {
                if (Equals(_projectEquationsForm, value)) return;
                _projectEquationsForm = value;
                OnPropertyChanged();
            }
        }

        public HasCompositionToggleView ProductionOrderCompositionToggleView
        {
            get => _productionOrderCompositionToggleView;
            set
            {
                // An enum compared by value, so assigning the current view does not raise
                // PropertyChanged.
                if (_productionOrderCompositionToggleView == value) return;
                _productionOrderCompositionToggleView = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> ProcisionDefaultConstraintTypeForm
        {
            get => _procisionDefaultConstraintTypeForm;
            set
            {
                if (Equals(_procisionDefaultConstraintTypeForm, value)) return;
                _procisionDefaultConstraintTypeForm = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> ProcisionDefaultAnalysisOnLotOverview
        {
            get => _procisionDefaultAnalysisOnLotOverview;
            set
            {
                if (Equals(_procisionDefaultAnalysisOnLotOverview, value)) return;
                _procisionDefaultAnalysisOnLotOverview = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> ProcisionTakeSnapshotAutomaticallyForm
        {
            get => _procisionTakeSnapshotAutomaticallyForm;
            set
            {
                if (Equals(_procisionTakeSnapshotAutomaticallyForm, value)) return;
                _procisionTakeSnapshotAutomaticallyForm = value;
                OnPropertyChanged();
            }
        }

        public int? NutrientSelectionTableId
        {
            get => _nutrientSelectionTableId;
            set
            {
                // Nullable comparison: null to null counts as equal. A real change notifies the
                // two derived properties as well, so bindings on the table object and the selected
                // flag refresh together with the id.
                if (_nutrientSelectionTableId == value) return;
                _nutrientSelectionTableId = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
                OnPropertyChanged(nameof(IsNutrientSelectionTableSelected));
                OnPropertyChanged(nameof(NutrientSelectionTableId));
            }
        }

        /// <summary>
        /// Looked up in the list object cache on every get, not stored. An id of 5 returns cache
        /// entry 5; a null id returns null without touching the cache.
        /// </summary>
        public ListNutrientSelectionTable NutrientSelectionTable =>
            NutrientSelectionTableId.HasValue
                ? ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>(NutrientSelectionTableId.Value, true)
                : null;

        public bool IsNutrientSelectionTableSelected => NutrientSelectionTableId.HasValue;

        public string AnalysisBaseName
        {
            get => _analysisBaseName;
            set
            {
                // string.Equals is ordinal and case-sensitive, so a change in case alone counts as
                // a change and AnalysisBase is renotified.
                if (string.Equals(_analysisBaseName, value)) return;
                _analysisBaseName = value;
                OnPropertyChanged(nameof(AnalysisBase));
                OnPropertyChanged(nameof(AnalysisBaseName));
            }
        }

        /// <summary>
        /// Recomputed from the name on each access, so it always matches AnalysisBaseName.
        /// </summary>
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        public NorrorelFormContext<EditUserSettingsDialogViewModel> SampleShowAnalysisValueForm
        {
            get => _sampleShowAnalysisValueForm;
            set
            {
                if (Equals(_sampleShowAnalysisValueForm, value)) return;
                _sampleShowAnalysisValueForm = value;
                OnPropertyChanged();
            }
        }

        public UserSettingsProfileRestoreViewModel UserSettingsProfileRestoreViewModel
        {
            get => _userSettingsProfileRestoreViewModel;
            set
            {
                if (Equals(_userSettingsProfileRestoreViewModel, value)) return;
                _userSettingsProfileRestoreViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null version becomes an empty string, so the Version label always gets a parameter.
        /// </summary>
        public string ApplicationVersion => NorrorelApplication.CurrentApplication.Version ?? "";

        public NorrorelTranslateToken Version => BestmixToken.UiLabel_ApplicationVersion.WithParams(ApplicationVersion);

        /// <summary>
        /// In impersonation mode the impersonated user's license is shown, otherwise the logged-in
        /// user's license. SubscriptionPlan and GetUserOptionsLabels both read it.
        /// </summary>
        private LicenseInfo _currentLicenseInfo => ClientContext.Session.IsRunningInImpersonationMode ?
            ClientContext.Session.ImpersonatedPermissionInfo.LicenseInfo : ClientContext.Session.PermissionInfo.LicenseInfo;

        public NorrorelTranslateToken SubscriptionPlan
        {
            get
            {
                // A read-only plan gets a second parameter, the translated read-only word, next to
                // the translated plan name; otherwise only the plan name is filled in.
                if(_currentLicenseInfo.SubscriptionPlanReadonly)
                {
                    return BestmixToken.UiLabel_SubscriptionPlanReadonly.WithParams(BestmixSubscriptionPlan.GetByName(_currentLicenseInfo.SubscriptionPlanName).TranslateToken.TokenTranslatedValue, BestmixToken.Field_ReadOnly.TokenTranslatedValue);
                }
                return BestmixToken.UiLabel_SubscriptionPlan.WithParams(BestmixSubscriptionPlan.GetByName(_currentLicenseInfo.SubscriptionPlanName).TranslateToken.TokenTranslatedValue);
            }
        }

        /// <summary>
        /// The setter is private, so only this class fills in the user options label.
        /// </summary>
        public NorrorelTranslateToken UserOptions
        {
            get => _userOptions;
            private set
            {
                if (Equals(_userOptions, value)) return;
                _userOptions = value;
                OnPropertyChanged();
            }
        }

        public string ApplicationName => NorrorelApplication.CurrentApplication.DisplayToken;

        public NorrorelImage ApplicationImage => NorrorelApplication.CurrentApplication.Image;

        #endregion

        /// <summary>
        /// The tab managers are kept so OnInitialized can inspect which tabs are open.
        /// </summary>
        public EditUserSettingsDialogViewModel(List<ITabManager> tabManagers)
        {
            TabManagers = tabManagers;
            UseModernStyle = false;
        }

        /// <summary>
        /// The base initialization runs first. The open-tab flags are set before
        /// InitializeUserSettingsAndForms because some forms read AreDetailsScreenOpen. The
        /// validator and the restore view model are created only after the forms exist.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditUserSettings_Dialog_GridLayout);
            GeneralLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditUserSettings_Dialog_General_LayoutControl_Layout);
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.EditUserSettings_Dialog, 1000, 600);

            NavigationItems = CreateNavigationItems();

            // With no tab managers the chain yields null, and both flags fall back to false.
            var openTabs = TabManagers?.SelectMany(x => x.Tabs);
            // Tabs that are not view models cast to null and do not count as detail screens.
            AreDetailsScreenOpen = openTabs?.Any(x => (x as INorrorelViewModel)?.IsDetailScreen == true) ?? false;
            AreIngredientOverviewActive = openTabs?.OfType<IngredientOverviewViewModel>().Any() ?? false;

            await InitializeUserSettingsAndForms();
            _workingDataSetValidator = new WorkingDataSetValidator(this);
            UserSettingsProfileRestoreViewModel = new UserSettingsProfileRestoreViewModel(AfterUserSettingsProfileRestore);
            // The label is built last because it may wait on an API call.
            var userOptionLabels = await GetUserOptionsLabels();
            UserOptions = BestmixToken.UiLabel_UserOptions.WithParams(userOptionLabels);
        }

        /// <summary>
        /// An internal-scope application without a subscriber code lists the license's plan options
        /// directly. Otherwise the API supplies the boolean subscription options, and only plan
        /// options whose name matches one of those codes are kept.
        /// </summary>
        private async Task<string> GetUserOptionsLabels()
        {
            IEnumerable<SubscriptionPlanOption> options;
            if (string.IsNullOrEmpty(ClientContext.Session.SubscriberCode) && NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                options = _currentLicenseInfo.SubscriptionPlanOptions;
            }
            else
            {
                FunctionResponse response;
                try
                {
                    response = await ExecuteFunction(ApiFunction.GetSubscriptionOptions, new User());
                    // Left as a lazy query over the deserialized list; Contains runs it once for
                    // each plan option checked.
                    var availableOptions = response.Result.Json.FromJson<List<SubscriptionOptionValue>>()
                        .Where(x => x.Type == OptionType.Boolean)
                        .Select(x => x.Code);
                    options = _currentLicenseInfo.SubscriptionPlanOptions
                        .Where(x => availableOptions.Contains(x.Name));
                }
                catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.SubscriptionManagerUnavailable)
                {
                    // If the subscription manager cannot be reached, that exception code's token
                    // is returned in place of the option list, so the dialog still opens with an
                    // explanatory line. Other exceptions are not caught here.
                    return NorrorelExceptionCode.SubscriptionManagerUnavailable.TranslateToken;
                }
            }
            // Options are sorted by display value, and each gets a new line and a bullet in front;
            // they are joined with no separator. Options shown as "B" and "A" give a newline, "•
            // A", a newline, "• B", so every option starts on its own line.
            return string.Join("", options.OrderBy(x => SubscriptionManagerHelper.GetUserOption(x.Name).DisplayValue).Select(x => SubscriptionManagerHelper.GetUserOption(x.Name).DisplayValue.Insert(0, Environment.NewLine + "• ")));
        }

        /// <summary>
        /// Runs at first initialization and again after a profile restore, rebuilding every form
        /// from the values currently stored.
        /// </summary>
        private async Task InitializeUserSettingsAndForms()
        {
            // A missing stored value falls back to Always for both price saving and constraint
            // saving.
            PriceSaving = BestmixPriceSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.IngredientPriceSaving.Name).FromJson<string>() ?? BestmixPriceSaving.Always.Name);
            ConstraintSaving = BestmixConstraintSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>() ?? BestmixConstraintSaving.Always.Name);

            // Wds stays bound to the live client context. WdsEdit gets a fresh context and is
            // filled from Wds, so the dialog edits a copy. CanConfirm depends on this copy
            // existing.
            Wds = new WorkingDataSet(ClientContext);
            WdsEdit = new WorkingDataSet(new NorrorelClientContext());
            WdsEdit.OverwriteFrom(Wds);

            // The edit copy of the local settings gets its own context whose session carries only
            // the current username, copied from the live session.
            var session = new NorrorelSession();
            session.Username = ClientContext.Session.Username;

            var context = new NorrorelClientContext();
            context.Session = session;

            LocalSettings = new LocalSettings(ClientContext);
            LocalSettingsEdit = new LocalSettings(context);
            LocalSettingsEdit.OverwriteFrom(LocalSettings);

            // The general form is built before the language lookups are awaited.
            CreateGeneralFormContext();

            // The language list must finish loading before the interface language can be matched
            // by code; if no code matches, CurrentUiLanguage is null.
            await GetAllLanguagesTask;
            CurrentUiLanguage = AllLanguages.FirstOrDefault(ul => ul.Code == Wds.InterfaceLanguageCode);
            CreateUiLanguageFormContext();

            await CreateDataLanguageFormContext();

            // The flag is passed as a lambda, so the form reads its current value when evaluated,
            // not a snapshot.
            WorkingDatasetForm = await CreateFormContextForWorkingDataset(() => AreDetailsScreenOpen);
            CurrentDataLanguage = Wds.DataLanguage;

            // The decimal values are loaded before the form that binds to them is created.
            InitializeDecimalUserSettings();
            CreateDecimalSettingsFormContext();
            CreateOptionsForIngredientPriceListsFormContext(); 
            CreateOptionsForConstraintsContext();

            // Min and max constraint colors fall back to the stored or default general constraint
            // color, so they follow it until set on their own.
            string constraintHexValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_ConstraintsValueEqual.Name) ?? "#4DFFE100";
            GridColorConstraintsValueEqual = NorrorelColor.FromHexValueOrName(constraintHexValue);
            GridColorMinConstraintsValueEqual = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_MinConstraintsValueEqual.Name) ?? constraintHexValue);
            GridColorMaxConstraintsValueEqual = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name) ?? constraintHexValue);
            // The tree grid highlight colors use framework-level keys; the other colors use
            // application keys.
            TreeGridColorLevelHighlightEvenRow = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightEvenRow.Name) ?? "#5499CCFF");
            TreeGridColorLevelHighlightAlternateRow = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightAlternateRow.Name) ?? "#2799CCFF");
            GridColorHighLightedValue = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_HighLightedValue.Name) ?? "#53D2F7D2");
            CreateColorSettingsFormContext();

            CreateHiddenMessagesGridContext();
            // A missing stored value gives a null int, and the view then falls back to ViewSix. A
            // stored number is cast to the enum without a range check.
            CreateDefaultCompositionToggleContext();

            // A missing stored value gives a null int, and the view then falls back to ViewSix. A
            // stored number is cast to the enum without a range check.
            RecipeCompositionToggleView = (HasCompositionToggleView?)UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionToggleView.Name)?
                .FromJson<int?>() ?? HasCompositionToggleView.ViewSix;
            CreateRecipeDefaultConstraintTypeFormContext();
            // Equation forms are created only when equations are visible; otherwise their
            // properties keep whatever value they had, null on the first run.
            if (EquationVisible)
                CreateRecipeEquationsContext();

            if (RecipePushPullFrameworkIsVisible)
                CreateRecipePushPullFrameworkContext();

            if (RecipeSwingVisible)
            {
                // Swing saving is read only when the swing section is visible and defaults to
                // UseConstraintSettings.
                SwingSaving = BestmixSwingSaving.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>() ?? BestmixSwingSaving.UseConstraintSettings.Name);
                CreateRecipeSwingSettingsContext(() => AreDetailsScreenOpen);
            }

            if (RecipeSnapshotVisible)
                CreateRecipeTakeSnapshotAutomaticallyContext();

            if (RationSnapshotVisible)
                CreateRationTakeSnapshotAutomaticallyContext();

            if (RationCNCPSVisible)
                CreateRationCNCPSContext();

            // Same fallback as the recipe view: a missing value gives ViewSix.
            RationCompositionToggleView = (HasCompositionToggleView?)UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRation_CompositionToggleView.Name)?
                .FromJson<int?>() ?? HasCompositionToggleView.ViewSix;
            CreateRationDefaultConstraintTypeFormContext();

            if (EquationVisible)
                CreateRationEquationsContext();

            CreateIngredientShowAnalysisValueContext();
            CreateIngredientSaveAsIngredientContext();
            if (EquationVisible)
                CreateIngredientEquationsContext();
            CreateIngredientFilterContext();

            ProductCompositionToggleView = (HasCompositionToggleView?)UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsProduct_CompositionToggleView.Name)?
                .FromJson<int?>() ?? HasCompositionToggleView.ViewSix;
            // Awaited because the product form loads data before it can be built.
            await CreateProductFormContext();

            if (EquationVisible)
                CreateRationProjectEquationsContext();

            // Same fallback as the other composition views; the property setter raises a change
            // only when the value differs.
            ProductionOrderCompositionToggleView = (HasCompositionToggleView?)UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionToggleView.Name)?
                .FromJson<int?>() ?? HasCompositionToggleView.ViewSix;
            CreateProcisionDefaultConstraintTypeFormContext();
            // The lot overview analysis form is the only one in this group that is awaited.
            await CreateProcisionDefaultAnalysisOnLotOverviewContext();
            CreateProcisionTakeSnapshotAutomaticallyContext();

            CreateSampleShowAnalysisValueContext();
        }

        /// <summary>
        /// Looks up the logged-in user in the list object cache on each read and reports that
        /// entry's read permission.
        /// </summary>
        public bool HasAccessReadForUser => ApiClient.ListObjectCache.Get<ListUser>(ClientContext.Session.LoggedInUserId, true).HasReadPermission;

        /// <summary>
        /// The edit copies are created in InitializeUserSettingsAndForms, so confirming stays
        /// disabled until initialization has reached that point.
        /// </summary>
        public override bool CanConfirm => WdsEdit != null && LocalSettingsEdit != null;

        /// <summary>
        /// Passed to the restore view model as its completion callback. It rebuilds every form from
        /// the restored stored values; the validator and the open-tab flags are not recreated.
        /// </summary>
        private async Task AfterUserSettingsProfileRestore()
        {
            await InitializeUserSettingsAndForms();
        }
    }
}
