/*
 * Maps a task definition item type to its matching configuration composed type, with one overload
 * each for import, export and report task types. Each overload compares the argument's Name string
 * against a fixed list of identifiers, returns the configuration value for the first match and
 * returns null when nothing matches. The overloads share no state and can be called in any order.
 * The C# compiler picks the overload from the argument's static type, so a caller holding only a
 * NorrorelEnum must cast it to the specific task type first.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class TaskDefinitionHelper
    {
        /// <summary>
        /// Checks the Name of the import task type against 14 identifiers and returns the matching
        /// Import value of BestmixConfigurationComposedType, or null if the name is not among them.
        /// Reading Name on a null argument throws a NullReferenceException before any comparison is
        /// made.
        /// </summary>
        public static NorrorelEnum GetConfigurationComposedTypeByTaskDefinitionItemType(TaskDefinitionImportType taskDefinitionImportType)
        {
            // nameof is resolved at compile time to the member identifier, so this test is really
            // Name == "CoefficientSets". A match therefore depends on each instance's Name being
            // the same text as the identifier of its static member. The == operator on strings is
            // ordinal and case-sensitive, so "coefficientSets" would fall through to null.
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.CoefficientSets))
                return BestmixConfigurationComposedType.ImportCoefficientSets;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Equations))
                return BestmixConfigurationComposedType.ImportEquations;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.ForecastLists))
                return BestmixConfigurationComposedType.ImportForecastLists;
            // Only the source side has to match by identifier; the target need not share the name.
            // The identifier IngredientPriceLists maps to ImportIngredientPrices.
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.IngredientPriceLists))
                return BestmixConfigurationComposedType.ImportIngredientPrices;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Ingredients))
                return BestmixConfigurationComposedType.ImportIngredients;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Lots))
                return BestmixConfigurationComposedType.ImportLots;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.ProductionOrders))
                return BestmixConfigurationComposedType.ImportProductionOrders;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Products))
                return BestmixConfigurationComposedType.ImportProducts;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.RationTemplates))
                return BestmixConfigurationComposedType.ImportRationTemplates;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Recipes))
                return BestmixConfigurationComposedType.ImportRecipes;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.ReportDefinitions))
                return BestmixConfigurationComposedType.ImportReportDefinitions;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.Samples))
                return BestmixConfigurationComposedType.ImportSamples;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.StockLists))
                return BestmixConfigurationComposedType.ImportStockLists;
            if (taskDefinitionImportType.Name == nameof(TaskDefinitionImportType.CompendiumRules))
                return BestmixConfigurationComposedType.ImportCompendiumRules;
            // Covers any Name not listed above, so callers must handle a null result, for example
            // an import type added later without a branch here.
            return null;
        }

        /// <summary>
        /// Export counterpart of the import overload. It checks 13 identifiers against the Name of
        /// the export task type and returns the matching Export value of
        /// BestmixConfigurationComposedType. A null argument throws when Name is read, and any
        /// other name yields null.
        /// </summary>
        public static NorrorelEnum GetConfigurationComposedTypeByTaskDefinitionItemType(TaskDefinitionExportType taskDefinitionExportType)
        {
            // The identifiers differ from one another, so the order of these checks changes only
            // how many comparisons run, not which value comes back.
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.CoefficientSets))
                return BestmixConfigurationComposedType.ExportCoefficientSets;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.CompendiumRules))
                return BestmixConfigurationComposedType.ExportCompendiumRules;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.Equations))
                return BestmixConfigurationComposedType.ExportEquations;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.Ingredients))
                return BestmixConfigurationComposedType.ExportIngredients;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.RationProjects))
                return BestmixConfigurationComposedType.ExportRationProjects;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.Rations))
                return BestmixConfigurationComposedType.ExportRations;
            // This is another case where the source identifier RecipePriceLists maps to a
            // differently named target, ExportRecipePrices, so a search by one name will not find
            // the other.
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.RecipePriceLists))
                return BestmixConfigurationComposedType.ExportRecipePrices;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.RecipeProjects))
                return BestmixConfigurationComposedType.ExportRecipeProjects;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.Recipes))
                return BestmixConfigurationComposedType.ExportRecipes;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.ReportDefinitions))
                return BestmixConfigurationComposedType.ExportReportDefinitions;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.IngredientPriceLists))
                return BestmixConfigurationComposedType.ExportIngredientPrices;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.RationTemplates))
                return BestmixConfigurationComposedType.ExportRationTemplates;
            if (taskDefinitionExportType.Name == nameof(TaskDefinitionExportType.ProductionOrders))
                return BestmixConfigurationComposedType.ExportProductionOrders;
            // Reached for any export Name without a branch above. The caller receives null, not an
            // exception.
            return null;
        }

        /// <summary>
        /// Report counterpart of the other two overloads. It checks 24 identifiers against the Name
        /// of the report task type, grouped into item reports first and then overview, list and
        /// flash reports. It returns the matching report value of BestmixConfigurationComposedType,
        /// and null for any other name.
        /// </summary>
        public static NorrorelEnum GetConfigurationComposedTypeByTaskDefinitionItemType(TaskDefinitionReportType taskDefinitionReportType)
        {
            // Item report names map to values of BestmixConfigurationComposedType. In most
            // branches the source and target identifiers are identical.
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportIngredients))
                return BestmixConfigurationComposedType.ItemReportIngredients;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportRecipes))
                return BestmixConfigurationComposedType.ItemReportRecipes;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportRations))
                return BestmixConfigurationComposedType.ItemReportRations;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportRecipeProjects))
                return BestmixConfigurationComposedType.ItemReportRecipeProjects;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportRationProjects))
                return BestmixConfigurationComposedType.ItemReportRationProjects;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportProducts))
                return BestmixConfigurationComposedType.ItemReportProducts;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportProductionOrders))
                return BestmixConfigurationComposedType.ItemReportProductionOrders;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ItemReportProductionOrderProjects))
                return BestmixConfigurationComposedType.ListReportProductionOrderProjects;
            //Listings
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.OverviewReportIngredients))
                return BestmixConfigurationComposedType.OverviewReportIngredients;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.OverviewReportRecipes))
                return BestmixConfigurationComposedType.OverviewReportRecipes;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.OverviewReportRations))
                return BestmixConfigurationComposedType.OverviewReportRations;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportRecipeMaterialConsumption))
                return BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportIngredientAnalysisValues))
                return BestmixConfigurationComposedType.ListReportIngredientAnalysisValues;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportProductCompare))
                return BestmixConfigurationComposedType.ListReportProductCompare;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportRecipeCompare))
                return BestmixConfigurationComposedType.ListReportRecipeCompare;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportRationCompare))
                return BestmixConfigurationComposedType.ListReportRationCompare;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportRecipePrices))
                return BestmixConfigurationComposedType.ListReportRecipePrices;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportProductPrices))
                return BestmixConfigurationComposedType.ListReportProductPrices;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportIngredientPrices))
                return BestmixConfigurationComposedType.ListReportIngredientPrices;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportForecastListCompare))
                return BestmixConfigurationComposedType.ListReportForecastListCompare;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportIngredientDeclaration))
                return BestmixConfigurationComposedType.ListReportIngredientDeclaration;
            // The target name does not follow the source identifier here:
            // ListReportIngredientAllergenValues maps to ListReportIngredientAllergensAndClaims.
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListReportIngredientAllergenValues))
                return BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims;
            // The source identifier ListRecipeNutrientDeviation lacks the "Report" part that its
            // target, ListReportRecipeNutrientDeviation, contains.
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.ListRecipeNutrientDeviation))
                return BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation;
            if (taskDefinitionReportType.Name == nameof(TaskDefinitionReportType.FlashReportRecipes))
                return BestmixConfigurationComposedType.FlashReportRecipes;
            // Any report Name not matched above ends here, so callers must check for null before
            // using the result.
            return null;
        }
    }
}
