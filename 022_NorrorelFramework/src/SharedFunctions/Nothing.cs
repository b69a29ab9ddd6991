using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.SharedFunctions
{
    /// <summary>
    /// Use for testing and simmulating senarios
    /// </summary>
    public class Nothing : SharedFunctionExecutor<IDomainObject>
    {
        /// <summary>
        /// Always succeeds and does nothing to the entity.
        /// </summary>
        public override Task<FunctionResponse> Execute(FunctionArgument? args)
        {
            return FunctionResponse.OkTask();;
        }
    }
}
