using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;

namespace Norrorel.Framework.Backend.Repositories;

/// <summary>
/// Repository for reference mappings between source and target entities, built on the typed
/// repository for RefMap.
/// </summary>
public interface IRefMapRepository : IEntityRepository<RefMap>
{
	/// <summary>
	/// Takes the adapter as object, so the type is not checked at compile time.
	/// </summary>
	void OverrideAdapterToUse(object adapterToUse);
	/// <summary>
	/// Largest batch size for bulk inserts; it has a setter, so callers can change it.
	/// </summary>
	int BulkInsertMaxBatchSize { get;  set; }
	/// <summary>
	///     Returns all refmaps for the given sourcedomain type and id.  
	/// </summary>
	/// <param name="sourceDomainTypeName"></param>
	/// <param name="sourceIds"></param>
	/// <param name="onlyForTargetDomainTypeName">will be null unless request is made for a specific targetdomain type</param>
	/// <param name="onlyForFieldNames">will be null unless request is made for a specific field</param>
	/// <returns></returns>
	Task<IEnumerable<IRefMap>> GetRefMapsForSourceEntities(string sourceDomainTypeName, IEnumerable<int> sourceIds, string onlyForTargetDomainTypeName = null, IEnumerable<string> onlyForFieldNames = null);
	/// <summary>
	/// Single-id form of the method above, with the same optional filters.
	/// </summary>
	Task<IEnumerable<IRefMap>> GetRefMapsForSourceEntity(string sourceDomainTypeName, int sourceId, string onlyForTargetDomainTypeName = null, IEnumerable<string> onlyForFieldNames = null);
	/// <summary>
	/// Looks up from the target side; the optional filter is on source type instead of target type.
	/// </summary>
	Task<IEnumerable<IRefMap>> GetRefMapsForTargetEntities(string targetDomainTypeName, IEnumerable<int> targetIds, string onlyForSourceDomainTypeName = null, IEnumerable<string> onlyForFieldNames = null);
	Task<IEnumerable<IRefMap>> GetRefMapsForTargetEntity(string targetDomainTypeName, int targetId, string onlyForSourceDomainTypeName = null, IEnumerable<string> onlyForFieldNames = null);

	Task DeleteRefMaps(IDomainObject sourceDomainObject, IEnumerable<string> onlyForFieldNames = null);
	Task DeleteRefMaps(NorrorelDomainType sourceDomainType, IEnumerable<int> entityIdList, IEnumerable<string> onlyForFieldNames = null);
	Task DeleteAllRefMaps();
	Task DeleteRefMap(IRefMap refmap);
	/// <summary>
	/// Takes a time limit in seconds and returns a bool result.
	/// </summary>
	Task<bool> DeleteAllRefMapsForDomainType(NorrorelDomainType domainType, int timeLimitInSeconds);
		
	/// <summary>
	/// Processes all the refmaps for the supplied DomainObjects and the savedDomainFields
	/// </summary>
	/// <param name="domainObjects"></param>
	/// <param name="savedDomainFields">savedDomainFields will be null if every field is to be processed</param>
	/// <returns></returns>
	Task<int> ProcessRefMaps(IEnumerable<IDomainObject> domainObjects, IReadOnlyDictionary<IDomainObject,List<string>> savedDomainFields=null); 
	
	/// <summary>
	/// Processes all the refmaps for the supplied DomainObject and the savedDomainFields
	/// </summary>
	/// <param name="domainObject"></param>
	/// <param name="savedDomainFields">null if every field is to be processed</param>
	/// <returns></returns>
	Task<int> ProcessRefMaps(IDomainObject domainObject, IReadOnlyDictionary<IDomainObject,List<string>> savedDomainFields = null);

	/// <summary>
	/// Inserts the given reference mappings.
	/// </summary>
	Task InsertRefMaps(IEnumerable<IRefMap> refmapsToInsert);
}
