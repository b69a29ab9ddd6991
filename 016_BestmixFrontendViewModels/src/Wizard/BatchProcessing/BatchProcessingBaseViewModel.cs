/*
 * A base view model for a batch-processing wizard page. It loads rows from a server function,
 * shows them in a navigation grid and a processing grid, and saves the edited rows. OnInitialized
 * reads the user setting and builds the optional form contexts. OnActivated recomputes the rows
 * when the shared configuration reports pending changes, or on the first activation, and then
 * calls ViewChanged to rebuild both grids through the subclass's factory methods.
 * SetValueBatchProcessing merges values returned by the server into the existing rows. Save sends
 * only the changed rows, together with the preferred equation id and the reason for change.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Other;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using NorrorelEnum = Norrorel.Framework.NorrorelEnums.NorrorelEnum;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// Subclasses supply the three server functions and the two grid factories. The row type must
    /// derive from BatchProcessingRowBase, which provides Id, SetSnapshot, OverwriteFrom and
    /// HasChanges as used here.
    /// </summary>
    [Obsolete("This class is obsolete and should not be used anymore for new wizards!")]
    public abstract class BatchProcessingBaseViewModel<TBatchProcessingRow> : WizardPageViewModelBase, IWizardFinisher, ICanSave
        where TBatchProcessingRow : BatchProcessingRowBase
    {
        private NorrorelUserSettingKey _processingUserSettingKey;
        /// <summary>
        /// Set this before OnInitialized runs, because OnInitialized passes it to
        /// GetOrCreateUserSetting.
        /// </summary>
        public NorrorelUserSettingKey ProcessingUserSettingKey { get => _processingUserSettingKey; set { if (Equals(_processingUserSettingKey, value)) return; _processingUserSettingKey = value; OnPropertyChanged(nameof(ProcessingUserSettingKey)); } }

        private List<NorrorelDomainType> _optionViewDomainTypes;
        /// <summary>
        /// When this is null or empty, no "view per" form is built. Otherwise its first entry
        /// becomes the initial ViewOptionName.
        /// </summary>
        public List<NorrorelDomainType> OptionViewDomainTypes { get => _optionViewDomainTypes; set { if (Equals(_optionViewDomainTypes, value)) return; _optionViewDomainTypes = value; OnPropertyChanged(nameof(OptionViewDomainTypes)); } }

        private bool _showUnit;
        /// <summary>
        /// Only CreateFormContexts reads this, during OnInitialized, so changing it afterwards does
        /// not add or remove the unit form.
        /// </summary>
        public bool ShowUnit { get => _showUnit; set { if (_showUnit == value) return; _showUnit = value; OnPropertyChanged(nameof(ShowUnit)); } }

        private bool _showCustomDropDown;
        public bool ShowCustomDropDown { get => _showCustomDropDown; set { if (_showCustomDropDown == value) return; _showCustomDropDown = value; OnPropertyChanged(nameof(ShowCustomDropDown)); } }

        private ICommand _importCommand;
        public ICommand ImportCommand { get => _importCommand; set { if (Equals(_importCommand, value)) return; _importCommand = value; OnPropertyChanged(nameof(ImportCommand)); } }

        private AuditTrailReasonForChange _reasonForChange;

        /// <summary>
        /// The constructor assigns an empty instance. Save sends its ReasonForChange text, or null
        /// if the property has been set to null.
        /// </summary>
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

        private bool HasWizardContext => Wizard != null;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
        protected readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Stays false until the first ViewChanged or the first OnActivated. Until then,
        /// ViewChanged always refreshes the navigation data and OnActivated always recomputes the
        /// rows.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// This is null when the constructor received a null shared state.
        /// </summary>
        public Bestmix.Domain.DomainObjects.Configuration Configuration => _sharedState?.Configuration;

        private string _viewOptionName;
        public string ViewOptionName
        {
            get => _viewOptionName;
            set
            {
                // The comparison is ordinal, so a value that differs only in case still counts as
                // a change and raises a notification.
                if (string.Equals(_viewOptionName, value, StringComparison.Ordinal)) return;
                _viewOptionName = value;
                OnPropertyChanged(nameof(ViewOptionName));
            }
        }

        /// <summary>
        /// Defaults to true. The setter also notifies both derived grid properties, so the view
        /// moves the processing grid between its two layouts.
        /// </summary>
        private bool _hasNavigationGrid = true;
        public bool HasNavigationGrid
        {
            get => _hasNavigationGrid;
            set
            {
                if (_hasNavigationGrid == value) return;
                _hasNavigationGrid = value;
                OnPropertyChanged(nameof(ProcessingGridWithNavigation));
                OnPropertyChanged(nameof(ProcessingGridWithoutNavigation));
                OnPropertyChanged(nameof(HasNavigationGrid));
            }
        }


        protected BatchProcessingBaseViewModel(ISharedConfiguration sharedState)
        {
            _sharedState = sharedState;
            ReasonForChange = new AuditTrailReasonForChange();
        }

        public INorrorelFormContext OptionViewContext { get => _optionViewContext; set { if (Equals(_optionViewContext, value)) return; _optionViewContext = value; OnPropertyChanged(nameof(OptionViewContext)); } }
        public INorrorelFormContext UnitContext { get => _unitContext; set { if (Equals(_unitContext, value)) return; _unitContext = value; OnPropertyChanged(nameof(UnitContext)); } }
        public INorrorelFormContext CustomFieldViewContext { get => _customFieldViewContext; set { if (Equals(_customFieldViewContext, value)) return; _customFieldViewContext = value; OnPropertyChanged(nameof(CustomFieldViewContext)); } }
        public INorrorelGridContext NavigationGridContext { get => _navigationGridContext; set { if (Equals(_navigationGridContext, value)) return; _navigationGridContext = value; OnPropertyChanged(nameof(NavigationGridContext)); } }
        /// <summary>
        /// Besides its own notification, this also notifies ProcessingGridWithNavigation and
        /// ProcessingGridWithoutNavigation, because both derive from this value.
        /// </summary>
        public INorrorelGridContext ProcessingGridContext { get => _processingGridContext; set { if (Equals(_processingGridContext, value)) return; _processingGridContext = value; OnPropertyChanged(nameof(ProcessingGridWithNavigation)); OnPropertyChanged(nameof(ProcessingGridWithoutNavigation)); OnPropertyChanged(nameof(ProcessingGridContext)); } }
        public List<TBatchProcessingRow> BaseProcessingRows { get => _baseProcessingRows; set { if (Equals(_baseProcessingRows, value)) return; _baseProcessingRows = value; OnPropertyChanged(nameof(BaseProcessingRows)); } }
        public IControlUserSetting ProcessingUserSetting { get => _processingUserSetting; set { if (Equals(_processingUserSetting, value)) return; _processingUserSetting = value; OnPropertyChanged(nameof(ProcessingUserSetting)); } }
        public Bestmix.Domain.ListObjects.ListUnit Unit { get => _unit; set { if (Equals(_unit, value)) return; _unit = value; OnPropertyChanged(nameof(Unit)); } }

        /// <summary>
        /// At most one of these two properties returns the context, chosen by HasNavigationGrid.
        /// The other one returns null.
        /// </summary>
        public INorrorelGridContext ProcessingGridWithNavigation =>
            HasNavigationGrid ? ProcessingGridContext : null;

        public INorrorelGridContext ProcessingGridWithoutNavigation =>
            HasNavigationGrid ? null : ProcessingGridContext;
        private INorrorelFormContext _optionViewContext;
        private INorrorelFormContext _unitContext;
        private INorrorelFormContext _customFieldViewContext;
        private INorrorelGridContext _navigationGridContext;
        private INorrorelGridContext _processingGridContext;
        private List<TBatchProcessingRow> _baseProcessingRows;
        private IControlUserSetting _processingUserSetting;
        private ListUnit _unit;

        public override async Task OnInitialized()
        {
            // The setting is fetched before the forms are built, and the base initialization runs
            // last.
            ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(ProcessingUserSettingKey);
            CreateFormContexts();

            await base.OnInitialized();
        }


        /// <summary>
        /// Each context is created only when its condition holds. Otherwise the property keeps its
        /// previous value, which is null on a fresh instance.
        /// </summary>
        private void CreateFormContexts()
        {
            if (OptionViewDomainTypes != null && OptionViewDomainTypes.Any())
                OptionViewContext = CreateOptionViewContext();
            if (ShowUnit)
                UnitContext = CreateUnitContext();
            if (ShowCustomDropDown)
                CustomFieldViewContext = CreateCustomFieldViewContext();
        }

        private INorrorelFormContext CreateOptionViewContext()
        {
            ViewOptionName = OptionViewDomainTypes.First().Name;

            // Uses DisplayWidth.Rest if any offered type is RecipeProductionProperty or
            // IngredientProductionProperty, and DisplayWidth.MinimalRequired otherwise.
            var width = OptionViewDomainTypes.Any(x =>
                x == BestmixDomainType.RecipeProductionProperty || x == BestmixDomainType.IngredientProductionProperty)
                ? DisplayWidth.Rest
                : DisplayWidth.MinimalRequired;

            var form = new NorrorelFormContext<BatchProcessingBaseViewModel<TBatchProcessingRow>>();
            // The lookup binds to ViewOptionName and calls ViewChanged with the new name when the
            // user picks another view.
            form.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName,
                    OptionViewDomainTypes, ViewChanged, width);
            form.Entity = this;
            form.LabelWidth = 100;
            return form;
        }

        /// <summary>
        /// Both grid contexts are cleared first, so bindings release the old grids before new ones
        /// are built. The first call always reloads the navigation data. Later calls reload it only
        /// when the shared state has pending changes. The processing grid reloads if this page or
        /// the shared state has pending changes.
        /// </summary>
        protected virtual async Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;

            NavigationGridContext = null;
            ProcessingGridContext = null;
            if (!_isInitialized)
            {
                NavigationGridContext = SetNavigationGridContext(true);
                _isInitialized = true;
            }
            else
            {
                NavigationGridContext = SetNavigationGridContext(_sharedState.HasPendingChanges);
            }
            if(NavigationGridContext != null)
                NavigationGridContext.CurrentItem = NavigationGridContext.SelectedItem = NavigationGridContext.DynamicItems.Compile().Invoke().Cast<object>().FirstOrDefault();

            ProcessingGridContext = await SetProcessingGridContext(HasPendingChanges || _sharedState.HasPendingChanges);
        }

        private INorrorelFormContext CreateUnitContext()
        {
            // Unit becomes null when the working data set has no unit system.
            var workSet = new WorkingDataSet(ClientContext);
            Unit = workSet.UnitSystem?.CompositionUnit;
            var form = new NorrorelFormContext<BatchProcessingBaseViewModel<TBatchProcessingRow>>();
            // The field is one-way and read-only, so it only displays the unit's description.
            form.AddFieldText(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);
            form.Entity = this;
            form.LabelWidth = 100;
            return form;
        }

        /// <summary>
        /// Returns null by default, so ShowCustomDropDown has no visible effect unless a subclass
        /// overrides this method.
        /// </summary>
        public virtual INorrorelFormContext CreateCustomFieldViewContext()
        {
            return null;
        }





        protected abstract NorrorelApiFunction CalculateBatchProcessingRows { get; }
        protected abstract NorrorelApiFunction ExecuteBatchProcessing { get; }
        protected abstract NorrorelApiFunction SetBatchProcessingValue { get; }
        protected abstract INorrorelGridContext SetNavigationGridContext(bool refreshData);
        protected abstract Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData);
        /// <summary>
        /// On the first activation, or when the shared configuration has pending changes, the rows
        /// are recomputed before ViewChanged runs. The flag is cleared only after ViewChanged,
        /// because ViewChanged reads it to decide whether to reload grid data.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_sharedState.HasPendingChanges || !_isInitialized)
            {
                // On the first activation ProcessingGridContext can still be null when it is
                // handed to the busy indicator.
                using (new BusyIndicator(this, ProcessingGridContext))
                {
                    await ExecuteCalculateBatchProcessingRows();
                }
                await ViewChanged(ViewOptionName);
                _sharedState.HasPendingChanges = false;
                _isInitialized = true;
            }
            else
            {
                await ViewChanged(ViewOptionName);
            }
        }
        public virtual async Task ExecuteCalculateBatchProcessingRows()
        {
            // The server's JSON result is deserialized into the subclass's row type. Each row then
            // gets SetSnapshot(false), and Save later filters the rows by HasChanges.
            BaseProcessingRows = (await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration))
                .Result.Json.FromJson<List<TBatchProcessingRow>>();

            BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
        }

        /// <summary>
        /// Rows returned by the server are matched by Id and copied into the existing instances, so
        /// the grid keeps its row objects. For example, if the server returns Ids 3 and 9 and only
        /// 3 exists locally, row 3 is overwritten and 9 is ignored.
        /// </summary>
        public async Task SetValueBatchProcessing(CustomFunctionArgument args)
        {
            var result = await ExecuteFunction(SetBatchProcessingValue, Configuration, args);
            var batchProcessingRows = result.Result.Json.FromJson<List<TBatchProcessingRow>>();
            // ToDictionary throws if two base rows share an Id, so Ids must be unique.
            var dictionary = BaseProcessingRows.ToDictionary(x => x.Id);
            foreach (var batchProcessingRow in batchProcessingRows)
            {
                var baseRow = dictionary.GetValueForKey(batchProcessingRow.Id);
                baseRow?.OverwriteFrom(batchProcessingRow);
            }
        }

        /// <summary>
        /// Completes immediately with true and does no work of its own.
        /// </summary>
        public virtual Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        /// <summary>
        /// false is returned for every instance.
        /// </summary>
        public bool FinishFast => false;

        public bool CanSave => true;
        /// <summary>
        /// The preferred equation id is read from user settings as a nullable int and sent along
        /// with only the rows whose HasChanges is true. The using blocks dispose the wait cursor
        /// and the busy indicator even when ExecuteFunction throws. The method returns the result's
        /// Success flag.
        /// </summary>
        public virtual async Task<bool> Save()
        {
            var preferredEquationId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();
            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    var result = (await ExecuteFunction(ExecuteBatchProcessing, _sharedState.Configuration,
                        new FunctionArgument()
                            .WithJsonObject(BaseProcessingRows.Where(x => x.HasChanges))
                            .WithInt(preferredEquationId)
                            .WithString(ReasonForChange?.ReasonForChange)));
                    return result.Success;
                }
            }
        }

    }
}
