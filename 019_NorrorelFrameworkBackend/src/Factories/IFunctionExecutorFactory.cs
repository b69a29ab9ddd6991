/*
 * Resolves the executor for an API function. BackendServices passes itself as the services
 * argument on every call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Interfaces;

namespace Norrorel.Framework.Backend.Factories
{
    public interface IFunctionExecutorFactory 
    {
        IFunctionExecutor GetFunctionExecutor(NorrorelApiFunction function, IBackendServices backendServices);
    }
}
