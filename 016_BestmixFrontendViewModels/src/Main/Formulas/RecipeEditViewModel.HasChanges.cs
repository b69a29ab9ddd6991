/*
 * Pushes pending child edits into the recipe, waits for the audit session, then runs the base
 * change check. When that check gives the recipe a nonzero dimension id where some dimension id
 * was 0 before, it adds editing locks. The base check's flag is returned unchanged.
 */
#region

using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Exceptions;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Norrorel.Framework.Enums;

#endregion

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel
{
    public new async Task<bool> HasChanges()
    {
        if (FormulaParameterViewModel != null)
            await FormulaParameterViewModel.ExecuteSetValueTaskIfNeeded();
        
        FormulaCompositionViewModel?.FormulaTotalCompositionControl?.Composition.CleanupDeclarationComposition(Entity);
        await _startAuditSessionTask;

        // Captured before the base check. A null dimension compares as false here, so only an id
        // of exactly 0 on the recipe or on any sub-recipe counts.
        bool oldVersionUsedAsSubrecipe = Entity.RecipeDimension?.Id == 0 || Entity.IncludedSubRecipes.Any(sub => sub.RecipeDimension?.Id == 0);
        bool hasUpdatedRecipeDimensionIds = await base.HasChangesGuard();

        // A null dimension becomes 0 here, so locking happens only once the recipe holds a nonzero
        // dimension id.
        if (oldVersionUsedAsSubrecipe && (Entity.RecipeDimension?.Id ?? 0) != 0)
        {
            // has saved as new version, need to lock all sub recipe dimension
            var idsToLock = new[] { Entity.GetTypedId() }.Concat(Entity.GetSubRecipeIdsToLock()).Where(x => x.Id > 0).ToList();
            var entitiesToLock = new EntityLockHelper().GetRecipeDimensionsToLock(Entity, idsToLock);

            await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.EditingRecipe, entitiesToLock, this);
            await Controller.FormulaEditLockStrategy.RemoveUnneededTemporaryLocks();
        }
        return hasUpdatedRecipeDimensionIds;
    }
}
