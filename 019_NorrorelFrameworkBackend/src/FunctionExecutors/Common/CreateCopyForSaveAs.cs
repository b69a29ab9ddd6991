/*
 * Copies an entity sent in the request body, not one loaded by id. The body is deserialized into
 * the executor entity's runtime type. The copy is returned as JSON without client-hidden fields.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using System;


namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("CreateCopyForSaveAs", false)]
public class CreateCopyForSaveAs : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// Permission is checked on the domain type mapped from the executor's Entity, since the
		// request names no type.
		BackendServices.ServerContext.Permissions.HasAccessCrudOrAccessFeature(Entity.GetMappedDomainType(), EntityPermission.Update);

		// The body must deserialize into the same concrete class as Entity; the cast fails
		// otherwise.
		IDomainObject entity = (IDomainObject)args.Json.FromJson(Entity.GetType());

		CopyService copyHelper = new CopyService(BackendServices);
		IDomainObject copy = await copyHelper.CreateCopy(
			entity);

		return FunctionResponse.Ok(new FunctionArgument
		{
			Json = copy.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToClientFields)
		});
	}
}
