/*
 * Checks the numeric inputs of a replace dialog, choosing which rules apply from the input type
 * given at construction. The constructor registers the per-field rules once, so the type cannot
 * change later. Each rule reads the selected replace option name and returns a translate token
 * describing the error, or null when the field passes. The plain int and double types require a
 * value, and for the value-replacing option an old value as well. The nullable types allow an
 * empty input for the two replace options and never check an old value.
 */
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Validation;

namespace Norrorel.Framework.Frontend.ViewModels.Validation;

public class ReplaceNumericalDialogInputFieldsValidator : Validator<ReplaceNumericalInputFields>
{
    /// <summary>
    /// Read only in the constructor, where it selects which rule set is registered.
    /// </summary>
    private readonly ReplaceInputType _inputType;

    public ReplaceNumericalDialogInputFieldsValidator(ICanExecuteApiFunction canExecuteApiFunction,
        ReplaceInputType inputType) : base(canExecuteApiFunction)
    {
        _inputType = inputType;
        AddDefaultRules(true);
           
        // Only one branch runs; a value outside these four gets just the default rules, with no
        // numeric checks.
        if (_inputType == ReplaceInputType.Int)
        {
            AddRule(x => x.NumericIntInput, ValidateIntInput);
            AddRule(x => x.NumericIntOldValue, ValidateIntOldValue);
        }
        else if (_inputType == ReplaceInputType.NullableInt)
        {
            AddRule(x => x.NumericIntInput, ValidateNullableIntInput);
        }
        else if (_inputType == ReplaceInputType.Double)
        {
            AddRule(x => x.NumericDoubleInput, ValidateDoubleInput);
            AddRule(x => x.NumericDoubleOldValue, ValidateDoubleOldValue);
        }
        else if (_inputType == ReplaceInputType.NullableDouble)
        {
            AddRule(x => x.NumericDoubleInput, ValidateNullableDoubleInput);
        }
    }

    /// <summary>
    /// Int mode: an empty input is always an error. With Divide, 0 is also rejected, so 5 passes
    /// and 0 returns FactorCannotBeZero.
    /// </summary>
    private TokenWithParameters ValidateIntInput(ReplaceNumericalInputFields inputFields)
    {
        if (!inputFields.NumericIntInput.HasValue)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
        {
            if (inputFields.NumericIntInput.Value == 0)
            {
                return new TokenWithParameters(NorrorelTranslateToken.FactorCannotBeZero);
            }
        }

        return null;
    }

    private TokenWithParameters ValidateNullableIntInput(ReplaceNumericalInputFields inputFields)
    {
        // An empty input is allowed only for ReplaceWith and ReplaceValueWith. Every other option,
        // Divide included, fails here, so the Value read below is reached only when a value
        // exists.
        if (!inputFields.NumericIntInput.HasValue && inputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.ReplaceWith.Name && inputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
        {
            if (inputFields.NumericIntInput.Value == 0)
            {
                return new TokenWithParameters(NorrorelTranslateToken.FactorCannotBeZero);
            }
        }

        return null;
    }

    /// <summary>
    /// The old value matters only for ReplaceValueWith, where it is required; for every other
    /// option it is ignored.
    /// </summary>
    private TokenWithParameters ValidateIntOldValue(ReplaceNumericalInputFields inputFields)
    {
        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            if (!inputFields.NumericIntOldValue.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }

    private TokenWithParameters ValidateDoubleInput(ReplaceNumericalInputFields inputFields)
    {
        if (!inputFields.NumericDoubleInput.HasValue)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
        {
            // Example: 0.0000005 counts as zero and is rejected, while 0.00001 passes.
            if (Math.Abs(inputFields.NumericDoubleInput.Value) < 0.000001) //dealing with floating point then compare with some tolerance as 0.0 is to strict
            {
                return new TokenWithParameters(NorrorelTranslateToken.FactorCannotBeZero);
            }
        }

        return null;
    }

    private TokenWithParameters ValidateNullableDoubleInput(ReplaceNumericalInputFields inputFields)
    {
        // Same rule as the nullable int case: Divide with an empty input stops here, so the Value
        // read below never runs on null.
        if (!inputFields.NumericDoubleInput.HasValue && inputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.ReplaceWith.Name && inputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
        {
            if (Math.Abs(inputFields.NumericDoubleInput.Value) < 0.000001) //dealing with floating point then compare with some tolerance as 0.0 is to strict
            {
                return new TokenWithParameters(NorrorelTranslateToken.FactorCannotBeZero);
            }
        }

        return null;
    }

    /// <summary>
    /// Mirrors the int old-value rule for the double field.
    /// </summary>
    private TokenWithParameters ValidateDoubleOldValue(ReplaceNumericalInputFields inputFields)
    {
        if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            if (!inputFields.NumericDoubleOldValue.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }
}
