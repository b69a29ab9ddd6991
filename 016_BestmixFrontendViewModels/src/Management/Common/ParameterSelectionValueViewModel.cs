/*
 * Builds the view model behind a grid of a parent entity's parameter selections, with an
 * add-parameter flyout button and a context menu for removing parameters and for bulk-setting
 * checkbox columns. Build runs the private constructor, which takes Entity from the parent, and
 * then creates the button and the grid context; the origin decides which columns exist and how the
 * add button filters and flags new parameters. Value cell edits update the row and are sent to the
 * parent as a shared function call. Checkbox handlers keep related flags on a row consistent, both
 * for single clicks and for column-wide select or deselect. Adding and removing parameters go
 * through API functions on the parent's entity, and a drag and drop renumbers Sequence.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain;
using System.Linq;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System;
using System.Collections;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using System.Linq.Expressions;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Frontend.ViewModels.Management.Common
{
    /// <summary>
    /// The parent supplies the entity, user settings, dialogs, access rights and function
    /// execution; this view model holds only the grid, the button and the origin.
    /// </summary>
    public sealed class ParameterSelectionValueViewModel<TParentViewModel> : ViewModelBase, IDisposable
        where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
    {
        /// <summary>
        /// Assigned in the constructor from the parent's entity; the grid reads its
        /// ParameterSelections through DynamicItems each time it needs rows.
        /// </summary>
        private IHasParameterSelectionValues _entity;
        /// <summary>
        /// Holds the single add-parameter button; it is disposed in Dispose.
        /// </summary>
        private NorrorelMenuItemCollection _buttons;
        private NorrorelGridContext<ParameterSelectionValue> _parameterSelectionValuesContext;
        private readonly TParentViewModel _parentViewModel;
        /// <summary>
        /// Key for the grid's own layout setting, separate from the two shared settings the value
        /// columns use.
        /// </summary>
        private readonly NorrorelUserSettingKey _userSettingKey;
        /// <summary>
        /// Kept so SetSelectColumns can skip columns that CreateParameterSelectionGridContext did
        /// not add for this origin.
        /// </summary>
        private readonly ViewModelOrigin _origin;

        /// <summary>
        /// Chooses the grid's column set, the add button's parameter filter and whether added
        /// parameters are flagged as input by user.
        /// </summary>
        public enum ViewModelOrigin
        {
            FormulaTemplate,
            ProjectTemplate,
            IngredientTemplate,
            ProductMasterTemplate,
            ProductionOrderTemplate,
            ProjectMBTemplate,
            PackagingMaterialTemplate
        }

        /// <summary>
        /// The equality check stops PropertyChanged from firing when the same entity is assigned
        /// again; Buttons and the grid context setter follow the same pattern.
        /// </summary>
        public IHasParameterSelectionValues Entity
        {
            get { return _entity; }
            set
            {
                if (Equals(_entity, value))
                {
                    return;
                }

                _entity = value;
                OnPropertyChanged();
            }
        }

        public NorrorelMenuItemCollection Buttons
        {
            get { return _buttons; }
            set
            {
                if (Equals(_buttons, value))
                {
                    return;
                }

                _buttons = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only CreateParameterSelectionGridContext assigns this, once, during Build.
        /// </summary>
        public NorrorelGridContext<ParameterSelectionValue> ParameterSelectionValuesContext
        {
            get { return _parameterSelectionValuesContext; }
            private set
            {
                if (Equals(_parameterSelectionValuesContext, value))
                {
                    return;
                }

                _parameterSelectionValuesContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor is private, so this is the way to get an instance. The order matters:
        /// the constructor sets Entity first, and the grid's item source and the add handler both
        /// rely on the parent being stored before they run.
        /// </summary>
        public static ParameterSelectionValueViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey, ViewModelOrigin origin)
        {
            var result = new ParameterSelectionValueViewModel<TParentViewModel>(viewModel, userSettingKey, origin);
            result.CreateButtons(origin);
            result.CreateParameterSelectionGridContext(origin);

            return result;
        }

        private ParameterSelectionValueViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey, ViewModelOrigin origin)
        {
            _parentViewModel = viewModel;
            _userSettingKey = userSettingKey;
            _origin = origin;
            // Entity has to be set before the grid context is built, because DynamicItems reads
            // Entity.ParameterSelections.
            Entity = _parentViewModel.Entity.Cast<IHasParameterSelectionValues>();
        }

        private void CreateButtons(ViewModelOrigin origin)
        {
            Buttons = new NorrorelMenuItemCollection
            {
                CreatePlusButton(origin)
            };
        }

        private NorrorelMenuFlyoutButton CreatePlusButton(ViewModelOrigin origin)
        {
            // True only for packaging material templates, which get no InputByUser column, so the
            // add request is what sets that flag for them.
            bool alwaysInputByUser = origin == ViewModelOrigin.PackagingMaterialTemplate;

            NorrorelTranslateToken token = BestmixToken.UiLabel_AddParameter;
            // The flyout lets the user pick several ListParameter entities, and selecting them
            // raises EntitiesSelected.
            ISelectModelsFromSearchableFlyoutViewModel button = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
            // Ingredient templates get a filter that also excludes table parameters; every other
            // origin uses the filter that only excludes report parameters.
            button.Filter = origin == ViewModelOrigin.IngredientTemplate ? ParameterFilterHelper.ParameterFilterNoTableNoReport() : ParameterFilterHelper.ParameterFilterNoReport();
            button.EntitiesSelected += async (sender, args) =>
            {
                // Sends the ids of all chosen parameters as one int list, together with the
                // input-by-user flag, against the parent's entity.
                await ExecuteFunction(ApiFunction.AddParametersToParameterSelectionValueCollection, _parentViewModel.Entity,
                    new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithBool(alwaysInputByUser));
            };
            return NorrorelPlusButtonBuilder.Create(token, button);
        }

        private void CreateParameterSelectionGridContext(ViewModelOrigin origin)
        {
            // Six descriptive columns come first, each read from the linked Parameter and none
            // sortable; the extended description starts hidden.
            NorrorelGridContext<ParameterSelectionValue> context = new NorrorelGridContext<ParameterSelectionValue>();

            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder.DisplayValue).WithIsSortable(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code).WithIsSortable(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText).WithIsSortable(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsSortable(false).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType.TranslateToken.TokenTranslatedValue).WithIsSortable(false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription).WithIsSortable(false);

            // These two settings are shared by all four variable-type value columns, so those
            // editors use the same grid and lookup layout.
            var parameterInputGridSetting = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
            var parameterInputLayoutSetting = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

            // Project MB templates get only the ShowInOverview checkbox beyond the descriptive
            // columns, with no value, target, minimum or maximum columns.
            if (origin == ViewModelOrigin.ProjectMBTemplate)
            {
                // Table parameters cannot change ShowInOverview; the read-only state is checked
                // per row.
                context.AddFieldCheckBox(BestmixToken.Field_ShowInOverview, x => x.ShowInOverview).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsTableParameter);
            }
            else
            {
                // The cell editor is chosen per row from DataType, ListValues and
                // NumberOfDecimals. Edits go to OnParameterValueEdited tagged as Value, and only
                // this column gets the command that opens the table edit dialog.
                context.AddFieldVariableType(
                        "ParameterValue",
                        NorrorelTranslateToken.Field_Value,
                        x => x.VisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        arg => OnParameterValueEdited(arg, ParameterType.Value),
                        null,
                        null,
                        parameterInputGridSetting,
                        parameterInputLayoutSetting)
                    .WithIsSortable(false)
                    .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false));

                // Target is read-only for table parameters and is otherwise edited like Value,
                // tagged as Target.
                context.AddFieldVariableType(
                        "ParameterTargetValue",
                        BestmixToken.Field_Target,
                        x => x.TargetVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        arg => OnParameterValueEdited(arg, ParameterType.Target),
                        null,
                        null,
                        parameterInputGridSetting,
                        parameterInputLayoutSetting)
                    .WithDynamicIsReadonly<ParameterSelectionValue>(datatype => datatype.IsTableParameter)
                    .WithIsSortable(false);

                // Minimum and maximum can only be edited for rows whose
                // IsNotNumericOrPriceParameter is false.
                context.AddFieldVariableType(
                        "ParameterMinimumValue",
                        BestmixToken.Field_Minimum,
                        x => x.MinimumVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        arg => OnParameterValueEdited(arg, ParameterType.Minimum),
                        null,
                        null,
                        parameterInputGridSetting,
                        parameterInputLayoutSetting)
                    .WithDynamicIsReadonly<ParameterSelectionValue>(datatype => datatype.IsNotNumericOrPriceParameter)
                    .WithIsSortable(false);

                context.AddFieldVariableType(
                        "ParameterMaximumValue",
                        BestmixToken.Field_Maximum,
                        x => x.MaximumVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        arg => OnParameterValueEdited(arg, ParameterType.Maximum),
                        null,
                        null,
                        parameterInputGridSetting,
                        parameterInputLayoutSetting)
                    .WithDynamicIsReadonly<ParameterSelectionValue>(datatype => datatype.IsNotNumericOrPriceParameter)
                    .WithIsSortable(false);

                // The read-only state depends on IsShowOnNewScreenReadOnly, which the change
                // handlers below re-notify so the cell re-evaluates after a related flag changes.
                context.AddFieldCheckBox(BestmixToken.Field_ShowOnCreateNewForm, x => x.ShowOnNewIntermediateScreen)
                    .WithIsSortable(false)
                    .WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsShowOnNewScreenReadOnly);

                // Packaging material templates have no InputByUser column; their flag is set when
                // parameters are added instead.
                if (origin != ViewModelOrigin.PackagingMaterialTemplate)
                {
                    // The handler is async only to fit the callback signature; the awaited
                    // Task.CompletedTask returns at once and InputByUserChanged runs
                    // synchronously.
                    context.AddFieldCheckBox(BestmixToken.Field_InputByUser, x => x.InputByUser, true, async (RowCellValue o) =>
                    {
                        await Task.CompletedTask;
                        InputByUserChanged(o);
                    }).WithIsSortable(false);
                }

                // Required is read-only on rows where IsRequiredReadOnly is true, and a change
                // runs RequiredChanged so ShowOnNewIntermediateScreen follows.
                context.AddFieldCheckBox(BestmixToken.Field_Required, x => x.Required, true, async (RowCellValue o) =>
                {
                    await Task.CompletedTask;
                    RequiredChanged(o);
                })
                .WithIsSortable(false)
                .WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsRequiredReadOnly);

                // Project templates get a ShowInOverview column here as well, read-only for table
                // parameters.
                if (origin == ViewModelOrigin.ProjectTemplate)
                {
                    context.AddFieldCheckBox(BestmixToken.Field_ShowInOverview, x => x.ShowInOverview).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsTableParameter);
                }

                // ShowInResult is left out for ingredient and packaging material templates.
                if (origin != ViewModelOrigin.IngredientTemplate && origin != ViewModelOrigin.PackagingMaterialTemplate)
                {
                    context.AddFieldCheckBox(BestmixToken.Field_ShowInResult, x => x.ShowInResult, true, async (RowCellValue o) =>
                    {
                        await Task.CompletedTask;
                        ShowInResultChanged(o);
                    }).WithIsSortable(false);
                }

                context.AddFieldCheckBox(BestmixToken.Field_ShowInReport, x => x.ShowInReport).WithIsSortable(false);

                // The four detail columns exist only for project templates and are read-only for
                // table parameters. The input and result report detail flags exclude each other
                // through their handlers.
                if (origin == ViewModelOrigin.ProjectTemplate)
                {
                    context.AddFieldCheckBox(BestmixToken.Field_ShowInDetail, x => x.ShowInDetail).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x=> x.IsTableParameter);
                    context.AddFieldCheckBox(BestmixToken.Field_ShowInReportDetail, x => x.ShowInReportDetail).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsTableParameter);
                    context.AddFieldCheckBox(BestmixToken.Field_ShowInReportInputDetail, x => x.ShowInReportInputDetail, true, async (RowCellValue o) =>
                    {
                        await Task.CompletedTask;
                        ShowInReportInputDetailChanged(o);
                    }).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsTableParameter);

                    context.AddFieldCheckBox(BestmixToken.Field_ShowInReportResultDetail, x => x.ShowInReportResultDetail, true, async (RowCellValue o) =>
                    {
                        await Task.CompletedTask;
                        ShowInReportResultDetailChanged(o);
                    }).WithIsSortable(false).WithDynamicIsReadonly<ParameterSelectionValue>(x => x.IsTableParameter);
                }

                // The label column needs both a product master template and the ManageDeclaration
                // feature.
                if (origin == ViewModelOrigin.ProductMasterTemplate && Permissions.HasFeature(BestmixFeature.ManageDeclaration))
                {
                    context.AddFieldCheckBox(BestmixDomainType.Label.TranslateToken, x => x.IsLabelParameter).WithIsSortable(false);
                }
            }

            // Evaluated lazily, so the grid always shows the current contents of
            // Entity.ParameterSelections.
            context.DynamicItems = () => Entity.ParameterSelections;
            context.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);
            // The remove entry is bound to the Delete key and depends on the parent's
            // HasAccessUpdate.
            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete, 
                    _parentViewModel.CommandBuilder.CreateAsync(async o =>
                    {
                        await RemoveParameterSelections();
                    }, null, Key.Delete), 
                    () => _parentViewModel.HasAccessUpdate)
            };
            // Select and deselect column are enabled only while a checkbox column is selected, see
            // CanSetSelectColumn; both also depend on the parent's update access.
            context.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn), () => _parentViewModel.HasAccessUpdate));
            context.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn), () => _parentViewModel.HasAccessUpdate));

            // The grid moves dropped rows itself; ParameterSelectionsDropping decides whether a
            // drop is accepted, and ParametersDragDropped then renumbers the sequence.
            context.DragDropMode = NorrorelGridDragDropMode.Source | NorrorelGridDragDropMode.Target | NorrorelGridDragDropMode.TargetFromOutsideGrid;
            context.DragDropRelocationHandledByGridControl = true;
            context.ItemsDropping = ParameterSelectionsDropping;
            context.ItemsAfterDropped = ParametersDragDropped;

            context.ShowAutoFilterRow = true;
            context.HideEntitiesBlockedBySecurity = false;

            ParameterSelectionValuesContext = context;
        }

        public void SetSelectRows(bool select)
        {
        }

        public bool CanSetSelectRows()
        {
            return false;
        }

        /// <summary>
        /// Sets one boolean on every visible row for the selected checkbox column, matched by the
        /// column's header token name. It skips rows whose flag is read-only and runs the same
        /// dependency handlers a single click would. Example: Required with select true on three
        /// visible rows, one of them IsRequiredReadOnly, sets Required and
        /// ShowOnNewIntermediateScreen on the other two.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            // Does nothing without a selected column, even when called without going through
            // CanSetSelectColumn.
            if (ParameterSelectionValuesContext.SelectedColumn == null)
            {
                return;
            }

            // Only rows the grid reports as visible are changed, so rows hidden by the auto-filter
            // row keep their values.
            var possibleAffectedVisibleParameterSelectionValues = ParameterSelectionValuesContext?.VisibleItems().OfType<ParameterSelectionValue>();
            if (possibleAffectedVisibleParameterSelectionValues.IsNullOrEmpty())
            {
                return;
            }

            // Headers not listed here, such as the label column, fall through without changes.
            switch (ParameterSelectionValuesContext.SelectedColumn.HeaderTokenName)
            {
                case nameof(BestmixToken.Field_ShowOnCreateNewForm):
                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsShowOnNewScreenReadOnly == false).ForEach(x => x.ShowOnNewIntermediateScreen = select);
                    break;
                case nameof(BestmixToken.Field_InputByUser):
                    // InputByUser has no per-row read-only state, so every visible row is changed.
                    possibleAffectedVisibleParameterSelectionValues.ForEach(x =>
                    {
                        x.InputByUser = select;
                        InputByUserChanged(x, select);
                    });
                    break;
                case nameof(BestmixToken.Field_Required):
                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsRequiredReadOnly == false).ForEach(x => 
                    {
                        x.Required = select;
                        RequiredChanged(x, select);
                    });
                    break;
                case nameof(BestmixToken.Field_ShowInOverview):
                    // The origin checks repeat the column conditions from
                    // CreateParameterSelectionGridContext, so a header shared across origins is
                    // only applied where that column exists.
                    if (_origin != ViewModelOrigin.ProjectTemplate && _origin != ViewModelOrigin.ProjectMBTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsTableParameter == false).ForEach(x => x.ShowInOverview = select);
                    break;
                case nameof(BestmixToken.Field_ShowInResult):
                    if (_origin == ViewModelOrigin.IngredientTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.ForEach(x =>
                    {
                        x.ShowInResult = select;
                        ShowInResultChanged(x, select);
                    });

                    break;
                case nameof(BestmixToken.Field_ShowInReport):
                    possibleAffectedVisibleParameterSelectionValues.ForEach(x => x.ShowInReport = select);
                    break;
                case nameof(BestmixToken.Field_ShowInDetail):
                    if (_origin != ViewModelOrigin.ProjectTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsTableParameter == false).ForEach(x => x.ShowInDetail = select);
                    break;
                case nameof(BestmixToken.Field_ShowInReportDetail):
                    if (_origin != ViewModelOrigin.ProjectTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsTableParameter == false).ForEach(x => x.ShowInReportDetail = select);
                    break;
                case nameof(BestmixToken.Field_ShowInReportInputDetail):
                    if (_origin != ViewModelOrigin.ProjectTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsTableParameter == false).ForEach(x =>
                    {
                        x.ShowInReportInputDetail = select;
                        ShowInReportInputDetailChanged(x, select);
                    });
                    break;
                case nameof(BestmixToken.Field_ShowInReportResultDetail):
                    if (_origin != ViewModelOrigin.ProjectTemplate)
                    {
                        break;
                    }

                    possibleAffectedVisibleParameterSelectionValues.Where(x => x.IsTableParameter == false).ForEach(x =>
                    {
                        x.ShowInReportResultDetail = select;
                        ShowInReportResultDetailChanged(x, select);
                    });

                    break;
            }
        }

        /// <summary>
        /// Only checkbox columns qualify, because SetSelectColumns writes a boolean.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            return ParameterSelectionValuesContext?.SelectedColumn != null && ParameterSelectionValuesContext.SelectedColumn.FieldType == NorrorelGridFieldType.Checkbox;
        }

        /// <summary>
        /// A drop is accepted only when it started in this grid, so it reorders rows but never
        /// brings in outside items.
        /// </summary>
        private Task<bool> ParameterSelectionsDropping(IList<object> items, ParameterSelectionValue row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            return Task.FromResult(isSelfOriginated);
        }

        /// <summary>
        /// Writes the edited cell value to the matching visual property on the row and then sends
        /// it to the parent. The payload holds the parameter id, the value serialized by ToJson,
        /// the row's data type name and which part was edited. Example: typing 5 into the Minimum
        /// cell sets MinimumVisualValue to 5 and sends the serialized 5 tagged as Minimum. An
        /// unlisted ParameterType leaves the row unchanged but is still sent.
        /// </summary>
        private Task OnParameterValueEdited(RowCellValue rowcell, ParameterType typeOfParameter)
        {
            ParameterSelectionValue parameterSelection = (ParameterSelectionValue)rowcell.CurrentRow;
            NorrorelDataType parameterType = parameterSelection.DataType;
            var value = rowcell.CellValue;

            switch (typeOfParameter)
            {
                case ParameterType.Value:
                    parameterSelection.VisualValue = value;
                    break;
                case ParameterType.Target:
                    parameterSelection.TargetVisualValue = value;
                    break;
                case ParameterType.Minimum:
                    parameterSelection.MinimumVisualValue = value;
                    break;
                case ParameterType.Maximum:
                    parameterSelection.MaximumVisualValue = value;
                    break;
                default:
                    break;
            }

            var setValue = new ParameterSetValueArg(parameterSelection.ParameterId, value.ToJson(), parameterType.Name, typeOfParameter, true);
            // The returned task is the parent's shared function call, so the grid awaits the
            // server update for this edit.
            return _parentViewModel.ExecuteSharedFunction<IDomainObject>(SharedFunction.SetParameterSelectionValue, _parentViewModel.Entity, setValue);
        }

        /// <summary>
        /// Runs after the grid has already moved the rows. It renumbers Sequence from 0 in the
        /// collection's current order, so three rows get 0, 1 and 2, whatever was dropped where.
        /// </summary>
        private Task ParametersDragDropped(IList<object> objects, ParameterSelectionValue parameterSelectionValueRow, DragDropTargetMode mode, INorrorelGridContext source)
        {
            var sequence = 0;
            Entity.ParameterSelections.ForEach(pm => pm.Sequence = sequence++);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Removes the selected parameters from the entity after the user confirms in a yes/no box.
        /// With no selection it returns without a dialog, and any answer other than yes changes
        /// nothing.
        /// </summary>
        private async Task RemoveParameterSelections()
        {
            var selectedParameters = ParameterSelectionValuesContext?.SelectedItems;
            if (selectedParameters.IsNullOrEmpty())
            {
                return;
            }

            var okRemove = _parentViewModel.DialogProvider.ShowMessageBox(
                _parentViewModel,
                BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

            if(okRemove == true)
            {
                // The API function identifies selections by ParameterId, not by row.
                var selectedIds = selectedParameters.Select(x => x.ParameterId).ToList();
                await _parentViewModel.ExecuteFunction(ApiFunction.RemoveParametersFromParameterSelection, _parentViewModel.Entity,
                    new FunctionArgument().WithIntList(selectedIds));

                // Clears the grid's selected item once the removal call has finished.
                ParameterSelectionValuesContext.ResetSelectedItem();
            }

           
        }

        /// <summary>
        /// Checkbox callback wrapper: CellValue must be a bool and CurrentRow a
        /// ParameterSelectionValue; the column-wide path calls the overload below directly. The
        /// other RowCellValue wrappers work the same way.
        /// </summary>
        private void InputByUserChanged(RowCellValue arg)
        {
            var newValue = (bool)arg.CellValue;
            var currentParameter = (ParameterSelectionValue)arg.CurrentRow;
            InputByUserChanged(currentParameter, newValue);
        }

        /// <summary>
        /// Setting InputByUser clears ShowInResult; clearing it clears Required and
        /// ShowOnNewIntermediateScreen. Both read-only states are then re-notified because they
        /// depend on these flags.
        /// </summary>
        private void InputByUserChanged(ParameterSelectionValue currentParameter, bool selected)
        {
            if (selected == true)
            {
                //Als je een InputByUser hebt, dan wil je deze niet op het resultaat kunnen zien
                currentParameter.ShowInResult = false;
            }
            else
            {
                //Gooi die boel maar op false
                currentParameter.Required = false;
                currentParameter.ShowOnNewIntermediateScreen = false;
            }

            //Laat de checkbox Op het scherm Nieuwe aanmaken zien. Is van te voren uitgegrijsd
            currentParameter.NotifyOfPropertyChange(nameof(ParameterSelectionValue.IsRequiredReadOnly));
            currentParameter.NotifyOfPropertyChange(nameof(ParameterSelectionValue.IsShowOnNewScreenReadOnly));
        }

        private void ShowInResultChanged(RowCellValue arg)
        {
            var newValue = (bool)arg.CellValue;
            var currentParameter = (ParameterSelectionValue)arg.CurrentRow;
            ShowInResultChanged(currentParameter, newValue);
        }

        /// <summary>
        /// Selecting ShowInResult clears InputByUser, Required and ShowOnNewIntermediateScreen.
        /// Together with InputByUserChanged, this stops both flags from being left on by changes
        /// made through this grid. Deselecting changes nothing but the notification.
        /// </summary>
        private void ShowInResultChanged(ParameterSelectionValue currentParameter, bool selected)
        {
            if (selected == true)
            {
                //Alles UIT!
                currentParameter.InputByUser = false;
                currentParameter.Required = false;
                currentParameter.ShowOnNewIntermediateScreen = false;
            }

            //Laat de checkbox Op het scherm Nieuwe aanmaken zien. Is van te voren uitgegrijsd
            currentParameter.NotifyOfPropertyChange(nameof(ParameterSelectionValue.IsShowOnNewScreenReadOnly));
        }

        private void RequiredChanged(RowCellValue arg)
        {
            var newValue = (bool)arg.CellValue;
            var currentParameter = (ParameterSelectionValue)arg.CurrentRow;
            RequiredChanged(currentParameter, newValue);
        }

        /// <summary>
        /// Required true forces ShowOnNewIntermediateScreen on; setting Required false leaves that
        /// flag as it is.
        /// </summary>
        private void RequiredChanged(ParameterSelectionValue currentParameter, bool selected)
        {
            if (selected == true)
            {
                currentParameter.ShowOnNewIntermediateScreen = true;
            }
            //Laat de checkbox Op het scherm Nieuwe aanmaken zien. Is van te voren uitgegrijsd
            currentParameter.NotifyOfPropertyChange(nameof(ParameterSelectionValue.IsShowOnNewScreenReadOnly));
        }

        private void ShowInReportInputDetailChanged(RowCellValue arg)
        {
            var newValue = (bool)arg.CellValue;
            var currentParameter = (ParameterSelectionValue)arg.CurrentRow;
            ShowInReportInputDetailChanged(currentParameter, newValue);
        }

        /// <summary>
        /// Turning input detail on turns result detail off; turning it off leaves result detail
        /// unchanged.
        /// </summary>
        private void ShowInReportInputDetailChanged(ParameterSelectionValue currentParameter, bool selected)
        {
            if (selected == true)
            {
                currentParameter.ShowInReportResultDetail = false;
            }
        }

        private void ShowInReportResultDetailChanged(RowCellValue arg)
        {
            var newValue = (bool)arg.CellValue;
            var currentParameter = (ParameterSelectionValue)arg.CurrentRow;
            ShowInReportResultDetailChanged(currentParameter, newValue);
        }

        /// <summary>
        /// Mirror of ShowInReportInputDetailChanged, so at most one of the two report detail flags
        /// stays on after a change made through the grid.
        /// </summary>
        private void ShowInReportResultDetailChanged(ParameterSelectionValue currentParameter, bool selected)
        {
            if (selected == true)
            {
                currentParameter.ShowInReportInputDetail = false;
            }
        }

        /// <summary>
        /// Disposes only the button collection; the grid context and the parent are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            Buttons?.Dispose();
        }
    }
}
