/*
 * Declares the grid fields for the ingredient overview by registering them on Context in
 * AddFields. The shared code, description, folder and customer fields lead. They are followed by
 * an optional status field, then report customer, coefficient set, template and validity dates,
 * and finally the audit fields. The article pair comes last and only when the settings enable
 * articles. The settings are built once from the client context and stay default when services are
 * absent, so both optional blocks are skipped.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewIngredientGridContextBuilder : OverviewGridContextBuilderBase<OverviewIngredient>
    {
        public override void AddFields()
        {
            var applicationSettings = ViewModelBase.ApplicationServices != null ? new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext) : default;

            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultCustomerField();

            if (applicationSettings != null && applicationSettings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }

            Context.AddDefaultReportCustomerField();
            // The coefficient set and the two validity dates start hidden, while the template
            // field stays visible.
            Context.AddFieldLabel(BestmixToken.Field_CoefficientSet, nameof(OverviewIngredient.CoefficientSetDescriptionOrNoDescription)).WithIsVisible(false);
            Context.AddFieldLabel(BestmixToken.Field_Template, nameof(OverviewIngredient.IngredientTemplateDescriptionOrNoDescription));
            Context.AddFieldDate(BestmixToken.Field_ValidFrom, nameof(OverviewIngredient.ValidFromLocal)).WithIsVisible(false);
            Context.AddFieldDate(BestmixToken.Field_ValidTill, nameof(OverviewIngredient.ValidTillLocal)).WithIsVisible(false);

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();

            
#pragma warning disable CS0612, CS0618

            // Unlike the formula list builders, this builder adds the article fields after the
            // audit fields, and both start hidden.
            if (applicationSettings != null && applicationSettings.UseArticles)
            {
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, nameof(OverviewIngredient.ArticleCode)).WithIsVisible(false);
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, nameof(OverviewIngredient.ArticleDescription)).WithIsVisible(false);
            }

#pragma warning restore CS0612, CS0618
        }
    }
}
