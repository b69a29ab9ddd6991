/*
 * Declares how a formula editor takes and gives back entity locks. Opening the formula editor or
 * its dimension editor returns a LockResultWithViewMode, and UnlockOnFormulaEditViewClosed needs
 * only the formula. The four AddLocksToGroupOrShowMdc overloads take a formula, one typed id, a
 * list of ids, or pairs of id and display name, and each returns a LockResult. The last three
 * methods remove locks in bulk: unneeded ones, unneeded temporary ones, and fixed sub-recipe locks
 * for given recipe ids.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;

public interface IFormulaEditLockStrategy
{
    /// <summary>
    /// Besides EntitiesLocked, the result can tell the caller to close the editor or switch to view
    /// mode.
    /// </summary>
    Task<LockResultWithViewMode> TryGetLocksOnFormulaEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission);

    Task<LockResultWithViewMode> TryGetLockOnFormulaDimensionEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission);

    Task UnlockOnFormulaEditViewClosed(Formula formula);

    Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, Formula formula, INorrorelViewModel dialogOwner);

    Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, NorrorelTypedId entityToLock, INorrorelViewModel dialogOwner);

    Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entitiesToLock, INorrorelViewModel dialogOwner);

    Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, IReadOnlyCollection<(NorrorelTypedId id, string displayName)> entitiesToLock, INorrorelViewModel dialogOwner);

    Task RemoveUnneededLocks();

    Task RemoveUnneededTemporaryLocks();
    
    Task RemoveFixedSubRecipeLocks(IEnumerable<int> recipeIds);
}
