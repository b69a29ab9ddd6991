/*
 * Keeps working copies in memory in a dictionary keyed by working copy id, holding one entry per
 * id. The single-item Get and Remove throw a NorrorelException when the id is absent. The list
 * overloads just loop over those single-item calls, so an unknown id in a batch throws partway
 * through.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.WorkingCopies;

public class MemoryWorkingCopyStore : IWorkingCopyStore
{
    /// <summary>
    /// Keyed by WorkingCopy.Id, so storing a copy under one id and reading it by another cannot
    /// happen.
    /// </summary>
    readonly Dictionary<int, WorkingCopy> _workingCopies = new();

    /// <summary>
    /// Static, so both counters are shared by every store instance; this one rises only when Set
    /// inserts a new id, not when it replaces one.
    /// </summary>
    private static int _addCounter;
    private static int _removeCounter;

    public virtual WorkingCopy Get(int workingcopyId, bool onlyLatest = false)
    {
        var wc = _workingCopies.GetValueForKey(workingcopyId);
        if (wc == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.WorkingCopy,
                $"No working copy found for id '{workingcopyId}'");
        }

        return wc;
    }

    public virtual Task<bool> HasWorkingCopy(int domainObjectId, string domainTypeName)
    {
        // Scans every stored copy and matches on both the object id and an ordinal comparison of
        // the type name.
        return Task.FromResult(_workingCopies.Values.Any(wc => wc.DomainObjectId == domainObjectId && wc.DomainTypeName == domainTypeName));
    }

    public virtual void Set(WorkingCopy workingcopy, bool onlyLatest = false)
    {
        if (!_workingCopies.ContainsKey(workingcopy.Id))
        {
            _addCounter++;
        }

        // Indexer assignment replaces an existing entry with the same id instead of throwing, so
        // Set works as insert or update.
        _workingCopies[workingcopy.Id] = workingcopy;
    }

    public virtual void Remove(int workingcopyId)
    {
        if (!_workingCopies.ContainsKey(workingcopyId))
        {
            throw new NorrorelException(NorrorelExceptionCode.WorkingCopy,
                $"Tried to removed, but no working copy found for id '{workingcopyId}'");
        }

        _workingCopies.Remove(workingcopyId);
        _removeCounter++;
    }

    public virtual List<WorkingCopy> Get(IEnumerable<int> workingcopyIds, bool onlyLatest = false)
    {
        var listResult = new List<WorkingCopy>();
        foreach (var id in workingcopyIds)
        {
            // Each id goes through the single-item Get, so one unknown id throws and no partial
            // list is returned.
            listResult.Add(Get(id, onlyLatest));
        }

        return listResult;
    }

    public virtual void Set(IEnumerable<WorkingCopy> workingcopies, bool onlyLatest = false)
    {
        foreach (var wc in workingcopies)
        {
            Set(wc, onlyLatest);
        }
    }

    public virtual void Remove(IEnumerable<int> workingcopyIds)
    {
        foreach (var id in workingcopyIds)
        {
            // Ids removed before an unknown one stay removed when the exception is thrown.
            Remove(id);
        }
    }
}
