/*
 * A row with a settable Id and a get-only framework-typed formula id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IMultiblendRecipeRow
    {
        int Id { get; set; }

        NorrorelTypedId FormulaTypedId { get; }
    }
}
