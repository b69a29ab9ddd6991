/*
 * Declares the non-generic repository contract for one domain object type, which
 * ForDomainObjectType reports, working in IDomainObject values. Init takes the parent factory, the
 * database settings and an IRepositoryHook. Reads cover ids, domain keys, filters, partial
 * descriptions and dynamic query strings. Writes cover whole saves, single-field saves, deletes,
 * folder moves and batching through a unit of work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.RepositoryHooks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys; 
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.Repositories;

public interface IEntityRepository : IRepository
		{
			DbSettings DbSettings { get; }
			Type ForDomainObjectType { get; }
		 
			void Init(IEntityRepositoryFactory parentFactory, DbSettings dbSettings, IRepositoryHook repositoryHook);
		 
			/// <summary>
			/// onlyIds and filter both default to null, and the fetch mode defaults to
			/// OnlyAlwaysAvailableFields rather than AllFields.
			/// </summary>
			Task<List<IListObject>> GetListObjects(IEnumerable<int> onlyIds = null, IApiFilter filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields);
			Task<List<IDomainObject>> GetList(IApiFilter filter = null, EntityFieldMode fetchmode= EntityFieldMode.OnlyAlwaysAvailableFields, params string[] fields);
			Task<IDomainObject> GetById(int id, EntityFieldMode fetchmode= EntityFieldMode.AllFields, params string[] fields);
			Task<IDomainObject> GetByDomainKey(NorrorelDomainKey domainKey, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
			Task<IDomainObject> GetByDomainKey(IDomainObject domainObject, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
			Task<List<IDomainObject>> GetByDomainKey(List<NorrorelDomainKey> domainKeys, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
			/// <summary>
			/// Returns each matching domain key paired with its ModifiedOn time; useCollate
			/// defaults to false.
			/// </summary>
			Task<IEnumerable<(NorrorelDomainKey DomainKey, DateTime ModifiedOn)>> GetDomainKeysAndModifiedOn(List<string> codes, bool useCollate = false);
			Task<IEnumerable<(NorrorelDomainKey DomainKey, int domainObjectId)>> GetAllDomainKeysAndIds();
			/// <summary>
			/// The result is a nullable int, which leaves room for a null result when no id is
			/// returned.
			/// </summary>
			Task<int?> GetIdByDomainKey(NorrorelDomainKey domainKey);
			Task<List<int>> GetIdsByPartialDescription(string description);
			Task<IEnumerable<NorrorelDomainKey>> GetDomainKeysByDomainKeyFilter(List<int> excludeIds, IApiFilter filter = null);
			Task<List<IDomainObject>> GetByIds(IEnumerable<int> ids, EntityFieldMode fetchmode = EntityFieldMode.AllFields, params string[] fields);
			Task<List<IDomainObject>> GetByDynamicQuery(string predicatestring, EntityFieldMode fetchmode = EntityFieldMode.SpecifiedFieldsOld, params string[] fields);
			Task Save(IDomainObject domainObject, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false);
			Task AddForSave(IDomainObject domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false);
			/// <summary>
			/// This overload has no defaults, so a call giving only domainObjects binds to the next
			/// overload. A call giving domainObjects and both flags binds here, because C# prefers
			/// the candidate that fills no optional parameters.
			/// </summary>
			Task Save(IEnumerable<IDomainObject> domainObjects, bool refetchAfterSave, bool saveAuditFieldsAsIs);
			Task Save(IEnumerable<IDomainObject> domainObjects, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields);
			Task SaveSingleField(IDomainObject domainObject, string fieldName, bool updateAuditFields = true);
			Task DeleteFromAllReadTables(int id);
			Task Delete(IDomainObject domainObject);
			Task Delete(IDomainObject domainObject, INorrorelUnitOfWork unitOfWork);
			Task DeleteById(int id);
			Task DeleteById(int id,INorrorelUnitOfWork unitOfWork);
			/// <summary>
			/// Min, max, count and the id list each take an optional filter that defaults to null.
			/// </summary>
			Task<int> GetMinId(IApiFilter filter = null);
			Task<int> GetMaxId(IApiFilter filter = null);
			Task<int> GetCount(IApiFilter filter = null);
			Task<List<int>> GetIds(IApiFilter filter = null);
			Task<List<(int Id, DateTime ModifiedOn)>> GetModifiedOns();
			Task MoveToFolder(IEnumerable<int> entityIds, int targetFolderId);
			/// <summary>
			/// Creates the INorrorelUnitOfWork that the AddForSave, Delete and DeleteById overloads
			/// taking a unit of work accept.
			/// </summary>
			INorrorelUnitOfWork CreateUnitOfWork();
			/// <summary>
			/// Unlike the other writes this is synchronous, and its unit of work defaults to null.
			/// </summary>
			void DeleteParentsChildEntities(int parentId, INorrorelUnitOfWork unitOfWork = null);
		}
