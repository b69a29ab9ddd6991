/*
 * Works out which features and licensing models a subscriber is granted, from a subscription plan
 * and the names of the user's options. GetFeatures takes one of two paths chosen by the running
 * application. In development it starts from every defined feature except the industry ones, then
 * re-adds industry features from options or the plan. Elsewhere it starts from a fixed per-plan
 * list and appends one or more features for each recognised option. Both paths end by deriving
 * FoodOrPetFood from Food or Petfood. The helpers keep no state between calls; GetPermittedModels
 * maps option names to models on its own.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using NorrorelModel = Norrorel.Framework.NorrorelEnums.NorrorelModel;

namespace Bestmix.Domain.Helpers
{
    public static class FeatureHelper
    {
        /// <summary>
        /// Returns a new list on each call. The list is never de-duplicated, so a feature can
        /// appear more than once, for example when a plan already grants Food and the Food option
        /// is also present. options is scanned once per check with LINQ Any, so a null list throws.
        /// Matching is by Name against the BestmixUserOptions values, so option order and
        /// unrecognised options have no effect.
        /// </summary>
        public static List<NorrorelFeature> GetFeatures(BestmixSubscriptionPlan plan, List<NorrorelUserOptions> options)
        {
            // The branch depends on the application's environment, not on the arguments. In
            // development the plan only decides the fallback industry, and every non-industry
            // feature is granted whatever the plan or options.
            if (NorrorelApplication.CurrentApplication.IsDevEnvironment)
            {
                // Starts from everything GetAll yields, minus the three industry features and
                // FoodOrPetFood, so those four can be re-added below by the same rules as options.
                // The object casts make these reference comparisons against the static feature
                // instances. Any other feature GetAll yields stays in the list.
                List<NorrorelFeature> result = NorrorelFeature.GetAll<BestmixFeature>().Where(x => (object)x != BestmixFeature.Feed && (object)x != BestmixFeature.Food && (object)x != BestmixFeature.Petfood && (object)x != BestmixFeature.FoodOrPetFood).Cast<NorrorelFeature>().ToList();
                // The industry options are independent of each other, so a user holding both the
                // Feed and Food options gets both features.
                if (options.Any(option => option.Name == BestmixUserOptions.Feed.Name))
                {
                    result.Add(BestmixFeature.Feed);
                }
                if (options.Any(option => option.Name == BestmixUserOptions.Food.Name))
                {
                    result.Add(BestmixFeature.Food);
                }
                if (options.Any(option => option.Name == BestmixUserOptions.Petfood.Name))
                {
                    result.Add(BestmixFeature.Petfood);
                }
                // The four industry features were filtered out above, so this is true only when
                // none of the three industry options was present. The plan's industry then fills
                // the gap. For example, PetfoodExpert with no industry option yields Petfood, and
                // plain Essential yields Feed through GetRelatedIndustry's fallback.
                if (!result.Contains(BestmixFeature.Feed) && !result.Contains(BestmixFeature.Food) && !result.Contains(BestmixFeature.Petfood))
                {
                    result.Add(GetRelatedIndustry(plan));
                }

                // Matches by Name rather than by instance, so FoodOrPetFood follows whether Food
                // or Petfood came from an option or from the plan fallback. It must run after both
                // of those steps, or a plan-derived Food would not trigger it.
                if (result.Any(feature => feature.Name == BestmixFeature.Food.Name) ||
                    result.Any(feature => feature.Name == BestmixFeature.Petfood.Name))
                {
                    result.Add(BestmixFeature.FoodOrPetFood);
                }

                // Added on top of the full list. List.Add does not check membership, so this
                // creates a second entry if GetAll already yielded this feature.
                if (options.Any(o => o.Name == BestmixUserOptions.CostConstraintOptimization.Name))
                {
                    result.Add(BestmixFeature.CostConstraintOptimization);
                }
                return result;
            }
            else
            {
                // Outside development the base set comes from the plan alone, and options are
                // appended afterwards. A plan that matches none of the branches below leaves this
                // list empty before options are applied.
                List<NorrorelFeature> features = new List<NorrorelFeature>();
                // The plain Essential, Expert and Premium tiers carry no industry feature, so for
                // them Feed, Food or Petfood can appear only through options. Unlike the
                // development branch, there is no GetRelatedIndustry fallback here.
                if (BestmixSubscriptionPlan.Essential == plan)
                {
                    // These 16 features form the shared base that every non-starter plan below
                    // repeats in full.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration
                     });
                }
                else if (BestmixSubscriptionPlan.Expert == plan)
                {
                    // Expert is the Essential base plus ManageProducts, CreateDeclaration,
                    // ApprovalRoles and RecipePricelist, giving 20 features.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist
                     });
                }
                else if (BestmixSubscriptionPlan.Premium == plan)
                {
                    // Premium is the Expert set plus seven management features (equations,
                    // reports, templates, declarations, frameworks, audit trail, workflow) and
                    // SyncConfiguration, giving 28 features.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ManageEquations,
                       BestmixFeature.ManageReports,
                       BestmixFeature.ManageTemplates,
                       BestmixFeature.ManageDeclaration,
                       BestmixFeature.ManageFrameworks,
                       BestmixFeature.ManageAuditTrail,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist,
                       BestmixFeature.ManageWorkflow,
                       BestmixFeature.SyncConfiguration
                     });
                }
                else if (BestmixSubscriptionPlan.FormulationEssential == plan)
                {
                    // Industry-specific Essential plans are the 16-feature Essential base plus
                    // their industry feature, here Feed, giving 17. The Petfood and Food variants
                    // below follow the same shape.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Feed,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration
                     });
                }
                else if (BestmixSubscriptionPlan.PetfoodEssential == plan)
                {
                    // Same 17-feature shape with Petfood, so the final step also adds
                    // FoodOrPetFood for this plan even without any option.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Petfood,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration
                     });
                }
                else if (BestmixSubscriptionPlan.FoodEssential == plan)
                {
                    // Food variant of the Essential shape. As with Petfood, the Food entry
                    // triggers FoodOrPetFood at the end.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Food,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration
                     });
                }
                else if (BestmixSubscriptionPlan.FormulationExpert == plan)
                {
                    // Industry-specific Expert plans hold the plain Expert set plus the industry
                    // feature, 21 features in all. The Petfood and Food variants below differ only
                    // in that one entry.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Feed,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist
                     });
                }
                else if (BestmixSubscriptionPlan.PetfoodExpert == plan)
                {
                    // With Petfood in the list, this plan ends with FoodOrPetFood as well, 22
                    // entries before options.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Petfood,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist
                     });
                }
                else if (BestmixSubscriptionPlan.FoodExpert == plan)
                {
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Food,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist
                     });
                }
                else if (BestmixSubscriptionPlan.FormulationPremium == plan)
                {
                    // Industry-specific Premium plans hold the plain Premium set plus the industry
                    // feature, 29 features in all. The two variants below differ only in that
                    // entry.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.ManageEquations,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.ManageReports,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.ManageTemplates,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Feed,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ManageDeclaration,
                       BestmixFeature.ManageFrameworks,
                       BestmixFeature.ManageAuditTrail,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist,
                       BestmixFeature.ManageWorkflow,
                       BestmixFeature.SyncConfiguration
                     });
                }
                else if (BestmixSubscriptionPlan.PetfoodPremium == plan)
                {
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.ManageEquations,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.ManageReports,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.ManageTemplates,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Petfood,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ManageDeclaration,
                       BestmixFeature.ManageFrameworks,
                       BestmixFeature.ManageAuditTrail,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist,
                       BestmixFeature.ManageWorkflow,
                       BestmixFeature.SyncConfiguration
                     });
                }
                else if (BestmixSubscriptionPlan.FoodPremium == plan)
                {
                    // With Food in the list, FoodOrPetFood is appended at the end, giving 30
                    // entries when there are no options.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.BatchProcessing,
                       BestmixFeature.Dimension,
                       BestmixFeature.Enzymes,
                       BestmixFeature.ManageEquations,
                       BestmixFeature.UseEquations,
                       BestmixFeature.IntegerOptimization,
                       BestmixFeature.Parametrics,
                       BestmixFeature.ManageLargeProjects,
                       BestmixFeature.ManageReports,
                       BestmixFeature.SampleProcessing,
                       BestmixFeature.ManageSites,
                       BestmixFeature.ManageTemplates,
                       BestmixFeature.Evaporation,
                       BestmixFeature.UseProducts,
                       BestmixFeature.ManageProductMasters,
                       BestmixFeature.ManageProducts,
                       BestmixFeature.Import,
                       BestmixFeature.Export,
                       BestmixFeature.Food,
                       BestmixFeature.FilterOnSite,
                       BestmixFeature.UseDeclaration,
                       BestmixFeature.CreateDeclaration,
                       BestmixFeature.ManageDeclaration,
                       BestmixFeature.ManageFrameworks,
                       BestmixFeature.ManageAuditTrail,
                       BestmixFeature.ApprovalRoles,
                       BestmixFeature.RecipePricelist,
                       BestmixFeature.ManageWorkflow,
                       BestmixFeature.SyncConfiguration
                     });
                }
                else if (BestmixSubscriptionPlan.FormulationStarter == plan)
                {
                    // Starter plans grant only their industry feature; everything else must come
                    // from options. FormulationStarter with no options ends as just Feed.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.Feed
                     });
                }
                else if (BestmixSubscriptionPlan.PetfoodStarter == plan)
                {
                    // PetfoodStarter with no options ends as Petfood followed by FoodOrPetFood,
                    // because of the final step.
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.Petfood
                     });
                }
                else if (BestmixSubscriptionPlan.FoodStarter == plan)
                {
                    features.AddRange(new List<NorrorelFeature>
                    {
                       BestmixFeature.Food
                     });
                }

                // Industry options add to whatever the plan granted, with no check for an existing
                // entry. FoodEssential with the Food option therefore holds Food twice.
                if (options.Any(option => option.Name == BestmixUserOptions.Feed.Name))
                {
                    features.Add(BestmixFeature.Feed);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.Food.Name))
                {
                    features.Add(BestmixFeature.Food);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.Petfood.Name))
                {
                    features.Add(BestmixFeature.Petfood);
                }

                // Each remaining check maps one option to its feature regardless of plan, so even
                // a starter plan can gain any of these features.
                if (options.Any(option => option.Name == BestmixUserOptions.ShowHidden.Name))
                {
                    features.Add(BestmixFeature.ShowHidden);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.Procision.Name))
                {
                    features.Add(BestmixFeature.Procision);
                }

                // The Multiblend options form cumulative tiers: each one grants its own feature
                // plus every lower tier.
                if (options.Any(option => option.Name == BestmixUserOptions.MultiblendBronze.Name))
                {
                    features.Add(BestmixFeature.MultiblendBronze);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.MultiblendSilver.Name))
                {
                    features.Add(BestmixFeature.MultiblendBronze);
                    features.Add(BestmixFeature.MultiblendSilver);
                }

                // For example, a Gold option alone adds Bronze, Silver and Gold. The tiers are not
                // collapsed, so holding both Silver and Gold adds Bronze twice and Silver twice.
                if (options.Any(option => option.Name == BestmixUserOptions.MultiblendGold.Name))
                {
                    features.Add(BestmixFeature.MultiblendBronze);
                    features.Add(BestmixFeature.MultiblendSilver);
                    features.Add(BestmixFeature.MultiblendGold);
                }

                // Platinum adds all four tiers, so with all four Multiblend options Bronze ends up
                // in the list four times.
                if (options.Any(option => option.Name == BestmixUserOptions.MultiblendPlatinum.Name))
                {
                    features.Add(BestmixFeature.MultiblendBronze);
                    features.Add(BestmixFeature.MultiblendSilver);
                    features.Add(BestmixFeature.MultiblendGold);
                    features.Add(BestmixFeature.MultiblendPlatinum);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalculateIngredient.Name))
                {
                    features.Add(BestmixFeature.CalculateIngredient);
                }

                // Here, and for the CalveTix LCA, model and connector options below, the option
                // name differs from the feature it grants. Keep these pairs in step when renaming
                // either side.
                if (options.Any(option => option.Name == BestmixUserOptions.MySFR.Name))
                {
                    features.Add(BestmixFeature.Schothorst);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalveTixEssential.Name))
                {
                    features.Add(BestmixFeature.CalveTixEssential);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalveTixFeedonly.Name))
                {
                    features.Add(BestmixFeature.CalveTixFeedonly);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalveTixLCAPigs.Name))
                {
                    features.Add(BestmixFeature.CalveTixLCIAPigs);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalveTixLCAPoultry.Name))
                {
                    features.Add(BestmixFeature.CalveTixLCIAPoultry);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.CalveTixLCADairy.Name))
                {
                    features.Add(BestmixFeature.CalveTixLCIADairy);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.Sustell.Name))
                {
                    features.Add(BestmixFeature.Sustell);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.UpHPrediction.Name))
                {
                    features.Add(BestmixFeature.UpHPrediction);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.MyFeedPrint.Name))
                {
                    features.Add(BestmixFeature.MyFeedPrint);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.MyAFZ.Name))
                {
                    features.Add(BestmixFeature.MyAFZ);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.MyCVB.Name))
                {
                    features.Add(BestmixFeature.MyCVB);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.ModelsCNCPS.Name))
                {
                    features.Add(BestmixFeature.CNCPS);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.ModelsDairySim.Name))
                {
                    features.Add(BestmixFeature.DairySim);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.ExessConnector.Name))
                {
                    features.Add(BestmixFeature.GHS);
                }

                // In this branch CostConstraintOptimization and EvaluationOptimization come only
                // from options; no plan list includes them.
                if (options.Any(o => o.Name == BestmixUserOptions.CostConstraintOptimization.Name))
                {
                    features.Add(BestmixFeature.CostConstraintOptimization);
                }

                if (options.Any(o => o.Name == BestmixUserOptions.EvaluationOptimization.Name))
                {
                    features.Add(BestmixFeature.EvaluationOptimization);
                }

                if (options.Any(option => option.Name == BestmixUserOptions.ProductOnDemand.Name))
                {
                    features.Add(BestmixFeature.ProductOnDemand);
                }

                // Runs last so that Food or Petfood is seen whether it came from the plan list or
                // an option. It matches by Name, as in the development branch. For example, a
                // Feed-only plan with no options never gains FoodOrPetFood, while a Feed plan with
                // the Food option does.
                if (features.Any(feature => feature.Name == BestmixFeature.Food.Name) || features.Any(feature => feature.Name == BestmixFeature.Petfood.Name))
                {
                    features.Add(BestmixFeature.FoodOrPetFood);
                }
                return features;
            }


        }

        /// <summary>
        /// Maps each option through GetLicensingModelOrNull and drops the nulls, so options with no
        /// matching model are skipped without error and an empty input gives an empty list. The
        /// output follows input order. A name listed twice yields its model twice, and a null list
        /// throws from Select.
        /// </summary>
        public static List<NorrorelModel> GetPermittedModels(List<SubscriptionPlanOption> options)
        {
            return options.Select(GetLicensingModelOrNull).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Compares the option name exactly, case included, against ten fixed names, each mapped to
        /// one model. Any other name, including one that differs only in case, falls through to the
        /// null return. A null name also falls through, since a string switch matches no case for
        /// null.
        /// </summary>
        private static NorrorelModel GetLicensingModelOrNull(SubscriptionPlanOption subscriptionPlanOption)
        {
            switch (subscriptionPlanOption.Name)
            {
                case "BX-FRAP_NRC":
                    return NorrorelModel.NRC;
                case "BX-FRAP_CNCPS":
                    return NorrorelModel.CNCPS;
                case "BX-FRAP_CVB":
                    return NorrorelModel.CVB;
                case "BX-FRAP_FiM":
                    return NorrorelModel.FiM;
                case "BX-FRAP_GFE":
                    return NorrorelModel.GfE;
                case "BX-FRAP_INRA":
                    return NorrorelModel.INRA;
                case "BX-FRAP_BRCORTE":
                    return NorrorelModel.BRCorte;
                case "BX-FRAP_EU-law":
                    return NorrorelModel.EULaw;
                case "BX-FRAP_FEDIAF-AAFCO":
                    return NorrorelModel.FEDIAFAAFCO;
                case "BX-FRAP_DairySim":
                    return NorrorelModel.DairySim;
            }

            // This null is what GetPermittedModels filters out. Adding a case above is enough for
            // its model to reach GetPermittedModels' result.
            return null;
        }

        /// <summary>
        /// True only for the three starter plans. The object casts make these reference comparisons
        /// against the static plan instances, whereas GetFeatures and GetRelatedIndustry use the
        /// plan type's own == operator.
        /// </summary>
        public static bool IsStarterPlan(BestmixSubscriptionPlan plan)
        {
            return (object)plan == BestmixSubscriptionPlan.FormulationStarter || (object)plan == BestmixSubscriptionPlan.FoodStarter || (object)plan == BestmixSubscriptionPlan.PetfoodStarter;
        }

        /// <summary>
        /// Sorts the twelve industry-specific plans into three groups of four and returns each
        /// group's industry feature. Every other plan, including plain Essential, Expert and
        /// Premium, falls through to Feed. For example, FoodExpert returns Food and Premium returns
        /// Feed. GetFeatures calls this only in development, when no industry option is present.
        /// </summary>
        public static BestmixFeature GetRelatedIndustry(BestmixSubscriptionPlan plan)
        {
            if (BestmixSubscriptionPlan.FormulationStarter == plan || BestmixSubscriptionPlan.FormulationEssential == plan || BestmixSubscriptionPlan.FormulationExpert == plan || BestmixSubscriptionPlan.FormulationPremium == plan)
            {
                return BestmixFeature.Feed;
            }

            if (BestmixSubscriptionPlan.FoodStarter == plan || BestmixSubscriptionPlan.FoodEssential == plan || BestmixSubscriptionPlan.FoodExpert == plan || BestmixSubscriptionPlan.FoodPremium == plan)
            {
                return BestmixFeature.Food;
            }

            if (BestmixSubscriptionPlan.PetfoodStarter == plan || BestmixSubscriptionPlan.PetfoodEssential == plan || BestmixSubscriptionPlan.PetfoodExpert == plan || BestmixSubscriptionPlan.PetfoodPremium == plan)
            {
                return BestmixFeature.Petfood;
            }
            // Feed doubles as the default, so an unrecognised plan yields Feed rather than an
            // error or null.
            return BestmixFeature.Feed;
        }
    }
}
