/*
 * Shows a replace dialog for a numeric column, with every replace action except Expression. The
 * form is built in one of two shapes: int fields for Integer and Percentage, or double fields for
 * Double and Expression. In both shapes, Value, Factor and New value bind the same input property,
 * and only Old value has its own. Visibility properties decide which of these appear. Each field's
 * change callback writes the typed value into InputFields and then calls the matching
 * Remove...Validater method. That method only ever removes field errors, once the current input
 * satisfies the rule for the selected action; it never adds any.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Norrorel.Framework.Validation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.Replace
{
    [UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
    public class ReplaceNumericalDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceNumericalInputFields>
    {
        /// <summary>
        /// The validator is built from the same inputType, so its rules and this form's field set
        /// follow the same type. The Ensure check reads _inputType, which the base constructor has
        /// already set by the time this body runs.
        /// </summary>
        public ReplaceNumericalDialogViewModel(
            NorrorelTranslateToken columnDisplayToken,
            ReplaceInputType inputType,
            Func<ReplaceNumericalInputFields, Task> replaceMethod)
            : base(columnDisplayToken,
                  NorrorelReplaceDialogOption.GetAllExcept(NorrorelReplaceDialogOption.Expression),
                  inputType,
                  replaceMethod,
                  new ReplaceNumericalDialogInputFieldsValidator(null, inputType))
        {
            Ensure.That(_inputType == ReplaceInputType.Integer ||
                        _inputType == ReplaceInputType.Double ||
                        _inputType == ReplaceInputType.Expression ||
                        _inputType == ReplaceInputType.Percentage,
                        "ReplaceNumericalDialogViewModel only allows numerical input types.");
        }

        public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceNumericalInputFields>>> BuildFormContext()
        {
            var viewModelFormContext = new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceNumericalInputFields>>(this) { BoundParentPath = nameof(InputFields) };
            var replaceOptionsGridContext = GridContextBuilder.CreateComboBoxContext(_replaceOptions, null, x => x.DisplayToken.TokenTranslatedValue, x => x.Name);

            viewModelFormContext.AddFieldLookupedit(
                NorrorelTranslateToken.Field_Action,
                x => x.InputFields.SelectedReplaceOptionName,
                replaceOptionsGridContext,
                DisplayWidth.x300,
                true,
                OnReplaceOptionChanged)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithIsOneWayBinding(false);

            // Integer and Percentage share the int fields, so a percentage is entered as a whole
            // number here.
            if (_inputType == ReplaceInputType.Integer || _inputType == ReplaceInputType.Percentage)
            {
                viewModelFormContext.AddFieldNumericInt(
                    NorrorelTranslateToken.Field_Value,
                    x => x.InputFields.NumericIntInput,
                    DisplayWidth.x150,
                    true,
                    null,
                    async x =>
                    {
                        // A null input stays null. Any other value is cast explicitly to int
                        // before it is stored.
                        InputFields.NumericIntInput = x.HasValue ? (int)x.GetValueOrDefault() : (int?)null;
                        // Runs after the assignment, so the check sees the value just entered
                        // rather than the earlier one.
                        RemoveNumericIntValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsValueVisible);

                // Factor binds NumericIntInput, the same property as Value and New value, so
                // whichever of these fields is visible feeds one shared input.
                viewModelFormContext.AddFieldNumericInt(
                    NorrorelTranslateToken.Field_Factor,
                    x => x.InputFields.NumericIntInput,
                    DisplayWidth.x150,
                    true,
                    null,
                    async x =>
                    {
                        InputFields.NumericIntInput = x.HasValue ? (int)x.GetValueOrDefault() : (int?)null;
                        RemoveNumericIntValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsFactorVisible);

                // Old value is the only field with a separate property. Its fourth argument is
                // true for Integer and false for Percentage.
                viewModelFormContext.AddFieldNumericInt(
                    NorrorelTranslateToken.Field_OldValue,
                    x => x.InputFields.NumericIntOldValue,
                    DisplayWidth.x150,
                    _inputType == ReplaceInputType.Integer,
                    null,
                    async x =>
                    {
                        InputFields.NumericIntOldValue = x.HasValue ? (int)x.GetValueOrDefault() : (int?)null;
                        RemoveNumericIntValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsOldValueVisible);

                // Same shape as Old value but writes NumericIntInput, so switching between actions
                // keeps the value already typed.
                viewModelFormContext.AddFieldNumericInt(
                    NorrorelTranslateToken.Field_NewValue,
                    x => x.InputFields.NumericIntInput,
                    DisplayWidth.x150,
                    _inputType == ReplaceInputType.Integer,
                    null,
                    async x =>
                    {
                        InputFields.NumericIntInput = x.HasValue ? (int)x.GetValueOrDefault() : (int?)null;
                        RemoveNumericIntValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsNewValueVisible);
            }
            else if (_inputType == ReplaceInputType.Double || _inputType == ReplaceInputType.Expression)
            {
                // Same layout as the int branch, but bound to NumericDoubleInput and
                // NumericDoubleOldValue. Here the old and new fields pass true only for Double.
                viewModelFormContext.AddFieldNumeric(
                    NorrorelTranslateToken.Field_Value,
                    x => x.InputFields.NumericDoubleInput,
                    DisplayWidth.x150,
                    true,
                    null,
                    async x =>
                    {
                        // Stored without conversion, since the field and the property both hold
                        // the double input.
                        InputFields.NumericDoubleInput = x;
                        RemoveNumericDoubleValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsValueVisible);

                viewModelFormContext.AddFieldNumeric(
                    NorrorelTranslateToken.Field_Factor,
                    x => x.InputFields.NumericDoubleInput,
                    DisplayWidth.x150,
                    true,
                    null,
                    async x =>
                    {
                        InputFields.NumericDoubleInput = x;
                        RemoveNumericDoubleValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsFactorVisible);

                viewModelFormContext.AddFieldNumeric(
                    NorrorelTranslateToken.Field_OldValue,
                    x => x.InputFields.NumericDoubleOldValue,
                    DisplayWidth.x150,
                    _inputType == ReplaceInputType.Double,
                    null,
                    async x =>
                    {
                        InputFields.NumericDoubleOldValue = x;
                        RemoveNumericDoubleValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsOldValueVisible);

                viewModelFormContext.AddFieldNumeric(
                    NorrorelTranslateToken.Field_NewValue,
                    x => x.InputFields.NumericDoubleInput,
                    DisplayWidth.x150,
                    _inputType == ReplaceInputType.Double,
                    null,
                    async x =>
                    {
                        InputFields.NumericDoubleInput = x;
                        RemoveNumericDoubleValidater();
                        await Task.FromResult(true);
                    }
                    ).WithDynamicIsVisible(() => IsNewValueVisible);
            }

            return viewModelFormContext;
        }

        /// <summary>
        /// Clears errors on the double fields once the current values satisfy the selected action.
        /// It returns at once when there are no validation errors to clear.
        /// </summary>
        private void RemoveNumericDoubleValidater()
        {
            if (this.HasValidationErrors == false)
                return;

            if (_inputType == ReplaceInputType.Double)
            {
                // Divide clears the input error only for a value whose magnitude is above 1e-06.
                // For example, 0.5 clears it, while 0 or 0.0000005 keeps it.
                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
                {
                    if (InputFields.NumericDoubleInput.HasValue && Math.Abs(InputFields.NumericDoubleInput.Value) > 1e-06)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericDoubleInput));
                }
                else
                {
                    // For any action other than Divide, any non-null value clears the input error.
                    if (InputFields.NumericDoubleInput.HasValue)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericDoubleInput));
                }

                // The old-value error is cleared only under ReplaceValueWith, and only once an old
                // value is present.
                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                {
                    if (InputFields.NumericDoubleOldValue.HasValue)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericDoubleOldValue));
                }
            }
            else if (_inputType == ReplaceInputType.Expression)
            {
                // For Expression, the input error is cleared by any value under non-Divide actions
                // and by the Divide rule below otherwise. No old-value error is cleared for this
                // type.
                if (InputFields.NumericDoubleInput.HasValue && InputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.Divide.Name)
                    this.FieldErrors.RemoveError(nameof(InputFields.NumericDoubleInput));

                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
                {
                    if (InputFields.NumericDoubleInput.HasValue && Math.Abs(InputFields.NumericDoubleInput.Value) > 1e-06)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericDoubleInput));
                }
            }
        }

        /// <summary>
        /// Int counterpart of RemoveNumericDoubleValidater, with the tolerance test replaced by a
        /// non-zero test.
        /// </summary>
        private void RemoveNumericIntValidater()
        {
            if (this.HasValidationErrors == false)
                return;

            if (_inputType == ReplaceInputType.Integer)
            {
                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
                {
                    // Math.Abs(x) != 0 holds exactly when x != 0. For example, -3 clears the
                    // error, while 0 keeps it.
                    if (InputFields.NumericIntInput.HasValue && Math.Abs(InputFields.NumericIntInput.Value) != 0)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericIntInput));
                }
                else
                {
                    if (InputFields.NumericIntInput.HasValue)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericIntInput));
                }

                // Same rule as for doubles: under ReplaceValueWith, an old value being present
                // clears its error.
                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                {
                    if (InputFields.NumericIntOldValue.HasValue)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericIntOldValue));
                }
            }
            else if (_inputType == ReplaceInputType.Percentage)
            {
                // For Percentage, as for Expression above, only the input error is cleared: by any
                // value outside Divide, and by a non-zero value under Divide.
                if (InputFields.NumericIntInput.HasValue && InputFields.SelectedReplaceOptionName != NorrorelReplaceDialogOption.Divide.Name)
                    this.FieldErrors.RemoveError(nameof(InputFields.NumericIntInput));

                if (InputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
                {
                    if (InputFields.NumericIntInput.HasValue && Math.Abs(InputFields.NumericIntInput.Value) != 0)
                        this.FieldErrors.RemoveError(nameof(InputFields.NumericIntInput));
                }
            }
        }
    }
}
