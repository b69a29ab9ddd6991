/*
 * Registers the layout component overview fields on Context. A type field sits between the folder
 * and audit fields, and no settings are consulted.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewLayoutComponentGridContextBuilder : OverviewGridContextBuilderBase<OverviewLayoutComponent>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            // The field is bound to DomainSubType, but WithName gives it a separate field name.
            // The library builder uses the same name.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, nameof(OverviewLayoutComponent.DomainSubType)).WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
