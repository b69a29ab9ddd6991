/*
 * Init takes the business services and Execute runs with a FunctionArgument; the generic interface
 * uses new to retype Entity from object to T.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.SharedFunctions;

public interface ISharedFunctionExecutor
{
    void Init(ISharedBusinessServices businessServices);
     Task<FunctionResponse> Execute(FunctionArgument args);
     object Entity { get; set; }
}

public interface ISharedFunctionExecutor<T>: ISharedFunctionExecutor
{
    new T Entity { get; set; }
}
