/*
 * Holds the settings, value access, required-value validation and edit callbacks for one field of
 * a form, with T as the value type its callbacks receive. The PropertyChanged weaver adds change
 * notification to every auto-property, so changes to settings are announced. Many settings come as
 * a plain flag plus an expression; the constructor points each expression at its flag until a With
 * method replaces it. An edit goes from ValueEditing or ValueEdited through InvokeChangeChandler,
 * which first runs ValidateRequired to set or clear FailureReason and then calls the user callback
 * with the value cast to T. The With methods return the same instance so that calls can be
 * chained, and Dispose drops delegates and disposes the grid context and custom handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Form
{
	[AddINotifyPropertyChangedInterface]
	public class NorrorelFormField<T> : INorrorelFormField
	{
		public string ValueBindingPath { get; private set; }
		public Expression<Func<object>> ItemsSource { get; set; }
		public NorrorelFormFieldType FieldType { get; }

		/// <summary>
		/// Compiles the context's DynamicEntity expression on every read and invokes it. When
		/// ValueBindingPath is not blank, the value is read from the result through
		/// GetNestedPropValue; otherwise the whole result is returned. A missing context,
		/// expression or entity gives null.
		/// </summary>
		public object FieldValue => !string.IsNullOrWhiteSpace(this.ValueBindingPath) ? FormContext?.DynamicEntity?.Compile()?.Invoke()?.GetNestedPropValue(this.ValueBindingPath) : FormContext?.DynamicEntity?.Compile()?.Invoke();

		/// <summary>
		/// In ValidateRequired a null value counts as missing only while this is null.
		/// </summary>
		public IHasId NullObject { get; set; }
		public bool HideSystemEntities { get; set; }
		public NorrorelTranslateToken TranslateToken { get; set; }
		public NorrorelTranslateToken WatermarkToken { get; set; }
		public NorrorelTranslateToken PostfixToken { get; set; }
		public Expression<Func<NorrorelTranslateToken>> DynamicPostfixToken { get; set; }
		public int? BindingDelayInMilliseconds { get; set; }
		public NorrorelTranslateToken InformationToken { get; set; }
		public bool ShowAsBulletPointItem { get; set; }
		public ICommand ShowInformationTokenDialogCommand { get; set; }
		public bool InformationDialogIsVisible { get; set; } = true;
		public Expression<Func<bool>> InformationDialogDynamicIsVisible { get; set; }
		public ICommand EditButtonDialogCommand { get; set; }
		public bool AllowNullInput { get; set; }
		public bool ShowFailureIndicator { get; set; }
		public bool ShowPostFixLabel { get; set; }
		public bool HideBorder { get; set; }
		public bool OnlyIndicateFailure { get; set; }
		/// <summary>
		/// Set only by SetFailureReason and ValidateRequired; ValidateRequired clears only the
		/// RequiredValue token, so any other reason stays until replaced.
		/// </summary>
		public NorrorelTranslateToken FailureReason { get; private set; }

		/// <summary>
		/// Null or "" clears the reason, but a whitespace string such as " " is still turned into a
		/// token by FromCode.
		/// </summary>
		public void SetFailureReason(string failureReason)
			=> this.FailureReason = string.IsNullOrEmpty(failureReason) ? null : NorrorelTranslateToken.FromCode(failureReason);

		public void SetFailureReason(NorrorelTranslateToken translateToken)
			=> this.FailureReason = translateToken;

		public bool DefaultIsEndOfDay { get; set; }

		public bool TriggersOnPropertyChanged { get; set; }

		public decimal? MinimumSpinValue { get; set; }
		public decimal? MaximumSpinValue { get; set; }
		public decimal SpinIncrement { get; set; }

		public bool ShowLabelWithCustomFormatting { get; set; }

		public bool IsInteger { get; set; }
		public int? NumberOfDecimals { get; set; }
		public Expression<Func<int?>> DynamicNumberOfDecimals { get; set; }

		public bool IsReadOnly { get; set; }
		public bool EditButtonIsVisible { get; set; }
		public Expression<Func<bool>> EditButtonDynamicIsVisible { get; set; }
		public bool EditButtonIsEnabled { get; set; }
		public Expression<Func<bool>> DynamicIsReadOnly { get; set; }
		public bool IsTextEditable { get; set; }
		public DisplayWidth DisplayWidth { get; set; }
		public int? DisplayHeightInPixels { get; set; }
		public INorrorelGridContext GridContext { get; set; }
		public bool IsOneWayBinding { get; set; }
		public bool IsOneTimeBinding { get; set; }
		public Func<INorrorelFormField, string, System.Threading.Tasks.Task> Command { get; set; }
		public Func<INorrorelFormField, string, System.Threading.Tasks.Task> OnClearClicked { get; set; }
		public NorrorelTranslateToken ButtonToken { get; set; }
		public NorrorelImage ButtonImage { get; set; }
		public NorrorelFormFieldContentAlignment ButtonContentAlignment { get; set; }
		public Expression<Func<bool>> DynamicIsEnabled { get; set; }

		public Action Clear { get; set; }
		public bool HideClear { get; set; }
		public Expression<Func<bool>> DynamicHideClear { get; set; }
		public bool ActivateEditorOnLoad { get; set; }
		public int MaxLength { get; set; }
		public double Indentation { get; set; }
		public string RegexMask { get; set; }
		public bool IsRequired { get; set; }
		public Expression<Func<bool>> DynamicIsRequired { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool TemplatedIsVisible { get; set; } = true;
		public Expression<Func<bool>> DynamicIsVisible { get; set; }
		public bool IsDefaultFocus { get; set; }
		/// <summary>
		/// Assigned once in the constructor and may be null; ValidateRequired checks for that
		/// before reading NoValidationRequired.
		/// </summary>
		public INorrorelFormContext FormContext { get; }

		public Func<T, System.Threading.Tasks.Task> OnFieldUserEditing { get; set; }
		public Func<T, System.Threading.Tasks.Task> OnFieldUserEdited { get; set; }
		public Func<string, System.Threading.Tasks.Task> OnLostFocus { get; set; }

		public NorrorelFormFieldKey Key { get; set; }
		public Expression<Func<NorrorelDynamicQueryFieldCollection>> FilterEditFields { get; set; }

		public bool ShowLabelAsBold { get; set; }

		public string FileFilter { get; set; }
		public string FooterText { get; set; }
		public List<NorrorelColorPalette> CustomColorPalettes { get; set; } = new List<NorrorelColorPalette>();
		public bool AllowRichTextFormat { get; set; }
		public bool LostFocusOnEnter { get; set; }
		public bool AllowTextCustomFormatting { get; set; }
		public NorrorelTextStyle RichTextStyle { get; set; } = NorrorelTextStyle.None;

		/// <summary>
		/// The interface call forwards to the delegate property of the same name, so replacing that
		/// delegate changes what callers through INorrorelFormField get.
		/// </summary>
		bool INorrorelFormField.IsNewValueValid(object oldValue, object newValue)
			=> this.IsNewValueValid(oldValue, newValue);

		/// <summary>
		/// The default accepts every pair of old and new values.
		/// </summary>
		public Func<object, object, bool> IsNewValueValid { get; set; } = (o, o1) => true;

		public bool SetDefaultValue { get; set; }
		public bool SetFirstValue { get; set; }


		public bool ShowExceptionAsFormFieldFailure { get; set; }

		public NorrorelToggleTextButton[] ToggleTextButtons { get; set; }

		public Action ResetBinding { get; set; }
		/// <summary>
		/// Defaults to "DisplayValue" unless WithDisplayMember sets another name.
		/// </summary>
		public string DisplayMember { get; set; } = "DisplayValue";
		public bool ShowLabel { get; set; } = true;
		public bool AllowCreateNew { get; set; }

		public int VerticalSpacer { get; set; }

		/// <summary>
		/// The dynamic expressions are lambdas over this instance, so they read the current flag on
		/// every call. For example, WithIsRequired(true) after construction still makes
		/// DynamicIsRequired return true, unless WithDynamicIsRequired has replaced it.
		/// </summary>
		public NorrorelFormField(INorrorelFormContext parentcontext, NorrorelFormFieldType fieldType, NorrorelTranslateToken token, string valuebinding, DisplayWidth displayWidth, bool isRequired = false, Func<T, System.Threading.Tasks.Task> onFieldUserEdited = null, Func<T, System.Threading.Tasks.Task> onFieldUserEditing = null)
		{
			this.FieldType = fieldType;
			this.TranslateToken = token;
			this.DisplayWidth = displayWidth;
			this.OnlyIndicateFailure = true;
			this.IsRequired = isRequired;
			this.DynamicIsRequired = () => this.IsRequired;
			this.ShowFailureIndicator = true;
			this.ShowPostFixLabel = true;

			this.FormContext = parentcontext;
			this.OnFieldUserEdited = onFieldUserEdited;
			this.OnFieldUserEditing = onFieldUserEditing;

			this.DynamicIsReadOnly = () => this.IsReadOnly;
			this.DynamicIsVisible = () => this.IsVisible;
			this.EditButtonDynamicIsVisible = () => this.EditButtonIsVisible;
			this.InformationDialogDynamicIsVisible = () => this.InformationDialogIsVisible;
			this.DynamicPostfixToken = () => this.PostfixToken;
			this.DynamicNumberOfDecimals = () => this.NumberOfDecimals;

			this.ValueBindingPath = valuebinding;

			this.DynamicHideClear = () => this.HideClear;
			this.AllowNullInput = true;
			this.ButtonImage = NorrorelImage.None;
			this.ButtonContentAlignment = NorrorelFormFieldContentAlignment.Center;
			// Only Title fields start with a bold label; WithShowLabelAsBold can change it later.
			this.ShowLabelAsBold = fieldType == NorrorelFormFieldType.Title;
			this.IsTextEditable = true;
			this.SetDefaultValue = false;
			this.SetFirstValue = false;
			this.ShowExceptionAsFormFieldFailure = true;
			this.ShowLabel = true;
			this.VerticalSpacer = 34;
		}

		/// <summary>
		/// Sets FailureReason to RequiredValue when the field is required and the value counts as
		/// missing, and clears a RequiredValue failure once that no longer holds.
		/// </summary>
		public void ValidateRequired(object value)
		{
			if (this.FormContext != null && this.FormContext.NoValidationRequired)
				return;

			// The expression is compiled again on each call; after Dispose it is null and the
			// plain IsRequired flag decides.
			if (this.DynamicIsRequired?.Compile().Invoke() ?? this.IsRequired)
			{
				// Clears any earlier required failure first, so that a field which is now filled
				// loses the failure while other reasons stay.
				if (this.FailureReason == NorrorelTranslateToken.RequiredValue)
				{
					this.FailureReason = null;
				}

				if (this.FieldType == NorrorelFormFieldType.MultiLanguageText)
				{
					// For multi-language text the check reads FieldValue from the form context,
					// not the value passed in.
					MultiLanguageText multiLanguageText = this.FieldValue as MultiLanguageText;
					if (multiLanguageText == null || multiLanguageText.IsEmpty())
					{
						this.FailureReason = NorrorelTranslateToken.RequiredValue;
					}
				}
				else
				{
					if (value is string && string.IsNullOrWhiteSpace((string)value))
					{
						this.FailureReason = NorrorelTranslateToken.RequiredValue;
					}
					else if (value == null && this.NullObject == null)
					{
						this.FailureReason = NorrorelTranslateToken.RequiredValue;
					}
					else if (this.FieldType == NorrorelFormFieldType.Lookup && object.Equals(value, 0))
					{
						this.FailureReason = NorrorelTranslateToken.RequiredValue;
					}
					else if (this.FieldType == NorrorelFormFieldType.TokenCheckedComboBox || this.FieldType == NorrorelFormFieldType.TokenComboEdit)
					{
						// Only a non-null list with no items fails; a null or non-list value
						// passes this branch.
						IList list = value as IList;
						if (list != null && list.Count == 0)
						{
							this.FailureReason = NorrorelTranslateToken.RequiredValue;
						}
					}
				}
			}
			else if (this.FailureReason == NorrorelTranslateToken.RequiredValue)
			{
				// A field that is not required keeps other failure reasons and loses only the
				// required one.
				this.FailureReason = null;
			}
		}

		/// <summary>
		/// Runs validation and then the editing callback. A null value becomes default(T); with T
		/// as int, null becomes 0, which a required Lookup field then rejects.
		/// </summary>
		public async void ValueEditing(object value)
		{
			if (value == null)
				value = default(T);

			// A value that reports no read permission stops here, before both validation and the
			// callback; values that are not ISecurityItem continue.
			if (
				(value as ISecurityItem)?.HasReadPermission == false
				)
			{
				return;
			}

			await this.InvokeChangeChandler(this.OnFieldUserEditing, value);
		}

		/// <summary>
		/// Same path as ValueEditing, but ends in the edited callback instead of the editing one.
		/// </summary>
		public async void ValueEdited(object value)
		{
			if (value == null)
				value = default(T);

			if (
				(value as ISecurityItem)?.HasReadPermission == false
				)
			{
				return;
			}

			await this.InvokeChangeChandler(this.OnFieldUserEdited, value);
		}

		/// <summary>
		/// Passes the display text to OnLostFocus when one is set; no validation runs on this path.
		/// </summary>
		public async void LostFocus(string displayValue)
		{
			if (this.OnLostFocus != null)
			{
				await this.OnLostFocus(displayValue);
			}
		}

		/// <summary>
		/// Validation runs before the null check on the handler, so FailureReason is kept current
		/// even when no callback is set.
		/// </summary>
		private async System.Threading.Tasks.Task InvokeChangeChandler(Func<T, System.Threading.Tasks.Task> handler, object value, bool runValidator = true)
		{
			if (runValidator)
				this.ValidateRequired(value);

			if (handler == null)
				return;

			// Numeric values are converted with ToNullableDouble and then unboxed to T, so for
			// these field types T has to be double or double?, or the cast throws
			// InvalidCastException.
			if (this.FieldType == NorrorelFormFieldType.Numeric || this.FieldType == NorrorelFormFieldType.NumericSpin)
			{
				await handler((T)(object)value.ToNullableDouble());
			}
			else
			{
				// The value has to be a T already, or null when T allows null.
				await handler((T)value);
			}
		}

		/// <summary>
		/// Disposed together with the field in Dispose.
		/// </summary>
		public IDisposable CustomHandler { get; set; }

		/// <summary>
		/// After this runs, ValidateRequired falls back to IsRequired because DynamicIsRequired is
		/// null.
		/// </summary>
		public void Dispose()
		{
			this.OnFieldUserEdited = null;
			this.DynamicIsReadOnly = null;
			this.DynamicIsRequired = null;
			this.ShowInformationTokenDialogCommand = null;
			this.Clear = null;
			this.Command = null;
			this.ResetBinding = null;

			((IDisposable)this.GridContext)?.Dispose();
			this.CustomHandler?.Dispose();
		}

		/// <summary>
		/// Turning on a text style also enables custom formatting. Passing NorrorelTextStyle.None
		/// still leaves formatting enabled.
		/// </summary>
		public NorrorelFormField<T> WithApplyRichTextStyle(NorrorelTextStyle textStyle)
		{
			this.AllowTextCustomFormatting = true;
			this.RichTextStyle = textStyle;
			return this;
		}

		public NorrorelFormField<T> WithAllowRichTextFormat(bool allowRichTextFormat)
		{
			this.AllowRichTextFormat = allowRichTextFormat;
			return this;
		}

		public NorrorelFormField<T> WithLostFocusOnEnter(bool lostFocusOnEnter)
		{
			this.LostFocusOnEnter = lostFocusOnEnter;
			return this;
		}

		/// <summary>
		/// Stores the caller's list itself in place of the default empty one; null is stored as
		/// given.
		/// </summary>
		public NorrorelFormField<T> WithCustomColorPalettes(List<NorrorelColorPalette> colorPalettes)
		{
			this.CustomColorPalettes = colorPalettes;
			return this;
		}

		/// <summary>
		/// Replaces the default check that accepts every change.
		/// </summary>
		public NorrorelFormField<T> WithCheckIsNewValueValid(Func<object, object, bool> checkMethod)
		{
			this.IsNewValueValid = checkMethod;
			return this;
		}

		public NorrorelFormField<T> WithShowLabelAsBold(bool showLabelAsBold = true)
		{
			this.ShowLabelAsBold = showLabelAsBold;
			return this;
		}

		public NorrorelFormField<T> WithHideBorder(bool hideBorder)
		{
			this.HideBorder = hideBorder;
			return this;
		}


		public NorrorelFormField<T> WithActivateEditorOnLoad(bool activate)
		{
			this.ActivateEditorOnLoad = activate;
			return this;
		}

		/// <summary>
		/// Takes effect through the default DynamicIsReadOnly, unless WithDynamicIsReadOnly has
		/// replaced it.
		/// </summary>
		public NorrorelFormField<T> WithIsReadOnly(bool isreadonly = true)
		{
			this.IsReadOnly = isreadonly;
			return this;
		}

		/// <summary>
		/// Read through DynamicIsRequired while that still holds the constructor's lambda.
		/// </summary>
		public NorrorelFormField<T> WithIsRequired(bool isRequired = true)
		{
			this.IsRequired = isRequired;
			return this;
		}

		public NorrorelFormField<T> WithAllowNullInput(bool allowNullInput = true)
		{
			this.AllowNullInput = allowNullInput;
			return this;
		}

		public NorrorelFormField<T> WithIsOneWayBinding(bool isonewaybinding = true)
		{
			this.IsOneWayBinding = isonewaybinding;
			return this;
		}

		public NorrorelFormField<T> WithMaxLength(int maxlength)
		{
			this.MaxLength = maxlength;
			return this;
		}

		public NorrorelFormField<T> WithShowFailureIndicator(bool show = true)
		{
			this.ShowFailureIndicator = show;
			return this;
		}

		public NorrorelFormField<T> WithShowPostFixLabel(bool show)
		{
			this.ShowPostFixLabel = show;
			return this;
		}

		/// <summary>
		/// The default DynamicNumberOfDecimals returns this value; WithDynamicNumberOfDecimals
		/// replaces that link.
		/// </summary>
		public NorrorelFormField<T> WithNumberOfDecimals(int? numDecimals)
		{
			this.NumberOfDecimals = numDecimals;
			return this;
		}

		public NorrorelFormField<T> WithDynamicNumberOfDecimals(Expression<Func<int?>> dynamicNumDecimals)
		{
			this.DynamicNumberOfDecimals = dynamicNumDecimals;
			return this;
		}

		public NorrorelFormField<T> WithPostfixToken(NorrorelTranslateToken token)
		{
			this.PostfixToken = token;
			return this;
		}

		/// <summary>
		/// Replaces the default expression, which returns PostfixToken, so later calls to
		/// WithPostfixToken no longer reach it.
		/// </summary>
		public NorrorelFormField<T> WithDynamicPostfixToken(Expression<Func<NorrorelTranslateToken>> dynamicToken)
		{
			this.DynamicPostfixToken = dynamicToken;
			return this;
		}

		public NorrorelFormField<T> WithInformationToken(NorrorelTranslateToken token)
		{
			this.InformationToken = token;
			return this;
		}

		public NorrorelFormField<T> WithShowAsBulletPointItem(bool showAsBulletPointItem)
		{
			this.ShowAsBulletPointItem = showAsBulletPointItem;
			return this;
		}

		public NorrorelFormField<T> WithInformationTokenDialogCommand(ICommand showInDialogCommand)
		{
			this.ShowInformationTokenDialogCommand = showInDialogCommand;
			return this;
		}

		public NorrorelFormField<T> WithDynamicInformationDialogIsVisible(Expression<Func<bool>> isVisible)
		{
			this.InformationDialogDynamicIsVisible = isVisible;
			return this;
		}

		public NorrorelFormField<T> WithEditButtonDialogCommand(ICommand editButtonDialogCommand)
		{
			this.EditButtonDialogCommand = editButtonDialogCommand;
			return this;
		}

		public NorrorelFormField<T> WithEditButtonIsEnabled(bool editButtonIsEnabled)
		{
			this.EditButtonIsEnabled = editButtonIsEnabled;
			return this;
		}

		public NorrorelFormField<T> WithEditButtonIsVisible(bool editButtonIsVisible)
		{
			this.EditButtonIsVisible = editButtonIsVisible;
			return this;
		}

		public NorrorelFormField<T> WithWatermarkToken(NorrorelTranslateToken token)
		{
			this.WatermarkToken = token;
			return this;
		}

		public NorrorelFormField<T> WithDisplayMember(string displayMember)
		{
			this.DisplayMember = displayMember;
			return this;
		}

		public NorrorelFormField<T> WithDisplayWidth(DisplayWidth width)
		{
			this.DisplayWidth = width;
			return this;
		}

		public NorrorelFormField<T> WithIsOneTimeBinding(bool isOneTimeBinding)
		{
			this.IsOneTimeBinding = isOneTimeBinding;
			return this;
		}

		public NorrorelFormField<T> WithBindingDelayInMilliseconds(int? milliseconds)
		{
			this.BindingDelayInMilliseconds = milliseconds;
			return this;
		}

		public NorrorelFormField<T> WithOnFieldUserEditing(Func<T, System.Threading.Tasks.Task> onFieldUserEditing)
		{
			this.OnFieldUserEditing = onFieldUserEditing;
			return this;
		}


		public NorrorelFormField<T> WithDisplayHeightInPixels(int? pixels)
		{
			this.DisplayHeightInPixels = pixels;
			return this;
		}

		public NorrorelFormField<T> WithDynamicIsEnabled(Expression<Func<bool>> dynamicIsEnabled)
		{
			this.DynamicIsEnabled = dynamicIsEnabled;
			return this;
		}

		/// <summary>
		/// After this, IsRequired and WithIsRequired have no effect on ValidateRequired until
		/// Dispose sets the expression to null.
		/// </summary>
		public NorrorelFormField<T> WithDynamicIsRequired(Expression<Func<bool>> dynamicIsRequired)
		{
			this.DynamicIsRequired = dynamicIsRequired;
			return this;
		}

		public NorrorelFormField<T> WithDynamicIsReadOnly(Expression<Func<bool>> dynamicIsReadOnly)
		{
			this.DynamicIsReadOnly = dynamicIsReadOnly;
			return this;
		}

		public NorrorelFormField<T> WithIsTextEditable(bool isTextEditable)
		{
			this.IsTextEditable = isTextEditable;
			return this;
		}

		public NorrorelFormField<T> WithHideClear(bool hideClear = true)
		{
			this.HideClear = hideClear;
			return this;
		}

		/// <summary>
		/// Overrides the default link to HideClear.
		/// </summary>
		public NorrorelFormField<T> WithDynamicHideClear(Expression<Func<bool>> dynamicHideClear)
		{
			this.DynamicHideClear = dynamicHideClear;
			return this;
		}

		public NorrorelFormField<T> WithIsVisible(bool isVisible)
		{
			this.IsVisible = isVisible;
			return this;
		}

		/// <summary>
		/// Once replaced, IsVisible and WithIsVisible no longer feed DynamicIsVisible.
		/// </summary>
		public NorrorelFormField<T> WithDynamicIsVisible(Expression<Func<bool>> dynamicIsVisible)
		{
			this.DynamicIsVisible = dynamicIsVisible;
			return this;
		}

		/// <summary>
		/// Called with no argument, the indentation is 25.
		/// </summary>
		public NorrorelFormField<T> WithIndentation(double indentation = 25)
		{
			this.Indentation = indentation;
			return this;
		}

		public NorrorelFormField<T> WithKey(NorrorelFormFieldKey key)
		{
			this.Key = key;
			return this;
		}

		public NorrorelFormField<T> WithFooterText(string footerText)
		{
			this.FooterText = footerText;
			return this;
		}

		/// <summary>
		/// The handler given here is disposed by this field's Dispose.
		/// </summary>
		public NorrorelFormField<T> WithCustomHandler(IDisposable customHandler)
		{
			this.CustomHandler = customHandler;
			return this;
		}

		/// <summary>
		/// Zero or one selected button is accepted; two or more selected throw a NorrorelException
		/// before anything is stored.
		/// </summary>
		public NorrorelFormField<T> WithToggleTextButtons(params NorrorelToggleTextButton[] buttons)
		{
			if (buttons.Count(x => x.IsSelected) > 1)
			{
				throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "More than one button is set as selected!");
			}

			this.ToggleTextButtons = buttons;
			return this;
		}

		public NorrorelFormField<T> WithAllowCreateNew(bool allowCreateNew)
		{
			this.AllowCreateNew = allowCreateNew;
			return this;
		}
	}
}
