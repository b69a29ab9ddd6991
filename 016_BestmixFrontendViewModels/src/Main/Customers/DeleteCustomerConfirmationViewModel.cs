/*
 * Replaces the customer-specific steps of the generic delete confirmation while reusing its view.
 * SearchWhereReferencedAll goes through every queued entity and collects its reference relations.
 * It counts cascading and non-cascading relations and marks the entity deletable only when delete
 * permission is held and no relation is blocking. Both the reference search and the delete call
 * the server repeatedly. Each call sends back the progress object returned by the previous one,
 * until that object reports it is finished.
 */
using Norrorel.Framework.Enums;
namespace Bestmix.Frontend.ViewModels.Main.Customers;

using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.NorrorelEnums;
using System.Linq;
using Norrorel.Framework.Frontend.Classes;
using Bestmix.Domain.ApiFunctions;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;

[UseViewFrom(typeof(DeleteConfirmationViewModel))]
public class DeleteCustomerConfirmationViewModel : DeleteConfirmationViewModel
{
	public DeleteCustomerConfirmationViewModel(ITabManager tabmanager, IEnumerable<IListObject> entities) : base(BestmixDomainType.Customer, tabmanager, entities)
	{
	}

	protected override async Task SearchWhereReferencedAll()
	{
		IsProcessing = true;
		ShowProgressBar = false;
		// Reset at the start so relations from an earlier run do not survive for entities that are
		// no longer queued.
		ReferencesPerEntity = [];

		using (new BusyIndicator(this, EntitiesContext, ReferencesContext))
		{
			int counter = 0;
			int totalcount = EntitiesToDeleteDict.Values.Count();

			foreach (var row in EntitiesToDeleteDict.Values)
			{
				// The progress text gets the name, the count done and the count left; the third of
				// five entities shows 2 done and 3 left.
				var displayToken = NorrorelTranslateToken.CheckingPermissionsProgress.WithParams(row.Entity!.DisplayValue, counter, totalcount - counter);
				EntitiesContext.BusyStatus.DisplayToken = displayToken;

				var customerId = row.Entity!.Id;
				var refMapRelations = await GetRefMapRelationsForCustomer(customerId);
				row.NumCascadedDeleteEntities = refMapRelations.Count(x => x.IsCascadeDelete);
				row.NumNonCascadeDeleteRelations = refMapRelations.Count(x => !x.IsCascadeDelete);
				// Passing false for throwExceptionIfNoPermission turns a missing permission into a
				// non-deletable row instead of an exception.
				row.CanBeDeleted = Permissions.HasDataPermission(row.Entity!, EntityPermission.Delete, throwExceptionIfNoPermission: false) && !refMapRelations.Any(x => x.IsBlocked);

				ReferencesPerEntity[customerId] = refMapRelations;
				counter++;
			}
		}

		IsProcessing = false;
		ShowProgressBar = false;
		ElapsedTime = string.Empty;
	}

	/// <summary>
	/// Collects all relations across the paged server calls into one list, reporting progress
	/// through the handler whose task id is sent with each request.
	/// </summary>
	protected async Task<List<RefMapRelationDto>> GetRefMapRelationsForCustomer(int customerId)
	{
		var relations = new List<RefMapRelationDto>();
		using (var handler = new ProgressNotificationHandler(this, () => ProgressPercentage, null, null, () => CurrentProgressInfo))
		{
			var progressInfo = new SearchWhereReferencedProgressInfo(BestmixDomainType.Customer, customerId);
			progressInfo.LongRunningTaskId = handler.LongRunningTaskId;
			while (!progressInfo.IsFinished)
			{
				// Each reply replaces the local progress object, which carries the server's
				// continuation state and the finished flag into the next request.
				progressInfo = (await ApiClient.ExecuteFunction(ApiFunction.DeleteCustomerSearchWhereReferenced, BestmixDomainType.Customer, customerId, new FunctionArgument().WithJsonObject(progressInfo), handler)).Result.Json!.FromJson<SearchWhereReferencedProgressInfo>()!;
				relations.AddRange(progressInfo.RefMapRelations);
				// Relations and counts are cleared before the object is sent back, so already
				// collected relations are not shipped to the server again; they accumulate only in
				// the local list.
				progressInfo.RefMapRelations = [];
				progressInfo.NumberOfBlockingReferences = progressInfo.NumberOfNonBlockingReferences = 0;
			}
		}

		return relations;
	}

	protected override async Task DeleteSingle(IListObject entity, bool blockNotification = false)
	{
		// The entity must implement IMapsToDomainType; otherwise this cast throws
		// InvalidCastException.
		var domainTypeId = ((IMapsToDomainType)entity).GetMappedDomainType();
		using (var handler = new ProgressNotificationHandler(this, () => ProgressPercentage, null, null, () => CurrentProgressInfo))
		{
			var progressInfo = new DeleteProgressInfo(domainTypeId, entity.Id);
			progressInfo.BlockNotification = blockNotification;
			progressInfo.LongRunningTaskId = handler.LongRunningTaskId;
			// Loops on the server's finished flag alone; no relations or results are gathered
			// here.
			while (!progressInfo.IsFinished)
			{
				progressInfo = (await ApiClient.ExecuteFunction(ApiFunction.DeleteCustomer, BestmixDomainType.Customer, entity.Id, new FunctionArgument().WithJsonObject(progressInfo), handler)).Result.Json!.FromJson<DeleteProgressInfo>()!;
			}
		}
	}
}
