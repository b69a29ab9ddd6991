/*
 * Takes and releases entity locks for a formula edit session and its dimension views through the
 * shared EntityLockHelper. The first open call creates a lock group and remembers the formula it
 * was created for in _formulaLockGroupWasCreatedFor. Later open calls add their ids to that same
 * group. Closing only that first formula unlocks the group and clears the field, so the next open
 * starts a new group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;

public class FormulaEditLockStrategy : IFormulaEditLockStrategy
{
    private readonly EntityLockHelper _entityLockHelper;
    private readonly IHasEntity _hasMainFormula;
    /// <summary>
    /// Set by the first open call and cleared in UnlockOnFormulaEditViewClosed; while non-null,
    /// opens add locks to the existing group instead of creating one.
    /// </summary>
    private Formula? _formulaLockGroupWasCreatedFor;
    private LockResultWithViewMode lockResult;

    public FormulaEditLockStrategy(EntityLockHelper entityLockHelper, IHasEntity hasMainFormula)
    {
        _entityLockHelper = entityLockHelper;
        _hasMainFormula = hasMainFormula;
    }

    public async Task<LockResultWithViewMode> TryGetLocksOnFormulaEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission)
    {
        // The formula's own id comes first, then its sub recipes and the sub recipes pending save;
        // Distinct keeps one entry for a recipe that is in both sources.
        var entityIds = new[] { formula.GetTypedId() }.Concat(formula.GetSubRecipeIdsToLock(false))
            .Concat(formula.SubFormulaChanges.SubRecipesToSave).Distinct().ToList();
        _entityLockHelper.HydrateRecipeDimensionsToLock(formula, entityIds);

        var editingAction = EntityLockActionType.Editing(formula);

        // Only the first open creates the group; with a group already held, the ids are added to
        // it and no group id is stored.
        if (_formulaLockGroupWasCreatedFor is null)
        {
            _formulaLockGroupWasCreatedFor = formula;
            lockResult = await _entityLockHelper.CreateLockGroupOrShowMdcWithViewMode(editingAction, entityIds, dialogOwner, withReadPermission);

            // The group id is copied onto the formula only when every entity was locked.
            if (lockResult == LockResultWithViewMode.EntitiesLocked)
                _formulaLockGroupWasCreatedFor.EntityLockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

            return lockResult;
        }

        return await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(editingAction, entityIds, dialogOwner);
    }

    /// <summary>
    /// Recipe ids are locked first, always with read permission true, and dimension ids second with
    /// the caller's flag. For example, ids [Recipe 5, Recipe 7, Dimension 3] split into recipeIds
    /// [5, 7] and a dimension list of [3]. If the recipes lock but the dimensions fail, the recipe
    /// locks taken here are rolled back.
    /// </summary>
    public async Task<LockResultWithViewMode> TryGetLockOnFormulaDimensionEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission)
    {
        var allEntityIds = GetTypedIdsToLockDimension(formula);
        var recipeIds = allEntityIds.Where(x => x.IsRecipe()).ToList();
        // Except removes every recipe id, leaving only the dimension ids.
        var formulaDimensionTypedIdsToLock = allEntityIds.Except(recipeIds).ToList();
        var editingAction = EntityLockActionType.Editing(formula);

        if (_formulaLockGroupWasCreatedFor is null)
        {
            _formulaLockGroupWasCreatedFor = formula;
            if (recipeIds.Count > 0)
            {
                lockResult = await _entityLockHelper.CreateLockGroupOrShowMdcWithViewMode(editingAction, recipeIds, dialogOwner, true);
                if (lockResult == LockResultWithViewMode.EntitiesLocked && formulaDimensionTypedIdsToLock.Count > 0)
                {
                    lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(editingAction, formulaDimensionTypedIdsToLock, dialogOwner, withReadPermission);
                    // The group was created by this call, so releasing the whole group undoes the
                    // recipe locks just taken.
                    if (lockResult != LockResultWithViewMode.EntitiesLocked)
                        await _entityLockHelper.UnlockEntityGroup();
                }
            }
            else
            {
                // With no recipe ids, everything goes into the new group in one call using the
                // caller's read permission flag.
                lockResult = await _entityLockHelper.CreateLockGroupOrShowMdcWithViewMode(editingAction, allEntityIds, dialogOwner, withReadPermission);
            }

            if (lockResult == LockResultWithViewMode.EntitiesLocked)
                _formulaLockGroupWasCreatedFor.EntityLockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

            return lockResult;
        }

        if (recipeIds.Count > 0)
        {
            // ToList snapshots the ids held before this call, so later additions do not change the
            // list used for the rollback below.
            var locksHeldBefore = _entityLockHelper.LockedEntityIds.ToList();
            lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(editingAction, recipeIds, dialogOwner, true);
            if (lockResult == LockResultWithViewMode.EntitiesLocked)
            {
                lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(editingAction, formulaDimensionTypedIdsToLock, dialogOwner, withReadPermission);
                // Only the recipe locks just added are released here; locks held for recipes
                // opened earlier stay in the group.
                if (lockResult != LockResultWithViewMode.EntitiesLocked)
                    await _entityLockHelper.RemoveUnneededLocksFromGroup(locksHeldBefore);
            }
        }
        else
        {
            lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(editingAction, allEntityIds, dialogOwner, withReadPermission);
        }

        return lockResult;
    }

    /// <summary>
    /// Locks only the formula's sub recipes, not the formula itself.
    /// </summary>
    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, Formula formula, INorrorelViewModel dialogOwner)
    {
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, formula.GetSubRecipeIdsToLock(false), dialogOwner);
    }

    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, NorrorelTypedId entityToLock, INorrorelViewModel dialogOwner)
    {
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, new List<NorrorelTypedId> { entityToLock }, dialogOwner);
    }

    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entitiesToLock, INorrorelViewModel dialogOwner)
    {
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, entitiesToLock, dialogOwner);
    }

    /// <summary>
    /// Ids go to the helper as a separate list, and the full id and name pairs are passed along for
    /// display.
    /// </summary>
    public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, IReadOnlyCollection<(NorrorelTypedId id, string displayName)> entitiesToLock, INorrorelViewModel dialogOwner)
    {
        var entityIds = entitiesToLock.Select(x => x.id).ToList();
        var displayNames = entitiesToLock.ToList();
        return _entityLockHelper.AddLocksToGroupOrShowMdc(action, entityIds, displayNames, dialogOwner);
    }

    public Task RemoveUnneededLocks()
    {
        // The main formula's id plus the ids from GetSubRecipeIdsToLock(true) are handed to
        // RemoveUnneededLocksFromGroup.
        var entityIdsNotNeeded = new[] { _hasMainFormula.Entity.GetTypedId() }
            .Concat(((Formula)_hasMainFormula.Entity).GetSubRecipeIdsToLock(true))
            .ToList();
        return _entityLockHelper.RemoveUnneededLocksFromGroup(entityIdsNotNeeded);
    }

    public Task RemoveUnneededTemporaryLocks()
    {
        var formula = (Formula)_hasMainFormula.Entity;
        var entityIdsNotNeeded = GetTypedIdsToLockDimension(formula);
        return _entityLockHelper.RemoveUnneededLocksFromGroup(entityIdsNotNeeded);
    }

    /// <summary>
    /// Only ids that belong to sub recipes marked IsFixedInc in the main formula are unlocked. For
    /// example, recipeIds [4, 9] with fixed sub recipes {9} unlocks Recipe 9 only. Ids not included
    /// in the main formula are ignored.
    /// </summary>
    public Task RemoveFixedSubRecipeLocks(IEnumerable<int> recipeIds)
    {
        var formula = (Formula)_hasMainFormula.Entity;
        var fixedSubRecipeId = formula.IncludedSubRecipes.Where(x => x.IsFixedInc).Select(x => x.Id).ToHashSet();

        var entityIdsToRemoveLock = recipeIds.Where(x => fixedSubRecipeId.Contains(x))
            .Select(x => NorrorelTypedId.Create(BestmixDomainType.Recipe, x)).ToList();

        return _entityLockHelper.RemoveLocks(entityIdsToRemoveLock);
    }

    public async Task UnlockOnFormulaEditViewClosed(Formula formula)
    {
        // The null-forgiving access assumes an open call already set the field; closing any
        // formula other than the group's creator leaves the group untouched.
        if (formula.GetTypedId().Equals(_formulaLockGroupWasCreatedFor!.GetTypedId()))
        {
            await _entityLockHelper.UnlockEntityGroup();
            _formulaLockGroupWasCreatedFor = null;
        }
    }

    /// <summary>
    /// Returns the typed database ids of the formula and each included sub recipe with no dimension
    /// (Id null or 0), followed by the distinct dimension ids. The dimension ids are those of the
    /// sub recipes pending save plus the formula's own dimension. For example, a formula with fixed
    /// sub recipe A, unfixed sub recipe B and dimension 8 yields [B, formula, A, Dimension 8].
    /// </summary>
    private List<NorrorelTypedId> GetTypedIdsToLockDimension(Formula formula)
    {
        // all sub recipes which are fixed in the main recipe
        var fixedSubRecipeIds = formula.IncludedSubRecipes.Where(x => x.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name && (x.FormulaDimension?.Id??0)==0).Select(x => x.GetTypedDatabaseId()).ToList();

        // all sub recipes which are not fixed, the recipe itself and the sub recipes which are fixed
        var formulaAndProductIds = formula.IncludedSubRecipes.Where(x => x.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name).Append<Formula>(formula)
            .Where(x => (x.FormulaDimension?.Id??0)==0).Select(x => x.GetTypedDatabaseId()).Concat(fixedSubRecipeIds).Distinct().ToList();


        // all sub recipe dimensions which are to be saved
        var dimensionIds = formula.GetSubRecipeDimensionIdsToLock(formula.SubFormulaChanges.SubRecipesToSave, false);
        // A null and a zero dimension id both mean the formula has no dimension of its own.
        if (formula.FormulaDimension?.Id != null && formula.FormulaDimension.Id!=0)
            dimensionIds.Add(formula.FormulaDimension.GetTypedId());

        // Distinct drops a dimension that appears both among the sub recipes to save and as the
        // formula's own.
        dimensionIds = dimensionIds.Distinct().ToList();

        // return recipeIds + recipe dimensions
        return formulaAndProductIds.Concat(dimensionIds).ToList();
    }
}
