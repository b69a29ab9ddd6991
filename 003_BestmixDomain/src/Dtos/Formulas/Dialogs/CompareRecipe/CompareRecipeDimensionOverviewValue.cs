/*
 * Gathers one row of a recipe-comparison dimension into a single property-change-reporting object,
 * whichever source row type it came from. Each of the five constructors copies from one source row
 * type (composition, consolidated composition, analysis, external constraint or declaration) into
 * the properties that type supplies and leaves all others null. Two constructors also take a
 * string that decides which group of properties receives part of the copied data. Every setter
 * stores into a private field and reports the change by name through the inherited
 * NotifyOfPropertyChange, and most first skip values equal to the stored one.
 * TranslatedConstraintType is derived on each read from TranslatedEnumKey and ConstraintTypeName,
 * so the setters of those two also report it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

/// <summary>
/// Most numbers come in triples: a base value, its ...Difference and its ...DifferencePerc, all
/// nullable. A null means the constructor used did not copy that entry or the source held null.
/// Because the constructors fill different subsets, a consumer must expect any property to be null
/// depending on which row type built the instance.
/// </summary>
public class CompareRecipeDimensionOverviewValue : OverwritableObject
{
    /// <summary>
    /// First lookup argument for TranslatedConstraintType. It is compared ordinally in its setter,
    /// so keys that differ only in case count as different.
    /// </summary>
    private string _translatedEnumKey;

    /// <summary>
    /// Backs ConstraintTypeName, the second lookup argument for TranslatedConstraintType. No
    /// property reads it under any other name.
    /// </summary>
    private string _visualMaterialName;
    /// <summary>
    /// Bound triples for minimum, maximum, lower limit, upper limit and the two swing values. The
    /// analysis constructor maps the source's Constraint* members into these same fields, so they
    /// hold whichever row type supplied them.
    /// </summary>
    private double? _visualMinimum;
    private double? _visualMinimumDifference;
    private double? _visualMinimumDifferencePerc;
    private double? _visualMaximum;
    private double? _visualMaximumDifference;
    private double? _visualMaximumDifferencePerc;
    private double? _visualLowerLimit;
    private double? _visualLowerLimitDifference;
    private double? _visualLowerLimitDifferencePerc;
    private double? _visualUpperLimit;
    private double? _visualUpperLimitDifference;
    private double? _visualUpperLimitDifferencePerc;
    private double? _visualSwingMinimum;
    private double? _visualSwingMinimumDifference;
    private double? _visualSwingMinimumDifferencePerc;
    private double? _visualSwingMaximum;
    private double? _visualSwingMaximumDifference;
    private double? _visualSwingMaximumDifferencePerc;
    /// <summary>
    /// Main and Ratio absolute amounts are separate groups. The external-constraint constructor
    /// fills only one of them per instance, and the composition constructors fill only Main.
    /// </summary>
    private double? _visualAmountAbsoluteMain;
    private double? _visualAmountAbsoluteMainDifference;
    private double? _visualAmountAbsoluteMainDifferencePerc;
    private double? _visualAmountAbsoluteRatio;
    private double? _visualAmountAbsoluteRatioDifference;
    private double? _visualAmountAbsoluteRatioDifferencePerc;
    private double? _visualAmountPercentageMain;
    private double? _visualAmountPercentageMainDifference;
    private double? _visualAmountPercentageMainDifferencePerc;
    /// <summary>
    /// Value and Target are filled only by the analysis and declaration constructors, and only the
    /// declaration one also supplies their differences.
    /// </summary>
    private double? _value;
    private double? _valueDifference;
    private double? _valueDifferencePerc;
    private double? _target;
    private double? _targetDifference;
    private double? _targetDifferencePerc;
    /// <summary>
    /// The count is an int? while its two differences are double?, matching the types copied from
    /// the external-constraint row.
    /// </summary>
    private int? _ingreidentsUsed;
    private double? _ingreidentsUsedDifference;
    private double? _ingreidentsUsedDifferencePerc;
    /// <summary>
    /// All NonWater* and Rehydrated* fields are filled only by the declaration constructor, and the
    /// Rehydrated ones only when its rule name matches.
    /// </summary>
    private double? _nonWater;
    private double? _nonWaterDifference;
    private double? _nonWaterDifferencePerc;
    private double? _rehydratedValue;
    private double? _rehydratedValueDifference;
    private double? _rehydratedValueDifferencePerc;
    private double? _rehydratedMinimum;
    private double? _rehydratedMinimumDifference;
    private double? _rehydratedMinimumDifferencePerc;
    private double? _rehydratedMaximum;
    private double? _rehydratedMaximumDifference;
    private double? _rehydratedMaximumDifferencePerc;
    private double? _nonWaterValue;
    private double? _nonWaterValueDifference;
    private double? _nonWaterValueDifferencePerc;
    private double? _nonWaterValueMinimum;
    private double? _nonWaterValueMinimumDifference;
    private double? _nonWaterValueMinimumDifferencePerc;
    private double? _nonWaterValueMaximum;
    private double? _nonWaterValueMaximumDifference;
    private double? _nonWaterValueMaximumDifferencePerc;
    /// <summary>
    /// Starts as an empty dictionary through the collection expression, so instances from the first
    /// four constructors expose an empty map rather than null. The declaration constructor always
    /// overwrites it, possibly with null.
    /// </summary>
    private Dictionary<int, PriorityData> _priorities = [];

    /// <summary>
    /// Copies key, type name, the Main absolute and percentage amounts and all six bound triples.
    /// Ratio, Value, Target, IngredientsUsed, NonWater and Rehydrated stay null. The source is
    /// dereferenced directly, so a null argument throws NullReferenceException on the first line.
    /// </summary>
    public CompareRecipeDimensionOverviewValue(CompareRecipeDimensionCompositionValue value)
    {
        // Each of these two assignments notifies TranslatedConstraintType, but the translation
        // lookup itself runs only when that property is read.
        TranslatedEnumKey = value.TranslatedEnumKey;
        ConstraintTypeName = value.ConstraintTypeName;
        VisualAmountAbsoluteMain = value.VisualAmountAbsoluteMain;
        VisualAmountAbsoluteMainDifference = value.VisualAmountAbsoluteMainDifference;
        VisualAmountAbsoluteMainDifferencePerc = value.VisualAmountAbsoluteMainDifferencePerc;
        VisualAmountPercentageMain = value.VisualAmountPercentageMain;
        VisualAmountPercentageMainDifference = value.VisualAmountPercentageMainDifference;
        VisualAmountPercentageMainDifferencePerc = value.VisualAmountPercentageMainDifferencePerc;
        VisualMinimum = value.VisualMinimum;
        VisualMinimumDifference = value.VisualMinimumDifference;
        VisualMinimumDifferencePerc = value.VisualMinimumDifferencePerc;
        VisualMaximum = value.VisualMaximum;
        VisualMaximumDifference = value.VisualMaximumDifference;
        VisualMaximumDifferencePerc = value.VisualMaximumDifferencePerc;
        VisualLowerLimit = value.VisualLowerLimit;
        VisualLowerLimitDifference = value.VisualLowerLimitDifference;
        VisualLowerLimitDifferencePerc = value.VisualLowerLimitDifferencePerc;
        VisualUpperLimit = value.VisualUpperLimit;
        VisualUpperLimitDifference = value.VisualUpperLimitDifference;
        VisualUpperLimitDifferencePerc = value.VisualUpperLimitDifferencePerc;
        VisualSwingMinimum = value.VisualSwingMinimum;
        VisualSwingMinimumDifference = value.VisualSwingMinimumDifference;
        VisualSwingMinimumDifferencePerc = value.VisualSwingMinimumDifferencePerc;
        VisualSwingMaximum = value.VisualSwingMaximum;
        VisualSwingMaximumDifference = value.VisualSwingMaximumDifference;
        VisualSwingMaximumDifferencePerc = value.VisualSwingMaximumDifferencePerc;
    }

    /// <summary>
    /// Same mapping as the composition constructor minus both swing triples, so VisualSwingMinimum,
    /// VisualSwingMaximum and their differences stay null here. A null argument throws on first
    /// access.
    /// </summary>
    public CompareRecipeDimensionOverviewValue(CompareRecipeDimensionConsolidatedCompositionValue value)
    {
        TranslatedEnumKey = value.TranslatedEnumKey;
        ConstraintTypeName = value.ConstraintTypeName;
        VisualAmountAbsoluteMain = value.VisualAmountAbsoluteMain;
        VisualAmountAbsoluteMainDifference = value.VisualAmountAbsoluteMainDifference;
        VisualAmountAbsoluteMainDifferencePerc = value.VisualAmountAbsoluteMainDifferencePerc;
        VisualAmountPercentageMain = value.VisualAmountPercentageMain;
        VisualAmountPercentageMainDifference = value.VisualAmountPercentageMainDifference;
        VisualAmountPercentageMainDifferencePerc = value.VisualAmountPercentageMainDifferencePerc;
        VisualMinimum = value.VisualMinimum;
        VisualMinimumDifference = value.VisualMinimumDifference;
        VisualMinimumDifferencePerc = value.VisualMinimumDifferencePerc;
        VisualMaximum = value.VisualMaximum;
        VisualMaximumDifference = value.VisualMaximumDifference;
        VisualMaximumDifferencePerc = value.VisualMaximumDifferencePerc;
        VisualLowerLimit = value.VisualLowerLimit;
        VisualLowerLimitDifference = value.VisualLowerLimitDifference;
        VisualLowerLimitDifferencePerc = value.VisualLowerLimitDifferencePerc;
        VisualUpperLimit = value.VisualUpperLimit;
        VisualUpperLimitDifference = value.VisualUpperLimitDifference;
        VisualUpperLimitDifferencePerc = value.VisualUpperLimitDifferencePerc;
    }

    /// <summary>
    /// The analysis source names its bounds Constraint*, and they land in the Visual* properties so
    /// every row type shows bounds through the same members. Key and type name are not set, so
    /// TranslatedConstraintType performs its lookup with two nulls. A null argument throws.
    /// </summary>
    public CompareRecipeDimensionOverviewValue(CompareRecipeDimensionAnalysisValue value)
    {
        // Only base value and target are copied, so ValueDifference, TargetDifference and their
        // ...DifferencePerc remain null for analysis rows.
        Value = value.ConstraintValue;
        Target = value.ConstraintTarget;
        VisualMinimum = value.ConstraintMinimum;
        VisualMinimumDifference = value.ConstraintMinimumDifference;
        VisualMinimumDifferencePerc = value.ConstraintMinimumDifferencePerc;
        VisualMaximum = value.ConstraintMaximum;
        VisualMaximumDifference = value.ConstraintMaximumDifference;
        VisualMaximumDifferencePerc = value.ConstraintMaximumDifferencePerc;
        VisualLowerLimit = value.ConstraintLowerLimit;
        VisualLowerLimitDifference = value.ConstraintLowerLimitDifference;
        VisualLowerLimitDifferencePerc = value.ConstraintLowerLimitDifferencePerc;
        VisualUpperLimit = value.ConstraintUpperLimit;
        VisualUpperLimitDifference = value.ConstraintUpperLimitDifference;
        VisualUpperLimitDifferencePerc = value.ConstraintUpperLimitDifferencePerc;
        VisualSwingMinimum = value.ConstraintSwingMinimum;
        VisualSwingMinimumDifference = value.ConstraintSwingMinimumDifference;
        VisualSwingMinimumDifferencePerc = value.ConstraintSwingMinimumDifferencePerc;
        VisualSwingMaximum = value.ConstraintSwingMaximum;
        VisualSwingMaximumDifference = value.ConstraintSwingMaximumDifference;
        VisualSwingMaximumDifferencePerc = value.ConstraintSwingMaximumDifferencePerc;
    }

    /// <summary>
    /// The source's single absolute-amount triple is routed by sourceTab into either the Ratio or
    /// the Main group. Its percentage triple always goes to the ...Main properties. A null value
    /// throws, but a null sourceTab is allowed and takes the Main route.
    /// </summary>
    public CompareRecipeDimensionOverviewValue(CompareRecipeDimensionExternalConstraintValue value, string sourceTab)
    {
        TranslatedEnumKey = value.TranslatedEnumKey;
        ConstraintTypeName = value.ConstraintTypeName;
        // The source count is copied into the int? property while its two differences stay
        // double?.
        IngredientsUsed = value.IngredientsUsed;
        IngredientsUsedDifference = value.IngredientsUsedDifference;
        IngredientsUsedDifferencePerc = value.IngredientsUsedDifferencePerc;
        VisualAmountPercentageMain = value.VisualAmountPercentage;
        VisualAmountPercentageMainDifference = value.VisualAmountPercentageDifference;
        VisualAmountPercentageMainDifferencePerc = value.VisualAmountPercentageDifferencePerc;
        VisualMinimum = value.VisualMinimum;
        VisualMinimumDifference = value.VisualMinimumDifference;
        VisualMinimumDifferencePerc = value.VisualMinimumDifferencePerc;
        VisualMaximum = value.VisualMaximum;
        VisualMaximumDifference = value.VisualMaximumDifference;
        VisualMaximumDifferencePerc = value.VisualMaximumDifferencePerc;
        VisualLowerLimit = value.VisualLowerLimit;
        VisualLowerLimitDifference = value.VisualLowerLimitDifference;
        VisualLowerLimitDifferencePerc = value.VisualLowerLimitDifferencePerc;
        VisualUpperLimit = value.VisualUpperLimit;
        VisualUpperLimitDifference = value.VisualUpperLimitDifference;
        VisualUpperLimitDifferencePerc = value.VisualUpperLimitDifferencePerc;
        VisualSwingMinimum = value.VisualSwingMinimum;
        VisualSwingMinimumDifference = value.VisualSwingMinimumDifference;
        VisualSwingMinimumDifferencePerc = value.VisualSwingMinimumDifferencePerc;
        VisualSwingMaximum = value.VisualSwingMaximum;
        VisualSwingMaximumDifference = value.VisualSwingMaximumDifference;
        VisualSwingMaximumDifferencePerc = value.VisualSwingMaximumDifferencePerc;

        // String == compares values ordinally, so only an exact match with ExternalRatio's Name
        // chooses the Ratio group. For example, that tab's name puts the source absolute amount
        // into VisualAmountAbsoluteRatio and leaves VisualAmountAbsoluteMain null. Any other or
        // null tab does the reverse.
        if (sourceTab == CompareRecipeOverviewSourceTab.ExternalRatio.Name)
        {
            VisualAmountAbsoluteRatio = value.VisualAmountAbsolute;
            VisualAmountAbsoluteRatioDifference = value.VisualAmountAbsoluteDifference;
            VisualAmountAbsoluteRatioDifferencePerc = value.VisualAmountAbsoluteDifferencePerc;
        }
        else
        {
            VisualAmountAbsoluteMain = value.VisualAmountAbsolute;
            VisualAmountAbsoluteMainDifference = value.VisualAmountAbsoluteDifference;
            VisualAmountAbsoluteMainDifferencePerc = value.VisualAmountAbsoluteDifferencePerc;
        }
    }

    /// <summary>
    /// This is the only constructor written for a null source. Every ?. then yields null, so all
    /// copied properties end null, including Priorities, which loses its initial empty dictionary.
    /// Key and type name are never set here.
    /// </summary>
    public CompareRecipeDimensionOverviewValue(CompareRecipeDimensionDeclarationValue value, string quidRuleName)
    {
        Value = value?.Value;
        ValueDifference = value?.ValueDifference;
        ValueDifferencePerc = value?.ValueDifferencePerc;
        Target = value?.Target;
        TargetDifference = value?.TargetDifference;
        TargetDifferencePerc = value?.TargetDifferencePerc;

        // The rule name picks the range group. On an exact ordinal match with
        // RehydratedWeightOverTotalRehydratedWeight's Name, the three Rehydrated triples are
        // filled and VisualMinimum and VisualMaximum stay null. Any other or null name copies
        // Minimum and Maximum into the Visual* triples and leaves Rehydrated* null.
        if (quidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
        {
            RehydratedValue = value?.RehydratedValue;
            RehydratedValueDifference = value?.RehydratedValueDifference;
            RehydratedValueDifferencePerc = value?.RehydratedValueDifferencePerc;
            RehydratedMinimum = value?.RehydratedMinimum;
            RehydratedMinimumDifference = value?.RehydratedMinimumDifference;
            RehydratedMinimumDifferencePerc = value?.RehydratedMinimumDifferencePerc;
            RehydratedMaximum = value?.RehydratedMaximum;
            RehydratedMaximumDifference = value?.RehydratedMaximumDifference;
            RehydratedMaximumDifferencePerc = value?.RehydratedMaximumDifferencePerc;
        }
        else
        {
            VisualMinimum = value?.Minimum;
            VisualMinimumDifference = value?.MinimumDifference;
            VisualMinimumDifferencePerc = value?.MinimumDifferencePerc;
            VisualMaximum = value?.Maximum;
            VisualMaximumDifference = value?.MaximumDifference;
            VisualMaximumDifferencePerc = value?.MaximumDifferencePerc;
        }

        // The NonWater groups are copied whichever branch ran above.
        NonWater = value?.NonWater;
        NonWaterDifference = value?.NonWaterDifference;
        NonWaterDifferencePerc = value?.NonWaterDifferencePerc;
        NonWaterValue = value?.NonWaterValue;
        NonWaterValueDifference = value?.NonWaterValueDifference;
        NonWaterValueDifferencePerc = value?.NonWaterValueDifferencePerc;
        NonWaterValueMinimum = value?.NonWaterValueMinimum;
        NonWaterValueMinimumDifference = value?.NonWaterValueMinimumDifference;
        NonWaterValueMinimumDifferencePerc = value?.NonWaterValueMinimumDifferencePerc;
        NonWaterValueMaximum = value?.NonWaterValueMaximum;
        NonWaterValueMaximumDifference = value?.NonWaterValueMaximumDifference;
        NonWaterValueMaximumDifferencePerc = value?.NonWaterValueMaximumDifferencePerc;
        // Stores whatever the source's Priorities returns. A null source or a null map replaces
        // the initial empty dictionary with null, so readers of Priorities must handle null for
        // declaration rows.
        Priorities = value?.Priorities;
    }

    /// <summary>
    /// A change of key changes the input of TranslatedConstraintType, so the setter reports both
    /// names. The static string.Equals treats null and null as equal, so setting null twice reports
    /// nothing.
    /// </summary>
    public string TranslatedEnumKey
    {
        get => _translatedEnumKey;
        set
        {
            // The ordinal comparison means "abc" replacing "ABC" counts as a change and is
            // reported.
            if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal)) return;
            _translatedEnumKey = value;

            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            NotifyOfPropertyChange(nameof(TranslatedEnumKey));
        }
    }

    /// <summary>
    /// Reads and writes _visualMaterialName and, like TranslatedEnumKey, reports
    /// TranslatedConstraintType as well, because that property is the second lookup argument.
    /// </summary>
    public string ConstraintTypeName
    {
        get => _visualMaterialName;
        set
        {
            // Ordinal and null-aware as in TranslatedEnumKey: null to null is skipped, while any
            // character or case difference is stored and reported.
            if (string.Equals(_visualMaterialName, value, StringComparison.Ordinal)) return;
            _visualMaterialName = value;

            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }

    // This must NOT be serialized
    [JsonIgnore]
    public string TranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker
        .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName)?.DisplayValue;

    /// <summary>
    /// This setter has no equality check, so every assignment, including each constructor copy,
    /// reports a change even when the value is the same.
    /// </summary>
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    /// <summary>
    /// Nullable.Equals counts two nulls as equal and compares values with double.Equals, which also
    /// treats NaN as equal to NaN and 0.0 as equal to -0.0. Any of these pairs returns early with
    /// no notification.
    /// </summary>
    public double? VisualMinimumDifference
    {
        get => _visualMinimumDifference;
        set
        {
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

    /// <summary>
    /// No equality check, like VisualMinimum: assigning the same value still reports VisualMaximum.
    /// </summary>
    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    /// <summary>
    /// Same Nullable.Equals guard as VisualMinimumDifference, so re-assigning an equal value or
    /// null over null is ignored.
    /// </summary>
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

    /// <summary>
    /// Reports on every assignment because there is no equality check. Fed from
    /// ConstraintLowerLimit by the analysis constructor and from VisualLowerLimit by the others.
    /// </summary>
    public double? VisualLowerLimit
    {
        get => _visualLowerLimit;
        set
        {
            _visualLowerLimit = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimit));
        }
    }

    /// <summary>
    /// Early return on an equal value, so only real changes reach NotifyOfPropertyChange.
    /// </summary>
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

    /// <summary>
    /// Like the lower limit, this one notifies on every set, including identical values.
    /// </summary>
    public double? VisualUpperLimit
    {
        get => _visualUpperLimit;
        set
        {
            _visualUpperLimit = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimit));
        }
    }

    /// <summary>
    /// Guarded by Nullable.Equals: for example, 2.5 replacing 2.5 is skipped, while 2.5 replacing
    /// null is stored and reported.
    /// </summary>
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
    /// No equality check. The swing triples are never set by the consolidated-composition or
    /// declaration constructors, so they stay null there.
    /// </summary>
    public double? VisualSwingMinimum
    {
        get => _visualSwingMinimum;
        set
        {
            _visualSwingMinimum = value;
            NotifyOfPropertyChange(nameof(VisualSwingMinimum));
        }
    }

    /// <summary>
    /// Guarded like the other difference setters: null to null and NaN to NaN are both treated as
    /// unchanged.
    /// </summary>
    public double? VisualSwingMinimumDifference
    {
        get => _visualSwingMinimumDifference;
        set
        {
            if (Nullable.Equals(_visualSwingMinimumDifference, value)) return;
            _visualSwingMinimumDifference = value;
            NotifyOfPropertyChange(nameof(VisualSwingMinimumDifference));
        }
    }

    public double? VisualSwingMinimumDifferencePerc
    {
        get => _visualSwingMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualSwingMinimumDifferencePerc, value)) return;
            _visualSwingMinimumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualSwingMinimumDifferencePerc));
        }
    }

    /// <summary>
    /// Reports on every assignment, matching the other bound setters that lack a guard.
    /// </summary>
    public double? VisualSwingMaximum
    {
        get => _visualSwingMaximum;
        set
        {
            _visualSwingMaximum = value;
            NotifyOfPropertyChange(nameof(VisualSwingMaximum));
        }
    }

    /// <summary>
    /// Skips equal values, so a repeated copy of the same difference raises nothing.
    /// </summary>
    public double? VisualSwingMaximumDifference
    {
        get => _visualSwingMaximumDifference;
        set
        {
            if (Nullable.Equals(_visualSwingMaximumDifference, value)) return;
            _visualSwingMaximumDifference = value;
            NotifyOfPropertyChange(nameof(VisualSwingMaximumDifference));
        }
    }

    public double? VisualSwingMaximumDifferencePerc
    {
        get => _visualSwingMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualSwingMaximumDifferencePerc, value)) return;
            _visualSwingMaximumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualSwingMaximumDifferencePerc));
        }
    }

    /// <summary>
    /// Filled by both composition constructors and by the external-constraint constructor when the
    /// tab is not the ratio tab. Equal values are skipped.
    /// </summary>
    public double? VisualAmountAbsoluteMain
    {
        get => _visualAmountAbsoluteMain;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteMain, value)) return;
            _visualAmountAbsoluteMain = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
        }
    }

    /// <summary>
    /// Equal values, including null over null, return early without a notification.
    /// </summary>
    public double? VisualAmountAbsoluteMainDifference
    {
        get => _visualAmountAbsoluteMainDifference;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteMainDifference, value)) return;
            _visualAmountAbsoluteMainDifference = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifference));
        }
    }

    public double? VisualAmountAbsoluteMainDifferencePerc
    {
        get => _visualAmountAbsoluteMainDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteMainDifferencePerc, value)) return;
            _visualAmountAbsoluteMainDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifferencePerc));
        }
    }


    /// <summary>
    /// Set only by the external-constraint constructor when sourceTab matches the ratio tab's Name.
    /// Every other instance leaves it null.
    /// </summary>
    public double? VisualAmountAbsoluteRatio
    {
        get => _visualAmountAbsoluteRatio;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteRatio, value)) return;
            _visualAmountAbsoluteRatio = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteRatio));
        }
    }

    /// <summary>
    /// Guarded by Nullable.Equals like the other Ratio members.
    /// </summary>
    public double? VisualAmountAbsoluteRatioDifference
    {
        get => _visualAmountAbsoluteRatioDifference;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteRatioDifference, value)) return;
            _visualAmountAbsoluteRatioDifference = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteRatioDifference));
        }
    }

    public double? VisualAmountAbsoluteRatioDifferencePerc
    {
        get => _visualAmountAbsoluteRatioDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualAmountAbsoluteRatioDifferencePerc, value)) return;
            _visualAmountAbsoluteRatioDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualAmountAbsoluteRatioDifferencePerc));
        }
    }

    /// <summary>
    /// The external-constraint constructor also writes its VisualAmountPercentage triple here, so
    /// this property holds percentage amounts for both composition and external rows.
    /// </summary>
    public double? VisualAmountPercentageMain
    {
        get => _visualAmountPercentageMain;
        set
        {
            if (Nullable.Equals(_visualAmountPercentageMain, value)) return;
            _visualAmountPercentageMain = value;
            NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
        }
    }

    /// <summary>
    /// Skips equal values: two nulls or the same double leave the field untouched and unreported.
    /// </summary>
    public double? VisualAmountPercentageMainDifference
    {
        get => _visualAmountPercentageMainDifference;
        set
        {
            if (Nullable.Equals(_visualAmountPercentageMainDifference, value)) return;
            _visualAmountPercentageMainDifference = value;
            NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifference));
        }
    }

    public double? VisualAmountPercentageMainDifferencePerc
    {
        get => _visualAmountPercentageMainDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualAmountPercentageMainDifferencePerc, value)) return;
            _visualAmountPercentageMainDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifferencePerc));
        }
    }

    /// <summary>
    /// Comes from ConstraintValue in the analysis constructor and from Value in the declaration
    /// constructor. It stays null for composition and external rows.
    /// </summary>
    public double? Value
    {
        get => _value;
        set
        {
            if (Nullable.Equals(_value, value)) return;
            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    /// <summary>
    /// Only the declaration constructor fills this. Analysis rows copy Value alone, so this stays
    /// null for them.
    /// </summary>
    public double? ValueDifference
    {
        get => _valueDifference;
        set
        {
            if (Nullable.Equals(_valueDifference, value)) return;
            _valueDifference = value;
            NotifyOfPropertyChange(nameof(ValueDifference));
        }
    }

    public double? ValueDifferencePerc
    {
        get => _valueDifferencePerc;
        set
        {
            if (Nullable.Equals(_valueDifferencePerc, value)) return;
            _valueDifferencePerc = value;
            NotifyOfPropertyChange(nameof(ValueDifferencePerc));
        }
    }

    /// <summary>
    /// Filled by the same two constructors as Value, with differences only from declaration rows.
    /// </summary>
    public double? Target
    {
        get => _target;
        set
        {
            if (Nullable.Equals(_target, value)) return;
            _target = value;
            NotifyOfPropertyChange(nameof(Target));
        }
    }

    /// <summary>
    /// Early return on equality, so re-copying an identical difference reports nothing.
    /// </summary>
    public double? TargetDifference
    {
        get => _targetDifference;
        set
        {
            if (Nullable.Equals(_targetDifference, value)) return;
            _targetDifference = value;
            NotifyOfPropertyChange(nameof(TargetDifference));
        }
    }

    public double? TargetDifferencePerc
    {
        get => _targetDifferencePerc;
        set
        {
            if (Nullable.Equals(_targetDifferencePerc, value)) return;
            _targetDifferencePerc = value;
            NotifyOfPropertyChange(nameof(TargetDifferencePerc));
        }
    }

    /// <summary>
    /// Compared as int?, so null to null and equal counts are skipped. Only the external-constraint
    /// constructor fills it.
    /// </summary>
    public int? IngredientsUsed
    {
        get => _ingreidentsUsed;
        set
        {
            if (Nullable.Equals(_ingreidentsUsed, value)) return;
            _ingreidentsUsed = value;
            NotifyOfPropertyChange(nameof(IngredientsUsed));
        }
    }

    /// <summary>
    /// A double? difference for an int? count, exactly as copied from the external-constraint
    /// source.
    /// </summary>
    public double? IngredientsUsedDifference
    {
        get => _ingreidentsUsedDifference;
        set
        {
            if (Nullable.Equals(_ingreidentsUsedDifference, value)) return;
            _ingreidentsUsedDifference = value;
            NotifyOfPropertyChange(nameof(IngredientsUsedDifference));
        }
    }

    public double? IngredientsUsedDifferencePerc
    {
        get => _ingreidentsUsedDifferencePerc;
        set
        {
            if (Nullable.Equals(_ingreidentsUsedDifferencePerc, value)) return;
            _ingreidentsUsedDifferencePerc = value;
            NotifyOfPropertyChange(nameof(IngredientsUsedDifferencePerc));
        }
    }

    /// <summary>
    /// Filled only by the declaration constructor, whichever range branch it took. Null for a null
    /// source.
    /// </summary>
    public double? NonWater
    {
        get => _nonWater;
        set
        {
            if (Nullable.Equals(_nonWater, value)) return;
            _nonWater = value;
            NotifyOfPropertyChange(nameof(NonWater));
        }
    }

    /// <summary>
    /// Guarded by Nullable.Equals, so only actual changes are reported.
    /// </summary>
    public double? NonWaterDifference
    {
        get => _nonWaterDifference;
        set
        {
            if (Nullable.Equals(_nonWaterDifference, value)) return;
            _nonWaterDifference = value;
            NotifyOfPropertyChange(nameof(NonWaterDifference));
        }
    }

    public double? NonWaterDifferencePerc
    {
        get => _nonWaterDifferencePerc;
        set
        {
            if (Nullable.Equals(_nonWaterDifferencePerc, value)) return;
            _nonWaterDifferencePerc = value;
            NotifyOfPropertyChange(nameof(NonWaterDifferencePerc));
        }
    }

    /// <summary>
    /// Filled only when the declaration constructor's rule name matches the rehydrated-weight rule.
    /// Otherwise it stays at its default null.
    /// </summary>
    public double? RehydratedValue
    {
        get => _rehydratedValue;
        set
        {
            if (Nullable.Equals(_rehydratedValue, value)) return;
            _rehydratedValue = value;
            NotifyOfPropertyChange(nameof(RehydratedValue));
        }
    }

    public double? RehydratedValueDifference
    {
        get => _rehydratedValueDifference;
        set
        {
            if (Nullable.Equals(_rehydratedValueDifference, value)) return;
            _rehydratedValueDifference = value;
            NotifyOfPropertyChange(nameof(RehydratedValueDifference));
        }
    }

    public double? RehydratedValueDifferencePerc
    {
        get => _rehydratedValueDifferencePerc;
        set
        {
            if (Nullable.Equals(_rehydratedValueDifferencePerc, value)) return;
            _rehydratedValueDifferencePerc = value;
            NotifyOfPropertyChange(nameof(RehydratedValueDifferencePerc));
        }
    }

    /// <summary>
    /// Holds the range minimum in the rehydrated branch, where VisualMinimum is then left null, so
    /// only one of the two is filled per declaration row.
    /// </summary>
    public double? RehydratedMinimum
    {
        get => _rehydratedMinimum;
        set
        {
            if (Nullable.Equals(_rehydratedMinimum, value)) return;
            _rehydratedMinimum = value;
            NotifyOfPropertyChange(nameof(RehydratedMinimum));
        }
    }

    public double? RehydratedMinimumDifference
    {
        get => _rehydratedMinimumDifference;
        set
        {
            if (Nullable.Equals(_rehydratedMinimumDifference, value)) return;
            _rehydratedMinimumDifference = value;
            NotifyOfPropertyChange(nameof(RehydratedMinimumDifference));
        }
    }

    public double? RehydratedMinimumDifferencePerc
    {
        get => _rehydratedMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(_rehydratedMinimumDifferencePerc, value)) return;
            _rehydratedMinimumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(RehydratedMinimumDifferencePerc));
        }
    }

    /// <summary>
    /// The rehydrated counterpart of VisualMaximum, filled under the same rule-name condition as
    /// RehydratedMinimum.
    /// </summary>
    public double? RehydratedMaximum
    {
        get => _rehydratedMaximum;
        set
        {
            if (Nullable.Equals(_rehydratedMaximum, value)) return;
            _rehydratedMaximum = value;
            NotifyOfPropertyChange(nameof(RehydratedMaximum));
        }
    }

    public double? RehydratedMaximumDifference
    {
        get => _rehydratedMaximumDifference;
        set
        {
            if (Nullable.Equals(_rehydratedMaximumDifference, value)) return;
            _rehydratedMaximumDifference = value;
            NotifyOfPropertyChange(nameof(RehydratedMaximumDifference));
        }
    }

    public double? RehydratedMaximumDifferencePerc
    {
        get => _rehydratedMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(_rehydratedMaximumDifferencePerc, value)) return;
            _rehydratedMaximumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(RehydratedMaximumDifferencePerc));
        }
    }

    /// <summary>
    /// Copied from the declaration source in both branches, alongside its own minimum and maximum
    /// triples below.
    /// </summary>
    public double? NonWaterValue
    {
        get => _nonWaterValue;
        set
        {
            if (Nullable.Equals(_nonWaterValue, value)) return;
            _nonWaterValue = value;
            NotifyOfPropertyChange(nameof(NonWaterValue));
        }
    }

    public double? NonWaterValueDifference
    {
        get => _nonWaterValueDifference;
        set
        {
            if (Nullable.Equals(_nonWaterValueDifference, value)) return;
            _nonWaterValueDifference = value;
            NotifyOfPropertyChange(nameof(NonWaterValueDifference));
        }
    }

    public double? NonWaterValueDifferencePerc
    {
        get => _nonWaterValueDifferencePerc;
        set
        {
            if (Nullable.Equals(_nonWaterValueDifferencePerc, value)) return;
            _nonWaterValueDifferencePerc = value;
            NotifyOfPropertyChange(nameof(NonWaterValueDifferencePerc));
        }
    }

    /// <summary>
    /// Equal values return early. Set only by the declaration constructor, with null for a null
    /// source.
    /// </summary>
    public double? NonWaterValueMinimum
    {
        get => _nonWaterValueMinimum;
        set
        {
            if (Nullable.Equals(_nonWaterValueMinimum, value)) return;
            _nonWaterValueMinimum = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMinimum));
        }
    }

    public double? NonWaterValueMinimumDifference
    {
        get => _nonWaterValueMinimumDifference;
        set
        {
            if (Nullable.Equals(_nonWaterValueMinimumDifference, value)) return;
            _nonWaterValueMinimumDifference = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifference));
        }
    }

    public double? NonWaterValueMinimumDifferencePerc
    {
        get => _nonWaterValueMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(_nonWaterValueMinimumDifferencePerc, value)) return;
            _nonWaterValueMinimumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifferencePerc));
        }
    }

    /// <summary>
    /// Guarded like the other NonWater members, so repeated equal copies stay silent.
    /// </summary>
    public double? NonWaterValueMaximum
    {
        get => _nonWaterValueMaximum;
        set
        {
            if (Nullable.Equals(_nonWaterValueMaximum, value)) return;
            _nonWaterValueMaximum = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMaximum));
        }
    }

    public double? NonWaterValueMaximumDifference
    {
        get => _nonWaterValueMaximumDifference;
        set
        {
            if (Nullable.Equals(_nonWaterValueMaximumDifference, value)) return;
            _nonWaterValueMaximumDifference = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifference));
        }
    }

    public double? NonWaterValueMaximumDifferencePerc
    {
        get => _nonWaterValueMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(_nonWaterValueMaximumDifferencePerc, value)) return;
            _nonWaterValueMaximumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifferencePerc));
        }
    }

    /// <summary>
    /// Can be null after the declaration constructor, so callers must not assume the initial empty
    /// map survives.
    /// </summary>
    public Dictionary<int, PriorityData> Priorities
    {
        get => _priorities;
        set
        {
            // Dictionary does not override Equals, so this is a reference check. Assigning a
            // different dictionary with the same entries still notifies, while adding or removing
            // entries in the stored dictionary never calls this setter and reports nothing.
            if (Equals(_priorities, value)) return;
            _priorities = value;
            NotifyOfPropertyChange(nameof(Priorities));
        }
    }
}
