/*
 * Lists cross-reference tables on a screen that reuses the generic overview view. The sub types it
 * offers come from a helper that is told whether dimensions are in use, which holds only when the
 * application setting is on and the user has the dimension feature.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(OverviewViewModel<ListCrossReferenceTable>))]
public class CrossReferenceTableOverviewViewModel : BestmixOverviewViewModel<ListCrossReferenceTable>
{
    private readonly ApplicationSettings _appSettings = new(ApplicationServices.ClientContext);

    /// <summary>
    /// This is computed again on every read. It passes true only when both conditions hold.
    /// </summary>
    protected override List<NorrorelDomainSubType> PossibleDomainSubTypes =>
        BestmixCrossReferenceTableType.GetPossibleCrossReferenceTables(_appSettings.UseDimensions && Permissions.HasFeature(BestmixFeature.Dimension)).ToList();
}
