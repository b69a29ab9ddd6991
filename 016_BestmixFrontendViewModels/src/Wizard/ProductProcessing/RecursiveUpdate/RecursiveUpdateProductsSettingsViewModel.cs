/*
 * Settings page of the recursive update wizard, shown with the view of the base settings page. On
 * activation it acts only when the shared state has pending changes. It rebinds the settings
 * editor to the shared configuration, rebuilds the ingredient pricelist filter from the customers
 * of the selected ingredients, reinitializes the editor and then clears the flag. EvaluatePage
 * checks that at least one recalculation is chosen and that each choice has its required readable
 * pricelist or configuration. It then leaves a single message in Errors.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;

[UseViewFrom(typeof(SettingsViewModel))]
public sealed class RecursiveUpdateProductsSettingsViewModel : SettingsViewModel
{
    public RecursiveUpdateProductsSettingsViewModel(ISharedConfiguration sharedState) : base(sharedState, BestmixToken.UILabel_SetTheActions)
    {
    }

    public override async Task OnActivated()
    {
        // Without pending changes nothing is rebound, so returning to the page leaves the editor
        // as it was.
        if (SharedState.HasPendingChanges)
        {
            var buffer = this.ConfigurationSettingsViewModel;
                buffer.Entity = this.SharedState.Configuration;
                UpdateFilters();

            await base.ConfigurationSettingsViewModel.OnInitialized();
            // The flag is cleared only after initialization completes. If OnInitialized throws,
            // the next activation tries again.
            SharedState.HasPendingChanges = false;
        }
    }
    private void UpdateFilters()
    {
        // Cast throws if the collection holds anything other than ListIngredient.
        var ingredients = SharedState.Configuration.Selections.ObjectCollection2.ListObjects.Cast<ListIngredient>();
        HashSet<int> customersOfIngredients = new HashSet<int>();

        foreach (var ingredient in ingredients)
        {
            // Ingredients with CustomerId -1 add no customer. For customers 5, 5 and -1 the set
            // becomes {5}.
            if (ingredient.CustomerId != -1)
            {
                customersOfIngredients.Add(ingredient.CustomerId);
            }
        }
        var updatePricelistFilterValues = new List<INorrorelFilter>
        {
            new NorrorelFilter<ListIngredientPricelist>(x=>x.HasReadPermission,NorrorelFilterOperator.Equal,true)
        };
        if (customersOfIngredients.Count > 0)
        {
            // Adding -1 keeps pricelists without a customer selectable, so {5} becomes {5, -1}.
            // When no ingredient has a customer, this branch is skipped and every readable
            // pricelist is allowed.
            customersOfIngredients.Add(-1);
            updatePricelistFilterValues.Add(new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, customersOfIngredients));

            // Reset if value is not compatible anymore
            if (SharedState.Configuration.Settings.UpdateIngredientPricelistId != null && !customersOfIngredients.Contains(SharedState.Configuration.Settings.UpdateIngredientPricelist.CustomerId))
            {
                // The selection is cleared only when a customer filter applies. Without one, any
                // chosen pricelist is kept.
                SharedState.Configuration.Settings.UpdateIngredientPricelistId = null;
            }
        }
        // The conditions are combined with And, so a pricelist must be readable and, when
        // customers were found, match one of them.
        ConfigurationSettingsViewModel.UpdateIngredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(
            NorrorelBooleanOperator.And,
            updatePricelistFilterValues.ToArray()
        );
    }

    public override async Task<bool> EvaluatePage()
    {
        // The base result is not used, and Errors is cleared right after, so only the checks below
        // decide the outcome.
        await base.EvaluatePage();
        Errors.Clear();
        bool res = true;
        if ((SharedState.Configuration.Settings.UpdateRecalculatePrices || SharedState.Configuration.Settings.UpdateRecalculateAnalysis)) //if we're recalculating something, we need to select atleast one thing to recalculate (unless we set the filter to none...)
        {
            bool emptyRefreshAction = false;
            if (SharedState.Configuration.Settings.UpdateRecalculatePrices)
            {
                // if we refresh recipe prices and we have an update ingredientprice list OR we update premix ingredient price and we have an update ingredient price list
                if (SharedState.Configuration.Settings.UpdateIngredientPricelistId == null || !SharedState.Configuration.Settings.UpdateIngredientPricelist.HasReadPermission)
                {
                    // With price recalculation on, a readable update ingredient pricelist is
                    // always required. The navigation property is read only when the id is set.
                    res = false;
                }
                // A readable recipe pricelist is required only when recipe prices are
                // recalculated.
                if (SharedState.Configuration.Settings.RecursiveUpdateRecalculateRecipePrices && (SharedState.Configuration.Settings.RecursiveUpdateRecipePricelistId == null || !SharedState.Configuration.Settings.RecursiveUpdateRecipePricelist.HasReadPermission))
                {
                    res = false;
                }
                if (!SharedState.Configuration.Settings.RecursiveUpdateRecalculateRecipePrices && !SharedState.Configuration.Settings.RecursiveUpdateRecalculatePremixIngredientPrices && !SharedState.Configuration.Settings.UpdateRecalculateAnalysis)
                {
                    // Example: prices on, with recipe prices, premix prices and analysis all off,
                    // gives res false and the more-action message.
                    res = false;
                    emptyRefreshAction = true;
                }
            }
            if (SharedState.Configuration.Settings.UpdateRecalculateAnalysis)
            {
                // A readable post-processing configuration is required only when products are
                // refreshed during an analysis recalculation.
                if (SharedState.Configuration.Settings.RecursiveUpdateRefreshProducts && (SharedState.Configuration.Settings.RecursiveUpdatePostProcessingConfigurationId == null || !SharedState.Configuration.Settings.RecursiveUpdatePostProcessingConfiguration.HasReadPermission))
                {
                    res = false;
                }
            }
            if (!res)
            {
                // Exactly one message is added. The empty-action case takes priority over missing
                // fields.
                if (emptyRefreshAction)
                {
                    Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneMoreAction);
                }
                else
                {
                    Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                }
            }
        }
        else
        {
            // Neither prices nor analysis is selected, so nothing would be recalculated.
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneAction);
            res = false;
        }
        return res;
    }
}
