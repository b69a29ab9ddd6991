/*
 * Shows and edits an ingredient's parameter values in a grid that forms one part of the ingredient
 * edit view. On initialization, and again after every entity refresh, it reads which parameters
 * the parent's ingredient template marks as input by the user. It then builds a filter on those
 * parameter ids and a folder navigation over the matching list parameters, and finally builds a
 * grid context whose rows come from the entity's ParameterValues. A folder change replaces the
 * grid's fixed filter with the parameter filter combined with a folder filter. Cell edits write
 * the visual value to the row, flag pending changes on the parent and run a shared function; cell
 * decorators mark required inputs and min/max conflicts.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Relies on the parent view model being an IngredientEditViewModel, which supplies the
    /// ingredient template, the user template keys and the pending-change flag used throughout.
    /// </summary>
    public class IngredientParametersViewModel : EditViewModelPartBase<Ingredient>
    {
        #region Private Fields
        #endregion
        #region Constructors and Destructors
        #endregion
        #region Public Properties
        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                return BestmixToken.Navigation_Parameters;
            }
        }

        /// <summary>
        /// Replaced with a new context on every Initialize call; ParameterFolderChanged later
        /// overwrites its FixedFilter to narrow rows by folder.
        /// </summary>
        public NorrorelGridContext<ParameterValue> ParameterValuesContext
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ParameterValuesContext));
            }
        }

        public FolderNavigationViewModel<ListParameter> ParameterFolderNavigation
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ParameterFolderNavigation));
            }
        }

        /// <summary>
        /// Holds the parameter-id restriction taken from the template; it is the base that every
        /// folder filter is AND-combined with.
        /// </summary>
        public NorrorelFilter<ParameterValue> ParameterValuesFilter
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ParameterValuesFilter));
            }
        }
        
        /// <summary>
        /// Fetched once in OnInitialized under a key the parent derives per template, while the
        /// grid's own settings are fetched again on each Initialize.
        /// </summary>
        public IControlUserSetting GridLayoutSetting
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(GridLayoutSetting));
            }
        }

        public IngredientEditViewModel ParentEditViewModel
        {
            get
            {
                return ParentViewModel as IngredientEditViewModel;
            }
        }

        /// <summary>
        /// Created anew in OnInitialized from the client context and handed to the required-value
        /// decorator for every value cell.
        /// </summary>
        private WorkingDataSet Wds
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(Wds));
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// The base runs first, then Wds and the layout setting are set, so both exist before
        /// Initialize builds the grid that uses them.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            Wds = new WorkingDataSet(ClientContext);
            GridLayoutSetting = UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Edit_ParametersGridLayout));
            await Initialize();
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Rebuilds the filter, the folder navigation and the grid so they match the reloaded
        /// entity and template.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            await Initialize();
        }
        #endregion
        #region Private methods
        private async Task Initialize()
        {
            // Only selections flagged InputByUser count, so parameters the template does not mark
            // as user input never appear in this grid.
            var parameterIds = ParentEditViewModel.IngredientTemplate.ParameterSelections.Where(x => x.InputByUser).Select(x => x.ParameterId).ToList();
            // Loads the full list of parameters, then narrows it in memory to the selected ids on
            // the next line.
            var parameters = (await ApiClient.GetListObjects<ListParameter>(null, false)).AsQueryable();
            var listParameters = parameters.Where(x => parameterIds.Contains(x.Id)).ToList();
            // This filter is also the grid's fixed filter until a folder is chosen.
            ParameterValuesFilter = new NorrorelFilter<ParameterValue>(x => x.ParameterId, parameterIds, true);
            // folderIdsToFilterOn limits the navigation to folders that hold at least one of the
            // selected parameters.
            ParameterFolderNavigation = new FolderNavigationViewModel<ListParameter>(listParameters, ParameterFolderChanged, folderIdsToFilterOn: listParameters.Select(x => x.FolderId));
            CreateParametersContext();
        }

        /// <summary>
        /// Callback from the folder navigation; it rebuilds the grid's fixed filter on each
        /// selection.
        /// </summary>
        private void ParameterFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
        {
            NorrorelFilter<ParameterValue> folderFilter;
            // A null folder or a HierarchicalId of -1 means no single folder: rows are then kept
            // if their parameter's folder is in allFolderIds. For example, choosing folder 7 keeps
            // only rows whose Parameter.FolderId is 7.
            if (folder != null && folder.HierarchicalId != -1)
            {
                folderFilter = new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, folder.Id);
            }
            else
            {
                folderFilter = new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, allFolderIds);
            }
            // The AND keeps the parameter-id restriction, so switching folders can only narrow the
            // rows, never add parameters the template excludes.
            ParameterValuesContext.FixedFilter = new NorrorelFilter<ParameterValue>(NorrorelBooleanOperator.And, ParameterValuesFilter, folderFilter);
        }


        private void CreateParametersContext()
        {
            var context = new NorrorelGridContext<ParameterValue>();
            context.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter);
            // Both list-value settings are shared by all four variable-type columns below.
            var listValueSelectionGridLayout = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
            var listValueSelectionLookup = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

            // Value column: each edit is routed with ParameterType.Value, the cell is read-only
            // while the row IsBlocked, and ParameterValueDecorator supplies its marks.
            context.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType
                , x=>x.ListValues, x=>x.NumberOfDecimals, 2000, true, arg => OnParameterValueEdited(arg, ParameterType.Value)
                ,settingForListValuesGrid: listValueSelectionGridLayout
                , settingForListValuesLookup: listValueSelectionLookup)
                .WithIsSortable(false)
                .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false))
                .WithDynamicIsReadonly<ParameterValue>(x=>x.IsBlocked)
                .WithDecorator<ParameterValue>(ParameterValueDecorator);
                

            // Target column, read-only for table parameters.
            context.AddFieldVariableType("paramtargetvalue", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType
                , x=>x.ListValues, x=>x.NumberOfDecimals, 2000,true, arg => OnParameterValueEdited(arg, ParameterType.TargetValue)
                , settingForListValuesGrid: listValueSelectionGridLayout
                , settingForListValuesLookup: listValueSelectionLookup)
                .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsTableParameter);


            // Minimum column, read-only unless the parameter is numeric or price; its decorator is
            // told which column it is decorating so it picks the matching message.
            context.AddFieldVariableType("paramminvalue", BestmixToken.Field_Minimum, x => x.MinimumVisualValue, x => x.DataType
                , x=>x.ListValues, x=>x.NumberOfDecimals, 2000,true, arg => OnParameterValueEdited(arg, ParameterType.MinimumValue)
                , settingForListValuesGrid: listValueSelectionGridLayout
                , settingForListValuesLookup: listValueSelectionLookup
                )
                .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)
                .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, "MinimumVisualValue")
                    , x=>x.MinimumVisualValue, x=>x.MaximumVisualValue, x => x.VisualValue);


            // Maximum column, mirroring the minimum column but passing its own field name to the
            // decorator.
            context.AddFieldVariableType("parammaxvalue", BestmixToken.Field_Maximum, x => x.MaximumVisualValue, x => x.DataType
                , x=>x.ListValues, x=>x.NumberOfDecimals, 2000,true, arg => OnParameterValueEdited(arg, ParameterType.MaximumValue)
                , settingForListValuesGrid: listValueSelectionGridLayout
                , settingForListValuesLookup: listValueSelectionLookup
                )
                .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)
                .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, "MaximumVisualValue")
                    , x => x.MinimumVisualValue, x => x.MaximumVisualValue, x => x.VisualValue);


            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, 0);
            context.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
           
            // Grid settings are keyed per template through the parent's template key.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ParentEditViewModel?.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Edit_ParametersGrid));
            context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback, EEmptyStatesViewSize.Large));
            context.EnableCustomRowColoring = true;

            // The lambda reads Entity.ParameterValues on each evaluation, so rows follow the
            // current entity instead of a copy taken here.
            context.DynamicItems = () => Entity.ParameterValues;
            context.FixedFilter = ParameterValuesFilter;
            ParameterValuesContext = context;
        }

        /// <summary>
        /// A required-value decoration takes precedence; the range check runs only when there is
        /// none and the type is numeric or price.
        /// </summary>
        private NorrorelGridCellDecoration? ParameterValueDecorator(RowCellValue<ParameterValue> arg)
        {
            var decoration = CommonGridCellDecorators.InputResultParameterValueRequired(arg, ParentEditViewModel.IngredientTemplate, Wds);
            var parameterValue = arg.CurrentRow;

            if (decoration == null &&
                (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric
                 || parameterValue.DataType.ValueDataType == NorrorelDataType.Price))
            {
                double? minValue = null;
                double? maxValue = null;
                double? value = null;
                // Each bound is parsed from its ToString text, so the stored objects must print as
                // text that double.Parse accepts; a null bound stays null and goes to the
                // restrictions decorator as missing.
                if (parameterValue.MinimumVisualValue != null)
                {
                    minValue = double.Parse(parameterValue.MinimumVisualValue.ToString());
                }

                if (parameterValue.MaximumVisualValue != null)
                {
                    maxValue = double.Parse(parameterValue.MaximumVisualValue.ToString());
                }

                if (parameterValue.VisualValue != null)
                {
                    value = double.Parse(parameterValue.VisualValue.ToString());
                }
                decoration = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg("VisualValue",
                    minValue, maxValue, null, null, value, parameterValue));
            }

            return decoration;
        }

        /// <summary>
        /// Handles an edit for any of the four columns; typeOfParameter says which row field
        /// receives the value.
        /// </summary>
        private Task OnParameterValueEdited(RowCellValue arg, ParameterType typeOfParameter)
        {
            ParameterValue currentRow = (ParameterValue)arg.CurrentRow;
            object? value = arg.CellValue;
            var datatype = currentRow.DataType;

            switch (typeOfParameter)
            {
                case ParameterType.Value:
                    currentRow.VisualValue = value;
                    // Only value edits notify the parent through ParameterValueEdited; every case
                    // below also sets HasPendingParameterChanges.
                    ParentEditViewModel?.ParameterValueEdited();
                    ParentEditViewModel.HasPendingParameterChanges = true;
                    break;
                case ParameterType.TargetValue:
                    currentRow.TargetVisualValue = value;
                    ParentEditViewModel.HasPendingParameterChanges = true;
                    break;
                case ParameterType.MinimumValue:
                    currentRow.MinimumVisualValue = value;
                    ParentEditViewModel.HasPendingParameterChanges = true;
                    break;
                case ParameterType.MaximumValue:
                    currentRow.MaximumVisualValue = value;
                    ParentEditViewModel.HasPendingParameterChanges = true;
                    break;
                default:
                    break;
            }

            // The new value is sent as JSON together with the data type name and column kind, and
            // expressions are recalculated; this runs even for the default case, which changes no
            // row field.
            var arguments = new ParameterSetValueArg(currentRow.ParameterId, value.ToJson(), datatype.Name, typeOfParameter, shouldCalculateExpressions: true);
            // The returned task is the shared function's execution, so the edit completes only
            // when it does.
            return ExecuteSharedFunction(SharedFunction.SetParameterValueFromVisualValue, Entity, arguments);
        }

        /// <summary>
        /// Flags a minimum that exceeds the maximum in both range columns, each with its own
        /// message; non-numeric types always return null.
        /// </summary>
        private NorrorelGridCellDecoration? ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
        {
            var rowParameterValue = (ParameterValue)rowCell.CurrentRow;
            if (rowParameterValue.DataType.ValueDataType == NorrorelDataType.Numeric
                || rowParameterValue.DataType.ValueDataType == NorrorelDataType.Price)
            {
                double? minValue = null;
                double? maxValue = null;
                if (rowParameterValue.MinimumVisualValue != null)
                {
                    minValue = double.Parse(rowParameterValue.MinimumVisualValue.ToString());
                }
                if (rowParameterValue.MaximumVisualValue != null)
                {
                    maxValue = double.Parse(rowParameterValue.MaximumVisualValue.ToString());
                }
                // Lifted comparisons with a null bound are false, so a missing bound never flags.
                // The 0.000001 tolerance ignores tiny differences: min 10.0000005 with max 10
                // gives 9.9999995, which is not greater than 10, while min 10.5 with max 10 is
                // flagged.
                if (minValue - 0.000001 > maxValue)
                {
                    var decoration = new NorrorelGridCellDecoration();
                    // The field name chooses the message, so each column explains the conflict
                    // from its own side.
                    if(fieldName == "MinimumVisualValue")
                        decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                    if (fieldName == "MaximumVisualValue")
                        decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                    return decoration;
                }
            }
            return null;
        }
        #endregion
    }
}
