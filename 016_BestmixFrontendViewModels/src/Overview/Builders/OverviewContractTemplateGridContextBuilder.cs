/*
 * Registers the contract template overview grid's fields on Context. It adds code, description,
 * extended description, folder and the default type field, then the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewContractTemplateGridContextBuilder : OverviewGridContextBuilderBase<OverviewContractTemplate>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewContractTemplate>();
        Context.AddDefaultDescriptionField<OverviewContractTemplate>();
        Context.AddDefaultExtendedDescriptionField<OverviewContractTemplate>();
        Context.AddDefaultFolderField<OverviewContractTemplate>();
        // The type column uses the framework's default helper with no hand-written binding string,
        // the same way the communication route builder adds its type field.
        Context.AddDefaultTypeField<OverviewContractTemplate>();

        Context.AddDefaultModifiedByField<OverviewContractTemplate>();
        Context.AddDefaultModifiedOnField<OverviewContractTemplate>();
        Context.AddDefaultCreatedByField<OverviewContractTemplate>();
        Context.AddDefaultCreatedOnField<OverviewContractTemplate>();
    }
}
