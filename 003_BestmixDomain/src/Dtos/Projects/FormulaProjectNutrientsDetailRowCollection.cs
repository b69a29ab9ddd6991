/*
 * Observable collection of nutrient detail rows; it adds no members of its own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectNutrientsDetailRowCollection
        : NorrorelObservableCollection<FormulaProjectNutrientsDetailRow>
    {
    }
}
