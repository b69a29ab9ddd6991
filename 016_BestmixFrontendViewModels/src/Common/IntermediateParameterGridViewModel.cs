/*
 * Shows an entity's parameter values in an editable grid, filtered and shaped by a template. The
 * constructor builds the grid columns, applies the template and, for customer-specific use, adds a
 * button that loads customer parameter values. Editing a cell writes the visual value onto the row
 * and then runs the shared function that sets the value from it, so the grid updates before the
 * shared function finishes. Either of these actions sets ParameterValueChanged. For numeric and
 * price parameters, cell decorators parse the minimum, maximum and value to show restriction
 * icons.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Common;

public class IntermediateParameterGridViewModel<T> : ViewModelBase, IHasEntity<T>
    where T : DomainObject, IHasParameterValues, IHasCustomerCheck
{
    private bool _isNewlyCreatedEntity = true;
    
    public T Entity { get;  }
    /// <summary>
    /// Built from ClientContext in the constructor and passed to the required-result decorator in
    /// ApplyDecorator.
    /// </summary>
    private readonly WorkingDataSet _workingDataSet;

    public bool IsNewlyCreatedEntity
    {
        get {  return _isNewlyCreatedEntity; }
        set
        {
            if (_isNewlyCreatedEntity == value)
                return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged();
        }
    }

    T IHasEntity<T>.Entity => Entity;

    IDomainObject IHasEntity.Entity => Entity;

    private bool _parameterGridVisible;

    public bool ParameterGridVisible
    {
        get => _parameterGridVisible;
        set
        {
            if (_parameterGridVisible == value)
                return;
            _parameterGridVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The grid reads this through its DynamicFixedFilter lambda, so assigning a new filter changes
    /// the visible rows without rebuilding the grid context.
    /// </summary>
    private NorrorelFilter<ParameterValue> _parameterValueFilter;

    public NorrorelFilter<ParameterValue> ParameterValueFilter
    {
        get => _parameterValueFilter;
        set
        {
            if (Equals(_parameterValueFilter, value)) 
                return;
            _parameterValueFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This class only sets it to true, after an edit or a customer-value load; nothing here sets
    /// it back to false.
    /// </summary>
    private bool _parameterValueChanged;
    public bool ParameterValueChanged
    {
        get => _parameterValueChanged;
        set
        {
            if (_parameterValueChanged == value)
                return;
            _parameterValueChanged = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ParameterValue> _parameterGridContext;
    public NorrorelGridContext<ParameterValue> ParameterGridContext
    {
        get => _parameterGridContext;
        set
        {
            if (Equals(_parameterGridContext, value))
                return;
            _parameterGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _parameterButtons;

    public NorrorelMenuItemCollection ParameterButtons
    {
        get => _parameterButtons;
        set
        {
            if (Equals(_parameterButtons, value))
                return;
            _parameterButtons = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Order matters: the grid context must exist before ApplyTemplateToGridContext looks up and
    /// removes its fields. ParameterButtons stays null unless the entity is customer-specific and a
    /// button token is supplied.
    /// </summary>
    public IntermediateParameterGridViewModel(T entity, IHasParameterSelectionValues template, NorrorelUserSettingKey parameterGridSettingKey, bool isCustomerSpecific = false, NorrorelTranslateToken loadCustomerParameterValuesToken = null)
    {
        Entity = entity;
        _workingDataSet = new WorkingDataSet(ClientContext);
        ParameterGridContext = CreateParameterGridContext(parameterGridSettingKey);
        ApplyTemplateToGridContext(template);
        if (isCustomerSpecific && loadCustomerParameterValuesToken != null)
        {
            CreateParameterButtons(loadCustomerParameterValuesToken);
        }
    }

    private void CreateParameterButtons(NorrorelTranslateToken loadCustomerParameterValuesToken)
    {
        var parameterButtons = new NorrorelMenuItemCollection();
        parameterButtons.Add(
            new NorrorelMenuButton(loadCustomerParameterValuesToken, BestmixImage.LoadCustomerValues,
                CommandBuilder.CreateAsync(async () =>
                    {
                        // ConfigureAwait(true) resumes on the captured context, so the change flag
                        // and its notification are raised there.
                        await ExecuteSharedFunction(SharedFunction.LoadCustomerParameterValues, Entity, null).ConfigureAwait(true);
                        // The command can only run while Entity is non-null and has a customer;
                        // the last lambda always returns true.
                        ParameterValueChanged = true;
                    }, () => Entity?.HasCustomer ?? false), () => true)
        );
        ParameterButtons = parameterButtons;
    }

    private NorrorelGridContext<ParameterValue> CreateParameterGridContext(NorrorelUserSettingKey parameterGridSettingKey)
    {
        var gridContext = new NorrorelGridContext<ParameterValue>();
        // Edits the Parameter reference through a lookup field.
        gridContext.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter);
        // These are the values ParameterRestrictionsDecorator reads; the minimum and maximum
        // columns get them as the decorator's field list.
        var parameterRestrictionsFieldNames = new Expression<Func<ParameterValue, object>>[]
        {
            //needed to evaluate warnings
            x => x.VisualValue, 
            x => x.Value,
            x => x.MinimumValue, 
            x => x.MaximumValue,
            x => x.MinimumVisualValue,
            x => x.MaximumVisualValue, 
        };
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
                  
        // The value column opens a table edit dialog through its command, and each edit goes to
        // OnParameterValueEdited as a Value edit.
        gridContext.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType,
            x => x.ListValues, x => x.NumberOfDecimals, 2000, true, arg => OnParameterValueEdited(arg, ParameterType.Value)).WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand());

        // The target column is read-only for table parameters.
        gridContext.AddFieldVariableType("paramtargetvalue", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType,
                x => x.ListValues, x => x.NumberOfDecimals, 2000, true, arg => OnParameterValueEdited(arg, ParameterType.Target))
            .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsTableParameter);

        // Minimum and maximum are read-only unless the parameter is numeric or price. Each column
        // passes its own field name to the decorator, so a min-greater-than-max icon lands on the
        // cell being decorated.
        gridContext.AddFieldVariableType("paramminvalue", BestmixToken.Field_Minimum, x => x.MinimumVisualValue, x => x.DataType,
                x => x.ListValues, x => x.NumberOfDecimals, 2000, true, arg => OnParameterValueEdited(arg, ParameterType.Minimum))
            .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)
            .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, nameof(ParameterValue.MinimumVisualValue)), parameterRestrictionsFieldNames);


        gridContext.AddFieldVariableType("parammaxvalue", BestmixToken.Field_Maximum, x => x.MaximumVisualValue, x => x.DataType,
                x => x.ListValues, x => x.NumberOfDecimals, 2000, true, arg => OnParameterValueEdited(arg, ParameterType.Maximum))
            .WithDynamicIsReadonly<ParameterValue>(datatype => datatype.IsNotNumericOrPriceParameter)
            .WithDecorator<ParameterValue>(x => ParameterRestrictionsDecorator(x, nameof(ParameterValue.MaximumVisualValue)), parameterRestrictionsFieldNames);
        
                
        // Both lambdas are evaluated when the grid asks, so it always sees the current filter and
        // the entity's current ParameterValues.
        gridContext.DynamicFixedFilter = () => ParameterValueFilter;
        gridContext.DynamicItems = () => Entity.ParameterValues;
        gridContext.EnableCustomRowColoring = true;

        // Column settings are stored per user under the caller's key, so different screens can
        // keep separate layouts.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(parameterGridSettingKey);
        return gridContext;
    }

    /// <summary>
    /// Sets the matching visual property on the row first, then passes the same value to the shared
    /// function as JSON together with the data type name and the kind of edit. A ParameterType
    /// outside the four cases leaves the row unchanged but still calls the shared function.
    /// </summary>
    private async Task OnParameterValueEdited(RowCellValue rowcell, ParameterType typeOfParameter)
    {
        var parameterValue = (ParameterValue) rowcell.CurrentRow;
        var visualValue = rowcell.CellValue;
        var dataType = parameterValue.DataType;
           
        switch (typeOfParameter)
        {
            case ParameterType.Value:
                parameterValue.VisualValue = visualValue;
                break;
            case ParameterType.Target:
                parameterValue.TargetVisualValue = visualValue;
                break;
            case ParameterType.Minimum:
                parameterValue.MinimumVisualValue = visualValue;
                break;
            case ParameterType.Maximum:
                parameterValue.MaximumVisualValue = visualValue;
                break;
        }
           
        var arg = new ParameterSetValueArg(parameterValue.ParameterId, visualValue.ToJson(), dataType.Name, typeOfParameter, true);
        await ExecuteSharedFunction(SharedFunction.SetParameterValueFromVisualValue, Entity, arg).ConfigureAwait(true);
        ParameterValueChanged = true;

    }
    
    /// <summary>
    /// Combines the restriction check on the value cell with the required-result check. If only the
    /// restriction decorator exists, it is returned as is. If a result decorator exists, the
    /// restriction icons are appended to it. If neither exists, null is returned.
    /// </summary>
    public NorrorelGridCellDecoration ApplyDecorator(RowCellValue arg, IHasParameterSelectionValues template)
    {
        var restrictionsDecorator = ParameterRestrictionsDecorator(arg, nameof(ParameterValue.VisualValue));
        var resultDecorator = CommonGridCellDecorators.InputResultParameterValueRequired(arg, template, _workingDataSet);
        if (resultDecorator == null && restrictionsDecorator != null)
        {
            return restrictionsDecorator;
        }

        if (restrictionsDecorator != null && restrictionsDecorator.Icons.Count() > 0)
        {
            foreach (var icon in restrictionsDecorator.Icons)
            {
                resultDecorator?.Icons.Add(icon);
            }
        }
        
        return resultDecorator;
    }
    
    /// <summary>
    /// The Unit column is removed only when the template also implements IHasParameterValues and
    /// turns the unit field off.
    /// </summary>
    public void ApplyTemplateToGridContext(IHasParameterSelectionValues template)
    {
        var parameterRestrictionsFieldNames = new Expression<Func<ParameterValue, object>>[]
        {
            x => x.VisualValue, //needed to evaluate warnings
            x => x.Value,
            x => x.MinimumValue, 
            x => x.MaximumValue,
            x => x.MinimumVisualValue,
            x => x.MaximumVisualValue
        };
        if (template is IHasParameterValues hasParameterValues && hasParameterValues.ShowParameterUnitField == false)
        {
            ParameterGridContext.GridFields.Remove(ParameterGridContext.GetField(x => x.Unit));
        }
        // The value column gets the combined decorator, which closes over this template.
        ParameterGridContext.GetField(x => x.VisualValue).WithDecorator<ParameterValue>(arg => ApplyDecorator(arg, template), parameterRestrictionsFieldNames);
        // Example: selections A (flagged), B (not flagged) and a null template give visible,
        // visible and hidden respectively.
        ParameterGridVisible = template != null && template.ParameterSelections.Any(x => x.ShowOnNewIntermediateScreen);
        // This runs after the visibility check; a null template leaves the filter unset.
        ParameterValueFilter = template != null ? CreateParameterValueFilter(template) : null;
    }

    /// <summary>
    /// Keeps rows whose ParameterId belongs to a selection flagged for the new intermediate screen.
    /// For example, selections A flagged, B not and C flagged give ids [A, C]. With no flagged
    /// selections the list is empty, and the grid is hidden as well.
    /// </summary>
    private NorrorelFilter<ParameterValue> CreateParameterValueFilter(IHasParameterSelectionValues template)
    {
        var includedIds = template.ParameterSelections.Where(x => x.ShowOnNewIntermediateScreen).Select(x => x.ParameterId).ToList();
        return new NorrorelFilter<ParameterValue>(x => x.ParameterId, includedIds);

    }
    
    /// <summary>
    /// Returns null for parameters that are neither numeric nor price. For those two types, each
    /// non-null visual value is turned into a double by parsing its string form, and a null value
    /// stays null.
    /// </summary>
    private NorrorelGridCellDecoration ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
    {
        var pmValue = (ParameterValue) rowCell.CurrentRow;
        if (pmValue.DataType.ValueDataType == NorrorelDataType.Numeric || pmValue.DataType.ValueDataType == NorrorelDataType.Price)
        {
            double? minimum = default;
            double? maximum = default;
            double? value = default;
            if (pmValue.MinimumVisualValue != null)
                minimum = double.Parse(pmValue.MinimumVisualValue.ToString());
            if (pmValue.MaximumVisualValue != null)
                maximum = double.Parse(pmValue.MaximumVisualValue.ToString());
            if (pmValue.VisualValue != null)  
                value = double.Parse(pmValue.VisualValue.ToString());

            // The two default arguments leave those bounds unset; the row itself is passed along
            // with the field name and the parsed values.
            var result = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, default, default, value, pmValue));
            // Lifted comparison is false when either bound is null, and the 0.000001 margin
            // ignores tiny differences. For example, min 5.0000005 and max 5 are not flagged,
            // while min 5.1 and max 5 are. The icon is added only on the minimum or maximum field;
            // for the value field the result comes back without it.
            if (minimum - 0.000001 > maximum && minimum.HasValue && maximum.HasValue)
            {
                if (fieldName == nameof(ParameterValue.MinimumVisualValue))
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                }
                if (fieldName == nameof(ParameterValue.MaximumVisualValue))
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }
                return result;
            }
            return result;
        }

        return null;
    }
}
