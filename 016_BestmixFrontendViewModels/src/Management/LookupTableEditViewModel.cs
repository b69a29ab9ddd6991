/*
 * Drives the edit screen of a lookup table: it builds grids that list the table's input
 * parameters, its result parameters and its nutrient constraints, plus two value grids whose rows
 * each wrap one entry of the entity's parameter values. Each add or remove action runs an
 * ExecuteFunction call against the entity, then rebuilds the affected value grid, whose columns
 * come from the entity's current lists, and refills the shared ParameterValues collection from
 * Entity.Parameters.ParameterValues. OnInitialized creates the list grids, the add buttons and the
 * nutrient selection forms, then loads the user settings. OnAfterEntityOpened builds the value
 * grids, takes a JSON snapshot of the rows and installs the validator. HasPendingChanges compares
 * that snapshot with the current rows, and the snapshot is taken again after each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Validation;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.LookupTable;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.LookupTables;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// Meets IHasTabIndexValidation through GetFieldsOnTab and TabErrors.
/// </summary>
public class LookupTableEditViewModel : EditViewModelBase<LookupTable>, IHasTabIndexValidation
{
    /// <summary>
    /// General tab. It is selected on open for new entities, or when the user lacks the Parameters
    /// tab permission.
    /// </summary>
    private const int TabIndexGeneral = 0;
    /// <summary>
    /// Parameters tab. It is selected on open only for an existing entity when ParametersVisible is
    /// true.
    /// </summary>
    private const int TabIndexParameters = 1;

    private int selectedTabIndex;
    private IControlUserSetting? lookupTableParametersLayoutControlUserSettings;
    private IControlUserSetting? lookupTableNutrientConstraintsLayoutControlUserSettings;

    private NorrorelMenuItemCollection? inputParametersButtons;
    private NorrorelMenuItemCollection? nutrientConstraintsParametersButtons;
    /// <summary>
    /// Lists the table's input parameters. Its items lambda reads the entity's InputParameterIds
    /// each time it runs.
    /// </summary>
    private NorrorelGridContext<ListParameter>? inputGridContext;
    private NorrorelMenuItemCollection? resultParametersButtons;
    private NorrorelGridContext<ListParameter>? resultGridContext;
    private NorrorelGridContext<LookupTableNutrientConstraint>? nutrientConstraintGridContext;
    /// <summary>
    /// Its columns are generated from the entity's parameter lists at build time, so the context is
    /// rebuilt whenever those lists change.
    /// </summary>
    private NorrorelGridContext<LookupTableParameterValuesRow>? parameterValuesGridContext;
    /// <summary>
    /// Both value grids use this single collection as their row source. One ReplaceAll here
    /// therefore refills the rows of both grids.
    /// </summary>
    private NorrorelObservableCollection<LookupTableParameterValuesRow> parameterValues = [];
    /// <summary>
    /// Holds the JSON of ParameterValues taken after open and after each save. It is the baseline
    /// that HasPendingChanges compares against.
    /// </summary>
    private string? parameterValuesOriginalSnapshot;
    /// <summary>
    /// Shows input parameter columns next to one column per nutrient constraint. It is rebuilt
    /// whenever constraints are added or removed.
    /// </summary>
    private NorrorelGridContext<LookupTableParameterValuesRow>? nutrientConstraintValuesGridContext;
    private INorrorelFormContext? selectNutrientForm;
    private NorrorelFormContext<LookupTableEditViewModel>? selectConstraintTypeForm;
    private NorrorelFormContext<LookupTableEditViewModel>? selectConstraintFieldForm;
    /// <summary>
    /// These three values are the inputs of the add-constraint controls. AddNutrientConstraint
    /// returns early while any of them is null. Type and field start at Absolute and Target.
    /// </summary>
    private ListNutrient? selectedNutrient;
    private string? selectedConstraintTypeName = BestmixFormulaNutrientValueType.Absolute.Name;
    private string? selectedConstraintFieldName = BestmixNutrientConstraintProperty.Target.Name;

    /// <summary>
    /// Like every settable property in this class, assigning a value equal to the current one is
    /// ignored and raises no PropertyChanged.
    /// </summary>
    public int SelectedTabIndex
    {
        get => selectedTabIndex;
        set
        {
            if(selectedTabIndex == value)
            {
                return;
            }

            selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// The permission is checked on every read and not cached, with false passed as the second
    /// argument.
    /// </summary>
    public bool ParametersVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.LookupTable_TabParameters, false);

    public bool NutrientsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.LookupTable_TabNutrients, false);

    public IControlUserSetting? LookupTableParametersLayoutControlUserSettings
    {
        get => lookupTableParametersLayoutControlUserSettings;
        private set
        {
            if(Equals(lookupTableParametersLayoutControlUserSettings, value))
            {
                return;
            }

            lookupTableParametersLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(LookupTableParametersLayoutControlUserSettings));
        }
    }

    public IControlUserSetting? LookupTableNutrientConstraintsLayoutControlUserSettings
    {
        get => lookupTableNutrientConstraintsLayoutControlUserSettings;
        private set
        {
            if(Equals(lookupTableNutrientConstraintsLayoutControlUserSettings, value))
            {
                return;
            }

            lookupTableNutrientConstraintsLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(LookupTableNutrientConstraintsLayoutControlUserSettings));
        }
    }

    public NorrorelMenuItemCollection? InputParametersButtons
    {
        get => inputParametersButtons;
        set
        {
            if(Equals(inputParametersButtons, value))
            {
                return;
            }

            inputParametersButtons = value;
            OnPropertyChanged(nameof(InputParametersButtons));
        }
    }

    public NorrorelMenuItemCollection? NutrientConstraintsParametersButtons
    {
        get => nutrientConstraintsParametersButtons;
        set
        {
            if(Equals(nutrientConstraintsParametersButtons, value))
            {
                return;
            }

            nutrientConstraintsParametersButtons = value;
            OnPropertyChanged(nameof(NutrientConstraintsParametersButtons));
        }
    }

    public NorrorelGridContext<ListParameter>? InputGridContext
    {
        get => inputGridContext;
        private set
        {
            if(Equals(inputGridContext, value))
            {
                return;
            }

            inputGridContext = value;
            OnPropertyChanged(nameof(InputGridContext));
        }
    }

    public NorrorelMenuItemCollection? ResultParametersButtons
    {
        get => resultParametersButtons;
        set
        {
            if(Equals(resultParametersButtons, value))
            {
                return;
            }

            resultParametersButtons = value;
            OnPropertyChanged(nameof(ResultParametersButtons));
        }
    }

    public NorrorelGridContext<ListParameter>? ResultGridContext
    {
        get => resultGridContext;
        private set
        {
            if(Equals(resultGridContext, value))
            {
                return;
            }

            resultGridContext = value;
            OnPropertyChanged(nameof(ResultGridContext));
        }
    }

    public NorrorelGridContext<LookupTableNutrientConstraint>? NutrientConstraintGridContext
    {
        get => nutrientConstraintGridContext;
        private set
        {
            if(Equals(nutrientConstraintGridContext, value))
            {
                return;
            }

            nutrientConstraintGridContext = value;
            OnPropertyChanged(nameof(NutrientConstraintGridContext));
        }
    }

    public NorrorelGridContext<LookupTableParameterValuesRow>? ParameterValuesGridContext
    {
        get => parameterValuesGridContext;
        private set
        {
            if(Equals(parameterValuesGridContext, value))
            {
                return;
            }

            parameterValuesGridContext = value;
            OnPropertyChanged(nameof(ParameterValuesGridContext));
        }
    }

    /// <summary>
    /// The grids' items lambdas read this property each time they run, so replacing the collection
    /// object also reaches them. RefreshParameterValueRows refills it in place instead.
    /// </summary>
    public NorrorelObservableCollection<LookupTableParameterValuesRow> ParameterValues
    {
        get => parameterValues;
        set
        {
            if(Equals(parameterValues, value))
            {
                return;
            }

            parameterValues = value;
            OnPropertyChanged(nameof(ParameterValues));
        }
    }

    /// <summary>
    /// Uses an ordinal comparison, so two snapshots count as equal only when their JSON text is
    /// identical.
    /// </summary>
    public string? ParameterValuesOriginalSnapshot
    {
        get => parameterValuesOriginalSnapshot;
        set
        {
            if(string.Equals(parameterValuesOriginalSnapshot, value, StringComparison.Ordinal))
            {
                return;
            }

            parameterValuesOriginalSnapshot = value;
            OnPropertyChanged(nameof(ParameterValuesOriginalSnapshot));
        }
    }

    public NorrorelGridContext<LookupTableParameterValuesRow>? NutrientConstraintValuesGridContext
    {
        get => nutrientConstraintValuesGridContext;
        private set
        {
            if(Equals(nutrientConstraintValuesGridContext, value))
            {
                return;
            }

            nutrientConstraintValuesGridContext = value;
            OnPropertyChanged(nameof(NutrientConstraintValuesGridContext));
        }
    }

    public INorrorelFormContext? SelectNutrientForm
    {
        get => selectNutrientForm;
        set
        {
            if(Equals(selectNutrientForm, value))
            {
                return;
            }

            selectNutrientForm = value;
            OnPropertyChanged(nameof(SelectNutrientForm));
        }
    }

    public NorrorelFormContext<LookupTableEditViewModel>? SelectConstraintTypeForm
    {
        get => selectConstraintTypeForm;
        set
        {
            if(Equals(selectConstraintTypeForm, value))
            {
                return;
            }

            selectConstraintTypeForm = value;
            OnPropertyChanged(nameof(SelectConstraintTypeForm));
        }
    }

    public NorrorelFormContext<LookupTableEditViewModel>? SelectConstraintFieldForm
    {
        get => selectConstraintFieldForm;
        set
        {
            if(Equals(selectConstraintFieldForm, value))
            {
                return;
            }

            selectConstraintFieldForm = value;
            OnPropertyChanged(nameof(SelectConstraintFieldForm));
        }
    }

    public ListNutrient? SelectedNutrient
    {
        get => selectedNutrient;
        set
        {
            if(Equals(selectedNutrient, value))
            {
                return;
            }

            selectedNutrient = value;
            OnPropertyChanged(nameof(SelectedNutrient));
        }
    }

    public string? SelectedConstraintTypeName
    {
        get => selectedConstraintTypeName;
        set
        {
            if(string.Equals(selectedConstraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            selectedConstraintTypeName = value;
            OnPropertyChanged(nameof(SelectedConstraintTypeName));
        }
    }

    public string? SelectedConstraintFieldName
    {
        get => selectedConstraintFieldName;
        set
        {
            if(string.Equals(selectedConstraintFieldName, value, StringComparison.Ordinal))
            {
                return;
            }

            selectedConstraintFieldName = value;
            OnPropertyChanged(nameof(SelectedConstraintFieldName));
        }
    }


    /// <summary>
    /// The value-grid builders hand this setting and the lookup setting below to every parameter
    /// column. A grid built before these properties are assigned receives null.
    /// </summary>
    protected IControlUserSetting? SettingForParameterListValuesGrid
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SettingForParameterListValuesGrid));
        }
    }

    protected IControlUserSetting? SettingForParameterListValuesLookup
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SettingForParameterListValuesLookup));
        }
    }

    /// <summary>
    /// Assigned to ParameterValuesGridContext when that grid is built;
    /// NutrientsDataGridUserSettings plays the same role for the nutrient constraint value grid.
    /// </summary>
    protected IControlUserSetting? ParametersDataGridUserSettings
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ParametersDataGridUserSettings));
        }
    }

    protected IControlUserSetting? NutrientsDataGridUserSettings
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NutrientsDataGridUserSettings));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // For example, an existing table with the Parameters tab permission opens on index 1. A
        // new table opens on index 0, whatever its permissions.
        SelectedTabIndex = !IsNewlyCreatedEntity && ParametersVisible ? TabIndexParameters : TabIndexGeneral;

        // The three list grids fetch their own user settings inside their builders. The settings
        // assigned below are the ones the value grids read later.
        await CreateContext();

        LookupTableParametersLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LookupTable_Edit_Parameters_LayoutControlUserSettings);
        LookupTableNutrientConstraintsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LookupTable_Edit_NutrientConstraints_LayoutControlUserSettings_v2);
        SettingForParameterListValuesGrid = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
        SettingForParameterListValuesLookup = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);
        ParametersDataGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LookupTable_Edit_Parameters_Data_GridControlUserSettings);
        NutrientsDataGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LookupTable_Edit_Nutrients_Data_GridControlUserSettings);
    }

    /// <summary>
    /// The input and result contexts are built synchronously. Only the nutrient part is awaited,
    /// because creating its nutrient select form is asynchronous.
    /// </summary>
    private async Task CreateContext()
    {
        CreateAndSetInputParametersContext();
        CreateAndSetParametersContext();
        await CreateAndSetNutrientConstraintsContext();
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // The value grids dereference Entity and its parameter lists while building columns, so
        // they are built here once the entity is open.
        await CreateAndSetDataContext();
        // The snapshot is taken after the rows have been filled. An unedited table therefore
        // compares equal and has no pending grid changes.
        ParameterValuesOriginalSnapshot = ParameterValues.ToJson();

        // The validator is given the full list of parameters fetched from the API together with
        // this view model.
        var parameters = await ApiClient.GetListObjects<ListParameter>();
        Validator = new LookupTableValidator(this, parameters!);
    }

    /// <summary>
    /// The snapshot is retaken before the base save handling, so the saved rows become the new
    /// baseline for HasPendingChanges.
    /// </summary>
    public override Task OnAfterEntitySaved()
    {
        ParameterValuesOriginalSnapshot = ParameterValues.ToJson();
        return base.OnAfterEntitySaved();
    }

    /// <summary>
    /// Rebuilds both value grids, then refills the shared rows once. It is used after input
    /// parameters change, because both grids show input columns.
    /// </summary>
    private async Task CreateAndSetDataContext()
    {
        ParameterValuesGridContext = await CreateParametersValuesGridContext();
        NutrientConstraintValuesGridContext = await CreateNutrientConstraintsValuesGridContext();

        RefreshParameterValueRows();
    }

    private void CreateAndSetInputParametersContext()
    {
        InputGridContext = CreateParametersContext(LookupTableParameterType.Input);

        // Each button collection holds exactly one plus button.
        InputParametersButtons = [CreateInputParameterPlusButton()];
        NutrientConstraintsParametersButtons = [CreateNutrientConstraintParameterPlusButton()];
    }

    /// <summary>
    /// Opens a searchable picker of parameters, filtered by ParameterFilterNoTableNoReport. The
    /// chosen ids are sent with type Input, and both value grids are then rebuilt so that the new
    /// input columns appear.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateInputParameterPlusButton()
    {
        var selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        selectFlyout.Filter = ParameterFilterHelper.ParameterFilterNoTableNoReport();
        selectFlyout.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddParametersToLookupTable, Entity!, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithInt((int)LookupTableParameterType.Input));
            await CreateAndSetDataContext();
        };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddParameter, selectFlyout);
    }

    /// <summary>
    /// Builds the same picker and filter as the input button. Chosen parameters are also sent with
    /// type Input, and both value grids are then rebuilt.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateNutrientConstraintParameterPlusButton()
    {
        var selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        selectFlyout.Filter = ParameterFilterHelper.ParameterFilterNoTableNoReport();
        selectFlyout.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddParametersToLookupTable, Entity!, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithInt((int)LookupTableParameterType.Input));
            await CreateAndSetDataContext();
        };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddParameter, selectFlyout);
    }

    /// <summary>
    /// The items lambda dereferences Entity only when it runs, not while the context is built. The
    /// type argument selects which of the entity's parameter lists the grid shows.
    /// </summary>
    private NorrorelGridContext<ListParameter> CreateParametersContext(LookupTableParameterType type)
    {
        var ctx = CommonGridContexts.CreateLookupContextWithoutAuditFields<ListParameter>();

        if(type == LookupTableParameterType.Input)
        {
            ctx.DynamicItems = () => (IEnumerable<ListParameter>)Entity!.Parameters.InputParameterIds.ListObjects;
        }
        else
        {
            ctx.DynamicItems = () => (IEnumerable<ListParameter>)Entity!.Parameters.ResultParameterIds.ListObjects;
        }

        // The remove action receives the grid's current selection together with the captured type.
        // Its enabled predicate is HasAccessRead.
        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ =>
                {
                    await RemoveParameter(ctx.SelectedItems, type);
                })
                , () => HasAccessRead)
        ];

        // For example, Input picks the RowLookupParametersGrid setting key, and Result picks
        // TableValueParametersGrid.
        var settingKey = type == LookupTableParameterType.Input ? UserSettingKey.LookupTable_Edit_RowLookupParametersGrid : UserSettingKey.LookupTable_Edit_TableValueParametersGrid;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);
        ctx.HideEntitiesBlockedBySecurity = false;
        return ctx;
    }

    /// <summary>
    /// A null or empty selection returns before any dialog is shown. The ids are copied into a list
    /// first. The removal runs only when the dialog returns true; a false or null answer cancels
    /// it.
    /// </summary>
    private async Task RemoveParameter(NorrorelObservableCollection<ListParameter>? parametersToRemove, LookupTableParameterType type)
    {
        if(parametersToRemove is null || !parametersToRemove.Any())
        {
            return;
        }

        var parameterIdsToRemove = parametersToRemove.Select(x => x.Id).ToList();

        if(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveParametersFromLookupTable, Entity!, new FunctionArgument().WithIntList(parameterIdsToRemove).WithInt((int)type));

            if(type == LookupTableParameterType.Input)
            {
                // Clears the selection of the grid that matches the removed type, so the removed
                // parameters no longer count as selected.
                InputGridContext!.SelectedItems.Clear();
            }
            else
            {
                ResultGridContext!.SelectedItems.Clear();
            }

            // Both value grids are rebuilt, because removing an input or result parameter drops
            // columns from them.
            await CreateAndSetDataContext();
        }
    }

    /// <summary>
    /// Rows are identified by their Index values. After the removal, only the rows are refilled
    /// from the entity; the columns are left as they are.
    /// </summary>
    private async Task RemoveDataRows(NorrorelObservableCollection<LookupTableParameterValuesRow>? dataRowsToRemove)
    {
        if(dataRowsToRemove is null || !dataRowsToRemove.Any())
        {
            return;
        }

        var dataRowIndexesToRemove = dataRowsToRemove.Select(x => x.Index).ToList();

        if(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedRows, BestmixToken.MsgBox_RemoveSelectedRowsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveLookupTableParameterValues, Entity!, new FunctionArgument().WithIntList(dataRowIndexesToRemove));
            RefreshParameterValueRows();
        }
    }

    /// <summary>
    /// Runs for each user cell edit in either value grid. When the function's result Bool is true,
    /// one row is appended for the entity's last parameter value entry, and the existing rows are
    /// not rebuilt.
    /// </summary>
    private async Task OnGridCellUserEdited(RowCellValue rowcell)
    {
        var result = await ExecuteFunction(ApiFunction.AddNewLookupTableParameterValue, Entity!);

        if(result.Result.Bool == true)
        {
            AddParameterValueNewLine();
        }
    }

    /// <summary>
    /// Last() throws InvalidOperationException when the entity's ParameterValues list is empty.
    /// </summary>
    private void AddParameterValueNewLine()
    {
        ParameterValues.Add(new LookupTableParameterValuesRow(Entity!.Parameters.ParameterValues.Last()));
    }

    /// <summary>
    /// Wraps every parameter value entry in a new row object, in the entity's order, and swaps the
    /// shared collection's contents in a single ReplaceAll.
    /// </summary>
    private void RefreshParameterValueRows()
    {
        var valueRows = new List<LookupTableParameterValuesRow>();

        foreach(var parameterValue in Entity!.Parameters.ParameterValues)
        {
            valueRows.Add(new LookupTableParameterValuesRow(parameterValue));
        }

        ParameterValues.ReplaceAll(valueRows);
    }

    /// <summary>
    /// Builds the result grid with its one plus button, which adds parameters as Result.
    /// </summary>
    private void CreateAndSetParametersContext()
    {
        ResultGridContext = CreateParametersContext(LookupTableParameterType.Result);

        ResultParametersButtons = [CreatePlusButton()];
    }

    /// <summary>
    /// Adds the chosen parameters as Result. Only the parameter value grid is rebuilt, since the
    /// nutrient constraint value grid has no result parameter columns.
    /// </summary>
    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        selectFlyout.Filter = ParameterFilterHelper.ParameterFilterNoTableNoReport();
        selectFlyout.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddParametersToLookupTable, Entity!, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithInt((int)LookupTableParameterType.Result));
            await CreateAndSetParametersDataContext();
        };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddParameter, selectFlyout);
    }

    /// <summary>
    /// Rebuilds only the parameter value grid's columns, then refills the rows shared with the
    /// nutrient constraint grid.
    /// </summary>
    private async Task CreateAndSetParametersDataContext()
    {
        ParameterValuesGridContext = await CreateParametersValuesGridContext();

        RefreshParameterValueRows();
    }

    /// <summary>
    /// The work is synchronous, and the context is returned through Task.FromResult. Input
    /// parameters fill the row lookup band and result parameters fill the table value band, in that
    /// order.
    /// </summary>
    private Task<NorrorelGridContext<LookupTableParameterValuesRow>> CreateParametersValuesGridContext()
    {
        var ctx = new NorrorelGridContext<LookupTableParameterValuesRow>();

        var rowLookupBand = new NorrorelGridBand(BestmixToken.UiLabel_RowLookupParameters);
        var tableResultBand = new NorrorelGridBand(BestmixToken.UiLabel_TableValueParameters);

        ctx.GridBands =
        [
            rowLookupBand,
            tableResultBand
        ];

        AddParameterFieldsToBand(ctx, rowLookupBand, Entity!.Parameters.InputParameterIds.ListObjects);
        AddParameterFieldsToBand(ctx, tableResultBand, Entity!.Parameters.ResultParameterIds.ListObjects);

        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_RemoveRows, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ =>
                {
                    await RemoveDataRows(ctx.SelectedItems);
                })
                , () => HasAccessRead)
        ];

        // The auto filter row is hidden. Rows come from the shared collection, and the layout
        // comes from ParametersDataGridUserSettings.
        ctx.ShowAutoFilterRow = false;
        ctx.DynamicItems = () => ParameterValues;
        ctx.UserSettings = ParametersDataGridUserSettings;
        return Task.FromResult(ctx);
    }

    /// <summary>
    /// Adds one column per parameter. Each column reads row.Values keyed by that parameter's Id.
    /// The cast throws InvalidCastException for any item that is not a ListParameter.
    /// </summary>
    private void AddParameterFieldsToBand(NorrorelGridContext<LookupTableParameterValuesRow> ctx, NorrorelGridBand band, IEnumerable<IListObject> parameters)
    {
        foreach(var param in parameters)
        {
            var parameter = (ListParameter)param;
            // The header is the description, plus the unit when there is one. For example,
            // description Moisture with unit % gives "Moisture - %", and a parameter with no unit
            // shows only Moisture.
            var text = parameter.DescriptionText;

            if(parameter.Unit != null)
            {
                text = $"{text} - {parameter.Unit.DescriptionOrNoDescription}";
            }

            var tokenText = NorrorelTranslateToken.FromText(text);
            // Each loop pass captures its own parameter, so every column's lambdas use that
            // column's Id. A cell is read-only when its value reports IsBlocked. The per-column
            // setting is keyed by the text "Parameter" and the parameter code.
            var field = ctx.AddFieldVariableType("paramvalue", tokenText, x => x.Values[parameter.Id].VisualValue, x => x.Values[parameter.Id].DataType, x => x.Values[parameter.Id].ListValues, e => e.Values[parameter.Id].NumberOfDecimals, 2000, true, OnGridCellUserEdited, null, null, SettingForParameterListValuesGrid, SettingForParameterListValuesLookup).WithDynamicIsReadonly<LookupTableParameterValuesRow>(row => row.Values[parameter.Id].IsBlocked).WithHasDynamicUserSetting(nameof(Parameter), parameter.Code);
            // Sorting is turned off, and the column is placed under the band passed in.
            field.IsSortable = false;
            field.Band = band;
        }
    }

    /// <summary>
    /// Builds three small forms bound to this view model for choosing a nutrient, a constraint type
    /// and a constraint field. It then builds the constraint list grid.
    /// </summary>
    private async Task CreateAndSetNutrientConstraintsContext()
    {
        SelectNutrientForm = await CommonFormContexts.CreateFormContextForLookupWithSelect<LookupTableEditViewModel, ListNutrient>(this, BestmixToken.UiLabel_SelectNutrient, vm => vm.SelectedNutrient, false, false, SelectedNutrientChanged, null, false, true, DisplayWidth.D300);
        SelectConstraintTypeForm = new NorrorelFormContext<LookupTableEditViewModel>(this);
        // The type choices come from GetAllNonConcentrate(true). The change callback only stores
        // the chosen name.
        SelectConstraintTypeForm.AddFieldEnumLookup(BestmixToken.Field_ConstraintType, vm => vm.SelectedConstraintTypeName, FormulaNutrientConstraintHelper.GetAllNonConcentrate(true), async x =>
        {
            await Task.FromResult(true);
            SelectedConstraintTypeName = x;
        }, DisplayWidth.D150, false).WithShowFailureIndicator(false);
        // The form shows no labels and has a label width of zero. Its entity is this view model,
        // so it binds to SelectedConstraintTypeName.
        SelectConstraintTypeForm.ShowLabels = false;
        SelectConstraintTypeForm.Entity = this;
        SelectConstraintTypeForm.LabelWidth = 0;

        SelectConstraintFieldForm = new NorrorelFormContext<LookupTableEditViewModel>(this);
        var mixConstraintProps = BestmixNutrientConstraintProperty.GetAllExceptProductValue();
        // When the UseProducts feature is off, any ProductValue entry is removed from the field
        // choices.
        if(!Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            mixConstraintProps.RemoveAll(x => x == BestmixNutrientConstraintProperty.ProductValue);
        }

        SelectConstraintFieldForm.AddFieldEnumLookup(NorrorelTranslateToken.Field_Value, vm => vm.SelectedConstraintFieldName, mixConstraintProps, async x =>
        {
            await Task.FromResult(true);
            SelectedConstraintFieldName = x;
        }, DisplayWidth.D150, false).WithShowFailureIndicator(false);
        SelectConstraintFieldForm.ShowLabels = false;
        SelectConstraintFieldForm.Entity = this;
        SelectConstraintFieldForm.LabelWidth = 0;

        NutrientConstraintGridContext = CreateNutrientConstraintGridContext();
    }

    /// <summary>
    /// Keeps only the first selected object. A null or empty selection sets SelectedNutrient to
    /// null, and a non-ListNutrient item makes Cast throw.
    /// </summary>
    private async Task SelectedNutrientChanged(IEnumerable<object>? listObjects)
    {
        await Task.FromResult(true);
        var nutrient = listObjects?.Cast<ListNutrient>().FirstOrDefault();
        SelectedNutrient = nutrient;
    }

    /// <summary>
    /// Columns show the nutrient lookup, then the unit, the translated constraint type and the
    /// constraint field. Rows are read from the entity's NutrientConstraints each time the items
    /// lambda runs.
    /// </summary>
    private NorrorelGridContext<LookupTableNutrientConstraint> CreateNutrientConstraintGridContext()
    {
        var ctx = new NorrorelGridContext<LookupTableNutrientConstraint>();
        ctx.AddSubEntityLookupEditFields<LookupTableNutrientConstraint, ListNutrient>(x => x.Nutrient, null, true);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.ConstraintType.TranslateToken.TokenTranslatedValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.ConstraintField.TranslateToken.TokenTranslatedValue);
        ctx.DynamicItems = () => Entity!.Parameters.NutrientConstraints;
        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ =>
                {
                    await RemoveNutrientConstraint(ctx.SelectedItems);
                })
                , () => HasAccessRead)
        ];

        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LookupTable_Edit_TableValueNutrientConstraintsGrid);
        return ctx;
    }

    /// <summary>
    /// Constraints are removed by DomainKey, and only after the dialog returns true. The rebuild
    /// after the if block also runs on cancel, so the value grid is regenerated either way.
    /// </summary>
    private async Task RemoveNutrientConstraint(NorrorelObservableCollection<LookupTableNutrientConstraint>? nutrientConstraintsToRemove)
    {
        if(!nutrientConstraintsToRemove!.Any())
        {
            return;
        }

        if(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question) == true)
        {
            var idsToRemove = nutrientConstraintsToRemove.Select(x => x.DomainKey).ToList();
            await ExecuteFunction(ApiFunction.RemoveNutrientConstraintsFromLookupTable, Entity!, new FunctionArgument().WithDomainKeyList(idsToRemove));

            NutrientConstraintGridContext!.SelectedItems.Clear();
        }
        await CreateAndSetNutrientConstraintsDataContext();
    }

    /// <summary>
    /// Rebuilds only the nutrient constraint value grid, then refills the shared rows used by both
    /// grids.
    /// </summary>
    private async Task CreateAndSetNutrientConstraintsDataContext()
    {
        NutrientConstraintValuesGridContext = await CreateNutrientConstraintsValuesGridContext();

        RefreshParameterValueRows();
    }

    /// <summary>
    /// Shares its row collection with the parameter value grid. Input parameters fill the row
    /// lookup band, and each nutrient constraint adds one column to the table value band. Result
    /// parameters are not shown here.
    /// </summary>
    private Task<NorrorelGridContext<LookupTableParameterValuesRow>> CreateNutrientConstraintsValuesGridContext()
    {
        var ctx = new NorrorelGridContext<LookupTableParameterValuesRow>();

        var rowLookupBand = new NorrorelGridBand(BestmixToken.UiLabel_RowLookupParameters);
        var tableResultBand = new NorrorelGridBand(BestmixToken.UiLabel_TableValueParameters);

        ctx.GridBands =
        [
            rowLookupBand,
            tableResultBand
        ];

        foreach(var param in Entity!.Parameters.InputParameterIds.ListObjects)
        {
            var parameter = (ListParameter)param;
            var text = parameter.DescriptionText;

            if(parameter.Unit != null)
            {
                text = $"{text} - {parameter.Unit.DescriptionOrNoDescription}";
            }

            var tokenText = NorrorelTranslateToken.FromText(text);
            // These input columns mirror the parameter value grid, but they have no per-cell
            // read-only rule.
            var field = ctx.AddFieldVariableType("paramvalue", tokenText, x => x.Values[parameter.Id].VisualValue, x => x.Values[parameter.Id].DataType, x => x.Values[parameter.Id].ListValues, e => e.Values[parameter.Id].NumberOfDecimals, 2000, true, OnGridCellUserEdited, null, null, SettingForParameterListValuesGrid, SettingForParameterListValuesLookup).WithHasDynamicUserSetting(nameof(Parameter), parameter.Code);
            field.IsSortable = false;
            field.Band = rowLookupBand;
        }

        foreach(var nutrientConstraint in Entity.Parameters.NutrientConstraints)
        {
            // The header joins nutrient, unit, type and field. For example: "Protein - g/kg -
            // Absolute - Target".
            var tokenText = NorrorelTranslateToken.FromText($"{nutrientConstraint.Nutrient.DescriptionText} - {nutrientConstraint.Unit.DescriptionOrNoDescription} - {nutrientConstraint.ConstraintType.TranslateToken.TokenTranslatedValue} - {nutrientConstraint.ConstraintField.TranslateToken.TokenTranslatedValue}");
            // Cells are read from NutrientConstraintValues keyed by the constraint's DomainKey.
            // The column setting key holds the nutrient id, type name and field name, so it
            // differs between constraints on the same nutrient.
            var field = ctx.AddFieldVariableType("NutrientConstraintField", tokenText, x => x.NutrientConstraintValues[nutrientConstraint.DomainKey].VisualValue, x => x.NutrientConstraintValues[nutrientConstraint.DomainKey].DataType, x => x.NutrientConstraintValues[nutrientConstraint.DomainKey].ListValues, x => x.NutrientConstraintValues[nutrientConstraint.DomainKey].NutrientConstraint.NumberOfDecimals, null, true, OnGridCellUserEdited).WithHasDynamicUserSetting(nameof(Nutrient), nutrientConstraint.NutrientId.ToString(), nutrientConstraint.ConstraintTypeName, nutrientConstraint.ConstraintFieldName);
            field.IsSortable = false;
            field.Band = tableResultBand;
        }

        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_RemoveRows, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ =>
                {
                    await RemoveDataRows(ctx.SelectedItems);
                })
                , () => HasAccessRead)
        ];

        ctx.ShowAutoFilterRow = false;
        ctx.DynamicItems = () => ParameterValues;
        ctx.UserSettings = NutrientsDataGridUserSettings;
        return Task.FromResult(ctx);
    }

    /// <summary>
    /// Adds one constraint built from the three selections. Unlike the other calls, this
    /// ExecuteFunction overload receives only the argument object. Afterwards the nutrient
    /// constraint value grid is rebuilt so that its new column appears.
    /// </summary>
    public async Task AddNutrientConstraint()
    {
        if(SelectedNutrient == null || SelectedConstraintFieldName == null || SelectedConstraintTypeName == null)
        {
            return;
        }

        var arg = new LookupTableAddNutrientConstraintArg(SelectedNutrient.Id, SelectedConstraintTypeName, SelectedConstraintFieldName);

        await ExecuteFunction(ApiFunction.AddNutrientConstraintToLookupTable, arg);

        await CreateAndSetNutrientConstraintsDataContext();
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Here && binds tighter than ||. For example, if the base reports no changes and the rows
        // differ from the snapshot, the result is true only when the user has update access.
        return await base.HasPendingChanges() || ParameterValuesOriginalSnapshot != ParameterValues.ToJson() && HasAccessUpdate;
    }

    /// <summary>
    /// Only the General tab maps to fields, which are those bound in HeaderFormContext. Every other
    /// index, including Parameters, gets an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        switch(tabIndex)
        {
            case TabIndexGeneral:
            {
                return TabValidator.GetBoundFields(HeaderFormContext!);
            }
        }

        return [];
    }

    /// <summary>
    /// This is a fixed array of ten flags that all start false. The property returns the same array
    /// instance every time.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
}
