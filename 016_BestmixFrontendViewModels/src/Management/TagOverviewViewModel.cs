/*
 * Overview list of ListTag rows that reuses the generic OverviewViewModel<ListTag> view and turns
 * off copying into an existing entry.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
  [UseViewFrom(typeof(OverviewViewModel<ListTag>))]
  public class TagOverviewViewModel : BestmixOverviewViewModel<ListTag>
  {
    public override bool AllowCopyToExisting => false;
  }
}
