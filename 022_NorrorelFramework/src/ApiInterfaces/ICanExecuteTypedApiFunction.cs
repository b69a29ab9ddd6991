/*
 * Extends the untyped function runner with generic overloads whose argument type is chosen by the
 * caller, one returning only a Task and one returning a typed result.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.ApiInterfaces;

public interface ICanExecuteTypedApiFunction : ICanExecuteApiFunction
{
    Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument);
    Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument);
}
