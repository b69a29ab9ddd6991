/*
 * Builds and runs an editable grid of a parent entity's parameter values. The grid has value,
 * target, minimum and maximum columns, plus optional reference and difference columns.
 * CreateParametersContext must be called before ParameterValuesGridContext holds anything, and its
 * rows are read live from the entity that the parent view model exposes. Every cell edit goes to
 * OnParameterCellValueEdited, which writes the new value onto the row and passes it to an injected
 * callback, a shared function or an API function, then fires the change action.
 * ParameterRestrictionsDecorator reads user settings each time it decorates a cell and adds
 * restriction and value-origin icons.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Common
{
    /// <summary>
    /// Parent must implement IHasEntity and its entity must implement IHasParametersFromTemplate.
    /// Otherwise both properties below are null and grid loading or the shared edit path would
    /// dereference null.
    /// </summary>
    public class ParametersFromTemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked after each cell edit has been dispatched and after the table edit dialog reports
        /// a change. It is the only notification the owner gets.
        /// </summary>
        private Action? _actionOnParameterChange;
        /// <summary>
        /// Only used to allow the orange local-value icon, so the icon never appears on screens
        /// built with the default false.
        /// </summary>
        private readonly bool _hasPushPullData;
        /// <summary>
        /// When supplied, this callback replaces both the shared and the API path. It receives the
        /// row, which of the four values changed, the new value and the old cell value.
        /// </summary>
        private readonly Func<ParameterValue, ParameterType, object?, object?, Task>? _setParameterValue;

        public Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity? ParentViewModel => Parent as Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity;
        public IHasParametersFromTemplate? HasParametersFromTemplate => ParentViewModel?.Entity as IHasParametersFromTemplate;

        private NorrorelGridContext<ParameterValue> _parameterValuesGridContext;
        private NorrorelGridContext<ParameterValue> _parameterValuesSingleGridContext;
        private bool _showReferenceFields;

        public NorrorelGridContext<ParameterValue> ParameterValuesGridContext
        {
            get => _parameterValuesGridContext;
            set
            {
                // Reassigning the same instance does not raise PropertyChanged, so bindings are
                // not rebuilt needlessly.
                if (Equals(_parameterValuesGridContext, value)) return;
                _parameterValuesGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<ParameterValue> ParameterValuesSingleGridContext
        {
            get => _parameterValuesSingleGridContext;
            set
            {
                if (Equals(_parameterValuesSingleGridContext, value)) return;
                _parameterValuesSingleGridContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The reference columns' visibility lambdas and the table-dialog command read this
        /// property when they are evaluated rather than when the grid is built. Toggling it later
        /// therefore shows or hides those columns without rebuilding the context.
        /// </summary>
        public bool ShowReferenceFields
        {
            get => _showReferenceFields;
            set
            {
                if (_showReferenceFields == value) return;
                _showReferenceFields = value;
                OnPropertyChanged();
            }
        }

        private readonly bool _executeShared;

        /// <summary>
        /// executeShared chooses between the shared function and the API function only when
        /// setParameterValue is null. An injected callback always takes precedence.
        /// </summary>
        public ParametersFromTemplateViewModel(bool executeShared, Action actionOnParameterChange, Func<ParameterValue, ParameterType, object?, object?, Task>? setParameterValue = null, bool hasPushPullData = false)
        {
            _executeShared = executeShared;
            _actionOnParameterChange = actionOnParameterChange;
            _setParameterValue = setParameterValue;
            _hasPushPullData = hasPushPullData;
        }

        /// <summary>
        /// ShowReferenceFields is set first because the visibility pass near the end reads it. A
        /// non-null decorator replaces the restriction decorator on the value column only. The
        /// other three columns always use ParameterRestrictionsDecorator. A null parameterIds
        /// leaves the rows unfiltered.
        /// </summary>
        public void CreateParametersContext(NorrorelUserSettingKey settingKey, List<int>? parameterIds, bool initialShowReferenceFields, bool buildReferenceColumns, Func<RowCellValue, NorrorelGridCellDecoration> decorator, ParameterEditPermissions editPermissions)
        {
            ShowReferenceFields = initialShowReferenceFields;
            var builder = new NorrorelGridContext<ParameterValue>();
            builder.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter);

            // A null entity yields false here, so the unit column is added only when the entity
            // exists and asks for it.
            if (HasParametersFromTemplate?.ShowParameterUnitField ?? false)
                builder.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit!.DescriptionOrNoDescription);


		// These two settings are fetched once and shared by every variable-type column below,
		// including the reference column. All of them therefore use the same list-value grid
		// layout and lookup.
		var gridLayout = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
        var gridLookup = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);
		

			// The command decides whether the table dialog shows reference data by requiring both
			// buildReferenceColumns and the current ShowReferenceFields. Blocked rows are
			// read-only. Listing the other bound fields re-runs the decorator when a bound
			// changes, so editing the minimum refreshes the value cell's icons.
			builder.AddFieldVariableType(
                        "paramvalue",
                        NorrorelTranslateToken.Field_Value,
                        x => x.VisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        (arg) => OnParameterCellValueEdited(arg, ParameterType.Value),
						settingForListValuesGrid: gridLayout,
						settingForListValuesLookup: gridLookup)
                    .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(() => buildReferenceColumns && ShowReferenceFields, OnTableParameterValueEdited))
                    .WithDynamicIsReadonly<ParameterValue>(x => x.IsBlocked)
                    .WithIsEditable(editPermissions.CanEditValue)
                    .WithDecorator<ParameterValue>(x => decorator?.Invoke(x) ?? ParameterRestrictionsDecorator(x, "VisualValue"),
                        otherBoundFields: [
                            x => x.VisualValue,
                            x => x.TargetVisualValue,
                            x => x.MinimumVisualValue,
                            x => x.MaximumVisualValue,
                            x => x.IsFrameworkValueOverwritten
                        ])
                    .IsSortable = false;

            // Reference and difference columns exist only when requested at build time. After
            // that, their visibility follows ShowReferenceFields dynamically.
            if (buildReferenceColumns)
            {
                // The reference value is display-only (isEditable false) and has no edit handler,
                // so it never reaches OnParameterCellValueEdited.
                builder.AddFieldVariableType("refparamvalue",
                                    NorrorelTranslateToken.Field_Value,
                                    x => x.ReferenceVisualValue,
                                    x => x.DataType,
                                    x => x.ListValues,
                                    x => x.NumberOfDecimals,
                                    maxLength: 2000,
                                    isEditable: false,
									settingForListValuesGrid: gridLayout,
									settingForListValuesLookup: gridLookup)
                                .WithHeaderImage(BestmixImage.Reference)
                                .WithDynamicIsVisible(() => ShowReferenceFields).IsSortable = false;

                // The header token is filled with the value field's caption in lower case. The
                // column shows DiffVisualValue with the row's decimal count.
                builder.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(NorrorelTranslateToken.Field_Value),
                                x => x.DiffVisualValue,
                                false,
                                x => x.NumberOfDecimals)
                            .WithHeaderImage(BestmixImage.Reference)
                            .WithDynamicIsVisible(() => ShowReferenceFields).IsSortable = false;
            }

            // Targets cannot be typed into for table parameters. The target's decorator also skips
            // origin icons for table data types.
            builder.AddFieldVariableType(
                        "paramtargetvalue",
                        BestmixToken.Field_Target,
                        x => x.TargetVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                        (arg) => OnParameterCellValueEdited(arg, ParameterType.TargetValue),
						settingForListValuesGrid: gridLayout,
						settingForListValuesLookup: gridLookup)
                    .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsTableParameter)
                    .WithIsEditable(editPermissions.CanEditTarget)
                    .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, "TargetVisualValue"),
                        otherBoundFields: [
                            x => x.VisualValue,
                            x => x.TargetVisualValue,
                            x => x.MinimumVisualValue,
                            x => x.MaximumVisualValue,
                            x => x.IsFrameworkValueOverwritten
                        ]);

            // Same edit route as the value column, but tagged MinimumValue so the dispatch sets
            // MinimumVisualValue.
            builder.AddFieldVariableType(
                        "paramminvalue",
                        BestmixToken.Field_Minimum,
                        x => x.MinimumVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                         (arg) => OnParameterCellValueEdited(arg, ParameterType.MinimumValue),
						 settingForListValuesGrid: gridLayout,
						 settingForListValuesLookup: gridLookup)
                    .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)   // Minimum is at the moment only allowed to edit for numeric parameters
                    .WithIsEditable(editPermissions.CanEditMinimum)
                    .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, "MinimumVisualValue"),
                        otherBoundFields:
                        [
                            x => x.VisualValue,
                            x => x.TargetVisualValue,
                            x => x.MinimumVisualValue,
                            x => x.MaximumVisualValue,
                            x => x.IsFrameworkValueOverwritten
                        ]);

            // Tagged MaximumValue. Its decorator pairs with the minimum column's to flag a minimum
            // above the maximum.
            builder.AddFieldVariableType(
                        "parammaxvalue",
                        BestmixToken.Field_Maximum,
                        x => x.MaximumVisualValue,
                        x => x.DataType,
                        x => x.ListValues,
                        x => x.NumberOfDecimals,
                        2000,
                        true,
                         (arg) => OnParameterCellValueEdited(arg, ParameterType.MaximumValue),
						 settingForListValuesGrid: gridLayout,
						 settingForListValuesLookup: gridLookup)
                    .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)   // Maximum is at the moment only allowed to edit for numeric parameters
                    .WithIsEditable(editPermissions.CanEditMaximum)
                    .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, "MaximumVisualValue"),
                        otherBoundFields: [
                            x => x.VisualValue,
                            x => x.TargetVisualValue,
                            x => x.MinimumVisualValue,
                            x => x.MaximumVisualValue,
                            x => x.IsFrameworkValueOverwritten
                        ]);

            builder.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, 0);
            builder.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

            // Only rows whose ParameterId is in the given list are shown.
            if (parameterIds != null)
                builder.FixedFilter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<ParameterValue>(x => x.ParameterId, parameterIds, true);

            // The closure reads the entity every time items are requested, so the grid shows
            // whatever list the entity currently holds. The entity must be non-null by then.
            builder.DynamicItems = () => HasParametersFromTemplate!.ParameterValues;
            builder.ShowAutoFilterRow = true;
            builder.ContextMenuItems = [];
            builder.EnableCustomRowColoring = true;
            builder.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);

            if (ShowReferenceFields) // do not remove the showreference columns if the state is not matching anymore at the moment
            {
                // This affects only columns whose header image name equals the reference token. It
                // makes them visible at build time, on top of their dynamic visibility rule.
                builder.GridFields.Where(x => x.HeaderImage != null && x.HeaderImage.Name == BestmixToken.Field_Reference).ForEach(i =>
                {
                    i.IsVisible = true;
                });
            }

            // The read permission for the Parameter domain type lets the empty-state display tell
            // a grid with no rows apart from a user who cannot read parameters.
            var anyPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Parameter, Norrorel.Framework.Enums.EntityPermission.Read);
            builder.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(anyPermission));
            // Assigned last so that PropertyChanged fires once, with a fully configured grid.
            ParameterValuesGridContext = builder;
        }

        /// <summary>
        /// Per-column edit switches passed into CreateParametersContext. The parameterless
        /// constructor leaves all four false. YesForAll and NoForAll build a new instance on each
        /// access, so changing one result never affects another caller.
        /// </summary>
        public class ParameterEditPermissions
        {
            public ParameterEditPermissions() { }
            public ParameterEditPermissions(bool canEditValue, bool canEditTarget, bool canEditMinimum, bool canEditMaximum)
            {
                CanEditValue = canEditValue;
                CanEditTarget = canEditTarget;
                CanEditMinimum = canEditMinimum;
                CanEditMaximum = canEditMaximum;
            }

            public bool CanEditValue { get; set; }
            public bool CanEditTarget { get; set; }
            public bool CanEditMinimum { get; set; }
            public bool CanEditMaximum { get; set; }
            public static ParameterEditPermissions YesForAll => new() { CanEditValue = true, CanEditTarget = true, CanEditMinimum = true, CanEditMaximum = true };
            public static ParameterEditPermissions NoForAll => new();
        }

        /// <summary>
        /// Builds the icons for one cell of the column named by fieldName. For numeric and price
        /// rows, the bounds and value are converted from their string form to double and passed to
        /// the shared restrictions decorator. At most one origin icon is then appended.
        /// </summary>
        private NorrorelGridCellDecoration ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
        {
            var parameterValue = (ParameterValue)rowCell.CurrentRow;

            var result = new NorrorelGridCellDecoration();

            // If a setting is absent, the framework-overwritten and framework-value icons default
            // to on. The local-value icon defaults to off, because null yields false for it below.
            var showFrameworkIconString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name);
            var showFrameworkIcon = showFrameworkIconString == null || showFrameworkIconString.ToBool();

            var showFrameworkValueIconString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name);
            var showFrameworkValueIcon = showFrameworkValueIconString == null || showFrameworkValueIconString.ToBool();

            var showLocalValueIconString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name);
            var showLocalValueIcon = showLocalValueIconString != null && showLocalValueIconString.ToBool();

            // Get minimum, maximum and value from rowCell and parameterValue
            if (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price)
            {
                double? minimum = null, maximum = null, value = null;
                // Null visual values stay null, so the restrictions decorator and the comparison
                // below treat a missing bound as no limit.
                if (parameterValue?.MinimumVisualValue != null) minimum = double.Parse(parameterValue.MinimumVisualValue.ToString()!);
                if (parameterValue?.MaximumVisualValue != null) maximum = double.Parse(parameterValue.MaximumVisualValue.ToString()!);
                if (parameterValue?.VisualValue != null) value = double.Parse(parameterValue.VisualValue.ToString()!);

                result = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, null, null, value, parameterValue!));

                // The 0.000001 tolerance ignores rounding noise. For example, min 5 and max 3
                // gives 4.999999 > 3, so an error icon is added. Min 3.0000005 and max 3 gives
                // 2.9999995, which is not greater than 3, so no icon. If either bound is null, the
                // lifted comparison is false and no icon is added.
                if (minimum - 0.000001 > maximum)
                {
                    // Only the minimum and maximum cells get this error icon. The value and target
                    // cells keep whatever the restrictions decorator produced.
                    if (fieldName == "MinimumVisualValue") result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                    if (fieldName == "MaximumVisualValue") result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }
            }

            // Origin icons apply only to cells that hold a value or whose framework value was
            // overwritten. Minimum and maximum cells also need a numeric or price type, and target
            // cells need a non-table type. The value cell qualifies for any type. Because && binds
            // tighter than ||, each field name forms its own clause.
            if (fieldName == "MinimumVisualValue" && (parameterValue.MinimumVisualValue != null || parameterValue.IsFrameworkValueOverwritten) && (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price) ||
                fieldName == "MaximumVisualValue" && (parameterValue.MaximumVisualValue != null || parameterValue.IsFrameworkValueOverwritten) && (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price) ||
                fieldName == "TargetVisualValue" && (parameterValue.TargetVisualValue != null || parameterValue.IsFrameworkValueOverwritten) && parameterValue.DataType.ValueDataType != NorrorelDataType.Table || fieldName == "VisualValue" && (parameterValue.VisualValue != null || parameterValue.IsFrameworkValueOverwritten))
            {
                // The branches are ranked so that a cell gets at most one icon: overwritten first,
                // then a framework value (one with a push-pull command), then a local value. The
                // local value needs push-pull data on this screen, no command on the row and a
                // non-table type.
                if (showFrameworkIcon && parameterValue.IsFrameworkValueOverwritten) result.Icons.Add(new NorrorelGridIcon(BestmixImage.LocalOverwrittenValue, BestmixToken.Tooltip_FrameworkOverwritten));
                else if (showFrameworkValueIcon && parameterValue.PushPullCommandId != null && !parameterValue.IsFrameworkValueOverwritten) result.Icons.Add(new NorrorelGridIcon(BestmixImage.FrameworkValue, BestmixToken.Tooltip_FrameworkValue));
                else if (showLocalValueIcon && _hasPushPullData && parameterValue.PushPullCommandId == null && !parameterValue.IsFrameworkValueOverwritten && parameterValue.DataType.ValueDataType != NorrorelDataType.Table) result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Circle_Orange_md, BestmixToken.Tooltip_LocalValue));
            }

            return result;
        }

        /// <summary>
        /// The table dialog has already applied its own changes, so this only notifies the owner.
        /// </summary>
        private void OnTableParameterValueEdited()
        {
            _actionOnParameterChange?.Invoke();
        }

        /// <summary>
        /// The edited value is written onto the row before dispatching, so the callback or function
        /// sees the updated row. An unknown parameter type leaves the row unchanged but is still
        /// dispatched.
        /// </summary>
        private async Task OnParameterCellValueEdited(RowCellValue rowcell, ParameterType typeOfParameter)
        {
            var parameterValue = (ParameterValue)rowcell.CurrentRow;
            var newValue = rowcell.CellValue;
            var dataType = parameterValue.DataType;
            switch (typeOfParameter)
            {
                case ParameterType.Value:
                    parameterValue.VisualValue = newValue;
                    break;
                case ParameterType.TargetValue:
                    parameterValue.TargetVisualValue = newValue;
                    break;
                case ParameterType.MinimumValue:
                    parameterValue.MinimumVisualValue = newValue;
                    break;
                case ParameterType.MaximumValue:
                    parameterValue.MaximumVisualValue = newValue;
                    break;
                default:
                    break;
            }

            // Routing priority: the injected callback, then the shared function if executeShared
            // is set, otherwise the API function.
            if (_setParameterValue != null)
            {
                await _setParameterValue(parameterValue, typeOfParameter, newValue, rowcell.OldCellValue);
            }
            else if (_executeShared)
            {
                // The shared path sends the new value as JSON along with the row's DataType.Name,
                // and applies it to the template entity, which must be non-null.
                var instructionArg = new ParameterSetValueArg(parameterValue.ParameterId, newValue.ToJson(),
                    dataType.Name, typeOfParameter, true, null);
                await ExecuteSharedFunction(
                    SharedFunction.SetParameterValueFromVisualValue,
                    HasParametersFromTemplate!, instructionArg);
            }
            else
            {
                // The API path uses the row's DataTypeName and runs against the parent's entity.
                // That entity is null when the parent does not implement IHasEntity.
                var instructionArg = new ParameterSetValueArg(parameterValue.ParameterId, newValue.ToJson(),
                    parameterValue.DataTypeName, typeOfParameter, true, null);
                await ExecuteFunction(
                    ApiFunction.SetParameterValue, 
                    ParentViewModel?.Entity,
                    instructionArg);
            }

            // Runs only after the awaited dispatch completes. If that call throws, the exception
            // propagates before this line and the change action is skipped.
            _actionOnParameterChange?.Invoke();
        }
    }
}
