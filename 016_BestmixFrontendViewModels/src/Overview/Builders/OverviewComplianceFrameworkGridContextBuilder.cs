/*
 * Defines the compliance framework overview grid's fields on Context using only the framework's
 * default helpers: code, description, extended description and folder.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewComplianceFrameworkGridContextBuilder : OverviewGridContextBuilderBase<OverviewComplianceFramework>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewComplianceFramework>();
        Context.AddDefaultDescriptionField<OverviewComplianceFramework>();
        Context.AddDefaultExtendedDescriptionField<OverviewComplianceFramework>();
        Context.AddDefaultFolderField<OverviewComplianceFramework>();

        // Modification and creation audit fields are appended last, each typed to
        // OverviewComplianceFramework like the fields above, with nothing type-specific between
        // the two groups.
        Context.AddDefaultModifiedByField<OverviewComplianceFramework>();
        Context.AddDefaultModifiedOnField<OverviewComplianceFramework>();
        Context.AddDefaultCreatedByField<OverviewComplianceFramework>();
        Context.AddDefaultCreatedOnField<OverviewComplianceFramework>();
    }
}
