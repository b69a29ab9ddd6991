/*
 * Registers the production rule overview grid's fields on the inherited Context, using only the
 * shared default helpers. Unlike its sibling builders, it adds the type field before the folder
 * field, and then it adds the modified and created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductionRuleGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewProductionRule>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultTypeField();
            Context.AddDefaultFolderField();

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
