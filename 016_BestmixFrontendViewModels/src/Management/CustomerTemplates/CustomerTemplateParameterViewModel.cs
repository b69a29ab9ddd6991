/*
 * Shows and edits the parameter rows of a customer template in a grid with drag-and-drop ordering.
 * Initialize stores the template in Entity and then builds an add-parameter button and the grid
 * context; the buttons, grid handlers and row source all read Entity when they run. Value edits,
 * the livestock columns, adding and removing are sent through ExecuteFunction with an ApiFunction
 * and Entity. The InputByUser, Required and ShowOnCreateNewForm checkboxes instead change
 * dependent flags on the row itself. When the Feed feature is present, livestock columns are added
 * whose min/max cells are checked by a decorator that colours invalid rows red.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management.CustomerTemplates
{
    public sealed class CustomerTemplateParameterViewModel : EditViewModelPartBase<CustomerTemplate>
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

        /// <summary>
        /// Holds the menu items for the view; the setter raises a change notification only when a
        /// different collection is assigned.
        /// </summary>
        private NorrorelMenuItemCollection _lookupButtons;
        public NorrorelMenuItemCollection LookupButtons
        {
            get => _lookupButtons;
            set
            {
                if (Equals(_lookupButtons, value))
                {
                    return;
                }
                _lookupButtons = value;
                OnPropertyChanged(nameof(LookupButtons));
            }
        }

        /// <summary>
        /// The grid context built by Initialize; SetSelectColumns, CanSetSelectColumn and
        /// RemoveParameter read its selected column and items.
        /// </summary>
        private NorrorelGridContext<CustomerTemplateParameterValue> _parameterValuesContextExtended;
        public NorrorelGridContext<CustomerTemplateParameterValue> ParameterValuesContextExtended
        {
            get => _parameterValuesContextExtended;
            set
            {
                if (Equals(_parameterValuesContextExtended, value))
                {
                    return;
                }
                _parameterValuesContextExtended = value;
                OnPropertyChanged(nameof(ParameterValuesContextExtended));
            }
        }

        /// <summary>
        /// Row property selectors handed to WithDecorator together with the decorator on both
        /// livestock min and max columns.
        /// </summary>
        private readonly System.Linq.Expressions.Expression<Func<CustomerTemplateParameterValue, object>>[] _boundFields = [
            x => x.VisualValue,
            x => x.ShowInAnimals,
            x => x.LivestockBoundary,
            x => x.LivestockMin,
            x => x.LivestockMax
        ];

        /// <summary>
        /// Entity is assigned before the button and grid are built. The closures created there read
        /// the Entity property each time they run, so they use whatever template is current then.
        /// </summary>
        public void Initialize(CustomerTemplate entity)
        {
            Entity = entity;
            CreateLookupButtons();
            ParameterValuesContextExtended = CreateParametersContextExtended();
        }

        private void CreateLookupButtons()
        {
            var buttons = new NorrorelMenuItemCollection();
            buttons.Add(CreatePlusButton());
            LookupButtons = buttons;
        }

        /// <summary>
        /// Builds a searchable flyout of ListParameter entries, filtered by
        /// ParameterFilterNoReport, and wraps it in a plus button. The Ids of the chosen entries
        /// are sent as an int list to AddCustomerTemplateParameterValues for Entity.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var buttonTitle = BestmixToken.UiLabel_AddParameter;
            var addParameterFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
            addParameterFlyout.Filter = ParameterFilterHelper.ParameterFilterNoReport();
            addParameterFlyout.EntitiesSelected += async (_, args) =>
            {
                await ExecuteFunction(ApiFunction.AddCustomerTemplateParameterValues, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };

            var plusThing = NorrorelPlusButtonBuilder.Create(buttonTitle, addParameterFlyout);
            return plusThing;
        }

        /// <summary>
        /// Accepts a drop only when it started in this same grid; drops from any other source are
        /// refused.
        /// </summary>
        private Task<bool> ItemsDropping(IList<object> items, CustomerTemplateParameterValue row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            return Task.FromResult(isSelfOriginated);
        }

        /// <summary>
        /// After a drop, renumbers Sequence from zero in the current order of
        /// Entity.ParameterValuesCustomerExtended; for example, three rows get 0, 1 and 2.
        /// </summary>
        private Task ItemsAfterDropped(IList<object> items, CustomerTemplateParameterValue row, DragDropTargetMode mode, INorrorelGridContext source)
        {
            // The lambda captures this local and post-increments it, so each row takes the current
            // number and the next row gets one more.
            var sequence = 0;
            Entity.ParameterValuesCustomerExtended.ForEach(x => x.Sequence = sequence++);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Builds the parameter grid: columns, row source, context menu, user settings and
        /// drag-drop handlers.
        /// </summary>
        private NorrorelGridContext<CustomerTemplateParameterValue> CreateParametersContextExtended()
        {
            var ctx = new NorrorelGridContext<CustomerTemplateParameterValue>();
            ctx.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter);
            // The grid-layout and lookup settings for list values are fetched once and shared by
            // the value column and both livestock columns.
            var userSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
            var lookupSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);
            // Main value column: edits go to OnParameterValueEdited, and the cell is read-only
            // while the row is blocked.
            ctx.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, OnParameterValueEdited, settingForListValuesGrid: userSetting, settingForListValuesLookup: lookupSetting)
                .WithIsSortable(false)
                .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false))
                .WithDynamicIsReadonly<CustomerTemplateParameterValue>(x => x.IsBlocked)
                ;
            // The four livestock columns exist only with the Feed feature; without it, the
            // ShowInAnimals and LivestockBoundary cases in SetSelectColumns can never match a
            // column.
            if (Permissions.HasFeature(BestmixFeature.Feed))
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowInAnimals, x => x.ShowInAnimals, true, OnLivestockShowInAnimalsEdited);
                // LivestockBoundary is read-only for non-numeric parameters, matching the filter
                // SetSelectColumns uses for that column.
                ctx.AddFieldCheckBox(BestmixToken.Field_LivestockBoundary, x => x.LivestockBoundary, true, OnLivestockBoundaryEdited)
                    .WithDynamicIsReadonly<CustomerTemplateParameterValue>(p => p.IsNotNumericParameter);

                // Min and max columns are read-only for non-livestock rows. Each passes its own
                // property name to the decorator so the error icon appears only on its own cell.
                ctx.AddFieldVariableType("paramlivestockminvalue", BestmixToken.Field_LivestockMin, x => x.LivestockMinVisual, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals,
                    2000, true, OnParameterLivestockMinEdited, settingForListValuesGrid: userSetting, settingForListValuesLookup: lookupSetting)
                    .WithDynamicIsReadonly<CustomerTemplateParameterValue>(p => p.IsNotLivestockParameter)
                    .WithDecorator(x =>
                        ParameterLivestockRestrictionsDecorator(x, nameof(CustomerTemplateParameterValue.LivestockMinVisual)),
                        _boundFields);
                ctx.AddFieldVariableType("paramlivestockmaxvalue", BestmixToken.Field_LivestockMax, x => x.LivestockMaxVisual, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals,
                        2000, true, OnParameterLivestockMaxEdited, settingForListValuesGrid: userSetting, settingForListValuesLookup: lookupSetting)
                    .WithDynamicIsReadonly<CustomerTemplateParameterValue>(p => p.IsNotLivestockParameter)
                    .WithDecorator(x =>
                            ParameterLivestockRestrictionsDecorator(x, nameof(CustomerTemplateParameterValue.LivestockMaxVisual)),
                        _boundFields);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, 0);
            ctx.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
            // No edit callback is given. The read-only state follows IsShowOnNewScreenReadOnly,
            // which InputByUserChanged and RequiredChanged notify after changing a row.
            ctx.AddFieldCheckBox(BestmixToken.Field_ShowOnCreateNewForm, x => x.ShowOnNewIntermediateScreen, true, null)
                .WithIsSortable(false)
                .WithDynamicIsReadonly<CustomerTemplateParameterValue>(p => p.IsShowOnNewScreenReadOnly);
            // The handler body is synchronous; awaiting a completed task only gives the async
            // lambda an await.
            ctx.AddFieldCheckBox(BestmixToken.Field_InputByUser, x => x.InputByUser, true, async  o =>
            {
                await Task.CompletedTask;
                InputByUserChanged(o);
            })
                .WithIsSortable(false);
            ctx.AddFieldCheckBox(BestmixToken.Field_Required, x => x.Required, true, async o =>
                {
                    await Task.CompletedTask;
                    RequiredChanged(o);
                })
                .WithIsSortable(false)
                .WithDynamicIsReadonly<CustomerTemplateParameterValue>(x => x.IsRequiredReadOnly);
            // The row source is a delegate, so the grid reads Entity's current list each time
            // instead of a copy taken here.
            ctx.DynamicItems = () => Entity.ParameterValuesCustomerExtended;

            ctx.ContextMenuItems = new NorrorelMenuItemCollection();
            ctx.EnableCustomRowColoring = true;
            // The remove entry is bound to the Delete key and acts on the grid's selected items at
            // the moment it runs.
            ctx.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async o => { await RemoveParameter(ctx.SelectedItems); }, null, Key.Delete),
                    () => HasAccessRead));
            // The select and deselect entries are both enabled through CanSetSelectColumn and
            // differ only in the flag passed to SetSelectColumns.
            ctx.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn,
                    CommandBuilder.Create(() => { SetSelectColumns(true); }, () => CanSetSelectColumn()),
                    () => HasAccessRead, 260, noHintInTooltip: false));
            ctx.ContextMenuItems.Add(
                new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn,
                    CommandBuilder.Create(() => { SetSelectColumns(false); }, () => CanSetSelectColumn()),
                    () => HasAccessRead, 270, noHintInTooltip: false));
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CustomerTemplate_Edit_ParametersGrid);
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback));
            // The grid control moves the rows itself; ItemsDropping filters drops and
            // ItemsAfterDropped renumbers Sequence afterwards.
            ctx.DragDropMode = NorrorelGridDragDropMode.WithArrowLines | NorrorelGridDragDropMode.IsSortable;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ItemsDropping = ItemsDropping;
            ctx.ItemsAfterDropped = ItemsAfterDropped;
            // Runs after every field has been added, so it also turns off sorting on the Feed
            // columns.
            ctx.GridFields.ForEach(field => field.IsSortable = false);
            ctx.HideEntitiesBlockedBySecurity = false;
            return ctx;
        }

        /// <summary>
        /// Sets or clears one checkbox column for all visible rows. It matches the selected
        /// column's header token name against token names and skips rows whose cell would be
        /// read-only. Each case then runs InputByUserChanged, or RequiredChanged for Required, with
        /// the same flag.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            if (ParameterValuesContextExtended.SelectedColumn == null)
            {
                return;
            }
            // VisibleItems limits the change to rows currently shown in the grid; an empty result
            // ends the call.
            var values = ParameterValuesContextExtended?.VisibleItems()?.OfType<CustomerTemplateParameterValue>();
            if (values.IsNullOrEmpty())
            {
                return;
            }

            // Any header not listed here, such as a label or value column, leaves the rows
            // unchanged.
            switch (ParameterValuesContextExtended.SelectedColumn.HeaderTokenName)
            {
                case nameof(BestmixToken.Field_ShowInAnimals):
                    values.ForEach(x => { x.ShowInAnimals = select; InputByUserChanged(x, select); });
                    break;
                case nameof(BestmixToken.Field_LivestockBoundary):
                    values.Where(x => !x.IsNotNumericParameter).ForEach(x => { x.LivestockBoundary = select; InputByUserChanged(x, select); });
                    break;
                case nameof(BestmixToken.Field_ShowOnCreateNewForm):
                    values.Where(x => !x.IsShowOnNewScreenReadOnly).ForEach(x => { x.ShowOnNewIntermediateScreen = select; InputByUserChanged(x, select); });
                    break;
                case nameof(BestmixToken.Field_InputByUser):
                    values.ForEach(x => { x.InputByUser = select; InputByUserChanged(x, select);});
                    break;

                case nameof(BestmixToken.Field_Required):
                    values.Where(x => !x.IsRequiredReadOnly).ForEach(x => { x.Required = select; RequiredChanged(x, select);});
                    break;
            }
        }

        /// <summary>
        /// True only when a column is selected and it is a Template field, the type the checkbox
        /// columns report here.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            return ParameterValuesContextExtended?.SelectedColumn != null && ParameterValuesContextExtended.SelectedColumn.FieldType is NorrorelGridFieldType.Template;
        }

        /// <summary>
        /// Adapts a grid edit to the row-based overload. CellValue is unboxed as a non-nullable
        /// bool and CurrentRow is cast to CustomerTemplateParameterValue.
        /// </summary>
        private void InputByUserChanged(RowCellValue arg)
        {
            var value = (bool)arg.CellValue;
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            InputByUserChanged(currentParameter, value);
        }

        /// <summary>
        /// Unchecking clears Required and ShowOnNewIntermediateScreen on the row; checking leaves
        /// them as they are. Both read-only flags are then notified so the grid re-evaluates the
        /// dynamic read-only state of those two columns.
        /// </summary>
        private void InputByUserChanged(CustomerTemplateParameterValue currentParameter, bool selected)
        {
            if (!selected)
            {
                currentParameter.Required = false;
                currentParameter.ShowOnNewIntermediateScreen = false;
            }
            currentParameter.NotifyOfPropertyChange(nameof(CustomerTemplateParameterValue.IsRequiredReadOnly));
            currentParameter.NotifyOfPropertyChange(nameof(CustomerTemplateParameterValue.IsShowOnNewScreenReadOnly));
        }

        private void RequiredChanged(RowCellValue arg)
        {
            var value = (bool)arg.CellValue;
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            RequiredChanged(currentParameter, value);
        }

        /// <summary>
        /// Checking Required forces ShowOnNewIntermediateScreen on; unchecking leaves it. The
        /// notification refreshes that column's read-only state.
        /// </summary>
        private void RequiredChanged(CustomerTemplateParameterValue currentParameter, bool selected)
        {
            if (selected)
            {
                currentParameter.ShowOnNewIntermediateScreen = true;
            }
            currentParameter.NotifyOfPropertyChange(nameof(CustomerTemplateParameterValue.IsShowOnNewScreenReadOnly));
        }

        /// <summary>
        /// Sends the property name, the row's DomainKey and the nullable bool to
        /// SetCustomerTemplateParameterValue for Entity.
        /// </summary>
        private async Task OnLivestockShowInAnimalsEdited(RowCellValue arg)
        {
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            var value = (bool?)arg.CellValue;
            await ExecuteFunction(ApiFunction.SetCustomerTemplateParameterValue, Entity,
                new FunctionArgument().WithString("ShowInAnimals").WithDomainKey(currentParameter.DomainKey).WithBool(value));
        
        }

        private async Task OnLivestockBoundaryEdited(RowCellValue arg)
        {
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            var value = (bool?)arg.CellValue;
            await ExecuteFunction(ApiFunction.SetCustomerTemplateParameterValue, Entity,
                new FunctionArgument().WithString("LivestockBoundary").WithDomainKey(currentParameter.DomainKey).WithBool(value));
        }

        /// <summary>
        /// Casts the row to ParameterValue, serialises the edited cell to JSON and sends it with
        /// the parameter id and data type name as a Value-type ParameterSetValueArg to
        /// SetParameterValue. The task is returned without awaiting.
        /// </summary>
        private Task OnParameterValueEdited(RowCellValue arg)
        {
            var currentParameter = (ParameterValue)arg.CurrentRow;
            var value = arg.CellValue;
            var setValueArg = new ParameterSetValueArg(currentParameter.ParameterId, value.ToJson(), currentParameter.DataTypeName, ParameterType.Value);
            return ExecuteFunction(ApiFunction.SetParameterValue, Entity, setValueArg);
        }

        /// <summary>
        /// Sends the nullable double under the name LivestockMinVisual; the max handler below uses
        /// LivestockMaxVisual in the same way.
        /// </summary>
        private async Task OnParameterLivestockMinEdited(RowCellValue arg)
        {
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            var value = (double?)arg.CellValue;
            await ExecuteFunction(ApiFunction.SetCustomerTemplateParameterValue, Entity,
                new FunctionArgument().WithString("LivestockMinVisual").WithDomainKey(currentParameter.DomainKey).WithDouble(value));
        }

        private async Task OnParameterLivestockMaxEdited(RowCellValue arg)
        {
            var currentParameter = (CustomerTemplateParameterValue)arg.CurrentRow;
            var value = (double?)arg.CellValue;
            await ExecuteFunction(ApiFunction.SetCustomerTemplateParameterValue, Entity,
                new FunctionArgument().WithString("LivestockMaxVisual").WithDomainKey(currentParameter.DomainKey).WithDouble(value));
        }
        /// <summary>
        /// Removes the given rows by their ParameterId after a Yes/No confirmation. The grid
        /// selection is cleared only after the removal call completes, so cancelling keeps the
        /// selection.
        /// </summary>
        private async Task RemoveParameter(IEnumerable<ParameterValue> parametersToRemove)
        {

            var parameterValues = parametersToRemove?.ToList();

            // This pattern covers both a null argument and an empty list.
            if (parameterValues is not { Count: > 0 })
            {
                return;
            }

            var ids = parameterValues.Select(x => x.ParameterId).ToList();

            // The result is compared with true, so any answer other than Yes does nothing.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle,
                    MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
            {
                await ExecuteFunction(ApiFunction.RemoveCustomerTemplateParameterValues, Entity, new FunctionArgument().WithIntList(ids));
                ParameterValuesContextExtended.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Decorates one livestock cell. When min exceeds max, it adds an error icon to the min or
        /// max cell named by fieldName and paints the row dark red with a light red alternate
        /// colour. A valid row has both colours reset to null.
        /// </summary>
        private NorrorelGridCellDecoration ParameterLivestockRestrictionsDecorator(RowCellValue<CustomerTemplateParameterValue> rowCell, string fieldName)
        {
            var rowItem = rowCell.CurrentRow;
            var decorator = new NorrorelGridCellDecoration();
            var validRow = ValidateLivestockMinMaxRow(rowItem.LivestockMinVisual, rowItem.LivestockMaxVisual);

            if (!validRow)
            {
                // Both livestock columns run this decorator on the same row, so each adds only its
                // own icon while both set the same row colours.
                if (fieldName == nameof(CustomerTemplateParameterValue.LivestockMinVisual))
                {
                    decorator.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                }

                if (fieldName == nameof(CustomerTemplateParameterValue.LivestockMaxVisual))
                {
                    decorator.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }

                rowItem.RowColor = BestmixColor.GridCellColorDarkRed;
                rowItem.AlternateRowColor = BestmixColor.GridCellColorLightRed;
                return decorator;
            }

            rowItem.AlternateRowColor = rowItem.RowColor = null;
            return decorator;
        }

        /// <summary>
        /// Returns true when either bound is null. Otherwise the row is invalid only if min, less
        /// 0.000001, is still greater than max. For example, min 5 and max 4.9 gives 4.999999 &gt;
        /// 4.9, which is invalid, while min 5 and max 5 is valid.
        /// </summary>
        private bool ValidateLivestockMinMaxRow(double? min, double? max)
        {
            double? doubleMin = null;
            double? doubleMax = null;

            if (min != null)
            {
                // The value is formatted to text and parsed back to a double, both with the
                // current culture.
                doubleMin = double.Parse(min.ToString());
            }
            else
            {
                return true;
            }
            if (max != null)
            {
                doubleMax = double.Parse(max.ToString());
            }
            else
            {
                return true;
            }

            double? normalizedLivestockMin = doubleMin - 0.000001,
                normalizedLivestockMax = doubleMax;

            return !(normalizedLivestockMin > normalizedLivestockMax);
        }
    }
}
