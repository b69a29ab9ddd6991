/*
 * Sets the domain type name of a folder that has not been saved yet, taking the name from
 * args.String.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Folders
{
    [ExecutesFunction(nameof(SetDomainTypeOnFolder))]
    public class SetDomainTypeOnFolder : FunctionExecutor<IFolder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Both checks run before the assignment, so an existing folder or a name unknown to
            // NorrorelDomainType leaves the entity untouched.
            RequireCondition(((IDomainObject)Entity).IsNew, "An already existing folder cannot have its type changed.");
            RequireCondition(NorrorelDomainType.GetByName(args.String) != null, "The DomainType passed as argument is not valid.");

            Entity.DomainTypeName = args.String;

            await Task.FromResult(true);
            return FunctionResponse.Ok();
        }
    }
}
