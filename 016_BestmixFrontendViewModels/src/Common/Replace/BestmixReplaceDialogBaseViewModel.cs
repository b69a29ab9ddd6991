/*
 * Base view model for a dialog that replaces the values of one grid column, with its input kept in
 * a TInputFields object and checked by a Validator. OnInitialized creates fresh input fields,
 * picks the default row selection, builds the form through the abstract BuildFormContext,
 * subscribes the validator and then sets which input is visible for the current replace option.
 * Confirm validates the input fields and, if no field errors remain, hands them to the replace
 * delegate passed to the constructor. ValidateAndSetExpressionResults runs a stored expression
 * over grid rows and stores the per-row results on the input fields. Cleanup disposes the
 * validator that OnInitialized subscribed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Common.Replace
{
    /// <summary>
    /// This is a dialog to replace a strings value with a new value with different options.
    /// The rules:
    /// - The destination property of the replace MUST be a string
    /// - All fields of the EF object must be nullable, where the dialog selection is not determining which field is nullable.
    /// 
    /// This class contains the logic to do the replace after confirm has been called. For this it uses a Func given by the implementation on when the dialog should be shown
    /// to determine what to replace and how to replace it. Since the Func can only alter the state once, the function should been given up front when calling show.
    /// 
    /// At all times we only want 1 input field for the value by design. 
    /// </summary>
    public abstract class BestmixReplaceDialogBaseViewModel<TInputFields> : DialogViewModelBase, ICanConfirm, ICanCancel, IHasFieldErrors
        where TInputFields : class, IReplaceInputFields, IHasFieldErrors, new()
    {
        protected readonly List<NorrorelReplaceDialogOption> _replaceOptions;
        /// <summary>
        /// Decides how GetGridFieldValue reads a cell: Text uses ToString, MultiLanguageText uses
        /// the current data language text, and any other type makes expression validation throw
        /// NotSupportedException.
        /// </summary>
        protected readonly ReplaceInputType _inputType;
        /// <summary>
        /// Subscribed to InputFields in OnInitialized and run again in Confirm; its errors land in
        /// InputFields.FieldErrors, which is the source of FieldErrors and HasValidationErrors.
        /// </summary>
        protected readonly Validator<TInputFields> _validator;
        private readonly RoslynExpressionHelper _expressionHelper;

        /// <summary>
        /// Receives the validated InputFields from Confirm; the constructor's Ensure rejects a null
        /// delegate.
        /// </summary>
        private readonly Func<TInputFields, Task> _replaceMethod;

        private NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<TInputFields>> _formContext;
        private TInputFields _inputFields;
        private bool _isValueVisible;
        private bool _isFactorVisible;
        private bool _isNewValueVisible;
        private bool _isOldValueVisible;
        private bool _isExpressionVisible;

        private bool _showRadioButtonsForReplaceRowsOptions;
        private int _selectedRowCount;
        private NorrorelReplaceRowSelection _replaceRowSelectionOption;
        /// <summary>
        /// Nothing in the constructor sets this, so it starts false and SetRadioButtonDefaults
        /// chooses SelectedRows unless it is set true before OnInitialized runs.
        /// </summary>
        private bool _isAllRowsEnabled;

        public BestmixReplaceDialogBaseViewModel(
            NorrorelTranslateToken columnDisplayToken, 
            List<NorrorelReplaceDialogOption> replaceOptions, 
            ReplaceInputType inputType, 
            Func<TInputFields, Task> replaceMethod, 
            Validator<TInputFields> validator, 
            NorrorelUserSettingKey windowSettingsKey = null, 
            double defaultwidth = 800, 
            double defaultheight = 300,
            bool showAllOrSelectedRowsOption = false,
            int selectedRowCount = 0)
        {
            _replaceOptions = replaceOptions;
            _inputType = inputType;
            _validator = validator;
            _replaceMethod = replaceMethod;
            // Assigned through the properties rather than the fields, so the change notifications
            // and the dependent AmountOfRowsSelectedToken are raised.
            ShowRadioButtonsForReplaceRowsOptions = showAllOrSelectedRowsOption;
            SelectedRowCount = selectedRowCount;
            _expressionHelper = new RoslynExpressionHelper();

            DisplayToken = NorrorelTranslateToken.UILabel_ReplaceValues;
            SubTitle = NorrorelTranslateToken.UILabel_ReplaceOrModify.WithParams(columnDisplayToken.TokenTranslatedValue);
            WhatToReplaceToken = NorrorelTranslateToken.UILabel_WhatDoYouWantToReplace;
            // Without a settings key the shared Replace_Dialog key is used, so every dialog opened
            // that way shares one stored window size, created at 800 by 300 by default.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowSettingsKey ?? NorrorelUserSettingKey.Replace_Dialog, defaultwidth, defaultheight);
            UseModernStyle = false;

            // Runs after all fields are assigned, so a missing delegate fails when the dialog is
            // constructed instead of later inside Confirm.
            Ensure.That(_replaceMethod != null, "BestmixReplaceDialogBaseViewModel needs a replace method in order to do anything usefull. Please provide a replace method.");
        }

        public override
        NorrorelTranslateToken DisplayToken { get; }

        public NorrorelTranslateToken SubTitle { get; }
        public NorrorelTranslateToken WhatToReplaceToken { get; }
        public string AllRowsToken => NorrorelReplaceRowSelection.AllRows.TranslateToken.TokenTranslatedValue;
        public string SelectedRowsToken => NorrorelReplaceRowSelection.SelectedRows.TranslateToken.TokenTranslatedValue;
        /// <summary>
        /// Built from SelectedRowCount; the SelectedRowCount setter raises a change for this
        /// property so the label text follows the count.
        /// </summary>
        public string AmountOfRowsSelectedToken => NorrorelTranslateToken.UILabel_NumberOfRowsSelected.WithParams(SelectedRowCount).TokenTranslatedValue;

        public override NorrorelImage Image => NorrorelImage.Replace;

        public NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<TInputFields>> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// The radio options are dynamic per dialog through AddInputElement, which directly gets passed to WindowHelper.ShowDialog
        /// </summary>
        public NorrorelReplaceRowSelection NorrorelReplaceRowSelection
        {
            get => _replaceRowSelectionOption;
            set
            {
                if (Equals(_replaceRowSelectionOption, value)) return;
                _replaceRowSelectionOption = value;
                OnPropertyChanged(nameof(NorrorelReplaceRowSelection));
            }
        }

        public TInputFields InputFields
        {
            get => _inputFields;
            set
            {
                if (Equals(_inputFields, value)) return;
                _inputFields = value;
                // FieldErrors and HasValidationErrors both read from the current InputFields
                // instance, so replacing the instance must notify them as well, or the view keeps
                // showing the old errors.
                OnPropertyChanged(nameof(FieldErrors));
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(InputFields));
            }
        }

        #region Replace Visibility
        public bool IsValueVisible
        {
            get => _isValueVisible;
            set
            {
                if (_isValueVisible == value) return;
                _isValueVisible = value;
                OnPropertyChanged(nameof(IsValueVisible));
            }
        }
        public bool IsFactorVisible
        {
            get => _isFactorVisible;
            set
            {
                if (_isFactorVisible == value) return;
                _isFactorVisible = value;
                OnPropertyChanged(nameof(IsFactorVisible));
            }
        }
        public bool IsNewValueVisible
        {
            get => _isNewValueVisible;
            set
            {
                if (_isNewValueVisible == value) return;
                _isNewValueVisible = value;
                OnPropertyChanged(nameof(IsNewValueVisible));
            }
        }
        public bool IsOldValueVisible
        {
            get => _isOldValueVisible;
            set
            {
                if (_isOldValueVisible == value) return;
                _isOldValueVisible = value;
                OnPropertyChanged(nameof(IsOldValueVisible));
            }
        }
        public bool IsExpressionVisible
        {
            get => _isExpressionVisible;
            set
            {
                if (_isExpressionVisible == value) return;
                _isExpressionVisible = value;
                OnPropertyChanged(nameof(IsExpressionVisible));
            }
        }
        public bool ShowRadioButtonsForReplaceRowsOptions
        {
            get => _showRadioButtonsForReplaceRowsOptions;
            set
            {
                if (_showRadioButtonsForReplaceRowsOptions == value) return;
                _showRadioButtonsForReplaceRowsOptions = value;
                OnPropertyChanged(nameof(ShowRadioButtonsForReplaceRowsOptions));
            }
        }
        public int SelectedRowCount
        {
            get => _selectedRowCount;
            set
            {
                if (_selectedRowCount == value) return;
                _selectedRowCount = value;
                OnPropertyChanged(nameof(AmountOfRowsSelectedToken));
                OnPropertyChanged(nameof(SelectedRowCount));
            }
        }
        public bool IsAllRowsEnabled
        {
            get => _isAllRowsEnabled;
            set
            {
                if (_isAllRowsEnabled == value) return;
                _isAllRowsEnabled = value;
                OnPropertyChanged(nameof(IsAllRowsEnabled));
            }
        }

        #endregion

        /// <summary>
        /// The order matters: InputFields must exist before SetRadioButtonDefaults writes the row
        /// selection name into it and before the form is built and the validator subscribed. The
        /// final call throws NotImplementedException if the initial option name is null or is not
        /// one of the six handled names.
        /// </summary>
        public override async Task OnInitialized()
        {
            InputFields = new TInputFields();
            SetRadioButtonDefaults();

            FormContext = await BuildFormContext();

            _validator.Subscribe(InputFields, SubscriptionMode.HandleError);

            await OnReplaceOptionChanged(InputFields.SelectedReplaceOptionName);
        }

        /// <summary>
        /// Override this if you know in which property you don't allow input
        /// </summary>
        public abstract Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<TInputFields>>> BuildFormContext();

        /// <summary>
        /// The string is compared with the option member names through nameof. Add shows Value,
        /// Multiply and Divide show Factor, ReplaceWith shows NewValue, ReplaceValueWith shows
        /// OldValue and NewValue, and Expression shows Expression. Any other name throws before the
        /// errors are cleared. Clearing FieldErrors means switching the option also wipes errors on
        /// the field that stays visible.
        /// </summary>
        protected Task OnReplaceOptionChanged(string replaceOptionName)
        {
            switch (replaceOptionName)
            {
                case nameof(NorrorelReplaceDialogOption.Add):
                    IsValueVisible = true;
                    IsFactorVisible = false;
                    IsOldValueVisible = false;
                    IsNewValueVisible = false;
                    IsExpressionVisible = false;
                    break;
                case nameof(NorrorelReplaceDialogOption.Multiply):
                    IsValueVisible = false;
                    IsFactorVisible = true;
                    IsOldValueVisible = false;
                    IsNewValueVisible = false;
                    IsExpressionVisible = false;
                    break;
                case nameof(NorrorelReplaceDialogOption.Divide):
                    IsValueVisible = false;
                    IsFactorVisible = true;
                    IsOldValueVisible = false;
                    IsNewValueVisible = false;
                    IsExpressionVisible = false;
                    break;
                case nameof(NorrorelReplaceDialogOption.ReplaceWith):
                    IsValueVisible = false;
                    IsFactorVisible = false;
                    IsOldValueVisible = false;
                    IsNewValueVisible = true;
                    IsExpressionVisible = false;
                    break;
                case nameof(NorrorelReplaceDialogOption.ReplaceValueWith):
                    IsValueVisible = false;
                    IsFactorVisible = false;
                    IsOldValueVisible = true;
                    IsNewValueVisible = true;
                    IsExpressionVisible = false;
                    break;
                case nameof(NorrorelReplaceDialogOption.Expression):
                    IsValueVisible = false;
                    IsFactorVisible = false;
                    IsOldValueVisible = false;
                    IsNewValueVisible = false;
                    IsExpressionVisible = true;
                    break;
                default:
                    throw new NotImplementedException("NorrorelReplaceDialogOption " + replaceOptionName);
            }

            // Clear errors that belong to an irrelevant field
            FieldErrors.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false without calling the replace delegate while any field error remains after
        /// validation. It returns true only once the delegate has completed; an exception from the
        /// delegate propagates to the caller.
        /// </summary>
        public override async Task<bool> Confirm()
        {
            await _validator.Validate(InputFields);

            if (HasValidationErrors)
            {
                return false;
            }

            // The using statements dispose the wait cursor and the busy indicator even if the
            // replace delegate throws, so the dialog is not left looking busy.
            using (WaitCursor.CreateWaitCursor(false))
            using (new BusyIndicator(this))
                await _replaceMethod(InputFields);

            return true;
        }

        public NorrorelFieldErrors FieldErrors => InputFields.FieldErrors;
        /// <summary>
        /// True as soon as InputFields holds at least one field error; this is the only check
        /// Confirm makes after validating.
        /// </summary>
        public override bool HasValidationErrors => InputFields.FieldErrors.Count > 0;

        /// <summary>
        /// Releases the validator that OnInitialized subscribed to InputFields.
        /// </summary>
        public override Task Cleanup()
        {
            _validator.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs only when the row option radios are shown. Example: SelectedRowCount 3 gives
        /// SelectedRows; SelectedRowCount 1 with IsAllRowsEnabled true gives AllRows;
        /// IsAllRowsEnabled false gives SelectedRows whatever the count. The choice is written both
        /// to the view model property and to InputFields, because only InputFields reaches the
        /// replace delegate.
        /// </summary>
        private void SetRadioButtonDefaults()
        {
            if (ShowRadioButtonsForReplaceRowsOptions)
            {
                if (SelectedRowCount > 1 || !IsAllRowsEnabled)
                {
                    NorrorelReplaceRowSelection = NorrorelReplaceRowSelection.SelectedRows;
                    InputFields.NorrorelReplaceRowSelectionName = NorrorelReplaceRowSelection.SelectedRows.Name;
                }
                else
                {
                    NorrorelReplaceRowSelection = NorrorelReplaceRowSelection.AllRows;
                    InputFields.NorrorelReplaceRowSelectionName = NorrorelReplaceRowSelection.AllRows.Name;
                }
            }
        }

        /// <summary>
        /// Keeps the view model selection and the name stored in InputFields in step; derived
        /// classes can override this to react to a change of row scope.
        /// </summary>
        public virtual Task ReplaceRowSelectionChanged(NorrorelReplaceRowSelection replaceRowOption)
        {
            NorrorelReplaceRowSelection = replaceRowOption;
            InputFields.NorrorelReplaceRowSelectionName = replaceRowOption.Name;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Validates the expression against all rows and stores successful results in ExpressionResults.
        /// </summary>
        public async Task<bool> ValidateAndSetExpressionResults(ReplaceInputFields replaceInputFields, IList rows, NorrorelGridField gridField)
        {
            // Returns false without touching ExpressionResults when no expression is chosen or
            // when rows or the grid field are missing.
            if (replaceInputFields?.ExpressionId == null || rows == null || gridField == null)
            {
                return false;
            }

            // The expression is loaded by id through the API; a missing expression also returns
            // false and leaves earlier results in place.
            var expression = await ApiClient.Get<Expression>(replaceInputFields.ExpressionId.Value);
            if (expression == null)
            {
                return false;
            }

            // Results are collected in a local dictionary and only assigned once every row has
            // passed, so a failure part-way leaves the previous ExpressionResults unchanged.
            var results = new Dictionary<object, string>();

            foreach (var row in rows)
            {
                // Rows whose read-only binding path evaluates to true are skipped and get no
                // entry; a null flag does not equal true, so that row is processed.
                if (!string.IsNullOrEmpty(gridField.IsReadOnlyBindingPath) && (bool?) row.GetNestedPropValue(gridField.IsReadOnlyBindingPath) == true)
                {
                    continue;
                }

                var value = GetGridFieldValue(row, gridField);
                var newValue = await _expressionHelper.RunExpression(value, expression);

                // A result longer than the column allows fails the whole run: with MaxLength 10, a
                // 12-character result returns false at once. A null result counts as length 0 and
                // passes.
                if (gridField.MaxLength.HasValue && (newValue?.Length ?? 0) > gridField.MaxLength.Value)
                {
                    return false;
                }

                // Keyed by the row object itself, so a row appearing twice in the list keeps only
                // its last result.
                results[row] = newValue;
            }

            replaceInputFields.ExpressionResults = results;
            return true;
        }

        /// <summary>
        /// Returns the current cell text that the expression works on, or null when the row or the
        /// grid field is missing.
        /// </summary>
        private string GetGridFieldValue(object row, NorrorelGridField gridField)
        {
            if (row == null || gridField == null)
            {
                return null;
            }

            switch (_inputType)
            {
                case ReplaceInputType.Text:
                    var value = row.GetNestedPropValue(gridField.FieldBindingPath);
                    // A null cell value gives null instead of throwing, and that null is then
                    // passed to the expression.
                    return value?.ToString();
                case ReplaceInputType.MultiLanguageText:
                    var multiLanguageText = (Norrorel.Framework.Blobs.MultiLanguageText) row.GetNestedPropValue(gridField.FieldBindingPath);
                    return multiLanguageText?.GetCurrentDataLanguageText();
                default:
                    throw new NotSupportedException($"Expression validation is only supported for '{ReplaceInputType.Text}' and '{ReplaceInputType.MultiLanguageText}'. Current type: '{_inputType}'.");
            }
        }
    }
}
