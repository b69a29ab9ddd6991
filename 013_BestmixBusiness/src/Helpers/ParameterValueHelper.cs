/*
 * Translates parameter data between its stored form and the visual form shown for editing, for
 * parameters, parameter values, table cells and list values. A map built at construction and keyed
 * by parameter Id supplies the parameter each conversion uses. When the helper was built from
 * ParameterWithOverridableUnit, the mapped parameter replaces the one passed in, so its unit
 * settings win. Numeric and price data pass through the two unit converters, list entries are
 * resolved by Code, dates are cut to UTC midnight and tables are converted cell by cell. Setters
 * write one ParameterType slot and then recompute the matching visual slot. The
 * AddNewParameterValue methods seed values from parameter defaults and use
 * ParameterExpressionsCalculator to find which other parameter ids the new value affects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Parameter = Bestmix.Domain.DomainObjectInterfaces.IParameter;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Each instance is bound to one parameter set. Every lookup through the map by an id outside that
/// set throws KeyNotFoundException from the Dictionary indexer.
/// </summary>
public class ParameterValueHelper
{
  private readonly UnitConverterPrice                                   _priceConverter;
  private readonly UnitConverterWeightOrVolumeOrOther                   _weightOrVolumeOrOtherConverter;
  /// <summary>
  /// Keyed by parameter Id. ToDictionary throws ArgumentException if the supplied parameters
  /// contain a duplicate Id.
  /// </summary>
  private readonly Dictionary<int, Parameter>                           _parameterMap;
  /// <summary>
  /// True only through the ParameterWithOverridableUnit constructor. When true, conversions and
  /// GetParameterUnitId read the mapped parameter instead of the argument.
  /// </summary>
  private readonly bool                                                 _parameterMapUnitsOverriden;
  /// <summary>
  /// Built over the same list as the map, so expression evaluation sees the same parameter
  /// instances.
  /// </summary>
  private readonly ParameterExpressionsCalculator _parameterExpressionsCalculator;

  /// <summary>
  /// With ListParameter input, unit data comes from whatever parameter each call passes in.
  /// </summary>
  public ParameterValueHelper(UnitConverterPrice priceConverter, UnitConverterWeightOrVolumeOrOther weightOrVolumeOrOtherConverter, IEnumerable<ListParameter> parameters)
          : this(priceConverter, weightOrVolumeOrOtherConverter, (IEnumerable<Parameter>)parameters, false)
  {
  }

  public ParameterValueHelper(UnitConverterPrice priceConverter, UnitConverterWeightOrVolumeOrOther weightOrVolumeOrOtherConverter, IEnumerable<ParameterWithOverridableUnit> parameters)
          : this(priceConverter, weightOrVolumeOrOtherConverter, (IEnumerable<Parameter>)parameters, true)
  {
  }

  private ParameterValueHelper(UnitConverterPrice                                    priceConverter, UnitConverterWeightOrVolumeOrOther weightOrVolumeOrOtherConverter, IEnumerable<Parameter> parameters, bool unitsOverriden)
  {
    _parameterMapUnitsOverriden = unitsOverriden;
    _priceConverter = priceConverter;
    _weightOrVolumeOrOtherConverter = weightOrVolumeOrOtherConverter;
    // Enumerates the source once so the map and the calculator share one materialised list.
    var paramList = parameters.ToList();
    _parameterMap = paramList.ToDictionary(x => x.Id, x => x);
    _parameterExpressionsCalculator = new ParameterExpressionsCalculator(paramList);
  }

  public void SetValueForTypeAndCalculateVisualValue(ParameterValue parameterValue, object? value, ParameterType parameterType)
  {
    // Throws when the field-list flag and the value's kind disagree: a field-list parameter given
    // a non-ITypedListValue, or a plain parameter given a list value. A null value skips the
    // check.
    if (value != null && parameterValue.IsFieldList == value is not ITypedListValue)
      throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set a parameter list value on a non-fieldlist parameter");
    // The value is taken as already in stored form and is not converted. Only the visual slot is
    // recomputed from it afterwards.
    SetValueForType(parameterValue, value, parameterType);
    CalculateAndSetVisualValue(parameterValue, parameterType);
  }

  public void SetVisualValue(ParameterValue parameterValue, object? visualValue, ParameterType parameterType = ParameterType.Value)
  {
    if (visualValue != null && parameterValue.IsFieldList == visualValue is not ITypedListValue)
      throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set a parameter list value on a non-fieldlist parameter");
    // Converts from the visual form into stored form, using the parameter value's own Parameter,
    // before storing it and recomputing the visual slot.
    var value = GetValueForVisualValue(parameterValue.DataTypeName, visualValue, parameterValue.Parameter);
    SetValueForType(parameterValue, value, parameterType);
    CalculateAndSetVisualValue(parameterValue, parameterType);
  }

  public void SetVisualValue(Domain.DomainObjects.Parameter parameter, object? visualValue, ParameterType parameterType = ParameterType.Value)
  {
    if (visualValue != null && parameter.IsFieldList == visualValue is not ITypedListValue)
      throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set a parameter list value on a non-fieldlist parameter");
    // For tables only the Value slot is handled. Any other ParameterType leaves the stored data
    // unchanged, and CalculateAndSetVisualValue also skips it.
    if (parameter.DataTypeName == NorrorelDataType.Table.Name)
    {
      if (parameterType == ParameterType.Value)
      {
        var uiValues = (TableParameterRowCollection?)visualValue;
        // Each cell is converted with its own data type and parameter, and the result is a new row
        // collection.
        parameter.Value = GetValueForVisualValue(uiValues);
      }
    }
    else
    {
      var value = GetValueForVisualValue(parameter.DataTypeName, visualValue, parameter);
      SetValueForType(parameter, value, parameterType);
    }
    CalculateAndSetVisualValue(parameter, parameterType);
  }

  public void SetVisualValue(TableParameterCellValue parameterValue, object? visualValue)
  {
    if (visualValue != null && parameterValue.IsFieldList == visualValue is not ITypedListValue)
      throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set a parameter list value on a non-fieldlist parameter");
    // Only the stored value of the cell is set. Its parameter is found by the cell's ParameterId,
    // and no visual value is recomputed here.
    parameterValue.Value = GetValueForVisualValue(parameterValue.DataTypeName, visualValue, _parameterMap[parameterValue.ParameterId]);
  }

  public void SetVisualValue(ParameterListValue parameterListValue, object? visualValue)
  {
    // An OverrideParameter on the list value takes precedence over the map entry.
    var p = parameterListValue.OverrideParameter ?? _parameterMap[parameterListValue.ParameterId];
    parameterListValue.Value = GetValueForVisualValue(parameterListValue.DataType.Name, visualValue, p);
    // The visual value is recomputed from the converted stored value, so it shows the
    // round-tripped number rather than the raw input.
    parameterListValue.VisualValue = parameterListValue.Value == null ? null : GetVisualValueForValue(parameterListValue.DataType.Name, parameterListValue.Value, p);
  }

  /// <summary>
  /// Refreshes all four slots in order Value, Target, Minimum, Maximum.
  /// </summary>
  public void CalculateAndSetVisualValues(Parameter parameter)
  {
    CalculateAndSetVisualValue(parameter, ParameterType.Value);
    CalculateAndSetVisualValue(parameter, ParameterType.TargetValue);
    CalculateAndSetVisualValue(parameter, ParameterType.MinimumValue);
    CalculateAndSetVisualValue(parameter, ParameterType.MaximumValue);
  }

  private void CalculateAndSetVisualValue(Parameter parameter, ParameterType parameterType)
  {
    if (parameter.DataTypeName == NorrorelDataType.Table.Name)
    {
      if (parameterType == ParameterType.Value)
      {
        // For a table parameter, Value holds a row collection directly, unlike ParameterValue,
        // where tables are wrapped in TableParameterValue.
        var value = (TableParameterRowCollection?)parameter.Value;
        parameter.VisualValue = GetVisualValueForValue(value);
      }
    }
    else
    {
      var value = GetValueForType(parameter, parameterType);
      var visualValue = GetVisualValueForValue(parameter.DataTypeName, value, parameter);
      SetVisualValueForType(parameter, visualValue, parameterType);
      // On every call, each list entry gets IsDefault true only if the visual value just computed
      // is a ParameterListValue with the same Code. All other entries, or all entries when the
      // visual value is not a list value, are set false.
      parameter.ListValues.ForEach(x => x.IsDefault = visualValue is ParameterListValue v && v.Code == x.Code);
    }
  }

  public void CalculateAndSetVisualValues(ParameterValue parameterValue)
  {
    CalculateAndSetVisualValue(parameterValue, ParameterType.Value);
    CalculateAndSetVisualValue(parameterValue, ParameterType.TargetValue);
    CalculateAndSetVisualValue(parameterValue, ParameterType.MinimumValue);
    CalculateAndSetVisualValue(parameterValue, ParameterType.MaximumValue);
  }

  public void CalculateAndSetVisualValue(ParameterListValue parameterListValue)
  {
    // A null stored value yields a null visual value without touching the map.
    parameterListValue.VisualValue = parameterListValue.Value == null ? null : GetVisualValueForValue(parameterListValue.DataType.Name, parameterListValue.Value, _parameterMap[parameterListValue.ParameterId]);
  }

  public void CalculateAndSetReferenceVisualValue(ParameterValue parameterValue)
  {
    // The reference value has its own visual slot and is converted the same way as the main value,
    // keyed by the value's ParameterId.
    parameterValue.ReferenceVisualValue = parameterValue.ReferenceValue == null ? null : GetVisualValueForValue(parameterValue.DataTypeName, parameterValue.ReferenceValue, _parameterMap[parameterValue.ParameterId]);
  }

  /// <summary>
  /// A null value returns before the map lookup, so an unknown id with a null value does not throw.
  /// </summary>
  public object? GetVisualValueForValue(int parameterId, NorrorelDataType dataType, object? value) => value == null ? null : GetVisualValueForValue(dataType.Name, value, _parameterMap[parameterId]);

  public object? GetVisualValueForValue(string dataTypeName, object? value, Parameter parameter)
  {
    // The map lookup happens before the null check, so with overridden units an id missing from
    // the map throws even for a null value.
    var unitOverriddenParameter = _parameterMapUnitsOverriden ? _parameterMap[parameter.Id] : parameter;
    if (value == null)
      return null;
    // Prices are converted with the parameter's CurrencyId after being read as a nullable double.
    if (dataTypeName == NorrorelDataType.Price.Name)
      return _priceConverter.ConvertValueFromUnitSystemToBase(value.ToNullableDouble(), unitOverriddenParameter, unitOverriddenParameter.CurrencyId, false);
    // Numeric values go through the weight, volume or other converter with the parameter's unit.
    if (dataTypeName == NorrorelDataType.Numeric.Name)
      return _weightOrVolumeOrOtherConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.ToNullableDouble(), unitOverriddenParameter);
    // List values pass through as the same instance.
    if (value is ParameterListValue parameterListValue)
      return parameterListValue;
    if (dataTypeName == NorrorelDataType.Table.Name)
    {
      // Builds a new TableParameterValue with converted rows, leaving the stored table object
      // unmodified.
      var tableParameter = (TableParameterValue)value;
      var tableParameterRowCollection = GetVisualValueForValue(tableParameter.TableParameterRowCollection);
      return new TableParameterValue(tableParameter.ParameterId) { TableParameterRowCollection = tableParameterRowCollection };
    }
    return value;
  }

  public object? GetValueForVisualValue(int parameterId, NorrorelDataType dateType, object? visualValue) => GetValueForVisualValue(dateType.Name, visualValue, _parameterMap[parameterId]);

  /// <summary>
  /// Returns the value created for newParameterId plus the value for each id the expressions report
  /// as affected. Example: adding id 5 when absent creates it from the defaults and computes its
  /// visuals. If the calculator then reports {7}, the method recurses for 7, creating it if absent,
  /// fetches 7 by domain key and refreshes its visuals. If 5 already exists, nothing is calculated
  /// and an empty list is returned.
  /// </summary>
  public List<T> AddNewParameterValue<T>(IOverwritableCollection<T> parameterValues, int newParameterId) where T : ParameterValue, new()
  {
    var parameterValuesCreated = new List<T>();
    var parameterIdsAffectedByExpression = new HashSet<int>();

    var parameter = _parameterMap[newParameterId];
    if (parameterValues.All(x => x.ParameterId != newParameterId))
    {
      var newParameterValue = new T
      {
        ParameterId = newParameterId,
        Value = MapToParameterValueValue(parameter, parameter.Value),
        TargetValue = MapToParameterValueValue(parameter, parameter.TargetValue),
        MinimumValue = MapToParameterValueValue(parameter, parameter.MinimumValue),
        MaximumValue = MapToParameterValueValue(parameter, parameter.MaximumValue)
      };
      parameterValues.Add(newParameterValue);
      CalculateAndSetVisualValues(newParameterValue);
      parameterValuesCreated.Add(newParameterValue);
      // Runs after Add so the new value takes part in the expression evaluation.
      parameterIdsAffectedByExpression = _parameterExpressionsCalculator.CalculateExpressions(parameterValues, parameter);
    }
    foreach (var parameterId in parameterIdsAffectedByExpression)
    {
      // The recursive call's returned list is discarded. Values created deeper than one level are
      // added to the collection but not to this method's result.
      this.AddNewParameterValue(parameterValues, parameterId);
      // The domain key of a parameter value is its parameter id as text.
      var parameterValue = parameterValues.GetByDomainKey($"{parameterId}");
      CalculateAndSetVisualValues(parameterValue);
      parameterValuesCreated.Add(parameterValue);
    }

    return parameterValuesCreated;
  }

  /// <summary>
  /// Only Value is seeded from the default and the value is flagged InputByUser. Unlike
  /// AddNewParameterValue, expressions are evaluated even when the value already existed, and
  /// affected ids are looked up but never created.
  /// </summary>
  public List<T> AddNewParameterValueCustomerExtended<T>(IOverwritableCollection<T> parameterValues, int newParameterId) where T : CustomerTemplateParameterValue, new()
  {
    var parameterValuesCreated = new List<T>();
    var parameter = _parameterMap[newParameterId];

    if (parameterValues.All(x => x.ParameterId != newParameterId))
    {
      var newParameterValue = new T
      {
        ParameterId = newParameterId,
        Value = MapToParameterValueValue(parameter, parameter.Value),
        InputByUser = true
      };
      parameterValues.Add(newParameterValue);
      CalculateAndSetVisualValues(newParameterValue);
      parameterValuesCreated.Add(newParameterValue);
    }
    var parameterIdsAffectedByExpression = _parameterExpressionsCalculator.CalculateExpressions(parameterValues, parameter);
    foreach (var parameterId in parameterIdsAffectedByExpression)
    {
      var parameterValue = parameterValues.GetByDomainKey($"{parameterId}");
      CalculateAndSetVisualValues(parameterValue);
      parameterValuesCreated.Add(parameterValue);
    }

    return parameterValuesCreated;
  }

  /// <summary>
  /// Table defaults hold a bare row collection, so they are wrapped in a TableParameterValue
  /// carrying the parameter id. The cast throws if a table default holds some other type.
  /// </summary>
  private static object? MapToParameterValueValue(Parameter parameter, object? parameterValue) => parameter.DataTypeName != NorrorelDataType.Table.Name ? parameterValue : new TableParameterValue(parameter.Id) { TableParameterRowCollection = (TableParameterRowCollection)parameterValue };

  /// <summary>
  /// Selections are processed in Sequence order. Each missing value is added as a JSON
  /// round-tripped copy of its selection, so the entity does not share objects with the template.
  /// </summary>
  public static void CopyTemplateParameterValuesIntoEntity(IHasParameterValues entity, IHasParameterSelectionValues template, bool fromCopy = false)
  {
    foreach (var selection in template.ParameterSelections.OrderBy(x => x.Sequence).ToList())
    {
      var value = entity.ParameterValues.GetByDomainKey(selection.DomainKey);
      if (value == null)
      {
        var newValue = selection.ToJson().FromJson<ParameterValue>()!;
        // When copying, new values keep their selection data but lose all four stored values.
        if (fromCopy)
        {
          newValue.Value = null;
          newValue.TargetValue = null;
          newValue.MinimumValue = null;
          newValue.MaximumValue = null;
        }
        entity.ParameterValues.Add(newValue);
      }
      else
      {
        // An existing value is overwritten only when its Value is null and this is not a copy, so
        // values already entered survive.
        if (value.Value == null && !fromCopy)
          value.OverwriteFrom(selection.ToJson().FromJson<ParameterValue>(), false);
      }
    }
  }

  /// <summary>
  /// Uses the map's unit only in overridden mode. Otherwise the argument's UnitId is returned.
  /// </summary>
  public int? GetParameterUnitId(Parameter parameter) => !_parameterMapUnitsOverriden ? parameter.UnitId : _parameterMap[parameter.Id].UnitId;

  private void CalculateAndSetVisualValue(ParameterValue parameterValue, ParameterType parameterType)
  {
    var value = GetValueForType(parameterValue, parameterType);
    // A null stored value skips both the conversion and the map lookup.
    var visualValue = value == null ? null : GetVisualValueForValue(parameterValue.DataTypeName, value, _parameterMap[parameterValue.ParameterId]);
    SetVisualValueForType(parameterValue, visualValue, parameterType);
  }

  private object? GetValueForVisualValue(string dataTypeName, object? visualValue, Parameter parameter)
  {
    // Mirrors GetVisualValueForValue, calling the opposite-direction converter methods for the
    // same data types.
    var unitOverriddenParameter = _parameterMapUnitsOverriden ? _parameterMap[parameter.Id] : parameter;
    if (visualValue == null)
      return null;
    if (dataTypeName == NorrorelDataType.Price.Name)
      return _priceConverter.ConvertValueFromBaseToUnitSystem(visualValue.ToNullableDouble(), unitOverriddenParameter, unitOverriddenParameter.CurrencyId, false);
    if (dataTypeName == NorrorelDataType.Numeric.Name)
      return _weightOrVolumeOrOtherConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(visualValue.ToNullableDouble(), unitOverriddenParameter);
    if (visualValue is ParameterListValue parameterListValue)
      return unitOverriddenParameter.ListValues.First(x => x.Code == parameterListValue.Code);
    if (dataTypeName == NorrorelDataType.Date.Name)
      return DateTime.SpecifyKind((DateTime)visualValue, DateTimeKind.Utc).Date;
    if (dataTypeName == NorrorelDataType.Table.Name)
    {
      var tableParameter = (TableParameterValue)visualValue;
      var tableParameterRowCollection = GetValueForVisualValue(tableParameter.TableParameterRowCollection);
      return new TableParameterValue(tableParameter.ParameterId) { TableParameterRowCollection = tableParameterRowCollection };
    }
    return visualValue;
  }

  private TableParameterRowCollection? GetVisualValueForValue(TableParameterRowCollection? rows)
  {
    if (rows == null)
      return null;
    // Each cell converts with its own data type and parameter, so one table can mix numeric, price
    // and list cells.
    return MapCellValues(rows, cellValue => GetVisualValueForValue(cellValue.DataTypeName, cellValue.Value, cellValue.Parameter));
  }

  private TableParameterRowCollection? GetValueForVisualValue(TableParameterRowCollection? rows) => rows == null ? null : MapCellValues(rows, cellValue => GetValueForVisualValue(cellValue.DataTypeName, cellValue.Value, cellValue.Parameter));

  private TableParameterRowCollection? MapCellValues(TableParameterRowCollection? rows, Func<TableParameterCellValue, object?> mapCellValue)
  {
    // Builds fresh rows and cells, keeping only the row Index, the cell ParameterId, the mapped
    // Value and ApplyNumberOfDecimalsOnReport.
    return new TableParameterRowCollection(rows.Select(row =>
    {
      var cellValues = row.ParameterValues.Select(cellValue => new TableParameterCellValue(cellValue.ParameterId)
      {
        Value = mapCellValue(cellValue),
        ApplyNumberOfDecimalsOnReport = cellValue.ApplyNumberOfDecimalsOnReport
      });
      return new TableParameterRow(row.Index)
      {
        ParameterValues = new TableParameterCellValueCollection(cellValues)
      };
    }));
  }

  /// <summary>
  /// Any ParameterType outside the four slots yields null, so the callers write null into no slot.
  /// </summary>
  private object? GetValueForType(Parameter parameter, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      return parameter.Value;
    if (parameterType == ParameterType.TargetValue)
      return parameter.TargetValue;
    if (parameterType == ParameterType.MinimumValue)
      return parameter.MinimumValue;
    if (parameterType == ParameterType.MaximumValue)
      return parameter.MaximumValue;
    return null;
  }

  private object? GetValueForType(ParameterValue parameterValue, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      return parameterValue.Value;
    if (parameterType == ParameterType.TargetValue)
      return parameterValue.TargetValue;
    if (parameterType == ParameterType.MinimumValue)
      return parameterValue.MinimumValue;
    if (parameterType == ParameterType.MaximumValue)
      return parameterValue.MaximumValue;
    return null;
  }

  /// <summary>
  /// An unmatched ParameterType leaves every visual slot unchanged.
  /// </summary>
  private void SetVisualValueForType(Parameter parameter, object? visualValue, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      parameter.VisualValue = visualValue;
    if (parameterType == ParameterType.TargetValue)
      parameter.TargetVisualValue = visualValue;
    if (parameterType == ParameterType.MinimumValue)
      parameter.MinimumVisualValue = visualValue;
    if (parameterType == ParameterType.MaximumValue)
      parameter.MaximumVisualValue = visualValue;
  }

  private void SetVisualValueForType(ParameterValue parameterValue, object? visualValue, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      parameterValue.VisualValue = visualValue;
    if (parameterType == ParameterType.TargetValue)
      parameterValue.TargetVisualValue = visualValue;
    if (parameterType == ParameterType.MinimumValue)
      parameterValue.MinimumVisualValue = visualValue;
    if (parameterType == ParameterType.MaximumValue)
      parameterValue.MaximumVisualValue = visualValue;
  }

  /// <summary>
  /// Stores the value as given. Conversion and visual recomputation are the caller's job.
  /// </summary>
  private static void SetValueForType(ParameterValue parameterValue, object? value, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      parameterValue.Value = value;
    if (parameterType == ParameterType.TargetValue)
      parameterValue.TargetValue = value;
    if (parameterType == ParameterType.MinimumValue)
      parameterValue.MinimumValue = value;
    if (parameterType == ParameterType.MaximumValue)
      parameterValue.MaximumValue = value;
  }

  private static void SetValueForType(Domain.DomainObjects.Parameter parameter, object? value, ParameterType parameterType)
  {
    if (parameterType == ParameterType.Value)
      parameter.Value = value;
    if (parameterType == ParameterType.TargetValue)
      parameter.TargetValue = value;
    if (parameterType == ParameterType.MinimumValue)
      parameter.MinimumValue = value;
    if (parameterType == ParameterType.MaximumValue)
      parameter.MaximumValue = value;
  }
}
