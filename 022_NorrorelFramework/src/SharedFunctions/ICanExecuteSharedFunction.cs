/*
 * Runs a NorrorelSharedFunction against a domain object of any type T; the FunctionArgument is
 * optional and defaults to null.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.SharedFunctions
{
    public interface ICanExecuteSharedFunction
    {
        Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument arg = null);
    }
}
