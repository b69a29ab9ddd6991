/*
 * Declares which fields the analysis method overview grid gets by overriding AddFields from the
 * generic base that exposes Context. Identity fields come first: code, both descriptions and
 * folder.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewAnalysisMethodGridContextBuilder : OverviewGridContextBuilderBase<OverviewAnalysisMethod>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewAnalysisMethod>();
        Context.AddDefaultDescriptionField<OverviewAnalysisMethod>();
        Context.AddDefaultExtendedDescriptionField<OverviewAnalysisMethod>();
        Context.AddDefaultFolderField<OverviewAnalysisMethod>();

        // The four audit fields close the list, typed to OverviewAnalysisMethod like the calls
        // above.
        Context.AddDefaultModifiedByField<OverviewAnalysisMethod>();
        Context.AddDefaultModifiedOnField<OverviewAnalysisMethod>();
        Context.AddDefaultCreatedByField<OverviewAnalysisMethod>();
        Context.AddDefaultCreatedOnField<OverviewAnalysisMethod>();
    }
}
