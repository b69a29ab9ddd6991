/*
 * Holds one external constraint in a recipe comparison dialog, with its values for a source side,
 * its values for a target side, and the differences between them, all as properties that raise
 * change notifications. The usual path is to build a row with the constructor that copies identity
 * and text from a ListExternalConstraint and takes a translation key. Then
 * SetSourceExternalMaterialConstraintAndValue and SetTargetExternalMaterialConstraintAndValue fill
 * the two sides, and SetDifferences reads the stored values and writes each Difference and
 * DifferencePerc pair through CompareDifferenceHelper. TranslatedEnumKey and the two constraint
 * type names together feed the translated display strings.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeExternalConstraintRow : OverwritableObject
{
    /// <summary>
    /// Backing field for Id; the setter skips notification when the new value equals the stored
    /// one.
    /// </summary>
    private int id;
    /// <summary>
    /// Id and Code carry DomainKeyField ordinals 1 and 2, so together they form this row's key, in
    /// that order.
    /// </summary>
    [DomainKeyField(1), ProtectedField]
    public int Id
    {
        get => id;
        set
        {
            if (id == value)
            {
                return;
            }
            id = value;
            NotifyOfPropertyChange();
        }
    }

    private string code;
    [DomainKeyField(2), RequiredField]
    public string Code
    {
        get => code;
        set
        {
            // The static String.Equals accepts nulls on either side, so a null-to-null assignment
            // returns early and raises no notification.
            if (String.Equals(code, value))
            {
                return;
            }
            code = value;
            NotifyOfPropertyChange();
        }
    }

    private string description;
    public string Description
    {
        get => description;
        set
        {
            if (String.Equals(description, value))
            {
                return;
            }
            description = value;
            NotifyOfPropertyChange();
        }
    }

    private string extendedDescription;
    public string ExtendedDescription
    {
        get => extendedDescription;
        set
        {
            if (String.Equals(extendedDescription, value))
            {
                return;
            }
            extendedDescription = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Key passed to the translation lookup together with a constraint type name, for both the
    /// source and target display strings.
    /// </summary>
    private string translatedEnumKey;
    public string TranslatedEnumKey
    {
        get => translatedEnumKey;
        set
        {
            if (String.Equals(translatedEnumKey, value))
            {
                return;
            }
            // Both translated properties are computed from this key, so each is notified here;
            // without these calls, bound views would keep showing text looked up with the old key.
            translatedEnumKey = value;
            NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
            NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Copies every constraint value from the source side onto this row. A null argument is allowed
    /// and leaves all source properties unchanged, so a constraint missing on the source side keeps
    /// whatever values it had. Returning this lets the call be chained with the target setter and
    /// SetDifferences.
    /// </summary>
    public CompareRecipeExternalConstraintRow SetSourceExternalMaterialConstraintAndValue(ExternalMaterialConstraint sourceMaterialConstraint)
    {
        if (sourceMaterialConstraint != null)
        {
            // The type name is set first; its setter also refreshes
            // SourceTranslatedConstraintType.
            SourceConstraintTypeName = sourceMaterialConstraint.ConstraintTypeName;
            SourceVisualMinimum = sourceMaterialConstraint.VisualMinimum;
            SourceVisualMaximum = sourceMaterialConstraint.VisualMaximum;
            SourceVisualLowerLimit = sourceMaterialConstraint.VisualLowerLimit;
            SourceVisualUpperLimit = sourceMaterialConstraint.VisualUpperLimit;
            SourceVisualSwingMinimum = sourceMaterialConstraint.VisualSwingMinimum;
            SourceVisualSwingMaximum = sourceMaterialConstraint.VisualSwingMaximum;
            // The constraint's VisualAmountAbsolute and VisualAmountPercentage values are stored
            // under the Main-suffixed names, which SetDifferences reads later.
            SourceVisualAmountAbsoluteMain = sourceMaterialConstraint.VisualAmountAbsolute;
            SourceVisualAmountPercentageMain = sourceMaterialConstraint.VisualAmountPercentage;
            SourceIngredientsUsed = sourceMaterialConstraint.IngredientsUsed;
        }

        return this;
    }

    /// <summary>
    /// Raw constraint type name for the source side; it is both a lookup input for the translated
    /// text and a parameter for the constraint difference calculations.
    /// </summary>
    private string sourceConstraintTypeName;
    public string SourceConstraintTypeName
    {
        get => sourceConstraintTypeName;
        set
        {
            if (String.Equals(sourceConstraintTypeName, value))
            {
                return;
            }
            sourceConstraintTypeName = value;
            // SourceTranslatedConstraintType is derived from this name, so it is notified before
            // the name itself.
            NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Computed on each read and excluded from JSON, since it is rebuilt from TranslatedEnumKey and
    /// SourceConstraintTypeName.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string SourceTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, SourceConstraintTypeName)?.DisplayValue;

    /// <summary>
    /// Unlike the key and text properties, the Visual limit setters for both sides have no equality
    /// check and raise a notification on every assignment, even when the value is unchanged.
    /// </summary>
    private double? sourceVisualMinimum;
    public double? SourceVisualMinimum
    {
        get => sourceVisualMinimum;
        set
        {
            sourceVisualMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualMaximum;
    public double? SourceVisualMaximum
    {
        get => sourceVisualMaximum;
        set
        {
            sourceVisualMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualLowerLimit;
    public double? SourceVisualLowerLimit
    {
        get => sourceVisualLowerLimit;
        set
        {
            sourceVisualLowerLimit = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualUpperLimit;
    public double? SourceVisualUpperLimit
    {
        get => sourceVisualUpperLimit;
        set
        {
            sourceVisualUpperLimit = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualSwingMinimum;
    public double? SourceVisualSwingMinimum
    {
        get => sourceVisualSwingMinimum;
        set
        {
            sourceVisualSwingMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualSwingMaximum;
    public double? SourceVisualSwingMaximum
    {
        get => sourceVisualSwingMaximum;
        set
        {
            sourceVisualSwingMaximum = value;
            NotifyOfPropertyChange();
        }
    }
    /// <summary>
    /// Target counterpart of the source setter. It reads members of its argument directly, so the
    /// caller must pass a non-null constraint. Returning this allows chaining.
    /// </summary>
    public CompareRecipeExternalConstraintRow SetTargetExternalMaterialConstraintAndValue(ExternalMaterialConstraint targetMaterialConstraint)
    {
        // Setting the type name first also refreshes TargetTranslatedConstraintType.
        TargetConstraintTypeName = targetMaterialConstraint.ConstraintTypeName;
        TargetVisualMinimum = targetMaterialConstraint.VisualMinimum;
        TargetVisualMaximum = targetMaterialConstraint.VisualMaximum;
        TargetVisualLowerLimit = targetMaterialConstraint.VisualLowerLimit;
        TargetVisualUpperLimit = targetMaterialConstraint.VisualUpperLimit;
        TargetVisualSwingMinimum = targetMaterialConstraint.VisualSwingMinimum;
        TargetVisualSwingMaximum = targetMaterialConstraint.VisualSwingMaximum;
        TargetVisualAmountAbsoluteMain = targetMaterialConstraint.VisualAmountAbsolute;
        TargetVisualAmountPercentageMain = targetMaterialConstraint.VisualAmountPercentage;
        TargetIngredientsUsed = targetMaterialConstraint.IngredientsUsed;

        return this;
    }

    /// <summary>
    /// Raw constraint type name for the target side, used in the same two ways as
    /// SourceConstraintTypeName.
    /// </summary>
    private string targetConstraintTypeName;
    public string TargetConstraintTypeName
    {
        get => targetConstraintTypeName;
        set
        {
            if (String.Equals(targetConstraintTypeName, value))
            {
                return;
            }
            targetConstraintTypeName = value;
            // The translated target text depends on this name, so it is refreshed together with
            // the name.
            NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Computed and not serialized. It mirrors SourceTranslatedConstraintType but uses
    /// TargetConstraintTypeName, and it is null when no translation is found.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string TargetTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, TargetConstraintTypeName)?.DisplayValue;

    private double? targetVisualMinimum;
    public double? TargetVisualMinimum
    {
        get => targetVisualMinimum;
        set
        {
            targetVisualMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualMaximum;
    public double? TargetVisualMaximum
    {
        get => targetVisualMaximum;
        set
        {
            targetVisualMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualLowerLimit;
    public double? TargetVisualLowerLimit
    {
        get => targetVisualLowerLimit;
        set
        {
            targetVisualLowerLimit = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualUpperLimit;
    public double? TargetVisualUpperLimit
    {
        get => targetVisualUpperLimit;
        set
        {
            targetVisualUpperLimit = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualSwingMinimum;
    public double? TargetVisualSwingMinimum
    {
        get => targetVisualSwingMinimum;
        set
        {
            targetVisualSwingMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualSwingMaximum;
    public double? TargetVisualSwingMaximum
    {
        get => targetVisualSwingMaximum;
        set
        {
            targetVisualSwingMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The amount and ingredient properties compare with Nullable.Equals, which treats two nulls as
    /// equal, so clearing an already empty value raises no notification.
    /// </summary>
    private double? sourceVisualAmountAbsoluteMain;
    public double? SourceVisualAmountAbsoluteMain
    {
        get => sourceVisualAmountAbsoluteMain;
        set
        {
            if (Nullable.Equals(sourceVisualAmountAbsoluteMain, value))
            {
                return;
            }
            sourceVisualAmountAbsoluteMain = value;
            NotifyOfPropertyChange();
        }
    }

    private double? sourceVisualAmountPercentageMain;
    public double? SourceVisualAmountPercentageMain
    {
        get => sourceVisualAmountPercentageMain;
        set
        {
            if (Nullable.Equals(sourceVisualAmountPercentageMain, value))
            {
                return;
            }
            sourceVisualAmountPercentageMain = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Count of ingredients used on the source side; it is an int here, while its difference
    /// properties are doubles.
    /// </summary>
    private int? sourceIngredientsUsed;
    public int? SourceIngredientsUsed
    {
        get => sourceIngredientsUsed;
        set
        {
            if (Nullable.Equals(sourceIngredientsUsed, value))
            {
                return;
            }
            sourceIngredientsUsed = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualAmountAbsoluteMain;
    public double? TargetVisualAmountAbsoluteMain
    {
        get => targetVisualAmountAbsoluteMain;
        set
        {
            if (Nullable.Equals(targetVisualAmountAbsoluteMain, value))
            {
                return;
            }
            targetVisualAmountAbsoluteMain = value;
            NotifyOfPropertyChange();
        }
    }

    private double? targetVisualAmountPercentageMain;
    public double? TargetVisualAmountPercentageMain
    {
        get => targetVisualAmountPercentageMain;
        set
        {
            if (Nullable.Equals(targetVisualAmountPercentageMain, value))
            {
                return;
            }
            targetVisualAmountPercentageMain = value;
            NotifyOfPropertyChange();
        }
    }

    private int? targetIngredientsUsed;
    public int? TargetIngredientsUsed
    {
        get => targetIngredientsUsed;
        set
        {
            if (Nullable.Equals(targetIngredientsUsed, value))
            {
                return;
            }
            targetIngredientsUsed = value;
            NotifyOfPropertyChange();
        }
    }
    /// <summary>
    /// Recomputes all nine Difference and DifferencePerc pairs from the values currently stored on
    /// the row. Call it after both side setters; if it runs earlier, it works on whatever source
    /// and target values the row holds at that moment. It changes no source or target value, so
    /// calling it again gives the same result for the same inputs.
    /// </summary>
    public CompareRecipeExternalConstraintRow SetDifferences()
    {
        // The amount and ingredient comparisons use only the two values, through the plain
        // helpers.
        SetDifferencesAmountAbsolute(SourceVisualAmountAbsoluteMain, TargetVisualAmountAbsoluteMain);
        SetDifferencesAmountPercentage(SourceVisualAmountPercentageMain, TargetVisualAmountPercentageMain);
        SetDifferencesIngredientsUsed(SourceIngredientsUsed, TargetIngredientsUsed);
        // The limit comparisons also pass both constraint type names, so the helper can take the
        // constraint type of each side into account, not just the numbers.
        SetDifferencesMinimum(SourceVisualMinimum, SourceConstraintTypeName, TargetVisualMinimum, TargetConstraintTypeName);
        SetDifferencesMaximum(SourceVisualMaximum, SourceConstraintTypeName, TargetVisualMaximum, TargetConstraintTypeName);
        SetDifferencesLowerLimit(SourceVisualLowerLimit, SourceConstraintTypeName, TargetVisualLowerLimit, TargetConstraintTypeName);
        SetDifferencesUpperLimit(SourceVisualUpperLimit, SourceConstraintTypeName, TargetVisualUpperLimit, TargetConstraintTypeName);
        SetDifferencesSwingMinimum(SourceVisualSwingMinimum, SourceConstraintTypeName, TargetVisualSwingMinimum, TargetConstraintTypeName);
        SetDifferencesSwingMaximum(SourceVisualSwingMaximum, SourceConstraintTypeName, TargetVisualSwingMaximum, TargetConstraintTypeName);

        return this;
    }

    /// <summary>
    /// Result fields written only through SetDifferences in this class. Each setter skips
    /// notification when the recomputed value is unchanged, so repeated recalculation does not
    /// churn the bindings.
    /// </summary>
    private double? visualAmountAbsoluteMainDifference;
    public double? VisualAmountAbsoluteMainDifference
    {
        get => visualAmountAbsoluteMainDifference;
        set
        {
            if (Nullable.Equals(visualAmountAbsoluteMainDifference, value))
            {
                return;
            }
            visualAmountAbsoluteMainDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualAmountAbsoluteMainDifferencePerc;
    public double? VisualAmountAbsoluteMainDifferencePerc
    {
        get => visualAmountAbsoluteMainDifferencePerc;
        set
        {
            if (Nullable.Equals(visualAmountAbsoluteMainDifferencePerc, value))
            {
                return;
            }
            visualAmountAbsoluteMainDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }
    /// <summary>
    /// Unpacks the helper's tuple. The first element goes to the absolute difference and the second
    /// to its percentage form.
    /// </summary>
    private void SetDifferencesAmountAbsolute(double? valueSource, double? valueTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);

        VisualAmountAbsoluteMainDifference = difference;
        VisualAmountAbsoluteMainDifferencePerc = differencePerc;
    }

    private double? visualAmountPercentageMainDifference;
    public double? VisualAmountPercentageMainDifference
    {
        get => visualAmountPercentageMainDifference;
        set
        {
            if (Nullable.Equals(visualAmountPercentageMainDifference, value))
            {
                return;
            }
            visualAmountPercentageMainDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualAmountPercentageMainDifferencePerc;
    public double? VisualAmountPercentageMainDifferencePerc
    {
        get => visualAmountPercentageMainDifferencePerc;
        set
        {
            if (Nullable.Equals(visualAmountPercentageMainDifferencePerc, value))
            {
                return;
            }
            visualAmountPercentageMainDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Same pattern as SetDifferencesAmountAbsolute, applied to the percentage amount values of
    /// each side.
    /// </summary>
    private void SetDifferencesAmountPercentage(double? valueSource, double? valueTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);

        VisualAmountPercentageMainDifference = difference;
        VisualAmountPercentageMainDifferencePerc = differencePerc;
    }

    /// <summary>
    /// Stored as double even though ingredient counts are int, so it can hold the helper's result
    /// and sit beside the other difference columns.
    /// </summary>
    private double? ingredientsUsedDifference;
    public double? IngredientsUsedDifference
    {
        get => ingredientsUsedDifference;
        set
        {
            if (Nullable.Equals(ingredientsUsedDifference, value))
            {
                return;
            }
            ingredientsUsedDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? ingredientsUsedDifferencePerc;
    public double? IngredientsUsedDifferencePerc
    {
        get => ingredientsUsedDifferencePerc;
        set
        {
            if (Nullable.Equals(ingredientsUsedDifferencePerc, value))
            {
                return;
            }
            ingredientsUsedDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Unlike the other comparisons, this one makes two helper calls. The percentage call reads
    /// IngredientsUsedDifference, so the absolute difference must be assigned first. Swapping the
    /// two lines would compute the percentage from the previous difference.
    /// </summary>
    private void SetDifferencesIngredientsUsed(int? valueSource, int? valueTarget)
    {
        IngredientsUsedDifference = CompareDifferenceHelper.CalculateDifference(valueSource, valueTarget);
        // The int? inputs are passed through along with the difference just stored.
        IngredientsUsedDifferencePerc = CompareDifferenceHelper.CalculateNumericDifferencePercentage(valueSource, valueTarget, IngredientsUsedDifference);
    }

    private double? visualMinimumDifference;
    public double? VisualMinimumDifference
    {
        get => visualMinimumDifference;
        set
        {
            if (Nullable.Equals(visualMinimumDifference, value))
            {
                return;
            }
            visualMinimumDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualMinimumDifferencePerc;
    public double? VisualMinimumDifferencePerc
    {
        get => visualMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(visualMinimumDifferencePerc, value))
            {
                return;
            }
            visualMinimumDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Minimum comparison. The values and type names of both sides go to
    /// CalculateConstraintDifferences, and the returned pair is stored in the Minimum difference
    /// properties.
    /// </summary>
    private void SetDifferencesMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualMinimumDifference = difference;
        VisualMinimumDifferencePerc = differencePerc;
    }

    private double? visualMaximumDifference;
    public double? VisualMaximumDifference
    {
        get => visualMaximumDifference;
        set
        {
            if (Nullable.Equals(visualMaximumDifference, value))
            {
                return;
            }
            visualMaximumDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualMaximumDifferencePerc;
    public double? VisualMaximumDifferencePerc
    {
        get => visualMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(visualMaximumDifferencePerc, value))
            {
                return;
            }
            visualMaximumDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Maximum comparison, built the same way as SetDifferencesMinimum but writing the Maximum
    /// difference pair.
    /// </summary>
    private void SetDifferencesMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualMaximumDifference = difference;
        VisualMaximumDifferencePerc = differencePerc;
    }

    private double? visualLowerLimitDifference;
    public double? VisualLowerLimitDifference
    {
        get => visualLowerLimitDifference;
        set
        {
            if (Nullable.Equals(visualLowerLimitDifference, value))
            {
                return;
            }
            visualLowerLimitDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualLowerLimitDifferencePerc;
    public double? VisualLowerLimitDifferencePerc
    {
        get => visualLowerLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(visualLowerLimitDifferencePerc, value))
            {
                return;
            }
            visualLowerLimitDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Lower limit comparison; the result pair lands in VisualLowerLimitDifference and
    /// VisualLowerLimitDifferencePerc.
    /// </summary>
    private void SetDifferencesLowerLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualLowerLimitDifference = difference;
        VisualLowerLimitDifferencePerc = differencePerc;
    }

    private double? visualUpperLimitDifference;
    public double? VisualUpperLimitDifference
    {
        get => visualUpperLimitDifference;
        set
        {
            if (Nullable.Equals(visualUpperLimitDifference, value))
            {
                return;
            }
            visualUpperLimitDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualUpperLimitDifferencePerc;
    public double? VisualUpperLimitDifferencePerc
    {
        get => visualUpperLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(visualUpperLimitDifferencePerc, value))
            {
                return;
            }
            visualUpperLimitDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Upper limit comparison; the result pair lands in VisualUpperLimitDifference and
    /// VisualUpperLimitDifferencePerc.
    /// </summary>
    private void SetDifferencesUpperLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualUpperLimitDifference = difference;
        VisualUpperLimitDifferencePerc = differencePerc;
    }

    private double? visualSwingMinimumDifference;
    public double? VisualSwingMinimumDifference
    {
        get => visualSwingMinimumDifference;
        set
        {
            if (Nullable.Equals(visualSwingMinimumDifference, value))
            {
                return;
            }
            visualSwingMinimumDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualSwingMinimumDifferencePerc;
    public double? VisualSwingMinimumDifferencePerc
    {
        get => visualSwingMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(visualSwingMinimumDifferencePerc, value))
            {
                return;
            }
            visualSwingMinimumDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Swing minimum comparison; both constraint types are passed so the helper sees the same
    /// context as for the other limits.
    /// </summary>
    private void SetDifferencesSwingMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualSwingMinimumDifference = difference;
        VisualSwingMinimumDifferencePerc = differencePerc;
    }

    private double? visualSwingMaximumDifference;
    public double? VisualSwingMaximumDifference
    {
        get => visualSwingMaximumDifference;
        set
        {
            if (Nullable.Equals(visualSwingMaximumDifference, value))
            {
                return;
            }
            visualSwingMaximumDifference = value;
            NotifyOfPropertyChange();
        }
    }

    private double? visualSwingMaximumDifferencePerc;
    public double? VisualSwingMaximumDifferencePerc
    {
        get => visualSwingMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(visualSwingMaximumDifferencePerc, value))
            {
                return;
            }
            visualSwingMaximumDifferencePerc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Swing maximum comparison and the last pair written by SetDifferences; it follows the same
    /// tuple-unpacking pattern.
    /// </summary>
    private void SetDifferencesSwingMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
    {
        (double? difference, double? differencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);

        VisualSwingMaximumDifference = difference;
        VisualSwingMaximumDifferencePerc = differencePerc;
    }

    private const double _tol = .000001;
    public const double ConstBigDiffPerc = 100;

    /// <summary>
    /// Parameterless constructor marked for Newtonsoft.Json. Deserialization fills the row through
    /// the public setters, so each stored value raises its change notification as it is set.
    /// Properties marked JsonIgnore are recomputed on read instead.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public CompareRecipeExternalConstraintRow()
    {
    }

    /// <summary>
    /// Builds a row from the source list entry, copying its identity, code and description texts,
    /// and storing the translation key. Constraint values and differences stay empty until the Set
    /// methods are called. It reads members of sourceExternalConstraint directly, so that argument
    /// must not be null.
    /// </summary>
    public CompareRecipeExternalConstraintRow(ListExternalConstraint sourceExternalConstraint, string translatedEnumKey)
    {
        Id = sourceExternalConstraint.Id;
        Code = sourceExternalConstraint.Code;
        Description = sourceExternalConstraint.DescriptionText;
        ExtendedDescription = sourceExternalConstraint.ExtendedDescriptionText;
        // The key is stored here so the translated type properties can resolve once a type name is
        // set by either side setter.
        TranslatedEnumKey = translatedEnumKey;
    }
}
