/*
 * Shows a customer's user-entered parameter values in a grid that can be narrowed by a folder
 * tree, and lets them be edited. Setup runs on initialization and again after every entity
 * refresh. It reads which parameters the parent customer edit view's template marks as user input,
 * loads the matching parameter list objects to build the folder navigation, and builds a grid
 * whose fixed filter keeps only those parameter ids. Picking a folder ANDs that base filter with a
 * folder filter. The value column sends each edit to the server as a SetParameterValue function
 * call and flags empty required cells.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerParametersViewModel : EditViewModelPartBase<Customer>
{
    private NorrorelGridContext<ParameterValue> parameterValuesContext;
    private FolderNavigationViewModel<ListParameter> parameterFolderNavigation;
    private NorrorelFilter<ParameterValue> parameterValuesFilter;
    private IControlUserSetting gridLayoutUserSetting;
    /// <summary>
    /// Supplies the data language id that the decorator uses when checking multi-language values.
    /// </summary>
    private WorkingDataSet wds;

    public override NorrorelEnums.NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

    public NorrorelGridContext<ParameterValue> ParameterValuesContext
    {
        get => parameterValuesContext;
        set
        {
            if (Equals(parameterValuesContext, value))
            {
                return;
            }

            parameterValuesContext = value;
            OnPropertyChanged(nameof(ParameterValuesContext));
        }
    }

    public FolderNavigationViewModel<ListParameter> ParameterFolderNavigation
    {
        get => parameterFolderNavigation;
        set
        {
            if (Equals(parameterFolderNavigation, value))
            {
                return;
            }

            parameterFolderNavigation = value;
            OnPropertyChanged(nameof(ParameterFolderNavigation));
        }
    }

    public NorrorelFilter<ParameterValue> ParameterValuesFilter
    {
        get => parameterValuesFilter;
        set
        {
            if (Equals(parameterValuesFilter, value))
            {
                return;
            }

            parameterValuesFilter = value;
            OnPropertyChanged(nameof(ParameterValuesFilter));
        }
    }

    public IControlUserSetting GridLayoutUserSetting
    {
        get => gridLayoutUserSetting;
        set
        {
            if (Equals(gridLayoutUserSetting, value))
            {
                return;
            }

            gridLayoutUserSetting = value;
            OnPropertyChanged(nameof(GridLayoutUserSetting));
        }
    }

    /// <summary>
    /// Resolves to null when the parent view model is not a CustomerEditViewModel.
    /// </summary>
    public CustomerEditViewModel ParentEditViewModel => ParentViewModel as CustomerEditViewModel;

    private WorkingDataSet Wds
    {
        get => wds;
        set
        {
            if (Equals(wds, value))
            {
                return;
            }

            wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Created once, before the first Initialize, because the decorator reads it; a refresh
        // reuses the same instance.
        Wds = new WorkingDataSet(ClientContext);

        await Initialize();
    }

    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();

        await Initialize();
    }

    public async Task Initialize()
    {
        // Only template entries flagged InputByUser count, and the resulting id list drives both
        // the folder tree and the grid filter.
        var parameterIds = ParentEditViewModel.CustomerTemplate.ParameterValuesCustomerExtended.Where(p => p.InputByUser).Select(pm => pm.ParameterId).ToList();

        GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel?.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_ParametersGridLayout));

        // Loads every parameter list object and keeps those whose Id is in the list.
        var parameters = (await ApiClient.GetListObjects<ListParameter>(null, false)).Where(p => parameterIds.Contains(p.Id)).ToList();

        // Stored so that folder changes can combine it with a folder filter instead of replacing
        // it.
        ParameterValuesFilter = new NorrorelFilter<ParameterValue>(x => x.ParameterId, parameterIds, true);

        // The tree is built from the folder ids of the kept parameters only, and
        // ParameterFolderChanged is registered as its callback.
        ParameterFolderNavigation = new FolderNavigationViewModel<ListParameter>(parameters, ParameterFolderChanged, null, parameters.Select(x => x.FolderId), true, false, false);

        // Runs last because it reads ParameterValuesFilter; each run replaces the grid context, so
        // any earlier folder filter is dropped.
        CreateParametersContext();
    }

    private void ParameterFolderChanged(NorrorelEnums.NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
        // A null folder or one with HierarchicalId -1 matches every folder id passed in; any other
        // folder matches only its own Id, so folder 7 shows rows whose Parameter.FolderId is 7.
        var folderFilter = folder is { HierarchicalId: not -1 }
            ? new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, new[] { folder.Id })
            : new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, allFolderIds, false);

        // Combining the filters with And keeps the user-input restriction in force whatever folder
        // is chosen.
        ParameterValuesContext.FixedFilter = new NorrorelFilter<ParameterValue>(NorrorelBooleanOperator.And, ParameterValuesFilter, folderFilter);
    }

    private void CreateParametersContext()
    {
        var gridContext = new NorrorelGridContext<ParameterValue>();

        gridContext.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter);

        var pmListParameterValueSelectionGridLayout = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);

        var pmListParameterValueSelectionLookupGridLayout = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

        // The value column takes its editor from each row's DataType, ListValues and
        // NumberOfDecimals, is read-only for blocked rows and routes edits to
        // OnParameterValueEdited.
        gridContext.
            AddFieldVariableType("paramvalue", NorrorelEnums.NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, OnParameterValueEdited,
            settingForListValuesGrid: pmListParameterValueSelectionGridLayout,
            settingForListValuesLookup: pmListParameterValueSelectionLookupGridLayout)
            .WithIsSortable(false)
            .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false))
            .WithDecorator<ParameterValue>(ParameterValueDecorator)
            .WithDynamicIsReadonly<ParameterValue>(x => x.IsBlocked);

        gridContext
            .AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, forcePosition: 0);
        gridContext
            .AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel?.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_ParametersGrid));

        gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback));

        // Rows are read through a delegate, so each read uses whatever Entity currently holds,
        // including after a refresh.
        gridContext.DynamicItems = () => Entity.ParameterValues;

        gridContext.FixedFilter = ParameterValuesFilter;
        gridContext.EnableCustomRowColoring = true;

        ParameterValuesContext = gridContext;
    }

    private NorrorelGridCellDecoration ParameterValueDecorator(RowCellValue<ParameterValue> arg)
    {
        var parameterValue = arg.CurrentRow;

        // The data type is matched by name against the multi-language text type.
        var isMultiLanguage = parameterValue.DataTypeName == NorrorelEnums.NorrorelDataType.MultiLanguageText.Name;

        // Only empty cells and multi-language cells can get a decoration.
        if (arg.CellValue is null || isMultiLanguage)
        {
            if (isMultiLanguage)
            {
                if (arg.CellValue is MultiLanguageText multiLanguageText)
                {
                    // Text in the current data language counts as filled; text only in other
                    // languages still falls through to the required check.
                    if (!string.IsNullOrEmpty(multiLanguageText.FirstOrDefault(v => v.LanguageId == Wds.DataLanguageId)?.Text))
                    {
                        return null;
                    }
                }
            }

            // The template entry is found by the row's DomainKey; when there is none, the cell
            // counts as not required.
            var customerTemplateParameterValue = ParentEditViewModel.CustomerTemplate.ParameterValuesCustomerExtended.GetByDomainKey(parameterValue.DomainKey);
            var required = customerTemplateParameterValue is { Required: true };

            if (required)
            {
                // Marks the cell with the error color, a cancel image and the parameter-required
                // message.
                return new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelEnums.NorrorelImage.Cancel, BestmixToken.ErrMsg_ParameterRequired);
            }
        }

        return null;
    }

    private Task OnParameterValueEdited(RowCellValue arg)
    {
        var parameterValue = (ParameterValue)arg.CurrentRow;

        var value = arg.CellValue;

        // The edited value goes over as JSON, together with the parameter's data type name.
        var parameterArg = new ParameterSetValueArg(parameterValue.ParameterId, value.ToJson(), parameterValue.DataTypeName, ParameterType.Value, true);

        // Returns the function call's task, run against the current Entity.
        return ExecuteFunction(ApiFunction.SetParameterValue, Entity, parameterArg);
    }
}
