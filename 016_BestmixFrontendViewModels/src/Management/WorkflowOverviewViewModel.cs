/*
 * Shows workflows in the generic overview view, offers every BestmixWorkflowType as a creatable
 * subtype, and routes creation through the base overview with RecipeWorkflow standing in when no
 * subtype is given.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Translations;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(OverviewViewModel<ListWorkflow>))]
public class WorkflowOverviewViewModel : BestmixOverviewViewModel<ListWorkflow>
{
    protected override List<NorrorelDomainSubType> PossibleDomainSubTypes =>
        NorrorelEnum.GetAll<BestmixWorkflowType>().Cast<NorrorelDomainSubType>().ToList();

    public override Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype) =>
        base.CreateNew(EnsureDomainSubType(subtype));

    /// <summary>
    /// A null subtype becomes RecipeWorkflow; any non-null subtype passes through unchanged, so the
    /// base CreateNew never receives null.
    /// </summary>
    private static NorrorelDomainSubType EnsureDomainSubType(NorrorelDomainSubType subtype) =>
        subtype ?? BestmixWorkflowType.RecipeWorkflow;
}
