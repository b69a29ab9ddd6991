/*
 * Declares a single async method that invalidates a claim control, taking an invalidateEntity flag
 * and a RecipeBase entity.
 */
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl
{
    public interface IFormulaClaimControlViewModel
    {
        Task InvalidateClaimControl(bool invalidateEntity, RecipeBase entity);
    }
}
