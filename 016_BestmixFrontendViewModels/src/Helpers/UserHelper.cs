/*
 * Builds the standard filters for user lists and resolves which users reference a given domain
 * object. The filter methods return fresh filter objects and make no calls. FetchReferencedUsers
 * sends one reference search, then loads the full user list and joins the two by user Id. New
 * entities and empty search results return an empty list without further calls.
 */
using System.Linq.Expressions;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class UserHelper
{
    /// <summary>
    /// Combines three conditions with And: status is not Deleted, Active is not false, and Id is
    /// not -1.
    /// </summary>
    public static NorrorelFilter<ListUser> GetDefaultUserFilter()
    {
        var deletedFilter = new NorrorelFilter<ListUser>(x => x.StatusName, NorrorelFilterOperator.NotEqual, UserStatus.Deleted.Name);
        var inactiveFilter = new NorrorelFilter<ListUser>(x => x.Active, NorrorelFilterOperator.NotEqual, false);
        var anonymousFilter = new NorrorelFilter<ListUser>(x => x.Id, NorrorelFilterOperator.NotEqual, -1);

        return new NorrorelFilter<ListUser>(NorrorelBooleanOperator.And,
            deletedFilter,
            inactiveFilter,
            anonymousFilter);
    }

    /// <summary>
    /// Same as GetDefaultUserFilter without the Active condition, so inactive users stay in the
    /// result.
    /// </summary>
    public static NorrorelFilter<ListUser> GetDefaultUserFilterWithInactive()
    {
        var deletedFilter = new NorrorelFilter<ListUser>(x => x.StatusName, NorrorelFilterOperator.NotEqual, UserStatus.Deleted.Name);
        var anonymousFilter = new NorrorelFilter<ListUser>(x => x.Id, NorrorelFilterOperator.NotEqual, -1);

        return new NorrorelFilter<ListUser>(NorrorelBooleanOperator.And, deletedFilter, anonymousFilter);
    }

    public static async Task<List<ListUser>> FetchReferencedUsers(ViewModelBase viewModelBase, IDomainObject entity, bool isNewlyCreatedEntity)
    {
        // A new entity has no stored references yet, so the API is not called.
        if (isNewlyCreatedEntity)
        {
            return new List<ListUser>();
        }

        // The bool argument is true when the entity's Id is -1. A null entity gives a null Id, so
        // it is false. The cast throws if entity does not implement IHasId.
        var response = await viewModelBase.ExecuteFunction(NorrorelApiFunction.SearchWhereReferenced, entity,
            new FunctionArgument().WithString(BestmixDomainType.User.Name).WithBool(((IHasId)entity)?.Id == -1));

        var refMaps = response.Result?.Json.FromJson<List<RefMap>>();

        if (refMaps is null)
        {
            return new List<ListUser>();
        }

        var allListUsers = await viewModelBase.ApiClient.GetListObjects<ListUser>();
        // ToDictionary throws if two list users share an Id.
        var usersById = allListUsers.ToDictionary(x => x.Id);

        // Only references whose source is a user are kept, and each source Id is mapped to its
        // ListUser.
        return refMaps
            .Where(x => x.SourceDomainType == BestmixDomainType.User.RefMapId)
            .Select(x => usersById.GetValueForKey(x.SourceId)).ToList();
    }
}
