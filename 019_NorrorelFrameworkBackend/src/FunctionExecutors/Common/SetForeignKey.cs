using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor sets the value of a foreign key *AND*
    /// modifies the FK Type column (which corresponds to navigation property)
    /// </summary>
    [ExecutesFunction("SetForeignKey")]
    public class SetForeignKey : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The foreign key name comes from the string argument and the key value from the int
            // argument.
            return
                await this.SetForeignKey(args.String, args.Int);

        }
    }
}
