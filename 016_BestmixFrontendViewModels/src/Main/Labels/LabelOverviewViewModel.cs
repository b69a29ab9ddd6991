/*
 * Lists labels in the shared overview, with creating new labels and copying existing ones both
 * turned off.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main.Labels;

[UseViewFrom(typeof(LabelOverviewViewModel))]
public class LabelOverviewViewModel : BestmixOverviewViewModel<ListLabel>
{
    public override bool CanCreateNew => false;
    public override bool CanCopy => false;
}
