/*
 * Typed blob collection of Exclusion values; the second constructor passes its starting items to
 * the base collection.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.SyncTenants
{
  public class ExclusionCollection : BlobValueCollection<Exclusion>
  {
    #region Constructors

    public ExclusionCollection()
    {
    }

    public ExclusionCollection(IEnumerable<Exclusion> exclusions) : base(exclusions)
    {
    }

    #endregion
  }
}
