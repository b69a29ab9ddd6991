/*
 * Overview list of ListLimitType rows, built on BestmixOverviewViewModel and displayed through the
 * view of the generic OverviewViewModel.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
    [UseViewFrom(typeof(OverviewViewModel<ListLimitType>))]
    public class LimitTypeOverviewViewModel : BestmixOverviewViewModel<ListLimitType>
    {
    }
}
