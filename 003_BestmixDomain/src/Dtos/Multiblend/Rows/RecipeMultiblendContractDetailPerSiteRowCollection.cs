/*
 * Bindable collection of per-site contract detail rows with no added behaviour.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendContractDetailPerSiteRowCollection : NorrorelObservableCollection<
        RecipeMultiblendContractDetailPerSiteRow>
    {
    }
}
