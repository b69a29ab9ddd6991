/*
 * Contract for a form's state: the bound entity, its field collection, validity, focus, field
 * errors and layout options. INorrorelFormContext<T> re-declares Entity and DynamicEntity as new
 * typed members. It also adds expression-based focus and field lookup beside the string-based
 * ones, so an implementation serves both.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.Frontend.Classes.Form;

public interface INorrorelFormContext : IDisposable
{
    NorrorelFormFieldCollection FormFields { get; set; }

    object Entity { get; set; }

    bool IsValid { get; }

    string DefaultFocusPropertyPath { get; set; }

    /// <summary>
    /// Set-only: a property path string is passed in and nothing can be read back.
    /// </summary>
    Action<string> Focus { set; }

    void CalculateValidity(bool validateRequired = false);

    /// <summary>
    /// Returns the labels of invalid fields rather than a bool.
    /// </summary>
    List<string> CalculateValidityAndGetInvalidFieldLabels();

    Expression<Func<object>> DynamicEntity { get; set; }

    int? LabelWidth { get; set; }

    bool EnableBackgroundColors { get; set; }

    bool ShowLabels { get; set; }

    bool NoValidationRequired { get; set; }

    INorrorelFormField GetField(string fieldname);

    /// <summary>
    /// Both overloads default fieldPath to null.
    /// </summary>
    void ProcessFieldErrors(IHasFieldErrors hasFieldErrors, string fieldPath = null);
    
    void ProcessFieldErrors(NorrorelFieldErrors fieldErrors, string fieldPath = null);

    NorrorelFieldErrors FieldErrors { get; }
    
    double? MaxHeight { get; set; }
    
    INorrorelFormField DefaultFocusedField { get; }
}

public interface INorrorelFormContext<T> : INorrorelFormContext
{
    new Expression<Func<T>> DynamicEntity { get; set; }

    new T Entity { get; set; }

    void SetFocus(Expression<Func<T, object>> field);

    void SetDefaultFocus(Expression<Func<T, object>> field);

    INorrorelFormField GetField(Expression<Func<T, object>> property);
}
