/*
 * Holds one nutrient line of a flash-report analysis as a change-notifying object. Most numeric
 * fields come in pairs: a raw value and a Visual value, for the analysed value, target, minimum,
 * maximum, lower and upper limit and cost figures, each measured on product, on dry matter or
 * absolute. A NutrientDisplayFormatter turns the Visual numbers into display strings. It is looked
 * up on every read from the unit-system list object named by UnitSystemId, using NutrientId and
 * ReportAnalysisBaseName. Each setter ignores an equal value, stores the new one, then raises
 * notifications for what is derived from it and for itself. Derived properties carry JsonIgnore,
 * so the serialized form holds only ids, names and numbers.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.FlashReport;

/// <summary>
/// GetListObject and NotifyOfPropertyChange are called unqualified and are not declared here, so
/// they come from the OverwritableObjectWithListObjects base. Every id-to-object lookup and every
/// change notification in this class goes through those two members.
/// </summary>
public class FlashReportAnalysisDto:OverwritableObjectWithListObjects, IMetaModelObject
{
    private int _recipeId;
    public int RecipeId
    {
        get => _recipeId;
        set
        {
            // Every setter in this class starts with this same guard. An equal value returns
            // before assignment and before any notification, so re-assigning the current value
            // raises no events. For int the comparison is plain numeric equality.
            if (_recipeId.Equals(value)) return;
            _recipeId = value;
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }
    private int _nutrientId;
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            // NutrientId is one of the three inputs of NutrientDisplayFormatter, and it is also
            // the key for Nutrient. Changing it can therefore alter the resolved nutrient, the
            // formatter, every unit description and every formatted string, and all of these are
            // announced below.
            if (_nutrientId.Equals(value)) return;
            _nutrientId = value;
            // Nutrient is announced only here and not in the UnitSystemId or
            // ReportAnalysisBaseName setters, because its getter reads NutrientId alone.
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitDescription));
            NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
            NotifyOfPropertyChange(nameof(UnitOnVolumeBaseDescription));
            NotifyOfPropertyChange(nameof(UnitAbsoluteDescription));
            #region visual values
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnOnproductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnDryMatterFormatted));
            #endregion
            // The field is assigned before any notification is raised, so a handler that reads any
            // of the derived properties above already sees the new NutrientId. The property's own
            // name is raised last.
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);
    [JsonIgnore]
    public IMultiLanguageTextRead? UnitDescription => NutrientDisplayFormatter?.WeightBaseUnit.Description;

    [JsonIgnore]
    public NutrientDisplayFormatter? NutrientDisplayFormatter =>GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId,ReportAnalysisBaseName);
    private int? _unitSystemId;
    public int? UnitSystemId
    {
        get => _unitSystemId;
        set
        {
            // For int? the guard treats two nulls as equal. Setting null over null raises nothing.
            // Setting 3 over null, or null over 3, counts as a change and raises the full list
            // below.
            if (_unitSystemId.Equals(value)) return;
            _unitSystemId = value;
            // This list matches the NutrientId setter except for Nutrient, which does not depend
            // on the unit system.
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitDescription));
            NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
            NotifyOfPropertyChange(nameof(UnitOnVolumeBaseDescription));
            NotifyOfPropertyChange(nameof(UnitAbsoluteDescription));
            #region visual values
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnOnproductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnDryMatterFormatted));
            #endregion
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }

    private string? _reportAnalysisBaseName;
    public string? ReportAnalysisBaseName
    {
        get => _reportAnalysisBaseName;
        set
        {
            // The comparison is ordinal. A change in letter case alone, or a change from null to
            // an empty string, counts as a new value and re-raises the formatter and every
            // formatted string. Two nulls compare equal.
            if (string.Equals(_reportAnalysisBaseName,value,StringComparison.Ordinal)) return;
            _reportAnalysisBaseName = value;
            // ReportAnalysisBaseName is passed to GetFormatter as its second argument. Changing it
            // can therefore pick a different formatter, and with it different units and decimal
            // counts, for the same nutrient and unit system.
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitDescription));
            NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
            NotifyOfPropertyChange(nameof(UnitOnVolumeBaseDescription));
            NotifyOfPropertyChange(nameof(UnitAbsoluteDescription));
            #region visual values
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnOnproductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnDryMatterFormatted));
            #endregion
            NotifyOfPropertyChange(nameof(ReportAnalysisBaseName));
        }
    }

    [JsonIgnore]
    public IMultiLanguageTextRead? UnitOnWeightBaseDescription => NutrientDisplayFormatter?.WeightBaseUnit.Description;

    [JsonIgnore]
    public IMultiLanguageTextRead? UnitOnVolumeBaseDescription => NutrientDisplayFormatter?.VolumeBaseUnit?.Description;
    [JsonIgnore]
    public IMultiLanguageTextRead? UnitAbsoluteDescription => NutrientDisplayFormatter?.AbsoluteUnit?.Description;
    private double? _valueOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueOnDryMatter
    {
        get => _valueOnDryMatter;
        set
        {
            // Nullable double equality uses double.Equals. NaN compares equal to NaN, and 0.0
            // equal to -0.0, so assigning either over its counterpart is treated as no change and
            // raises nothing.
            if (_valueOnDryMatter.Equals(value)) return;
            _valueOnDryMatter = value;
            // HasValue reads this field, so the flag is re-raised with every real change. The same
            // holds for the other two raw values HasValue checks.
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ValueOnDryMatter));
        }
    }
    private double? _visualValueOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualValueOnDryMatter
    {
        get => _visualValueOnDryMatter;
        set
        {
            if (_visualValueOnDryMatter.Equals(value)) return;
            _visualValueOnDryMatter = value;
            // The visual setters announce only their formatted string, not the Has flags. Those
            // flags read the raw values alone.
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatter));
        }
    }
    [JsonIgnore]
    public string? VisualValueOnDryMatterFormatted => VisualValueOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _valueOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueOnProduct
    {
        get => _valueOnProduct;
        set
        {
            // This guard compares through the ValueOnProduct getter rather than the field. The
            // getter returns the field unchanged, so the result is the same.
            if (ValueOnProduct.Equals(value)) return;
            _valueOnProduct = value;
            NotifyOfPropertyChange(nameof(HasValue));
            // ValueOnProduct feeds both HasValue and HasOnProductValue, so both flags are raised
            // before the property's own name.
            NotifyOfPropertyChange(nameof(HasOnProductValue));
            NotifyOfPropertyChange(nameof(ValueOnProduct)); 
        }
    }
    private double? _visualValueOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Value on product (unformatted)")]
    public double? VisualValueOnProduct
    {
        get => _visualValueOnProduct;
        set
        {
            if (_visualValueOnProduct.Equals(value)) return;
            _visualValueOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualValueOnOnproductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnProduct));
        }
    }

    [JsonIgnore]
    [ReportProperty("Value on product (formatted)")]
    public string? VisualValueOnOnproductFormatted => VisualValueOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _valueOnEndProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueOnEndProduct
    {
        get => _valueOnEndProduct;
        set
        {
            if (_valueOnEndProduct.Equals(value)) return;
            _valueOnEndProduct = value;
            // No flag is raised here, because HasValue and HasOnProductValue do not read
            // ValueOnEndProduct. Setting only end-product values leaves HasValue false.
            NotifyOfPropertyChange(nameof(ValueOnEndProduct));
        }
    }
    private double? _visualValueOnEndProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualValueOnEndProduct
    {
        get => _visualValueOnEndProduct;
        set
        {
            if (_visualValueOnEndProduct.Equals(value)) return;
            _visualValueOnEndProduct = value;
            // VisualValueOnEndProductFormatted belongs to the formatter-dependent list, so it
            // refreshes both when this value changes and when the nutrient or unit system changes.
            NotifyOfPropertyChange(nameof(VisualValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(VisualValueOnEndProduct));
        }
    }
    [JsonIgnore]
    public string? VisualValueOnEndProductFormatted => VisualValueOnEndProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _valueAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueAbsolute
    {
        get => _valueAbsolute;
        set
        {
            if (_valueAbsolute.Equals(value)) return;
            _valueAbsolute = value;
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ValueAbsolute));
        }
    }
    private double? _visualValueAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualValueAbsolute
    {
        get => _visualValueAbsolute;
        set
        {
            if (_visualValueAbsolute.Equals(value)) return;
            _visualValueAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualValueAbsolute));
        }
    }
    [JsonIgnore]
    public string? VisualValueAbsoluteFormatted => VisualValueAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _valueAbsoluteOnEndProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueAbsoluteOnEndProduct
    {
        get => _valueAbsoluteOnEndProduct;
        set
        {
            if (_valueAbsoluteOnEndProduct.Equals(value)) return;
            _valueAbsoluteOnEndProduct = value;
            // Like ValueOnEndProduct, this raw value feeds no flag, so only its own name is
            // raised.
            NotifyOfPropertyChange(nameof(ValueAbsoluteOnEndProduct));
        }
    }
    private double? _visualValueAbsoluteOnEndProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualValueAbsoluteOnEndProduct
    {
        get => _visualValueAbsoluteOnEndProduct;
        set
        {
            if (_visualValueAbsoluteOnEndProduct.Equals(value)) return;
            _visualValueAbsoluteOnEndProduct = value;
            // VisualValueAbsoluteOnEndProduct has no formatted counterpart and is absent from the
            // formatter-dependent lists, so only its own name is raised.
            NotifyOfPropertyChange(nameof(VisualValueAbsoluteOnEndProduct));
        }
    }
    private double? _valueOnDryMatterOnEndProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? ValueOnDryMatterOnEndProduct
    {
        get => _valueOnDryMatterOnEndProduct;
        set
        {
            if (_valueOnDryMatterOnEndProduct.Equals(value)) return;
            _valueOnDryMatterOnEndProduct = value;
            NotifyOfPropertyChange(nameof(ValueOnDryMatterOnEndProduct));
        }
    }
    private double? _visualValueOnDryMatterOnEndProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualValueOnDryMatterOnEndProduct
    {
        get => _visualValueOnDryMatterOnEndProduct;
        set
        {
            if (_visualValueOnDryMatterOnEndProduct.Equals(value)) return;
            _visualValueOnDryMatterOnEndProduct = value;
            // VisualValueOnDryMatterOnEndProduct is also unformatted, so a change here raises its
            // own name and nothing else.
            NotifyOfPropertyChange(nameof(VisualValueOnDryMatterOnEndProduct));
        }
    }
    private string? _constraintTypeName;
    public string? ConstraintTypeName
    {
        get => _constraintTypeName;
        set
        {
            // The same ordinal comparison as ReportAnalysisBaseName applies, so a difference in
            // case is a change. No derived property reads this string, so only its own name is
            // raised.
            if (string.Equals(_constraintTypeName, value,
                    StringComparison.Ordinal))
                return;
            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }
    private double? _targetAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? TargetAbsolute
    {
        get => _targetAbsolute;
        set
        {
            // TargetAbsolute feeds HasConstraint but not HasOnProductConstraint, which reads only
            // the five on-product fields. The guard reads through the getter, which returns the
            // field.
            if (TargetAbsolute.Equals(value)) return;
            _targetAbsolute = value;
            // All fifteen minimum, maximum, lower limit, upper limit and target fields raise
            // HasConstraint on change, because the flag reads every one of them.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(TargetAbsolute));
        }
    }
    private double? _visualTargetAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualTargetAbsolute
    {
        get => _visualTargetAbsolute;
        set
        {
            if (_visualTargetAbsolute.Equals(value)) return;
            _visualTargetAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualTargetAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetAbsolute));
        }
    }
    [JsonIgnore]
    public string? VisualTargetAbsoluteFormatted => VisualTargetAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _targetOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? TargetOnProduct
    {
        get => _targetOnProduct;
        set
        {
            if (_targetOnProduct.Equals(value)) return;
            _targetOnProduct = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            // The five on-product constraint fields raise HasOnProductConstraint as well as
            // HasConstraint. Target, minimum, maximum, lower limit and upper limit on product each
            // do this.
            NotifyOfPropertyChange(nameof(HasOnProductConstraint));
            NotifyOfPropertyChange(nameof(TargetOnProduct));
        }
    }
    private double? _visualTargetOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Target value on product (unformatted)")]
    public double? VisualTargetOnProduct
    {
        get => _visualTargetOnProduct;
        set
        {
            if (_visualTargetOnProduct.Equals(value)) return;
            _visualTargetOnProduct = value;
            // VisualTargetOnProduct and its formatted string are the report's target pair. The
            // formatted one uses weight-base decimals like the other on-product strings.
            NotifyOfPropertyChange(nameof(VisualTargetOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnProduct));
        }
    }
    [JsonIgnore]
    [ReportProperty("Target value on product (formatted)")]
    public string? VisualTargetOnProductFormatted => VisualTargetOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _targetOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? TargetOnDryMatter
    {
        get => _targetOnDryMatter;
        set
        {
            if (_targetOnDryMatter.Equals(value)) return;
            _targetOnDryMatter = value;
            // Dry-matter constraint fields affect only HasConstraint. Setting just
            // TargetOnDryMatter to 5 makes HasConstraint true while HasOnProductConstraint stays
            // false.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(TargetOnDryMatter));
        }
    }
    private double? _visualTargetOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualTargetOnDryMatter
    {
        get => _visualTargetOnDryMatter;
        set
        {
            if (_visualTargetOnDryMatter.Equals(value)) return;
            _visualTargetOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualTargetOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualTargetOnDryMatter));
        }
    }
    [JsonIgnore]
    public string? VisualTargetOnDryMatterFormatted => VisualTargetOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _minimumAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MinimumAbsolute
    {
        get => _minimumAbsolute;
        set
        {
            // As with TargetAbsolute, this guard compares through the getter, which returns the
            // field unchanged.
            if (MinimumAbsolute.Equals(value)) return;
            _minimumAbsolute = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(MinimumAbsolute));
        }
    }
    private double? _visualMinimumAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualMinimumAbsolute
    {
        get => _visualMinimumAbsolute;
        set
        {
            if (_visualMinimumAbsolute.Equals(value)) return;
            _visualMinimumAbsolute = value;
            // Each Visual constraint setter raises its matching formatted string. The same string
            // is also raised from the three formatter-input setters, so it stays current from
            // either side.
            NotifyOfPropertyChange(nameof(VisualMinimumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumAbsolute));
        }
    }
    /// <summary>
    /// The absolute minimum string uses the absolute decimal count, matching the other Absolute
    /// strings.
    /// </summary>
    [JsonIgnore]
    public string? VisualMinimumAbsoluteFormatted => VisualMinimumAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _minimumOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MinimumOnProduct
    {
        get => _minimumOnProduct;
        set
        {
            if (_minimumOnProduct.Equals(value)) return;
            _minimumOnProduct = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            // Raising HasOnProductConstraint here keeps views bound to that flag in step when a
            // minimum on product appears or is cleared to null.
            NotifyOfPropertyChange(nameof(HasOnProductConstraint));
            NotifyOfPropertyChange(nameof(MinimumOnProduct));
        }
    }
    private double? _visualMinimumOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Minimum value on product (unformatted)")]
    public double? VisualMinimumOnProduct
    {
        get => _visualMinimumOnProduct;
        set
        {
            if (_visualMinimumOnProduct.Equals(value)) return;
            _visualMinimumOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualMinimumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnProduct));
        }
    }
    [JsonIgnore]
    [ReportProperty("Minimum value on product (formatted)")]
    public string? VisualMinimumOnProductFormatted => VisualMinimumOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _minimumOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MinimumOnDryMatter
    {
        get => _minimumOnDryMatter;
        set
        {
            if (_minimumOnDryMatter.Equals(value)) return;
            _minimumOnDryMatter = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(MinimumOnDryMatter));
        }
    }
    private double? _visualMinimumOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualMinimumOnDryMatter
    {
        get => _visualMinimumOnDryMatter;
        set
        {
            if (_visualMinimumOnDryMatter.Equals(value)) return;
            _visualMinimumOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualMinimumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMinimumOnDryMatter));
        }
    }
    [JsonIgnore]
    public string? VisualMinimumOnDryMatterFormatted => VisualMinimumOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _maximumAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MaximumAbsolute
    {
        get => _maximumAbsolute;
        set
        {
            if (_maximumAbsolute.Equals(value)) return;
            _maximumAbsolute = value;
            // The maximum fields follow the same rule as the minimum fields. The absolute and
            // dry-matter ones raise HasConstraint only, and the on-product one raises both flags.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(MaximumAbsolute));
        }
    }
    private double? _visualMaximumAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualMaximumAbsolute
    {
        get => _visualMaximumAbsolute;
        set
        {
            if (_visualMaximumAbsolute.Equals(value)) return;
            _visualMaximumAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualMaximumAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumAbsolute));
        }
    }
    [JsonIgnore]
    public string? VisualMaximumAbsoluteFormatted => VisualMaximumAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _maximumOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MaximumOnProduct
    {
        get => _maximumOnProduct;
        set
        {
            if (_maximumOnProduct.Equals(value)) return;
            _maximumOnProduct = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(HasOnProductConstraint));
            NotifyOfPropertyChange(nameof(MaximumOnProduct));
        }
    }
    private double? _visualMaximumOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Maximum value on product (unformatted)")]
    public double? VisualMaximumOnProduct
    {
        get => _visualMaximumOnProduct;
        set
        {
            if (_visualMaximumOnProduct.Equals(value)) return;
            _visualMaximumOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualMaximumOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnProduct));
        }
    }
    [JsonIgnore]
    [ReportProperty("Maximum value on product (formatted)")]
    public string? VisualMaximumOnProductFormatted => VisualMaximumOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _maximumOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? MaximumOnDryMatter
    {
        get => _maximumOnDryMatter;
        set
        {
            if (_maximumOnDryMatter.Equals(value)) return;
            _maximumOnDryMatter = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(MaximumOnDryMatter));
        }
    }
    private double? _visualMaximumOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualMaximumOnDryMatter
    {
        get => _visualMaximumOnDryMatter;
        set
        {
            if (_visualMaximumOnDryMatter.Equals(value)) return;
            _visualMaximumOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualMaximumOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualMaximumOnDryMatter));
        }
    }
    [JsonIgnore]
    public string? VisualMaximumOnDryMatterFormatted => VisualMaximumOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _lowerLimitAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? LowerLimitAbsolute
    {
        get => _lowerLimitAbsolute;
        set
        {
            if (_lowerLimitAbsolute.Equals(value)) return;
            _lowerLimitAbsolute = value;
            // The lower limit fields count toward HasConstraint just as minimum and maximum do, so
            // a lone lower limit is enough to make the flag true.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(LowerLimitAbsolute));
        }
    }
    private double? _visualLowerLimitAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualLowerLimitAbsolute
    {
        get => _visualLowerLimitAbsolute;
        set
        {
            if (_visualLowerLimitAbsolute.Equals(value)) return;
            _visualLowerLimitAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitAbsolute));
        }
    }
    [JsonIgnore]
    public string? VisualLowerLimitAbsoluteFormatted => VisualLowerLimitAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _lowerLimitOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? LowerLimitOnProduct
    {
        get => _lowerLimitOnProduct;
        set
        {
            if (_lowerLimitOnProduct.Equals(value)) return;
            _lowerLimitOnProduct = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            // LowerLimitOnProduct is one of the five fields HasOnProductConstraint reads, so both
            // flags are raised.
            NotifyOfPropertyChange(nameof(HasOnProductConstraint));
            NotifyOfPropertyChange(nameof(LowerLimitOnProduct));
        }
    }
    private double? _visualLowerLimitOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Lower limit value on product (unformatted)")]
    public double? VisualLowerLimitOnProduct
    {
        get => _visualLowerLimitOnProduct;
        set
        {
            if (_visualLowerLimitOnProduct.Equals(value)) return;
            _visualLowerLimitOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnProduct));
        }
    }
    [JsonIgnore]
    [ReportProperty("Lower limit value on product (formatted)")]
    public string? VisualLowerLimitOnProductFormatted => VisualLowerLimitOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _lowerLimitOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? LowerLimitOnDryMatter
    {
        get => _lowerLimitOnDryMatter;
        set
        {
            if (_lowerLimitOnDryMatter.Equals(value)) return;
            _lowerLimitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(LowerLimitOnDryMatter));
        }
    }
    private double? _visualLowerLimitOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualLowerLimitOnDryMatter
    {
        get => _visualLowerLimitOnDryMatter;
        set
        {
            if (_visualLowerLimitOnDryMatter.Equals(value)) return;
            _visualLowerLimitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualLowerLimitOnDryMatter));
        }
    }
    [JsonIgnore]
    public string? VisualLowerLimitOnDryMatterFormatted => VisualLowerLimitOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _upperLimitAbsolute;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? UpperLimitAbsolute
    {
        get => _upperLimitAbsolute;
        set
        {
            if (_upperLimitAbsolute.Equals(value)) return;
            _upperLimitAbsolute = value;
            // The upper limit fields complete the fifteen HasConstraint inputs. Their setters
            // repeat the lower-limit pattern.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(UpperLimitAbsolute));
        }
    }
    private double? _visualUpperLimitAbsolute;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualUpperLimitAbsolute
    {
        get => _visualUpperLimitAbsolute;
        set
        {
            if (_visualUpperLimitAbsolute.Equals(value)) return;
            _visualUpperLimitAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitAbsolute));
        }
    }
    [JsonIgnore]
    public string? VisualUpperLimitAbsoluteFormatted => VisualUpperLimitAbsolute.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
    private double? _upperLimitOnProduct;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? UpperLimitOnProduct
    {
        get => _upperLimitOnProduct;
        set
        {
            if (_upperLimitOnProduct.Equals(value)) return;
            _upperLimitOnProduct = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            // UpperLimitOnProduct raises both constraint flags, like the other on-product
            // constraint fields.
            NotifyOfPropertyChange(nameof(HasOnProductConstraint));
            NotifyOfPropertyChange(nameof(UpperLimitOnProduct));
        }
    }
    private double? _visualUpperLimitOnProduct;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    [ReportProperty("Upper limit value on product (unformatted)")]
    public double? VisualUpperLimitOnProduct
    {
        get => _visualUpperLimitOnProduct;
        set
        {
            if (_visualUpperLimitOnProduct.Equals(value)) return;
            _visualUpperLimitOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnProductFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnProduct));
        }
    }
    [JsonIgnore]
    [ReportProperty("Upper limit value on product (formatted)")]
    public string? VisualUpperLimitOnProductFormatted => VisualUpperLimitOnProduct.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private double? _upperLimitOnDryMatter;
    /// <summary>
    /// This is the value provided by the Optimization core
    /// </summary>
    public double? UpperLimitOnDryMatter
    {
        get => _upperLimitOnDryMatter;
        set
        {
            if (_upperLimitOnDryMatter.Equals(value)) return;
            _upperLimitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange(nameof(UpperLimitOnDryMatter));
        }
    }
    private double? _visualUpperLimitOnDryMatter;
    /// <summary>
    /// This is the value that is shown to the user and converted to a UnitsAndDecimals.
    /// </summary>
    public double? VisualUpperLimitOnDryMatter
    {
        get => _visualUpperLimitOnDryMatter;
        set
        {
            if (_visualUpperLimitOnDryMatter.Equals(value)) return;
            _visualUpperLimitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(VisualUpperLimitOnDryMatter));
        }
    }
    /// <summary>
    /// This is the last of the nineteen formatted strings that are refreshed by the NutrientId,
    /// UnitSystemId and ReportAnalysisBaseName setters.
    /// </summary>
    [JsonIgnore]
    public string? VisualUpperLimitOnDryMatterFormatted => VisualUpperLimitOnDryMatter.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
    private int? _limitTypeId;
    public int? LimitTypeId
    {
        get => _limitTypeId;
        set
        {
            // LimitTypeId is a plain nullable id. No derived property in this class reads it, so
            // only its own name is raised.
            if (_limitTypeId.Equals(value)) return;
            _limitTypeId = value;
            NotifyOfPropertyChange(nameof(LimitTypeId));
        }
    }
    private double? _rootMinimum;
    public double? RootMinimum
    {
        get => _rootMinimum;
        set
        {
            // The root minimum and maximum pairs have no formatted strings and feed no flag. Their
            // setters raise only their own names.
            if (_rootMinimum.Equals(value)) return;
            _rootMinimum = value;
            NotifyOfPropertyChange(nameof(RootMinimum));
        }
    }
    private double? _visualRootMinimum;
    public double? VisualRootMinimum
    {
        get => _visualRootMinimum;
        set
        {
            if (_visualRootMinimum.Equals(value)) return;
            _visualRootMinimum = value;
            NotifyOfPropertyChange(nameof(VisualRootMinimum));
        }
    }
    private double? _rootMaximum;
    public double? RootMaximum
    {
        get => _rootMaximum;
        set
        {
            // This guard compares through the RootMaximum getter, which returns the field, so it
            // behaves like the field comparisons.
            if (RootMaximum.Equals(value)) return;
            _rootMaximum = value;
            NotifyOfPropertyChange(nameof(RootMaximum));
        }
    }
    private double? _visualRootMaximum;
    public double? VisualRootMaximum
    {
        get => _visualRootMaximum;
        set
        {
            if (_visualRootMaximum.Equals(value)) return;
            _visualRootMaximum = value;
            NotifyOfPropertyChange(nameof(VisualRootMaximum));
        }
    }
    private int? _sequence;
    public int? Sequence
    {
        get => _sequence;
        set
        {
            // Sequence is a nullable int with the getter-based guard. Null over null raises
            // nothing.
            if (Sequence.Equals(value)) return;
            _sequence = value;
            NotifyOfPropertyChange(nameof(Sequence));
        }
    }
    private int? _sensitivityCurrencyId;
    public int? SensitivityCurrencyId
    {
        get => _sensitivityCurrencyId;
        set
        {
            // SensitivityCurrency is resolved from this id, so the resolved currency is announced
            // before the id itself.
            if (SensitivityCurrencyId.Equals(value)) return;
            _sensitivityCurrencyId = value;
            NotifyOfPropertyChange(nameof(SensitivityCurrency));
            NotifyOfPropertyChange(nameof(SensitivityCurrencyId));
        }
    }
    [JsonIgnore]
    public ListUnit? SensitivityCurrency => GetListObject<ListUnit>(SensitivityCurrencyId);
    private double? _costUnitOnProduct;
    /// <summary>
    /// The cost figures are nine raw values, each with a Visual twin: unit, from and till, each on
    /// product, absolute and on dry matter. None has a formatted string or feeds a flag.
    /// </summary>
    public double? CostUnitOnProduct
    {
        get => _costUnitOnProduct;
        set
        {
            if (_costUnitOnProduct.Equals(value)) return;
            _costUnitOnProduct = value;
            NotifyOfPropertyChange(nameof(CostUnitOnProduct));
        }
    }
    private double? _visualCostUnitOnProduct;
    public double? VisualCostUnitOnProduct
    {
        get => _visualCostUnitOnProduct;
        set
        {
            if (_visualCostUnitOnProduct.Equals(value)) return;
            _visualCostUnitOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualCostUnitOnProduct));
        }
    }
    private double? _costFromOnProduct;
    public double? CostFromOnProduct
    {
        get => _costFromOnProduct;
        set
        {
            if (_costFromOnProduct.Equals(value)) return;
            _costFromOnProduct = value;
            NotifyOfPropertyChange(nameof(CostFromOnProduct));
        }
    }
    private double? _visualCostFromOnProduct;
    public double? VisualCostFromOnProduct
    {
        get => _visualCostFromOnProduct;
        set
        {
            if (_visualCostFromOnProduct.Equals(value)) return;
            _visualCostFromOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualCostFromOnProduct));
        }
    }
    private double? _costTillOnProduct;
    public double? CostTillOnProduct
    {
        get => _costTillOnProduct;
        set
        {
            if (_costTillOnProduct.Equals(value)) return;
            _costTillOnProduct = value;
            NotifyOfPropertyChange(nameof(CostTillOnProduct));
        }
    }
    private double? _visualCostTillOnProduct;
    public double? VisualCostTillOnProduct
    {
        get => _visualCostTillOnProduct;
        set
        {
            if (_visualCostTillOnProduct.Equals(value)) return;
            _visualCostTillOnProduct = value;
            NotifyOfPropertyChange(nameof(VisualCostTillOnProduct));
        }
    }
    private double? _costUnitAbsolute;
    /// <summary>
    /// The absolute cost pairs follow the same pattern as the on-product ones. Each setter raises
    /// only its own name.
    /// </summary>
    public double? CostUnitAbsolute
    {
        get => _costUnitAbsolute;
        set
        {
            if (_costUnitAbsolute.Equals(value)) return;
            _costUnitAbsolute = value;
            NotifyOfPropertyChange(nameof(CostUnitAbsolute));
        }
    }
    private double? _visualCostUnitAbsolute;
    public double? VisualCostUnitAbsolute
    {
        get => _visualCostUnitAbsolute;
        set
        {
            if (_visualCostUnitAbsolute.Equals(value)) return;
            _visualCostUnitAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualCostUnitAbsolute));
        }
    }
    private double? _costFromAbsolute;
    public double? CostFromAbsolute
    {
        get => _costFromAbsolute;
        set
        {
            if (_costFromAbsolute.Equals(value)) return;
            _costFromAbsolute = value;
            NotifyOfPropertyChange(nameof(CostFromAbsolute));
        }
    }
    private double? _visualCostFromAbsolute;
    public double? VisualCostFromAbsolute
    {
        get => _visualCostFromAbsolute;
        set
        {
            if (_visualCostFromAbsolute.Equals(value)) return;
            _visualCostFromAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualCostFromAbsolute));
        }
    }
    private double? _costTillAbsolute;
    public double? CostTillAbsolute
    {
        get => _costTillAbsolute;
        set
        {
            if (_costTillAbsolute.Equals(value)) return;
            _costTillAbsolute = value;
            NotifyOfPropertyChange(nameof(CostTillAbsolute));
        }
    }
    private double? _visualCostTillAbsolute;
    public double? VisualCostTillAbsolute
    {
        get => _visualCostTillAbsolute;
        set
        {
            if (_visualCostTillAbsolute.Equals(value)) return;
            _visualCostTillAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualCostTillAbsolute));
        }
    }
    private double? _costUnitOnDryMatter;
    /// <summary>
    /// The dry-matter cost pairs complete the nine cost pairs, again with no derived properties.
    /// </summary>
    public double? CostUnitOnDryMatter
    {
        get => _costUnitOnDryMatter;
        set
        {
            if (_costUnitOnDryMatter.Equals(value)) return;
            _costUnitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(CostUnitOnDryMatter));
        }
    }
    private double? _visualCostUnitOnDryMatter;
    public double? VisualCostUnitOnDryMatter
    {
        get => _visualCostUnitOnDryMatter;
        set
        {
            if (_visualCostUnitOnDryMatter.Equals(value)) return;
            _visualCostUnitOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualCostUnitOnDryMatter));
        }
    }
    private double? _costFromOnDryMatter;
    public double? CostFromOnDryMatter
    {
        get => _costFromOnDryMatter;
        set
        {
            if (_costFromOnDryMatter.Equals(value)) return;
            _costFromOnDryMatter = value;
            NotifyOfPropertyChange(nameof(CostFromOnDryMatter));
        }
    }
    private double? _visualCostFromOnDryMatter;
    public double? VisualCostFromOnDryMatter
    {
        get => _visualCostFromOnDryMatter;
        set
        {
            if (_visualCostFromOnDryMatter.Equals(value)) return;
            _visualCostFromOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualCostFromOnDryMatter));
        }
    }
    private double? _costTillOnDryMatter;
    public double? CostTillOnDryMatter
    {
        get => _costTillOnDryMatter;
        set
        {
            if (_costTillOnDryMatter.Equals(value)) return;
            _costTillOnDryMatter = value;
            NotifyOfPropertyChange(nameof(CostTillOnDryMatter));
        }
    }
    private double? _visualCostTillOnDryMatter;
    public double? VisualCostTillOnDryMatter
    {
        get => _visualCostTillOnDryMatter;
        set
        {
            if (_visualCostTillOnDryMatter.Equals(value)) return;
            _visualCostTillOnDryMatter = value;
            NotifyOfPropertyChange(nameof(VisualCostTillOnDryMatter));
        }
    }
    /// <summary>
    /// HasConstraint is true when any of the fifteen constraint fields is non-null. For example,
    /// only MaximumAbsolute = 10 gives true, and all fifteen null gives false. Every one of those
    /// setters raises this flag.
    /// </summary>
    [JsonIgnore]
    public bool HasConstraint => MinimumAbsolute != null || MinimumOnDryMatter != null || MinimumOnProduct != null ||
                                 MaximumAbsolute != null || MaximumOnDryMatter != null || MaximumOnProduct != null ||
                                 LowerLimitAbsolute != null || LowerLimitOnDryMatter != null || LowerLimitOnProduct != null ||
                                 UpperLimitAbsolute != null || UpperLimitOnDryMatter != null || UpperLimitOnProduct != null ||
                                 TargetAbsolute != null || TargetOnDryMatter != null || TargetOnProduct != null;
    [JsonIgnore]
    public bool HasOnProductConstraint => MinimumOnProduct != null || MaximumOnProduct != null || LowerLimitOnProduct != null || UpperLimitOnProduct != null || TargetOnProduct != null;

    [JsonIgnore]
    public bool HasValue => ValueAbsolute != null || ValueOnDryMatter != null || ValueOnProduct != null;
    [JsonIgnore]
    public bool HasOnProductValue => ValueOnProduct != null;
}
