/*
 * Registers the tag overview grid's fields on the inherited Context in this sequence: code and
 * folder, followed by the modified and created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewTagGridContextBuilder : OverviewGridContextBuilderBase<OverviewTag>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultFolderField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
