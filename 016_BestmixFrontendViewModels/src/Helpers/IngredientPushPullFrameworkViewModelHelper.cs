/*
 * Builds the settings form for a push/pull framework: a read-only-capable heading label followed
 * by six checkboxes, each bound to one overwrite flag in the framework's
 * IngredientPushPullSettings and indented by 25 under that label. Passing disableFields as true
 * makes the label and every checkbox read-only, so the same form can serve for editing and for
 * display.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class IngredientPushPullFrameworkViewModelHelper
{
    /// <summary>
    /// The context is created with null and returned unbound, so the caller must attach the
    /// PushPullFramework whose settings the checkbox expressions read and write.
    /// </summary>
    public static NorrorelFormContext<PushPullFramework> CreateSettingsFormContext(bool disableFields = false)
    {
        var formContext = new NorrorelFormContext<PushPullFramework>(null);

        formContext.AddFieldLabel(BestmixToken.Field_SelectValuesToOverwrite)
            .WithIsReadOnly(disableFields);
        // The six checkboxes cover analysis and prices at general, site and customer level, and
        // each lambda path must exist on IngredientPushPullSettings for binding to work.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_GeneralAnalysis, x => x.IngredientPushPullSettings.OverwriteGeneralAnalysis)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_SiteAnalysis, x => x.IngredientPushPullSettings.OverwriteSiteAnalysis)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_CustomerAnalysis, x => x.IngredientPushPullSettings.OverwriteCustomerAnalysis)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_GeneralPrices, x => x.IngredientPushPullSettings.OverwriteGeneralPrices)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_SitePrices, x => x.IngredientPushPullSettings.OverwriteSitePrices)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_CustomerPrices, x => x.IngredientPushPullSettings.OverwriteCustomerPrices)
            .WithIndentation(25)
            .WithIsReadOnly(disableFields);
        
        return formContext;
    }
}
