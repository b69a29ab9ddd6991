/*
 * Sets a new visual price for one formula project material at one site, then spreads it to the
 * other sites used by the project's formulas, according to where the price is to be stored. For a
 * non-customer pricelist and a material without a customer, the recipe or ration application
 * settings choose a customer overlay, a site overlay or the existing price's own scope. A
 * site-scoped price reaches only sites in its subtree whose price comes from that site or an
 * ancestor. Otherwise the price is copied to every other site. Each touched price gets its dry
 * matter price recomputed and is flagged changed, and the material's prices are marked dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaProjectSetIngredientPrice", false)]
    public class FormulaProjectSetIngredientPrice : BestmixSharedFunctionExecutor<FormulaProject>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The argument arrives only as a pass-through object, and the cast below throws if it
            // is of another type.
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction FormulaProjectSetIngredientPrice requires {nameof(FormulaProjectChangeIngredientPriceArg)}");

            var changeArgs = (FormulaProjectChangeIngredientPriceArg)args.PassThroughObject!;
            var formulaProjectMaterial = changeArgs.FormulaProjectMaterial;
            var formulaSiteIdForFilter = changeArgs.FormulaSiteIdForFilter;
            var pricesAreCustomerPricelist = changeArgs.IsCustomerPricelist;
            var clientContext = changeArgs.ClientContext;
            var changedValue = changeArgs.ChangedValue;

            var listIngredient = BusinessServices.ListObjectCache.Get<ListIngredient>(formulaProjectMaterial.MaterialTypedId.Id);
            var priceValue = formulaProjectMaterial.Prices.GetValueForKey(formulaSiteIdForFilter);

            // A site with no price yet gets a fresh one, so the rest of the method can rely on
            // priceValue being set.
            if (priceValue == null)
            {
                formulaProjectMaterial.Prices.Add(formulaSiteIdForFilter, priceValue = new FormulaProjectMaterialPrice());
            }

            priceValue.VisualPrice = changedValue;
            priceValue.ResetPriceTypes();
            // The material's default flag follows the site price after its price types are reset.
            formulaProjectMaterial.IsPriceDefault = priceValue.IsPriceDefault;

            // Only this branch chooses a storage scope; for a customer pricelist, or a material
            // that belongs to a customer, the price is simply copied to all other sites.
            if (!pricesAreCustomerPricelist && ((formulaProjectMaterial.Material as IHasCustomer)?.CustomerId ?? -1) == -1)
            {
                var changePriceSaveOnId = false;
                var applicationSettings = new ApplicationSettings((INorrorelContext)clientContext);
                // Recipes use the recipe settings, and every other formula type uses the ration
                // settings.
                var priceSiteSaveAsName = Entity.ForFormulaType.Name == BestmixDomainType.Recipe.Name ? applicationSettings.RecipePriceSiteSaveAsName : applicationSettings.RationPriceSiteSaveAsName;
                var priceCustomerSaveAsName = Entity.ForFormulaType.Name == BestmixDomainType.Recipe.Name ? applicationSettings.RecipePriceCustomerSaveAsName : applicationSettings.RationPriceCustomerSaveAsName;

                if (Entity.CustomerId != -1)
                {
                    // A price already tied to a customer keeps that customer. Otherwise the
                    // customer-overlay setting ties the price to the project's customer and clears
                    // its site.
                    if (priceValue.IngredientPriceCustomerId.GetValueOrDefault(-1) != -1)
                    {
                        changePriceSaveOnId = true;
                    }
                    else if (priceCustomerSaveAsName == BestmixPriceSaveAs.CustomerOverlay.Name)
                    {
                        priceValue.IngredientPriceCustomerId = Entity.CustomerId;
                        priceValue.IngredientPriceSiteId = -1;
                        priceValue.IsPriceOverlay = true;
                        changePriceSaveOnId = true;
                    }

                    if (changePriceSaveOnId)
                    {
                        // A customer-scoped price applies to every site, so the filter accepts all
                        // of them.
                        SetPriceForOtherSites(formulaProjectMaterial, formulaSiteIdForFilter, listIngredient, priceValue, (forSiteId, priceValueForSite) => true);
                    }
                }

                // Reached when the project has no customer, or when neither customer rule applied.
                if (!changePriceSaveOnId)
                {
                    // With the site-overlay setting, the price is stored on the edited site for no
                    // customer, which also sends it into the site branch below.
                    if (priceSiteSaveAsName == BestmixPriceSaveAs.SiteOverlay.Name)
                    {
                        priceValue.IngredientPriceSiteId = formulaSiteIdForFilter;
                        priceValue.IngredientPriceCustomerId = -1;
                        priceValue.IsPriceOverlay = true;
                        changePriceSaveOnId = true;
                    }

                    // A site-scoped price reaches another site only if that site's price has no
                    // customer, comes from this site or an ancestor, and the site is this one or
                    // below it. Example: in tree A>B>C with the price on B, parents are {-1,B,A}
                    // and children are {B,C}, so C is updated if its price comes from A, B or no
                    // site.
                    if (priceValue.IngredientPriceSiteId != -1)
                    {
                        //determine the site tree
                        var sites = BusinessServices.ListObjectCache.Get<ListSite>().ToDictionary(x => x.Id);
                        // -1 is added up front so that prices stored for no site also count as
                        // inherited.
                        var thisAndParentSites = new HashSet<int>() { -1 };

                        var siteId = priceValue.IngredientPriceSiteId;
                        // Walks up ParentId until it reaches -1; a site missing from the cache
                        // also ends the walk.
                        do
                        {
                            thisAndParentSites.Add(siteId);
                            siteId = sites.GetValueForKey(siteId)?.ParentId ?? -1;
                        } while (siteId != -1);

                        var thisAndChildSites = new HashSet<int>() { priceValue.IngredientPriceSiteId };

                        // A breadth-first walk down the tree collects every descendant of the
                        // price's site.
                        var siteIds = new Queue<int>();
                        siteIds.Enqueue(priceValue.IngredientPriceSiteId);

                        while (siteIds.Any())
                        {
                            siteId = siteIds.Dequeue();
                            var siteChildren = sites.Values.Where(x => x.ParentId == siteId).ToList();
                            thisAndChildSites.AddRange(siteChildren.Select(x => x.Id));
                            siteChildren.ForEach(x => siteIds.Enqueue(x.Id));
                        }

                        SetPriceForOtherSites(formulaProjectMaterial, formulaSiteIdForFilter, listIngredient, priceValue, (forSiteId, priceValueForSite) => 
                            priceValueForSite.IngredientPriceCustomerId.GetValueOrDefault(-1) == -1 && thisAndParentSites.Contains(priceValueForSite.IngredientPriceSiteId) && thisAndChildSites.Contains(forSiteId));
                    }
                    else
                    {
                        // A price with neither site nor customer is global, so it replaces only
                        // those prices on other sites that are global too.
                        SetPriceForOtherSites(formulaProjectMaterial, formulaSiteIdForFilter, listIngredient, priceValue, (forSiteId, priceValueForSite) => priceValueForSite.IngredientPriceSiteId == -1 && priceValueForSite.IngredientPriceCustomerId.GetValueOrDefault(-1) == -1);
                    }
                }

                // The material copies the price's overlay flag, site and customer only when a
                // customer rule or the site-overlay setting fixed the scope.
                if (changePriceSaveOnId)
                {
                    formulaProjectMaterial.IsPriceOverlay = priceValue.IsPriceOverlay;
                    formulaProjectMaterial.IngredientPriceSiteId = priceValue.IngredientPriceSiteId;
                    formulaProjectMaterial.IngredientPriceCustomerId = priceValue.IngredientPriceCustomerId;
                }
            }
            else
            {
                SetPriceForOtherSites(formulaProjectMaterial, formulaSiteIdForFilter, listIngredient, priceValue, (forSiteId, priceValueForSite) => true);
            }

            // The edited price's dry matter prices are computed here; SetPriceForOtherSites has
            // already done this for each copy.
            SetChangedPrice(listIngredient, priceValue);


            // If this price's site and customer were recorded as removed, that removal is
            // withdrawn, because the price has a value again.
            if (formulaProjectMaterial.RemovedPrices.TryGetValue(priceValue.IngredientPriceSiteId, out var removedPricesForSite) &&
                removedPricesForSite.Remove(priceValue.IngredientPriceCustomerId))
            {
                priceValue.ChangedByRemove = false;
            }

            priceValue.Changed = true;

            Entity.MarkPricesAsDirty(formulaProjectMaterial.MaterialTypedId.Id);

            return FunctionResponse.OkTask();
        }

        /// <summary>
        /// Applies priceValue to each distinct site of the project's formulas other than the edited
        /// one, when the filter accepts that site and its price. A site with no price is tested as
        /// if its price had priceValue's customer and site, and a new price is created for it only
        /// if that test passes.
        /// </summary>
        private void SetPriceForOtherSites(FormulaProjectMaterial formulaProjectMaterial,
            int formulaSiteIdForFilter,
            ListIngredient listIngredient,
            FormulaProjectMaterialPrice priceValue,
            Func<int, FormulaProjectMaterialPrice, bool> filter)
        {
            Entity.Formulas.Where(x => x.Formula != null).Select(x => x.Formula!.SiteId).Distinct().Where(x => x != formulaSiteIdForFilter).ForEach(x =>
            {
                var priceValueForSite = formulaProjectMaterial.Prices.GetValueForKey(x);
                if (filter(x, priceValueForSite ?? new FormulaProjectMaterialPrice() { IngredientPriceCustomerId = priceValue.IngredientPriceCustomerId, IngredientPriceSiteId = priceValue.IngredientPriceSiteId }))
                {
                    if (priceValueForSite == null)
                    {
                        formulaProjectMaterial.Prices.Add(x, priceValueForSite = new FormulaProjectMaterialPrice());
                    }

                    // The scope, the flags and the visual price are copied, and ChangedByRemove is
                    // cleared, so the site is saved as an edited price rather than a removal.
                    priceValueForSite.Changed = true;
                    priceValueForSite.ChangedByRemove = false;
                    priceValueForSite.IngredientPriceCustomerId = priceValue.IngredientPriceCustomerId;
                    priceValueForSite.IngredientPriceSiteId = priceValue.IngredientPriceSiteId;
                    priceValueForSite.IsPriceDefault = priceValue.IsPriceDefault;
                    priceValueForSite.IsPriceOverlay = priceValue.IsPriceOverlay;
                    priceValueForSite.VisualPrice = priceValue.VisualPrice;

                    SetChangedPrice(listIngredient, priceValueForSite);
                }
            });
        }

        /// <summary>
        /// Derives the dry matter forms of the visual price from the ingredient's price base.
        /// Example: with a dry matter value of 0.88 and a visual price of 220, the price on dry
        /// matter is 250.
        /// </summary>
        private void SetChangedPrice(ListIngredient listIngredient, FormulaProjectMaterialPrice priceValue)
        {
            // On-product prices need nothing more, and a zero dry matter value returns before any
            // division; in both cases the stored dry matter prices keep their old values.
            if (listIngredient.PriceBaseName == BestmixPriceBase.OnProduct.Name || listIngredient.DryMatterValue == 0)
            {
                return;
            }

            if (listIngredient.PriceBaseName == BestmixPriceBase.OnDryMatter.Name)
            {
                priceValue.VisualPriceOnDM = priceValue.VisualPrice / listIngredient.DryMatterValue;
            }
            else if (listIngredient.PriceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
            {
                // Divides by the dry matter value and then by 100, so 220 with 0.88 gives 2.5.
                priceValue.VisualPriceOnPercentDM = priceValue.VisualPrice / listIngredient.DryMatterValue / 100;
            }
        }
    }
}
