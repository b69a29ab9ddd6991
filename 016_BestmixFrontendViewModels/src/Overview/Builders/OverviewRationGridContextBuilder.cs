/*
 * Registers the ration overview grid's fields on the inherited Context. Application settings are
 * built from the client context only when ViewModelBase.ApplicationServices is set. The status
 * field depends on the UseStatuses setting, and the trailing version field depends on the
 * UseRecipeVersions setting. Without application services, neither of these fields is added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewRationGridContextBuilder : OverviewGridContextBuilderBase<OverviewRation>
    {
        public override void AddFields()
        {
            // Stays null when no application services exist; the status condition tests for that
            // null explicitly.
            ApplicationSettings settings = null;
            if(ViewModelBase.ApplicationServices != null)
            {
                settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            }
            
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();
            // Takes the place of the default type helper used elsewhere: it uses the type token
            // with the DomainSubTypeShort member name.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, "DomainSubTypeShort");
            Context.AddDefaultAnimalTypeField();

            if (settings != null && settings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }
            
            Context.AddDefaultLivestockStageField();

            Context.AddFieldLabel(BestmixToken.Field_Template, "RationTemplateDescriptionOrNoDescription");
            Context.AddDefaultReportCustomerField();

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();

            // Guards with the same ApplicationServices check as the top, because settings was
            // created whenever that check held there.
            if (ViewModelBase.ApplicationServices != null && settings.UseRecipeVersions)
            {
                Context.AddDefaultVersionField();
            }
        }
    }
}
