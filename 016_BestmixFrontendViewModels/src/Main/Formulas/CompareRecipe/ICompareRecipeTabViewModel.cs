/*
 * Declares a recipe comparison tab generic over its row collection and row type. Rows must be
 * overwritable objects, and the collection must be an observable collection of them. The tab holds
 * a settable configuration and rows, and offers async refresh and overview initialization.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    public interface ICompareRecipeTabViewModel<TCompareRecipeRowCollection, TRow>
        where TCompareRecipeRowCollection : NorrorelObservableCollection<TRow>
        where TRow : OverwritableObject
    {
        Task RefreshInstantlyOrDelayed(Configuration configuration);

        Configuration Configuration { get; set; }

        TCompareRecipeRowCollection Rows { get; set; }

        Task InitializeForOverview();
    }
}
