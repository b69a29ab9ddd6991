/*
 * Registers the sync configuration overview grid's fields on the inherited Context in this
 * sequence: code, description, folder and type, followed by modified-by, modified-on, created-by
 * and created-on, with no extended description.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewSyncConfigurationGridContextBuilder : OverviewGridContextBuilderBase<OverviewSyncConfiguration>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
