/*
 * Runs a shared function on a domain object: it asks the factory for an executor, gives it the
 * entity, and returns the task from Execute. Init must be called first, because both fields are
 * set only there and stay null until then.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.SharedFunctions
{
    public class CanExecuteSharedFunction : ICanExecuteSharedFunction
    {
        private ISharedFunctionExecutorFactory _factory;
        private ISharedBusinessServices _businessServices;

        public void Init(ISharedFunctionExecutorFactory factory, ISharedBusinessServices businessServices)
        {
            _factory = factory;
            _businessServices = businessServices;
        }

        public Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument? arg = null)
        {
            var executor = _factory.GetSharedFunctionExecutor(sharedFunction, _businessServices);
            executor.Entity = domainObject;
            return executor.Execute(arg);
        }
    }
}
