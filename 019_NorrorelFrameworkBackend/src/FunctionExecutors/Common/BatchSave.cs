/*
 * Saves a batch of domain objects whose runtime type is that of the executor's Entity, in three
 * stages. First comes business validation through Validate<T>, reached by reflection because the
 * type is known only at runtime. Then an import validator runs an integrity check, and only what
 * survives both checks is persisted. After each stage, entities with FieldErrors are dropped from
 * the next stage. New entities are inserted with all fields, while existing ones are updated with
 * only FieldsToSave when any are given. The response returns the whole input list, invalid
 * entities and their FieldErrors included.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend.EntityValidators;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using System.Linq;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("BatchSave", false)]
public class BatchSave : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Type domainObjectType = Entity.GetType();

		// Deserialize BatchSaveArgs
		Type batchSaveArgsType = typeof(BatchSaveArgs<>).MakeGenericType(domainObjectType);
		// The args type is built from the runtime entity type so the JSON deserializes into the
		// concrete entity class.
		IBatchSaveArgs batchSaveArgs = args.Json.FromJson(batchSaveArgsType) as IBatchSaveArgs;

		List<IDomainObject> entities = batchSaveArgs.Entities;
		// A null FieldsToSave becomes empty, which selects EntityFieldSaveMode.Default below.
		string[] fieldsToSave = batchSaveArgs.FieldsToSave ?? Array.Empty<string>();
		bool saveAuditFieldsAsIs = batchSaveArgs.SaveAuditFieldsAsIs;

		// Determine entity field save mode
		EntityFieldSaveMode entityFieldSaveMode = fieldsToSave.Any() ? EntityFieldSaveMode.SpecifiedFields : EntityFieldSaveMode.Default;


		// Notify of batch save start (e.g. Starting SaveList.BatchSave<Organization>)
		NotifyProgress($"Starting SaveList.BatchSave<{domainObjectType}>", 0);

		// Validate entities
		await (Task)this.InvokeGenericMethod(
			"Validate",
			new[] { domainObjectType },
			new object[] { entities, BackendServices });

		// Separate invalid entities
		List<IDomainObject> invalidEntities = entities
			.Where(x => x.FieldErrors.Any())
			.ToList();

		// Except has set semantics, so an entity listed twice in the input ends up in
		// validEntities only once.
		List<IDomainObject> validEntities = entities
			.Except(invalidEntities)
			.ToList();

		NotifyProgress($"{entities.Count} Entities have been validated for business errors. {invalidEntities.Count} Invalid entities will not be saved", 25);


		// Integrity check
		IImportValidator importValidator = BackendServices.ImportValidatorFactory.CreateImportValidator(domainObjectType, BackendServices);
		await importValidator.ValidateCore(validEntities);

		// Only entities that passed business validation are checked here, so this list now holds
		// just the integrity failures, and the count reported next excludes earlier business
		// failures.
		invalidEntities = validEntities
			.Where(x => x.FieldErrors.Any())
			.ToList();

		validEntities = validEntities
			.Except(invalidEntities)
			.ToList();

		NotifyProgress($"{entities.Count} Entities have been validated for integrity. {invalidEntities.Count} Invalid entities will not be saved", 50);


		// Save valid entities
		if (!validEntities.IsNullOrEmpty())
		{
			// Both saves share one repository; inserts run before updates.
			IEntityRepository repo = GetRepository(DomainType);

			// New entities
			List<IDomainObject> validNewEntities = validEntities
				.Where(entity => entity.IsNew)
				.ToList();

			// Existing entities
			List<IDomainObject> validExistingEntities = validEntities
				.Except(validNewEntities)
				.ToList();

			// Insert new entities with default save mode and all fields
			await repo.Save(validNewEntities, true, saveAuditFieldsAsIs, EntityFieldSaveMode.Default);

			// Update existing entities with requested save mode and fields to save
			await repo.Save(validExistingEntities, true, saveAuditFieldsAsIs, entityFieldSaveMode, fieldsToSave);
		}

		// The count is of entities that reached the save step, so it reports 0 when every entity
		// failed validation.
		NotifyProgressFinished($"{validEntities.Count} Entities have been saved.");

		return FunctionResponse.Ok(entities);
	}

	/// <summary>
	/// Cast&lt;T&gt; throws InvalidCastException if any element is not a T, so the list must be
	/// homogeneous and match the type argument.
	/// </summary>
	public async Task Validate<T>(IEnumerable<IDomainObject> domainObjectList, IBackendServices BackendServices) where T : class, IDomainObject, new()
	{
		await BackendServices.ValidatorFacade.Validate<T>(
			BackendServices,
			domainObjectList.Cast<T>().ToList(),
			true);
	}
}
