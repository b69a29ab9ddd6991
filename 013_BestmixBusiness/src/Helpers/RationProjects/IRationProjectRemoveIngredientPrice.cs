/*
 * Declares an internal asynchronous operation that removes a price from a formula project
 * material, given a filter site id.
 */
using Bestmix.Domain.Blobs;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.RationProjects;

internal interface IRationProjectRemoveIngredientPrice
{
    Task RemoveIngredientPrice(
        int filterSiteId,
        FormulaProjectMaterial formulaProjectMaterial,
        FormulaProjectMaterialPrice removedPrice);
}
