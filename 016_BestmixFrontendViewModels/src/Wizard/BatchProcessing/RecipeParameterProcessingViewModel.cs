/*
 * Drives a batch-processing wizard step that edits recipe parameter values (value, target,
 * minimum, maximum) across many recipe–parameter rows at once, in either a Recipe view or a
 * Parameter view. Selecting an item in the navigation grid sets a filter that the processing grid
 * reads through its DynamicFixedFilter delegate, so only the selected recipe's or parameter's rows
 * show. Cell edits and the Set All context menu both build a
 * SetRecipeParameterValueBatchProcessingArg, send it through the base SetValueBatchProcessing, and
 * then copy the affected columns from BaseProcessingRows back into ProcessingRows. Grid contexts
 * are built lazily once per view and kept in fields, while the entity lists are reloaded on
 * refresh. OnFinish may ask for a reason for change before the wizard completes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// Processing view model for recipe–parameter rows; the Recipe/Parameter switch is held in
    /// ViewOptionName, and each view has its own navigation and processing grid context cached in
    /// the fields below.
    /// </summary>
    [UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
    public class RecipeParameterProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingRecipeParameterRow>
    {
        /// <summary>
        /// Read when building the Parameter grid (versions, statuses) and in OnFinish (audit-trail
        /// reason prompt).
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Filter on RecipeId, set when a recipe is selected in the Recipe navigation grid and read
        /// by the Recipe processing grid.
        /// </summary>
        private NorrorelFilter<BatchProcessingRecipeParameterRow>? _recipeFilter;
        /// <summary>
        /// Filter on ParameterId, set when a parameter is selected in the Parameter navigation grid
        /// and read by the Parameter processing grid.
        /// </summary>
        private NorrorelFilter<BatchProcessingRecipeParameterRow>? _parameterFilter;
        /// <summary>
        /// Cached navigation data; cleared when SetNavigationGridContext is called with refreshData
        /// and reloaded on the next call.
        /// </summary>
        private List<ListRecipe>? _recipes;
        private List<ListParameter>? _parameters;
        /// <summary>
        /// Created once in the constructor and passed to every cell-edit lookup of framework
        /// constraint data.
        /// </summary>
        private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
        /// <summary>
        /// The four grid contexts are created on first use and reused afterwards, so handlers and
        /// columns are wired only once per view.
        /// </summary>
        private NorrorelGridContext<ListRecipe>? _recipeNavigationContext;
        private NorrorelGridContext<BatchProcessingRecipeParameterRow>? _recipeProcessingGridContext;
        private NorrorelGridContext<ListParameter>? _parameterNavigationContext;
        private NorrorelGridContext<BatchProcessingRecipeParameterRow>? _parameterProcessingGridContext;

        /// <summary>
        /// The base class uses these three API functions to calculate the rows, execute the batch
        /// and set a single value.
        /// </summary>
        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingRecipeParameterRows;
        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingRecipeParameter;
        protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetRecipeParameterValueBatchProcessing;

        public NorrorelFilter<BatchProcessingRecipeParameterRow>? RecipeFilter
        {
            get => _recipeFilter;
            set
            {
                // Skips the change notification when Equals reports the same filter, so the grid
                // does not re-filter for no reason.
                if (Equals(_recipeFilter, value))
                {
                    return;
                }

                _recipeFilter = value;
                // The processing grid picks up the new filter through its DynamicFixedFilter
                // delegate.
                OnPropertyChanged(nameof(RecipeFilter));
            }
        }

        public NorrorelFilter<BatchProcessingRecipeParameterRow>? ParameterFilter
        {
            get => _parameterFilter;
            set
            {
                if (Equals(_parameterFilter, value))
                {
                    return;
                }

                _parameterFilter = value;
                OnPropertyChanged(nameof(ParameterFilter));
            }
        }

        public List<ListRecipe>? Recipes
        {
            get => _recipes;
            set
            {
                if (Equals(_recipes, value))
                {
                    return;
                }

                _recipes = value;
                OnPropertyChanged(nameof(Recipes));
            }
        }

        public List<ListParameter>? Parameters
        {
            get => _parameters;
            set
            {
                if (Equals(_parameters, value))
                {
                    return;
                }

                _parameters = value;
                OnPropertyChanged(nameof(Parameters));
            }
        }

        /// <summary>
        /// Enables Set All only when a row, an editable column and a selection exist. In the Recipe
        /// view the selected row must also report IsNotFieldList; in the Parameter view no row
        /// check applies. Any other view option gives false.
        /// </summary>
        private bool _canSetAll =>
            this.ProcessingGridContext?.SelectedItems is not null && ProcessingGridContext.SelectedColumn is not null
                && ProcessingGridContext.SelectedColumn.IsEditable && ProcessingGridContext.SelectedItem is not null
                && ((this.ViewOptionName == BestmixDomainType.Recipe.Name && ((BatchProcessingRecipeParameterRow)this.ProcessingGridContext.SelectedItem).IsNotFieldList)
                || ((this.ViewOptionName == BestmixDomainType.Parameter.Name)));


        /// <summary>
        /// Holds the rows shown by both processing grids; SetProcessingGridContext points it at
        /// BaseProcessingRows each time.
        /// </summary>
        private List<BatchProcessingRecipeParameterRow> _processingRows = new();
        public List<BatchProcessingRecipeParameterRow> ProcessingRows
        {
            get => _processingRows;
            set
            {
                if (Equals(_processingRows, value))
                {
                    return;
                }

                _processingRows = value;
                OnPropertyChanged(nameof(ProcessingRows));
            }
        }

        /// <summary>
        /// Offers Recipe and Parameter as the two view options; the push-pull cache helper and
        /// application settings are built from services that the base constructor exposes.
        /// </summary>
        public RecipeParameterProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
        {
            this.ProcessingUserSettingKey = processingUserSettingKey;
            OptionViewDomainTypes = new List<NorrorelDomainType> { BestmixDomainType.Recipe, BestmixDomainType.Parameter };
            _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        public override Task OnInitialized()
        {
            base.OnInitialized();
            // Set after the base initialization, so the Parameter view is the one shown first.
            this.ViewOptionName = BestmixDomainType.Parameter.Name;
            return Task.CompletedTask;
        }

        public override async Task<bool> OnFinish()
        {
            // The reason-for-change dialog is shown only when both audit-trail settings are on;
            // otherwise finishing goes ahead without asking.
            if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailParameters)
            {
                var parameterValueChangeDialogViewModel = new ReasonForChangeViewModel(ReasonForChange);
                if (!await DialogProvider.ShowDialog(parameterValueChangeDialogViewModel, this))
                {
                    // A dialog that returns false cancels the finish, and the wizard stays on this
                    // step.
                    return false;
                }
            }

            return true;
        }

        protected override INorrorelGridContext? SetNavigationGridContext(bool refreshData)
        {
            // Clearing both lists forces them to be read again from the configuration below.
            if (refreshData)
            {
                Recipes = null;
                Parameters = null;
            }

            // Recipes are loaded in either view, from the Main configuration index; parameters are
            // loaded only when the Parameter view is built.
            Recipes ??= Configuration.GetEntities<ListRecipe>(ConfigurationObjectIndex.Main);

            if (this.ViewOptionName == BestmixDomainType.Recipe.Name)
            {
                return CreateRecipeNavigationGridContext();
            }

            if (this.ViewOptionName == BestmixDomainType.Parameter.Name)
            {
                return CreateParameterNavigationContext();
            }

            // Any view option other than Recipe or Parameter is rejected.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        private INorrorelGridContext CreateRecipeNavigationGridContext()
        {
            // The context is built only once; its item source is a delegate over Recipes, so a
            // reloaded list is shown without building the context again.
            if (_recipeNavigationContext == null)
            {
                _recipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Recipes);
                _recipeNavigationContext.SelectedItemChanged = async recipe =>
                {
                    // Selecting a recipe replaces RecipeFilter, which the Recipe processing grid
                    // reads to show only that recipe's rows.
                    RecipeFilter = new NorrorelFilter<BatchProcessingRecipeParameterRow>(x => x.RecipeId, recipe.Id);
                    await Task.CompletedTask;
                };
                _recipeNavigationContext.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixDomainType.Recipe.Name);
            }

            return _recipeNavigationContext;
        }

        private INorrorelGridContext CreateParameterNavigationContext()
        {
            // Parameters come from the Index2 configuration entry and are loaded lazily here,
            // after any refresh has cleared them.
            Parameters ??= Configuration.GetEntities<ListParameter>(ConfigurationObjectIndex.Index2);

            if (_parameterNavigationContext == null)
            {
                _parameterNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Parameters);
                _parameterNavigationContext.SelectedItemChanged = async parameter =>
                {
                    // Selecting a parameter replaces ParameterFilter, which the Parameter
                    // processing grid reads to show only that parameter's rows.
                    ParameterFilter = new NorrorelFilter<BatchProcessingRecipeParameterRow>(x => x.ParameterId, parameter.Id);
                    await Task.CompletedTask;
                };

                _parameterNavigationContext.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixDomainType.Parameter.Name);
            }

            return _parameterNavigationContext;
        }

        protected override Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            // ProcessingRows is re-pointed at BaseProcessingRows on every call, so both cached
            // grids, whose DynamicItems read ProcessingRows, show the current base rows.
            ProcessingRows = BaseProcessingRows;

            if (this.ViewOptionName == BestmixDomainType.Recipe.Name)
            {
                // Each view's processing context is built on first use and reused afterwards.
                _recipeProcessingGridContext ??= CreateRecipeProcessingGridContext();
                return Task.FromResult<INorrorelGridContext>(_recipeProcessingGridContext);
            }

            if (this.ViewOptionName == BestmixDomainType.Parameter.Name)
            {
                _parameterProcessingGridContext ??= CreateParameterProcessingGridContext();
                return Task.FromResult<INorrorelGridContext>(_parameterProcessingGridContext);
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Builds the Recipe-view grid. Its parameter columns come from a shared helper that
        /// receives the same edit handler, decorator, list-value settings and permissions used by
        /// the Parameter view, and its Set All menu is created in recipe mode.
        /// </summary>
        private NorrorelGridContext<BatchProcessingRecipeParameterRow> CreateRecipeProcessingGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingRecipeParameterRow> { GridBands = new NorrorelObservableCollection<NorrorelGridBand>() };

            BatchProcessingViewModelHelper.AddParameterFieldsForRecipesGridContext(gridContext, ProcessingValueEdited, ParameterRestrictionsDecorator,
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup),
                Permissions);

            gridContext.DynamicItems = () => ProcessingRows;
            gridContext.DynamicFixedFilter = () => RecipeFilter;
            gridContext.EnableCustomRowColoring = true;
            gridContext.ContextMenuItems = CreateContextMenuButtons(true);
            return gridContext;
        }

        /// <summary>
        /// Handles a single cell edit. It maps the edited column to a ParameterType, lets the
        /// push-pull helper clear or cancel the edit, fetches the framework value and the overwrite
        /// flag, sends a one-row batch, and then refreshes that row from BaseProcessingRows.
        /// </summary>
        private async Task ProcessingValueEdited(RowCellValue rowCell)
        {
            var parameterValue = (BatchProcessingRecipeParameterRow)rowCell.CurrentRow!;
            var value = rowCell.CellValue;

            ParameterType parameterType = 0;
            // The selected column identifies which of the four value kinds was edited. Any other
            // column throws before anything is sent.
            switch (ProcessingGridContext.SelectedColumn.FieldBindingPath)
            {
                case nameof(BatchProcessingRecipeParameterRow.VisualValue):
                    parameterType = ParameterType.VisualValue;
                    break;
                case nameof(BatchProcessingRecipeParameterRow.TargetVisualValue):
                    parameterType = ParameterType.TargetValue;
                    break;
                case nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue):
                    parameterType = ParameterType.MinimumValue;
                    break;
                case nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue):
                    parameterType = ParameterType.MaximumValue;
                    break;
                default:
                    throw new NotImplementedException($"Field {parameterType} is not supported!");
            }

            // Works out whether this row's framework value counts as overwritten; both the
            // clearing check and the constraint lookup use this result.
            bool isPushPullFrameworkOverrideApplicable =
                FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(parameterValue, true);

            // A false result from the helper ends the edit here, and nothing is sent to the
            // server.
            if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForParameters(this, value, rowCell.OldCellValue, parameterValue,
                    isPushPullFrameworkOverrideApplicable, parameterType))
            {
                return;
            }

            // Returns the framework value to send with the change and the overwrite flag stored on
            // this row's entry; rowCell.CellValue is assumed to be non-null at this point.
            var (frameworkValue, updatedValue) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForParameters(
                parameterValue, _formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable, rowCell.CellValue!);

            // Single-element lists let UpdateProcessingRows, which also serves Set All, refresh
            // just this recipe–parameter pair.
            var recipeIdInList = new List<int> { parameterValue.RecipeId };
            var parameterIdInList = new List<int> { parameterValue.ParameterId };

            // One entry for the edited pair, carrying the kind of value, the new value and the
            // framework value.
            var arg = new SetRecipeParameterValueBatchProcessingArg(
                new List<RecipeParameterWithFrameworkValueOverwritten>
                {
                    new(parameterValue.ParameterId, parameterValue.RecipeId, updatedValue)
                },
                parameterType, value, frameworkValue);

            await SetValueBatchProcessing(arg);
            // Runs after the awaited server call, so the copied values come from
            // BaseProcessingRows as it stands once the call has finished.
            UpdateProcessingRows(recipeIdInList, parameterIdInList, parameterType);
        }

        /// <summary>
        /// Builds the Parameter-view grid: descriptive recipe columns in one band, then four
        /// variable-type value columns in a second band, each with its own edit permission, all
        /// sharing ProcessingValueEdited and ParameterRestrictionsDecorator.
        /// </summary>
        private NorrorelGridContext<BatchProcessingRecipeParameterRow> CreateParameterProcessingGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingRecipeParameterRow> { GridBands = new NorrorelObservableCollection<NorrorelGridBand>() };

            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            var valueBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            // Recipe identity columns, so each row of the chosen parameter shows which recipe it
            // belongs to.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.SiteDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);

            // The Version and Status columns exist only when the matching application setting is
            // on; Status starts hidden.
            if (_applicationSettings.UseRecipeVersions)
            {
                gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
            }

            if (_applicationSettings.UseRecipeStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            // Every field added so far is a recipe column and goes into the unnamed, fixed first
            // band.
            gridContext.GridFields.ForEach(x =>
            {
                x.Band = emptyBand;
            });

            gridContext.GridBands.Add(emptyBand);
            gridContext.AddBandSeparator = true;

            // These four properties feed the decorator's output (min/max comparison and
            // overwritten icon), so they are passed with each value column's decorator.
            var changeValueEventColumns = new Expression<Func<BatchProcessingRecipeParameterRow, object?>>[]
                { x => x.VisualValue, x => x.MinimumVisualValue, x => x.MaximumVisualValue, x => x.IsFrameworkValueOverwritten };

            // The Value column takes its editor from each row's data type, list values and number
            // of decimals, and is editable only with the manage-values permission.
            gridContext.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, ProcessingValueEdited,
                    null, settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout), settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup)).WithDecorator(
                    x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.VisualValue)), changeValueEventColumns)
                .WithIsEditable(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterValues))
                .WithBand(valueBand);

            // The Target column is gated by its own manage-targets permission.
            gridContext.AddFieldVariableType("paramtarget", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType,
                    x => x.ListValues, x => x.NumberOfDecimals, 2000, true, ProcessingValueEdited,
                    null, settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout), settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup)).WithDecorator(
                    x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.TargetVisualValue)), changeValueEventColumns)
                .WithIsEditable(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterTargets))
                .WithBand(valueBand);

            // Minimum and Maximum share one permission and are also read-only on rows where
            // IsNotNumericAndNotPriceParameter is true.
            gridContext.AddFieldVariableType("paramminimum", BestmixToken.Field_Minimum, x => x.MinimumVisualValue,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, ProcessingValueEdited,
                    null, settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout), settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup)).WithDynamicIsReadonly<BatchProcessingRecipeParameterRow>(
                    x => x.IsNotNumericAndNotPriceParameter).WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue)), changeValueEventColumns)
                .WithIsEditable(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax))
                .WithBand(valueBand);

            gridContext.AddFieldVariableType("parammaximum", BestmixToken.Field_Maximum, x => x.MaximumVisualValue,
                    x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, ProcessingValueEdited,
                    null, settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout), settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup)).WithDynamicIsReadonly<BatchProcessingRecipeParameterRow>(
                    x => x.IsNotNumericAndNotPriceParameter).WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue)), changeValueEventColumns)
                .WithIsEditable(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax))
                .WithBand(valueBand);

            // The value band is added after the recipe band, so the value columns appear to the
            // right of it.
            gridContext.GridBands.Add(valueBand);

            gridContext.DynamicItems = () => ProcessingRows;
            gridContext.EnableCustomRowColoring = true;
            gridContext.DynamicFixedFilter = () => ParameterFilter;
            // Set All is created in parameter mode here, which changes how recipe and parameter
            // ids are chosen for the refresh in SetAllValues.
            gridContext.ContextMenuItems = CreateContextMenuButtons(false);
            return gridContext;
        }

        /// <summary>
        /// Builds the cell decoration for one value column. Numeric and Price rows get the common
        /// restriction decoration plus a min-over-max error icon, then, if the cell has a value or
        /// is marked overwritten, at most one push-pull origin icon is added.
        /// </summary>
        private NorrorelGridCellDecoration ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
        {
            var parameterValue = (BatchProcessingRecipeParameterRow)rowCell.CurrentRow!;

            // A cell that is empty still counts when the row's framework value is marked
            // overwritten, so the overwritten icon can show on cleared cells.
            bool HasValueOrOverwritten(object? paramValue) =>
                paramValue != null || parameterValue.IsFrameworkValueOverwritten;

            var ret = new NorrorelGridCellDecoration();

            // User settings are read on every decoration. A missing setting shows the overwritten
            // and framework icons by default, but not the local-value icon.
            var showFrameworkOverwrittenIcons = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name)?.ToBool() ?? true;
            var showFrameworkValueIcons = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name)?.ToBool() ?? true;
            var showLocalValueIcons = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name)?.ToBool() ?? false;
            var isRecipeWithPushPullData = parameterValue.Recipe.HasPushPullData;

            // Only Numeric and Price parameters have min/max restrictions to check.
            if (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price)
            {
                double? visualMinimum = null;
                double? visualMaximum = null;
                double? visualValue = null;

                if (parameterValue?.MinimumVisualValue != null)
                {
                    visualMinimum = parameterValue?.MinimumVisualValue as double?;
                }

                if (parameterValue?.MaximumVisualValue != null)
                {
                    visualMaximum = parameterValue?.MaximumVisualValue as double?;
                }

                if (parameterValue?.VisualValue != null)
                {
                    visualValue = parameterValue?.VisualValue.ToNullableDouble();
                }

                // The common decorator compares the row's value with its minimum and maximum for
                // the column named by fieldName.
                ret = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                    visualMinimum, visualMaximum, null, null, visualValue,
                    parameterValue));

                // The 0.000001 tolerance ignores rounding noise. With min 5.1 and max 5, 5.099999
                // > 5 flags an error; with min 5.0000005 and max 5, 4.9999995 > 5 does not. If
                // either bound is null, the lifted comparison is false and no icon is added.
                if (visualMinimum - 0.000001 > visualMaximum)
                {
                    // The error icon goes only on the bound column being decorated, with a message
                    // that matches that side.
                    if (fieldName == nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue))
                    {
                        ret.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum, default));
                    }

                    if (fieldName == nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue))
                    {
                        ret.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum, default));
                    }
                }
            }

            // Origin icons apply only to cells that have a value or are overwritten. Minimum and
            // Maximum also require Numeric or Price, Target excludes Table, and Value has no type
            // limit.
            if ((fieldName == nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue) && HasValueOrOverwritten(parameterValue.MinimumVisualValue)
                                                                                          && (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric ||
                                                                                              parameterValue.DataType.ValueDataType == NorrorelDataType.Price))
                || (fieldName == nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue) && HasValueOrOverwritten(parameterValue.MaximumVisualValue) && (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric ||
                                                                                                                                                            parameterValue.DataType.ValueDataType == NorrorelDataType.Price))
                || (fieldName == nameof(BatchProcessingRecipeParameterRow.TargetVisualValue) && HasValueOrOverwritten(parameterValue.TargetVisualValue)
                                                                                           && parameterValue.DataType.ValueDataType != NorrorelDataType.Table)
                || (fieldName == nameof(BatchProcessingRecipeParameterRow.VisualValue) && HasValueOrOverwritten(parameterValue.VisualValue)))
            {
                // The checks are ordered so that only one icon is added: overwritten first, then a
                // framework value (push-pull command present), then a local value.
                if (showFrameworkOverwrittenIcons && parameterValue.IsFrameworkValueOverwritten)
                {
                    ret.Icons.Add(new NorrorelGridIcon(BestmixImage.LocalOverwrittenValue,
                        BestmixToken.Tooltip_FrameworkOverwritten));
                }
                else if (showFrameworkValueIcons && parameterValue.PushPullCommandId != null &&
                         !parameterValue.IsFrameworkValueOverwritten)
                {
                    ret.Icons.Add(new NorrorelGridIcon(BestmixImage.FrameworkValue, BestmixToken.Tooltip_FrameworkValue));
                }
                else if (showLocalValueIcons && isRecipeWithPushPullData && parameterValue.PushPullCommandId == null &&
                         !parameterValue.IsFrameworkValueOverwritten &&
                         parameterValue.DataType.ValueDataType != NorrorelDataType.Table)
                {
                    ret.Icons.Add(new NorrorelGridIcon(NorrorelImage.Circle_Orange_md,
                        BestmixToken.Tooltip_LocalValue));
                }
            }

            return ret;
        }

        /// <summary>
        /// The flag is captured in the command so SetAllValues knows which view built the menu;
        /// _canSetAll is evaluated each time the command's availability is checked.
        /// </summary>
        private NorrorelMenuItemCollection? CreateContextMenuButtons(bool isRecipeProcessingContext)
        {
            var setAllCommand = CommandBuilder.CreateAsync(() => SetAllValues(isRecipeProcessingContext), () => _canSetAll);
            var contextMenu = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllCommand, () => true)
            };

            return contextMenu;
        }

        /// <summary>
        /// Copies the selected cell's value to every visible row of the processing grid for the
        /// same column, sends it as one batch, then refreshes the affected rows from
        /// BaseProcessingRows.
        /// </summary>
        private async Task SetAllValues(bool isRecipeProcessingContext)
        {
            var row = (BatchProcessingRecipeParameterRow)this.ProcessingGridContext.SelectedItem!;
            var field = ProcessingGridContext.SelectedColumn!.FieldBindingPath;
            // In recipe mode, the data type name of the selected row limits which parameters are
            // refreshed afterwards.
            var valueType = row.DataTypeName;

            if (field == nameof(BatchProcessingRecipeParameterRow.VisualValue) || field == nameof(BatchProcessingRecipeParameterRow.TargetVisualValue)
                || field == nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue) || field == nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue))
            {
                ParameterType parameterType = 0;
                object? newValue = null;

                // Picks the ParameterType and reads the value to copy from the selected row, for
                // the same column that was clicked.
                switch (field)
                {
                    case nameof(BatchProcessingRecipeParameterRow.VisualValue):
                        parameterType = ParameterType.VisualValue;
                        newValue = row.VisualValue;
                        break;
                    case nameof(BatchProcessingRecipeParameterRow.TargetVisualValue):
                        parameterType = ParameterType.TargetValue;
                        newValue = row.TargetVisualValue;
                        break;
                    case nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue):
                        parameterType = ParameterType.MinimumValue;
                        newValue = row.MinimumVisualValue;
                        break;
                    case nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue):
                        parameterType = ParameterType.MaximumValue;
                        newValue = row.MaximumVisualValue;
                        break;
                    default:
                        throw new NotImplementedException($"Field {parameterType} is not supported!");
                }

                // Only rows still visible after the grid's fixed filter and any user filtering
                // receive the value. With no visible rows, nothing is sent.
                var filteredProcessingRows = ProcessingGridContext.VisibleItems().OfType<BatchProcessingRecipeParameterRow>().ToList();

                if (filteredProcessingRows.IsNullOrEmpty())
                {
                    return;
                }

                // In recipe mode the single selected recipe and the visible parameters of the same
                // data type are refreshed. In parameter mode the selected parameter and every
                // visible recipe are refreshed. For example, in parameter mode with visible rows
                // for recipes 10, 11 and 12 of parameter 7, recipeIds is {10, 11, 12} and
                // parameterIds is {7}.
                var recipeIds = isRecipeProcessingContext
                    ? new List<int> { row.RecipeId } : filteredProcessingRows.Select(x => x.RecipeId).ToList();
                var parameterIds = isRecipeProcessingContext
                    ? filteredProcessingRows.Where(x => x.DataTypeName == valueType).Select(x => x.ParameterId).ToList()
                    : new List<int> { row.ParameterId };

                var changeValueArg = new List<RecipeParameterWithFrameworkValueOverwritten>();

                // Each visible row is sent with its own overwrite flag, taken from the same
                // applicability check that single-cell edits use.
                foreach (var filteredRow in filteredProcessingRows)
                {
                    if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(filteredRow, true))
                    {
                        changeValueArg.Add(new RecipeParameterWithFrameworkValueOverwritten(filteredRow.ParameterId, filteredRow.RecipeId, true));
                    }
                    else
                    {
                        changeValueArg.Add(new RecipeParameterWithFrameworkValueOverwritten(filteredRow.ParameterId, filteredRow.RecipeId, false));
                    }
                }

                // No framework value is passed here, unlike a single-cell edit; the batch carries
                // the column kind and the one copied value.
                var arg = new SetRecipeParameterValueBatchProcessingArg(changeValueArg, parameterType, newValue);
                await SetValueBatchProcessing(arg);
                UpdateProcessingRows(recipeIds, parameterIds, parameterType);
            }
        }

        /// <summary>
        /// Refreshes ProcessingRows after a server update. For each row whose recipe and parameter
        /// ids are both in the given lists, it copies both the visual and the stored value of the
        /// edited kind from the row in BaseProcessingRows with the same ids.
        /// </summary>
        private void UpdateProcessingRows(List<int> recipeIds, List<int> parameterIds, ParameterType parameterType)
        {
            foreach (var processingRowToUpdate in ProcessingRows.Where(x => recipeIds.Contains(x.RecipeId) && parameterIds.Contains(x.ParameterId)))
            {
                // Rows with no match in BaseProcessingRows keep their current values.
                var existingValue = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == processingRowToUpdate.RecipeId && x.ParameterId == processingRowToUpdate.ParameterId);

                if (existingValue != null)
                {
                    // Only the edited kind of value is copied, so the row's other columns stay as
                    // they are.
                    switch (parameterType)
                    {
                        case ParameterType.VisualValue:
                            processingRowToUpdate.VisualValue = existingValue.VisualValue;
                            processingRowToUpdate.Value = existingValue.Value;
                            break;
                        case ParameterType.TargetValue:
                            processingRowToUpdate.TargetVisualValue = existingValue.TargetVisualValue;
                            processingRowToUpdate.TargetValue = existingValue.TargetValue;
                            break;
                        case ParameterType.MinimumValue:
                            processingRowToUpdate.MinimumVisualValue = existingValue.MinimumVisualValue;
                            processingRowToUpdate.MinimumValue = existingValue.MinimumValue;
                            break;
                        case ParameterType.MaximumValue:
                            processingRowToUpdate.MaximumVisualValue = existingValue.MaximumVisualValue;
                            processingRowToUpdate.MaximumValue = existingValue.MaximumValue;
                            break;
                        default:
                            throw new NotImplementedException($"Field {parameterType} is not supported!");
                    }
                }
            }
        }
    }
}
