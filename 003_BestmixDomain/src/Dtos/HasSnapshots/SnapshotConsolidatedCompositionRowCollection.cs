/*
 * Observable collection of consolidated composition snapshot rows, adding no members.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotConsolidatedCompositionRowCollection : NorrorelObservableCollection<SnapshotConsolidatedCompositionRow>
   {
   }
}
