/*
 * Wraps an async delegate as a validation rule: the delegate receives the entity and returns a
 * token with parameters, or null, and the rule exposes the field names it covers as a set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Validation;

public class LambdaValidationRule<T> : IValidationRule<T>
{
    private readonly Func<T, Task<TokenWithParameters?>> _rule;
    public HashSet<String> FieldNames { get; }

    public LambdaValidationRule(List<String> fieldNames, Func<T, Task<TokenWithParameters?>> rule)
    {
        _rule = rule;
        // Copying into a HashSet drops duplicate field names; a null list makes the HashSet
        // constructor throw here.
        FieldNames = new HashSet<string>(fieldNames);
    }

    public Task<TokenWithParameters?> Validate(T entity, 
        ICanExecuteApiFunction? canExecuteApiFunction)
    {
        return _rule.Invoke(entity);
    }
}
