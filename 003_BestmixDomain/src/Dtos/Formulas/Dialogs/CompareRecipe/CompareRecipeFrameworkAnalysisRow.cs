/*
 * Holds one nutrient's comparison between a source recipe's constraint values and a framework's,
 * plus the differences between them, as a change-notifying row; a matching observable collection
 * type follows. A row is built from a ListNutrient and a value type. SetSourceNutrientConstraint
 * then fills decimals, unit and the source min/max and limits, and SetSourceValues fills the
 * analysis values. SetFrameworkNutrientConstraint copies one framework pair chosen by restore mode
 * and recomputes all four differences through SetDifferences. Differences are derived from
 * whatever source and framework values the row holds at that moment, so the source side has to be
 * set before the framework call, and calling SetDifferences again refreshes them after later
 * edits.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeFrameworkAnalysisRow : OverwritableObject
{
    /// <summary>
    /// Backing fields for the notifying properties below; the difference fields at the end hold
    /// values derived by the SetDifferences helpers.
    /// </summary>
    private int _numberOfDecimals;
    private int _nutrientId;
    private string _nutrientCode;
    private string _nutrientDescription;
    private string _nutrientExtendedDescription;
    private string _nutrientUnitName;
    private string _constraintTypeDisplayValue;
    private double? _sourceValue;
    private double? _sourceProductValue;
    private string _frameworkDisplayValue;
    private double? _sourceVisualMinimum;
    private double? _sourceVisualMaximum;
    private double? _sourceVisualLowerLimit;
    private double? _sourceVisualUpperLimit;
    private double? _frameworkVisualMinimum;
    private double? _frameworkVisualMaximum;
    private double? _frameworkVisualLowerLimit;
    private double? _frameworkVisualUpperLimit;
    private double? _visualMinimumDifference;
    private double? _visualMinimumDifferencePerc;
    private double? _visualMaximumDifference;
    private double? _visualMaximumDifferencePerc;
    private double? _visualLowerLimitDifference;
    private double? _visualLowerLimitDifferencePerc;
    private double? _visualUpperLimitDifference;
    private double? _visualUpperLimitDifferencePerc;
    
    /// <summary>
    /// Newtonsoft.Json uses this parameterless constructor to create an empty row and then assigns
    /// the public properties; until then every nullable value is null and NumberOfDecimals is zero.
    /// </summary>
    [JsonConstructor]
    public CompareRecipeFrameworkAnalysisRow()
    {
    }

    /// <summary>
    /// Copies identity and text from the nutrient and the value type's display text; unit name and
    /// decimals stay unset until SetSourceNutrientConstraint supplies them. Both arguments are
    /// dereferenced, so neither may be null.
    /// </summary>
    public CompareRecipeFrameworkAnalysisRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType)
    {
        NutrientId = nutrient.Id;
        NutrientCode = nutrient.Code;
        NutrientDescription = nutrient.DescriptionText;
        NutrientExtendedDescription = nutrient.ExtendedDescriptionText;
        ConstraintTypeDisplayValue = nutrientValueType.DisplayValue;
    }

    public int NumberOfDecimals
    {
        get => _numberOfDecimals;
        set
        {
            // Integer and difference setters skip the notification when nothing changes, so
            // assigning the same decimals count raises no event.
            if (_numberOfDecimals == value) return;
            _numberOfDecimals = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }

    [DomainKeyField(1)]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value) return;
            _nutrientId = value;
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    public string NutrientCode
    {
        get => _nutrientCode;
        set
        {
            // Text setters compare ignoring case, so a change that only alters casing, e.g. "mg"
            // to "MG", is neither stored nor announced; the same holds for the other string
            // properties.
            if (string.Equals(_nutrientCode, value, StringComparison.OrdinalIgnoreCase)) return;
            _nutrientCode = value;
            NotifyOfPropertyChange(nameof(NutrientCode));
        }
    }

    public string NutrientDescription
    {
        get => _nutrientDescription;
        set
        {
            if (string.Equals(_nutrientDescription, value, StringComparison.OrdinalIgnoreCase)) return;
            _nutrientDescription = value;
            NotifyOfPropertyChange(nameof(NutrientDescription));
        }
    }
    
    public string NutrientExtendedDescription
    {
        get => _nutrientExtendedDescription;
        set
        {
            if (string.Equals(_nutrientExtendedDescription, value, StringComparison.OrdinalIgnoreCase)) return;
            _nutrientExtendedDescription = value;
            NotifyOfPropertyChange(nameof(NutrientExtendedDescription));
        }
    }
    
    public string NutrientUnitName
    {
        get => _nutrientUnitName;
        set
        {
            if (string.Equals(_nutrientUnitName, value, StringComparison.OrdinalIgnoreCase)) return;
            _nutrientUnitName = value;
            NotifyOfPropertyChange(nameof(NutrientUnitName));
        }
    }
    
    public string ConstraintTypeDisplayValue
    {
        get => _constraintTypeDisplayValue;
        set
        {
            if (string.Equals(_constraintTypeDisplayValue, value, StringComparison.OrdinalIgnoreCase)) return;
            _constraintTypeDisplayValue = value;
            NotifyOfPropertyChange(nameof(ConstraintTypeDisplayValue));
        }
    }

    /// <summary>
    /// Decimals and unit are written before the null check, so a row with no source constraint
    /// still gets its formatting data; the row itself is returned so the call can be chained after
    /// the constructor.
    /// </summary>
    public CompareRecipeFrameworkAnalysisRow SetSourceNutrientConstraint(NutrientConstraint sourceNutrientConstraint, int numberOfDecimals, string nutrientUnitName)
    {
        NumberOfDecimals = numberOfDecimals;
        NutrientUnitName = nutrientUnitName;
        
        if (sourceNutrientConstraint == null) return this;
        
        // Source min/max are copied only when no min/max command id is set, or when one is set but
        // its framework value was overwritten; otherwise they keep their prior value, null on a
        // new row. Example: MinMaxCommandId 5 with the overwrite flag false skips this block,
        // while LimitsCommandId null still lets the limits below be copied.
        if (!sourceNutrientConstraint.MinMaxCommandId.HasValue || sourceNutrientConstraint.IsMinMaxFrameworkValueOverwritten)
        {
            SourceVisualMinimum = sourceNutrientConstraint.VisualMinimum;
            SourceVisualMaximum = sourceNutrientConstraint.VisualMaximum;
        }
        
        // Same rule applied independently to the lower and upper limits, using the limits command
        // id and its own overwrite flag.
        if (!sourceNutrientConstraint.LimitsCommandId.HasValue || sourceNutrientConstraint.IsLimitsFrameworkValueOverwritten)
        {
            SourceVisualLowerLimit = sourceNutrientConstraint.VisualLowerLimit;
            SourceVisualUpperLimit = sourceNutrientConstraint.VisualUpperLimit;
        }

        return this;
    }
    
    public void SetSourceValues(AnalysisDisplayValue displayValueOnType, AnalysisDisplayValue displaySupplyValueOnType, double? productDisplayValue)
    {
        // Prefers the supply value; when the supply side yields null the value of
        // displayValueOnType is used, so that argument must be non-null whenever the supply side
        // gives nothing.
        SourceValue = displaySupplyValueOnType?.Value ?? displayValueOnType.Value;
        SourceProductValue = productDisplayValue;
    }

    public void SetFrameworkNutrientConstraint(NutrientConstraint frameworkNutrientConstraint, FormulaPushPullRestoreMode formulaPushPullRestoreMode, string frameworkDisplayValue)
    {
        // A null framework constraint returns before anything is touched, so FrameworkDisplayValue
        // and the differences keep their previous values.
        if (frameworkNutrientConstraint == null) return;
        
        FrameworkDisplayValue = frameworkDisplayValue;

        // Only the pair matching the restore mode is copied: RestoreMinMax fills framework
        // min/max, RestoreLimits fills the limits, and any other mode copies nothing yet still
        // recomputes the differences. The pair not copied stays as before, null on a new row.
        if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
        {
            FrameworkVisualMinimum = frameworkNutrientConstraint.VisualMinimum;
            FrameworkVisualMaximum = frameworkNutrientConstraint.VisualMaximum;
        }
        else if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLimits)
        {
            FrameworkVisualLowerLimit = frameworkNutrientConstraint.VisualLowerLimit;
            FrameworkVisualUpperLimit = frameworkNutrientConstraint.VisualUpperLimit;
        }
        
        // Recomputes all four pairs, not just the one just copied, so pairs whose framework side
        // was never set are recomputed against null too.
        SetDifferences();
    }
    
    public double? SourceValue
    {
        get => _sourceValue;
        set
        {
            // Source and framework value setters store and notify on every assignment, even when
            // the value is unchanged, unlike the difference setters below.
            _sourceValue = value;
            NotifyOfPropertyChange(nameof(SourceValue));
        }
    }
    
    public double? SourceProductValue
    {
        get => _sourceProductValue;
        set
        {
            _sourceProductValue = value;
            NotifyOfPropertyChange(nameof(SourceProductValue));
        }
    }
    
    public string FrameworkDisplayValue
    {
        get => _frameworkDisplayValue;
        set
        {
            if (string.Equals(_frameworkDisplayValue, value, StringComparison.OrdinalIgnoreCase)) return;
            _frameworkDisplayValue = value;
            NotifyOfPropertyChange(nameof(FrameworkDisplayValue));
        }
    }
    
    public double? SourceVisualMinimum
    {
        get => _sourceVisualMinimum;
        set
        {
            _sourceVisualMinimum = value;
            NotifyOfPropertyChange(nameof(SourceVisualMinimum));
        }
    }
        
    public double? SourceVisualMaximum
    {
        get => _sourceVisualMaximum;
        set
        {
            _sourceVisualMaximum = value;
            NotifyOfPropertyChange(nameof(SourceVisualMaximum));
        }
    }
    
    public double? SourceVisualLowerLimit
    {
        get => _sourceVisualLowerLimit;
        set
        {
            _sourceVisualLowerLimit = value;
            NotifyOfPropertyChange(nameof(SourceVisualLowerLimit));
        }
    }
    
    public double? SourceVisualUpperLimit
    {
        get => _sourceVisualUpperLimit;
        set
        {
            _sourceVisualUpperLimit = value;
            NotifyOfPropertyChange(nameof(SourceVisualUpperLimit));
        }
    }
    
    public double? FrameworkVisualMinimum
    {
        get => _frameworkVisualMinimum;
        set
        {
            _frameworkVisualMinimum = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualMinimum));
        }
    }
        
    public double? FrameworkVisualMaximum
    {
        get => _frameworkVisualMaximum;
        set
        {
            _frameworkVisualMaximum = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualMaximum));
        }
    }
    
    public double? FrameworkVisualLowerLimit
    {
        get => _frameworkVisualLowerLimit;
        set
        {
            _frameworkVisualLowerLimit = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualLowerLimit));
        }
    }
    
    public double? FrameworkVisualUpperLimit
    {
        get => _frameworkVisualUpperLimit;
        set
        {
            _frameworkVisualUpperLimit = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualUpperLimit));
        }
    }
    
    /// <summary>
    /// Each helper passes the source value first and the framework value second to
    /// CompareDifferenceHelper.CalculateDifferences and stores its DifferenceValue and
    /// DifferencePerc; the call order does not matter because each helper writes separate
    /// properties.
    /// </summary>
    public void SetDifferences()
    {
        SetDifferencesMinimum(SourceVisualMinimum, FrameworkVisualMinimum);
        SetDifferencesMaximum(SourceVisualMaximum, FrameworkVisualMaximum);
        SetDifferencesLowerLimit(SourceVisualLowerLimit, FrameworkVisualLowerLimit);
        SetDifferencesUpperLimit(SourceVisualUpperLimit, FrameworkVisualUpperLimit);
    }

    public double? VisualMinimumDifference
    {
        get => _visualMinimumDifference;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a number as different,
            // so the event fires only when the value or its presence changes.
            if (Nullable.Equals(_visualMinimumDifference, value)) return;
            _visualMinimumDifference = value;
            NotifyOfPropertyChange(nameof(VisualMinimumDifference));
        }
    }
    
    public double? VisualMinimumDifferencePerc
    {
        get => _visualMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualMinimumDifferencePerc, value)) return;
            _visualMinimumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
        }
    }

    private void SetDifferencesMinimum(double? valueSource, double? valueTarget)
    {
        var diff = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        VisualMinimumDifference = diff.DifferenceValue;
        VisualMinimumDifferencePerc = diff.DifferencePerc;
    }
    
    public double? VisualMaximumDifference
    {
        get => _visualMaximumDifference;
        set
        {
            if (Nullable.Equals(_visualMaximumDifference, value)) return;
            _visualMaximumDifference = value;
            NotifyOfPropertyChange(nameof(VisualMaximumDifference));
        }
    }

    public double? VisualMaximumDifferencePerc
    {
        get => _visualMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualMaximumDifferencePerc, value)) return;
            _visualMaximumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
        }
    }

    private void SetDifferencesMaximum(double? valueSource, double? valueTarget)
    {
        var diff = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        VisualMaximumDifference = diff.DifferenceValue;
        VisualMaximumDifferencePerc = diff.DifferencePerc;
    }
    
    public double? VisualLowerLimitDifference
    {
        get => _visualLowerLimitDifference;
        set
        {
            if (Nullable.Equals(_visualLowerLimitDifference, value)) return;
            _visualLowerLimitDifference = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
        }
    }
    
    public double? VisualLowerLimitDifferencePerc
    {
        get => _visualLowerLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualLowerLimitDifferencePerc, value)) return;
            _visualLowerLimitDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
        }
    }

    private void SetDifferencesLowerLimit(double? valueSource, double? valueTarget)
    {
        var diff = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        VisualLowerLimitDifference = diff.DifferenceValue;
        VisualLowerLimitDifferencePerc = diff.DifferencePerc;
    }
    
    public double? VisualUpperLimitDifference
    {
        get => _visualUpperLimitDifference;
        set
        {
            if (Nullable.Equals(_visualUpperLimitDifference, value)) return;
            _visualUpperLimitDifference = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
        }
    }

    public double? VisualUpperLimitDifferencePerc
    {
        get => _visualUpperLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualUpperLimitDifferencePerc, value)) return;
            _visualUpperLimitDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
        }
    }
    
    /// <summary>
    /// Like the other three helpers, this overwrites both its difference properties on every call,
    /// so after a recompute they always match the current source and framework values.
    /// </summary>
    private void SetDifferencesUpperLimit(double? valueSource, double? valueTarget)
    {
        var diff = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        VisualUpperLimitDifference = diff.DifferenceValue;
        VisualUpperLimitDifferencePerc = diff.DifferencePerc;
    }
}

/// <summary>
/// Collection type for the rows above; the sequence constructor adds items through the base class's
/// AddRange, and the parameterless one starts empty.
/// </summary>
public class CompareRecipeFrameworkAnalysisRowCollection : NorrorelObservableCollection<CompareRecipeFrameworkAnalysisRow>
{
    public CompareRecipeFrameworkAnalysisRowCollection()
    {
    }

    public CompareRecipeFrameworkAnalysisRowCollection(IEnumerable<CompareRecipeFrameworkAnalysisRow> items)
    {
        AddRange(items);
    }
}
