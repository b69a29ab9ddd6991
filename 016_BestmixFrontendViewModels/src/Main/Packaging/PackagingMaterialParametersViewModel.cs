/*
 * Shows and edits a packaging material's parameter values in a grid, limited to the parameters
 * selected in the parent edit view model's template. On first initialization and after every
 * entity refresh, Initialize rebuilds three things in order: the parameter-id filter, the folder
 * navigation over those parameters, and the grid context. That order matters because
 * CreateParametersContext reads ParameterValuesFilter. Picking a folder narrows the grid by
 * AND-combining that filter with a folder filter. A cell edit writes the value onto the row, flags
 * pending changes on the parent and runs a shared function, while decorators mark required values
 * and range problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingMaterialParametersViewModel : EditViewModelPartBase<PackagingMaterial>
{
    private NorrorelGridContext<ParameterValue> _parameterValuesContext;
    private FolderNavigationViewModel<ListParameter> _parameterFolderNavigation;
    private NorrorelFilter<ParameterValue> _parameterValuesFilter;
    private IControlUserSetting _gridLayoutSetting;
    /// <summary>
    /// Working data set built once from ClientContext in OnInitialized and passed to the
    /// required-value check in ParameterValueDecorator; a refresh does not recreate it.
    /// </summary>
    private WorkingDataSet _wds;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

    public NorrorelGridContext<ParameterValue> ParameterValuesContext
    {
        get => _parameterValuesContext;
        set
        {
            if (Equals(_parameterValuesContext, value))
                return;
            _parameterValuesContext = value;
            OnPropertyChanged(nameof(ParameterValuesContext));
        }
    }

    public FolderNavigationViewModel<ListParameter> ParameterFolderNavigation
    {
        get => _parameterFolderNavigation;
        set
        {
            if (Equals(_parameterFolderNavigation, value))
                return;
            _parameterFolderNavigation = value;
            OnPropertyChanged(nameof(ParameterFolderNavigation));
        }
    }

    public NorrorelFilter<ParameterValue> ParameterValuesFilter
    {
        get => _parameterValuesFilter;
        set
        {
            if (Equals(_parameterValuesFilter, value))
                return;
            _parameterValuesFilter = value;
            OnPropertyChanged(nameof(ParameterValuesFilter));
        }
    }

    public IControlUserSetting GridLayoutSetting
    {
        get => _gridLayoutSetting;
        set
        {
            if (Equals(_gridLayoutSetting, value))
                return;
            _gridLayoutSetting = value;
            OnPropertyChanged(nameof(GridLayoutSetting));
        }
    }

    /// <summary>
    /// Null when the parent is any other type; most callers below use the null-forgiving operator,
    /// so they rely on this cast succeeding.
    /// </summary>
    public PackagingMaterialEditViewModel? ParentEditViewModel => ParentViewModel as PackagingMaterialEditViewModel;

    private WorkingDataSet Wds
    {
        get => _wds;
        set
        {
            if (Equals(_wds, value))
                return;
            _wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }

    public override async System.Threading.Tasks.Task OnInitialized()
    {
        //Await the original call
        await base.OnInitialized();

        // Created before the grid exists, so the value-column decorator always has a data set to
        // pass on.
        Wds = new WorkingDataSet(ClientContext);
        //create/setup the layout settings
        GridLayoutSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            ParentEditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey
                .PackagingMaterial_Edit_ParametersGridLayout));

        // Runs after base initialization and after Wds is set; Initialize reads the parent's
        // PackagingMaterialTemplate.
        await Initialize();
    }

    protected override async System.Threading.Tasks.Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();

        // Rebuilds the filter, folder navigation and grid after every refresh so they match the
        // template's current parameter selections.
        await Initialize();
    }

    private async System.Threading.Tasks.Task Initialize()
    {
        // Ids come from the template's parameter selections, not from the entity's own values, so
        // values for unselected parameters stay hidden.
        List<int> parameterIds = ParentEditViewModel!.PackagingMaterialTemplate.ParameterSelections
            .Select(x => x.ParameterId).ToList();

        // Loads every list parameter from the API and keeps only those whose Id is among the
        // selected ids; their folders drive the folder navigation.
        List<ListParameter> parameterList = (await ApiClient.GetListObjects<ListParameter>())
            .AsQueryable().Where(x => parameterIds.Contains(x.Id)).ToList();

        // Kept in a property because both CreateParametersContext and ParameterFolderChanged build
        // on it.
        ParameterValuesFilter =
            new NorrorelFilter<ParameterValue>(x => x.ParameterId, parameterIds, true);

        // Folder navigation lists only the folders of the selected parameters and calls
        // ParameterFolderChanged when the user picks a folder.
        ParameterFolderNavigation = new FolderNavigationViewModel<ListParameter>(
            parameterList,
            ParameterFolderChanged,
            folderIdsToFilterOn: parameterList.Select(x => x.FolderId)
        );

        //create the layout context
        CreateParametersContext();
    }

    /// <summary>
    /// With a real folder (non-null, HierarchicalId not -1), rows are limited to that folder's Id;
    /// otherwise the filter is built over all folder ids with the flag set to false. Either way the
    /// result is AND-ed with ParameterValuesFilter and replaces the grid's FixedFilter, so the
    /// template restriction is never lost.
    /// </summary>
    private void ParameterFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
        NorrorelFilter<ParameterValue> foldersFilter;
        if (folder != null && folder.HierarchicalId != -1)
        {
            foldersFilter = new NorrorelFilter<ParameterValue>(x => x.Parameter!.FolderId, new[] { folder.Id });
        }
        else
        {
            foldersFilter = new NorrorelFilter<ParameterValue>(x => x.Parameter!.FolderId, allFolderIds, false);
        }

        // add folder to current filter
        ParameterValuesContext.FixedFilter = new NorrorelFilter<ParameterValue>(
            NorrorelBooleanOperator.And, ParameterValuesFilter, foldersFilter);
    }

    /// <summary>
    /// Builds the grid: a parameter lookup field, four variable-type columns (value, target,
    /// minimum, maximum) sharing the list-value settings below, folder and analysis-method labels,
    /// empty states and custom row colouring. The grid is then published through
    /// ParameterValuesContext.
    /// </summary>
    private void CreateParametersContext()
    {
        NorrorelGridContext<ParameterValue> layout = new NorrorelGridContext<ParameterValue>();
        // Shows the row's Parameter as a lookup field of ListParameter.
        layout.AddSubEntityLookupEditFields<ParameterValue, ListParameter>(pmValue => pmValue.Parameter, null, true);

        // Shared by all four variable-type columns for their list-value selection grid.
        IControlUserSetting parameterGridLayout = UserSettingsService.Controls
            .GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);

        // Shared by all four columns for their list-value lookup.
        IControlUserSetting lookupLayout =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

        // Passed as otherBoundFields to the minimum and maximum decorators, because their outcome
        // depends on both limits and the value, not only the cell being drawn.
        var valueIncludeProperties = new System.Linq.Expressions.Expression<Func<ParameterValue, object?>>[]
        {
            x => x.MinimumVisualValue, x => x.MaximumVisualValue, x => x.VisualValue
        };

        //editable values column
        layout.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue,
                pmValue => pmValue.DataType, x => x.ListValues, pm => pm.NumberOfDecimals,
                maxLength: 2000,
                onGridCellUserEdited: arg => OnParameterValueEdited(arg, ParameterType.Value),
                settingForListValuesGrid: parameterGridLayout, settingForListValuesLookup: lookupLayout).WithAllowNullInput(true)
            .WithIsSortable(false)
            .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false))
            .WithDynamicIsReadonly<ParameterValue>(x => x.IsBlocked)
            .WithDecorator<ParameterValue>(ParameterValueDecorator);

        //target visual values column
        layout.AddFieldVariableType("paramtargetvalue", BestmixToken.Field_Target, x => x.TargetVisualValue,
                pmValue => pmValue.DataType, x => x.ListValues, pm => pm.NumberOfDecimals,
                maxLength: 2000,
                onGridCellUserEdited: arg => OnParameterValueEdited(arg, ParameterType.Target),
                settingForListValuesGrid: parameterGridLayout, settingForListValuesLookup: lookupLayout).WithAllowNullInput(true)
            .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsTableParameter);

        //minimum visual values column
        layout.AddFieldVariableType("paramminvalue", BestmixToken.Field_Minimum, x => x.MinimumVisualValue,
                pmValue => pmValue.DataType, x => x.ListValues, pm => pm.NumberOfDecimals,
                maxLength: 2000,
                onGridCellUserEdited: arg => OnParameterValueEdited(arg, ParameterType.Minimum),
                settingForListValuesGrid: parameterGridLayout, settingForListValuesLookup: lookupLayout).WithAllowNullInput(true)
            .WithDynamicIsReadonly<ParameterValue>(datatype =>
                datatype.IsNotNumericOrPriceParameter) //no limits needed for text and tables
            .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, nameof(ParameterValue.MinimumVisualValue)),
                otherBoundFields: valueIncludeProperties);

        //maximum visual values column
        layout.AddFieldVariableType("parammaxvalue", BestmixToken.Field_Maximum, x => x.MaximumVisualValue,
                pmValue => pmValue.DataType, x => x.ListValues, pm => pm.NumberOfDecimals,
                maxLength: 2000,
                onGridCellUserEdited: arg => OnParameterValueEdited(arg, ParameterType.Maximum),
                settingForListValuesGrid: parameterGridLayout, settingForListValuesLookup: lookupLayout).WithAllowNullInput(true)
            .WithDynamicIsReadonly<ParameterValue>(datatype =>
                datatype.IsNotNumericOrPriceParameter) //no limits needed for text and tables
            .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, nameof(ParameterValue.MaximumVisualValue)),
                otherBoundFields: valueIncludeProperties);

        // Folder label placed at position 0, ahead of the other columns.
        layout.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder!.DisplayValue, 0);
        layout.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

        // Grid settings are keyed per template through the parent, like GridLayoutSetting.
        layout.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                ParentEditViewModel?.GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Edit_ParametersGrid));

        //empty state
        layout.WithEmptyStatesManager(
            NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback));

        // Lets the cell decorators' results be applied as custom colouring.
        layout.EnableCustomRowColoring = true;

        // Items are read live from Entity.ParameterValues on each request, so the grid follows the
        // current entity after a refresh.
        layout.DynamicItems = () => Entity.ParameterValues;
        // Starts with only the parameter-id filter; ParameterFolderChanged later replaces it with
        // a combined filter.
        layout.FixedFilter = ParameterValuesFilter;
        // Assigning through the property raises change notification so the view rebinds to the new
        // context.
        ParameterValuesContext = layout;
    }

    /// <summary>
    /// Decorates the value column. The required-value check runs first, and its result wins. Only
    /// when it returns null and the row is Numeric or Price does a range check follow. In that
    /// check, minimum, maximum and value are parsed from their string form and handed to
    /// RestrictionsDecorator, e.g. min 2, max 5, value 7 are passed as 2, 5 and 7.
    /// </summary>
    private NorrorelGridCellDecoration? ParameterValueDecorator(RowCellValue<ParameterValue> arg)
    {
        // handles required colors
        NorrorelGridCellDecoration? cellDecoration =
            CommonGridCellDecorators.InputResultParameterValueRequired(arg, ParentEditViewModel!.PackagingMaterialTemplate,
                Wds);

        //handle restrictions
        ParameterValue currentRow = arg.CurrentRow;
        // Text, list and other data types skip range checking entirely.
        if (cellDecoration == null &&
            (currentRow.DataType.ValueDataType == NorrorelDataType.Numeric || currentRow.DataType.ValueDataType == NorrorelDataType.Price))
        {
            // Missing limits or value stay null rather than 0, so an empty field is passed on as
            // absent.
            double? minimum = null, maximum = null, value = null;
            if (currentRow.MinimumVisualValue != null)
                minimum = double.Parse(currentRow.MinimumVisualValue.ToString() ?? string.Empty);

            if (currentRow.MaximumVisualValue != null)
                maximum = double.Parse(currentRow.MaximumVisualValue.ToString() ?? string.Empty);

            if (currentRow.VisualValue != null)
                value = double.Parse(currentRow.VisualValue.ToString() ?? string.Empty);

            // The two nulls are the arguments between maximum and value; minimumFromEquation is
            // set to true.
            cellDecoration = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg
            (nameof(ParameterValue.VisualValue), minimum, maximum, null, null, value, currentRow, minimumFromEquation: true));
        }

        return cellDecoration;
    }

    /// <summary>
    /// Handles an edit in any of the four columns. It stores the raw cell value on the matching
    /// visual property and marks the parent as having pending parameter changes. It then runs
    /// SetParameterValueFromVisualValue on the entity, passing the parameter id, the value as JSON,
    /// the data type name and the column type. The returned task is that shared function's task.
    /// </summary>
    private System.Threading.Tasks.Task OnParameterValueEdited(RowCellValue arg, ParameterType typeOfParameter)
    {
        // Direct cast; throws InvalidCastException if the row is not a ParameterValue.
        ParameterValue? parameterValue = (ParameterValue)arg.CurrentRow;
        object? newValue = arg.CellValue;
        NorrorelDataType valueDataType = parameterValue.DataType;

        // A column type outside these four cases changes no property and sets no pending flag, but
        // the shared function still runs.
        switch (typeOfParameter)
        {
            case ParameterType.Value:
                parameterValue.VisualValue = newValue;
                ParentEditViewModel!.HasPendingParameterChanges = true;
                break;
            case ParameterType.Target:
                parameterValue.TargetVisualValue = newValue;
                ParentEditViewModel!.HasPendingParameterChanges = true;
                break;
            case ParameterType.Minimum:
                parameterValue.MinimumVisualValue = newValue;
                ParentEditViewModel!.HasPendingParameterChanges = true;
                break;
            case ParameterType.Maximum:
                parameterValue.MaximumVisualValue = newValue;
                ParentEditViewModel!.HasPendingParameterChanges = true;
                break;
        }

        // The shared function receives the JSON form of the new value, not the object written to
        // the row above.
        ParameterSetValueArg updateValueArg = new ParameterSetValueArg(parameterValue.ParameterId,
            newValue.ToJson(), valueDataType.Name, typeOfParameter, true);

        return ExecuteSharedFunction(SharedFunction.SetParameterValueFromVisualValue, Entity, updateValueArg);
    }

    /// <summary>
    /// Decorates the minimum and maximum columns of Numeric or Price rows. A cell is flagged only
    /// when the minimum exceeds the maximum by more than 1e-06. For min 5 and max 3, the minimum
    /// cell gets a cancel icon with the minimum-greater-than-maximum message and the maximum cell
    /// gets one with the maximum-less-than-minimum message. For min 3.0000005 and max 3 nothing is
    /// flagged, and if either limit is null the lifted comparison is false.
    /// </summary>
    private NorrorelGridCellDecoration? ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
    {
        var currentRow = (ParameterValue)rowCell.CurrentRow;
        if ((currentRow.DataType.ValueDataType == NorrorelDataType.Numeric) ||
            (currentRow.DataType.ValueDataType == NorrorelDataType.Price))
        {
            // Parsed the same way as in ParameterValueDecorator; the value itself is not needed
            // here.
            double? minimum = null, maximum = null;
            if (currentRow.MinimumVisualValue != null)
                minimum = double.Parse(currentRow.MinimumVisualValue.ToString() ?? string.Empty);

            if (currentRow.MaximumVisualValue != null)
                maximum = double.Parse(currentRow.MaximumVisualValue.ToString() ?? string.Empty);

            //minimum value should always be smaller than the maximum value
            if (minimum - 1e-06 > maximum && minimum != null)
            {
                // For a field name other than these two, this decoration is returned with no
                // icons.
                NorrorelGridCellDecoration decoration = new();
                if (fieldName == nameof(ParameterValue.MinimumVisualValue))
                {
                    decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel,
                        BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                }

                if (fieldName == nameof(ParameterValue.MaximumVisualValue))
                {
                    decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel,
                        BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }

                return decoration;
            }
        }

        // Non-numeric rows and valid ranges get no decoration.
        return null;
    }
}
