/*
 * Exposes the product masters of an implementing view.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasProductMasters
{
    List<ListProductMaster> ProductMasters { get; }
}
