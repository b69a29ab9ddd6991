using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.Classes.Form;

public class NorrorelFormContext<T> : INorrorelFormContext<T>, INotifyPropertyChanged
{
    #region Constructor and Initialization

    private readonly IHasValidity? _validationListener;
    private readonly HashSet<string> _requiredFields;
    private readonly Dictionary<string, List<MaxLengthAttribute>> _maxLengthFields;

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelFormContext&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="validationListener">An optional <see cref="IHasValidity"/> validation listener to receive validation notifications.</param>
    public NorrorelFormContext(IHasValidity? validationListener = null)
    {
        _validationListener = validationListener;
        FormFields = new NorrorelFormFieldCollection();
        // The default expression reads Entity lazily, so bindings that evaluate it always see the
        // current entity rather than the one present at construction.
        DynamicEntity = () => Entity!;
        ShowLabels = true;
        EnableBackgroundColors = true;
        // Forms start out not enforcing required fields; CalculateValidity(true) only checks them
        // after this flag has been cleared.
        NoValidationRequired = true;
        // Required and max-length lookups are computed once from T's attributes, so attributes are
        // never re-read per field added.
        _requiredFields = GetRequiredFields();
        _maxLengthFields = typeof(T).GetPropertiesWithAttribute<MaxLengthAttribute>();
    }

