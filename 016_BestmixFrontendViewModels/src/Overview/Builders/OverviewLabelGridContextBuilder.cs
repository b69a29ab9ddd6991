/*
 * Registers the label overview fields on Context unconditionally, since no application settings
 * are consulted. Besides the shared and audit fields, it adds version, an Active checkbox bound to
 * IsActiveProductLabel, main language, label definition, product master and product version.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewLabelGridContextBuilder : OverviewGridContextBuilderBase<OverviewLabel>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();
            // Added without the UseRecipeVersions check that the recipe builder applies.
            Context.AddDefaultVersionField();
            Context.AddDefaultOverviewCheckBox(BestmixToken.UiLabel_Active, nameof(OverviewLabel.IsActiveProductLabel));
            Context.AddFieldLabel(BestmixToken.Field_MainLanguage, nameof(OverviewLabel.LanguageDescriptionOrNoDescription));
            // The title token comes from the LabelDefinition domain type rather than from a
            // BestmixToken field token.
            Context.AddFieldLabel(BestmixDomainType.LabelDefinition.TranslateToken, nameof(OverviewLabel.LabelDefinitionDescriptionOrNoDescription));
            Context.AddFieldLabel(BestmixToken.Field_ProductMaster, nameof(OverviewLabel.ProductMaster));
            // Product version goes through the integer numeric field helper.
            Context.AddFieldNumericInt(BestmixToken.Field_ProductVersion, nameof(OverviewLabel.ProductVersion));
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
