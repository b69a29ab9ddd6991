/*
 * Registers the production order template overview grid's fields on the inherited Context when
 * AddFields runs. It uses only the shared default helpers: code, description, extended
 * description, folder and type, then the modified-by, modified-on, created-by and created-on audit
 * fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductionOrderTemplateGridContextBuilder : OverviewGridContextBuilderBase<OverviewProductionOrderTemplate>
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
}
