/*
 * Runs the edit screen for a single parameter entity. It builds a general form, a grid of list
 * values, an expression editor that can insert parameter codes, a used-entities grid and a
 * report-definition grid. For table parameters it adds a grid of column parameters and a grid of
 * row values. Most user edits go to server functions (ExecuteFunction, ExecuteSharedFunction) that
 * change the entity's working copy, after which the affected form or grid context is rebuilt from
 * Entity. List values are edited in a cloned collection, ListValuesCopyForEdit, that is created
 * only when an entity is opened, and only rows that pass row validation are written back into
 * Entity.ListValues. OnBeforeEntitySave blocks saving on an expression error, an invalid form, a
 * field-list value without a value, or codes that repeat when case is ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// Edit view model for Parameter that also answers tab validation through GetFieldsOnTab and
/// TabErrors; which tabs appear depends on the data type, the report flag and function permissions,
/// as set in SetTabVisibility.
/// </summary>
public class ParameterEditViewModel : EditViewModelBase<Parameter>, IHasTabIndexValidation
{
    /// <summary>
    /// Tab positions used by SelectedTabIndex, TabChanged and GetFieldsOnTab; only the general and
    /// expressions tabs report bound fields for tab validation.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexExpressions = 1;
    private const int TabIndexUsedEntities = 2;
    private const int TabIndexTableValues = 4;
    /// <summary>
    /// Choices offered by the overview-filter combo box; CreateParameterForm clears and refills
    /// this same instance for field-list parameters that are not report parameters.
    /// </summary>
    private NorrorelObservableCollection<ParameterOverviewFilterSelection> _filters = new();
    /// <summary>
    /// Set by SaveAndClose so OnAfterEntitySaved skips rebuilding the form; it is reset only in
    /// OnInitialized, so it stays true for any later save on the same instance.
    /// </summary>
    private bool _saveAndCloseInProgress;
    private int _selectedTabIndex;

    /// <summary>
    /// Rows shown in the table-values grid, built from Entity.VisualValue and written back by
    /// MapVisualValuesRowsToTableParameterValue; row add and remove refill this instance in place
    /// with OverwriteFrom, while CreateAndSetDataContext replaces it with a new instance.
    /// </summary>
    private OverwritableCollection<TableParameterVisualValuesRow> _tableParameterVisualValuesRows = new();
    private NorrorelFormContext<Parameter> _parameterForm;
    private bool _listValuesVisible;
    private bool _expressionsVisible;
    private bool _usedEntitiesVisible;
    private bool _reportDefinitionVisible;
    private bool _tableValuesVisible;
    private NorrorelGridContext<ParameterListValue> _listValuesGridContext;
    /// <summary>
    /// Caret position in the expression editor; the navigation callback inserts the selected
    /// parameter code here and then moves it past the inserted text.
    /// </summary>
    private int _expressionCursorPosition;
    /// <summary>
    /// Only the change of this flag matters, not its value: each flip raises a change notification
    /// that the view reacts to.
    /// </summary>
    private bool _expressionToggleFocus;
    private ISelectEntityViewModel<ListParameter> _parameterNavigation;
    private INorrorelGridContext _domainReferenceUsageGridContext;
    private NorrorelGridContext<ReportDefinitionTypeValue> _reportDefinitionsGridContext;
    private NorrorelMenuItemCollection _parameterButtons;
    private NorrorelGridContext<ParameterTableIdValue> _parameterGridContext;
    private NorrorelGridContext<TableParameterVisualValuesRow> _parameterValuesGridContext;
    private IControlUserSetting _expressionsLayoutUserSettings;
    private IControlUserSetting _tableValuesLayoutControlUserSettings;
    private IControlUserSetting _settingForParameterListValuesLookup;
    private IControlUserSetting _settingForParameterListValuesGrid;
    private ParameterListValueCollection _listValuesCopyForEdit;
    private ParameterExpressionsHelpViewModel _parameterExpressionsHelpViewModel;
    private NorrorelTranslateToken _expressionFailure;

    /// <summary>
    /// Like the other bindable properties in this class, the setter returns early on an equal
    /// value, so no change notification is raised when nothing changes.
    /// </summary>
    public int SelectedTabIndex
    {
        get { return _selectedTabIndex; }
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public NorrorelFormContext<Parameter> ParameterForm
    {
        get { return _parameterForm; }
        set
        {
            if (Equals(_parameterForm, value)) return;
            _parameterForm = value;
            OnPropertyChanged(nameof(ParameterForm));
        }
    }

    public bool ListValuesVisible
    {
        get { return _listValuesVisible; }
        set
        {
            if (_listValuesVisible == value) return;
            _listValuesVisible = value;
            OnPropertyChanged(nameof(ListValuesVisible));
        }
    }

    public bool ExpressionsVisible
    {
        get { return _expressionsVisible; }
        set
        {
            if (_expressionsVisible == value) return;
            _expressionsVisible = value;
            OnPropertyChanged(nameof(ExpressionsVisible));
        }
    }

    public bool UsedEntitiesVisible
    {
        get { return _usedEntitiesVisible; }
        set
        {
            if (_usedEntitiesVisible == value) return;
            _usedEntitiesVisible = value;
            OnPropertyChanged(nameof(UsedEntitiesVisible));
        }
    }

    public bool ReportDefinitionsVisible
    {
        get { return _reportDefinitionVisible; }
        set
        {
            if (_reportDefinitionVisible == value) return;
            _reportDefinitionVisible = value;
            OnPropertyChanged(nameof(ReportDefinitionsVisible));
        }
    } 
    
    public bool TableValuesVisible
    {
        get { return _tableValuesVisible; }
        set
        {
            if (_tableValuesVisible == value) return;
            _tableValuesVisible = value;
            OnPropertyChanged(nameof(TableValuesVisible));
        }
    }

    public NorrorelGridContext<ParameterListValue> ListValuesGridContext
    {
        get { return _listValuesGridContext; }
        set
        {
            if (Equals(_listValuesGridContext, value)) return;
            _listValuesGridContext = value;
            OnPropertyChanged(nameof(ListValuesGridContext));
        }
    }

    public int ExpressionCursorPosition
    {
        get { return _expressionCursorPosition; }
        set
        {
            if (_expressionCursorPosition == value) return;
            _expressionCursorPosition = value;
            OnPropertyChanged(nameof(ExpressionCursorPosition));
        }
    }

    public bool ExpressionToggleFocus
    {
        get { return _expressionToggleFocus; }
        set
        {
            if (_expressionToggleFocus == value) return;
            _expressionToggleFocus = value;
            OnPropertyChanged(nameof(ExpressionToggleFocus));
        }
    }

    public ISelectEntityViewModel<ListParameter> ParameterNavigation
    {
        get { return _parameterNavigation; }
        set
        {
            if (Equals(_parameterNavigation, value)) return;
            _parameterNavigation = value;
            OnPropertyChanged(nameof(ParameterNavigation));
        }
    }

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get { return _domainReferenceUsageGridContext; }
        set
        {
            if (Equals(_domainReferenceUsageGridContext, value)) return;
            _domainReferenceUsageGridContext = value;
            OnPropertyChanged(nameof(UsedEntitiesGridContext));
        }
    }

    public NorrorelGridContext<ReportDefinitionTypeValue> ReportDefinitionsGridContext
    {
        get { return _reportDefinitionsGridContext; }
        set
        {
            if (Equals(_reportDefinitionsGridContext, value)) return;
            _reportDefinitionsGridContext = value;
            OnPropertyChanged(nameof(ReportDefinitionsGridContext));
        }
    }

    public NorrorelMenuItemCollection TableParameterButtons
    {
        get { return _parameterButtons; }
        set
        {
            if (Equals(_parameterButtons, value)) return;
            _parameterButtons = value;
            OnPropertyChanged(nameof(TableParameterButtons));
        }
    }

    /// <summary>
    /// Set only by CreateAndSetParametersContext; lists the parameters that make up the columns of
    /// a table parameter.
    /// </summary>
    public NorrorelGridContext<ParameterTableIdValue> ParameterGridContext
    {
        get { return _parameterGridContext; }
        private set
        {
            if (Equals(_parameterGridContext, value)) return;
            _parameterGridContext = value;
            OnPropertyChanged(nameof(ParameterGridContext));
        }
    }

    /// <summary>
    /// Replaced on every CreateAndSetDataContext call, so the view rebinds to a fresh grid after
    /// parameters are added or removed.
    /// </summary>
    public NorrorelGridContext<TableParameterVisualValuesRow> ParameterValuesGridContext
    {
        get { return _parameterValuesGridContext; }
        private set
        {
            if (Equals(_parameterValuesGridContext, value)) return;
            _parameterValuesGridContext = value;
            OnPropertyChanged(nameof(ParameterValuesGridContext));
        }
    }

    public IControlUserSetting ExpressionsLayoutUserSettings
    {
        get { return _expressionsLayoutUserSettings; }
        set
        {
            if (Equals(_expressionsLayoutUserSettings, value)) return;
            _expressionsLayoutUserSettings = value;
            OnPropertyChanged(nameof(ExpressionsLayoutUserSettings));
        }
    }

    public IControlUserSetting TableValuesLayoutControlUserSettings
    {
        get { return _tableValuesLayoutControlUserSettings; }
        private set
        {
            if (Equals(_tableValuesLayoutControlUserSettings, value)) return;
            _tableValuesLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(TableValuesLayoutControlUserSettings));
        }
    }

    public IControlUserSetting SettingForParameterListValuesLookup
    {
        get { return _settingForParameterListValuesLookup; }
        set
        {
            if (Equals(_settingForParameterListValuesLookup, value)) return;
            _settingForParameterListValuesLookup = value;
            OnPropertyChanged(nameof(SettingForParameterListValuesLookup));
        }
    }

    public IControlUserSetting SettingForParameterListValuesGrid
    {
        get { return _settingForParameterListValuesGrid; }
        set
        {
            if (Equals(_settingForParameterListValuesGrid, value)) return;
            _settingForParameterListValuesGrid = value;
            OnPropertyChanged(nameof(SettingForParameterListValuesGrid));
        }
    }

    /// <summary>
    /// These helpers compare the entity's value data type; a null Entity or DataType makes each of
    /// them false.
    /// </summary>
    private bool IsNumericParameter => Entity?.DataType?.ValueDataType == NorrorelDataType.Numeric;
    private bool IsPriceParameter => Entity?.DataType?.ValueDataType == NorrorelDataType.Price;

    private bool IsTableParameter => Entity?.DataType?.ValueDataType == NorrorelDataType.Table;

    /// <summary>
    /// Reads Entity without a null check; used when building the form to decide whether the
    /// overview-filter field is added.
    /// </summary>
    public bool IsNotReportParameter => !Entity.IsReportParameter;

    public NorrorelObservableCollection<ParameterOverviewFilterSelection> OverviewFilters
    {
        get { return _filters; }
        set
        {
            if (Equals(_filters, value)) return;
            _filters = value;
            OnPropertyChanged(nameof(OverviewFilters));
        }
    }

    /// <summary>
    /// Working copy of the list values that the list-value grid edits; it is cloned from
    /// Entity.ListValues on open, and CopyValidListValuesToEntity pushes only valid rows back to
    /// the entity.
    /// </summary>
    public ParameterListValueCollection ListValuesCopyForEdit
    {
        get { return _listValuesCopyForEdit; }
        set
        {
            if (Equals(_listValuesCopyForEdit, value)) return;
            _listValuesCopyForEdit = value;
            OnPropertyChanged(nameof(ListValuesCopyForEdit));
        }
    }

    /// <summary>
    /// Builds the contexts that do not need an opened entity's details, then loads the user
    /// settings for the table-value layout and for the list-value lookup and grid.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        _saveAndCloseInProgress = false;
        // The parentheses make the extension receive null when Entity is null, instead of skipping
        // the call as a plain null-conditional chain would.
        UsedEntitiesGridContext =
            (Entity?.UsedEntities).CreateUsedEntitiesGridContext();
        ParameterForm = await CreateParameterForm();

        ListValuesGridContext = CreateListValuesGridContext();
        // Creates the plus button and the column-parameter grid once; the grid reads
        // Entity.TableData lazily through DynamicItems, so it follows later entity changes.
        CreateAndSetParametersContext();
        ExpressionsLayoutUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .Parameter_TableValues_Layout);
        TableValuesLayoutControlUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .Parameter_TableValues_LayoutControlUserSettings);
        SettingForParameterListValuesGrid =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ParameterListValueSelection_GridLayout);
        SettingForParameterListValuesLookup =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ParameterListValueSelection_Lookup);
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        //When data type is changed the reference should be calculated again - the request arrives in the API when the data type is changed
        //The control is therefore added here on this event - Form events are not readable as they happen after entity has been assigned to the ViewModel during opening
        await CalculateReferencesInParameter();
    }
    
    //Visual trigger of data reload on tabChange - so data will always be up to date
    public async void TabChanged()
    {
        // Only the used-entities tab triggers work; switching to any other tab makes no server
        // call.
        if(SelectedTabIndex == TabIndexUsedEntities)
        {
            await CalculateReferencesInParameter();
            //As the ViewModel is open when References in parameter is calculated the Parameter Entity must be refetched for the View to be refreshed
            //This should only happen on current Tab or users will see refresh of gui when they manually select the tab.
            UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();
        }
    }

    /// <summary>
    /// Asks the server to recalculate the references of the current parameter; the result is read
    /// back through Entity.UsedEntities.
    /// </summary>
    private Task CalculateReferencesInParameter()
    {
        return ExecuteFunction(ApiFunction.CalculateReferencesInParameter);
    }

    /// <summary>
    /// Sets up everything that depends on the opened entity: the list-value copy, the form,
    /// parameter navigation for the expression editor, tab visibility and start tab, the report and
    /// table grids, and finally the validator.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        // Each list value is pointed at the opened entity first, and the clone in the next step is
        // then taken from those values.
        Entity.ListValues.ForEach(x => x.OverrideParameter = Entity);
        ListValuesCopyForEdit = Entity.ListValues.Clone();
        ParameterForm = await CreateParameterForm();
        // All parameters are loaded for the navigation list; the filter passed below narrows what
        // can be picked.
        IList<ListParameter> parameters = await ApiClient.GetListObjects<ListParameter>(null, false);
        var parameterContext = CommonGridContexts.GridContextBuilder.CreateOverviewContext<ListParameter>();
        // Turning this off keeps entities blocked by security in the overview context instead of
        // hiding them.
        parameterContext.HideEntitiesBlockedBySecurity = false;

        ParameterNavigation = SelectEntityViewModelFactory.CreateInstance(
            false,
            ParameterFilterHelper.ParameterFilterNumericPriceDateNoReport(),
            selectContext: new SelectFromListContext<ListParameter>
            {
                CustomContext = parameterContext,
                CustomItems = parameters
            });

        // Inserts the chosen parameter's code at the caret. Example: with UserExpression "A + "
        // and the caret at 4, a 5-character result from the helper is appended at position 4 and
        // the caret moves to 9.
        ParameterNavigation.OnItemSelected = parameter => {
            int cursor = ExpressionCursorPosition;
            string expression = DomainExpressionHelper.ExpressionWithCode(parameter.Code);

            // A null expression counts as empty; ExpressionCursorPosition must lie within the
            // current text, because string.Insert rejects an index past the string length.
            UserExpression = (UserExpression ?? "").Insert(cursor, expression);

            ExpressionToggleFocus = !ExpressionToggleFocus; // Will Trigger update of UserExpression binding to Editor
            ExpressionCursorPosition = cursor + expression.Length; // Update the cursor position after inserting the parameter code
        };
        // Picks up any expression error already stored on the entity, so a failure shows as soon
        // as the entity opens.
        SetValidateUserExpression();
        SetTabVisibility(Entity.IsReportParameter);
        // An existing table parameter opens on the table-values tab when that tab is visible
        // (permission granted); new entities and non-table parameters always open on the general
        // tab.
        SelectedTabIndex = IsNewlyCreatedEntity || !IsTableParameter
             ? TabIndexGeneral
             : TableValuesVisible
                 ? TabIndexTableValues
                 : TabIndexGeneral;
        CreateReportDefinitionsGridContext();
        // Builds the table-value rows and grid; for a non-table parameter Entity.VisualValue is
        // not a row collection, so the grid starts empty.
        await CreateAndSetDataContext();
        await base.OnAfterEntityOpened();
        // The validator gets its own fresh list of all parameters, fetched after the base open
        // handling.
        IList<ListParameter> parameterList = await ApiClient.GetListObjects<ListParameter>(null, false);

        Validator = new ParameterValidator(this, parameterList);
    }

    /// <summary>
    /// Each tab needs its function permission. Expressions and used entities show only for
    /// parameters that are neither tables nor report parameters, report definitions only for
    /// non-table report parameters, and table values only for tables. The report flag is passed in
    /// so ReportParameterChanged can apply the newly ticked value.
    /// </summary>
    private void SetTabVisibility(bool isReportParameter)
    {
        ExpressionsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission
                .ParameterEdit_Tab_Expressions) &&
            !IsTableParameter && !isReportParameter;
        UsedEntitiesVisible =
            Permissions.HasFunctionPermission(BestmixFunctionPermission
                .ParameterEdit_Tab_UsedParameters) &&
            !IsTableParameter && !isReportParameter;
        ReportDefinitionsVisible = Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ParameterEdit_Tab_ReportDefinitions) &&
            !IsTableParameter && isReportParameter;
        TableValuesVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission
                .ParameterEdit_Tab_TableValues) &&
            IsTableParameter;
    }

    /// <summary>
    /// Closes the expressions help window if one is still open from HelpWithExpressions.
    /// </summary>
    public override async Task OnAfterEntityClosed()
    {
        await base.OnAfterEntityClosed();

        if (_parameterExpressionsHelpViewModel != null)
        {
            await _parameterExpressionsHelpViewModel.TryCloseAsync();
        }
    }

    public override async Task OnAfterEntitySaved()
    {
        if (!_saveAndCloseInProgress)
        {
            //ParameterForm gui needs new data when save is done - but not at the moment when saveAndClose() is used as gui will close afterward
            ParameterForm = await CreateParameterForm();
        }
        // The base save handling runs after the form is rebuilt.
        await base.OnAfterEntitySaved();
    }

    /// <summary>
    /// Sets the flag before delegating, so OnAfterEntitySaved during this save does not rebuild a
    /// form that is about to close.
    /// </summary>
    public override Task SaveAndClose()
    {
        using (ClosingTracker.BeginClosing())
        {
            _saveAndCloseInProgress = true;
            return base.SaveAndClose();
        }
    }

    public override Task<bool> HasPendingChanges()
    {
        //Update of Entity with Expression
        ExpressionToggleFocus = !ExpressionToggleFocus;
        // The second flip returns the flag to its starting value; both flips still raise
        // notifications, so the editor text is pushed into the entity before the base check runs.
        ExpressionToggleFocus = !ExpressionToggleFocus;
        return base.HasPendingChanges();
    }

    /// <summary>
    /// Checks run in order, and the first failure shows its message and returns false: base checks,
    /// expression validity, missing field-list values or an invalid form, then duplicate list-value
    /// codes.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        if (!await base.OnBeforeEntitySave())
        {
            return false;
        }

        if (Entity.IsReportParameter)
        {
            // Report parameters keep no overview filter selection, whatever was ticked before the
            // report flag was set.
            Entity.OverviewFilterSelection.Clear();
        }

        //Update of Entity with Expression
        ExpressionToggleFocus = !ExpressionToggleFocus;
        ExpressionToggleFocus = !ExpressionToggleFocus;

        // Validation runs after the editor text has been flushed, so it checks the text the user
        // sees.
        await ValidateUserExpression();

        if (ExpressionFailure != null)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Invalid_Expression,
                NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.Ok,
                MsgBoxImage.Warning);
            return false;
        }

        // For field lists this checks Entity.ListValues, which holds only rows that passed row
        // validation, for any row without a value.
        if ((Entity?.IsFieldList == true && Entity.ListValues.Any(x => x.VisualValue == null))
            || ParameterForm?.IsValid == false)
        {
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SaveFailedNoValidState,
                NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.Ok,
                MsgBoxImage.Warning);
            return false;
        }

        // Codes are compared ignoring case, so "Ab" and "AB" are duplicates. Example: codes "A",
        // "a", "B" give a count of 2 for the first row, so the message shows once and the save
        // stops.
        if (Entity?.IsFieldList == true)
        {
            foreach (ParameterListValue libraryListValue in ListValuesCopyForEdit)
            {
                if (ListValuesCopyForEdit.Count(lv =>
                        StringComparer.InvariantCultureIgnoreCase.Equals(
                            lv.Code, libraryListValue.Code)) >
                    1)
                {
                    DialogProvider.ShowMessageBox(
                        this,
                        BestmixToken
                            .ErrMsg_CannotSaveParameterWithDuplicatedCodes,
                        NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                        MsgBoxButton.Ok, MsgBoxImage.Warning);
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the whole parameter form from the current entity; it also rebuilds
    /// ListValuesGridContext and the overview filter choices, so any call replaces those as well.
    /// </summary>
    private async Task<NorrorelFormContext<Parameter>> CreateParameterForm()
    {
        // Must be set before any list-value context is created, because
        // CreateListValuesLookupContext and CreateListValuesGridContext return an empty grid when
        // it is false.
        ListValuesVisible = Entity?.DataType?.IsFieldList ?? false;
        var ctx = new NorrorelFormContext<Parameter>(this);
        // The type is shown read-only and one-way, so the form never writes it back.
        ctx.AddFieldText(NorrorelTranslateToken.Field_Type,
                x => x.DomainSubType.DisplayValue, DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);
        // Leaving the equation field calls SetEquationCode, which sends the whole entity to the
        // working-copy update.
        ctx.AddFieldText(
            NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode, DisplayWidth.W300,
            SetEquationCode);
        // Without a data type the form holds only the type and equation fields.
        if (Entity?.DataType != null)
        {
            // Collects the value data types of every field-list data type; the field-list checkbox
            // appears when the entity's value type is one of them.
            var listTypes = NorrorelDataType.GetAll()
                .Where(x => x.IsFieldList)
                .Select(x => x.ValueDataType)
                .ToList();
            if (listTypes.Contains(Entity.DataType.ValueDataType))
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_FieldList, x => x.IsFieldList)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true);
            }

            // The report flag can be changed only on a newly created entity, and tables never show
            // it.
            ctx
                .AddFieldCheckBox(BestmixToken.Field_ReportParameter, x => x.IsReportParameter,
                    ReportParameterChanged)
                .WithIsReadOnly(!IsNewlyCreatedEntity)
                .WithIsVisible(!Entity.IsTable);
            ctx
                .AddFieldCheckBox(BestmixToken.Field_FixedNumberRows,
                    x => x.HasFixedNumberOfRows)
                .WithIsVisible(Entity.IsTable);
            // The editor kind follows the entity's data type; field-list types pick from the
            // lookup context. The call may return null, so the setup below is guarded.
            var defaultFormField = ctx.AddFieldVariableType(Entity.DataType,
                BestmixToken.Field_DefaultValue,
                x => x
                    .VisualValue, CreateListValuesLookupContext(),
                DisplayWidth.W300, maxLength: 2000,
                (o) => DefaultValueChanged(o, Entity?.DataType,
                    ParameterType.Value));
            if (defaultFormField != null)
            {
                // Two-way binding with the unit as suffix and the entity's decimal count;
                // UpdateDefaultValueField refreshes the suffix and decimals when unit or currency
                // change.
                defaultFormField.IsOneWayBinding = false;
                defaultFormField.PostfixToken = Entity.Unit == null
                    ? NorrorelTranslateToken.Empty
                    : NorrorelTranslateToken.FromText(Entity.Unit
                        .DescriptionOrNoDescription);
                defaultFormField.NumberOfDecimals = Entity.NumberOfDecimals;
            }

            IList<ListAnalysisMethod> analysisMethods;
            // Table parameters get no target field.
            if (!IsTableParameter)
            {
                var targetFormField = ctx.AddFieldVariableType(Entity.DataType,
                    BestmixToken.Field_Target,
                    x => x
                        .TargetVisualValue, CreateListValuesLookupContext(),
                    DisplayWidth.W300, maxLength: 2000,
                    (arg) => DefaultValueChanged(arg, Entity?.DataType,
                        ParameterType.Target));
                if (targetFormField != null)
                {
                    targetFormField.NumberOfDecimals = Entity.NumberOfDecimals;
                    targetFormField.IsOneWayBinding = false;
                    targetFormField.PostfixToken = Entity.Unit == null
                        ? NorrorelTranslateToken.Empty
                        : NorrorelTranslateToken.FromText(Entity.Unit
                            .DescriptionOrNoDescription);
                }
            }

            // The list-value grid is rebuilt with the form, so its unit column visibility below
            // applies to the new grid.
            ListValuesGridContext = CreateListValuesGridContext();
            analysisMethods =
                await ApiClient.GetListObjects<ListAnalysisMethod>(null, false);
            // Minimum and maximum fields exist only for numeric and price parameters that are not
            // field lists.
            if (IsNumericParameter || IsPriceParameter)
            {
                if (!Entity.IsFieldList)
                {
                    var minmumDefaultField = ctx.AddFieldVariableType(
                        Entity.DataType,
                        BestmixToken.Field_Minimum,
                        x => x
                            .MinimumVisualValue, CreateListValuesLookupContext(),
                        DisplayWidth.W300, maxLength: 2000,
                        onFieldUserEdited: (arg) => DefaultValueChanged(arg,
                            Entity?.DataType,
                            ParameterType.Minimum));
                    if (minmumDefaultField != null)
                    {
                        minmumDefaultField.NumberOfDecimals =
                            Entity.NumberOfDecimals;
                        minmumDefaultField.IsOneWayBinding = false;
                        minmumDefaultField.PostfixToken = Entity.Unit == null
                            ? NorrorelTranslateToken.Empty
                            : NorrorelTranslateToken.FromText(Entity.Unit
                                .DescriptionOrNoDescription);
                    }

                    var maximumDefaultField = ctx.AddFieldVariableType(
                        Entity.DataType,
                        BestmixToken.Field_Maximum,
                        x => x
                            .MaximumVisualValue, CreateListValuesLookupContext(),
                        DisplayWidth.W300, maxLength: 2000,
                        onFieldUserEdited: (arg) => DefaultValueChanged(arg,
                            Entity?.DataType,
                            ParameterType.Maximum));
                    if (maximumDefaultField != null)
                    {
                        maximumDefaultField.NumberOfDecimals =
                            Entity.NumberOfDecimals;
                        maximumDefaultField.IsOneWayBinding = false;
                        maximumDefaultField.PostfixToken = Entity.Unit == null
                            ? NorrorelTranslateToken.Empty
                            : NorrorelTranslateToken.FromText(Entity.Unit
                                .DescriptionOrNoDescription);
                    }
                }

                // The analysis method is hidden for tables in both branches.
                ctx.AddFieldForeignKeyLookup(this, this,
                    BestmixToken.Field_AnalysisMethod,
                    x => x.AnalysisMethod, analysisMethods).WithIsVisible(!Entity.IsTable);
                // Numeric parameters offer weight, other and volume units, price parameters only
                // currency; the list stays empty otherwise.
                var bestmixUnitTypes = new List<BestmixUnitType>();
                if (IsNumericParameter)
                {
                    bestmixUnitTypes = new List<BestmixUnitType>
                    {
                        BestmixUnitType.WeightUnit,
                        BestmixUnitType.OtherUnit,
                        BestmixUnitType.VolumeUnit
                    };
                }
                else if (IsPriceParameter)
                {
                    bestmixUnitTypes = new()
                    {
                        BestmixUnitType.CurrencyUnit
                    };
                }

                // Unit type is required and can only be chosen on a newly created entity; a change
                // goes through UnitTypeChanged.
                ctx
                    .AddFieldEnumLookup(this,
                        BestmixToken.Field_UnitType,
                        x => x.UnitTypeName, bestmixUnitTypes,
                        NorrorelApiFunction.Nothing, UnitTypeChanged).WithIsRequired(true)
                    .WithIsReadOnly(!IsNewlyCreatedEntity)
                    .WithShowFailureIndicator();

                if (IsPriceParameter)
                {
                    IList<ListUnit> units =
                        await ApiClient.GetListObjects<ListUnit>(null, false);
                    // Currency choices are limited to units whose subtype is the currency unit
                    // type; a selection also runs CurrencyChanged.
                    ctx
                        .AddFieldForeignKeyLookup(
                            this,
                            this, BestmixToken.Field_Currency,
                            x => x.Currency, units,
                            new NorrorelFilter<ListUnit>(
                                unit => unit.DomainSubTypeName,
                                BestmixUnitType.CurrencyUnit.Name),
                            additionalOnSelectItemChanged: CurrencyChanged);
                }
            }
            else
            {
                //Analysis method and normal units visibility
                ctx.AddFieldForeignKeyLookup(this, this,
                    BestmixToken.Field_AnalysisMethod,
                    x => x.AnalysisMethod, analysisMethods).WithIsVisible(!Entity.IsTable);
            }

            //If Parameter is Fieldlist with data types text, numeric, datetime, allow selective parameter filtering in recipes and products.
            if (Entity.IsFieldList && IsNotReportParameter)
            {
                // Recipes and ingredients are always offered; products only when the products
                // feature is enabled.
                OverviewFilters.Clear();
                OverviewFilters.Add(ParameterOverviewFilterSelection.Recipes);
                if (Permissions.HasFeature(BestmixFeature.UseProducts))
                {
                    OverviewFilters.Add(ParameterOverviewFilterSelection
                        .Products);
                }

                OverviewFilters.Add(ParameterOverviewFilterSelection
                    .Ingredients);

                // A null selection is stored as an empty list, so OverviewFilterSelectionEnums is
                // never set to null from here.
                ctx.AddFieldTokenCheckedComboBox(
                    BestmixToken.Field_OverviewFilter,
                    x => x.OverviewFilterSelectionEnums,
                    DisplayWidth.W300,
                    () => OverviewFilters,
                    (arg) =>
                    {
                        Entity.OverviewFilterSelectionEnums =
                            arg?.OfType<ParameterOverviewFilterSelection>()
                                .ToList() ?? new List<ParameterOverviewFilterSelection>();
                        return Task.FromResult(true);
                    });
            }

            //Show Unit in Grid only for Fieldlist
            if (Entity.IsFieldList)
            {
                // The unit column shows only for numeric and price field lists; other field lists
                // hide it.
                ListValuesGridContext
                        .GetField(x => x.Unit.DescriptionOrNoDescription).IsVisible =
                    Entity?.DataTypeName == NorrorelDataType.NumericFieldList.Name ||
                    Entity?.DataTypeName == NorrorelDataType.PriceFieldList.Name;
            }
        }
        // Returns the current Entity on each call, so the form follows an entity replaced by
        // refresh.
        ctx.DynamicEntity = () => Entity;
        await Task.FromResult(true);
        return ctx;
    }

    public Task SetEquationCode(string code)
    {
        //Updates equation code in relation to parameter name after leaving category or name field
        return ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }

    /// <summary>
    /// The server call updates the parameter unit; for a price parameter the flag is false. The
    /// suffixes and the list-value grid (unit column) are then refreshed.
    /// </summary>
    private async Task CurrencyChanged(ListUnit arg)
    {
        await ExecuteFunction(ApiFunction.SetParameterUnitId, new FunctionArgument
            {
                // The trim for validation on the currency - so a default value on normal units are needed if no currency is chosen.
                Bool = !IsPriceParameter
            }
        );
        UpdateDefaultValueField();
        ListValuesGridContext = CreateListValuesGridContext();
        await Task.FromResult(true);
    }

    /// <summary>
    /// Refreshes unit suffix and decimal count on the value and target fields, plus minimum and
    /// maximum for non-field-list numeric and price parameters.
    /// </summary>
    private void UpdateDefaultValueField()
    {
        if (Entity == null) return;

        var field = new List<INorrorelFormField>();
        field.Add(ParameterForm.GetField(x => x.VisualValue));
        field.Add(ParameterForm.GetField(x => x.TargetVisualValue));

        if (IsNumericParameter || IsPriceParameter)
        {
            if (!Entity.IsFieldList)
            {
                field.Add(ParameterForm.GetField(x => x.MinimumVisualValue));
                field.Add(ParameterForm.GetField(x => x.MaximumVisualValue));
            }
        }

        if (!field.Any()) return;

        foreach (var item in field)
        {
            item.PostfixToken = Entity.Unit == null
                ? NorrorelTranslateToken.Empty
                : NorrorelTranslateToken.FromText(Entity.Unit
                    .DescriptionText);
            item.NumberOfDecimals = Entity.NumberOfDecimals;
        }
    }

    /// <summary>
    /// A volume unit type needs a base volume unit in the application settings; without it the
    /// change is refused and the unit type property is re-announced, so the lookup re-reads the
    /// unchanged entity value.
    /// </summary>
    private async Task UnitTypeChanged(NorrorelEnum bestmixUnitType)
    {
        if (bestmixUnitType == BestmixUnitType.VolumeUnit)
        {
            var applicationSettings = new ApplicationSettings(ClientContext);
            if (!applicationSettings.BaseUnitVolumeId.HasValue)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    NorrorelTranslateToken
                        .MsgBox_VolumBaseUnitMustBeSet,
                    NorrorelTranslateToken.MsgBox_SelectUnitType);
                Entity.NotifyOfPropertyChange(nameof(Entity.UnitTypeName));
                return;
            }
        }

        // Only after that check does the server set the unit type, and the value fields then pick
        // up the new unit and decimals.
        await ExecuteFunction(ApiFunction.SetUnitTypeForParameter,
            Entity,
            new FunctionArgument().WithEnum(bestmixUnitType));

        UpdateDefaultValueField();
    }

    /// <summary>
    /// Sends a changed value for one slot (value, target, minimum or maximum) to the server as JSON
    /// together with the data type name.
    /// </summary>
    private async Task DefaultValueChanged(
        object visualValue,
        NorrorelDataType dataType,
        ParameterType typeOfParameter)
    {
        if (Entity == null) return;
        // Returns without a server call when the edited value equals (==) the entity's current
        // value for the same slot.
        if ((typeOfParameter == ParameterType.Value &&
                Entity.Value ==
                visualValue) || (typeOfParameter == ParameterType.Target &&
                Entity.TargetValue ==
                visualValue)
            || (typeOfParameter == ParameterType.Minimum &&
                Entity.MinimumValue ==
                visualValue) || (typeOfParameter == ParameterType.Maximum &&
                Entity.MaximumValue == visualValue))
        {
            return;
        }

        var arg = new ParameterSetValueArg(0,
            visualValue.ToJson(),
            dataType.Name,
            typeOfParameter);
        await ExecuteSharedFunction(
            SharedFunction.SetParameterVisualValue, Entity, arg);
    }

    /// <summary>
    /// Lookup for field-list parameters: a single-column, header-less list of the entity's values
    /// ordered by CodeValueDisplayValue, showing VisualValue; when list values are hidden an empty
    /// context is returned.
    /// </summary>
    private NorrorelGridContext<ParameterListValue> CreateListValuesLookupContext()
    {
        var ctx = new NorrorelGridContext<ParameterListValue>();

        if (ListValuesVisible)
        {
            ctx.IsMultiSelect = false;
            ctx.ShowAutoFilterRow = false;
            ctx.AddFieldLabel(NorrorelTranslateToken.Empty,
                    x => x.CodeValueDisplayValue)
                .WithWidthInStars()
                .WithIsOneWayBinding(true)
                .HorizontalAlignment = NorrorelGridFieldAlignment.Left;
            ctx.ShowColumnHeaders = false;
            // Reads Entity.ListValues, not the edit copy, so only rows that passed validation can
            // be picked as default, target, minimum or maximum.
            ctx.DynamicItems = () => Entity.ListValues.OrderBy(x => x.CodeValueDisplayValue);
            ctx.LookupValueMember = null;
            ctx.LookupDisplayMember = nameof(ParameterListValue.VisualValue);
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.Parameter_ListValue_LookupGrid);
            ctx.UserSettingsForLookupEdit = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.Parameter_ListValue_Lookup);
        }

        return ctx;
    }

    /// <summary>
    /// Editable grid over ListValuesCopyForEdit with code, value and unit columns, a remove menu
    /// and a new-item row on top. All setup sits inside the visibility check, so a non-list
    /// parameter gets a bare context with no items.
    /// </summary>
    private NorrorelGridContext<ParameterListValue> CreateListValuesGridContext()
    {
        var ctx = new NorrorelGridContext<ParameterListValue>();

        if (ListValuesVisible)
        {
            ctx.IsMultiSelect = false;
            ctx.ShowAutoFilterRow = false;
              // Codes are limited to 20 characters, marked by CodeDecorator when blank or
              // duplicated, and read-only on rows whose IsCodeReadOnly is true.
              var code = ctx.AddFieldText(
                    NorrorelTranslateToken.Field_Code,
                    x => x.Code,
                    isEditable: true,
                    OnCodeCellEdited)
                .WithMaxLength(20)
                .WithDecorator(CodeDecorator)
                .WithDynamicIsReadonly<ParameterListValue>(x => x.IsCodeReadOnly);
              // The editor follows each row's own value data type and decimal count.
              var value = ctx.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value,
                    x => x.VisualValue, x => x.DataType.ValueDataType,
                    listValuesBindingPath: null, numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                    isEditable: true,
                    onGridCellUserEdited: OnParameterValueCellEdited)
                .WithIsRequired(true)
                .WithDecorator(ListValueValueDecorator);
              value.WidthInPixels = 500; //large field - so it will hold large decimalvalues
              value.HorizontalAlignment = NorrorelGridFieldAlignment.Left;

              ctx.AddFieldLabel(BestmixToken.Field_Unit,
                  x => x.Unit.DescriptionOrNoDescription);

        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.Parameter_ListValue_Grid);
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
          new NorrorelMenuButton(
                    BestmixToken.Button_RemoveListValue,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async o => await RemoveListValue(ctx.CurrentItem)),
                    () => HasAccessRead)
        };
        // The grid edits the copy; Entity.ListValues only changes through
        // CopyValidListValuesToEntity.
        ctx.DynamicItems = () => ListValuesCopyForEdit;

        ctx.NewItemRowPosition = NorrorelNewItemRowPosition.OnTop;
        // A new row starts with focus in the code column.
        ctx.NewItemRowDefaultFocusedColumn = code.FieldBindingPath.ConvertToSafeName();
        ctx.AddNewItem = AddNewItem;
        ctx.EnableRowValidation = true;
        // Row validation, add checks and the after-add hook use the same duplicate and blank-code
        // rules defined further down.
        ctx.ValidateRow += ValidateRowAsync;
        ctx.CanAddNewItem = CanAddNewRow;
        ctx.OnNewItemAdded = OnNewItemAdded;
        }

        return ctx;
    }

    /// <summary>
    /// Runs when the report checkbox is edited; tabs are switched using the new value, because
    /// Entity may not yet reflect it.
    /// </summary>
    private async Task ReportParameterChanged(bool isReportParameter)
    {
        SetTabVisibility(isReportParameter);
        if (isReportParameter)
        {
            // Going through the UserExpression setter also starts expression validation for the
            // cleared text.
            UserExpression = null;
            //Prevent duplication of expression language to expression of real parameters
        }

        if (Entity.IsFieldList)
        {
            // The overview filter field exists only for field lists, so visibility is set just
            // then and hidden for report parameters.
            ParameterForm.GetField(x => x.OverviewFilterSelectionEnums).IsVisible =
                Entity.IsFieldList && !isReportParameter;
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Adds a unit-system button that is enabled only for numeric parameters and shown only with
    /// its function permission.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        var buttonCreator = new ConfigurationButtonCreator();
        var unitSystemButton = buttonCreator.CreateNewButtonForDetailSubTypeWithImmediateProcessing(this,
            BestmixDomainType.UnitSystem, BestmixImage.UnitSystem, BestmixDomainType.Parameter,
            overlayDomainType: null, configurationCustomType: null, canExecute: () => Entity?.IsNumeric ?? false);
        unitSystemButton.Priority = 70;
        buttonGroupsCollection.AddToSpecificGroup(100, 
            unitSystemButton.WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ParameterFunction_UnitSystem)));
    }

    /// <summary>
    /// Passes through to Entity.UserExpression, comparing with ordinal rules; with no entity the
    /// value is dropped but a change notification is still raised.
    /// </summary>
    public string UserExpression
    {
        get { return Entity?.UserExpression; }
        set
        {
            if (string.Equals(UserExpression, value, StringComparison.Ordinal)) return;
            if (Entity != null)
            {
                Entity.UserExpression = value;
                // Validation is started but not awaited, so ExpressionFailure can update after the
                // setter has returned.
                ValidateUserExpression();
            }

            OnPropertyChanged(nameof(UserExpression));
        }
    }

    public async Task ValidateUserExpression()
    {
        //Updates working copy with changes in Expression
        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy);
        //Validates the working copy in its new format
        await Validator.Validate(Entity, nameof(UserExpression));
        // The validator's result is read back from the entity's field errors.
        SetValidateUserExpression();
    }

    private void SetValidateUserExpression()
    {
        // Becomes null when there is no entity or no error for UserExpression, which
        // OnBeforeEntitySave treats as valid.
        ExpressionFailure = (NorrorelTranslateToken)Entity?.FieldErrors?.GetError(nameof(UserExpression));
    }

    public NorrorelTranslateToken ExpressionFailure
    {
        get { return _expressionFailure; }
        set
        {
            if (Equals(_expressionFailure, value)) return;
            _expressionFailure = value;
            OnPropertyChanged(nameof(ExpressionFailure));
        }
    }

    /// <summary>
    /// Keeps one help window; the close callback clears the field, so the next call creates a new
    /// window.
    /// </summary>
    public void HelpWithExpressions()
    {
        if (_parameterExpressionsHelpViewModel == null)
        {
            _parameterExpressionsHelpViewModel = new ParameterExpressionsHelpViewModel(() =>
            {
                _parameterExpressionsHelpViewModel = null;
            });
        }

        DialogProvider.ShowWindow(_parameterExpressionsHelpViewModel);
    }

    /// <summary>
    /// Grid of report definition types with an editable select checkbox; items are read from Entity
    /// each time the grid asks.
    /// </summary>
    private void CreateReportDefinitionsGridContext()
    {
        var ctx = new NorrorelGridContext<ReportDefinitionTypeValue>();

        ctx.AddFieldLabel(BestmixToken.Field_ReportDefinitionType,
                x => x.ReportDefinitionTypeProperty.TranslateToken.TokenTranslatedValue)
            .WidthInPixels = 200;
        ctx.AddFieldCheckBox(BestmixToken.Field_Select,
                x => x.Selected, isEditable: true);
        ctx.DynamicItems =
            () => Entity.ReportDefinitionTypes;
        ReportDefinitionsGridContext = ctx;
    }

    /// <summary>
    /// One plus button plus the column-parameter grid for table parameters.
    /// </summary>
    private void CreateAndSetParametersContext()
    {
        var itemSource = new NorrorelMenuItemCollection { CreatePlusButton() };
        TableParameterButtons = itemSource;
        ParameterGridContext = CreateParametersContext();
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var token = BestmixToken.UiLabel_AddParameter;
        ISelectModelsFromSearchableFlyoutViewModel parameterFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        // Only parameters that are neither tables nor report parameters can be added as columns.
        parameterFlyout.Filter = ParameterFilterHelper.ParameterFilterNoTableNoReport();
        // Selected ids go to the server in one call; the value grid is then rebuilt so new columns
        // appear.
        parameterFlyout.EntitiesSelected += async (sender, args) =>
        {
            await ExecuteFunction(ApiFunction.AddParametersToParameter, Entity,
                new FunctionArgument()
                    .WithIntList(args.Entities.Select(x => x.Id)));
            await CreateAndSetDataContext();
        };
        return NorrorelPlusButtonBuilder.Create(token, parameterFlyout);
    }

    /// <summary>
    /// Column-parameter grid: read-only description columns plus editable read-only,
    /// allow-reference and index checkboxes; allow-reference is locked on rows whose
    /// IsReadOnlyOrIndex is true.
    /// </summary>
    private NorrorelGridContext<ParameterTableIdValue> CreateParametersContext()
    {
        var ctx = new NorrorelGridContext<ParameterTableIdValue>();
        ctx.DynamicItems =
            () => Entity.TableData.ParameterIds;
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.Parameter.Code)
            .WithIsSortable(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description,
                x => x.Parameter.DescriptionText)
            .WithIsSortable(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.Parameter.ExtendedDescriptionText)
            .WithIsSortable(false).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                x => x.Parameter.DataType.TranslateToken.TokenTranslatedValue)
            .WithIsSortable(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit,
                x => x.Parameter.Unit.DescriptionOrNoDescription)
            .WithIsSortable(false);
        ctx.AddFieldCheckBox(
                BestmixToken.Field_ReadOnly,
                x => x.IsReadOnly,
                isEditable: true,
                onGridCellUserEdited: OnIsReadonlyEdited);
        ctx.AddFieldCheckBox(
                BestmixToken.Field_AllowReference,
                x => x.AllowReference,
                isEditable: true)
            .WithDynamicIsReadonly<ParameterTableIdValue>(x =>
                x.IsReadOnlyOrIndex);

        ctx.AddFieldCheckBox(
                BestmixToken.Field_IndexParameterCheckbox,
                x => x.IsIndex,
                isEditable: true,
                onGridCellUserEdited: OnIsIndexEdited);

        // Removes every selected row, not just the current one.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveParameters,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async o =>
                    await RemoveParameter(ctx.SelectedItems)),
                hasAccess: () => HasAccessRead)
        };

        ctx.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.Parameter_TableValues_ParametersGrid);
        return ctx;
    }

    /// <summary>
    /// Every row whose parameter id matches the edited row becomes index with AllowReference
    /// cleared, and every other row stops being index. Example: rows for ids 5, 7, 9 with an edit
    /// on 7 give 7 as index and 5 and 9 not index.
    /// </summary>
    private Task OnIsIndexEdited(RowCellValue rowCellValue)
    {
        var parameterId = ((ParameterTableIdValue)rowCellValue.CurrentRow).ParameterId;
        foreach (ParameterTableIdValue parameterTableIdValue in Entity.TableData.ParameterIds)
        {
            if (parameterTableIdValue.ParameterId == parameterId)
            {
                // Index Parameter: IsIndex is set to true, AllowReference is set to false because index can not be copied to integrated parameters
                parameterTableIdValue.IsIndex = true;
                parameterTableIdValue.AllowReference = false;
                continue;
            }

            // All other parameters could not have true in IsIndex property. Otherwise they are non-index parameters
            parameterTableIdValue.IsIndex = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Ticking read-only clears AllowReference; unticking leaves AllowReference as it is.
    /// </summary>
    private Task OnIsReadonlyEdited(RowCellValue arg)
    {
        ParameterTableIdValue idValue = (ParameterTableIdValue)arg.CurrentRow;
        if (idValue.IsReadOnly)
        {
            idValue.AllowReference = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing for a null or empty selection; after confirmation the server removes the ids,
    /// the selection is cleared and the value grid is rebuilt without those columns.
    /// </summary>
    private async Task RemoveParameter(
        NorrorelObservableCollection<ParameterTableIdValue> parametersToRemove)
    {
        if (parametersToRemove == null || !parametersToRemove.Any())
        {
            return;
        }

        List<int> ids =
            parametersToRemove.Select(x => x.ParameterId).ToList();
        if (DialogProvider.ShowMessageBox(
                this, 
                BestmixToken.MsgBox_RemoveSelectedParameters, //will handle both one and multiple parameter version
                BestmixToken.MsgBox_RemoveSelectedParametersTitle,
                MsgBoxButton.OkCancel, 
                MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveParametersFromParameter, Entity,
                new FunctionArgument()
                    .WithIntList(ids));
            ParameterGridContext.SelectedItems.Clear();
            await CreateAndSetDataContext();
        }
    }

    /// <summary>
    /// Rebuilds the row collection from the entity and creates a new grid over it, using the
    /// entity's column parameters and the list-value user settings.
    /// </summary>
    private async Task CreateAndSetDataContext()
    {
        _tableParameterVisualValuesRows = MapTableParameterValueToVisualValuesRows();
        ParameterValuesGridContext = await CommonGridContexts.CreateManageTableParameterGridContext(
                _tableParameterVisualValuesRows,
                Entity.TableData.ParameterIds,
                OnGridCellUserEdited,
                RemoveDataRows,
                SettingForParameterListValuesGrid,
                SettingForParameterListValuesLookup);

    }

    /// <summary>
    /// Returns an empty collection when the entity's value is not a table row collection or has no
    /// rows. Each row becomes a dictionary keyed by each cell parameter's binding key; two cells
    /// with the same key would make ToDictionary throw.
    /// </summary>
    private OverwritableCollection<TableParameterVisualValuesRow> MapTableParameterValueToVisualValuesRows()
    {
        if (Entity.VisualValue is not TableParameterRowCollection tableValue || !tableValue.Any())
        {
            return new OverwritableCollection<TableParameterVisualValuesRow>();
        }

        var newCollection = new OverwritableCollection<TableParameterVisualValuesRow>();

        IEnumerable<TableParameterVisualValuesRow> visualValuesRows = tableValue.Select(rowValue => new TableParameterVisualValuesRow
        {
            Index = rowValue.Index,
            VisualValuesByParameter = rowValue.ParameterValues.ToDictionary(cellValue => cellValue.Parameter.GetDomainKeyForBinding(),
                cellValue => TableParameterVisualValues.Create(cellValue, null))
        });
         newCollection.AddRange(visualValuesRows);

        return newCollection;
    }

    /// <summary>
    /// Rebuilds the full table value from the grid rows, keeping each row's index and each cell's
    /// parameter id and value, and sends it as one JSON value for the Value slot.
    /// </summary>
    private Task MapVisualValuesRowsToTableParameterValue()
    {
        var dataType = NorrorelDataType.Table;
        var tableParameterRowCollection = new TableParameterRowCollection(_tableParameterVisualValuesRows.Select(x => new TableParameterRow(x.Index)
        {
            ParameterValues = new TableParameterCellValueCollection(x.VisualValuesByParameter.Values.Select(visualValues => new TableParameterCellValue
            {
                ParameterId = visualValues.Parameter.Id,
                Value = visualValues.VisualValue
            }))
        }));
        var arg = new ParameterSetValueArg(0,
            tableParameterRowCollection.ToJson(),
            dataType.Name,
            ParameterType.Value);
        return ExecuteSharedFunction(SharedFunction.SetParameterVisualValue, Entity, arg);
    }

    /// <summary>
    /// Every cell edit writes the whole table back first. When the edited row has the same index as
    /// the entity's last table row (or no row is given), the server adds a row and the grid rows
    /// are refilled in place; with indexes 0, 1, 2, an edit in row 2 adds a row.
    /// </summary>
    private async Task OnGridCellUserEdited(RowCellValue rowcell)
    {
        await MapVisualValuesRowsToTableParameterValue();
        if (rowcell == null ||
            ((TableParameterVisualValuesRow)rowcell.CurrentRow).Index == Entity.TableValues.Last().Index)
        {
            await ExecuteFunction(ApiFunction.AddNewTableParameterRow, Entity);
            var newRows = MapTableParameterValueToVisualValuesRows();
            _tableParameterVisualValuesRows.OverwriteFrom(newRows);
        }
    }

    /// <summary>
    /// After confirmation the server removes the rows with the given indexes, and the grid rows are
    /// refilled in place from the entity.
    /// </summary>
    private async Task RemoveDataRows(
        IEnumerable<int> indexesOfRowsToRemove)
    {
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedRows, BestmixToken.MsgBox_RemoveSelectedRowsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveTableParameterRows, Entity, new FunctionArgument().WithIntList(indexesOfRowsToRemove));
            _tableParameterVisualValuesRows.OverwriteFrom(MapTableParameterValueToVisualValuesRows());
        }
    }

    /// <summary>
    /// Removes a list value after confirmation. The copy is cleared and refilled rather than
    /// replaced, so the grid keeps its bound collection; the server is called only when the entity
    /// already holds a value with the same domain key.
    /// </summary>
    private async Task RemoveListValue(ParameterListValue? listvalueToRemove)
    {
        if (listvalueToRemove == null)
        {
            return;
        }

        if (DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_ParameterRemoveListValue.WithParams(listvalueToRemove.DisplayValue),
                BestmixToken.MsgBox_ParameterRemoveListValueTitle, 
                MsgBoxButton.OkCancel, 
                MsgBoxImage.Question) == false)
        {
            return;
        }

        // Matches by reference, so another row with the same code stays in the copy.
        var updatedParameterListValues = ListValuesCopyForEdit.Where(x => !ReferenceEquals(x, listvalueToRemove)).ToList();
        ListValuesCopyForEdit.Clear();
        ListValuesCopyForEdit.AddRange(updatedParameterListValues);
        if (Entity.ListValues.Select(x => x.DomainKey)
            .Contains(listvalueToRemove.DomainKey))
        {
            using var _ = new BusyIndicator(this, ListValuesGridContext);
            await ExecuteFunction(
                ApiFunction.RemoveListValueFromParameter, Entity,
                new FunctionArgument().WithStringList(new List<string>
                {
                    listvalueToRemove.DomainKey
                }));
        }

        // Syncs the remaining valid rows to the entity.
        await CopyValidListValuesToEntity();
    }

    private async Task OnCodeCellEdited(RowCellValue arg)
    {
        await Task.CompletedTask;
        // A null cell value leaves Code null, because the null-conditional chain skips the trim.
        if (arg.CurrentRow is ParameterListValue listValue)
        {
            listValue.Code = arg.CellValue?.ToString()!.Trim();
            await CopyValidListValuesToEntity();
            // Every row is re-announced because a duplicate flag depends on the other rows' codes,
            // so decorators on unchanged rows must be re-evaluated too.
            ListValuesCopyForEdit.ForEach(r => r.NotifyOfPropertyChange(nameof(r.Code)));
        }
    }

    /// <summary>
    /// Marks a value cell as required while its value is null.
    /// </summary>
    private NorrorelGridCellDecoration ListValueValueDecorator(RowCellValue arg)
    {
        if (arg.CurrentRow is ParameterListValue listValue &&
            listValue.VisualValue == null)
        {
            return new NorrorelGridCellDecoration(NorrorelImage.Cancel,
                BestmixToken.Field_Required);
        }

        return null;
    }

    private async Task OnParameterValueCellEdited(RowCellValue arg)
    {
        await Task.CompletedTask;
        await CopyValidListValuesToEntity();
    }

    /// <summary>
    /// Rebuilds Entity.ListValues from the rows in the copy that pass ValidateRow, in the copy's
    /// order. A row whose code exactly matches an existing entity value updates that object's
    /// value; others are added as clones marked not new and pointed at the entity. Rows that fail
    /// validation are left out, so "A" and "a" both drop out until one is changed.
    /// </summary>
    private async Task CopyValidListValuesToEntity()
    {
        await Task.CompletedTask;
        var validNewListValues = ListValuesCopyForEdit
            .Where(x => ValidateRow(x).Item1).ToArray();
        var dictionary = Entity.ListValues.ToArray();
        Entity.ListValues.Clear();

        foreach (var listValue in validNewListValues)
        {
            // This match is case-sensitive, unlike the duplicate checks, which ignore case.
            var existingListValue = dictionary.SingleOrDefault(l => l.Code == listValue.Code);
            if (existingListValue != null)
            {
                existingListValue.VisualValue = listValue.VisualValue;
                Entity.ListValues.Add(existingListValue);
            }
            else
            {
                var newValueToAdd = listValue.Clone();
                newValueToAdd.IsNew = false;
                newValueToAdd.OverrideParameter = Entity;
                Entity.ListValues.Add(newValueToAdd);
            }
        }
    }

    private async Task<(bool, string)> ValidateRowAsync(object arg)
    {
        await Task.CompletedTask;
        return ValidateRow(arg);
    }

    /// <summary>
    /// A row is valid when it is a list value whose code is not blank and does not repeat in the
    /// copy when case is ignored; anything that is not a list value is rejected as required.
    /// Example: codes "x", "X" fail as not unique, and "  " fails as required.
    /// </summary>
    private (bool isValid, string failureDesription) ValidateRow(object arg)
    {
        if (arg is ParameterListValue listValue)
        {
            if (string.IsNullOrWhiteSpace(listValue.Code))
            {
                return (false, BestmixToken.Field_Required.TokenTranslatedValue);
            }

            if (ListValuesCopyForEdit.Count(lv =>
                    StringComparer.InvariantCultureIgnoreCase.Equals(
                        lv.Code, listValue.Code)) > 1)
            {
                return (false,
                    NorrorelTranslateToken.NotUnique.TokenTranslatedValue);
            }
        }
        else
        {
            return (false, BestmixToken.Field_Required.TokenTranslatedValue);
        }

        return (true, null);
    }

    /// <summary>
    /// Only a blank code blocks adding; duplicates are accepted here and flagged afterwards by
    /// ValidateRow and CodeDecorator.
    /// </summary>
    private async Task<(bool canAdd, string failureDescription)> CanAddNewRow(
        object arg)
    {
        await Task.CompletedTask;
        if (arg is ParameterListValue listValue)
        {
            if (string.IsNullOrWhiteSpace(listValue.Code))
            {
                return (false, BestmixToken.Field_Required.TokenTranslatedValue);
            }
        }
        else
        {
            return (false, BestmixToken.Field_Required.TokenTranslatedValue);
        }
        return (true, null);
    }

    /// <summary>
    /// A new row with a duplicated code stays in the copy with IsNew still true and is not synced;
    /// otherwise its code is trimmed, it is marked not new and the entity is updated.
    /// </summary>
    private async Task OnNewItemAdded(object arg)
    {
        await Task.CompletedTask;
        if (arg is ParameterListValue newListValue)
        {
            if (ListValuesCopyForEdit.Count(lv =>
                    StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code,
                        newListValue.Code)) > 1)
            {
                return;
            }

            newListValue.Code = newListValue.Code.Trim();
            newListValue.IsNew = false;
            await CopyValidListValuesToEntity();
        }
    }

    /// <summary>
    /// Shows the same blank and duplicate rules as ValidateRow, as icons in the code cell.
    /// </summary>
    private NorrorelGridCellDecoration CodeDecorator(RowCellValue arg)
    {
        var code = (arg.CurrentRow as ParameterListValue)?.Code;

        if (string.IsNullOrWhiteSpace(code))
        {
            return new NorrorelGridCellDecoration(NorrorelImage.Cancel,
                BestmixToken.Field_Required);
        }

        if (ListValuesCopyForEdit.Count(lv =>
                StringComparer.InvariantCultureIgnoreCase.Equals(lv.Code,
                    code)) > 1)
        {
            return new NorrorelGridCellDecoration(NorrorelImage.Cancel,
                NorrorelTranslateToken.NotUnique);
        }

        return null;
    }

    /// <summary>
    /// New rows point at the current entity and start with IsNew true until OnNewItemAdded or the
    /// sync clears it.
    /// </summary>
    private async Task<object> AddNewItem()
    {
        await Task.CompletedTask;
        return new ParameterListValue() { OverrideParameter = Entity!, ParameterId = Entity.Id, IsNew = true };
    }

    /// <summary>
    /// General-tab fields come from the header and parameter forms; the expressions tab maps to
    /// UserExpression; all other tabs report no fields.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        switch (tabIndex)
        {
            case TabIndexGeneral:
                return TabValidator.GetBoundFields(HeaderFormContext,
                    ParameterForm);
            case TabIndexExpressions:
                return new List<string> {nameof(UserExpression)};
            default:
                return new List<string>();
        }
    }

    /// <summary>
    /// Error flags indexed by the tab positions defined at the top, such as TabIndexTableValues at
    /// 4.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
}
