/*
 * Declares one asynchronous callback that receives a domain object and returns a Task.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.ApiInterfaces;

public interface IApiClientProcessor
{
    Task OnAfterGet(IDomainObject domainObject);
}
