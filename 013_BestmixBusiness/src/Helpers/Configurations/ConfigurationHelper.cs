/*
 * Prepares a Configuration for use. It derives type names and empty selection lists from a
 * composed type, replaces Settings with defaults chosen by configuration type, domain types and
 * composed type name, and applies caller overrides to some report defaults. It also reconciles
 * stored report parameters, post-processing actions and custom values against the current
 * catalogues. The default builders read names that SetConfigurationTypes writes, so it runs first,
 * then SetSettingsDefaults, then OverrideDefaults, which dereferences Settings. Many defaults come
 * from a WorkingDataSet built from the shared services context, such as data language, nutrient
 * selection table, currency, dimension and weight units. The Fill and Add methods keep entries
 * already present, add missing ones, drop ones that are no longer known, and re-sort the result.
 */
namespace Bestmix.Business.Helpers.Configurations
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Extensions;
    using Bestmix.Business.SharedFunctionExecutors;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.NorrorelEnums.TabKeys;
    using Bestmix.Domain.ApiFunctions;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainTypes;
    using Bestmix.Domain.Dtos.Configuration;
    using Bestmix.Domain.Helpers;

    /// <summary>
    /// Holds no state beyond the injected services. Its methods work by changing the Configuration
    /// passed in rather than by returning values, so one instance can prepare any number of
    /// configurations.
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Supplies the context from which each WorkingDataSet is built and the function execution
        /// used to fetch report parameters.
        /// </summary>
        private readonly IBestmixSharedBusinessServices _businessServices;

        public ConfigurationHelper( IBestmixSharedBusinessServices businessServices )
        {
            _businessServices = businessServices;
        }

        /// <summary>
        /// Points the configuration at a composed type. It looks up the ConfigurationType record by
        /// the composed type's name, copies its type names onto the configuration and onto the five
        /// selection object collections, and then empties every selection list. When the composed
        /// type is null or the lookup gives null, the null-conditional reads make every name null.
        /// Selections and all its collections must already exist.
        /// </summary>
        public void SetConfigurationTypes( Configuration configuration, BestmixConfigurationComposedType configurationComposedType )
        {
            ConfigurationType configurationComposedTypeValue = BestmixConfigurationComposedType.GetByComposedType( configurationComposedType?.Name );
            configuration.ConfigurationTypeName = configurationComposedTypeValue?.ConfigurationTypeName;
            configuration.DomainTypeName        = configurationComposedTypeValue?.MainTypeName;
            configuration.DomainType2Name       = configurationComposedTypeValue?.Type2Name;
            configuration.DomainType3Name       = configurationComposedTypeValue?.Type3Name;
            configuration.DomainType4Name       = configurationComposedTypeValue?.Type4Name;
            configuration.DomainType5Name       = configurationComposedTypeValue?.Type5Name;
            configuration.CustomTypeName        = configurationComposedTypeValue?.CustomTypeName;
            // The explicit null test makes a missing lookup count as not livestock feeding instead
            // of throwing.
            configuration.IsTypeFeedingLivestock = configurationComposedTypeValue != null && configurationComposedTypeValue.IsTypeFeedingLivestock;;

            // Each selection collection is tagged with the domain type it will hold: collection 1
            // takes the main type and collections 2 to 5 take Type2 to Type5.
            configuration.Selections.ObjectCollection1.DomainTypeName        = configurationComposedTypeValue?.MainTypeName;
            configuration.Selections.ObjectCollection2.DomainTypeName        = configurationComposedTypeValue?.Type2Name;
            configuration.Selections.ObjectCollection3.DomainTypeName        = configurationComposedTypeValue?.Type3Name;
            configuration.Selections.ObjectCollection4.DomainTypeName        = configurationComposedTypeValue?.Type4Name;
            configuration.Selections.ObjectCollection5.DomainTypeName        = configurationComposedTypeValue?.Type5Name;
            // Entity IDs picked under a previous composed type belong to other domain types, so
            // they are cleared rather than carried over.
            configuration.Selections.ObjectCollection1.EntityIds.Clear();
            configuration.Selections.ObjectCollection2.EntityIds.Clear();
            configuration.Selections.ObjectCollection3.EntityIds.Clear();
            configuration.Selections.ObjectCollection4.EntityIds.Clear();
            configuration.Selections.ObjectCollection5.EntityIds.Clear();
            // Custom values, livestock feeding nutrients and parameters, and formula selection
            // items are also tied to the old type and are emptied.
            // AddMissingConfigurationCustomValues can refill the custom values from the new type
            // afterwards.
            configuration.Selections.CustomValueCollection.Clear();
            configuration.Selections.FeedingLivestockNutrientsCollection.Clear();
            configuration.Selections.FeedingLivestockParametersCollection.Clear();
            configuration.Selections.FormulaSelectionItems.Clear();
        }

        /// <summary>
        /// Replaces Settings with the defaults for the configuration's type by dispatching on
        /// ConfigurationTypeName; the first matching branch wins. Item, overview and flash reports
        /// share one builder, and Approve gets an empty settings object. The batch processing and
        /// list report builders assign Settings only for certain domain and composed types, so
        /// other combinations keep the previous Settings object. ConfigurationTypeName must already
        /// be set, normally by SetConfigurationTypes.
        /// </summary>
        public void SetSettingsDefaults( Configuration configuration )
        {
            if ( configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name )
            {
                this.SetSettingsDefaultToItemOverviewReport( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name )
            {
                this.SetSettingsDefaultToBatchProcessing( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name )
            {
                this.SetSettingsDefaultToPostProcessingMultiblend( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.PostProcessing.Name )
            {
                this.SetSettingsDefaultToPostProcessing( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.Import.Name )
            {
                this.SetSettingsDefaultToImport( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.Export.Name )
            {
                this.SetSettingsDefaultToExport( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name )
            {
                this.SetConfigurationSettingsToListReport( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.LivestockFeeding.Name )
            {
                this.SetSettingsDefaultToLivestockFeeding( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.Approve.Name )
            {
                configuration.Settings = new ConfigurationSettings();
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.MaterialEvaluation.Name)
            {
                this.SetSettingsDefaultToMaterialEvaluation( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name)
            {
                this.SetSettingsDefaultToDeviationReport( configuration );
            }
            else if ( configuration.ConfigurationTypeName == BestmixConfigurationType.CompareRecipe.Name)
            {
                this.SetSettingsDefaultToCompareRecipe( configuration );
            }
            else
            {
                // An unknown type gets null rather than an empty object. OverrideDefaults and the
                // Fill methods dereference Settings only for item, overview, flash and
                // post-processing types, and each of those is handled by an earlier branch.
                configuration.Settings = null;
            }

            // Runs after every branch, including the one that sets Settings to null, so it always
            // sees the Settings chosen above.
            BestmixSelectViaOptions.SetDefaultSelectViaOptionNames( configuration );
        }

        /// <summary>
        /// Post-processing defaults take product activation from the product master, use general
        /// analysis and price modes, and turn on saving prices. The method then reconciles the tab
        /// list against the tab keys defined for post processing.
        /// </summary>
        private void SetSettingsDefaultToPostProcessing( Configuration configuration )
        {
            configuration.Settings = new ConfigurationSettings
                                     {
                                         PostProcessingProductActivationTypeName = BestmixProductActivationType.SettingFromProductMaster.Name,
                                         PostProcessingAnalysisModeName          = BestmixIngredientSaveAs.General.Name,
                                         PostProcessingPriceModeName             = BestmixIngredientSaveAs.General.Name,
                                         PostProcessingSavePrice                 = true
                                     };

            // The tab collection inside the new Settings is edited in place, so the configuration
            // keeps the same collection instance throughout.
            var tabSettings = configuration.Settings.PostProcessingTabSettings;
            var allTabs = FormulaTabKey.GetAllForPostProcessing();

            // HashSet.Add returns false for names already present. The set therefore records the
            // existing tab names and also blocks duplicate tabs during the adding loop.
            var existingTabNames = new HashSet<string>( tabSettings.Select( s => s.TabName ) );

            foreach ( var tab in allTabs )
            {
                // A tab is added only when its name is new, and added tabs are visible by default.
                // Added names also enter the set, which does no harm in the removal loop because
                // every added name is valid.
                if ( existingTabNames.Add( tab.Name ) )
                {
                    tabSettings.Add( new TabSetting { TabName = tab.Name, IsVisible = true } );
                }
            }

            // Every post-processing tab key is a valid name, and anything else in the list is
            // stale. For example, with existing tabs {A, X} and keys {A, B}, B is added above, the
            // set becomes {A, X, B}, and only X is removed below.
            var validTabNames = new HashSet<string>( allTabs.Select( x => x.Name ) );

            // The loop enumerates the name set and removes items from tabSettings, so it never
            // changes the collection it is enumerating.
            foreach ( var existingTabName in existingTabNames )
            {
                if ( !validTabNames.Contains( existingTabName ) )
                {
                    tabSettings.RemoveByDomainKey( existingTabName );
                }
            }

            // The ordered tabs are copied into a List before Clear. If the ordering were evaluated
            // lazily over tabSettings, clearing first would leave nothing to add back.
            List<TabSetting> sortedList = new List<TabSetting>( tabSettings.OrderByDisplaySequence( false ) );

            tabSettings.Clear();
            tabSettings.AddRange( sortedList );

            // Composition is made the default tab only after the list has its final contents and
            // order.
            tabSettings.SetDefaultTab( FormulaTabKey.Composition.Name );
        }

        /// <summary>
        /// Multiblend post processing needs only activation from the product master and saving of
        /// products for recipes and sub-recipes. Unlike single post processing, it has no tab
        /// reconciliation.
        /// </summary>
        private void SetSettingsDefaultToPostProcessingMultiblend( Configuration configuration )
        {
            configuration.Settings = new ConfigurationSettings
                                     {
                                         PostProcessingProductActivationTypeName = BestmixProductActivationType.SettingFromProductMaster.Name,
                                         PPMBRecipeSaveProducts                  = true,
                                         PPMBSubRecipeSaveProducts               = true
                                     };
        }

        /// <summary>
        /// Sets the shared defaults for item, overview and flash reports: data language and
        /// ingredient nutrient table from the working data set, preview on, all nutrient filters
        /// off, analysis on product, and no animal type. Further fields depend on report type,
        /// composed type and DomainType2Name, in a chain where the first matching branch wins.
        /// </summary>
        private void SetSettingsDefaultToItemOverviewReport( Configuration configuration )
        {
            // The working data set supplies the data language and nutrient selection table used in
            // several branches below.
            var workingDataSet = new WorkingDataSet( _businessServices.Context );

            configuration.Settings = new ConfigurationSettings
                                     {
                                         ReportLanguageId                       = workingDataSet.DataLanguageId,
                                         ShowReportPreview                      = true,
                                         ShowNutrientWithConstraints            = false,
                                         ShowNutrientWithValues                 = false,
                                         ShowNutrientWithReferenceValues        = false,
                                         NutrientSelectionTableForIngredientId  = workingDataSet.NutrientSelectionTableId,
                                         AnalysisBaseName                       = BestmixFormulaNutrientValueType.OnProduct.Name,
                                         AnimalTypeId                           = null
                                     };

            // Overview reports get no file layout here; only item and flash reports default to
            // PDF.
            if ( configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name )
            {
                configuration.Settings.FileLayoutName = BestmixFileLayoutType.PDF.Name;
            }

            // The print value is set only when the composed type is the ingredient item report and
            // the second domain type is Ingredient; either condition alone leaves it unset.
            if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name
                 && configuration.DomainType2Name == BestmixDomainType.Ingredient.Name )
            {
                configuration.Settings.ItemReportIngredientsPrintValueName = BestmixItemReportIngredientPrintValues.GeneralValues.Name;
            }

            // Production orders start with unsorted material and lot composition lists set to
            // ascending order, plus the working data set's nutrient table for formulas.
            if ( configuration.DomainType2Name == BestmixDomainType.ProductionOrder.Name )
            {
                configuration.Settings.MaterialCompositionSortingMethodName        = BestmixCompositionReportSortingMethod.NoSort.Name;
                configuration.Settings.LotCompositionSortingMethodName             = BestmixCompositionReportSortingMethod.NoSort.Name;
                configuration.Settings.IsMaterialCompositionSortingAscending       = true;
                configuration.Settings.IsLotCompositionSortingAscending            = true;
                configuration.Settings.NutrientSelectionTableForFormulaId          = workingDataSet.NutrientSelectionTableId;
            }
            else if ( configuration.DomainType2Name == BestmixDomainType.Product.Name
                      || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name )
            {
                // This branch is reached when Product is the second domain type, or for the
                // products composed type whatever the domain type. Product prices default to
                // historical.
                configuration.Settings.ProductUsePricesOptionName  = BestmixProductUsePricesOption.Historical.Name;
                configuration.Settings.NutrientSelectionTableForFormulaId       = workingDataSet.NutrientSelectionTableId;
            }
            else if ( configuration.DomainType2Name != BestmixDomainType.Ingredient.Name )
            {
                // Begin: Default for Recipe, Ration, Lot and Sample
                configuration.Settings.Level1SortingMethodName                = BestmixCompositionReportSortingMethod.NoSort.Name;
                configuration.Settings.IsLevel1SortingAscending               = true;
                configuration.Settings.Level2SortingMethodName                = BestmixCompositionReportSortingMethod.NoSort.Name;
                configuration.Settings.IsLevel2SortingAscending               = true;
                configuration.Settings.CompositionDisplayTypeName             = BestmixCompositionDisplayType.InPercent.Name;
                configuration.Settings.NutrientSelectionTableForFormulaId     = workingDataSet.NutrientSelectionTableId;
                // The loading-sheet source follows the composed type: the recipes report reads
                // from the recipe, the rations report reads from the ration, and any other type
                // reaching this branch, such as lot or sample, gets null.
                configuration.Settings.CompositionLoadingSheetOptionName = configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipes.Name ? BestmixCompositionLoadingSheetOption.FromRecipe.Name
                                                                            : configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRations.Name      ? BestmixCompositionLoadingSheetOption.FromRation.Name : null;
                // End
            }
            else
            {
                // Begin: Default for Ingredient
                configuration.Settings.Level1SortingMethodName            = null;
                // Ingredient reports have every composition-related field cleared explicitly: null
                // method, display and table names, and false for the direction and the totals,
                // amounts and accumulated-amounts print flags.
                configuration.Settings.IsLevel1SortingAscending           = false;
                configuration.Settings.Level2SortingMethodName            = null;
                configuration.Settings.IsLevel2SortingAscending           = false;
                configuration.Settings.CompositionDisplayTypeName         = null;
                configuration.Settings.NutrientSelectionTableForFormulaId = null;
                configuration.Settings.CompositionLoadingSheetOptionName = null;
                configuration.Settings.IsPrintTotals                      = false;
                configuration.Settings.IsPrintAmounts                     = false;
                configuration.Settings.IsPrintAccumulatedAmounts          = false;
                // End
            }
        }

        /// <summary>
        /// Batch processing defaults are picked by the first matching branch. Ingredient with
        /// Nutrient turns on the ingredient equation. Sample, production order and product master,
        /// and several composed types, get empty settings. Price calculation and copy-to-dimension
        /// read the working data set. Recursive and premix updates turn on recalculation with no
        /// price list or save type chosen. When nothing matches, Settings is not assigned here.
        /// </summary>
        private void SetSettingsDefaultToBatchProcessing( Configuration configuration )
        {
            // This domain-type test comes before the composed-type tests, so an
            // Ingredient/Nutrient configuration always takes this branch.
            if ( configuration.DomainTypeName == BestmixDomainType.Ingredient.Name
                 && configuration.DomainType2Name == BestmixDomainType.Nutrient.Name )
            {
                configuration.Settings = new ConfigurationSettings
                                         {
                                             ExecuteIngredientEquation = true
                                         };
            }
            else if ( configuration.DomainTypeName == BestmixDomainType.Sample.Name
                 || configuration.DomainTypeName == BestmixDomainType.ProductionOrder.Name
                 || configuration.DomainTypeName == BestmixDomainType.ProductMaster.Name || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsAnalysis.Name
                 || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRefresh.Name
                 || BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation( configuration.ConfigurationComposedTypeName ) )
            {
                configuration.Settings = new ConfigurationSettings();
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name )
            {
                // A working data set is built only in the branches that read from it, here for the
                // report language of price calculations.
                var workingDataSet = new WorkingDataSet(_businessServices.Context);

                configuration.Settings = new ConfigurationSettings
                                         {
                                             ReportLanguageId = workingDataSet.DataLanguageId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name)
            {
                // Recursive updates recalculate prices, recipe prices, premix ingredient prices
                // and analysis, and refresh products. All price list and save-type selections are
                // left null.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             SaveIngredientPriceTypeName              = null,
                                             SaveIngredientAnalysisTypeName           = null,
                                             UpdateRecalculatePrices                  = true,
                                             RecursiveUpdateRecalculateRecipePrices   = true,
                                             RecursiveUpdateRecalculatePremixIngredientPrices         = true,
                                             UpdateRecalculateAnalysis                = true,
                                             RecursiveUpdateRefreshProducts           = true,
                                             RecursiveUpdateRecipePricelistId         = null,
                                             UpdateIngredientPricelistId              = null
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients.Name )
            {
                configuration.Settings = new ConfigurationSettings
                                         {
                                             UpdateRecalculateAnalysis                = true,
                                             UpdateRecalculatePrices                  = true,
                                             SaveIngredientPriceTypeName              = null,
                                             SaveIngredientAnalysisTypeName           = null,
                                             UpdateIngredientPricelistId              = null
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions.Name )
            {
                var workingDataSet = new WorkingDataSet( _businessServices.Context );
                // Copying starts from the working data set's current dimension and includes the
                // values of sub-recipes.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             CopyValuesOfSubRecipes = true,
                                             DimensionToCopyFromId  = workingDataSet.DimensionId
                                         };
            }
            else if ( configuration.DomainTypeName == BestmixDomainType.Recipe.Name || string.IsNullOrEmpty( configuration.DomainType2Name ) )
            {
                // Reached for Recipe as main type, or when no second domain type is set. The
                // helper assigns settings only for six main domain types, so other combinations
                // keep the previous Settings.
                SetConfSettingsForDomainTypeRationIngCustomer( configuration );
            }
        }

        /// <summary>
        /// Import defaults. Ingredient prices use the XML layout with currency and price weight
        /// unit from the working data set. Stock and forecast lists use JSON with the consumption
        /// weight unit. Every other import goes through SetConfSettingsToComposedTypeImport.
        /// </summary>
        private void SetSettingsDefaultToImport( Configuration configuration )
        {
            if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredientPrices.Name )
            {
                var workingDataSet = new WorkingDataSet( _businessServices.Context );

                configuration.Settings = new ConfigurationSettings
                                         {
                                             ImportFileLayoutName      = BestmixImportExportFileLayoutType.BestmixXML.Name,
                                             ImportCurrencyId          = workingDataSet.CurrencyId,
                                             ImportPriceWeightUnitId   = workingDataSet.PriceWeightUnitId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportStockLists.Name
                 || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportForecastLists.Name )
            {
                WorkingDataSet workingDataSet = new WorkingDataSet( _businessServices.Context );

                configuration.Settings = new ConfigurationSettings
                                         {
                                             ImportFileLayoutName      = BestmixImportExportFileLayoutType.BestmixJSON.Name,
                                             ImportWeightUnitId        = workingDataSet.ConsumptionWeightUnitId,
                                         };
            }
            else
            {
                SetConfSettingsToComposedTypeImport( configuration );
            }

            // Each branch above assigns a new non-null Settings, so this flag is set on every
            // import configuration, whichever branch ran.
            configuration.Settings.ImportUpdateGeneralDescriptions = true;
        }

        /// <summary>
        /// Export defaults use the JSON layout for the composed types listed in
        /// IsComposedTypeExport and XML otherwise. Extra fields are then chosen by the first
        /// matching branch. The recipe project, ration project and recipe multiblend domain types
        /// are tested before any composed-type branch.
        /// </summary>
        private void SetSettingsDefaultToExport( Configuration configuration )
        {
            // Built once up front; only the ingredient-prices branch reads it.
            var workingDataSet = new WorkingDataSet(_businessServices.Context);
            // For example, ExportIngredients is in the JSON list, so it gets JSON here and then
            // the ingredient analysis settings below. ExportIngredientPrices is not in the list,
            // so it gets XML.
            configuration.Settings = new ConfigurationSettings
                                     {
                                         ExportFileLayoutName = IsComposedTypeExport( configuration ) ? BestmixImportExportFileLayoutType.BestmixJSON.Name
                                                                    : BestmixImportExportFileLayoutType.BestmixXML.Name
                                     };

            if ( configuration.DomainTypeName == BestmixDomainType.RecipeProject.Name || configuration.DomainTypeName == BestmixDomainType.RationProject.Name || configuration.DomainTypeName == BestmixDomainType.RecipeMultiblend.Name)
            {
                // Project exports sort on both levels by code, ascending.
                configuration.Settings.ExportLevel1SortingMethodName = BestmixProjectExportSortingMethod.Code.Name;
                configuration.Settings.ExportIsLevel1SortingAscending = true;
                configuration.Settings.ExportLevel2SortingMethodName = BestmixProjectExportSortingMethod.Code.Name;
                configuration.Settings.ExportIsLevel2SortingAscending = true;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name )
            {
                // Ingredient exports take analysis from the ingredient itself and export site and
                // customer values as overlays.
                configuration.Settings.IngredientAnalysisBaseName  = BestmixImportExportAnalysisBaseType.FromIngredient.Name;
                configuration.Settings.SiteAnalysisValuesName      = BestmixImportExportAnalysisValues.AsOverlays.Name;
                configuration.Settings.CustomerAnalysisValuesName  = BestmixImportExportAnalysisValues.AsOverlays.Name;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name )
            {
                // Contract exports base their analysis on the product.
                configuration.Settings.ContractAnalysisBaseName   = BestmixImportExportAnalysisBaseType.OnProduct.Name;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name )
            {
                configuration.Settings.ExportMimimumOptimizationStatusName  = BestmixFormulaOptimizationStatus.Loaded.Name;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name )
            {
                // Currency and price weight unit come from the working data set, as they do for
                // ingredient price imports.
                configuration.Settings.ExportCurrencyId        = workingDataSet.CurrencyId;
                configuration.Settings.ExportPriceWeightUnitId = workingDataSet.PriceWeightUnitId;
            }
        }

        /// <summary>
        /// Livestock feeding defaults to individual calculation and reports in the working data
        /// set's data language.
        /// </summary>
        private void SetSettingsDefaultToLivestockFeeding( Configuration configuration )
        {
            var workingDataSet = new WorkingDataSet( _businessServices.Context );

            configuration.Settings = new ConfigurationSettings
                                     {
                                         FeedingLivestockCalculationTypeName = BestmixFeedingLivestockCalculationType.Individual.Name,
                                         FeedingLivestockReportLanguageId    = workingDataSet.DataLanguageId
                                     };
        }

        /// <summary>
        /// Material evaluation needs only a report language, taken from the working data set.
        /// </summary>
        private void SetSettingsDefaultToMaterialEvaluation( Configuration configuration )
        {
            var workingDataSet = new WorkingDataSet( _businessServices.Context );

            configuration.Settings = new ConfigurationSettings
                                     {
                                         ReportLanguageId = workingDataSet.DataLanguageId,
                                     };
        }

        /// <summary>
        /// Deviation reports start from a plain settings object with nothing preset.
        /// </summary>
        private void SetSettingsDefaultToDeviationReport( Configuration configuration )
        {
            configuration.Settings = new ConfigurationSettings();
        }

        /// <summary>
        /// Compare-recipe defaults match on code and turn on every comparison column: composition,
        /// consolidated composition, analysis, input and result parameters, external sums, ratios
        /// and combinations, and declarations.
        /// </summary>
        private void SetSettingsDefaultToCompareRecipe( Configuration configuration )
        {
            configuration.Settings = new ConfigurationSettings();
            // The ??= assigns only when the new object's DeviationType is null, so a non-null
            // value set by the ConfigurationSettings constructor would be kept.
            configuration.Settings.DeviationType                      ??= BestmixDeviationType.AbsoluteAndPercentual.Name;
            configuration.Settings.MatchOnCode                          = true;
            configuration.Settings.CompositionIngoingWeight             = true;
            configuration.Settings.CompositionType                      = true;
            configuration.Settings.CompositionValueType                 = true;
            configuration.Settings.CompositionMinimum                   = true;
            configuration.Settings.CompositionMaximum                   = true;
            configuration.Settings.CompositionLower                     = true;
            configuration.Settings.CompositionUpper                     = true;
            configuration.Settings.CompositionSwingMinimum              = true;
            configuration.Settings.CompositionSwingMaximum              = true;
            configuration.Settings.CompositionFramework                 = true;
            configuration.Settings.ConsolidatedCompositionIngoingWeight = true;
            configuration.Settings.ConsolidatedCompositionType          = true;
            configuration.Settings.ConsolidatedCompositionValueType     = true;
            configuration.Settings.ConsolidatedCompositionMinimum       = true;
            configuration.Settings.ConsolidatedCompositionMaximum       = true;
            configuration.Settings.ConsolidatedCompositionLower         = true;
            configuration.Settings.ConsolidatedCompositionUpper         = true;
            configuration.Settings.AnalysisValue                        = true;
            configuration.Settings.AnalysisTarget                       = true;
            configuration.Settings.AnalysisMinimum                      = true;
            configuration.Settings.AnalysisMaximum                      = true;
            configuration.Settings.AnalysisLower                        = true;
            configuration.Settings.AnalysisUpper                        = true;
            configuration.Settings.AnalysisSwingMinimum                 = true;
            configuration.Settings.AnalysisSwingMaximum                 = true;
            configuration.Settings.AnalysisFramework                    = true;
            configuration.Settings.InputParameterValue                  = true;
            configuration.Settings.InputParameterTarget                 = true;
            configuration.Settings.InputParameterMinimum                = true;
            configuration.Settings.InputParameterMaximum                = true;
            configuration.Settings.ResultParameterValue                 = true;
            configuration.Settings.ResultParameterTarget                = true;
            configuration.Settings.ResultParameterMinimum               = true;
            configuration.Settings.ResultParameterMaximum               = true;
            configuration.Settings.ExternalSumIngoingWeight             = true;
            configuration.Settings.ExternalSumConstraintType            = true;
            configuration.Settings.ExternalSumValueType                 = true;
            configuration.Settings.ExternalSumMinimum                   = true;
            configuration.Settings.ExternalSumMaximum                   = true;
            configuration.Settings.ExternalSumLower                     = true;
            configuration.Settings.ExternalSumUpper                     = true;
            configuration.Settings.ExternalSumSwingMinimum              = true;
            configuration.Settings.ExternalSumSwingMaximum              = true;
            configuration.Settings.ExternalRatioIngoingWeight           = true;
            configuration.Settings.ExternalRatioConstraintType          = true;
            configuration.Settings.ExternalRatioMinimum                 = true;
            configuration.Settings.ExternalRatioMaximum                 = true;
            configuration.Settings.ExternalRatioLower                   = true;
            configuration.Settings.ExternalRatioUpper                   = true;
            configuration.Settings.ExternalCombinationIngredientsUsed   = true;
            configuration.Settings.ExternalCombinationMinimum           = true;
            configuration.Settings.ExternalCombinationMaximum           = true;
            configuration.Settings.DeclarationValue                     = true;
            configuration.Settings.DeclarationTarget                    = true;
            configuration.Settings.DeclarationMinimum                   = true;
            configuration.Settings.DeclarationMaximum                   = true;
            configuration.Settings.DeclarationPriority                  = true;
        }

        /// <summary>
        /// List report defaults are chosen by composed type. Most branches set the report language
        /// from the working data set, and some add a nutrient selection table for the entity being
        /// listed. If no branch matches, Settings is not replaced.
        /// </summary>
        private void SetConfigurationSettingsToListReport( Configuration configuration )
        {
            WorkingDataSet workingDataSet = new WorkingDataSet( _businessServices.Context );

            if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name )
            {
                // Recipe material consumption sorts recipes ascending and consumption descending,
                // both with no sort method chosen yet. Consolidation and individual material
                // selection are off, and composition is shown per recipe.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             IsSortingOptionsRecipesAscending    = true,
                                             IsSortingOptionsConsumptionAscending = false,
                                             IsConsolidatedComsumption            = false,
                                             IsSelectIndividualMaterials          = false,
                                             ReportLanguageId                     = workingDataSet.DataLanguageId,
                                             RecipeCompositionDisplayTypeName     = BestmixRecipeCompositionDisplayType.Recipe.Name,
                                             SortingOptionsConsumptionMethodName  = BestmixConsumptionListReportSortingMethod.NoSort.Name,
                                             SortingOptionsRecipesMethodName      = BestmixRecipesListReportSortingMethod.NoSort.Name
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport.Name )
            {
                // Multiblend project consumption starts with consolidation, individual selection,
                // rejected materials and active-product calculation all switched off.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             IsConsolidatedComsumption              = false,
                                             IsSelectIndividualMaterials            = false,
                                             IncludeRejectedMaterials               = false,
                                             CalculateConsumptionActiveProduct      = false,
                                             ReportLanguageId                       = workingDataSet.DataLanguageId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductionOrderProjects.Name )
            {
                configuration.Settings = new ConfigurationSettings
                                         {
                                             NutrientSelectionTableForProductionOrderProjectId = workingDataSet.NutrientSelectionTableId,
                                             ReportLanguageId                                  = workingDataSet.DataLanguageId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAnalysisValues.Name )
            {
                // Ingredient analysis lists start without empty values or site analysis and use
                // the working data set's nutrient table.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             NutrientSelectionTableForIngredientId      = workingDataSet.NutrientSelectionTableId,
                                             ReportLanguageId                           = workingDataSet.DataLanguageId,
                                             AnimalTypeId                               = null,
                                             DoShowEmptyValues                          = false,
                                             DoPrintSiteAnalysis                        = false
                                         };

            }
            else if ( BestmixConfigurationComposedType.IsListReportFormulaCompare( configuration.ConfigurationComposedTypeName ) )
            {
                // Only a public nutrient selection table is preset. The comparison IsPublic ==
                // true is false both for a null table and for a non-public one, so both cases give
                // null.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             ReportLanguageId                       = workingDataSet.DataLanguageId,
                                             NutrientSelectionTableForIngredientId  = workingDataSet.NutrientSelectionTable?.IsPublic == true ? workingDataSet.NutrientSelectionTableId : null
                                         };

                // Ration compare leaves the display type untouched, recipe compare gets Recipe,
                // and every other compare kind gets null. For example, ListReportRecipeCompare
                // takes Recipe and ListReportRationCompare skips this block.
                if ( configuration.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ListReportRationCompare.Name )
                {
                    configuration.Settings.RecipeCompositionDisplayTypeName = configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name
                                                                                  ? BestmixRecipeCompositionDisplayType.Recipe.Name
                                                                                  : null;
                }
            }
            else if ( BestmixConfigurationComposedType.IsListReportPrices( configuration.ConfigurationComposedTypeName ) )
            {
                // Price list reports need only the report language.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             ReportLanguageId = workingDataSet.DataLanguageId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LotAnalysis.Name)
            {
                // Lot analysis lists use the working data set's nutrient table for lots.
                configuration.Settings = new ConfigurationSettings
                                         {
                                             ReportLanguageId                  = workingDataSet.DataLanguageId,
                                             NutrientSelectionTableForLotId    = workingDataSet.NutrientSelectionTableId
                                         };
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientPrices.Name )
            {
                configuration.Settings = new ConfigurationSettings
                                         {
                                             ReportLanguageId = workingDataSet.DataLanguageId
                                         };
            }

            // Applies to whatever Settings holds at this point. When no branch above matched, that
            // is the object the configuration had before this call.
            configuration.Settings.ShowReportPreview = true;
        }

        /// <summary>
        /// Applies caller-supplied values over the item and overview report defaults; flash reports
        /// and all other types are left alone. Each argument is applied only when it is non-null,
        /// so passing null keeps the default. Settings must exist, so this runs after
        /// SetSettingsDefaults.
        /// </summary>
        public void OverrideDefaults( Configuration configuration, int? reportCustomerId, int? animalTypeId, int? nutrientSelectionTableId )
        {
            if ( configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name )
            {
                // The nutrient table id goes to the formula table unless the second domain type is
                // Ingredient, and to the ingredient table in every case. For example, a Recipe
                // report with table 7 gets 7 in both fields, while an Ingredient report gets it
                // only in the ingredient field.
                if ( configuration.DomainType2Name != BestmixDomainType.Ingredient.Name && nutrientSelectionTableId != null )
                {
                    configuration.Settings.NutrientSelectionTableForFormulaId  = nutrientSelectionTableId;
                }

                if ( reportCustomerId != null )
                {
                    configuration.Settings.ReportCustomerId                    = reportCustomerId;
                }

                if ( nutrientSelectionTableId != null )
                { 
                    configuration.Settings.NutrientSelectionTableForIngredientId = nutrientSelectionTableId;
                }

                if ( animalTypeId != null )
                {
                    configuration.Settings.AnimalTypeId                          = animalTypeId;
                }
            }
        }


        /// <summary>
        /// Gives empty settings for the Ration, Ingredient, Customer, Recipe, Lot and Sample main
        /// types, and leaves Settings as it is for any other type.
        /// </summary>
        private static void SetConfSettingsForDomainTypeRationIngCustomer( Configuration configuration )
        {
            if ( configuration.DomainTypeName == BestmixDomainType.Ration.Name
                 || configuration.DomainTypeName == BestmixDomainType.Ingredient.Name
                 || configuration.DomainTypeName == BestmixDomainType.Customer.Name || configuration.DomainTypeName == BestmixDomainType.Recipe.Name 
                 || configuration.DomainTypeName == BestmixDomainType.Lot.Name || configuration.DomainTypeName == BestmixDomainType.Sample.Name)
            {
                configuration.Settings = new ConfigurationSettings();
            }
        }

        /// <summary>
        /// Lists the seven export composed types that default to the JSON file layout; every other
        /// export falls back to XML.
        /// </summary>
        private static bool IsComposedTypeExport( Configuration configuration )
        {
            return configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name
                   || configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name;
        }

        /// <summary>
        /// Fallback import defaults always assign a new Settings with the JSON layout. They then
        /// set update flags for coefficient sets, production orders, recipes and ingredients; other
        /// import types keep only the layout.
        /// </summary>
        private static void SetConfSettingsToComposedTypeImport( Configuration configuration )
        {
            configuration.Settings = new ConfigurationSettings
                                     {
                                         ImportFileLayoutName      = BestmixImportExportFileLayoutType.BestmixJSON.Name
                                     };

            if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCoefficientSets.Name )
            {
                configuration.Settings.ImportUpdateDescriptions = true;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProductionOrders.Name )
            {
                configuration.Settings.ImportUpdateParameter = true;
            }
            else if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
            {
                configuration.Settings.ImportUpdateGeneralData = true;
                configuration.Settings.ImportUpdateParameter = true;
                configuration.Settings.ImportUpdateComposition = true;
                configuration.Settings.ImportUpdateConstraints = true;
            }
            else if ( configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name )
            {
                configuration.Settings.ExecuteIngredientEquation = true;
            }
        }

        /// <summary>
        /// Reconciles the stored report parameters of item, overview and flash reports with the
        /// parameters selected for the report definition type, which are fetched through the
        /// GetReportParameters function. Stored values for parameters that are still selected are
        /// kept, missing ones are added with the parameter's persisted value, and unselected ones
        /// are removed. Visual values are then recalculated for every remaining entry. Settings
        /// must be non-null.
        /// </summary>
        public async Task FillMissingReportParameters( Configuration configuration )
        {
            if ( configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name
                 || configuration.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name )
            {
                // The function is called with an empty Parameter, and its result carries the
                // parameter list as JSON, which is deserialized on the next line.
                var parameterResponse        = await _businessServices.ExecuteFunction( ApiFunction.GetReportParameters, new Parameter() );
                var parameters               = parameterResponse.Result.Json.FromJson<List<Parameter>>();
                // The definition type depends on the second domain type and on whether this is an
                // overview report.
                var reportDefinitionType     = BestmixReportDefinitionType.GetReportDefinitionType( configuration.DomainType2Name, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name );

                var toBeAddedParameterIds = new List<int>();

                // A missing collection is created so the loops below can treat it as empty.
                if ( configuration.Settings.ReportParameters == null )
                {
                    configuration.Settings.ReportParameters = new ParameterValueCollection();
                }

                // A parameter counts as selected when it has an entry for this definition type
                // marked Selected. SingleOrDefault throws if more than one of a parameter's
                // entries meets both conditions.
                var selecetdParameters = parameters.Where(x => x.ReportDefinitionTypes.SingleOrDefault(y =>
                    y.ReportDefinitionTypePropertyName == reportDefinitionType.Name && y.Selected) != null);
                foreach ( var parameter in selecetdParameters )
                {
                    toBeAddedParameterIds.Add( parameter.Id );

                    // Only ids that are absent are added, so a value already stored is not
                    // overwritten by the persisted default.
                    if ( configuration.Settings.ReportParameters.All( x => x.ParameterId != parameter.Id ) )
                    {
                        configuration.Settings.ReportParameters.Add( new ParameterValue( parameter.Id ) { PersistedValue = parameter.PersistedValue } );
                    }
                }
                // Stale entries are collected first and removed after the loop, so the collection
                // is not changed while it is being enumerated.
                var removableConfigurationReportParameters = new List<ParameterValue>();
                foreach ( var configurationReportParameter in configuration.Settings.ReportParameters )
                {
                    if ( !toBeAddedParameterIds.Contains( configurationReportParameter.ParameterId ) )
                    {
                        removableConfigurationReportParameters.Add( configurationReportParameter );
                    }
                }

                // For example, with stored ids {1, 4} and selected ids {1, 2}, id 2 was added
                // above and 4 is removed here. The result is {1, 2}, with the stored value of 1
                // unchanged.
                configuration.Settings.ReportParameters.RemoveRange( removableConfigurationReportParameters );

                // The helper is created asynchronously from the services and then computes visual
                // values for each remaining parameter, whether it was added or kept.
                var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices);
                configuration.Settings.ReportParameters.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
            }
        }

        /// <summary>
        /// Reconciles post-processing action settings with the defined actions, for post-processing
        /// configurations only. It adds missing actions, removes names that no longer resolve to an
        /// action, and replaces the collection with one sorted by display sequence. Settings must
        /// be non-null.
        /// </summary>
        public void FillMissingActionsSettings( Configuration configuration )
        {
            if ( configuration.ConfigurationTypeName == BestmixConfigurationType.PostProcessing.Name )
            {
                var postProcessingActions = PostProcessingAction.GetAll();

                if ( configuration.Settings.PostProcessingActions == null )
                {
                    configuration.Settings.PostProcessingActions = new PostProcessingActionSettingCollection();
                }

                // Holds the stored action names. When Add returns false, the action is already
                // present and is skipped; a successful Add also records the new name.
                var existingKeys = new HashSet<string>( configuration.Settings.PostProcessingActions.Select( s => s.ActionName ) );
                foreach ( var postProcessingAction in postProcessingActions )
                {
                    if ( existingKeys.Add( postProcessingAction.Name ) )
                    {
                        // New actions start selected, except SendProducts, SaveAsIngredient and
                        // SaveProductPrice, which start unselected.
                        configuration.Settings.PostProcessingActions.Add( new PostProcessingActionSetting
                                                                          {
                                                                              ActionName = postProcessingAction.Name,
                                                                              IsSelected =  postProcessingAction != PostProcessingAction.SendProducts 
                                                                                            && postProcessingAction != PostProcessingAction.SaveAsIngredient && postProcessingAction != PostProcessingAction.SaveProductPrice
                                                                          } );
                    }
                }

                foreach (var tabName in existingKeys)
                {
                    // A stored name that GetByName cannot resolve belongs to no current action, so
                    // its setting is looked up by that name and removed. The loop enumerates the
                    // name set, not the collection it removes from.
                    if (NorrorelEnum.GetByName<PostProcessingAction>(tabName) == null)
                    {
                        var setting = configuration.Settings.PostProcessingActions.GetByDomainKey( tabName );
                        configuration.Settings.PostProcessingActions.Remove( setting );
                    }
                }

                // Unlike the tab list, the sorted result goes into a new collection object, so
                // references to the old collection no longer reflect the configuration's actions.
                configuration.Settings.PostProcessingActions = new PostProcessingActionSettingCollection(configuration.Settings.PostProcessingActions.OrderByDisplaySequence(false));
            }
        }

        /// <summary>
        /// Aligns the selection's custom values with the custom properties provided for the
        /// configuration's custom type and main domain type. A missing property gets a new value of
        /// defaultValue, or false when that is null, while existing values keep their Value. Every
        /// value matched or created is numbered in provider order, and the collection is rebuilt
        /// sorted by that number.
        /// </summary>
        public void AddMissingConfigurationCustomValues( Configuration configuration, bool? defaultValue )
        {
            var counter = 0;
            foreach ( var customProperty in ConfigurationCustomDataProvider.GetAll( configuration.CustomTypeName, configuration.DomainTypeName ) )
            {
                // Values are matched by token name. If several values share a token, only the
                // first one is found and numbered.
                var customValueModel = configuration.Selections.CustomValueCollection.FirstOrDefault( x => x.TokenName == customProperty.TokenName );
                if ( customValueModel == null )
                {
                    customValueModel = new ConfigurationCustomValue
                                       {
                                           TokenName = customProperty.TokenName,
                                           Value     = defaultValue ?? false
                                       };
                    configuration.Selections.CustomValueCollection.Add( customValueModel );
                }

                // Sequence follows the provider's order: the first property gets 0, the next 1,
                // and so on. For example, with properties [A, B] and only B stored, A is created
                // with 0 and B gets 1.
                customValueModel.Sequence = counter++;
            }

            // Values with a null Sequence are dropped. Entries that no property matched in this
            // call keep any Sequence they already had, so they stay in the new collection.
            configuration.Selections.CustomValueCollection = new ConfigurationCustomValueCollection( configuration.Selections.CustomValueCollection.Where( x => x.Sequence != null ).OrderBy( x => x.Sequence ) );
        }
    }
}
