/*
 * Holds one external constraint as a row of a recipe comparison: identifying text copied from a
 * list entry, one value for the source and a dictionary of target values keyed by an integer. Each
 * settable property raises a change notification when it is assigned, and a set of read-only flags
 * reports whether any target value carries a given column, so a view can show or hide that column.
 * The flags are recomputed from the dictionary on every read and are left out of JSON.
 */
namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

public class CompareRecipeDimensionExternalConstraintRow : OverwritableObject
{
    /// <summary>
    /// Newtonsoft.Json uses this to create the row before filling its properties. Nothing is set
    /// here, so TargetExternalConstraintValues stays null until deserialization or a caller assigns
    /// it, and reading any HasAny flag before then throws a NullReferenceException.
    /// </summary>
    [JsonConstructor]
    public CompareRecipeDimensionExternalConstraintRow() { }

    public CompareRecipeDimensionExternalConstraintRow(
        ListExternalConstraint sourceExternalConstraint,
        string translatedEnumKey)
    {
        // Copies the identifying fields from the list entry. The entry must not be null, because
        // its members are read directly.
        Id = sourceExternalConstraint.Id;
        Code = sourceExternalConstraint.Code;
        Description = sourceExternalConstraint.DescriptionText;
        ExtendedDescription = sourceExternalConstraint.ExtendedDescriptionText;
        TranslatedEnumKey = translatedEnumKey;

        // The source value is seeded with the same translated key, and the target dictionary
        // starts empty, so every HasAny flag reads false until callers fill it or assign a filled
        // dictionary.
        SourceExternalConstraintValue = new CompareRecipeDimensionExternalConstraintValue(TranslatedEnumKey);
        TargetExternalConstraintValues = new Dictionary<int, CompareRecipeDimensionExternalConstraintValue>();
    }

    private string _translatedEnumKey;

    public string TranslatedEnumKey
    {
        get => _translatedEnumKey;
        set => this.SetAndNotifyIfDifferentString(ref _translatedEnumKey, value);
    }

    private int _id;

    public int Id
    {
        get => _id;
        set => this.SetAndNotifyIfDifferent(ref _id, value);
    }

    private string _code;

    public string Code
    {
        get => _code;
        set => this.SetAndNotifyIfDifferentString(ref _code, value);
    }

    private string _description;

    public string Description
    {
        get => _description;
        set => this.SetAndNotifyIfDifferentString(ref _description, value);
    }

    private string _extendedDescription;

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set => this.SetAndNotifyIfDifferentString(ref _extendedDescription, value);
    }

    private CompareRecipeDimensionExternalConstraintValue _sourceExternalConstraintValue;

    public CompareRecipeDimensionExternalConstraintValue SourceExternalConstraintValue
    {
        get => _sourceExternalConstraintValue;
        set
        {
            // Skips both the assignment and the notification when the static Equals reports the
            // new value equal to the current one, which includes both being null.
            if (Equals(_sourceExternalConstraintValue, value)) return;
            _sourceExternalConstraintValue = value;
            NotifyOfPropertyChange();
        }
    }

    private Dictionary<int, CompareRecipeDimensionExternalConstraintValue> _targetExternalConstraintValues;

    public Dictionary<int, CompareRecipeDimensionExternalConstraintValue> TargetExternalConstraintValues
    {
        get => _targetExternalConstraintValues;
        set
        {
            // For a Dictionary, Equals compares references, so reassigning the same instance does
            // nothing. Adding or changing entries in the current dictionary raises no
            // notifications either, so the flags below are announced only when a different
            // dictionary is assigned.
            if (Equals(_targetExternalConstraintValues, value)) return;
            _targetExternalConstraintValues = value;
            // Every HasAny flag is derived from this dictionary, so each one is announced here,
            // and the property itself is announced last.
            NotifyOfPropertyChange(nameof(HasAnyTargetAbsoluteMain));
            NotifyOfPropertyChange(nameof(HasAnyTargetPercentageMain));
            NotifyOfPropertyChange(nameof(HasAnyTargetIngredientsUsed));
            NotifyOfPropertyChange(nameof(HasAnyTargetMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetMaximum));
            NotifyOfPropertyChange(nameof(HasAnyTargetLowerLimit));
            NotifyOfPropertyChange(nameof(HasAnyTargetUpperLimit));
            NotifyOfPropertyChange(nameof(HasAnyTargetSwingMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetSwingMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceAbsoluteMain));
            NotifyOfPropertyChange(nameof(HasAnyDifferencePercentageMain));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceIngredientsUsed));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceLowerLimit));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceUpperLimit));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMaximum));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Each flag scans all target values on every read and is true as soon as any target has the
    /// named value set. For example, one target with a null value and one with a value set gives
    /// true, and an empty dictionary gives false.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyTargetAbsoluteMain => TargetExternalConstraintValues.Values.Any(v => v.VisualAmountAbsolute != null);

    [JsonIgnore]
    public bool HasAnyTargetPercentageMain =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualAmountPercentage != null);

    /// <summary>
    /// Unlike the other flags, a zero count counts as absent here: values of 0 and null give false,
    /// while 0 and 3 give true. The matching difference flag only checks for null, so it counts
    /// zero as present.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyTargetIngredientsUsed =>
        TargetExternalConstraintValues.Values.Any(v => v.IngredientsUsed is not null and not 0);

    [JsonIgnore]
    public bool HasAnyTargetMinimum => TargetExternalConstraintValues.Values.Any(v => v.VisualMinimum != null);

    [JsonIgnore]
    public bool HasAnyTargetMaximum => TargetExternalConstraintValues.Values.Any(v => v.VisualMaximum != null);

    [JsonIgnore]
    public bool HasAnyTargetLowerLimit => TargetExternalConstraintValues.Values.Any(v => v.VisualLowerLimit != null);

    [JsonIgnore]
    public bool HasAnyTargetUpperLimit => TargetExternalConstraintValues.Values.Any(v => v.VisualUpperLimit != null);

    [JsonIgnore]
    public bool HasAnyTargetSwingMinimum => TargetExternalConstraintValues.Values.Any(v => v.VisualSwingMinimum != null);

    [JsonIgnore]
    public bool HasAnyTargetSwingMaximum => TargetExternalConstraintValues.Values.Any(v => v.VisualSwingMaximum != null);

    /// <summary>
    /// The difference flags apply the same any-target rule to each value's difference properties.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyDifferenceAbsoluteMain =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualAmountAbsoluteDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferencePercentageMain =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualAmountPercentageDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceIngredientsUsed =>
        TargetExternalConstraintValues.Values.Any(v => v.IngredientsUsedDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceMinimum =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualMinimumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceMaximum =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualMaximumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceLowerLimit =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualLowerLimitDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceUpperLimit =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualUpperLimitDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceSwingMinimum =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualSwingMinimumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceSwingMaximum =>
        TargetExternalConstraintValues.Values.Any(v => v.VisualSwingMaximumDifference != null);
}
