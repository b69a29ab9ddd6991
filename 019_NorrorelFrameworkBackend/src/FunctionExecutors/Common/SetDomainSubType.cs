using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor sets the DomainSubType of an entity. 
    /// It should only be called by an entity that has a domain subtypes
    /// </summary>
    [ExecutesFunction("SetDomainSubType")]
    public class SetDomainSubType : FunctionExecutor<IHasDomainSubType>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The subtype can only be set while the entity is still new. An entity that does not
            // implement IDomainObject is rejected.
            RequireCondition((Entity as IDomainObject)?.IsNew ?? false, "An already existing entity cannot have its type changed.");
            // The name must resolve to a known subtype before it is assigned.
            RequireCondition(NorrorelDomainSubType.GetByName(args.String) != null, "The DomainSubType passed as argument '" + args.String + "' is not valid.");
           
            Entity.DomainSubTypeName = args.String;

            await Task.FromResult(true);

            return FunctionResponse.Ok();
        }
    }
}
