/*
 * Refreshes the in-memory entity's Ts from the stored record, leaving every other field of the
 * entity as it is.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    /// <summary>
    /// This function executor updates the timestamp of the entity without changing anything else
    /// </summary>
    [ExecutesFunction("UpdateTimestamp")]
    public class UpdateTimestamp : FunctionExecutor<IDomainObject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The repository is chosen by this executor's DomainType.
            IEntityRepository repo = GetRepository(DomainType);

            // The record is looked up by the current entity's Id and loaded in SpecifiedFields
            // mode with a field list.
            IDomainObject entity = await repo.GetById(Entity.Id, EntityFieldMode.SpecifiedFields, new string[] { "Id" });

            // Only Ts is copied back, so pending in-memory changes on Entity are kept.
            Entity.Ts = entity.Ts;

            return FunctionResponse.Ok();
        }
    }
}
