/*
 * Exposes the base executor's SetForeignKey as a shared function, passing on the argument's string
 * and int.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.Common
{
    [ExecutesSharedFunction(nameof(SetForeignKey))]
    public class SetForeignKey : BestmixSharedFunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            return await base.SetForeignKey(args.String, args.Int);
        }
    }
}
