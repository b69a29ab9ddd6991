/*
 * Runs API functions that need no working copy, so the caller does not have to supply an entity.
 * Both ExecuteFunction overloads go through Execute, which builds a fresh domain object, calls the
 * interface's own ExecuteFunction with it and turns a failed response into an exception. The
 * generic overload then deserializes the response's Result.Json into TResult.
 */
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Extensions;

public static class CanExecuteApiFunctionExtensions
{
    public static async Task<FunctionResponse> ExecuteFunction(this ICanExecuteApiFunction canExecuteApiFunction,
        NorrorelApiFunction function, FunctionArgument? arg = null, NorrorelDomainType? domainType = null) =>
            await Execute(canExecuteApiFunction, function, arg, domainType);

    public static async Task<TResult?> ExecuteFunction<TResult>(this ICanExecuteApiFunction canExecuteApiFunction,
            NorrorelApiFunction function, FunctionArgument? arg = null, NorrorelDomainType? domainType = null)
            where TResult : class =>
        (await Execute(canExecuteApiFunction, function, arg, domainType)).Result.Json.FromJson<TResult>();

    private static async Task<FunctionResponse> Execute(ICanExecuteApiFunction canExecuteApiFunction,
        NorrorelApiFunction function, FunctionArgument? arg, NorrorelDomainType? domainType)
    {
        if (!function.NoWorkingCopy)
        {
            throw new ArgumentException("This extension method can only be used for no working copy functions. For other functions we need to pass the entity as parameter.");
        }

        // A given domainType takes precedence over the function's ForDomainType; either type needs
        // a public parameterless constructor for Activator.CreateInstance.
        IDomainObject o = (IDomainObject)(Activator.CreateInstance(domainType?.DomainObjectType ?? function.ForDomainType))!;

        FunctionResponse response = await canExecuteApiFunction.ExecuteFunction(function, o, arg);
        // A failure becomes a NorrorelException with the ApiFunction code carrying ReasonFailure,
        // so Execute only returns successful responses.
        if (!response.Success)
        {
            throw new NorrorelException(NorrorelExceptionCode.ApiFunction, response.ReasonFailure!);
        }

        return response;
    }
}
