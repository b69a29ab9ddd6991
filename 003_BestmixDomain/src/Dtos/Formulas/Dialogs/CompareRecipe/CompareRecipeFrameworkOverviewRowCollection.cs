using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Collection of items in <see cref="CompareRecipeFrameworkOverviewRow" />
    /// </summary>
    public class CompareRecipeFrameworkOverviewRowCollection : NorrorelObservableCollection<CompareRecipeFrameworkOverviewRow>
    {
    }
}
