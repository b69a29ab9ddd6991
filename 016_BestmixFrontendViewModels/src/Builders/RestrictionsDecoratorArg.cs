/*
 * Bundles what is known about one named field of a row: its bounds (minimum/maximum, lower/upper
 * limits, guaranteed minimum/maximum, root minimum/maximum, swing range), its value, target and
 * calculated value, flags telling which of these come from an equation, and command ids with
 * overwrite flags for the limits, min/max and guaranteed min/max groups. The class only stores
 * these values and has no logic of its own.
 */
namespace Bestmix.Frontend.ViewModels.Builders;

public class RestrictionsDecoratorArg
{
    /// <summary>
    /// Only fieldName, the four bounds, value and row are required. Every other parameter is
    /// optional and defaults to null or false, except that errorOnRow and isTopLevelRow default to
    /// true and optimizationType defaults to the enum's zero value. The parameter order differs
    /// from the property order (minimumGuaranteed and maximumGuaranteed come near the end), so
    /// named arguments keep calls readable.
    /// </summary>
    public RestrictionsDecoratorArg(string fieldName, double? minimum, double? maximum, double? lowerLimit, double? upperLimit,
        double? value,
        object row, bool? minimumFromEquation = null, bool? maximumFromEquation = null,
        bool? lowerLimitFromEquation = null, bool? upperLimitFromEquation = null, bool? targetFromEquation = null,
	    bool? supplyFromEquation = null,
        double? calculatedValue = null,
        bool errorOnRow = true, double? target = null, double? swingMinimum = null, double? swingMaximum = null, double? valueForSwing = null,
        bool isLimitsFrameworkValueOverwritten = false, int? limitsCommandId = null,
        bool isMinMaxFrameworkValueOverwritten = false, int? minMaxCommandId = null, bool hasPushPullData = false, bool isTopLevelRow = true,
        bool? minimumGuaranteedFromEquation = null,bool? maximumGuaranteedFromEquation = null, double? rootMinimum = null, double? rootMaximum = null, Domain.Enums.OptimizationType optimizationType = default,
        double? minimumGuaranteed = null, double? maximumGuaranteed = null, int? minMaxGuaranteedCommandId = null, bool isMinMaxGuaranteedFrameworkValueOverwritten = false)
    {
        FieldName = fieldName;
        Minimum = minimum;
        Maximum = maximum;
        LowerLimit = lowerLimit;
        UpperLimit = upperLimit;
        MinimumGuaranteed = minimumGuaranteed;
        MaximumGuaranteed = maximumGuaranteed;
        Value = value;
        Row = row;
        MinimumFromEquation = minimumFromEquation;
        MaximumFromEquation = maximumFromEquation;
        MinimumGuaranteedFromEquation =  minimumGuaranteedFromEquation;
        MaximumGuaranteedFromEquation =  maximumGuaranteedFromEquation;
        LowerLimitFromEquation = lowerLimitFromEquation;
        UpperLimitFromEquation = upperLimitFromEquation;
        TargetFromEquation = targetFromEquation;
        SupplyFromEquation = supplyFromEquation;
        CalculatedValue = calculatedValue;
        ErrorOnRow = errorOnRow;
        Target = target;
        SwingMinimum = swingMinimum;
        SwingMaximum = swingMaximum;
        ValueForSwing = valueForSwing;
        LimitsCommandId = limitsCommandId;
        MinMaxCommandId = minMaxCommandId;
        MinMaxGuaranteedCommandId = minMaxGuaranteedCommandId;
        IsLimitsFrameworkValueOverwritten = isLimitsFrameworkValueOverwritten;
        IsMinMaxFrameworkValueOverwritten = isMinMaxFrameworkValueOverwritten;
        IsMinMaxGuaranteedFrameworkValueOverwritten = isMinMaxGuaranteedFrameworkValueOverwritten;
        HasPushPullData = hasPushPullData;
        IsTopLevelRow = isTopLevelRow;
        RootMinimum = rootMinimum;
        RootMaximum = rootMaximum;
        OptimizationType = optimizationType;
    }
    public string FieldName { get; }
    public double? Minimum { get; }
    public double? Maximum { get; }
    public double? LowerLimit { get; }
    public double? UpperLimit { get; }
    /// <summary>
    /// Settable after construction, together with Value, ValueForSwing, the three command ids, the
    /// three overwrite flags, HasPushPullData and IsTopLevelRow; every other property is fixed by
    /// the constructor.
    /// </summary>
    public double? MinimumGuaranteed { get; set; }
    public double? MaximumGuaranteed { get; set; }
    public double? Value { get; set; }
    /// <summary>
    /// Typed as object, so any row type can be carried; nothing here inspects it.
    /// </summary>
    public object Row { get; }
    /// <summary>
    /// A nullable flag: null means the caller gave no information, which is distinct from an
    /// explicit false.
    /// </summary>
    public bool? MinimumFromEquation { get; }
    public bool? MaximumFromEquation { get; }
    public bool? MinimumGuaranteedFromEquation {get;}
    public bool? MaximumGuaranteedFromEquation {get;}
    public bool? LowerLimitFromEquation { get; }
    public bool? UpperLimitFromEquation { get; }
    public bool? TargetFromEquation {get;}
    public bool? SupplyFromEquation { get; }
    public double? CalculatedValue { get; }
    public bool ErrorOnRow { get; }
    public double? Target { get; }
    public double? SwingMinimum { get; }
    public double? SwingMaximum { get; }
    public double? ValueForSwing { get; set; }
    /// <summary>
    /// Each command id pairs with the overwrite flag of the same group (limits, min/max, guaranteed
    /// min/max); both default to null and false.
    /// </summary>
    public int? LimitsCommandId { get; set; }
    public int? MinMaxCommandId { get; set; }
    public int? MinMaxGuaranteedCommandId { get; set; }
    public bool IsLimitsFrameworkValueOverwritten { get; set; }
    public bool IsMinMaxFrameworkValueOverwritten { get; set; }
    public bool IsMinMaxGuaranteedFrameworkValueOverwritten { get; set; }
    public bool HasPushPullData { get; set; }
    public bool IsTopLevelRow { get; set; }
    public double? RootMinimum { get; }
    public double? RootMaximum { get; }
    public Domain.Enums.OptimizationType OptimizationType { get; }
}
