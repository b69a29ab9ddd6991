/*
 * Holds the object's related data as a settable IRelatedData.
 */
using Norrorel.Framework.Blobs;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasRelatedData
  {
    IRelatedData RelatedData { get; set; }
  }
}
