/*
 * Contract for one editor field in a form or grid: binding path and value, label and hint tokens,
 * visibility, requiredness, read-only and enabled state, number and spin limits, buttons, clearing
 * and failure display. Many settings come in pairs of a plain value and an Expression<Func<...>>,
 * such as IsVisible and DynamicIsVisible, so a setting can also be given as an expression tree.
 * The field reaches its owner through the get-only FormContext and GridContext properties. It
 * receives edits through ValueEditing, ValueEdited, LostFocus and ValidateRequired.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Norrorel.Framework.Frontend.Classes.Form;

public interface INorrorelFormField : IDisposable
{
    string ValueBindingPath { get; }

    Expression<Func<object>> ItemsSource { get; set; }

    object FieldValue { get; }

    IHasId NullObject { get; set; }

    bool HideSystemEntities { get; set; }

    NorrorelFormFieldType FieldType { get; }

    bool IsRequired { get; set; }

    Expression<Func<bool>> DynamicIsRequired { get; set; }

    bool IsVisible { get; set; }

    /// <summary>
    /// A third visibility setting beside IsVisible and DynamicIsVisible; how they combine is up to
    /// the implementation.
    /// </summary>
    bool TemplatedIsVisible { get; set; }

    Expression<Func<bool>> DynamicIsVisible { get; set; }

    /// <summary>
    ///     StartEditing beim Laden
    /// </summary>
    bool IsDefaultFocus { get; set; }

    /// <summary>
    /// Get-only and nullable, so a field may have no delay.
    /// </summary>
    int? BindingDelayInMilliseconds { get; }

    NorrorelTranslateToken TranslateToken { get; set; }

    NorrorelTranslateToken WatermarkToken { get; set; }

    NorrorelTranslateToken PostfixToken { get; set; }

    Expression<Func<NorrorelTranslateToken>> DynamicPostfixToken { get; set; }

    NorrorelTranslateToken InformationToken { get; set; }

    bool ShowAsBulletPointItem { get; set; }

    ICommand ShowInformationTokenDialogCommand { get; set; }

    bool InformationDialogIsVisible { get; set; }

    Expression<Func<bool>> InformationDialogDynamicIsVisible { get; set; }

    ICommand EditButtonDialogCommand { get; set; }

    bool OnlyIndicateFailure { get; }

    NorrorelTranslateToken FailureReason { get; }

    bool DefaultIsEndOfDay { get; }

    /// <summary>
    /// Get-only, while IsReadOnly further down can be set.
    /// </summary>
    Expression<Func<bool>> DynamicIsReadOnly { get; }

    bool IsTextEditable { get; set; }

    /// <summary>
    /// ValueEditing and ValueEdited take the value as object, whereas LostFocus receives the
    /// displayed text.
    /// </summary>
    void ValueEditing(object value);

    void ValueEdited(object value);

    void LostFocus(string displayText);

    void ValidateRequired(object value);

    bool IsInteger { get; set; }

    int? NumberOfDecimals { get; set; }

    Expression<Func<int?>> DynamicNumberOfDecimals { get; set; }

    bool IsOneWayBinding { get; set; }

    /// <summary>
    /// Read value only on ValueEdited (Property-Changed)
    /// </summary>
    bool IsOneTimeBinding { get; set; }

    /// <summary>
    /// Command and OnClearClicked receive the field itself plus a string and return Task, so one
    /// async handler can serve several fields.
    /// </summary>
    Func<INorrorelFormField, string, Task> Command { get; set; }

    Func<INorrorelFormField, string, Task> OnClearClicked { get; set; }

    NorrorelTranslateToken ButtonToken { get; set; }

    NorrorelImage ButtonImage { get; set; }

    NorrorelFormFieldContentAlignment ButtonContentAlignment { get; set; }

    Expression<Func<bool>> DynamicIsEnabled { get; set; }

    /// <summary>
    /// Clear and ResetBinding are settable Action slots; invoking either directly while it is null
    /// throws NullReferenceException.
    /// </summary>
    Action Clear { get; set; }

    bool HideClear { get; set; }

    Expression<Func<bool>> DynamicHideClear { get; set; }

    INorrorelFormContext FormContext { get; }

    INorrorelGridContext GridContext { get; }

    DisplayWidth DisplayWidth { get; set; }

    int? DisplayHeightInPixels { get; set; }

    bool IsReadOnly { get; set; }

    bool EditButtonIsVisible { get; set; }

    Expression<Func<bool>> EditButtonDynamicIsVisible { get; set; }

    bool EditButtonIsEnabled { get; set; }

    bool AllowNullInput { get; set; }

    bool ShowFailureIndicator { get; set; }

    bool ShowPostFixLabel { get; set; }

    bool HideBorder { get; set; }

    bool ActivateEditorOnLoad { get; set; }

    /// <summary>
    /// A plain int, whereas DisplayHeightInPixels and NumberOfDecimals are nullable and can be left
    /// unset.
    /// </summary>
    int MaxLength { get; set; }

    string RegexMask { get; set; }

    double Indentation { get; set; }

    NorrorelFormFieldKey Key { get; set; }

    bool TriggersOnPropertyChanged { get; set; }

    /// <summary>
    /// One overload takes raw text, the other a NorrorelTranslateToken; FailureReason itself is a
    /// get-only token.
    /// </summary>
    void SetFailureReason(string failureReason);

    void SetFailureReason(NorrorelTranslateToken translateToken);

    /// <summary>
    /// The minimum and maximum are nullable, while SpinIncrement is a non-nullable decimal.
    /// </summary>
    decimal? MinimumSpinValue { get; set; }

    decimal? MaximumSpinValue { get; set; }

    decimal SpinIncrement { get; set; }

    Expression<Func<NorrorelDynamicQueryFieldCollection>> FilterEditFields { get; set; }

    bool ShowLabelAsBold { get; set; }

    string FileFilter { get; set; }

    // Wird auf der Grid-Seite für das FooterText verwendet.
    string FooterText { get; set; }

    System.Collections.Generic.List<NorrorelColorPalette> CustomColorPalettes { get; set;}

    bool AllowRichTextFormat { get; set; }

    bool LostFocusOnEnter { get; set; }

    bool AllowTextCustomFormatting { get; set; }

    NorrorelTextStyle RichTextStyle { get; set; }

    int VerticalSpacer { get; set; }

    /// <summary>
    ///     Funktion überprüft, ob die oldValue und newValue Werte unterschiedlichen sind.
    /// </summary>
    bool IsNewValueValid(object oldValue, object newValue);

    bool ShowLabelWithCustomFormatting { get; set; }

    bool SetDefaultValue { get; set; }

    bool SetFirstValue { get; set; }

    bool ShowExceptionAsFormFieldFailure { get; set; }

    NorrorelToggleTextButton[] ToggleTextButtons { get; set; }

    Action ResetBinding { get; set; }

    string DisplayMember { get; set; }

    bool ShowLabel { get; set; }
    bool AllowCreateNew { get; set; }
}