    /// <summary>
    /// Collects all property paths on <typeparamref name="T"/> that are decorated with
    /// <see cref="RequiredFieldAttribute"/>, together with the foreign object property of a
    /// required foreign key. The result is used as a hash set for lookup per field.
    /// </summary>
    private HashSet<string> GetRequiredFields()
    {
        var requiredFields = new HashSet<string>();
        var required = typeof(T).GetPropertiesWithAttribute<RequiredFieldAttribute>();
        var foreignKeys = typeof(T).GetPropertiesWithAttribute<ForeignKeyIdAttribute>();

        foreach (var key in required)
        {
            requiredFields.Add(key.Key);

            if (foreignKeys.ContainsKey(key.Key))
            {
                var fkRelation = foreignKeys[key.Key];
                // Single() assumes exactly one ForeignKeyId attribute on the key property; more
                // than one throws. Marking the foreign object property as well lets a lookup bound
                // to the object, not the id, show as required.
                requiredFields.Add(fkRelation.Single().ForeignObjectPropertyName);
            }
        }

        return requiredFields;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the expression that yields the entity.
    /// </summary>
    /// <value>
    /// The entity expression.
    /// </value>
    public Expression<Func<T>>? DynamicEntity
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // Both the interface-qualified name and the plain name are raised so that listeners on
            // either the generic or the non-generic view are notified.
            RaisePropertyChanged($"{typeof(INorrorelFormContext).FullName}.{nameof(INorrorelFormContext.DynamicEntity)}");
            RaisePropertyChanged(nameof(DynamicEntity));
        }
    }

    /// <summary>
    /// Gets or sets the expression that yields the entity.
    /// </summary>
    /// <value>
    /// The entity expression.
    /// </value>
    Expression<Func<object>>? INorrorelFormContext.DynamicEntity
    {
        // The explicit interface view rebuilds the typed lambda as Func<object>; this works for
        // reference types, and a null DynamicEntity throws here because Body is read without a
        // check.
        get => Expression.Lambda<Func<object>>(DynamicEntity.Body, DynamicEntity.Parameters);
        set
        {
            if (Equals(DynamicEntity, value))
            {
                return;
            }

            // Rebuilding as Func<T> only succeeds when the incoming body's type already matches T;
            // any other body type makes Expression.Lambda throw. The typed setter raises both
            // change names, so the extra raise below repeats the interface-qualified one.
            DynamicEntity = Expression.Lambda<Func<T>>(value.Body, value.Parameters);
            RaisePropertyChanged($"{typeof(INorrorelFormContext).FullName}.{nameof(INorrorelFormContext.DynamicEntity)}");
        }
    }

    /// <summary>
    /// Gets or sets the display token.
    /// </summary>
    /// <value>
    /// The display token.
    /// </value>
    public NorrorelTranslateToken? DisplayToken
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the entity.
    /// </summary>
    /// <value>
    /// The entity.
    /// </value>
    public T Entity
    {
        get => field!;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // Raised under the interface-qualified name as well as the plain one, so listeners
            // watching either form see the change.
            RaisePropertyChanged($"{typeof(INorrorelFormContext).FullName}.{nameof(INorrorelFormContext.Entity)}");
            RaisePropertyChanged(nameof(Entity));
        }
    }

    /// <summary>
    /// Gets or sets the entity.
    /// </summary>
    /// <value>
    /// The entity.
    /// </value>
    object? INorrorelFormContext.Entity
    {
        get => Entity!;
        set
        {
            if (Equals(Entity, value))
            {
                return;
            }

            // A null value is turned into default(T), so for a value-type T the entity becomes its
            // zero value rather than null; a value of another type throws InvalidCastException.
            Entity = (T)(value ?? default(T))!;
            RaisePropertyChanged($"{typeof(INorrorelFormContext).FullName}.{nameof(INorrorelFormContext.Entity)}");
        }
    }

    /// <summary>
    /// Gets or sets the form fields.
    /// </summary>
    /// <value>
    /// The form fields.
    /// </value>
    public NorrorelFormFieldCollection FormFields
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // DefaultFocusedField is derived from the collection, so it must be re-announced
            // whenever the collection is replaced.
            RaisePropertyChanged(nameof(DefaultFocusedField));
            RaisePropertyChanged(nameof(FormFields));
        }
    }

    /// <summary>
    /// Gets or sets the width of the labels in the form context.
    /// </summary>
    /// <value>
    /// The width of the labels in the form context.
    /// </value>
    public int? LabelWidth
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the background colors.
    /// </summary>
    /// <value>
    /// The background colors.
    /// </value>
    public bool EnableBackgroundColors
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show labels].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show labels]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowLabels
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is valid.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
    /// </value>
    public bool IsValid
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [no validation required].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is do not validate]; otherwise, <c>false</c>.
    /// </value>
    public bool NoValidationRequired
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Calculates the validity.
    /// </summary>
    public void CalculateValidity(bool validateRequired = false)
    {
        // Required-field checks run only when asked for and when validation is enabled; otherwise
        // only failures already set on fields decide validity.
        if (validateRequired && !NoValidationRequired)
        {
            FormFields.ForEach(x => { x.ValidateRequired(x.FieldValue); });
        }

        // A form with no fields counts as valid, since All returns true on an empty sequence.
        IsValid = FormFields.All(x => string.IsNullOrEmpty(x.FailureReason));
        // The listener is told after IsValid is updated, so it reads the new value.
        _validationListener?.NotifyValidation();
    }

    /// <summary>
    /// Calculates the validity and returns the labels of all invalid fields.
    /// </summary>
    /// <returns>A list of translated labels for all fields whose <see cref="INorrorelFormField.FailureReason"/> is set.</returns>
    public List<string> CalculateValidityAndGetInvalidFieldLabels()
    {
        var invalidFieldLabels = new List<string>();
        CalculateValidity(true);

        if (!IsValid)
        {
            // Labels come from each failing field's translation token, in field order; a field
            // added without a token here would throw.
            invalidFieldLabels.AddRange(FormFields.Where(x => !string.IsNullOrEmpty(x.FailureReason)).Select(x => x.TranslateToken.TokenTranslatedValue));
        }

        return invalidFieldLabels;
    }

    /// <summary>
    /// Distributes server-side validation errors from an <see cref="IHasFieldErrors"/> domain object
    /// to the matching form fields.
    /// </summary>
    /// <param name="hasFieldErrors">The domain object returned by the service, carrying field-level errors.</param>
    /// <param name="fieldPath">
    /// <para>Determines which fields are updated:</para>
    /// <list type="bullet">
    /// <item><c>null</c> (default) — all fields are updated from <see cref="NorrorelFieldErrors"/>.</item>
    /// <item><c>""</c> (empty) — only the root field is updated (key <c>""</c>).</item>
    /// <item>An explicit path — only the matching field is updated (e.g. <c>"Organization"</c>).</item>
    /// </list>
    /// </param>
    public void ProcessFieldErrors(IHasFieldErrors? hasFieldErrors, string? fieldPath = null)
    {
        ProcessFieldErrors(hasFieldErrors?.FieldErrors, fieldPath);
    }

    /// <summary>
    /// Distributes server-side validation errors from an <see cref="NorrorelFieldErrors"/> collection
    /// to the matching form fields.
    /// </summary>
    /// <param name="fieldErrors">The field-level errors returned by the service.</param>
    /// <param name="fieldPath"><inheritdoc cref="ProcessFieldErrors(IHasFieldErrors?, string?)" path="//param[@name='fieldPath']"/></param>
    public void ProcessFieldErrors(NorrorelFieldErrors? fieldErrors, string? fieldPath = null)
    {
        // Stored before the null check, so passing null clears the previous errors but leaves
        // field failure reasons and validity as they were.
        FieldErrors = fieldErrors;
        if (fieldErrors == null) return;

        if (fieldPath == null)
        {
            // Update all fields
            foreach (var field in FormFields)
            {
                // Every field is overwritten, so a field missing from the errors receives whatever
                // GetError returns for its path, normally clearing an old failure.
                field.SetFailureReason(fieldErrors.GetError(field.ValueBindingPath));
            }
        }
        else
        {
            // Update only the specified field
            INorrorelFormField? field = GetField(fieldPath);
            if (field != null)
            {
                field.SetFailureReason(fieldErrors.GetError(field.ValueBindingPath));
            }
        }

        // Validity is recalculated without required checks, so only the server-supplied failures
        // decide the outcome here.
        CalculateValidity();
    }

    /// <summary>
    /// Gets the field errors received from the last field validation.
    /// </summary>
    /// <value>The field errors, or <c>null</c> if no validation has been performed.</value>
    public NorrorelFieldErrors? FieldErrors
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Checks the focus on the specified field.
    /// </summary>
    /// <param name="field">The field.</param>
    public void SetFocus(Expression<Func<T, object?>>? field)
    {
        // A null expression passes a null path, letting the focus handler decide what to do with
        // no target.
        Focus?.Invoke(field?.PropertyPath());
    }

    /// <summary>
    /// Gets or sets the property path of the field to receive initial keyboard focus
    /// when the view loads, or <c>null</c> if no default focus has been configured.
    /// </summary>
    /// <value>The property path used as <c>DefaultFocusPropertyPath</c>, or <c>null</c>.</value>
    public string? DefaultFocusPropertyPath
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets the form field that is configured to receive initial keyboard focus when the view loads.
    /// </summary>
    /// <value>The field whose <see cref="NorrorelFormField{TFieldType}.IsDefaultFocus"/> is <c>true</c>,
    /// or <c>null</c> if no such field exists.</value>
    public INorrorelFormField? DefaultFocusedField => FormFields?.SingleOrDefault(f => f.IsDefaultFocus);

    /// <summary>
    /// Sets the default focus on the specified field.
    /// </summary>
    /// <param name="field">The field.</param>
    public void SetDefaultFocus(Expression<Func<T, object?>>? field)
    {
        DefaultFocusPropertyPath = field?.PropertyPath();
    }

    /// <summary>
    /// Sets the default focus on the specified field.
    /// </summary>
    /// <param name="field">The field.</param>
    public void SetDefaultFocus(INorrorelFormField? field)
    {
        // Fields bound to a property are focused by path; the flag below is used only for unbound
        // fields such as buttons.
        if (!string.IsNullOrEmpty(field?.ValueBindingPath))
        {
            DefaultFocusPropertyPath = field.ValueBindingPath;
            return;
        }

        if (field != null)
        {
            // Clearing every other flag first keeps at most one field marked as default focus.
            FormFields?.ForEach(f => { f.IsDefaultFocus = false; });
            field.IsDefaultFocus = true;
        }
    }

    /// <summary>
    /// Gets the field.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <returns></returns>
    public INorrorelFormField? GetField(Expression<Func<T, object?>> property)
    {
        return GetField(property?.PropertyPath());
    }

    /// <summary>
    /// Gets the field.
    /// </summary>
    /// <param name="fieldname">The fieldname.</param>
    /// <returns></returns>
    public INorrorelFormField? GetField(string? fieldname)
    {
        // Returns the first match only; two fields bound to the same path make the later one
        // unreachable here. A null name matches unbound fields.
        return FormFields.FirstOrDefault(x => x.ValueBindingPath == fieldname);
    }

    /// <summary>
    /// Gets the field.
    /// </summary>
    /// <param name="translateToken">The translate token.</param>
    /// <returns></returns>
    public INorrorelFormField? GetFieldByTranslateToken(NorrorelTranslateToken translateToken)
    {
        return FormFields.FirstOrDefault(x => x.TranslateToken == translateToken);
    }

    #region Focus

    /// <summary>
    /// Sets the focus.
    /// </summary>
    /// <value>
    /// The focus.
    /// </value>
    public Action<string?> Focus
    {
        private get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    } = _ =>
    {
    };

    #endregion

    /// <summary>
    /// Gets or sets the maximum height.
    /// </summary>
    /// <value>
    /// The maximum height.
    /// </value>
    public double? MaxHeight
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged();
        }
    }

    #endregion

    #region Public

    /// <summary>
    /// Returns true when the property at <paramref name="propertyPath"/> is decorated
    /// with <see cref="RequiredFieldAttribute"/>, or has a matching FK relation.
    /// </summary>
    private bool IsRequired(string? propertyPath) =>
        !string.IsNullOrEmpty(propertyPath) && _requiredFields.Contains(propertyPath);

    /// <summary>
    /// Returns the maximum allowed length for the property at <paramref name="propertyPath"/>.
    /// </summary>
    private int GetMaxLength(string? propertyPath)
    {
        var attributes = _maxLengthFields.GetValueForKey(propertyPath);
        // Zero stands for no limit when the property has no MaxLength attribute; more than one
        // such attribute makes Single() throw.
        return attributes == null ? 0 : attributes.Single().MaxLength;
    }

    /// <summary>
    /// Adds the field title.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldTitle(NorrorelTranslateToken token, int? forcePosition = null)
    {
        var titleFormField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Title, token, null, DisplayWidth._600);
        // Titles and labels hold no value, so they only flag a failure rather than showing a
        // message.
        titleFormField.OnlyIndicateFailure = true;
        FormFields.Add(titleFormField, forcePosition);
        return titleFormField;
    }

    /// <summary>
    /// Adds the field label.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldLabel(NorrorelTranslateToken token, int? forcePosition = null)
    {
        var titleFormField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Label, token, null, DisplayWidth._600);
        titleFormField.OnlyIndicateFailure = true;
        FormFields.Add(titleFormField, forcePosition);
        return titleFormField;
    }

    /// <summary>
    /// Adds the field text.
    /// </summary>
    /// <param name="formFieldKey">The form field key.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldText(NorrorelFormFieldKey formFieldKey, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        // The key's own token supplies the label, and the key is attached after the field has been
        // added.
        return AddFieldText(formFieldKey.TranslateToken, valueBinding, displayWidth, onFieldUserEdited, onFieldUserEditing, forcePosition).WithKey(formFieldKey);
    }

    /// <summary>
    /// Adds the field text.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldText(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var maxLength = GetMaxLength(path);
        // Required and max length come from T's attributes for the bound path; an unbound text
        // field is optional with no limit.
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Text, token, path, displayWidth, required, onFieldUserEdited, onFieldUserEditing).WithMaxLength(maxLength);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field numeric.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<double?> AddFieldNumeric(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<double?, Task>? onFieldUserEdited = null, Func<double?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var formField = new NorrorelFormField<double?>(this, NorrorelFormFieldType.Numeric, token, path, displayWidth, required, onFieldUserEdited, onFieldUserEditing);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds a numeric field with integer display (no decimal separator).
    /// </summary>
    /// <param name="label">The label.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="width">The width.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<double?> AddFieldNumericInt(NorrorelTranslateToken label, Expression<Func<T, object?>>? valueBinding, DisplayWidth width = DisplayWidth.Auto, Func<double?, Task>? onFieldUserEdited = null, Func<double?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var formField = AddFieldNumeric(label, valueBinding, width, onFieldUserEdited, onFieldUserEditing, forcePosition);
        // Set after the field has been added to the collection, so a view already bound to it sees
        // the change via the field itself.
        formField.IsInteger = true;
        return formField;
    }

    /// <summary>
    /// Adds the field numeric spin.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="minValue">The min value.</param>
    /// <param name="maxValue">The max value.</param>
    /// <param name="spinIncrement">The spin increment.</param>
    /// <param name="isInteger">The is integer.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<double?> AddFieldNumericSpin(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, decimal? minValue, decimal? maxValue, decimal spinIncrement = 1, bool isInteger = true, Func<double?, Task>? onFieldUserEdited = null, Func<double?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var formField = new NorrorelFormField<double?>(this, NorrorelFormFieldType.NumericSpin, token, path, displayWidth, required, onFieldUserEdited, onFieldUserEditing);
        formField.MinimumSpinValue = minValue;
        formField.MaximumSpinValue = maxValue;
        formField.SpinIncrement = spinIncrement;
        formField.IsInteger = isInteger;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field multi language.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<MultiLanguageText> AddFieldMultiLanguage(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, Func<MultiLanguageText, Task>? onFieldUserEdited = null, Func<MultiLanguageText, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var maxLength = GetMaxLength(path);
        var formField = new NorrorelFormField<MultiLanguageText>(this, NorrorelFormFieldType.MultiLanguageText, token, path, displayWidth, required, onFieldUserEdited, onFieldUserEditing).WithMaxLength(maxLength);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field date.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<DateTime?> AddFieldDate(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, Func<DateTime?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        // Only the edited callback is passed, in the editing slot position, so a date field has no
        // separate completed-edit handler.
        var formField = new NorrorelFormField<DateTime?>(this, NorrorelFormFieldType.Date, token, path, displayWidth, required, null, onFieldUserEdited);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field datetime.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="isRequired">if set to <c>true</c> [is required].</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="defaultIsEndOfDay">if set to <c>true</c> [default is end of day].</param>
    /// <returns></returns>
    public NorrorelFormField<DateTime?> AddFieldDateTime(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, bool isRequired = false, Func<DateTime?, Task>? onFieldUserEdited = null, int? forcePosition = null, bool defaultIsEndOfDay = false)
    {
        var path = valueBinding?.PropertyPath();
        // Unlike the date field, required here is taken from the argument and not from the
        // RequiredField attribute.
        var formField = new NorrorelFormField<DateTime?>(this, NorrorelFormFieldType.DateTime, token, path, displayWidth, isRequired, null, onFieldUserEdited);
        formField.DefaultIsEndOfDay = defaultIsEndOfDay;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field time.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="isRequired">if set to <c>true</c> [is required].</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<DateTime?> AddFieldTime(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, bool isRequired = false, Func<DateTime?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var formField = new NorrorelFormField<DateTime?>(this, NorrorelFormFieldType.Time, token, path, displayWidth, isRequired, null, onFieldUserEdited);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field password.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldPassword(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        var path = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Password, token, path, displayWidth, required, onFieldUserEdited);
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field check box.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The bound property.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<bool> AddFieldCheckBox(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, Func<bool, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        // A check box is never required because a bool always holds a value.
        var formField = new NorrorelFormField<bool>(this, NorrorelFormFieldType.Bool, token, valueBinding?.PropertyPath(), DisplayWidth.None, false, null, onFieldUserEdited);
        formField.OnlyIndicateFailure = true;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    public NorrorelFormField<bool> AddFieldInverseCheckBox(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, Func<bool, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        // Same as the check box but with the InverseBool type, so the shown state is the negation
        // of the bound value.
        var formField = new NorrorelFormField<bool>(this, NorrorelFormFieldType.InverseBool, token, valueBinding?.PropertyPath(), DisplayWidth.None, false, null, onFieldUserEdited);
        formField.OnlyIndicateFailure = true;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field command.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="commandtoken">The label token.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="executor">The executor.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldCommand(NorrorelTranslateToken token, NorrorelTranslateToken commandtoken, DisplayWidth displayWidth, Func<INorrorelFormField, string?, Task>? executor, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Command, token, null, displayWidth);
        formField.OnlyIndicateFailure = true;
        formField.Command = executor;
        // The constructor token is replaced by the command token, so the command token is what the
        // field shows and what GetFieldByTranslateToken finds.
        formField.TranslateToken = commandtoken;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field multi select.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="executor">The executor.</param>
    /// <param name="clearAction">The clear action.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldMultiSelect(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<INorrorelFormField, string?, Task>? executor, Func<INorrorelFormField, string?, Task>? clearAction, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.MultiSelect, token, valueBinding?.PropertyPath(), displayWidth)
        {
            OnlyIndicateFailure = true, Command = executor, OnClearClicked = clearAction,
        };
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field token checked combo box.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="itemsSource">The items source.</param>
    /// <param name="onFieldUserEditing">The on field user edited.</param>
    /// <returns></returns>
    public NorrorelFormField<System.Collections.IEnumerable?> AddFieldTokenCheckedComboBox(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Expression<Func<object>> itemsSource, Func<System.Collections.IEnumerable?, Task>? onFieldUserEditing = null)
    {
        var field = new NorrorelFormField<System.Collections.IEnumerable?>(this, NorrorelFormFieldType.TokenCheckedComboBox, token, valueBinding?.PropertyPath(), displayWidth, false, null, onFieldUserEditing)
        {
            OnlyIndicateFailure = true, ItemsSource = itemsSource, IsOneWayBinding = true, DisplayMember = "DisplayValue"
        };
        // This adder takes no position argument and always appends.
        FormFields.Add(field);
        return field;
    }

    /// <summary>
    /// Adds a combo box for non-localized item display.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="itemsSource">The items source.</param>
    /// <param name="onFieldUserEditing">The on field user edited.</param>
    /// <returns></returns>
    public NorrorelFormField<System.Collections.IEnumerable?> AddFieldTokenEditComboBox(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Expression<Func<object>> itemsSource, Func<System.Collections.IEnumerable?, Task>? onFieldUserEditing = null)
    {
        var field = new NorrorelFormField<System.Collections.IEnumerable?>(this, NorrorelFormFieldType.TokenComboEdit, token, valueBinding?.PropertyPath(), displayWidth, false, null, onFieldUserEditing)
        {
            OnlyIndicateFailure = true, ItemsSource = itemsSource, IsOneWayBinding = true, DisplayMember = null
        };
        // DisplayMember is null so items are shown as they are, without the DisplayValue member
        // used by the checked combo box.
        FormFields.Add(field);
        return field;
    }

    /// <summary>
    /// Adds the field filter edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldFilterEdit(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.FilterEdit, token, valueBinding?.PropertyPath(), displayWidth);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field color edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="customColorPalettes">Optional custom color palettes. When provided, these are displayed instead of all available system palettes.</param>
    /// <returns></returns>
    public NorrorelFormField<NorrorelColor?> AddFieldColorEdit(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, int? forcePosition = null, List<NorrorelColorPalette>? customColorPalettes = null)
    {
        var formField = new NorrorelFormField<NorrorelColor?>(this, NorrorelFormFieldType.Color, token, valueBinding?.PropertyPath(), displayWidth)
        {
            CustomColorPalettes = customColorPalettes ?? new(),
            OnlyIndicateFailure = true,
            TranslateToken = token,
            TriggersOnPropertyChanged = true
        };
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field font edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<NorrorelFont?> AddFieldFontEdit(NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<NorrorelFont?>(this, NorrorelFormFieldType.Font, token, valueBinding?.PropertyPath(), displayWidth);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field file edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="dialogTitleToken">The dialog title token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="filter">The file dialog filter (e.g. <c>"*.png"</c>), or <c>null</c> for all files.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldFileEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null, string? filter = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.FileEdit, token, valueBinding?.PropertyPath(), displayWidth, false, onFieldUserEdited, onFieldUserEditing);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        formField.ButtonToken = dialogTitleToken;
        formField.FileFilter = filter;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field file edit for zero, one or up to five files.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="dialogTitleToken">The dialog title token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="filter">The file dialog filter (e.g. <c>"*.pdf"</c>), or <c>null</c> for all files.</param>
    /// <param name="isTextEditable">Whether the text is editable.</param>
    /// <returns></returns>
    public NorrorelFormField<MultiFileEditCollection?> AddFieldMultiFileEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<MultiFileEditCollection?, Task>? onFieldUserEdited = null, Func<MultiFileEditCollection?, Task>? onFieldUserEditing = null, int? forcePosition = null, string? filter = null, bool isTextEditable = false)
    {
        var formField = new NorrorelFormField<MultiFileEditCollection?>(this, NorrorelFormFieldType.MultiFileEdit, token, valueBinding?.PropertyPath(), displayWidth, false, onFieldUserEdited, onFieldUserEditing);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        formField.ButtonToken = dialogTitleToken;
        formField.FileFilter = filter;
        formField.IsTextEditable = isTextEditable;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field folder edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="dialogTitleToken">The dialog title token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldFolderEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.FolderEdit, token, valueBinding?.PropertyPath(), displayWidth, false, onFieldUserEdited, onFieldUserEditing);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        formField.ButtonToken = dialogTitleToken;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field printer edit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="dialogTitleToken">The dialog title token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldPrinterEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object?>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.PrinterEdit, token, valueBinding?.PropertyPath(), displayWidth, false, onFieldUserEdited, onFieldUserEditing);
        formField.OnlyIndicateFailure = true;
        formField.TranslateToken = token;
        formField.ButtonToken = dialogTitleToken;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field button.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="buttonToken">The button token.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="executor">The executor.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="buttonImage">The button image.</param>
    /// <param name="buttonContentAlignment">The button content alignment.</param>
    /// <param name="showExceptionAsFormFieldFailure">A value indicating whether to show exception as form field failure.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldButton(NorrorelTranslateToken token, NorrorelTranslateToken buttonToken, DisplayWidth displayWidth, Func<INorrorelFormField, Task> executor, int? forcePosition = null, NorrorelImage? buttonImage = null, NorrorelFormFieldContentAlignment buttonContentAlignment = NorrorelFormFieldContentAlignment.Center, bool showExceptionAsFormFieldFailure = true)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.Button, token, null, displayWidth);
        formField.ButtonContentAlignment = buttonContentAlignment;
        formField.OnlyIndicateFailure = true;
        // The executor takes only the field, so the string argument of the command signature is
        // discarded.
        formField.Command = async (field, _) => await executor(field);
        formField.ButtonToken = buttonToken;
        formField.ShowExceptionAsFormFieldFailure = showExceptionAsFormFieldFailure;
        // The default image is kept when none is passed.
        if (buttonImage != null)
        {
            formField.ButtonImage = buttonImage;
        }

        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field rounded button.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="buttonToken">The button token.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="executor">The executor.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <param name="buttonContentAlignment">The button content alignment.</param>
    /// <param name="showExceptionAsFormFieldFailure">A value indicating whether to show exception as form field failure.</param>
    /// <param name="showLabel">A value indicating whether to show the label.</param>
    /// <returns></returns>
    public NorrorelFormField<string?> AddFieldRoundedButton(NorrorelTranslateToken token, NorrorelTranslateToken buttonToken, DisplayWidth displayWidth, Func<INorrorelFormField, Task> executor, int? forcePosition = null, NorrorelFormFieldContentAlignment buttonContentAlignment = NorrorelFormFieldContentAlignment.Center, bool showExceptionAsFormFieldFailure = true, bool showLabel = true)
    {
        var formField = new NorrorelFormField<string?>(this, NorrorelFormFieldType.RoundedButton, token, null, displayWidth);
        formField.ButtonContentAlignment = buttonContentAlignment;
        formField.OnlyIndicateFailure = true;
        formField.Command = async (field, _) => await executor(field);
        formField.ButtonToken = buttonToken;
        formField.ShowExceptionAsFormFieldFailure = showExceptionAsFormFieldFailure;
        formField.ShowLabel = showLabel;

        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the field lookupedit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="context">The context.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<TForeign?> AddFieldLookupedit<TForeign>(NorrorelTranslateToken token, Expression<Func<T, TForeign?>>? valueBinding, NorrorelGridContext<TForeign> context, DisplayWidth displayWidth, Func<TForeign?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        // The typed grid context is cast down so both overloads share one implementation.
        return AddFieldLookupedit(token, valueBinding, (INorrorelGridContext)context, displayWidth, onFieldUserEdited, forcePosition);
    }

    /// <summary>
    /// Adds the field lookupedit.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="context">The context.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public NorrorelFormField<TForeign?> AddFieldLookupedit<TForeign>(NorrorelTranslateToken token, Expression<Func<T, TForeign?>>? valueBinding, INorrorelGridContext? context, DisplayWidth displayWidth, Func<TForeign?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        var path     = valueBinding?.PropertyPath();
        var required = IsRequired(path);
        var formField = new NorrorelFormField<TForeign?>(this, NorrorelFormFieldType.Lookup, token, path, displayWidth, required, null, onFieldUserEdited);
        if (context != null)
        {
            formField.GridContext = context;
        }

        // Lookups bind one way, so the selected object is written back through the edit callback
        // and not by the binding itself.
        formField.IsOneWayBinding = true;
        FormFields.Add(formField, forcePosition);
        return formField;
    }

    /// <summary>
    /// Adds the most usable form control type for a field of the given data type.
    /// </summary>
    /// <param name="datatype">The data type.</param>
    /// <param name="token">The token.</param>
    /// <param name="valueBinding">The value binding.</param>
    /// <param name="context">The context.</param>
    /// <param name="displayWidth">Width of the display.</param>
    /// <param name="maxLength">Maximum allowed string length, or <c>0</c> for unlimited.</param>
    /// <param name="onFieldUserEdited">The on field user edited.</param>
    /// <param name="onFieldUserEditing"></param>
    /// <param name="forcePosition">The force position.</param>
    /// <returns></returns>
    public INorrorelFormField? AddFieldVariableType(NorrorelDataType datatype, NorrorelTranslateToken token, Expression<Func<T, object?>>? valueBinding, INorrorelGridContext? context, DisplayWidth displayWidth, int? maxLength = null, Func<object?, Task>? onFieldUserEdited = null, Func<object?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        INorrorelFormField? field = null;
        if (datatype.IsFieldList)
        {
            // Only text-based field lists keep a length limit; others are forced to zero, meaning
            // no limit.
            if (datatype != NorrorelDataType.TextFieldList && datatype != NorrorelDataType.MultiLanguageTextFieldList)
            {
                maxLength = 0;
            }

            field = AddFieldLookupedit<object>(token, valueBinding, context, displayWidth, onFieldUserEdited, forcePosition).WithMaxLength(maxLength.GetValueOrDefault());
        }
        else if (datatype == NorrorelDataType.Text)
        {
            // The casts succeed only for null or delegates of exactly Func<string?, Task>; a
            // Func<object?, Task> throws InvalidCastException here.
            field = AddFieldText(token, valueBinding, displayWidth, (Func<string?, Task>?)onFieldUserEdited, (Func<string?, Task>?)onFieldUserEditing, forcePosition).WithMaxLength(maxLength.GetValueOrDefault());
        }
        else if (datatype == NorrorelDataType.Numeric)
        {
            // The object callbacks are wrapped to fit the double signature; a missing callback
            // yields a completed task. Price uses the same numeric field.
            field = AddFieldNumeric(token, valueBinding, displayWidth, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), o => onFieldUserEditing?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.Price)
        {
            field = AddFieldNumeric(token, valueBinding, displayWidth, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), o => onFieldUserEditing?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.MultiLanguageText)
        {
            field = AddFieldMultiLanguage(token, valueBinding, displayWidth, onFieldUserEdited, onFieldUserEditing, forcePosition).WithMaxLength(maxLength.GetValueOrDefault());
        }
        else if (datatype == NorrorelDataType.Date)
        {
            field = AddFieldDate(token, valueBinding, displayWidth, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.Bool)
        {
            // A missing callback is replaced with a completed task, as in the other branches.
            field = AddFieldCheckBox(token, valueBinding, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }

        // Data types not handled above add no field and return null.
        return field;
    }

    #region INotifyPropertyChanged

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">The name of the changed property.</param>
    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region IDisposable Pattern Implementation

    /// <summary>
    /// This code added to correctly implement the disposable pattern.
    /// </summary>
    public void Dispose()
    {
        // Fields are disposed first; clearing the expression then raises change events so bindings
        // drop it, and Focus is set to null so no handler stays referenced.
        FormFields?.Dispose();
        DynamicEntity = null;
        // ReSharper disable once RedundantSuppressNullableWarningExpression
        Focus = null!;
    }

    #endregion IDisposable Pattern Implementation

    #endregion
}
