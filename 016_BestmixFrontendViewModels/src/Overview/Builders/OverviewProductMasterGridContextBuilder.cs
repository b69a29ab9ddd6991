/*
 * Registers the product master overview grid's fields by calling field helpers on the inherited
 * Context, in a fixed sequence, when AddFields runs. Application settings are read from the client
 * context only when ViewModelBase.ApplicationServices is set. The status field and the two hidden
 * article fields depend on those settings, so without application services neither is added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductMasterGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewProductMaster>
    {
        public override void AddFields()
        {
            // Stays null when no application services exist, and the later conditions rely on that
            // to skip the fields that need settings.
            ApplicationSettings settings = null;
            if (ViewModelBase.ApplicationServices != null)
            {
                settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            }
            
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();
            Context.AddDefaultAnimalTypeField();

            if (settings != null && settings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }
            
            Context.AddDefaultRecipeField();

            // The template column is labelled with the template token and is given the member name
            // ProductMasterTemplateDescriptionOrNoDescription.
            Context.AddFieldLabel(BestmixToken.Field_Template, "ProductMasterTemplateDescriptionOrNoDescription");
            
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();

            // This repeats the ApplicationServices check from the top instead of testing settings
            // for null; settings was created whenever that check held there.
            if (ViewModelBase.ApplicationServices != null && settings.UseArticles)
            {
                // Both article columns are registered hidden, so they exist in the grid context
                // but are not shown by default.
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, "ArticleCode")
                    .WithIsVisible(false);

                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, "ArticleDescription")
                    .WithIsVisible(false);
            }
        }
    }
}
