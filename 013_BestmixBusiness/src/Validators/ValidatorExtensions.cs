/*
 * Extension methods that register shared rules on any Validator<T> and return it so calls can be
 * chained. One adds email-format checks for suppliers. The others add a maximum-length rule over
 * an entity's parameter values. The expression overload turns the property into a path string and
 * delegates to the string overload, which calls AreParameterValueMaxLengthsValid for each
 * validated entity.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Microsoft.CodeAnalysis;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Validators;

public static class ValidatorExtensions
{
    public static Validator<T> AddSupplierRules<T>(this Validator<T> validator) where T : class, IHasSupplier, IHasFieldErrors, new()
    {
        // Both email fields are optional: null, empty or whitespace passes, and anything else must
        // satisfy ValidationHelper.IsEmailValid.
        return validator
            .AddRule("Email", entity => string.IsNullOrWhiteSpace(entity.Email) || ValidationHelper.IsEmailValid(entity.Email),
                new TokenWithParameters(BestmixToken.ErrMsg_InvalidEmail))
            .AddRule("RepresentativeEmail", entity => string.IsNullOrWhiteSpace(entity.RepresentativeEmail) || ValidationHelper.IsEmailValid(entity.RepresentativeEmail),
                new TokenWithParameters(BestmixToken.ErrMsg_InvalidEmail));
    }
    
    public static Validator<T> AddParameterValueMaxLengthRules<T>(this Validator<T> validator, Expression<Func<T, object>> fieldPath, Func<T, IList<IHasParameterValue>> getParameterValues, IList<ListParameter> allParameters) where T : class, IHasFieldErrors, new()
    {
        return validator.AddParameterValueMaxLengthRules(fieldPath.PropertyPath(), getParameterValues, allParameters);
    }

    public static Validator<T> AddParameterValueMaxLengthRules<T>(this Validator<T> validator, string fieldName, Func<T, IList<IHasParameterValue>> getParameterValues, IList<ListParameter> allParameters) where T : class, IHasFieldErrors, new()
    {
        // The lambda captures getParameterValues and allParameters, so values are read from the
        // entity at validation time while the parameter list is fixed when the rule is added.
        Func<T, bool> validationFunc = entity => AreParameterValueMaxLengthsValid(getParameterValues(entity), allParameters);
        return validator.AddRule(fieldName, validationFunc, new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded));
    }

    public static bool AreParameterValueMaxLengthsValid(this IList<IHasParameterValue> parameterValues, IList<ListParameter> allParameters)
    {
        // ToDictionary throws if two parameters share an Id.
        var allParametersById = allParameters.ToDictionary(x => x.Id);

        // Values whose ParameterId is not among allParameters are dropped before any length check,
        // and a null input list stays null and passes.
        parameterValues = parameterValues?.Where(x => allParametersById.ContainsKey(x.ParameterId)).ToList();

        if (parameterValues == null)
            return true;
        
        var fieldsWithTextDataTypeWithValue = parameterValues.Where(p => p.DataTypeName == NorrorelDataType.Text.Name && p.HasValue);

        // Text values longer than 2000 characters fail: 2001 characters returns false while
        // exactly 2000 passes. A null Value makes the comparison false, so it passes.
        foreach (var field in fieldsWithTextDataTypeWithValue)
            if (field.Value?.ToString().Length > 2000)
                return false;

        var fieldWithMltDataTypeWithValue = parameterValues.Where(p => p.DataTypeName == NorrorelDataType.MultiLanguageText.Name);

        // Multi-language values fail if any language's Text exceeds the same 2000 limit. Values of
        // another runtime type are skipped.
        foreach (var field in fieldWithMltDataTypeWithValue)
            if (field.Value is MultiLanguageText multiLanguageText)
                if (multiLanguageText.Any(x => x.Text?.ToString().Length > 2000))
                    return false;
        
        return true;
    }
}
