/*
 * Locks a formula project as one group: opening the project locks the project and all its formulas
 * together, and formulas loaded or added later join that group. Formula-level locking calls share
 * AddLocksForFormula, which also stores the group id on each formula. The unlock and remove
 * members, the dimension open call and the list overload of AddLocksToGroupOrShowMdc do nothing
 * and report success. The group is released only through UnlockProject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;

public class ProjectEditLockStrategy : IFormulaEditLockStrategy
{
    private readonly EntityLockHelper _entityLockHelper;

    public ProjectEditLockStrategy(EntityLockHelper entityLockHelper)
    {
        _entityLockHelper = entityLockHelper;
    }

    public async Task<LockResultWithViewMode> CreateLockGroupOnProjectOpened(FormulaProject project, INorrorelViewModel dialogOwner)
    {
        // Uses each project formula's FormulaTypedId, so no formula object needs to be loaded to
        // lock it.
        var formulaIds = project.Formulas.Select(formula => formula.FormulaTypedId);
        var entityIds = new[] { project.GetTypedId() }.Concat(formulaIds).ToList();

        // The project id comes first in the list; the group is created without read permission.
        var lockResult = await _entityLockHelper.CreateLockGroupOrShowMdcWithViewMode(EntityLockActionType.EditingProject, entityIds, dialogOwner, false);

        // The group id goes onto the project only when every entity was locked.
        if (lockResult == LockResultWithViewMode.EntitiesLocked)
            project.EntityLockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

        return lockResult;
    }

    public Task<LockResult> TryGetLocksOnFormulaAddingToProject(FormulaProject project, List<NorrorelTypedId> formulasToAdd, INorrorelViewModel dialogOwner)
    {
        return _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.AddingToProject(project), formulasToAdd, dialogOwner);
    }

    /// <summary>
    /// Shares AddLocksForFormula with the formula edit entry point, so loading and editing take the
    /// same locks.
    /// </summary>
    public Task<LockResultWithViewMode> TryGetLocksOnFormulaLoadedInProject(Formula formula, INorrorelViewModel dialogOwner)
    {
        return AddLocksForFormula(formula, dialogOwner);
    }

    /// <summary>
    /// The withReadPermission argument is ignored here.
    /// </summary>
    Task<LockResultWithViewMode> IFormulaEditLockStrategy.TryGetLocksOnFormulaEditViewOpened(Formula formula, INorrorelViewModel? dialogOwner, bool withReadPermission)
    {
        return AddLocksForFormula(formula, dialogOwner);
    }

    /// <summary>
    /// Locks the formula and the sub recipes from GetSubRecipeIdsToLock(false) under the
    /// EditingProject action. It does not include the sub recipes pending save. On success it
    /// copies the group id onto the formula.
    /// </summary>
    private async Task<LockResultWithViewMode> AddLocksForFormula(Formula formula, INorrorelViewModel? dialogOwner)
    {
        var entityIds = new[] { formula.GetTypedId() }.Concat(formula.GetSubRecipeIdsToLock(false)).ToList();

        var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(EntityLockActionType.EditingProject, entityIds, dialogOwner);

        if (lockResult == LockResultWithViewMode.EntitiesLocked)
            formula.EntityLockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

        return lockResult;
    }

    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, NorrorelTypedId entityToLock, INorrorelViewModel dialogOwner)
    {
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, new List<NorrorelTypedId> { entityToLock }, dialogOwner);
    }

    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, IReadOnlyCollection<(NorrorelTypedId id, string displayName)> entitiesToLock, INorrorelViewModel dialogOwner)
    {
        var entityIds = entitiesToLock.Select(x => x.id).ToList();
        var displayNames = entitiesToLock.ToList();
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, entityIds, displayNames, dialogOwner);
    }

    /// <summary>
    /// Returns EntitiesLocked without calling the helper, so the given list takes no locks.
    /// </summary>
    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entitiesToLock, INorrorelViewModel dialogOwner)
    {
        return Task.FromResult(LockResult.EntitiesLocked);
    }

    public Task UnlockProject()
    {
        return _entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Unlike the public overloads, this path also locks the formula's own id along with its sub
    /// recipes.
    /// </summary>
    Task<LockResult> IFormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType action, Formula formula, INorrorelViewModel dialogOwner)
    {
        var entityIds = new[] { formula.GetTypedId() }.Concat(formula.GetSubRecipeIdsToLock(false)).ToList();
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, entityIds, dialogOwner);
    }

    /// <summary>
    /// The lock group belongs to the project, so closing a formula view releases nothing.
    /// </summary>
    Task IFormulaEditLockStrategy.UnlockOnFormulaEditViewClosed(Formula formula)
    {
        return Task.CompletedTask;
    }

    public Task RemoveUnneededLocks()
    {
        return Task.CompletedTask;
    }

    public Task RemoveFixedSubRecipeLocks(IEnumerable<int> recipeIds)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reports success without taking any dimension locks.
    /// </summary>
    public Task<LockResultWithViewMode> TryGetLockOnFormulaDimensionEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission)
    {
        return Task.FromResult(LockResultWithViewMode.EntitiesLocked);
    }

    public Task RemoveUnneededTemporaryLocks()
    {
        return Task.CompletedTask;
    }
}
