/*
 * Drives the edit screen for a product master. When an entity is opened it loads the master's
 * template, creates the general part once, and then adds or removes the other tab parts according
 * to function permissions and the template's tab settings. It then picks the first tab, records
 * the domain key and recipe id as baselines, and builds a validator. Before a save, a RecipeId
 * that differs from its baseline rebuilds RecipeIds, using recipe versions when the application
 * settings enable them. On save, a changed domain key first updates the codes of linked products.
 * OnInitialized must run before OnAfterEntityOpened and any save, because Wds and the application
 * settings it creates are read there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.Common;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    /// <summary>
    /// Edit view model for ProductMaster; the tab parts, the loaded template and the two saved
    /// baselines make up its shared state.
    /// </summary>
    public class ProductMasterEditViewModel : EditViewModelBase<ProductMaster>
    {
        #region Viewmodels

        /// <summary>
        /// General tab part; created the first time an entity is opened and never removed by this
        /// class, unlike the optional parts below.
        /// </summary>
        private IProductMasterGeneralViewModel _generalViewModel;

        public IProductMasterGeneralViewModel GeneralViewModel
        {
            get => _generalViewModel;
            private set
            {
                // Reference equality check on the same instance skips a redundant PropertyChanged
                // for the bound view.
                if (Equals(_generalViewModel, value))
                {
                    return;
                }

                _generalViewModel = value;
                OnPropertyChanged(nameof(GeneralViewModel));
            }
        }

        /// <summary>
        /// Null whenever the parameters tab is hidden; AddEditViewModelParts creates, registers,
        /// unregisters and clears it.
        /// </summary>
        private IProductMasterParameterViewModel _parameterViewModel;

        public IProductMasterParameterViewModel ParameterViewModel
        {
            get => _parameterViewModel;
            set
            {
                if (Equals(_parameterViewModel, value))
                {
                    return;
                }

                _parameterViewModel = value;
                OnPropertyChanged(nameof(ParameterViewModel));
            }
        }

        private IProductMasterCompositionViewModel _compositionViewModel;

        public IProductMasterCompositionViewModel CompositionViewModel
        {
            get => _compositionViewModel;
            set
            {
                if (Equals(_compositionViewModel, value))
                {
                    return;
                }

                _compositionViewModel = value;
                OnPropertyChanged(nameof(CompositionViewModel));
            }
        }

        private IProductMasterExtraIngredientsViewModel _extraIngredientsViewModel;

        public IProductMasterExtraIngredientsViewModel ExtraIngredientsViewModel
        {
            get => _extraIngredientsViewModel;
            set
            {
                if (Equals(_extraIngredientsViewModel, value))
                {
                    return;
                }

                _extraIngredientsViewModel = value;
                OnPropertyChanged(nameof(ExtraIngredientsViewModel));
            }
        }

        private IProductMasterProductsViewModel _productsViewModel;

        public IProductMasterProductsViewModel ProductsViewModel
        {
            get => _productsViewModel;
            set
            {
                if (Equals(_productsViewModel, value))
                {
                    return;
                }

                _productsViewModel = value;
                OnPropertyChanged(nameof(ProductsViewModel));
            }
        }

        /// <summary>
        /// Only set inside this class, by AddEditViewModelParts; null when the measures tab is
        /// hidden.
        /// </summary>
        private MeasuresViewModel<ProductMaster> _measuresViewModel;

        public MeasuresViewModel<ProductMaster> MeasuresViewModel
        {
            get => _measuresViewModel;
            private set
            {
                if (Equals(_measuresViewModel, value))
                {
                    return;
                }

                _measuresViewModel = value;
                OnPropertyChanged(nameof(MeasuresViewModel));
            }
        }

        private IProductMasterLibraryViewModel _libraryViewModel;

        public IProductMasterLibraryViewModel LibraryViewModel
        {
            get => _libraryViewModel;
            set
            {
                if (Equals(_libraryViewModel, value))
                {
                    return;
                }

                _libraryViewModel = value;
                OnPropertyChanged(nameof(LibraryViewModel));
            }
        }

        #endregion Viewmodels

        /// <summary>
        /// Template of the opened entity, loaded from the API by TemplateId in OnAfterEntityOpened.
        /// </summary>
        private ProductMasterTemplate _productMasterTemplate;

        public ProductMasterTemplate ProductMasterTemplate
        {
            get => _productMasterTemplate;
            private set
            {
                if (Equals(_productMasterTemplate, value))
                {
                    return;
                }

                _productMasterTemplate = value;
                // All six Is…Visible flags are computed from the template, so bindings are told to
                // re-read them whenever it is replaced.
                OnPropertyChanged(nameof(IsParametersVisible));
                OnPropertyChanged(nameof(IsCompositionVisible));
                OnPropertyChanged(nameof(IsExtraIngredientsVisible));
                OnPropertyChanged(nameof(IsProductsVisible));
                OnPropertyChanged(nameof(IsMeasuresVisible));
                OnPropertyChanged(nameof(IsLibraryVisible));
                OnPropertyChanged(nameof(ProductMasterTemplate));
            }
        }

        /// <summary>
        /// Dereferences ProductMasterTemplate.TemplateSettings directly, so it may only be called
        /// after OnAfterEntityOpened has loaded the template.
        /// </summary>
        public List<NorrorelFormTemplateSetting> GetPropertySettings() => TemplateSettingsHelper.GetFormTemplateSettingsForEdit<ProductMasterFormFieldKey>(ProductMasterTemplate.TemplateSettings.ProductMasterIntermediateScreenSettings, BestmixDomainType.ProductMaster);

        /// <summary>
        /// Created in OnInitialized; its DataLanguageId feeds the parameter check in ShowInitialTab
        /// and the validator.
        /// </summary>
        private WorkingDataSet _wds;

        public WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value))
                {
                    return;
                }

                _wds = value;
                OnPropertyChanged(nameof(Wds));
            }
        }

        /// <summary>
        /// Created in OnInitialized and read in OnBeforeEntitySave to decide whether recipe
        /// versions are looked up on the server.
        /// </summary>
        private ApplicationSettings _appSettings;

        private bool _isOpenedFromWithinFormula;

        public bool IsOpenedFromWithinFormula
        {
            get => _isOpenedFromWithinFormula;
            set
            {
                if (_isOpenedFromWithinFormula == value)
                {
                    return;
                }

                _isOpenedFromWithinFormula = value;
                OnPropertyChanged(nameof(IsOpenedFromWithinFormula));
            }
        }

        /// <summary>
        /// Null while no entity is loaded; GetOrCreateUserTemplateKey reads its Id and
        /// DomainTypeName without a null check.
        /// </summary>
        protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

        #region Recipe Version Support

        /// <summary>
        /// Saved domain key for tracking Code/Site changes.
        /// </summary>
        private string SavedDomainKey
        {
            // Baseline compared with Entity.DomainKey in Save to detect a Code or Site change.
            get => _savedDomainKey;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change.
                if (string.Equals(_savedDomainKey, value, System.StringComparison.Ordinal)) return;
                _savedDomainKey = value;
                OnPropertyChanged(nameof(SavedDomainKey));
            }
        }
        private string _savedDomainKey;

        /// <summary>
        /// Saved RecipeId for tracking new recipe versions.
        /// </summary>
        private int? SavedRecipeId
        {
            get => _savedRecipeId;
            set
            {
                // Equals on nullable ints treats two nulls as equal and null versus a value as
                // different.
                if (Equals(_savedRecipeId, value)) return;
                _savedRecipeId = value;
                OnPropertyChanged(nameof(SavedRecipeId));
            }
        }
        private int? _savedRecipeId;

        #endregion Recipe Version Support

        protected override string DetailLine
        {
            get
            {
                // Empty separator, so each string.Join below simply concatenates its pieces.
                var sl = string.Empty;

                // Example: Code "A1" with description "Flour" gives "<b>A1 - Flour</b>".
                var s1 = string.Join(sl, "<b>", Entity.Code + " - " + Entity.DescriptionOrNoDescription, "</b>");
                // With no Site loaded, the null-conditional leaves only the translated label after
                // the bar.
                var s2 = " | " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Entity.Site?.DescriptionOrNoDescription;
                // A CustomerId of -1 drops the customer part entirely; any other id appends the
                // translated label and customer description in italics.
                var s3 = Entity.CustomerId == -1 ? string.Empty : string.Join(sl, "<i>", $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})", "</i>");

                // Example: "<b>A1 - Flour</b> | Site Mill<i> (Customer Acme)</i>" when a site and
                // a customer are set.
                return string.Join(sl, s1, s2, s3);
            }
        }

        /// <summary>
        /// Changing the code needs both the base permission and the code-generation rules for this
        /// domain type.
        /// </summary>
        public override bool AllowChangeCode => base.AllowChangeCode && CodeGenerationHelper.CheckEditDomainObjectCodeRules(Entity, ClientContext, DomainType.Name);

        /// <summary>
        /// The "== true" comparison makes a missing template, settings or tab settings count as
        /// hidden, as in the other flags.
        /// </summary>
        public bool IsParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_Parameters) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.Parameters.Name) == true;

        public bool IsCompositionVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_Composition) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.Composition.Name) == true;

        public bool IsExtraIngredientsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_ExtraIngredients) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.ExtraIngredients.Name) == true;

        public bool IsProductsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_Products) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.Products.Name) == true;

        /// <summary>
        /// Measures additionally requires the Food feature before permission and template settings
        /// are checked.
        /// </summary>
        public bool IsMeasuresVisible => Permissions.HasFeature(BestmixFeature.Food) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_Measures) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.Measures.Name) == true;

        public bool IsLibraryVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterEdit_Tab_Library) && ProductMasterTemplate?.TemplateSettings?.ProductMasterTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.ProductMasterTabKey.Library.Name) == true;

        /// <summary>
        /// Creates the working data set and application settings that later steps rely on.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            Wds = new WorkingDataSet(ClientContext);
            _appSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// A new entity always reports pending changes; the base check only runs for existing
        /// entities.
        /// </summary>
        public override async Task<bool> HasPendingChanges() => Entity?.IsNew == true || await base.HasPendingChanges();

        private async Task<ProductMasterTemplate> GetProductMasterTemplate() => await ApiClient.Get<ProductMasterTemplate>(Entity.TemplateId);

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Loaded before any part is built, because every visibility flag and
            // AddEditViewModelParts depend on it.
            ProductMasterTemplate = await GetProductMasterTemplate();

            // The null check means reopening an entity in the same view model reuses the general
            // part and does not customize the header again.
            if (GeneralViewModel == null)
            {
                GeneralViewModel = new ProductMasterGeneralViewModel();
                AddEditViewModelParts(new List<IEditViewModelPart>
                {
                    GeneralViewModel
                });
                await GeneralViewModel.CustomizeHeaderFormContext(HeaderFormContext);
            }

            // Reconciles the optional parts with the just-loaded template, adding missing ones and
            // removing those now hidden.
            AddEditViewModelParts();
            // Runs after the parts exist, since it activates one of them.
            await ShowInitialTab();

            // Track initial state for recipe version support
            SavedDomainKey = Entity.DomainKey;
            // Both baselines are taken after loading so later comparisons in OnBeforeEntitySave
            // and Save see only user edits.
            SavedRecipeId = Entity.RecipeId;

            // Built last so it receives the loaded template and the data language.
            Validator = new ProductMasterValidator(this, ProductMasterTemplate, Wds.DataLanguageId);
        }

        /// <summary>
        /// Refreshes packaging sets only once the general part has been initialized; otherwise
        /// nothing happens.
        /// </summary>
        public async Task OnRecipeChanged()
        {
            if (GeneralViewModel?.IsInitialized == true)
            {
                await GeneralViewModel.RefreshPackagingSets();
            }
        }

        private async Task ShowInitialTab()
        {
            // Parameter values that fail the template's rules force the parameters tab to open
            // first, ahead of the configured default tab.
            if (IsParametersVisible && !ParameterValuesValidator.AreParametersValidAccordingToTemplate(ProductMasterTemplate, Entity.ParameterValues, Wds.DataLanguageId))
            {
                await ActivateItemAsync(ParameterViewModel);
                return;
            }

            await ActivateDefaultTab();
        }

        private async Task ActivateDefaultTab()
        {
            // Each named tab is opened only when its visibility flag holds; the guarded cases are
            // tried before the fallback group below.
            switch (ProductMasterTemplate.TemplateSettings.ProductMasterTabSettings.DefaultTabName)
            {
                case "General":
                    await ActivateItemAsync(GeneralViewModel);
                    break;

                case "Parameters" when IsParametersVisible:
                    await ActivateItemAsync(ParameterViewModel);
                    break;

                case "Composition" when IsCompositionVisible:
                    await ActivateItemAsync(CompositionViewModel);
                    break;

                case "ExtraIngredients" when IsExtraIngredientsVisible:
                    await ActivateItemAsync(ExtraIngredientsViewModel);
                    break;

                case "Products" when IsProductsVisible:
                    await ActivateItemAsync(ProductsViewModel);
                    break;

                case "Measures" when IsMeasuresVisible:
                    await ActivateItemAsync(MeasuresViewModel);
                    break;

                // A default tab that is configured but hidden falls back to General; a name
                // matching no case, such as "Library", activates nothing here.
                case "Parameters":
                case "Composition":
                case "ExtraIngredients":
                case "Products":
                case "Measures":
                    await ActivateItemAsync(GeneralViewModel);
                    break;
            }
        }

        /// <summary>
        /// For each of the six optional parts: create and register it when visible and absent,
        /// unregister and clear it when hidden and present, and otherwise leave it alone, so
        /// repeated calls change nothing once the state matches.
        /// </summary>
        protected void AddEditViewModelParts()
        {
            if (IsParametersVisible && ParameterViewModel == null)
            {
                ParameterViewModel = new ProductMasterParameterViewModel();
                AddEditViewModelParts([
                    ParameterViewModel
                ]);
            } else if (!IsParametersVisible && ParameterViewModel != null)
            {
                RemoveEditViewModelParts([
                    ParameterViewModel
                ]);
                // Cleared after removal so a later call with the tab visible again builds a fresh
                // instance.
                ParameterViewModel = null;
            }

            if (IsCompositionVisible && CompositionViewModel == null)
            {
                CompositionViewModel = new ProductMasterCompositionViewModel();
                AddEditViewModelParts([
                    CompositionViewModel
                ]);
            } else if (!IsCompositionVisible && CompositionViewModel != null)
            {
                RemoveEditViewModelParts([
                    CompositionViewModel
                ]);
                CompositionViewModel = null;
            }

            if (IsExtraIngredientsVisible && ExtraIngredientsViewModel == null)
            {
                ExtraIngredientsViewModel = new ProductMasterExtraIngredientsViewModel();
                AddEditViewModelParts([
                    ExtraIngredientsViewModel
                ]);
            } else if (!IsExtraIngredientsVisible && ExtraIngredientsViewModel != null)
            {
                RemoveEditViewModelParts([
                    ExtraIngredientsViewModel
                ]);
                ExtraIngredientsViewModel = null;
            }

            if (IsProductsVisible && ProductsViewModel == null)
            {
                ProductsViewModel = new ProductMasterProductsViewModel();
                AddEditViewModelParts([
                    ProductsViewModel
                ]);
            } else if (!IsProductsVisible && ProductsViewModel != null)
            {
                RemoveEditViewModelParts([
                    ProductsViewModel
                ]);
                ProductsViewModel = null;
            }

            if (IsMeasuresVisible && MeasuresViewModel == null)
            {
                // Measures are shown editable, with the measures information section turned off.
                MeasuresViewModel = new MeasuresViewModel<ProductMaster>(showMeasuresInformation: false, isEditable: true);
                AddEditViewModelParts([
                    MeasuresViewModel
                ]);
            } else if (!IsMeasuresVisible && MeasuresViewModel != null)
            {
                RemoveEditViewModelParts([
                    MeasuresViewModel
                ]);
                MeasuresViewModel = null;
            }

            if (IsLibraryVisible && LibraryViewModel == null)
            {
                // The library part gets its grid user-setting key and a ProductMaster origin
                // marker.
                LibraryViewModel = new ProductMasterLibraryValuesViewModel(UserSettingKey.ProductMaster_LibraryValuesGrid, Common.LibraryValuesViewModel.ViewModelOrigin.ProductMaster);
                AddEditViewModelParts([
                    LibraryViewModel
                ]);
            } else if (!IsLibraryVisible && LibraryViewModel != null)
            {
                RemoveEditViewModelParts([
                    LibraryViewModel
                ]);
                LibraryViewModel = null;
            }
        }

        /// <summary>
        /// Example: key name "Grid", template id 7 and domain type "ProductMasterTemplate" yield
        /// "Grid_7_ProductMasterTemplate" in the ProductMaster category, so each template gets its
        /// own setting.
        /// </summary>
        internal NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductMaster, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");

        #region Update Guards for Recipe Version
        /// <summary>
        /// Only sets the flag; the setter raises a notification only when the value actually
        /// changes.
        /// </summary>
        public void OnParameterValueChanged() => ParameterValueChanged = true;

        private bool _parameterValueChanged;

        public bool ParameterValueChanged
        {
            get => _parameterValueChanged;
            set
            {
                if (_parameterValueChanged == value) return;
                _parameterValueChanged = value;
                OnPropertyChanged(nameof(ParameterValueChanged));
            }
        }
        #endregion Update Guards for Recipe Version

        #region Before Entity Save
        public override async Task<bool> OnBeforeEntitySave()
        {
            // A veto from the base stops the save before any recipe work is done.
            if (!await base.OnBeforeEntitySave()) return false;

            // RecipeIds is rebuilt only when RecipeId moved away from the baseline taken on open
            // or after the previous save.
            if (SavedRecipeId != Entity.RecipeId)
            {
                if (Entity.RecipeId != null)
                {
                    if (_appSettings.UseRecipeVersions)
                    {
                        // With recipe versions on, the server returns the list of recipe ids for
                        // the chosen recipe as JSON, which is deserialized into a List<int>.
                        Entity.RecipeIds = (await ApiClient.ExecuteFunction(ApiFunction.GetRecipeIdsForProductMaster, new ProductMaster(), new FunctionArgument().WithInt(Entity.RecipeId.Value))).Result.Json.FromJson<List<int>>();
                    }
                    else
                    {
                        // Without recipe versions the list holds just the selected recipe, e.g.
                        // RecipeId 12 gives [12].
                        Entity.RecipeIds = [Entity.RecipeId.Value];
                    }
                }
                else
                {
                    // Clearing the recipe clears the list.
                    Entity.RecipeIds = [];
                }
                // Moving the baseline forward keeps a second save with the same recipe from
                // repeating the lookup.
                SavedRecipeId = Entity.RecipeId;
            }

            return true;
        }
        #endregion

        #region Save
        public override async Task<bool> Save()
        {
            // When Code or Site changed, refresh linked Products before the save so that the linked Products have their old update timestamp
            // The linked Products can then detect that the master record was updated after the product was last updated and update themselves and their order lines automatically
            if (SavedDomainKey != Entity.DomainKey)
            {
                // Passes the master's Id and its current Code to the server function, before the
                // base save writes the master.
                await ApiClient.ExecuteFunction(ApiFunction.SetCodesForProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(Entity.Id).WithString(Entity.Code));
            }

            // Track initial state for recipe version support
            SavedDomainKey = Entity.DomainKey;

            // The actual persistence is left to the base implementation.
            return await base.Save();
        }
        #endregion Save
    }
}
