/*
 * Configures the configuration overview grid. It adds the standard identity fields, a translated
 * composed type column, a public check box, then the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewConfigurationGridContextBuilder : OverviewGridContextBuilderBase<OverviewConfiguration>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewConfiguration>();
        Context.AddDefaultDescriptionField<OverviewConfiguration>();
        Context.AddDefaultExtendedDescriptionField<OverviewConfiguration>();
        Context.AddDefaultFolderField<OverviewConfiguration>();

        // The type column is bound by string to ConfigurationComposedType and renamed with
        // WithName, so neither string is checked at compile time.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, "ConfigurationComposedType")
                    .WithName("ConfigurationComposedTypeTranslateTokenTokenTranslatedValue");
        // The check box uses nameof for IsPublic, which keeps this reference checked by the
        // compiler, unlike the strings above.
        Context.AddDefaultOverviewCheckBox<OverviewConfiguration>(NorrorelTranslateToken.Field_Public, nameof(OverviewConfiguration.IsPublic), true);

        Context.AddDefaultModifiedByField<OverviewConfiguration>();
        Context.AddDefaultModifiedOnField<OverviewConfiguration>();
        Context.AddDefaultCreatedByField<OverviewConfiguration>();
        Context.AddDefaultCreatedOnField<OverviewConfiguration>();
    }
}
