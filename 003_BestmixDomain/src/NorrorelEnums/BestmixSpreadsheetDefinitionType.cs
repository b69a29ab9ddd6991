/*
 * Enumerates the kinds of spreadsheet definition as domain sub-types, each with a default caption,
 * a display position from 1 to 17 and the shared SpreadsheetDefinition image name.
 * GetAllByPermissions narrows the full list to the kinds that the given permission set's features
 * allow. It then sorts what remains by translated caption, so its order follows the active
 * translation rather than the DisplaySequence values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Security;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixSpreadsheetDefinitionType : NorrorelDomainSubType
    {
        [DefaultTranslation("Ingredient analysis values")]
        [DisplaySequence(1)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType IngredientAnalysisValues;

        [DefaultTranslation("Recipe material consumption")]
        [DisplaySequence(2)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType RecipeMaterialConsumption;

        [DefaultTranslation("Production order project item report")]
        [DisplaySequence(3)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType ProductionOrderProjectItemReport;

        [DefaultTranslation("Product compare")]
        [DisplaySequence(4)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType ProductCompare;

        [DefaultTranslation("Recipe compare")]
        [DisplaySequence(5)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType RecipeCompare;

        [DefaultTranslation("Multiblend project material consumption")]
        [DisplaySequence(6)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType MultiblendProjectMaterialConsumption;

        [DefaultTranslation("Ration compare")]
        [DisplaySequence(7)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType RationCompare;

        [DefaultTranslation("Recipe prices")]
        [DisplaySequence(8)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType RecipePrices;

        [DefaultTranslation("Product prices")]
        [DisplaySequence(9)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType ProductPrices;

        [DefaultTranslation("Recipe price calculation")]
        [DisplaySequence(10)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType SpreadsheetRecipePriceCalculation;

        [DefaultTranslation("Lot analysis")]
        [DisplaySequence(11)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType SpreadsheetLotAnalysis;

        [DefaultTranslation("Ingredient prices")]
        [DisplaySequence(12)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType IngredientPrices;

        [DefaultTranslation("Used in recipe")]
        [DisplaySequence(13)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType UsedInRecipe;
        
        [DefaultTranslation("Forecast list compare")]
        [DisplaySequence(14)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType ForecastListCompare;

        [DefaultTranslation("Ingredient declaration")]
        [DisplaySequence(15)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType IngredientDeclaration;
        
        [DefaultTranslation("Ingredient allergens and claims")]
        [DisplaySequence(16)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType IngredientAllergensAndClaims;
        
        [DefaultTranslation("Recipe nutrient deviation")]
        [DisplaySequence(17)]
        [ImageName("SpreadsheetDefinition")]
        public static BestmixSpreadsheetDefinitionType RecipeNutrientDeviation;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixSpreadsheetDefinitionType> GetAllByPermissions(PermissionSet permissionSet)
        {
            // Starts from every member. Each removal below depends on one missing feature group,
            // and List.Remove returns false instead of throwing when the item is already absent,
            // so the checks are independent and their order does not matter.
            List<BestmixSpreadsheetDefinitionType> all = GetAll<BestmixSpreadsheetDefinitionType>();

            // Example: a set that lacks only Procision loses SpreadsheetLotAnalysis and
            // ProductionOrderProjectItemReport and keeps the other fifteen kinds.
            if (!permissionSet.HasFeature(BestmixFeature.Procision))
            {
                all.Remove(SpreadsheetLotAnalysis);
                all.Remove(ProductionOrderProjectItemReport);
            }

            if (!permissionSet.HasFeature(BestmixFeature.UseProducts))
            {
                all.Remove(ProductCompare);
                all.Remove(ProductPrices);
            }

            // Removed only when none of the three multiblend tiers is present; the
            // non-short-circuit & still evaluates all three HasFeature calls. Example: a set
            // holding only MultiblendBronze keeps MultiblendProjectMaterialConsumption, while a
            // set with no tier drops it.
            if (!permissionSet.HasFeature(BestmixFeature.MultiblendGold) & !permissionSet.HasFeature(BestmixFeature.MultiblendSilver) & !permissionSet.HasFeature(BestmixFeature.MultiblendBronze))
            {
                all.Remove(MultiblendProjectMaterialConsumption);
            }

            // Kinds named in no check, such as IngredientAnalysisValues or RecipeCompare, are
            // returned for every permission set.
            if (!permissionSet.HasFeature(BestmixFeature.Feed))
            {
                all.Remove(RationCompare);
            }

            // Sorting by TokenTranslatedValue makes the order depend on the active translation.
            // Example: if the translated values equal the default captions, Ingredient allergens
            // and claims comes before Ingredient analysis values, even though their
            // DisplaySequence values are 16 and 1.
            return all.OrderBy(x => x.TranslateToken.TokenTranslatedValue).ToList();
        }
    }
}
