/*
 * Declares one asynchronous operation that runs an API function against a domain object, with an
 * optional argument and an optional progress handler that both default to null.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications.Interfaces;

namespace Norrorel.Framework.ApiInterfaces;

public interface ICanExecuteApiFunction
{
    Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null,
        IProgressNotificationHandler progressHandler = null);
}
