/*
 * Blob value collection of snapshot parameter rows, adding no members.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotParameterRowCollection : BlobValueCollection<SnapshotParameterRow>
   {
   }
}
