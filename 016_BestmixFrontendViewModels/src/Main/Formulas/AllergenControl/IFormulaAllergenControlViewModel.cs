/*
 * Declares a single async method that invalidates an allergen control, taking an invalidateEntity
 * flag and a RecipeBase entity.
 */
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl
{
    public interface IFormulaAllergenControlViewModel
    {
        Task InvalidateAllergenControl(bool invalidateEntity, RecipeBase entity);
    }
}
