/*
 * Opens a batch-processing dialog for the configuration being edited, chosen by the
 * configuration's composed type name, and handles callbacks from the settings tab that write into
 * the entity's settings. Process wraps the current Entity in a SharedConfiguration. It picks the
 * processing view model and per-kind user-setting keys that match the type name, and awaits the
 * wrapper dialog. The settings-tab handlers share Entity.Settings and the translated material-type
 * list, so items added one at a time and items added in bulk get the same list. GetFieldsOnTab
 * reports which fields each tab validates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Main
{
    public sealed partial class ConfigurationEditViewModel :
        EditViewModelBase<Configuration>,
        IHasTabIndexValidation
    {
        /// <summary>
        /// Holds one error flag per tab. The array has a fixed length of ten, so only indices 0
        /// through 9 can be read or written; any other index throws IndexOutOfRangeException.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        /// <summary>
        /// Field initializers (TabErrors and the two view-model fields at the end of the class)
        /// have already run when this empty body executes.
        /// </summary>
        public ConfigurationEditViewModel()
        {
        }

        /// <summary>
        /// Matches the entity's composed type name against each known batch-processing type in turn
        /// and stops at the first match. Each branch builds the inner processing view model, the
        /// wrapper with its title token, and the wrapper's user-setting key, then awaits
        /// ShowWindow. The method therefore finishes only when that call's task completes.
        /// </summary>
        private async Task Process()
        {
            // Every branch gets this same object. HasPendingChanges is set to true whether or not
            // the entity has actually been edited.
            SharedConfiguration sharedConfiguration = new SharedConfiguration
            {
                Configuration = Entity,
                HasPendingChanges = true
            };

            // String == compares ordinally and is case-sensitive. A name that differs only in
            // case, or a null name, matches no branch and reaches the final else.
            string composedtypename = Entity.ConfigurationComposedTypeName;
            if (composedtypename == BestmixConfigurationComposedType.BatchProcessingUnitSystemsNutrients.Name)
            {
                // The processing-page key and the wrapper-window key are both built from the
                // UnitSystem and Nutrient names. This keeps the stored settings for this kind
                // apart from the UnitSystem and Parameter kind in the next branch.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new UnitSystemNutrientProcessingViewModel(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Nutrient.Name)), BestmixToken.UILabel_BatchProcessingUnitSystemNutrients, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Nutrient.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingUnitSystemsParameters.Name)
            {
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new UnitSystemParameterProcessingViewModel(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Parameter.Name)), BestmixToken.UILabel_BatchProcessingUnitSystemParameters, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Parameter.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices.Name)
            {
                // The customer-price variant passes three values that must agree: the ListCustomer
                // type argument, the Customer domain type, and the Customer overlay name in both
                // keys. The site branch below differs only in these three values.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientPricelistOverlayPricesProcessingViewModel<ListCustomer>(sharedConfiguration, BestmixDomainType.Customer, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Customer.Name)), BestmixToken.UILabel_BatchProcessingIngredientPricelistCustomerPrices, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Customer.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices.Name)
            {
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientPricelistOverlayPricesProcessingViewModel<ListSite>(sharedConfiguration, BestmixDomainType.Site, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Site.Name)), BestmixToken.UILabel_BatchProcessingIngredientPricelistSitePrices, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Site.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientBasePrices.Name)
            {
                // Base prices use two-part keys with no overlay name. Their stored settings
                // therefore stay separate from the customer-price and site-price keys, which add a
                // third part.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientPricesProcessingViewModel(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name)), BestmixToken.UILabel_BatchProcessingIngredientPricelistPrices, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis.Name)
            {
                // Customer analysis follows the same three-value pattern as the overlay price
                // branches, using Ingredient and Nutrient as the key pair.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientOverlayAnalysisProcessingViewModel<ListCustomer>(sharedConfiguration, BestmixDomainType.Customer, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name)), BestmixToken.UILabel_BatchProcessingIngredientCustomerAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis.Name)
            {
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientOverlayAnalysisProcessingViewModel<ListSite>(sharedConfiguration, BestmixDomainType.Site, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name)), BestmixToken.UILabel_BatchProcessingIngredientSiteAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis.Name)
            {
                // Base analysis uses the two-part Ingredient and Nutrient keys, without the
                // overlay part used by the two branches above.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientAnalysisProcessingViewModel(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name)), BestmixToken.UILabel_BatchProcessingIngredientAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientsParameterValues.Name)
            {
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new IngredientParameterProcessingViewModel(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Parameter.Name)), BestmixToken.UILabel_BatchProcessingIngredientParameterValues, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Parameter.Name, BestmixDomainType.Site.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters.Name)
            {
                // The production-parameter view model is built from the shared configuration
                // alone, with no processing-page key. Only the wrapper key is built, with
                // ProductionProperties passed through the named overlayTypeName argument.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new ProductionParametersProcessingViewModel<Ingredient>(sharedConfiguration), BestmixToken.UILabel_BatchProcessingIngredientsProductionParameters, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Ingredient.Name, BestmixDomainType.Site.Name, overlayTypeName: BestmixConfigurationCustomType.ProductionProperties.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters.Name)
            {
                // Differs from the ingredient branch above only in the Recipe type argument and
                // the Recipe domain name in the wrapper key.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new ProductionParametersProcessingViewModel<Recipe>(sharedConfiguration), BestmixToken.UILabel_BatchProcessingRecipesProductionParameters,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Recipe.Name, BestmixDomainType.Site.Name, overlayTypeName: BestmixConfigurationCustomType.ProductionProperties.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingRecipesDetail.Name)
            {
                // Formula detail uses a wizard key built from one domain name instead of a
                // processing-page key. The wrapper key is also built from that single name.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new FormulaDetailProcessingViewModel<ListRecipe, ListRecipeTemplate>(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name)), BestmixToken.UiLabel_BatchProcessingRecipesDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Recipe.Name)), true, this);
            }
            else if (composedtypename == BestmixConfigurationComposedType.BatchProcessingRationsDetail.Name)
            {
                // Same construction as the recipe branch, with the ration list types and the
                // Ration domain name.
                await DialogProvider.ShowWindow(new ProcessingWrapperDialogViewModel(new FormulaDetailProcessingViewModel<ListRation, ListRationTemplate>(sharedConfiguration, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ration.Name)), BestmixToken.UiLabel_BatchProcessingRationsDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWrapperWindow(BestmixDomainType.Ration.Name)), true, this);
            }
            else
            {
                // Reached for any composed type name not listed above, including null or an empty
                // name.
                await NotYetImplementedAsync();
            }
        }

        /// <summary>
        /// Stores the name of the option just added in the settings tab. Entity and Entity.Settings
        /// must be non-null here, because nothing guards the assignment.
        /// </summary>
        private void settingsTab_OnSelectViaOptionEditViewEntityAdded(string optionName)
        {
            Entity.Settings.SelectViaOptionMainName = optionName;
        }

        /// <summary>
        /// Sends the Ids of the selected entities to the shared function; for example, selecting
        /// entities with Ids 4 and 9 sends the int list 4, 9. The null checks run only after that
        /// await. Only the collection as it stands once the function completes gets the translated
        /// types, and any null link in the chain ends the handler without changes.
        /// </summary>
        private async void settingsTab_MaterialEvaluationIngredients_OnAddEditedCallback(EntitiesSelectedEventArgs args)
        {
            await ExecuteSharedFunction(SharedFunction.AddIdsToMaterialEvaluationIngredientsObjectCollection, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            if (Entity?.Settings?.MaterialEvaluationIngredientCollection is null) return;

            // Every item receives the same list instance, matching what the single-item handlers
            // further down assign.
            Entity.Settings.MaterialEvaluationIngredientCollection.ForEach(x => x.TranslatedMaterialTypes = this.TranslatedMaterialEvaluationConstraintTypes);
        }

        private void settingsTab_OnSelectViaOption2EditViewEntityAdded(string optionName)
        {
            // Same assignment pattern as the main option, for the second option slot; slots three
            // to five follow below.
            Entity.Settings.SelectViaOption2Name = optionName;
        }

        private void settingsTab_OnSelectViaOption3EditViewEntityAdded(string optionName)
        {
            Entity.Settings.SelectViaOption3Name = optionName;
        }

        private void settingsTab_OnSelectViaOption4EditViewEntityAdded(string optionName)
        {
            Entity.Settings.SelectViaOption4Name = optionName;
        }

        private void settingsTab_OnSelectViaOption5EditViewEntityAdded(string optionName)
        {
            Entity.Settings.SelectViaOption5Name = optionName;
        }

        /// <summary>
        /// Gives a newly added item the same translated list that bulk-added items receive.
        /// </summary>
        private void settingsTab_OnMaleRecipeAdded(MaterialEvaluationIngredient x)
        {
            x.TranslatedMaterialTypes = this.TranslatedMaterialEvaluationConstraintTypes;
        }

        /// <summary>
        /// Identical to the handler above. It is kept separate because each is wired to its own
        /// settings-tab event.
        /// </summary>
        private void settingsTab_OnMaterialEvaluationIngredientAdded(MaterialEvaluationIngredient x)
        {
            x.TranslatedMaterialTypes = this.TranslatedMaterialEvaluationConstraintTypes;
        }
        /// <summary>
        /// Returns the names of the fields that belong to a tab so validation can be mapped to that
        /// tab. The General tab combines the bound fields of the header and general form contexts.
        /// Indices with no case get an empty list. The Translations case returns null, not an empty
        /// list, when its view model is null, so callers must handle both results.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext, GeneralFormContext),
                TabIndexSettings => ConfigurationSettingsViewModel.GetFieldsForValidation(),
                TabIndexTranslations => ConfigurationTranslationItemViewModel?.GetFieldsForValidation(),
                _ => []
            };
        }

        /// <summary>
        /// Created once per instance with both constructor flags set to false.
        /// </summary>
        ConfigurationCrossReferenceTableViewModel configurationCrossReferenceTableViewModel = new(false, false);
        /// <summary>
        /// Created eagerly with the instance, so it exists before any tab is shown.
        /// </summary>
        private ConfigurationTranslationItemViewModel _configurationTranslationItemViewModel = new();
    }
}
