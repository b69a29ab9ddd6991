/*
 * Defines the overview grid columns for formula-list ingredient wrappers, with some columns
 * depending on application settings. Code, description, extended description, folder and customer
 * are always added. A status column and two hidden article columns are added only when settings
 * exist and enable them. Sequence, the audit fields and availability follow.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewFormulaListIngredientWrapperGridContextBuilder : OverviewGridContextBuilderBase<OverviewFormulaListIngredientWrapper>
{
    public override void AddFields()
    {
        // ApplicationServices may be null. In that case the settings stay null, and both optional
        // blocks below are skipped.
        var bestmixApplicationSettings = ViewModelBase.ApplicationServices == null ? null : new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultCustomerField();

        if (bestmixApplicationSettings != null && bestmixApplicationSettings.UseStatuses)
        {
            Context.AddDefaultStatusField();
        }

        Context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, "Sequence").WithAlignment(NorrorelGridFieldAlignment.Right);

        if (bestmixApplicationSettings != null && bestmixApplicationSettings.UseArticles)
        {
            // Both article columns are registered as hidden, and only when articles are enabled.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, "ArticleCode").WithIsVisible(false);
            Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, "ArticleDescription").WithIsVisible(false);
        }

        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
       
        // Availability is placed between the modified and the created audit fields.
        Context.AddFieldLabel(BestmixToken.Field_Availability, "Availability");
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
