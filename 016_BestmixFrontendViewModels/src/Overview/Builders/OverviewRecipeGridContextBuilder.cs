/*
 * Declares the columns of the recipe overview grid on the inherited Context. It mixes shared
 * default columns with recipe labels, composition-state image columns, and numeric and date
 * columns. Application settings read at the start decide whether the status, article and version
 * columns are added. A user setting sets the decimals of the forecast column. Without application
 * services, those optional columns are left out and the forecast keeps two decimals.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using Norrorel.Framework.Frontend.Classes;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipeGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipe>
   {
      /// <summary>
      /// Settings are read first because settingsHelper and consumptionDecimals both feed columns
      /// added further down.
      /// </summary>
      public override void AddFields()
      {
         // Fallback for the forecast column, kept when there are no services or the user has
         // stored no value.
         int consumptionDecimals = 2;

         ApplicationSettings settingsHelper = null;
         if (ViewModelBase.ApplicationServices != null)
         {
            settingsHelper = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            // A missing key yields null through the ?. chain, so the ?? below keeps 2. A stored
            // value that parses to 3 gives the forecast column three decimals.
            int? consumptionDecimalsUser = ViewModelBase.ApplicationServices.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>();
            consumptionDecimals = consumptionDecimalsUser ?? consumptionDecimals;
         }

         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddDefaultSiteField();
         Context.AddDefaultCustomerField();

         // The null check covers the case without application services, where the status column is
         // left out.
         if (settingsHelper != null && settingsHelper.UseRecipeStatuses)
         {
            Context.AddDefaultStatusField();
         }

         // Bound by a property name string, so the compiler does not catch a rename of that
         // property on OverviewRecipe.
         Context.AddFieldLabel(NorrorelToken.Field_Type, "DomainSubTypeShort");
         Context.AddDefaultAnimalTypeField();
         Context.AddFieldLabel(BestmixToken.Field_Template, "RecipeTemplateDescriptionOrNoDescription");
         Context.AddDefaultReportCustomerField();
         // Both image columns pass the state name to MapCompositionStateImage. Their filter popups
         // offer only the listed names: Free and Manual here, plus Fixed on the subrecipe column.
         Context.AddFieldImage(BestmixToken.Field_CompositionState, x => x.CompositionStateName, MapCompositionStateImage, null, x => x.CompositionStateToken)
            .WithFilterDisplayOption(Norrorel.Framework.Enums.NorrorelFilterDisplayOption.WithPopup)
			   .WithFilterOptionsType(typeof(BestmixFormulaCompositionState))
			   .WithFilterOptions(new List<string>{"Free", "Manual"});
         Context.AddFieldImage(BestmixToken.Field_AsSubrecipe, x => x.CompositionStateIncName, MapCompositionStateImage, null, x => x.CompositionStateIncToken)
            .WithFilterDisplayOption(Norrorel.Framework.Enums.NorrorelFilterDisplayOption.WithPopup)
			   .WithFilterOptionsType(typeof(BestmixFormulaCompositionState))
			   .WithFilterOptions(new List<string>{"Free", "Manual", "Fixed"});
         Context.AddFieldNumeric(BestmixToken.Field_Evaporation, x => x.EvaporationValue).WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);
         Context.AddFieldNumeric(BestmixToken.Field_InclusionRate, x => x.InclusionRateForOverview).WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);
         Context.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.ForecastValue, numberOfDecimals: consumptionDecimals).WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);
         Context.AddFieldDate(BestmixToken.Field_ValidFrom, "ValidFromLocal").WithIsVisible(false);
         Context.AddFieldDate(BestmixToken.Field_ValidTill, "ValidTillLocal").WithIsVisible(false);

         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();

        if (ViewModelBase.ApplicationServices != null)
         {
            // settingsHelper was assigned under this same ApplicationServices check above, which
            // is why the null-forgiving operator is used.
            if (settingsHelper!.UseArticles)
            {
               Context.AddFieldLabel(NorrorelToken.Field_ArticleCode, "ArticleCode").WithIsVisible(false);
               Context.AddFieldLabel(NorrorelToken.Field_ArticleDescription, "ArticleDescription").WithIsVisible(false);
            }

            if (settingsHelper.UseRecipeVersions)
            {
               Context.AddDefaultVersionField();
               Context.AddDefaultOverviewCheckBox(BestmixToken.UiLabel_Default, "ActiveVersion", true); 
               Context.AddFieldLabel(NorrorelToken.Field_VersionInformation, "VersionInformation").WithName("Version information").WithIsVisible(false);
            }
         }
      }
      
      /// <summary>
      /// A non-string argument becomes null through as and falls to the default arm. Free has no
      /// arm of its own, so it shows the plain recipe image, while Fixed shows the fixed-recipe
      /// image.
      /// </summary>
      static NorrorelImage MapCompositionStateImage(object compositionStateName)
      {
         return compositionStateName as string switch
         {
            "Fixed" => BestmixImage.FixedRecipe,
            "Manual" => BestmixImage.RecipeManual,
            "Product" => BestmixImage.Product,
            _ => BestmixImage.Recipe,
         };
      }
   }
}
