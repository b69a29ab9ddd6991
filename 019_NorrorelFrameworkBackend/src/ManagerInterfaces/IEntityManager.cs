/*
 * Declares the manager contract for entities of type T: reading, creating, opening, saving,
 * closing and deleting them. Saves and API functions exchange NorrorelJsonDiffPatch values, and
 * several calls take both an entity id and a working copy id.
 */
using System.Collections.Generic;
using System.Threading.Tasks; 
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.ManagerInterfaces;

public interface IEntityManager<T> : IManager where T : IDomainObject
    {
        Task<int> GetCount();
        Task<List<IListObject>> GetListObjects();
        Task<T> GetEntity(int entityId, string entityPassword = null); 
        Task<NorrorelJsonDiffPatch> InsertOrUpdateEntity(T entity); 
        Task<DeleteProgressInfo> DeleteEntity(int id, DeleteProgressInfo info);
        /// <summary>
        /// initializedEntity defaults to default(T), which is null when T is a reference type;
        /// CreateEntityWithoutWorkingCopy below takes the same two arguments.
        /// </summary>
        Task<T> CreateEntity(FunctionArgument functionArgument, T initializedEntity = default);
        Task<T> CreateEntityWithoutWorkingCopy(FunctionArgument functionArgument, T initializedEntity = default);
        Task<T> OpenEntity(int entityId, string entityPassword = null);
        /// <summary>
        /// Both optional arguments have defaults, a null password and a flag set to true, so a call
        /// giving only the id uses those.
        /// </summary>
        Task<T> GetWorkingCopy(int workingCopyid, string entityPassword = null, bool throwExceptionIfNoAccess = true);
        Task<NorrorelJsonDiffPatch> SaveEntity(int entityId, int workingCopyid, NorrorelJsonDiffPatch diffpatch);
        Task CloseEntity(int entityId, int workingCopyid, bool throwExceptionIfNoAccess = true);
        /// <summary>
        /// The FunctionResponse is passed in rather than returned, while the declared result is a
        /// patch.
        /// </summary>
        Task<NorrorelJsonDiffPatch> ExecuteApiFunction(int id, int workingCopyId, NorrorelApiFunction apifunction, FunctionArgument functionArgument, NorrorelJsonDiffPatch clientpatch, FunctionResponse response);
        Task<FunctionResponse> SaveEntityWithoutWorkingCopy(T entity);
    }
