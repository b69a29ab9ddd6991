/*
 * Exposes the ingredient pricelists of an implementing view.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasPricelists
{
    List<ListIngredientPricelist> Pricelists { get; }
}
