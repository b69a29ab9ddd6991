/*
 * Exposes a settable list of production line list objects.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Procision;

public interface IHasProductionLines
{
    List<ListProductionLine> ProductionLines { get; set; }
}
