using System.Linq.Expressions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor sets the Code of an entity after trimming for trailing spaces
    /// </summary>
    [ExecutesFunction("SetCode")]
    public class SetCode : FunctionExecutor<IHasCode>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // A null argument stays null. Only trailing spaces are removed; leading spaces are
            // kept.
            string newcode = args.String?.TrimEnd();
            
            Entity.Code = newcode;

            await Task.FromResult(true);

            return FunctionResponse.Ok();
        }
    }
}
