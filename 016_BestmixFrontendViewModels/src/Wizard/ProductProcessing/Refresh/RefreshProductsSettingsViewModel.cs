/*
 * Runs the settings page of a product-refresh wizard. It builds a form over the wizard's
 * Configuration, reacts to edits of the post-processing configuration, price list, target-value
 * flag and tags, and writes the results into the shared refresh state that other pages read.
 * OnInitialized builds the form and validator, and OnActivated must follow it, because it binds
 * Configuration to the shared one and subscribes the validator. UpdateState then resynchronises
 * active products, post-processing flags and the price list. Evaluate and Reevaluate derive the
 * Errors list from the shared state, so they give current results only after UpdateState or the
 * change handlers have run.
 */
using System.Linq.Expressions;
using System.Text.Json.Nodes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh
{
    public class RefreshProductsSettingsViewModel : WizardPageViewModelBase
    {
        private INorrorelFormContext _refreshProductsSettingsFormContext;
        private IValidator _validator;
        /// <summary>
        /// Held as the interface, but the constructor takes the concrete SharedRefreshProductsInfo.
        /// </summary>
        private readonly ISharedRefreshProductsInfo _sharedState;
        private ApplicationSettings _applicationSettings;
        /// <summary>
        /// Read from the application settings on each access; it decides whether the tag field is
        /// added to the form.
        /// </summary>
        private bool ShowTags => _applicationSettings.UseTags;
        
        private Configuration _configuration;
        
        public Configuration Configuration
        {
            get => _configuration;
            private set
            {
                // Equal values are ignored, so assigning the same configuration raises no change
                // notification.
                if (Equals(_configuration, value)) return;
                _configuration = value;
                OnPropertyChanged();
            }
        }
        
        public RefreshProductsSettingsViewModel(SharedRefreshProductsInfo sharedState)
        {
            _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
            // Built in the constructor from ClientContext, so ShowTags and the default tag folder
            // id are usable as soon as the form is created.
            _applicationSettings = new ApplicationSettings(ClientContext);
            Header = HeaderToken;
        }
        
        public NorrorelTranslateToken HeaderToken => BestmixToken.UiLabel_Settings;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Settings;

        public INorrorelFormContext RefreshProductsSettingsFormContext
        {
            get => _refreshProductsSettingsFormContext;
            private set
            {
                if (Equals(_refreshProductsSettingsFormContext, value)) return;
                _refreshProductsSettingsFormContext = value;
                OnPropertyChanged();
            }
        }
        
        public override async Task OnInitialized()
        {
            RefreshProductsSettingsFormContext = await CreateRefreshProductsSettingsFormContext();
            // Because of ??=, the validator is created once even if OnInitialized runs again.
            // OnActivated and OnLeave call it without a null check, so this must have run first.
            _validator ??= new ConfigurationValidator(this, await ApiClient.GetListObjects<ListParameter>(), true);
        }
        
        public override Task OnActivated()
        {
            // The validator is subscribed only when a different shared configuration arrives, not
            // on every activation. Blocked list objects are removed from the shared configuration
            // each time the page activates.
            if (Configuration != _sharedState.Configuration)
            {
                Configuration = _sharedState.Configuration;
                _validator.Subscribe(Configuration, SubscriptionMode.SubscribeForLatestVersion);
            }
            
            return ConfigurationHelper.RemoveBlockedListObjects(_sharedState.Configuration, this);
        }
        
        private async Task<INorrorelFormContext> CreateRefreshProductsSettingsFormContext()
        {
            var ctx = new NorrorelFormContext<Configuration>();

            // These conditions limit the lookup to public post-processing configurations for
            // recipes with no second domain type. The list is fetched whole and handed to the
            // lookup together with this filter.
            var configurationFilter = new NorrorelFilter<ListConfiguration>();
            configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ConfigurationTypeName, NorrorelFilterOperator.Equals, BestmixConfigurationType.PostProcessing.Name);
            configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName, NorrorelFilterOperator.Equals, BestmixDomainType.Recipe.Name);
            configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainType2Name, NorrorelFilterOperator.IsNull);
            configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsPublic, NorrorelFilterOperator.Equals, true);
            var configurationList = await ApiClient.GetListObjects<ListConfiguration>();
            
            // This is a required field bound to Settings.PostProcessingRecipesConfiguration; edits
            // go through OnPostProcessingConfigurationChanged.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_PostProcessingConfiguration,
                x => x.Settings.PostProcessingRecipesConfiguration, configurationList, configurationFilter, null,
                OnPostProcessingConfigurationChanged)
                .WithIsRequired(true);
            
            // The price list field exists only when ShowPrices is set, and its filter is built for
            // read permission.
            if (ShowPrices)
            {
                var pricelistFilter = FilterHelper.CreateFilter<ListIngredientPricelist>(EntityPermission.Read);
                var pricelistList = await ApiClient.GetListObjects<ListIngredientPricelist>();
                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Pricelist,
                    x => x.Settings.PriceList, pricelistList, pricelistFilter, null, OnPricelistChanged);
            }

            ctx.AddFieldCheckBox(BestmixToken.Field_UseTargetValuesFromRecipe,
                x => x.Settings.UseTargetValuesFromRecipe, UseTargetValuesFromRecipeChanged);
            
            if (ShowTags)
            {
                // All tags are stored in shared state, so the combo's code source and the edit
                // handler work from the same list.
                _sharedState.SharedProductTags.AllTags = await ApiClient.GetListObjects<ListTag>();
	            
                // The user's folder setting is stored as JSON and falls back to the application
                // default. If both are null, the create permission is checked against folder 0.
                var settingProductTagFolderId = ((IUserSettingsVault)UserSettingsService.Data)
                    .GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name)?
                    .FromJson<int?>();
	                
                var productTagFolderId = settingProductTagFolderId ?? _applicationSettings.DefaultProductTagFolderId;
	            
                var hasPermission = Permissions.HasDataPermission(new Tag { FolderId = productTagFolderId ?? 0 }, EntityPermission.Create);
                
                // Creating new tags needs both create permission on the Tag domain type and create
                // permission for a tag in the chosen folder.
                ctx.AddFieldTokenEditComboBox(BestmixDomainType.Tag.TranslateTokenPlural,
                        x => x.Settings.SharedLinkedTags, DisplayWidth.Pixel_600,
                        () => _sharedState.SharedProductTags.AllTagCodes, 
                        x => SharedProductTagsViewModelHelper.OnTagEdited(x, _sharedState.SharedProductTags.AllTags, _sharedState.SharedProductTags.LinkedTags))
                    .WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Tag, EntityPermission.Create) & hasPermission);
            }

            // A lambda is used because OnActivated replaces Configuration after the form is built,
            // and the form must read the current instance.
            ctx.DynamicEntity = () => Configuration;
            
            return ctx;
        }
        
        private async Task OnPostProcessingConfigurationChanged(ListConfiguration postProcessingConfiguration)
        {
            // The id becomes null when the lookup is cleared. UpdatePostProcessingConfiguration
            // then loads or clears the shared flags, and Reevaluate only drops errors that are now
            // resolved.
            Configuration.Settings.PostProcessingRecipesConfigurationId = postProcessingConfiguration?.Id;
            await UpdatePostProcessingConfiguration();
            Reevaluate();
        }
        
        private Task OnPricelistChanged(ListIngredientPricelist pricelist)
        {
            // This handler does not call Reevaluate, so the customer-mismatch error changes only
            // at the next Evaluate or post-processing edit.
            Configuration.Settings.PriceListId = pricelist?.Id;
            UpdateIngredientPricelist();
            return Task.CompletedTask;
        }

        private Task UseTargetValuesFromRecipeChanged(bool useTargetValuesFromRecipe)
        {
            Configuration.Settings.UseTargetValuesFromRecipe = useTargetValuesFromRecipe;
            return Task.CompletedTask;
        }

        public override async Task UpdateState()
        {
            // The entity ids of the first object collection are used as product master ids.
            var productMasterIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
            
            // A reload happens only when some selected master is missing from the map. For
            // example, with map {1,2,3} and selection {2,3}, only 1 is removed and nothing is
            // fetched. Selection {2,4} fetches, because 4 is missing. A selected master with no
            // active version is never in the map, so it causes a fetch on every call.
            if (productMasterIds.Except(_sharedState.ActiveProductByProductMasterId.Keys).Any())
            {
                await SyncProducts(productMasterIds.ToHashSet());
            }
            else
            {
                // ToList materialises the ids first, so removing keys does not modify the
                // dictionary while Except is still enumerating it.
                var productMasterIdsToRemove = _sharedState.ActiveProductByProductMasterId.Keys
                    .Except(productMasterIds)
                    .ToList();
                
                productMasterIdsToRemove.ForEach(pmId => _sharedState.ActiveProductByProductMasterId.Remove(pmId));
            }
            
            await UpdatePostProcessingConfiguration();
            UpdateIngredientPricelist();
            var useTargetValuesFromRecipe = _sharedState.Configuration.Settings.UseTargetValuesFromRecipe;
            
            // The shared flag is written only when its value differs.
            if (_sharedState.UseTargetValuesFromRecipe != useTargetValuesFromRecipe)
            {
                _sharedState.UseTargetValuesFromRecipe = useTargetValuesFromRecipe;
            }
        }

        /// <summary>
        /// ToDictionary needs at most one active version per master id; a duplicate key throws.
        /// </summary>
        private async Task SyncProducts(HashSet<int> productMasterIds)
        {
            // Rebuilds the map from scratch: only the active version per product
            // master is kept, keyed by its master id, so a master with no active version drops out
            // of the map.
            _sharedState.ActiveProductByProductMasterId = (await ApiClient.GetListObjects<ListProduct>())
                .Where(product => product.ActiveVersion && productMasterIds.Contains(product.ProductMasterId))
                .ToDictionary(product => product.ProductMasterId);
        }

        private async Task UpdatePostProcessingConfiguration()
        {
            var postProcessingConfigurationId = _sharedState.Configuration.Settings.PostProcessingRecipesConfigurationId;

            // A sync runs only when an id is set, it differs from the loaded configuration, and
            // the lookup object is readable. Its own Id is the one fetched. When the id is set but
            // unchanged or unreadable, the previous shared state is kept.
            if (postProcessingConfigurationId.HasValue 
                && _sharedState.PostProcessingConfiguration?.Id != postProcessingConfigurationId
                && _sharedState.Configuration.Settings.PostProcessingRecipesConfiguration is {HasReadPermission: true, Id: var id})
            {
                await SyncPostProcessingConfigurations(id);
            }
            else if (!postProcessingConfigurationId.HasValue)
            {
                ClearConfigurationData();
            }
        }
        
        private async Task SyncPostProcessingConfigurations(int postProcessingRecipesConfigurationId)
        {
            // If the fetch returns null, the flags are cleared as if no configuration were chosen.
            var postProcessingConfiguration = await ApiClient.Get<Configuration>(postProcessingRecipesConfigurationId);

            if (postProcessingConfiguration == null)
            {
                ClearConfigurationData();
            }
            else
            {
                // Each flag comes from the first matching action. When the action is absent,
                // SaveProducts defaults to true and the other flags default to false.
                _sharedState.SaveProducts = postProcessingConfiguration.Settings.PostProcessingActions
                    .FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.SaveProduct)?.IsSelected ?? true;
                _sharedState.GenerateReports = postProcessingConfiguration.Settings.PostProcessingActions
                    .FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.GenerateReports)?.IsSelected ?? false;
                _sharedState.SendProducts = postProcessingConfiguration.Settings.PostProcessingActions
                    .FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.SendProducts)?.IsSelected ?? false;
                _sharedState.GenerateLabels = postProcessingConfiguration.Settings.PostProcessingActions
                    .FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.GenerateLabels)?.IsSelected ?? false;
                _sharedState.SaveProductPrice = postProcessingConfiguration.Settings.PostProcessingActions
                    .FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.SaveProductPrice)?.IsSelected ?? false;

                // The report configuration is fetched again only when its id changes, and it
                // becomes null when the settings carry no report id.
                if (_sharedState.ReportConfiguration?.Id != postProcessingConfiguration.Settings.ReportConfigurationId)
                {
                    _sharedState.ReportConfiguration = postProcessingConfiguration.Settings.ReportConfigurationId.HasValue
                        ? await ApiClient.Get<Configuration>(postProcessingConfiguration.Settings.ReportConfigurationId.Value)
                        : null;
                }
                
                // This is assigned last. The Id check in UpdatePostProcessingConfiguration
                // compares against it, and Evaluate treats it as the sign that a configuration is
                // set.
                _sharedState.PostProcessingConfiguration = postProcessingConfiguration;
            }
        }

        /// <summary>
        /// Resets the action flags and drops the loaded configurations, so Evaluate then reports
        /// that no post-processing configuration is selected.
        /// </summary>
        private void ClearConfigurationData()
        {
            _sharedState.SaveProducts = false;
            _sharedState.GenerateReports = false;
            _sharedState.SendProducts = false;
            _sharedState.SaveProductPrice = false;
            _sharedState.ReportConfiguration = null;
            _sharedState.PostProcessingConfiguration = null;
        }
        
        private void UpdateIngredientPricelist()
        {
            // HasPendingChanges is raised only on a move between no price list and some price
            // list. Going from none to list 3 sets it, as does going from 3 to none. Going from 3
            // to 4 swaps the list without setting it.
            var requireUpdate = false;
            var priceListId = _sharedState.Configuration.Settings.PriceListId;

            if (priceListId.HasValue && _sharedState.IngredientPricelist?.Id != priceListId)
            {
                if (_sharedState.IngredientPricelist == null) requireUpdate = true;
                // The shared price list takes the lookup object stored in the settings, not a
                // freshly fetched one.
                _sharedState.IngredientPricelist = _sharedState.Configuration.Settings.PriceList;
            }
            else if (!priceListId.HasValue)
            {
                if (_sharedState.IngredientPricelist != null) requireUpdate = true;
                _sharedState.IngredientPricelist = null;
            }

            if (requireUpdate)
            {
                _sharedState.HasPendingChanges = true;
            }
        }

        public override Task<bool> EvaluatePage()
        {
            Evaluate();
            // The page is valid only when a full Evaluate leaves no errors.
            return Task.FromResult(!Errors.Any());
        }
        
        private void Evaluate()
        {
            // The list is rebuilt from scratch here, unlike Reevaluate, which only removes
            // entries.
            Errors.Clear();
            
            var postProcessingConfigurationIsSet = _sharedState.PostProcessingConfiguration != null;
            if (!postProcessingConfigurationIsSet)
            {
                Errors.Add(BestmixToken.ErrMsg_BatchProcSelectPostProcConfiguration);
            }
            
            // Errors that depend on the configuration are added only when one is set, so a missing
            // configuration yields a single error.
            if (postProcessingConfigurationIsSet && !_sharedState.SaveProducts)
            {
                Errors.Add(BestmixToken.ErrMsg_SaveProductsNotCheckedInTheSelectedConfiguration);
            }
            
            if (postProcessingConfigurationIsSet && _sharedState.GenerateReports && _sharedState.ReportConfiguration == null)
            {
                Errors.Add(BestmixToken.ErrMsg_NoReportDefinitionInTheSelectedConfiguration);
            }

            // The customer check runs whether or not a post-processing configuration is set.
            if (!ValidateCustomers())
            {
                Errors.Add(BestmixToken.ErrMsg_PricelistCustomerDoesNotMatchProductCustomers);
            }

            if (postProcessingConfigurationIsSet && _sharedState.SaveProductPrice)
            {
                if (!_sharedState.PostProcessingConfiguration.Settings.PostProcessingRecipePricelistId.HasValue)
                {
                    Errors.Add(BestmixToken.ErrMsg_NoRecipePricelistInTheSelectedConfiguration);
                }
            }
        }
        
        /// <summary>
        /// Only errors whose condition is now satisfied are removed; nothing is added. An edit can
        /// therefore clear errors, but new problems appear only at the next EvaluatePage.
        /// </summary>
        private void Reevaluate()
        {
            var postProcessingConfigurationIsSet = _sharedState.PostProcessingConfiguration != null;
            if (Errors.Contains(BestmixToken.ErrMsg_BatchProcSelectPostProcConfiguration) && postProcessingConfigurationIsSet)
            {
                Errors.Remove(BestmixToken.ErrMsg_BatchProcSelectPostProcConfiguration);
            }
            
            if (Errors.Contains(BestmixToken.ErrMsg_SaveProductsNotCheckedInTheSelectedConfiguration) && postProcessingConfigurationIsSet && _sharedState.SaveProducts)
            {
                Errors.Remove(BestmixToken.ErrMsg_SaveProductsNotCheckedInTheSelectedConfiguration);
            }
            
            if (Errors.Contains(BestmixToken.ErrMsg_NoReportDefinitionInTheSelectedConfiguration) && postProcessingConfigurationIsSet && _sharedState.GenerateReports && _sharedState.ReportConfiguration != null)
            {
                Errors.Remove(BestmixToken.ErrMsg_NoReportDefinitionInTheSelectedConfiguration);
            }

            if (Errors.Contains(BestmixToken.ErrMsg_PricelistCustomerDoesNotMatchProductCustomers) && ValidateCustomers())
            {
                Errors.Remove(BestmixToken.ErrMsg_PricelistCustomerDoesNotMatchProductCustomers);
            }

            if (Errors.Contains(BestmixToken.ErrMsg_NoRecipePricelistInTheSelectedConfiguration) && postProcessingConfigurationIsSet && _sharedState.SaveProductPrice)
            {
                if (_sharedState.PostProcessingConfiguration.Settings.PostProcessingRecipePricelistId.HasValue)
                {
                    Errors.Remove(BestmixToken.ErrMsg_NoRecipePricelistInTheSelectedConfiguration);
                }
            }
        }
        
        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            // The validator runs only on forward navigation from the active page. Its result is
            // not used, and base.OnLeave decides the return value.
            if (direction == WizardPageDirection.Forward && IsActive)
            {
                await _validator.Validate(Configuration);
            }

            return await base.OnLeave(direction);
        }

        /// <summary>
        /// True when there is no price list or its customer id is null or not positive. Otherwise
        /// every active product must share that customer. For example, customer 5 with products 5
        /// and 5 passes, while 5 and 7 fails. An empty product map passes.
        /// </summary>
        private bool ValidateCustomers() => !(_sharedState.IngredientPricelist?.CustomerId > 0) ||
                                            _sharedState.ActiveProductByProductMasterId.Values.All(product =>
                                                product.CustomerId == _sharedState.IngredientPricelist.CustomerId);

        public override Task Cleanup()
        {
            // The null-conditional call allows cleanup to run even if OnInitialized never created
            // the validator.
            _validator?.Dispose();
            return base.Cleanup();
        }
    }
}
