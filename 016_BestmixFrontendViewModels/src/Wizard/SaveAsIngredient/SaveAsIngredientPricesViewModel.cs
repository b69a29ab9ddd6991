/*
 * Builds and drives a form for entering an ingredient's price, price list, price mode, and the
 * site or customer for a price overlay. Every field binds to a SaveAsIngredientHelper taken from
 * the shared state, so entered values live in that helper, not here. OnInitialized builds the form
 * once and loads readable price lists, sites and customers from the API. OnActivated resets the
 * helper from the shared ingredient and refreshes price modes, selections and filters. Field
 * visibility, enablement and requirement are lambdas over the helper's flags, so they follow its
 * state without rebuilding the form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient
{
    public class SaveAsIngredientPricesViewModel : WizardPageViewModelBase, IHasFieldErrors
    {
        /// <summary>
        /// Supplies the ingredient, the helper and the overlay-only flag that this page reads.
        /// </summary>
        protected readonly ISharedIngredient _sharedState;

        /// <summary>
        /// Computed once in the constructor and read only when the form is built, so it fixes for
        /// the page's lifetime whether the price field exists at all.
        /// </summary>
        private readonly bool _hasFunctionShowPrices;
        private readonly bool _saveEntireRation;
        private List<BestmixIngredientSaveAs> _priceModes;
        private NorrorelFormContext<SaveAsIngredientPricesViewModel> _formContext;
        private SaveAsIngredientHelper _saveAsIngredientHelper;

        public SaveAsIngredientPricesViewModel(ISharedIngredient sharedState, bool isNewIngredient, double? totalPrice, ListSite entitySite, ListCustomer entityCustomer, Formula formula,
            ListIngredientPricelist entityPriceList, bool savePricesSiteSpecific, int recipeSiteId, bool createCustomerSpecific, bool saveEntireRation = false)
        {
            _sharedState = sharedState;
            SaveAsIngredientHelper = sharedState.SaveAsIngredientHelper;

            DisplayToken = BestmixToken.UiLabel_Prices;
            // && binds tighter than ||, so each formula type is paired with its own permission; a
            // Ration with only the recipe permission gives false, and so does a null formula.
            _hasFunctionShowPrices = formula is Recipe && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices)
                || formula is Ration && Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices)
                || formula is Product && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

            _saveEntireRation = saveEntireRation;
        }

        public List<BestmixIngredientSaveAs> PriceModes
        {
            get => _priceModes;
            set
            {
                // List<T> does not override Equals, so this skips notification only for the same
                // instance; a new list with equal contents still raises PropertyChanged.
                if (Equals(_priceModes, value))
                    return;
                _priceModes = value;
                OnPropertyChanged(nameof(PriceModes));
            }
        }

        public override NorrorelTranslateToken DisplayToken { get; }
        /// <summary>
        /// Cleared by each selection handler before it forwards to the helper.
        /// </summary>
        public virtual NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();

        public NorrorelFormContext<SaveAsIngredientPricesViewModel> FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value))
                    return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        public SaveAsIngredientHelper SaveAsIngredientHelper
        {
            get => _saveAsIngredientHelper;
            set
            {
                if (Equals(_saveAsIngredientHelper, value))
                    return;
                _saveAsIngredientHelper = value;
                OnPropertyChanged(nameof(SaveAsIngredientHelper));
            }
        }


        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Any CustomerId other than -1 forces customer-specific saving; nothing here sets it
            // back to false.
            if (_sharedState.Ingredient.CustomerId != -1)
                SaveAsIngredientHelper.CreateCustomerSpecific = true;

            // Built after the flag above is set, so the form sees the helper's initial state.
            FormContext = await CreateFormContext();
        }

        public override async Task OnActivated()
        {
            // Resets the helper from the current ingredient first, because every later step reads
            // helper state.
            SaveAsIngredientHelper.Initialize(_sharedState.Ingredient);
            PriceModes = SaveAsIngredientHelper.FillPriceModes(_sharedState.OnlyEditOverlayValues);

            // Passes the helper's current price list and price mode back through its own setters,
            // price list first, so dependent helper state is recomputed on each activation.
            await SaveAsIngredientHelper.SetSelectedPriceList(SaveAsIngredientHelper.SelectedPriceList);
            await SaveAsIngredientHelper.SetPriceMode(SaveAsIngredientHelper.SelectedPriceModeName);
            // The price list lookup reads this filter through a lambda, so replacing it here
            // affects the already built form.
            SaveAsIngredientHelper.PriceListFilter = CommonFilters.CreateCustomerFilter<ListIngredientPricelist>(_sharedState.Ingredient, true);
            SaveAsIngredientHelper.DetermineHasAnalysis(_sharedState.Ingredient.AnalysisBase, _saveEntireRation);
            SaveAsIngredientHelper.DetermineNutrientConstraints();
        }

        private async Task<NorrorelFormContext<SaveAsIngredientPricesViewModel>> CreateFormContext()
        {
            NorrorelFormContext<SaveAsIngredientPricesViewModel> ctx = new NorrorelFormContext<SaveAsIngredientPricesViewModel>();

            // Most other fields read SavePrice in their enabled or required lambdas, so a change
            // to this checkbox raises property change notification.
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_SavePrice, vm => vm.SaveAsIngredientHelper.SavePrice, SaveAsIngredientHelper.SavePriceCheckBoxChanged).TriggersOnPropertyChanged = true;
            if (_hasFunctionShowPrices)
            {
                // Decimals come from a user setting stored as JSON; when the key is absent the ?.
                // chain yields null and 2 decimals are used.
                SetPricePostfixToken(ctx
                    .AddFieldNumeric(BestmixToken.Field_Price, vm => vm.SaveAsIngredientHelper.Price, DisplayWidth.S150)
                    .WithNumberOfDecimals(
                        ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2)
                    .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                    .WithDynamicIsEnabled(() => SaveAsIngredientHelper.SavePrice));
            }

            // Only price lists the user may read are offered.
            var filterList = new ApiFilter { { "HasReadPermission", "True" } };
            var pricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(filterList);

            // The fetched list is captured in the closure, so it is loaded once per form build
            // while the filter is re-evaluated. The returned field is stored on the helper.
            SaveAsIngredientHelper.PriceListFieldLookup = ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Pricelist, x => x.SaveAsIngredientHelper.SelectedPriceList, () => pricelists, () => SaveAsIngredientHelper.PriceListFilter, null, OnPriceListSelected)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.PriceListIsEditable)
                .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                .WithDisplayWidth(DisplayWidth.M600);

            // Options are read through a lambda, so the list that OnActivated assigns to
            // PriceModes is what the dropdown offers.
            ctx.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientPrice, x => x.SaveAsIngredientHelper.SelectedPriceModeName, () => PriceModes, SaveAsIngredientHelper.SetPriceMode, DisplayWidth.M300, false)
                .WithDynamicIsEnabled(() => SaveAsIngredientHelper.SavePrice)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.IsPriceModeDropdownDisabled);

            var filter = new ApiFilter { { "HasReadPermission", "True" } };
            // Entries with Id -1 are dropped before permission filtering.
            var sites = (await ApiClient.GetListObjects<ListSite>(filter))
                .Where(site => site.Id != -1).ToList();

            // EntityPermission.Create keeps only sites for which the user may create site price overlays, not
            // just read them.
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), EntityPermission.Create);

            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Site, x => x.SaveAsIngredientHelper.SiteForPriceOverlay, sites, null, null, OnPriceSiteSelected)
                .WithDynamicIsEnabled(() => SaveAsIngredientHelper.SavePrice)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsSiteLookup)
                .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice);

            var customers = (await ApiClient.GetListObjects<ListCustomer>(filter))
                .Where(customer => customer.Id != -1).ToList();

            // Keeps only customers for which the user may create customer price overlays.
            customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(ListIngredientPricelist.CustomerId), EntityPermission.Create);

            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Customer, x => x.SaveAsIngredientHelper.CustomerForPriceOverlay, customers, null, null, OnPriceCustomerSelected)
               .WithDynamicIsEnabled(() => SaveAsIngredientHelper.SavePrice)
               .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsCustomerLookup)
               .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice);

            // Read-only text shown instead of the customer lookup when ShowPriceIsCustomerText is
            // true.
            ctx.AddFieldText(BestmixToken.Field_Customer, vm => vm.SaveAsIngredientHelper.PriceCustomerForEntity, DisplayWidth.M300)
               .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsCustomerText)
               .WithIsReadOnly(true);

            // The binding expressions use the vm => vm... form, so the context needs this view
            // model as its entity.
            ctx.Entity = this;
            return ctx;
        }

        private Task OnPriceListSelected(ListIngredientPricelist ingredientPriceList)
        {
            // Clears errors first so messages from the previous selection do not remain beside the
            // new one.
            FieldErrors.Clear();
            return SaveAsIngredientHelper.SetSelectedPriceList(ingredientPriceList);
        }

        private Task OnPriceCustomerSelected(ListCustomer customer)
        {
            FieldErrors.Clear();
            // Returns the helper's task directly, so the caller awaits the helper's update.
            return SaveAsIngredientHelper.OnPriceCustomerUpdated(customer);
        }

        private Task OnPriceSiteSelected(ListSite site)
        {
            FieldErrors.Clear();
            return SaveAsIngredientHelper.OnPriceSiteUpdated(site);
        }

        private void SetPricePostfixToken(NorrorelFormField<double?> field)
        {
            WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
            // Label is the currency description, " / " and the price weight unit description; with
            // no weight unit, the ?. yields null and the text ends after the slash.
            field.PostfixToken = NorrorelTranslateToken.FromText([$"{workingDataSet.Currency.DescriptionOrNoDescription} / {workingDataSet.PriceWeightUnit?.DescriptionOrNoDescription}"]);
        }
    }


}
