/*
 * Builds the batch-processing wizards for ingredient allergens, product parameter values, product
 * detail, ration detail and ration copy-to-sites, and supplies the menu buttons that start these
 * and other ration wizards. Most wizard methods load the configurations for one composed
 * configuration type, choose a default from the ids in _selectedItemIds, and build permission
 * filters. They then assemble an ordered page list: configuration selection first, entity
 * selection pages bound to configuration object indexes next, and the processing page last. All
 * pages receive the same _sharedState object, and the two product wizards replace it with a fresh
 * SharedProductsConfiguration before building their pages. The button methods wrap the wizard
 * methods in async commands whose visibility follows function permissions.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAllergens;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products.Detail;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products.ParameterValues;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf {
    /// <summary>
    /// This helper class is used when a wizard was created for the combination of a business module and 
    /// a batch processing configuration. Currently the showing only of the wizard is put in this class.
    /// If also the building of the wizard is put in this class, only a change of the configuration is
    /// required when another configuration is implemented in that business module.
    /// </summary>
    public partial class BatchProcessingPerfWizardHelper {
        #region Ingredients

        /// <summary>
        /// Execute Ingredient AllergensWizard
        /// </summary>
        private async Task ShowIngredientAllergensWizard() {
            // Loads every configuration of the combined ingredients-and-allergens type so that the
            // first page can offer them as choices.
            var configurations = await ConfigurationHelper.GetConfigurations( BestmixConfigurationComposedType.BatchProcessingIngredientsAllergens ); // configuratons of  Ingredients and Allergens together
            // Wraps the ids selected in the calling view so that the default configuration and the
            // configuration page can both take the current selection into account.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration( _selectedItemIds ); // the selected ingredientIds
            // The default is resolved from the same composed type and selection as the list above,
            // so the preselected entry is one of the offered configurations.
            var selectedConfig = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy( this._viewModelBase, BestmixConfigurationComposedType.BatchProcessingIngredientsAllergens, selectedEntitiesForConfiguration ); // default config when ingredient or recipes are chosen
            // Ingredients are filtered on update permission, matching the Update permission given
            // to the ingredient selection page below.
            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>( EntityPermission.Update );
            // Allergens only need read permission, which matches the Read permission of their
            // selection page.
            var allergensFilter = FilterHelper.CreateFilter<ListAllergen>( EntityPermission.Read );

            // Unlike the product wizards, this method does not create a new shared state, so the
            // pages work on whatever object _sharedState currently holds. The ingredient page is
            // bound to ConfigurationObjectIndex.Main and the allergen page to Index2, in the same
            // order as the two domain names in the setting keys.
            var pages = new List<IWizardPageViewModel>()
                           {
                               new SelectConfigurationPerfViewModel( _sharedState, selectedConfig, configurations, selectedEntitiesForConfiguration,
                                                                     UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing( BestmixDomainType.Ingredient.Name,
                                                                                                                                BestmixDomainType.Allergen.Name ), this._wizardOwner.TabManager ),
                               new SelectWithListControlPerfViewModel<ListIngredient>( _sharedState, ConfigurationObjectIndex.Main,
                                                                                            EntityPermission.Update, true, null, ingredientFilter ),
                               new SelectWithListControlPerfViewModel<ListAllergen>( _sharedState, ConfigurationObjectIndex.Index2,
                                                                                            EntityPermission.Read, true, null, allergensFilter ),
                               new IngredientAllergensProcessingViewModel( _sharedState )
                           };
            // The generic argument names the processing page type, which is also the last page in
            // the list. The user-setting key is built from the ingredient and allergen domain
            // names.
            await this.ShowWizard<IngredientAllergensProcessingViewModel>( pages, BestmixToken.UiLabel_BatchProcessingIngredientsAllergens, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard( BestmixDomainType.Ingredient.Name, BestmixDomainType.Allergen.Name ) );
        }

        #endregion

        #region Products

        /// <summary>
        /// This value is read when the product buttons are built, so it decides whether the
        /// parameter-values button is visible at that moment.
        /// </summary>
        public bool HasFunctionProductsBatchProcessingParameterValues => this.Permissions.HasFunctionPermission( BestmixFunctionPermission.ProductFunction_BpParameterValues );
        /// <summary>
        /// This value controls the visibility of the product detail button in the same way, as a
        /// value captured when the buttons are built.
        /// </summary>
        public bool HasFunctionProductsBatchProcessingDetail => this.Permissions.HasFunctionPermission( BestmixFunctionPermission.ProductFunction_BpDetailProducts );

        /// <summary>
        /// Gets the ProductsButtons for BP.
        /// </summary>
        public NorrorelMenuItemCollection GetProductsBatchProcessingButtons() {
            // Each button's command is an async lambda, so a wizard only starts when the button is
            // invoked and not while the collection is being built.
            var buttons = new NorrorelMenuItemCollection();
            // Visibility is passed as a bool evaluated now; a permission change after this call is
            // not reflected unless the buttons are rebuilt.
            buttons.Add( new NorrorelMenuButton( BestmixToken.UiLabel_ParameterValues, BestmixImage.Parameter, this.CommandBuilder.CreateAsync( () => ShowProductParameterValuesWizardAsync() ) ).WithIsVisible( this.HasFunctionProductsBatchProcessingParameterValues ) );
            buttons.Add( new NorrorelMenuButton( BestmixToken.UiLabel_Detail, BestmixImage.Product, this.CommandBuilder.CreateAsync( () => ShowDetailProductsWizardAsync() ) ).WithIsVisible( this.HasFunctionProductsBatchProcessingDetail ) );
            return buttons;
        }

        /// <summary>
        /// Parameter Values
        /// </summary>
        public async Task ShowProductParameterValuesWizardAsync() {
            // A new shared state is created on every call, so selections from a previous run of
            // any wizard do not carry over into the pages built below.
            _sharedState = new SharedProductsConfiguration();
            // Loads the configurations for the product parameter-values composed type; the recipe,
            // product and parameter pages below map onto its Main, Index2 and Index3 objects.
            var configurations = await ConfigurationHelper.GetConfigurations( BestmixConfigurationComposedType.BatchProcessingProductsParameterValues );
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration( _selectedItemIds );
            // The default configuration is chosen from the currently selected ids, in the same way
            // as in the other wizards.
            var selectedConfig = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy( this._viewModelBase, BestmixConfigurationComposedType.BatchProcessingProductsParameterValues, selectedEntitiesForConfiguration );
            var recipeFilter = FilterHelper.CreateFilter<ListRecipe>( EntityPermission.Read );
            var productFilter = FilterHelper.CreateFilter<ListProduct>( EntityPermission.Update );
            // The three conditions are combined with And, so a parameter is listed only when it
            // has read permission, is not a table parameter and is not a report parameter. For
            // example, a readable report parameter fails the last condition and is excluded.
            var parameterFilter = new NorrorelFilter<ListParameter>( NorrorelBooleanOperator.And, new NorrorelFilter<ListParameter>( d => d.HasReadPermission, true ),
                                                                          new NorrorelFilter<ListParameter>( p => p.DomainSubTypeName, NorrorelFilterOperator.NotEqual, BestmixParameterType.TableParameter ),
                                                                          new NorrorelFilter<ListParameter>( p => p.IsReportParameter, false ) );
            // Recipes are selected with read permission only, while products need update
            // permission. This matches the products being the entities the processing page
            // changes.
            var pages = new List<IWizardPageViewModel>()
                           {
                               new SelectConfigurationPerfViewModel( _sharedState, selectedConfig, configurations, selectedEntitiesForConfiguration,
                                                                     UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing( BestmixDomainType.Recipe.Name,
                                                                                                                                               BestmixDomainType.Parameter.Name ), this._wizardOwner.TabManager ),
                               new SelectRecipesPerfViewModel( _sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, null, recipeFilter ),
                               new SelectProductsPerfViewModel(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, null, productFilter, null, null, true, false, null, null, false, true),
                               new SelectWithListControlPerfViewModel<ListParameter>( _sharedState, ConfigurationObjectIndex.Index3,
                                                                                            EntityPermission.Read, true, null, parameterFilter ),
                               new ProductParameterValuesProcessingPerfViewModel( _sharedState )
                           };
            // The wizard title comes from the composed type's display token, and the settings key
            // is built from the recipe and product domain names.
            await this.ShowWizard<ProductParameterValuesProcessingPerfViewModel>( pages, BestmixConfigurationComposedType.BatchProcessingProductsParameterValues.DisplayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard( BestmixDomainType.Recipe.Name, BestmixDomainType.Product.Name ) );
        }

        /// <summary>
        /// Follows the same pattern as the parameter-values wizard. It replaces the parameter page
        /// with a settings page, so the configuration is made up of recipes (Main) and products
        /// (Index2) only.
        /// </summary>
        public async Task ShowDetailProductsWizardAsync() {
            // Starts from a fresh shared state so that earlier wizard runs do not leak selections
            // into this one.
            _sharedState = new SharedProductsConfiguration();
            var configurations = await ConfigurationHelper.GetConfigurations( BestmixConfigurationComposedType.BatchProcessingProductsDetail );
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration( _selectedItemIds );
            var selectedConfig = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy( this._viewModelBase, BestmixConfigurationComposedType.BatchProcessingProductsDetail, selectedEntitiesForConfiguration );
            var recipeFilter = FilterHelper.CreateFilter<ListRecipe>( EntityPermission.Read );
            var productFilter = FilterHelper.CreateFilter<ListProduct>( EntityPermission.Update );
            // The settings page sits between product selection and processing, so the settings are
            // gathered after the entities are chosen and before processing starts.
            var pages = new List<IWizardPageViewModel>()
                        {
                            new SelectConfigurationPerfViewModel( _sharedState, selectedConfig, configurations, selectedEntitiesForConfiguration,
                                                                  UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing( BestmixDomainType.Recipe.Name,
                                                                                                                                            BestmixDomainType.Product.Name ), this._wizardOwner.TabManager ),
                            new SelectRecipesPerfViewModel( _sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, null, recipeFilter ),
                            new SelectProductsPerfViewModel(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, null, productFilter, null, null, true, false, null, null, false, true),
                            new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings, null, null, null ),
                            new ProductsDetailProcessingPerfViewModel( _sharedState )
                        };
          // Opens the detail wizard with its processing page type, the composed type's display
          // token and a recipe/product settings key.
          await this.ShowWizard<ProductsDetailProcessingPerfViewModel>( pages, BestmixConfigurationComposedType.BatchProcessingProductsDetail.DisplayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard( BestmixDomainType.Recipe.Name, BestmixDomainType.Product.Name ) );
        }

        #endregion

        #region Rations

        /// <summary>
        /// Gets the ration buttons. Used in BP-view.
        /// </summary>
        public NorrorelMenuItemCollection GetRationBatchProcessingButtons() {
            // Each ration button checks its own function permission once, when the collection is
            // built.
            var buttons = new NorrorelMenuItemCollection();
            buttons.Add( new NorrorelMenuButton( BestmixToken.UiLabel_Detail, BestmixImage.Ration, this.CommandBuilder.CreateAsync( () => ShowRationDetailWizard() ) ).WithIsVisible( this.Permissions.HasFunctionPermission( BestmixFunctionPermission.RationFunction_BpDetail ) ) );
            // This button and the ones after it start wizard methods that are not part of this
            // file; this method only wires them up with permission-based visibility.
            buttons.Add( new NorrorelMenuButton( BestmixToken.Button_Composition, BestmixImage.ChangeComposition, this.CommandBuilder.CreateAsync( () => ShowRationChangeComposition() ) ).WithIsVisible( Permissions.HasFunctionPermission( BestmixFunctionPermission.RationFunction_BpComposition ) ) );
            buttons.Add( new NorrorelMenuButton( BestmixToken.Button_CopyToSites, BestmixImage.CopyToAnotherSite, this.CommandBuilder.CreateAsync( () => ShowRationCopyToSitesWizard() ) ).WithIsVisible( Permissions.HasFunctionPermission( BestmixFunctionPermission.RationFunction_BpCopyToSites ) ) );
            buttons.Add( new NorrorelMenuButton( BestmixToken.Button_NutrientConstraints, BestmixImage.NutrientConstraints, this.CommandBuilder.CreateAsync( () => ShowRationChangeNutrientConstraintsWizard() ) ).WithIsVisible( Permissions.HasFunctionPermission( BestmixFunctionPermission.RationFunction_BpNutrientConstraints ) ) );
            buttons.Add( new NorrorelMenuButton( BestmixToken.Button_Equations, BestmixImage.Equation, this.CommandBuilder.CreateAsync( () => ShowRationsEquationWizard() ) ).WithIsVisible( Permissions.HasFunctionPermission( BestmixFunctionPermission.RationFunction_BpEquations ) ) );
            return buttons;
        }

        /// <summary>
        /// Ration detail wizard
        /// </summary>
        private async Task ShowRationDetailWizard() {
            // A single lock helper is used for the whole wizard run: it is handed to the ration
            // selection page and released when the wizard returns.
            var entityLockHelper = new EntityLockHelper();
            // The lock group is created with an empty entity collection, and the task is not
            // awaited yet. This lets the configuration loading below run while the lock group is
            // being created.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc( EntityLockActionType.BatchProcessing, [], this._viewModelBase );
            // The composed type for formula detail is derived from the ration domain name, so the
            // configurations below apply to rations.
            var configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeFormulaDetail( BestmixDomainType.Ration.Name );
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration( _selectedItemIds );
            var configurations = await ConfigurationHelper.GetConfigurations( configurationComposedType ); // configuratons of  rations and Recipes together
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy( this._viewModelBase, configurationComposedType, selectedEntitiesForConfiguration ); // default config when ration or recipes are chosen
            // Builds a ration filter based on update permission, with an extra true argument. The
            // selection page below itself requests Read permission and uses this filter.
            var formulaFilter = FilterHelper.CreateFilter<ListRation>( EntityPermission.Update, true);
            // The lock group must exist before the pages are built, because the ration selection
            // page receives the lock helper.
            await tryCreateLockGroupTask;
            // The pages share _sharedState without resetting it here. The settings page collects
            // actions between ration selection and processing.
            var pages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel( _sharedState,
                                                     defaultConfiguration,
                                                     configurations,
                                                     selectedEntitiesForConfiguration,
                                                     UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing( BestmixDomainType.Ration.Name ),
                                                     this._wizardOwner.TabManager ),
                new SelectWithListControlPerfViewModel<ListRation>( _sharedState,
                                                ConfigurationObjectIndex.Main,
                                                EntityPermission.Read, false, filter: formulaFilter, entityLockHelper: entityLockHelper),
                new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheActions, null, null, null ),
                new RationDetailProcessingViewModel(_sharedState),
            };
            // Awaiting the wizard keeps the lock group alive for as long as the wizard is open.
            await this.ShowWizard<RationDetailProcessingViewModel>( pages, BestmixToken.UiLabel_BatchProcessingRationsDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard( BestmixDomainType.Ration.Name ) );
            // Releases the lock group once the awaited wizard call has completed.
            await entityLockHelper.UnlockEntityGroup();
        }

        /// <summary>
        /// Execute Ration Copy To Sites Wizard
        /// </summary>
        private async Task ShowRationCopyToSitesWizard() {
            // Delegates to the generic formula copy-to-sites wizard for rations, passing a title
            // token and a selector that reads the display value of the copied entity's ration
            // template.
            await ShowFormulaCopyToSitesWizard<ListRation, Ration>( BestmixToken.UiLabel_BatchProcessingRationsCopyToSites, x => x.CopiedEntity.RationTemplate.DisplayValue );
        }

        #endregion Rations
    }
}
