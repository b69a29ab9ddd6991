/*
 * Holds the state of one data-entry form bound to a view model of type T: the bound entity, the
 * ordered field collection, validation state, focus handling and layout options. The AddField*
 * methods create typed form fields and append them to FormFields, turning lambda bindings such as
 * x => x.Name into property-path strings. Validation flows one way: ProcessFieldErrors or
 * CalculateValidityAndGetInvalidFieldLabels set failure reasons on fields, then CalculateValidity
 * sums them into IsValid and notifies the entity. Focus requests are turned into property paths
 * and handed to the Focus callback, which the view must assign.
 */
namespace Norrorel.Framework.Frontend.Classes.Form;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions.Expressions;
using Core;
using DomainMetaModel;
using DomainObjects;
using DomainObjectInterfaces;
using Extensions;
using Grid;
using Interfaces.ViewModels;
using Interfaces.ViewModelFunctions;
using PropertyChanged;
using System.Collections.Concurrent;

/// <summary>
/// The PropertyChanged weaver attribute adds INotifyPropertyChanged to this class, so bindings can
/// observe the properties below; each setter returns early on an equal value and only writes its
/// backing field on a real change.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class NorrorelFormContext2<T> : INorrorelFormContext<T>
    where T : class, INorrorelViewModel
{
    /// <summary>
    /// Kept as an expression tree rather than a delegate; the one built in the constructor reads
    /// the Entity property each time it is compiled and run, not a snapshot of it.
    /// </summary>
    private Expression<Func<T>>? mDynamicEntity;
    private T? mEntity;
    private string? mBoundParentPath;
    private NorrorelFormFieldCollection? mFormFields;
    private int? mLabelWidth;
    private bool mEnableBackgroundColors;
    private bool mShowLabels;
    private bool mIsValid;
    private bool mNoValidationRequired;
    private string? mDefaultFocusPropertyPath;
    private double? mMaxHeight;
    /// <summary>
    /// Starts as a no-op, so SetFocus does nothing until a view assigns a real handler.
    /// </summary>
    private Action<string?> mFocus = item => { };

    /// <summary>
    /// FormFields is created first so the collection exists before any AddField* call.
    /// DynamicEntity captures this, so it always yields the current Entity even after Entity is
    /// replaced.
    /// </summary>
    public NorrorelFormContext2(T boundViewModel)
    {
        FormFields = new NorrorelFormFieldCollection();

        Entity = boundViewModel;
        DynamicEntity = () => Entity;
        // Field binding paths may carry this prefix; ProcessFieldErrors and FindSpecificFormFields
        // strip it or add it so error keys match with or without it.
        BoundParentPath = "Entity";
        ShowLabels = true;
        EnableBackgroundColors = true;
        // With this default, CalculateValidity(true) skips the required-field checks until a
        // caller sets NoValidationRequired to false.
        NoValidationRequired = true;
    }


    /// <summary>
    /// Looks up the metadata max length of the property that a binding ends on. The expression is
    /// split into a node chain; the node before the last gives the owning type, and for a one-step
    /// binding the owner is T itself. The last node must be a property access, because it is cast
    /// to ExpressionTreeProperty.
    /// </summary>
    private int GetMaxLength(Expression<Func<T, object>> valueBinding)
    {
        ExpressionTree tree = valueBinding.GetExpressionTree();
        // Example: for x => x.Address.Street the previous node returns the Address type, so that
        // class's metadata is read; for x => x.Name there is no previous node and typeof(T) is
        // used.
        MetaModelClassInfo? classInfo = NorrorelMetaModel.GetClassInfo(tree.Last.Previous?.Value?.GetReturnType() ?? typeof(T));
        PropertyInfo pi = ((ExpressionTreeProperty) tree.Last.Value).PropertyInfo;
        // Gives 0 when the type has no metadata or the field has no entry.
        return classInfo?.GetFieldInfo(pi.Name)?.MaxLength ?? 0;
    }


    public Expression<Func<T>>? DynamicEntity
    {
        get => mDynamicEntity;
        set
        {
            if (Equals(mDynamicEntity, value))
            {
                return;
            }

            mDynamicEntity = value;
        }
    }

    /// <summary>
    /// Non-generic view of DynamicEntity: the getter rebuilds the same body as a Func&lt;object&gt;
    /// lambda, which works because T is a reference type.
    /// </summary>
    Expression<Func<object>> INorrorelFormContext.DynamicEntity
    {
        get => Expression.Lambda<Func<object>>(DynamicEntity?.Body!, DynamicEntity?.Parameters!);
        set
        {
            if (Equals(DynamicEntity, value))
            {
                return;
            }

            // Rebuilding as Func<T> needs the incoming body's type to be assignable to T;
            // Expression.Lambda throws an ArgumentException otherwise.
            DynamicEntity = Expression.Lambda<Func<T>>(value.Body, value.Parameters);
        }
    }


    public T? Entity
    {
        get => mEntity;
        set
        {
            if (Equals(mEntity, value))
            {
                return;
            }

            mEntity = value;
        }
    }

    object? INorrorelFormContext.Entity
    {
        get => Entity;
        set
        {
            if (Equals(Entity, value))
            {
                return;
            }

            // The cast throws InvalidCastException for a non-null value that is not a T; null
            // clears Entity.
            Entity = (T?)value ?? null;
        }
    }

    public string? BoundParentPath
    {
        get => mBoundParentPath;
        set
        {
            if (string.Equals(mBoundParentPath, value, StringComparison.Ordinal))
            {
                return;
            }

            mBoundParentPath = value;
        }
    }


    public NorrorelFormFieldCollection? FormFields
    {
        get => mFormFields;
        set
        {
            if (Equals(mFormFields, value))
            {
                return;
            }

            mFormFields = value;
        }
    }

    public int? LabelWidth
    {
        get => mLabelWidth;
        set
        {
            if (mLabelWidth == value)
            {
                return;
            }

            mLabelWidth = value;
        }
    }

    public bool EnableBackgroundColors
    {
        get => mEnableBackgroundColors;
        set
        {
            if (mEnableBackgroundColors == value)
            {
                return;
            }

            mEnableBackgroundColors = value;
        }
    }

    public bool ShowLabels
    {
        get => mShowLabels;
        set
        {
            if (mShowLabels == value)
            {
                return;
            }

            mShowLabels = value;
        }
    }

    public bool IsValid
    {
        get => mIsValid;
        set
        {
            if (mIsValid == value)
            {
                return;
            }

            mIsValid = value;
        }
    }

    public bool NoValidationRequired
    {
        get => mNoValidationRequired;
        set
        {
            if (mNoValidationRequired == value)
            {
                return;
            }

            mNoValidationRequired = value;
        }
    }

    /// <summary>
    /// Required checks run only when both validateRequired is true and NoValidationRequired is
    /// false; otherwise the failure reasons already on the fields are taken as they stand.
    /// </summary>
    public void CalculateValidity(bool validateRequired = false)
    {
        if (validateRequired && NoValidationRequired == false)
        {
            FormFields?.ForEach(x => x.ValidateRequired(x.FieldValue));
        }


        // A form is valid when no field has a failure reason. An empty collection gives true
        // through All, and a null collection gives true through the fallback.
        IsValid = FormFields?.All(x => string.IsNullOrEmpty(x.FailureReason)) ?? true;
        ((IHasValidity?) Entity)?.NotifyValidation();
    }

    /// <summary>
    /// Forces a required-field pass, then collects the translated labels of every failing field, in
    /// collection order. The list is empty when the form is valid.
    /// </summary>
    public List<string?> CalculateValidityAndGetInvalidFieldLabels()
    {
        List<string?> invalidFormFields = new();
        CalculateValidity(true);
        if (!IsValid)
        {
            // Command fields show their command token here, because AddFieldCommand replaces their
            // TranslateToken.
            invalidFormFields.AddRange(FormFields!.Where(x => !string.IsNullOrEmpty(x.FailureReason)).Select(x => x.TranslateToken.TokenTranslatedValue));
        }

        return invalidFormFields;
    }


    /// <summary>
    /// Null-tolerant entry point: a null holder passes null errors on, which clears FieldErrors.
    /// </summary>
    public void ProcessFieldErrors(IHasFieldErrors? hasFieldErrors, string? fieldPath = null)
    {
        ProcessFieldErrors(hasFieldErrors?.FieldErrors, fieldPath);
    }


    public void ProcessFieldErrors(NorrorelFieldErrors? fieldErrors, string? fieldPath = null)
    {
        // FieldErrors is stored before the null check, so passing null clears the stored errors.
        // In that case the fields and IsValid are left as they were.
        FieldErrors = fieldErrors;
        if (fieldErrors == null)
        {
            return;
        }

        // With a fieldPath only that field is updated (or none if it is not found). Without one,
        // every field is updated, and fields with no matching error get a null failure reason.
        IList<INorrorelFormField> formFields = fieldPath != null ? FindSpecificFormFields(fieldPath) : FormFields!;

        foreach (INorrorelFormField field in formFields)
        {
            TokenWithParameters? tokenWithParameters = fieldErrors.GetError(field.ValueBindingPath);
            // Second lookup with the parent prefix removed. Example: a field bound to
            // "Entity.Name" whose error is keyed "Name" is found here after the first lookup
            // misses.
            tokenWithParameters ??= fieldErrors.GetError(field.ValueBindingPath?.Replace(BoundParentPath + ".", ""));
            field.SetFailureReason(tokenWithParameters);
        }

        // Revalidates without forcing required checks, so IsValid reflects only the failure
        // reasons set above and those already present.
        CalculateValidity();
    }

    /// <summary>
    /// Tries the path as given, then with the parent prefix added, so "Name" can also find a field
    /// bound to "Entity.Name". Returns an empty list rather than null when neither matches.
    /// </summary>
    private IList<INorrorelFormField> FindSpecificFormFields(string fieldPath)
    {
        INorrorelFormField? field = GetField(fieldPath) ?? GetField(BoundParentPath + "." + fieldPath);
        if (field != null)
        {
            return new List<INorrorelFormField> {field};
        }

        return new List<INorrorelFormField>();
    }


    public NorrorelFieldErrors? FieldErrors { get; private set; }


    /// <summary>
    /// Converts the lambda to a property path and hands it to the view's Focus callback; a null
    /// lambda passes a null path.
    /// </summary>
    public void SetFocus(Expression<Func<T, object>>? field)
    {
        Focus?.Invoke(field?.PropertyPath());
    }


    public string? DefaultFocusPropertyPath
    {
        get => mDefaultFocusPropertyPath;
        set
        {
            if (string.Equals(mDefaultFocusPropertyPath, value, StringComparison.Ordinal))
            {
                return;
            }

            mDefaultFocusPropertyPath = value;
        }
    }

    /// <summary>
    /// SingleOrDefault throws InvalidOperationException if more than one field is flagged;
    /// SetDefaultFocus clears the other flags to keep at most one set.
    /// </summary>
    public INorrorelFormField? DefaultFocusedField => FormFields?.SingleOrDefault(f => f.IsDefaultFocus);

    public void SetDefaultFocus(Expression<Func<T, object>>? field)
    {
        DefaultFocusPropertyPath = field?.PropertyPath();
    }

    /// <summary>
    /// Fields with a binding path are remembered by path. Fields without one, such as buttons or
    /// titles, are marked by flag instead, after every other flag is cleared. A null field changes
    /// nothing.
    /// </summary>
    public void SetDefaultFocus(INorrorelFormField? field)
    {
        if (!string.IsNullOrEmpty(field?.ValueBindingPath))
        {
            DefaultFocusPropertyPath = field.ValueBindingPath;
        }
        else if (field != null)
        {
            FormFields?.ForEach(f => f.IsDefaultFocus = false);
            field.IsDefaultFocus = true;
        }
    }


    public INorrorelFormField? GetField(Expression<Func<T, object>> property)
    {
        return GetField(property?.PropertyPath());
    }

    /// <summary>
    /// Exact, case-sensitive match on the binding path; the first match wins on duplicates. A null
    /// name matches the first field without a binding path, such as a title, label or button.
    /// </summary>
    public INorrorelFormField? GetField(string? fieldname)
    {
        return FormFields!.FirstOrDefault(x => x.ValueBindingPath == fieldname);
    }

    /// <summary>
    /// Write-only from outside, because the getter is private; the view assigns the handler that
    /// moves keyboard focus to a property path.
    /// </summary>
    public Action<string?> Focus
    {
        private get => mFocus;
        set
        {
            if (Equals(mFocus, value))
            {
                return;
            }

            mFocus = value;
        }
    }


    public double? MaxHeight
    {
        get => mMaxHeight;
        set
        {
            if (mMaxHeight == value)
            {
                return;
            }

            mMaxHeight = value;
        }
    }


    /// <summary>
    /// Display-only fields such as titles, labels and spacers have no binding path and are created
    /// with OnlyIndicateFailure set. forcePosition is passed through to the collection's Add.
    /// </summary>
    public NorrorelFormField<string> AddFieldTitle(NorrorelTranslateToken token, int? forcePosition = null)
    {
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.Title, token, null, DisplayWidth._600)
        {
            OnlyIndicateFailure = true
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldLabel(NorrorelTranslateToken token, int? forcePosition = null)
    {
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.Label, token, null, DisplayWidth._600)
        {
            OnlyIndicateFailure = true
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldText(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, bool isRequired = false, Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null, int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        // The binding is dereferenced here, so text fields need a non-null binding whose last step
        // is a property. The metadata max length, or 0 when none is known, is applied to the
        // field.
        int maxLength = GetMaxLength(valueBinding!);
        NorrorelFormField<string> field = new NorrorelFormField<string>(this, NorrorelFormFieldType.Text, token, vbp, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing).WithMaxLength(maxLength);
        FormFields.Add(field, forcePosition);
        return field;
    }


    public NorrorelFormField<double?> AddFieldNumeric(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, bool isRequired = false, Func<double?, Task>? onFieldUserEdited = null,
        Func<double?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        var vbp = valueBinding?.PropertyPath();
        NorrorelFormField<double?> field = new(this, NorrorelFormFieldType.Numeric, token, vbp, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing);
        FormFields.Add(field, forcePosition);
        return field;
    }

    /// <summary>
    /// Same field as AddFieldNumeric, with IsInteger set afterwards.
    /// </summary>
    public NorrorelFormField<double?> AddFieldNumericInt(NorrorelTranslateToken label, Expression<Func<T, object>>? valueBinding, DisplayWidth width = DisplayWidth.Auto, bool isRequired = false, Func<double?, Task>? onFieldUserEdited = null, Func<double?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        var numericField = AddFieldNumeric(label, valueBinding, width, isRequired, onFieldUserEdited, onFieldUserEditing, forcePosition);
        numericField.IsInteger = true;
        return numericField;
    }


    /// <summary>
    /// Spin bounds stay null when not given; the increment defaults to 1 and integer mode defaults
    /// to on.
    /// </summary>
    public NorrorelFormField<double?> AddFieldNumericSpin(
        NorrorelTranslateToken token,
        Expression<Func<T, object>>? valueBinding,
        DisplayWidth displayWidth,
        bool isRequired = false,
        decimal? minValue = null,
        decimal? maxValue = null,
        decimal spinIncrement = 1,
        bool isInteger = true,
        Func<double?, Task>? onFieldUserEdited = null,
        Func<double?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<double?> numericField = new(this, NorrorelFormFieldType.NumericSpin, token, vbp, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing);
        numericField.MinimumSpinValue = minValue;
        numericField.MaximumSpinValue = maxValue;
        numericField.SpinIncrement = spinIncrement;
        numericField.IsInteger = isInteger;
        FormFields.Add(numericField, forcePosition);
        return numericField;
    }

    public NorrorelFormField<MultiLanguageText> AddFieldMultiLanguage(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, bool isRequired = false, Func<MultiLanguageText?, Task>? onFieldUserEdited = null,
        Func<MultiLanguageText?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        // As with text fields, the max length comes from the domain metadata of the bound
        // property, so the binding must be non-null.
        int maxLength = GetMaxLength(valueBinding!);
        NorrorelFormField<MultiLanguageText> field = new NorrorelFormField<MultiLanguageText>(this, NorrorelFormFieldType.MultiLanguageText, token, vbp, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing).WithMaxLength(maxLength);
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<DateTime?> AddFieldDate(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, bool isRequired = false, Func<DateTime?, Task>? onFieldUserEdited = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<DateTime?> field = new NorrorelFormField<DateTime?>(this, NorrorelFormFieldType.Date, token, vbp, displayWidth, isRequired, null, onFieldUserEdited);
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<DateTime?> AddFieldDateTime(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, bool isRequired = false, Func<DateTime?, Task>? onFieldUserEdited = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<DateTime?> field = new NorrorelFormField<DateTime?>(this, NorrorelFormFieldType.DateTime, token, vbp, displayWidth, isRequired, null, onFieldUserEdited);
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldPassword(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, bool isRequired = false, Func<string?, Task>? onFieldUserEdited = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new NorrorelFormField<string>(this, NorrorelFormFieldType.Password, token, vbp, displayWidth, isRequired, onFieldUserEdited);
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<bool> AddFieldCheckBox(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, Func<bool, Task>? onFieldUserEdited = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        // Checkboxes always get width _0 and are never required, whatever the caller's layout.
        NorrorelFormField<bool> field = new NorrorelFormField<bool>(this, NorrorelFormFieldType.Bool, token, vbp, DisplayWidth._0, false, null, onFieldUserEdited)
        {
            OnlyIndicateFailure = true
        };
        FormFields.Add(field, forcePosition);
        return field;
    }


    public NorrorelFormField<string> AddFieldCommand(NorrorelTranslateToken token, NorrorelTranslateToken commandtoken, DisplayWidth displayWidth, Func<INorrorelFormField, string?, Task>? executor,
        int? forcePosition = null)
    {
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.Command, token, null, displayWidth)
        {
            OnlyIndicateFailure = true,
            Command = executor
        };
        // Overwrites the token given to the constructor, so the command token is the text used for
        // this field's label.
        field.TranslateToken = commandtoken;
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldFilterEdit(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth,
        int? forcePosition = null)
    {
        var vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.FilterEdit, token, vbp, displayWidth)
        {
            OnlyIndicateFailure = true,
            TranslateToken = token
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<NorrorelColor?> AddFieldColorEdit(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth = DisplayWidth.Auto, int? forcePosition = null, List<NorrorelColorPalette>? customColorPalettes = null)
    {
        var vbp = valueBinding?.PropertyPath();
        NorrorelFormField<NorrorelColor?> field = new(this, NorrorelFormFieldType.Color, token, vbp, displayWidth)
        {
            CustomColorPalettes = customColorPalettes ?? new List<NorrorelColorPalette>(),
            OnlyIndicateFailure = true,
            TranslateToken = token
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<NorrorelFont?> AddFieldFontEdit(
        NorrorelTranslateToken token,
        Expression<Func<T, object>>? valueBinding,
        DisplayWidth displayWidth,
        int? forcePosition = null)
    {
        var vbp = valueBinding?.PropertyPath();
        NorrorelFormField<NorrorelFont?> field = new(this, NorrorelFormFieldType.Font, token, vbp, displayWidth)
        {
            OnlyIndicateFailure = true,
            TranslateToken = token
        };
        FormFields.Add(field, forcePosition);
        return field;
    }


    public NorrorelFormField<string> AddFieldFileEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth,
        Func<string?, Task>? onFieldUserEdited = null, Func<string?, Task>? onFieldUserEditing = null,
        int? forcePosition = null, string? filter = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.FileEdit, token, vbp, displayWidth, false, onFieldUserEdited, onFieldUserEditing)
        {
            OnlyIndicateFailure = true,
            TranslateToken = token,
            ButtonToken = dialogTitleToken,
            FileFilter = filter
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldFolderEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null,
        Func<string?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.FolderEdit, token, vbp, displayWidth, false, onFieldUserEdited, onFieldUserEditing)
        {
            OnlyIndicateFailure = true,
            TranslateToken = token,
            ButtonToken = dialogTitleToken
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldPrinterEdit(NorrorelTranslateToken token, NorrorelTranslateToken dialogTitleToken, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, Func<string?, Task>? onFieldUserEdited = null,
        Func<string?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.PrinterEdit, token, vbp, displayWidth, false, onFieldUserEdited, onFieldUserEditing)
        {
            OnlyIndicateFailure = true,
            TranslateToken = token,
            ButtonToken = dialogTitleToken
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

    public NorrorelFormField<string> AddFieldButton(NorrorelTranslateToken token, NorrorelTranslateToken buttonToken, DisplayWidth displayWidth, Func<INorrorelFormField, Task>? executor,
        int? forcePosition = null,
        NorrorelImage? buttonImage = null,
        NorrorelFormFieldContentAlignment buttonContentAlignment = NorrorelFormFieldContentAlignment.Center)
    {
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.Button, token, null, displayWidth)
        {
            ButtonContentAlignment = buttonContentAlignment,
            OnlyIndicateFailure = true,
            Command = async (field, value) => await executor!(field),
            ButtonToken = buttonToken
        };
        // Only a given image is assigned, so a null argument leaves the field's own default image.
        if (buttonImage != null)
        {
            field.ButtonImage = buttonImage;
        }

        FormFields.Add(field, forcePosition);
        return field;
    }

    /// <summary>
    /// Typed convenience overload that forwards to the interface-based one.
    /// </summary>
    public NorrorelFormField<TForeign?> AddFieldLookupedit<TForeign>(NorrorelTranslateToken token, Expression<Func<T, TForeign>> valueBinding, NorrorelGridContext<TForeign> context, DisplayWidth displayWidth, bool isRequired = false, Func<TForeign?, Task>? onFieldUserEdited = null, int? forcePosition = null)
    {
        return AddFieldLookupedit(token, valueBinding, (INorrorelGridContext) context, displayWidth, isRequired, onFieldUserEdited, forcePosition);
    }

    public NorrorelFormField<TForeign?> AddFieldLookupedit<TForeign>(NorrorelTranslateToken token, Expression<Func<T, TForeign>> valueBinding, INorrorelGridContext context, DisplayWidth displayWidth, bool isRequired = false, Func<TForeign?, Task>? onFieldUserEdited = null,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<TForeign?> field = new(this, NorrorelFormFieldType.Lookup, token, vbp, displayWidth, isRequired, null, onFieldUserEdited);

        // A null grid context leaves the field's default GridContext in place.
        if (context != null)
        {
            field.GridContext = context;
        }


        // Lookup fields are always marked one-way, whatever the caller passes.
        field.IsOneWayBinding = true;
        FormFields.Add(field, forcePosition);

        return field;
    }

    public NorrorelFormField<string> AddFieldMultiSelect(NorrorelTranslateToken token, Expression<Func<T, object>> valueBinding, DisplayWidth displayWidth, Func<INorrorelFormField, string?, Task>? executor, Func<INorrorelFormField, string?, Task>? clearAction,
        int? forcePosition = null)
    {
        string? vbp = valueBinding?.PropertyPath();
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.MultiSelect, token, vbp, displayWidth)
        {
            OnlyIndicateFailure = true,
            Command = executor,
            OnClearClicked = clearAction
        };
        FormFields.Add(field, forcePosition);
        return field;
    }

     /// <summary>
     /// Picks a field kind from a runtime data type. Data types with no branch below return null
     /// and add no field, so callers must check the result.
     /// </summary>
     public INorrorelFormField? AddFieldVariableType(NorrorelDataType datatype, NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, INorrorelGridContext context, DisplayWidth displayWidth, bool isRequired = false, int? maxLength = null,
        Func<object?, Task>? onFieldUserEdited = null, Func<object?, Task>? onFieldUserEditing = null,
        int? forcePosition = null)
    {
        INorrorelFormField? field = null;

        if (datatype.IsFieldList)
        {
            // Only text-based field lists keep the caller's max length; every other field list
            // gets 0.
            if (datatype != NorrorelDataType.TextFieldList && datatype != NorrorelDataType.MultiLanguageTextFieldList)
            {
                maxLength = 0;
            }


            // The object-typed binding is reused as Expression<Func<T, object>> by choosing object
            // as TForeign.
            field = AddFieldLookupedit<object>(token, valueBinding!, context, displayWidth, isRequired, onFieldUserEdited, forcePosition).WithMaxLength(maxLength ?? 0);
        }
        else if (datatype == NorrorelDataType.Text)
        {
            // WithMaxLength runs again with maxLength ?? 0, after the metadata value set inside
            // AddFieldText; this is the last value applied.
            field = AddFieldText(token, valueBinding, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing, forcePosition).WithMaxLength(maxLength ?? 0);
        }
        else if (datatype == NorrorelDataType.Numeric)
        {
            // The lambdas adapt the object-typed callbacks to double?; a missing callback becomes
            // an already completed task. Price uses the same numeric field.
            field = AddFieldNumeric(token, valueBinding, displayWidth, isRequired, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), o => onFieldUserEditing?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.Price)
        {
            field = AddFieldNumeric(token, valueBinding, displayWidth, isRequired, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), o => onFieldUserEditing?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.MultiLanguageText)
        {
            field = AddFieldMultiLanguage(token, valueBinding, displayWidth, isRequired, onFieldUserEdited, onFieldUserEditing, forcePosition).WithMaxLength(maxLength ?? 0);
        }
        else if (datatype == NorrorelDataType.Date)
        {
            field = AddFieldDate(token, valueBinding, displayWidth, isRequired, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }
        else if (datatype == NorrorelDataType.Bool)
        {
            // A null callback is replaced with a completed task, as in the other branches.
            field = AddFieldCheckBox(token, valueBinding, o => onFieldUserEdited?.Invoke(o) ?? Task.FromResult(true), forcePosition);
        }


        return field;
    }


    /// <summary>
    /// Unlike the other AddField* methods, this one takes no position and always appends. The items
    /// are shown through their DisplayValue member.
    /// </summary>
    public NorrorelFormField<IEnumerable?> AddFieldTokenCheckedComboBox(NorrorelTranslateToken token, Expression<Func<T, object>>? valueBinding, DisplayWidth displayWidth, Expression<Func<object>>? itemsSource, Func<IEnumerable?, Task>? onFieldUserEditing = null)
    {
        var vbp = valueBinding?.PropertyPath();
        NorrorelFormField<IEnumerable?> field = new(this, NorrorelFormFieldType.TokenCheckedComboBox, token, vbp, displayWidth, false, null, onFieldUserEditing)
        {
            OnlyIndicateFailure = true,
            ItemsSource = itemsSource,
            IsOneWayBinding = true,
            DisplayMember = nameof(NorrorelEnum.DisplayValue)
        };
        FormFields!.Add(field);

        return field;
    }

    /// <summary>
    /// Adds a blank row of verticalSpace height, 34 by default.
    /// </summary>
    public NorrorelFormField<string> AddVerticalSpacer(int verticalSpace = 34, int? forcePosition = null)
    {
        NorrorelFormField<string> field = new(this, NorrorelFormFieldType.Spacer, NorrorelTranslateToken.Empty, null, DisplayWidth._600)
        {
            VerticalSpacer = verticalSpace,
            OnlyIndicateFailure = true
        };
        FormFields.Add(field, forcePosition);
        return field;
    }


    /// <summary>
    /// Disposes the fields and drops the references to the entity, its expression and the focus
    /// handler. After this, SetFocus does nothing because Focus is null.
    /// </summary>
    public void Dispose()
    {
        FormFields?.Dispose();
        DynamicEntity = null;
        Entity = null;
        Focus = null;
    }
}
