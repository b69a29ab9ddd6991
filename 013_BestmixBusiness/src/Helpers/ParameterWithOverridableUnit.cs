/*
 * Wraps an IParameter so a unit id can be assigned for conversions without writing to the wrapped
 * parameter's own unit id. UnitId, the explicit IHasUnit.UnitId, Unit and CurrentUnitSystemId
 * belong to the wrapper. Every other member is passed through to the wrapped parameter, and
 * setters write through as well. So a change to a value, code or expression on the wrapper changes
 * the wrapped object, which can be a shared cached ListParameter.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Lightweight wrapper that allows UnitId override for unit conversions
/// without changing the underlying Parameter's UnitId
/// </summary>
public class ParameterWithOverridableUnit : IParameter
{
    /// <summary>
    /// The wrapped parameter receives every read and write that is not about the wrapper's own unit
    /// id or unit system id.
    /// </summary>
    private readonly IParameter _parameter;
    /// <summary>
    /// Used only to resolve Unit from the wrapper's own UnitId.
    /// </summary>
    private readonly IListObjectCache _listObjectCache;

    public ParameterWithOverridableUnit(IParameter parameter, IListObjectCache listObjectCache)
    {
        _parameter = parameter;
        _listObjectCache = listObjectCache;
    }

    /// <summary>
    /// Starts as null, whatever unit id the wrapped parameter has, until a caller such as a unit
    /// helper assigns one.
    /// </summary>
    public int? UnitId { get; set; }
    /// <summary>
    /// Code that sees this object as IHasUnit gets a plain int, so an unset UnitId reads as 0 there
    /// while the public property still reads null.
    /// </summary>
    int IHasUnit.UnitId => UnitId ?? 0;
    /// <summary>
    /// Looked up in the cache on every read rather than stored, so it always follows the current
    /// UnitId, for example null after UnitId is reset to null.
    /// </summary>
    public ListUnit? Unit => UnitId == null ? null : _listObjectCache.Get<ListUnit>(UnitId.Value);

    public string DataTypeName
    {
        get => _parameter.DataTypeName;
        set => _parameter.DataTypeName = value;
    }

    public NorrorelDataType DataType => _parameter.DataType;

    /// <summary>
    /// Writes go straight to the wrapped parameter, so values set during conversion are not held
    /// apart from it the way UnitId is.
    /// </summary>
    public object? Value
    {
        get => _parameter.Value;
        set => _parameter.Value = value;
    }

    public object? TargetValue
    {
        get => _parameter.TargetValue;
        set => _parameter.TargetValue = value;
    }

    public object? MaximumValue
    {
        get => _parameter.MaximumValue;
        set => _parameter.MaximumValue = value;
    }

    public object? MinimumValue
    {
        get => _parameter.MinimumValue;
        set => _parameter.MinimumValue = value;
    }

    public object? TargetVisualValue
    {
        get => _parameter.TargetVisualValue;
        set => _parameter.TargetVisualValue = value;
    }

    public object? MaximumVisualValue
    {
        get => _parameter.MaximumVisualValue;
        set => _parameter.MaximumVisualValue = value;
    }

    public object? MinimumVisualValue
    {
        get => _parameter.MinimumVisualValue;
        set => _parameter.MinimumVisualValue = value;
    }

    public bool IsFieldList => _parameter.IsFieldList;

    public string? SerializedVisualValue
    {
        get => _parameter.SerializedVisualValue;
        set => _parameter.SerializedVisualValue = value;
    }

    public ParameterTableData? TableData => _parameter.TableData;

    public bool IsReportParameter
    {
        get => _parameter.IsReportParameter;
        set => _parameter.IsReportParameter = value;
    }

    public object? VisualValue
    {
        get => _parameter.VisualValue;
        set => _parameter.VisualValue = value;
    }

    public IEnumerable<ITypedListValue> ListValues => _parameter.ListValues;

    public string? DomainSubTypeName
    {
        get => _parameter.DomainSubTypeName;
        set => _parameter.DomainSubTypeName = value;
    }

    public NorrorelDomainSubType DomainSubType => _parameter.DomainSubType;

    public int? CurrencyId
    {
        get => _parameter.CurrencyId;
        set => _parameter.CurrencyId = value;
    }

    /// <summary>
    /// Taken from the wrapped parameter, which sees any CurrencyId assigned through this wrapper.
    /// </summary>
    public ListUnit? Currency => _parameter.Currency;

    public BestmixUnitType UnitType => _parameter.UnitType;

    public string UnitTypeName => _parameter.UnitTypeName;

    /// <summary>
    /// A plain property of the wrapper starting at 0, while CurrentUnitSystem on the next line
    /// still comes from the wrapped parameter, so the two are not linked.
    /// </summary>
    public int CurrentUnitSystemId { get; set; }
    public Bestmix.Domain.DomainObjectInterfaces.IUnitSystem? CurrentUnitSystem => _parameter.CurrentUnitSystem;

    public int Id
    {
        get => _parameter.Id;
        set => _parameter.Id = value;
    }

    public string? Code
    {
        get => _parameter.Code;
        set => _parameter.Code = value;
    }

    public string? UserExpressionInDb => _parameter.UserExpressionInDb;
    public string? UserExpression
    {
        get => _parameter.UserExpression;
        set => _parameter.UserExpression = value;
    }
    public string? EquationCode => _parameter.EquationCode;
}
