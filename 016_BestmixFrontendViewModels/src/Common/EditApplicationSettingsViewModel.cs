/*
 * Holds the bindable state of a dialog view model for editing application settings, which can be
 * confirmed or cancelled. Each mutable property wraps a private backing field and raises a
 * property-changed notification only when the incoming value differs, so bound views refresh once
 * per real change. Section-visibility flags have private setters, so only code inside the class
 * decides which settings sections show. Feature-visibility properties are recomputed from licensed
 * features on every read. Two settings objects, a working data set, many form and grid contexts,
 * commands, counters and task identifiers are kept as fields for the rest of the class to fill and
 * use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Jaldatia.Launcher.Shared;
#pragma warning disable 618
// ReSharper disable All

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region Fields
        /// <summary>
        /// Fixed mask text of five asterisks; as a const it is substituted at each use site and
        /// cannot change at run time.
        /// </summary>
        private const string _hiddenValue = "*****";

        /// <summary>
        /// Backing field for Entity; it stays null until the property is assigned.
        /// </summary>
        private DomainObject _entity;
        /// <summary>
        /// Backing field for GridLayoutUserSettings; it stays null until assigned.
        /// </summary>
        private IUserSetting _gridLayoutUserSettings;
        private bool _areDetailsScreenOpen;
        /// <summary>
        /// Backing fields for the public read-only switches below; all start false until a setter
        /// changes them.
        /// </summary>
        private bool _compendiumRuleReadOnly;
        private bool _useTagsReadOnly;
        private bool _useRecipeStatusesReadOnly;
        private bool _useStatusesReadOnly;
        private bool _enablePackagingReadOnly;
        /// <summary>
        /// Backing field for SyncReadDataInProgress; it is false by default.
        /// </summary>
        private bool _syncReadDataInProgress;
        /// <summary>
        /// Backing field for NavigationItems; it stays null until a collection is assigned.
        /// </summary>
        private NorrorelNavigationItemCollection _navigationItems;
        /// <summary>
        /// Backing fields for the section-visibility properties; each starts false, so no section
        /// is visible until code in this class sets it through the private setter.
        /// </summary>
        private bool _generalVisible;
        private bool _baseUnitsVisible;
        private bool _codeSettingsVisible;
        private bool _recipeVisible;
        private bool _rationVisible;
        private bool _ingredientVisible;
        private bool _productVisible;
        private bool _multiblendVisible;
        private bool _evaluationOptimizationVisible;
        private bool _executeEvaluationOptimizationWhenSavingDimensionVisible;
        private bool _procisionVisible;
        private bool _auditTrailVisible;
        /// <summary>
        /// Numbered flags with no property shown in this declaration; like every bool field they
        /// default to false.
        /// </summary>
        private bool _settingFlag1;
        private bool _settingFlag2;
        private bool _settingFlag3;
        private bool _settingFlag4;
        private bool _settingFlag5;
        private bool _settingFlag6;
        private bool _settingFlag7;
        private bool _settingFlag8;
        private bool _settingFlag9;
        private bool _settingFlag10;
        private bool _settingFlag11;
        private bool _settingFlag12;
        private bool _settingFlag13;
        private bool _settingFlag14;
        /// <summary>
        /// Form contexts typed on ApplicationSettings; each is null until created, so code that
        /// reads one must run after it is assigned.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext1;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext2;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext3;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext4;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext5;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext6;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext7;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext8;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext9;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext10;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext11;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext12;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext13;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext14;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext15;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext16;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext17;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext18;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext19;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext20;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext21;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext22;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext23;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext24;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext25;
        /// <summary>
        /// Unlike its neighbours, this form context is typed on object rather than
        /// ApplicationSettings, so it is not bound by type to settings members.
        /// </summary>
        private NorrorelFormContext<object> _objectFormContext;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext26;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext27;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext28;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext29;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext30;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext31;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext32;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext33;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext34;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext35;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext36;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext37;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext38;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext39;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext40;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext41;
        /// <summary>
        /// Grid contexts keyed on the row types ProductMasterDetailsSettingValue and
        /// CodeSettingsValue, with EvaluationOptimizationSettingValue declared a few lines below;
        /// all are null until created.
        /// </summary>
        private NorrorelGridContext<ProductMasterDetailsSettingValue> _productMasterDetailsGridContext;
        private NorrorelGridContext<CodeSettingsValue> _codeSettingsGridContext;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext42;
        /// <summary>
        /// Declared through the INorrorelFormContext interface rather than a generic type, so it
        /// can refer to a form context of any item type.
        /// </summary>
        private INorrorelFormContext _formContext;
        private NorrorelGridContext<EvaluationOptimizationSettingValue> _evaluationOptimizationGridContext;
        /// <summary>
        /// One of two translate tokens; the other is _secondTranslateToken further down, and both
        /// are null until assigned.
        /// </summary>
        private NorrorelTranslateToken _translateToken;
        /// <summary>
        /// Two separate ApplicationSettings references are held, together with a WorkingDataSet;
        /// each is null until assigned.
        /// </summary>
        private ApplicationSettings _applicationSettings;
        private ApplicationSettings _secondaryApplicationSettings;
        private WorkingDataSet _workingDataSet;
        /// <summary>
        /// Single state flag, false by default.
        /// </summary>
        private bool _stateFlag;
        /// <summary>
        /// Command fields start null and are only usable once something assigns them.
        /// </summary>
        private ICommand _command1;
        private ICommand _command2;
        private ICommand _command3;
        private ICommand _command4;
        private ICommand _command5;
        private ICommand _command6;
        private ICommand _command7;
        private ICommand _command8;
        /// <summary>
        /// Integer counters declared between the commands; both start at zero.
        /// </summary>
        private int _counter1;
        private ICommand _command9;
        private ICommand _command10;
        private int _counter2;
        private ICommand _command11;
        private ICommand _command12;
        private ICommand _command13;
        private ICommand _command14;
        private ICommand _command15;
        private ICommand _command16;
        private ICommand _command17;

        /// <summary>
        /// Text field; it is null, not empty, until assigned.
        /// </summary>
        private string _text;
        /// <summary>
        /// Nullable id: null is distinct from every integer value and is the starting value.
        /// </summary>
        int? _referenceExternalConstraintId;
        /// <summary>
        /// Held as an IEnumerable, so if a lazily evaluated sequence is stored it is re-enumerated
        /// each time it is read; it is null until assigned.
        /// </summary>
        IEnumerable<ListParameter> _allParameters;
        /// <summary>
        /// Availability switches for nutrients and for units of the weight, volume, other and
        /// currency types; all start false.
        /// </summary>
        bool _nutrientsAvailable;
        bool _unitsOfTypeWeightAvailable;
        bool _unitsOfTypeVolumeAvailable;
        bool _unitsOfTypeOtherAvailable;
        bool _unitsOfTypeCurrencyAvailable;
        /// <summary>
        /// Second translate token, kept apart from _translateToken.
        /// </summary>
        private NorrorelTranslateToken _secondTranslateToken;
        /// <summary>
        /// Further numbered flags, false by default.
        /// </summary>
        private bool _settingFlag15;
        private bool _settingFlag16;
        private bool _settingFlag17;
        private bool _settingFlag18;
        private bool _settingFlag19;
        private bool _settingFlag20;
        /// <summary>
        /// Form context typed on this view model itself, so its fields can bind to properties
        /// declared on this class rather than on ApplicationSettings.
        /// </summary>
        private NorrorelFormContext<EditApplicationSettingsViewModel> _viewModelFormContext;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext43;
        private NorrorelFormContext<ApplicationSettings> _settingsFormContext44;
        /// <summary>
        /// Identifiers for two long-running tasks; null means no identifier has been recorded yet.
        /// </summary>
        private string _longRunningTaskIdForVerifyBackendNotifications;
        private string _longRunningTaskIdForVerifyQueuedBackendNotifications;

        #endregion
        #region Properties
        /// <summary>
        /// Bindable reference to a domain object, with a public setter.
        /// </summary>
        public DomainObject Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                // The static object.Equals treats two nulls as equal and does not throw when the
                // current value is null; assigning the instance already held therefore returns
                // without a notification.
                if (Equals(_entity, value)) return;
                _entity = value;
                OnPropertyChanged(nameof(Entity));
            }
        }
        /// <summary>
        /// Same compare-then-notify pattern as Entity: re-assigning the same setting object, or
        /// null over null, raises nothing.
        /// </summary>
        public IUserSetting GridLayoutUserSettings
        {
            get
            {
                return _gridLayoutUserSettings;
            }
            set
            {
                if (Equals(_gridLayoutUserSettings, value)) return;
                _gridLayoutUserSettings = value;
                OnPropertyChanged(nameof(GridLayoutUserSettings));
            }
        }
        /// <summary>
        /// Overrides the base image with the image of the application-setting domain type, read on
        /// each access.
        /// </summary>
        public override NorrorelImage Image => Bestmix.Domain.DomainTypes.BestmixDomainType.ApplicationSetting.Image;

        /// <summary>
        /// Each feature property asks Permissions on every read and has no backing field. Nothing
        /// shown here raises change notifications for them, so a bound view keeps whatever value it
        /// read last until a notification for that property is raised.
        /// </summary>
        public bool IntegerOptimizationVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.IntegerOptimization);
        public bool SfrVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.Schothorst);
        public bool MyAfzVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.MyAFZ);
        public bool MyCvbVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.MyCVB);
        public bool CNCPSVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.CNCPS);
        public bool MyLivestockVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.Feed);
        public bool ExessConnectorVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.GHS);
        /// <summary>
        /// Visible when any one of the CalveTix-related features is licensed, not only one
        /// specific feature.
        /// </summary>
        public bool CalveTixVisible => Permissions.HasAnyCalveTixFeature();
        public bool SustellVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.Sustell);
        public bool DairySimVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.DairySim);
        public bool UpHPredictionVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.UpHPrediction);
        public bool MyFeedPrintIsVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.MyFeedPrint);
        public bool CalculateIngredientVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.CalculateIngredient);
        public bool CostConstraintOptimizationVisible => Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.CostConstraintOptimization);
        /// <summary>
        /// True only when both full data permission and full function permission are present. For
        /// example, full data permission without full function permission gives false.
        /// </summary>
        public bool HasAdminPermissions => Permissions.HasFullDataPermission && Permissions.HasFullFunctionPermission;

        /// <summary>
        /// Get-only auto property: it can be assigned only in a constructor or initializer. The
        /// list it refers to can still have items added or removed afterwards.
        /// </summary>
        public List<ITabManager> TabManagers { get; }

        /// <summary>
        /// Boolean setters compare with == and return early on an unchanged value. Setting true
        /// twice in a row raises the notification only the first time.
        /// </summary>
        public bool AreDetailsScreenOpen
        {
            get
            {
                return _areDetailsScreenOpen;
            }
            set
            {
                if (_areDetailsScreenOpen == value) return;
                _areDetailsScreenOpen = value;
                OnPropertyChanged(nameof(AreDetailsScreenOpen));
            }
        }

        /// <summary>
        /// Get-only with no backing setter, so its value is fixed once construction finishes and no
        /// notification is ever raised for it.
        /// </summary>
        public bool AreDetailsScreenFromMainTabOpened { get; }

        /// <summary>
        /// Public get and set, unlike the section-visibility flags further down, so code outside
        /// the class may change it. The same holds for the next four read-only switches.
        /// </summary>
        public bool CompendiumRuleReadOnly
        {
            get
            {
                return _compendiumRuleReadOnly;
            }
            set
            {
                if (_compendiumRuleReadOnly == value) return;
                _compendiumRuleReadOnly = value;
                OnPropertyChanged(nameof(CompendiumRuleReadOnly));
            }
        }

        public bool UseTagsReadOnly
        {
            get
            {
                return _useTagsReadOnly;
            }
            set
            {
                if (_useTagsReadOnly == value) return;
                _useTagsReadOnly = value;
                OnPropertyChanged(nameof(UseTagsReadOnly));
            }
        }

        public bool UseRecipeStatusesReadOnly
        {
            get
            {
                return _useRecipeStatusesReadOnly;
            }
            set
            {
                if (_useRecipeStatusesReadOnly == value) return;
                _useRecipeStatusesReadOnly = value;
                OnPropertyChanged(nameof(UseRecipeStatusesReadOnly));
            }
        }

        public bool UseStatusesReadOnly
        {
            get
            {
                return _useStatusesReadOnly;
            }
            set
            {
                if (_useStatusesReadOnly == value) return;
                _useStatusesReadOnly = value;
                OnPropertyChanged(nameof(UseStatusesReadOnly));
            }
        }

        public bool EnablePackagingReadOnly
        {
            get
            {
                return _enablePackagingReadOnly;
            }
            set
            {
                if (_enablePackagingReadOnly == value) return;
                _enablePackagingReadOnly = value;
                OnPropertyChanged(nameof(EnablePackagingReadOnly));
            }
        }
        /// <summary>
        /// Public, notifying boolean. A view bound to it is updated on every real change made
        /// through this setter, but not on direct writes to the backing field.
        /// </summary>
        public bool SyncReadDataInProgress
        {
            get
            {
                return _syncReadDataInProgress;
            }
            set
            {
                if (_syncReadDataInProgress == value) return;
                _syncReadDataInProgress = value;
                OnPropertyChanged(nameof(SyncReadDataInProgress));
            }
        }
        /// <summary>
        /// Computed on each read from OriginalCopy's UseRecipeVersions, not from either settings
        /// field declared here, and it raises no notification of its own.
        /// </summary>
        public bool IsUseRecipeVersionsAllowed => OriginalCopy.UseRecipeVersions;

        /// <summary>
        /// Assigning a different collection instance notifies bindings. Adding or removing items
        /// inside the same collection does not pass through this setter.
        /// </summary>
        public NorrorelNavigationItemCollection NavigationItems
        {
            get
            {
                return _navigationItems;
            }
            set
            {
                if (Equals(_navigationItems, value)) return;
                _navigationItems = value;
                OnPropertyChanged(nameof(NavigationItems));
            }
        }

        /// <summary>
        /// Section-visibility properties: public get, private set. Views can read them, but only
        /// code in this class, including its other partial declarations, can switch a section on or
        /// off.
        /// </summary>
        public bool GeneralVisible
        {
            get
            {
                return _generalVisible;
            }
            // The private setter keeps the same compare-then-notify rule as the public setters.
            private set
            {
                if (_generalVisible == value) return;
                _generalVisible = value;
                OnPropertyChanged(nameof(GeneralVisible));
            }
        }

        public bool BaseUnitsVisible
        {
            get
            {
                return _baseUnitsVisible;
            }
            private set
            {
                if (_baseUnitsVisible == value) return;
                _baseUnitsVisible = value;
                OnPropertyChanged(nameof(BaseUnitsVisible));
            }
        }

        public bool CodeSettingsVisible
        {
            get
            {
                return _codeSettingsVisible;
            }
            private set
            {
                if (_codeSettingsVisible == value) return;
                _codeSettingsVisible = value;
                OnPropertyChanged(nameof(CodeSettingsVisible));
            }
        }

        public bool RecipeVisible
        {
            get
            {
                return _recipeVisible;
            }
            private set
            {
                if (_recipeVisible == value) return;
                _recipeVisible = value;
                OnPropertyChanged(nameof(RecipeVisible));
            }
        }

        public bool RationVisible
        {
            get
            {
                return _rationVisible;
            }
            private set
            {
                if (_rationVisible == value) return;
                _rationVisible = value;
                OnPropertyChanged(nameof(RationVisible));
            }
        }

        public bool IngredientVisible
        {
            get
            {
                return _ingredientVisible;
            }
            private set
            {
                if (_ingredientVisible == value) return;
                _ingredientVisible = value;
                OnPropertyChanged(nameof(IngredientVisible));
            }
        }

        public bool ProductVisible
        {
            get
            {
                return _productVisible;
            }
            private set
            {
                if (_productVisible == value) return;
                _productVisible = value;
                OnPropertyChanged(nameof(ProductVisible));
            }
        }

        public bool MultiblendVisible
        {
            get
            {
                return _multiblendVisible;
            }
            private set
            {
                if (_multiblendVisible == value) return;
                _multiblendVisible = value;
                OnPropertyChanged(nameof(MultiblendVisible));
            }
        }

        public bool EvaluationOptimizationVisible
        {
            get
            {
                return _evaluationOptimizationVisible;
            }
            private set
            {
                if (_evaluationOptimizationVisible == value) return;
                _evaluationOptimizationVisible = value;
                OnPropertyChanged(nameof(EvaluationOptimizationVisible));
            }
        }

        /// <summary>
        /// The longest-named flag follows the same private-set pattern. Because it has its own
        /// field, it can be shown or hidden independently of EvaluationOptimizationVisible.
        /// </summary>
        public bool ExecuteEvaluationOptimizationWhenSavingDimensionVisible
        {
            get
            {
                return _executeEvaluationOptimizationWhenSavingDimensionVisible;
            }
            private set
            {
                if (_executeEvaluationOptimizationWhenSavingDimensionVisible == value) return;
                _executeEvaluationOptimizationWhenSavingDimensionVisible = value;
                OnPropertyChanged(nameof(ExecuteEvaluationOptimizationWhenSavingDimensionVisible));
            }
        }

        public bool ProcisionVisible
        {
            get
            {
                return _procisionVisible;
            }
            private set
            {
                if (_procisionVisible == value) return;
                _procisionVisible = value;
                OnPropertyChanged(nameof(ProcisionVisible));
            }
        }

        /// <summary>
        /// Last section-visibility flag. Like the others it stays false, and its section stays
        /// hidden, until class code sets it true.
        /// </summary>
        public bool AuditTrailVisible
        {
            get
            {
                return _auditTrailVisible;
            }
            private set
            {
                if (_auditTrailVisible == value) return;
                _auditTrailVisible = value;
                OnPropertyChanged(nameof(AuditTrailVisible));
            }
        }

        #endregion
    }
}
