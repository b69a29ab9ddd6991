/*
 * Checks a password passed in the call arguments against the one stored for the current entity,
 * and throws WrongItemPassword on a mismatch.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(NorrorelApiFunction.VerifyPassword))]
    public class VerifyPassword : FunctionExecutor<IDomainObject>
    {
        public override async Task<Core.FunctionResponse> Execute(Core.FunctionArgument args)
        {
            RequireCondition(Entity is IHasPassword, "Do not call verify password on entities that have no password");
            var entityPassword = args.String;

            // These casts throw if Entity does not implement IMapsToDomainType or IHasId.
            NorrorelDomainType domainType = NorrorelDomainType.GetByName(((IMapsToDomainType)Entity).GetMappedDomainType().Name);
            IEntityRepository repo = BackendServices.RepoFactory.GetRepository(domainType);

            //verify if a password was provided 
            var entity = await repo.GetById(((IHasId)Entity).Id, EntityFieldMode.SpecifiedFieldsOld, "Password");
            // If the reloaded result is not IHasPassword, including null, the check is skipped and
            // Ok is returned.
            if (entity is IHasPassword entityWithPassword)
            {
                if (!entityWithPassword.VerifyPassword(entityPassword))
                    throw new NorrorelException(NorrorelExceptionCode.WrongItemPassword,
                                                $"This entity is password protected. No or wrong password was set in the api call header '{ApiHeader.EntityPassword}'");
            }
            return Core.FunctionResponse.Ok();
        }
    }
}
