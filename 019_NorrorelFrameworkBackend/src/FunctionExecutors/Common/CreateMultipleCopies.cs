/*
 * Copies several stored entities of one domain type, named in String, with ids in IntList. It
 * checks update permission, loads all fields, and passes the whole set to the type's entity
 * processor through OnBeforeCopyMultiple. Then it copies each entity separately and returns pairs
 * of source id and copy as JSON. The processor is generic, so it is reached through reflection
 * with the runtime domain object type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("CreateMultipleCopies", false)]
public class CreateMultipleCopies : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		RequireCondition(!args.IntList.IsNullOrEmpty(), "IntList should contain at least one Id");

		NorrorelDomainType sourceEntityType = NorrorelDomainType.GetByName(args.String);

		BackendServices.ServerContext.Permissions.HasAccessCrudOrAccessFeature(sourceEntityType, EntityPermission.Update);

		// All fields are loaded so the copies start from complete source data.
		List<IDomainObject> sourceEntities = await BackendServices.RepoFactory.GetRepository(sourceEntityType).GetByIds(args.IntListNonNullable, EntityFieldMode.AllFields);

		// Implementing IEntityProcessor.OnBeforeCopyMultiple
		await ProcessCopyMultiple(sourceEntities, sourceEntityType.DomainObjectType);

		List<Tuple<int, IDomainObject>> copiedEntitiesWithSourceId = new List<Tuple<int, IDomainObject>>();
		// A missing Bool defaults to an exact copy.
		bool exactCopy = args.Bool.GetValueOrDefault(true);

		foreach (IDomainObject sourceEntity in sourceEntities)
		{
			// Each source gets its own CopyService instance.
			CopyService copyHelper = new CopyService(BackendServices);

			IDomainObject copy = await copyHelper.CreateCopy(sourceEntity, exactCopy: exactCopy);

			// Pairing the copy with its source id lets the client match each copy to its original.
			copiedEntitiesWithSourceId.Add(new Tuple<int, IDomainObject>(sourceEntity.Id, copy));
		}

		return FunctionResponse.Ok(new FunctionArgument
		{
			Json = copiedEntitiesWithSourceId.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToClientFields)
		});
	}

	/// <summary>
	/// GetMethod needs NonPublic and Instance flags to find the private generic method.
	/// MakeGenericMethod throws ArgumentException if the type does not meet its DomainObject and
	/// new() constraints.
	/// </summary>
	public Task ProcessCopyMultiple(IEnumerable<IDomainObject> sourceEntities, Type sourceEntityType)
	{
		var method = this.GetType()
			.GetMethod(nameof(GenericProcessCopyMultiple), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.MakeGenericMethod(sourceEntityType);

		// Invoke the method and return the result
		return (Task)method.Invoke(this, new object[] { sourceEntities });
	}

	// Private generic method to handle entity processing
	private async Task GenericProcessCopyMultiple<T>(IEnumerable<IDomainObject> sourceEntities)
		 where T : DomainObject, new()
	{
		// The processor is created for the concrete type T, and Cast<T> throws if any source
		// entity is not a T.
		IEntityProcessor<T> processor = BackendServices.ProcessorFactory.CreateEntityProcessor<T>(BackendServices);

		// Cast the source entities to the concrete type and let the processor handle them before copying
		await processor.OnBeforeCopyMultiple(sourceEntities.Cast<T>());
	}
}
