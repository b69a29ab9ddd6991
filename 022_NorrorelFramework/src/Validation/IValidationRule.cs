/*
 * A rule over T that names the fields it covers and validates asynchronously into a
 * TokenWithParameters.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Validation;

public interface IValidationRule<T>
{
    HashSet<string> FieldNames { get; }

    Task<TokenWithParameters> Validate(T entity, ICanExecuteApiFunction canExecuteApiFunction);
}
