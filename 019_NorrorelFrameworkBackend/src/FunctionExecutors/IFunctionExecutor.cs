/*
 * Contracts for executing API functions. BackendServices sets Entity and then calls Execute. For
 * typed calls it casts that same executor to one of the typed interfaces, so an executor used that
 * way must implement both kinds.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Tracking;
using System.Threading.Tasks;
using Norrorel.Framework.Helpers;
using Autofac;

namespace Norrorel.Framework.Backend.FunctionExecutors
{
    public interface IFunctionExecutor
    {
        void Init(IBackendServices backendServices);
        Task<FunctionResponse> Execute(FunctionArgument args);
        IDomainObject Entity { get; set; }
    }

    public interface IFunctionExecutor<T> : IFunctionExecutor
    {
        /// <summary>
        /// Hides the untyped Entity with a typed one; how the two stay in step is left to the
        /// implementation.
        /// </summary>
        new T Entity { get; set; }
    }

    public interface ITypedFunctionExecutor<TArgs>
    {
        Task Execute(TArgs args);
    }

    public interface ITypedFunctionExecutor<TArgs, TResult>
    {
        Task<TResult> Execute(TArgs arg);
    }
}
