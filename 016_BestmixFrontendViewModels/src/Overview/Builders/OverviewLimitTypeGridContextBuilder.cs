/*
 * Registers the standard fields for limit types on Context: code, description, extended
 * description and folder, then modified by and on and created by and on. There are no
 * settings-dependent fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewLimitTypeGridContextBuilder : OverviewGridContextBuilderBase<OverviewLimitType>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
