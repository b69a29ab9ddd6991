/*
 * Resolves the executor for a given NorrorelSharedFunction, handing over the business services.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.SharedFunctions;

public interface ISharedFunctionExecutorFactory
{
    ISharedFunctionExecutor GetSharedFunctionExecutor(NorrorelSharedFunction function, ISharedBusinessServices sharedBusinessServices);
}
