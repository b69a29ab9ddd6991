/*
 * Combines a typed repository for WorkingCopy records with IWorkingCopyStore. It adds a delete
 * that takes a DateTime cutoff and a call returning a HashSet of NorrorelTypedId, so the returned
 * ids hold no duplicates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.WorkingCopies;

namespace Norrorel.Framework.Backend.Repositories;

public interface IWorkingCopyRepository : IEntityRepository<WorkingCopy>, IWorkingCopyStore
{
	Task DeleteOldRecords(DateTime fromBefore);
	Task<HashSet<NorrorelTypedId>> GetAllOpenEntities();
}
