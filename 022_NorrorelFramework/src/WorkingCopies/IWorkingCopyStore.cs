/*
 * Keeps WorkingCopy objects by id with single and batch Get, Set and Remove, where onlyLatest
 * defaults to false. HasWorkingCopy checks by domain object id and type name.
 */
using Norrorel.Framework.DomainObjects.System;

namespace Norrorel.Framework.WorkingCopies;

public interface IWorkingCopyStore
{
    WorkingCopy Get(int workingcopyId, bool onlyLatest = false);
    Task<bool> HasWorkingCopy(int domainObjectId, string domainTypeName);
    void Set(WorkingCopy workingcopy, bool onlyLatest = false);
    void Remove(int workingcopyId);
    List<WorkingCopy> Get(IEnumerable<int> workingcopyIds, bool onlyLatest = false);
    void Set(IEnumerable<WorkingCopy> workingcopies, bool onlyLatest = false);
    void Remove(IEnumerable<int> workingcopyIds);
}
