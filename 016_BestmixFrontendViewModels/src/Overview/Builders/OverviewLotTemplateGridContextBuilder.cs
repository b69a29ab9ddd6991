/*
 * Sets up the overview grid for lot templates using only shared default fields: code, description,
 * extended description, folder and type, followed by the modified and created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewLotTemplateGridContextBuilder : OverviewGridContextBuilderBase<OverviewLotTemplate>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
