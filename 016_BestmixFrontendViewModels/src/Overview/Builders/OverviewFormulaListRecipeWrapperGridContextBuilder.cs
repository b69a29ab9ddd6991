/*
 * Declares the grid fields for recipe entries of the formula list overview by registering them on
 * Context in AddFields. A settings object, built once from the client context, gates the status,
 * article and version fields. The article gate also decides how many decimals the forecast field
 * shows. The forecast field is added after that branch, so it picks up the final decimals value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewFormulaListRecipeWrapperGridContextBuilder : OverviewGridContextBuilderBase<OverviewFormulaListRecipeWrapper>
    {
        public override void AddFields()
        {
            // default decimals
            var decimals = 2;

            var applicationSettings = ViewModelBase.ApplicationServices != null ? new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext) : default;

            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();

            // Gated by UseRecipeStatuses, not by the UseStatuses flag that the other builders here
            // check.
            if (applicationSettings != null && applicationSettings.UseRecipeStatuses)
            {
                Context.AddDefaultStatusField();
            }

            Context.AddDefaultAnimalTypeField();
            Context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, nameof(OverviewFormulaListRecipeWrapper.Sequence)).WithAlignment(NorrorelGridFieldAlignment.Right);

            if (applicationSettings != null && applicationSettings.UseArticles)
            {
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, nameof(OverviewFormulaListRecipeWrapper.ArticleCode)).WithIsVisible(false);
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, nameof(OverviewFormulaListRecipeWrapper.ArticleDescription)).WithIsVisible(false);

                // get value from user settings, defaults to 2, if not property set
                var userDecimals = ViewModelBase.ApplicationServices.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
                // ApplicationServices can be dereferenced without a check here because
                // applicationSettings is only non-null when ApplicationServices exists. A missing
                // key gives null, so ?? falls back to 2. A stored value of 3 yields 3 decimals.
                decimals = userDecimals?.FromJson<int>() ?? 2;
                
            }

            // Must stay after the article branch, because decimals is read when this field is
            // built. Without articles enabled it always gets 2.
            Context.AddFieldNumeric(BestmixToken.Field_Forecast, field => field.ForecastValue, false, decimals).WithAlignment(NorrorelGridFieldAlignment.Right);

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();

            // This Availability field is bound to the wrapper's Status property, separately from
            // the optional status field added above.
            Context.AddFieldLabel(BestmixToken.Field_Availability, nameof(OverviewFormulaListRecipeWrapper.Status));

            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();

            if (applicationSettings != null && applicationSettings.UseRecipeVersions)
            {
                // The version field, a Default checkbox bound to ActiveVersion and a hidden
                // version-information field are all added only when recipe versions are enabled.
                Context.AddDefaultVersionField();
                Context.AddDefaultOverviewCheckBox(BestmixToken.UiLabel_Default, nameof(OverviewFormulaListRecipeWrapper.ActiveVersion));
                Context.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, nameof(OverviewFormulaListRecipeWrapper.VersionInformation)).WithIsVisible(false);
            }
        }
    }
}
