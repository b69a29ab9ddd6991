/*
 * Translates the text codes that the Subscription Manager supplies into BestMix enum values: a
 * plan code selects a single BestmixSubscriptionPlan, while each user option code maps to one
 * BestmixUserOptions value. The two lookups differ on unknown input. GetSubscriptionPlan throws a
 * NorrorelException with the Security code and uses IsReadOnlyPlan only to choose a more specific
 * message, whereas GetUserOption returns null. Both are plain switches over string literals, so
 * supporting another plan or option means adding a case here that returns the matching enum
 * member.
 */
using System;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Couples Subscription Manager plan codes and user option codes with BestMix plans and user options.
    /// </summary>
    public static class SubscriptionManagerHelper
    {
        /// <summary>
        /// Couples subscriptionManagerPlanCode to BestmixSubscriptionPlan.
        /// Codes are found in Subscription Manager settings for BestMix plans. 
        /// An exception is thrown if there is no match in BestmixSubscriptionPlan.
        /// </summary>
        /// <param name="subscriptionManagerPlanCode"></param>
        /// <returns></returns>
        public static BestmixSubscriptionPlan GetSubscriptionPlan(string subscriptionManagerPlanCode)
        {
            // Matching is exact and case-sensitive, so the code must match the Subscription
            // Manager setting character for character. A null code falls to the default branch,
            // where IsReadOnlyPlan throws a NullReferenceException instead of a NorrorelException.
            switch (subscriptionManagerPlanCode)
            {
                // The BX-R_ codes have only Essential, Expert and Premium tiers. A code such as
                // BX-R_STA has no case and lands in the default branch with the invalid-plan
                // exception.
                case "BX-R_ESS":
                    return BestmixSubscriptionPlan.Essential;
                case "BX-R_EXP":
                    return BestmixSubscriptionPlan.Expert;
                case "BX-R_PRE":
                    return BestmixSubscriptionPlan.Premium;
                case "BX-FRAP_STA":
                    return BestmixSubscriptionPlan.FormulationStarter;
                case "BX-FRAP_ESS":
                    return BestmixSubscriptionPlan.FormulationEssential;
                case "BX-FRAP_EXP":
                    return BestmixSubscriptionPlan.FormulationExpert;
                case "BX-FRAP_PRE":
                    return BestmixSubscriptionPlan.FormulationPremium;
                case "BX-PF_STA":
                    return BestmixSubscriptionPlan.PetfoodStarter;
                case "BX-PF_ESS":
                    return BestmixSubscriptionPlan.PetfoodEssential;
                case "BX-PF_EXP":
                    return BestmixSubscriptionPlan.PetfoodExpert;
                case "BX-PF_PRE":
                    return BestmixSubscriptionPlan.PetfoodPremium;
                // BX-F_ is a separate prefix from BX-FRAP_, so BX-F_STA maps to FoodStarter while
                // BX-FRAP_STA maps to FormulationStarter.
                case "BX-F_STA":
                    return BestmixSubscriptionPlan.FoodStarter;
                case "BX-F_ESS":
                    return BestmixSubscriptionPlan.FoodEssential;
                case "BX-F_EXP":
                    return BestmixSubscriptionPlan.FoodExpert;
                case "BX-F_PRE":
                    return BestmixSubscriptionPlan.FoodPremium;
                // This branch is reached only for codes that no case matches. For example,
                // BX-R_ESS_RO is not a case label, and IsReadOnlyPlan sees the _RO ending, so the
                // readonly exception is thrown rather than the plan being treated as Essential.
                default:
                    if (IsReadOnlyPlan(subscriptionManagerPlanCode))
                    {
                        // The readonly message embeds the rejected code so it shows which plan
                        // configuration to adjust. Neither branch returns, so the method has no
                        // fallback plan.
                        throw new NorrorelException(NorrorelExceptionCode.Security, $"'{subscriptionManagerPlanCode}' is a readonly plan. This is not supported as a valid plan in BESTMIX.\r Please check and adjust plan config in ASM. \r ASM should return a non-readonly plan code with readonly as parameter.");
                    }
                    else
                    {
                        // Any other unmatched code, including an empty string (which does not end
                        // in _RO), gets the translated invalid-plan message under the same
                        // Security code.
                        throw new NorrorelException(NorrorelExceptionCode.Security, BestmixToken.MsgBox_InvalidPlanSelected);
                    }
            }


        }


        /// <summary>
        /// Returns true if the subscription plan code ends with _RO.
        /// </summary>
        /// <param name="subscriptionManagerPlanCode">The subscription plan code</param>
        /// <returns></returns>
        public static bool IsReadOnlyPlan(this string subscriptionManagerPlanCode)
        {
            // Only the two exact suffixes match, so BX-R_ESS_Ro returns false. EndsWith with a
            // string argument compares using the current culture. A null code throws when EndsWith
            // is called, because extension-method syntax does not guard the receiver.
            return subscriptionManagerPlanCode.EndsWith("_RO") || subscriptionManagerPlanCode.EndsWith("_ro");
        }

        /// <summary>
        ///  Couples the supplied subscriptionmanager option code to BestmixUserOption.
        ///  Codes are found in Subscription Manager settings for BestMix products.
        ///  A null value is returned if there is no match in BestmixUserOption. 
        /// </summary>
        /// <param name="userOptionCode"></param>
        /// <returns></returns>
        public static BestmixUserOptions? GetUserOption(this string userOptionCode)
        {

            // Matching is exact and case-sensitive, as for plans, but a null or unknown code falls
            // to default and gives null instead of throwing. Codes are not checked for a _RO
            // suffix here, so BX-R_Feed_RO yields null.
            switch (userOptionCode)
            {
                case "BX-R_Feed":
                    return BestmixUserOptions.Feed;
                case "BX-R_Food":
                    return BestmixUserOptions.Food;
                case "BX-R_Petfood":
                    return BestmixUserOptions.Petfood;
                case "BX-FRAP_SFR":
                    return BestmixUserOptions.MySFR;
                case "BX-FRAP_ExESS":
                    return BestmixUserOptions.ExessConnector;
                case "BX-FRAP_Bulk":
                    return BestmixUserOptions.Bulkblending;
                case "BX-FRAP_DRATAVIK":
                    return BestmixUserOptions.Procision;
                case "BX-FRAP_CI":
                    return BestmixUserOptions.CalculateIngredient;
                case "BX-CalveTix_ESS":
                    return BestmixUserOptions.CalveTixEssential;
                case "BX-CalveTix_FeedOnly":
                    return BestmixUserOptions.CalveTixFeedonly;
                case "BX-CalveTix_LCAPigs":
                    return BestmixUserOptions.CalveTixLCAPigs;
                case "BX-CalveTix_LCADairy":
                    return BestmixUserOptions.CalveTixLCADairy;
                case "BX-CalveTix_LCAPoultry":
                    return BestmixUserOptions.CalveTixLCAPoultry;
                case "BX-FRAP_Sustell":
                    return BestmixUserOptions.Sustell;
                case "BX-PF_UPH":
                    return BestmixUserOptions.UpHPrediction;
                case "BX-FRAP_MyFeedPrint":
                    return BestmixUserOptions.MyFeedPrint;
                case "BX-FRAP_MB_Bronze":
                    return BestmixUserOptions.MultiblendBronze;
                case "BX-FRAP_MB_Silver":
                    return BestmixUserOptions.MultiblendSilver;
                // Unlike the other Multiblend codes, this one has no underscore between MB and
                // GOLD, so BX-FRAP_MB_GOLD yields null.
                case "BX-FRAP_MBGOLD":
                    return BestmixUserOptions.MultiblendGold;
                case "BX-FRAP_MB_Plat":
                    return BestmixUserOptions.MultiblendPlatinum;
                case "BX-FRAP_NRC":
                    return BestmixUserOptions.ModelsNRC;
                case "BX-FRAP_CNCPS":
                    return BestmixUserOptions.ModelsCNCPS;
                case "BX-FRAP_CVB":
                    return BestmixUserOptions.ModelsCVB;
                case "BX-FRAP_FiM":
                    return BestmixUserOptions.ModelsFeedIntoMilkUK;
                case "BX-FRAP_GFE":
                    return BestmixUserOptions.ModelsGfE;
                case "BX-FRAP_INRA":
                    return BestmixUserOptions.ModelsINRA;
                case "BX-FRAP_BRCORTE":
                    return BestmixUserOptions.ModelsBrCorte;
                case "BX-FRAP_DairySim":
                    return BestmixUserOptions.ModelsDairySim;
                case "BX-FRAP_MyAFZ":
                    return BestmixUserOptions.MyAFZ;
                case "BX-FRAP_MyCVB":
                    return BestmixUserOptions.MyCVB;
                case "BX-FRAP_SHOW_HIDDEN":
                    return BestmixUserOptions.ShowHidden;
                case "BX-FRAP_EU-law":
                    return BestmixUserOptions.ModelsEuLaw;
                case "BX-FRAP_FEDIAF-AAFCO":
                    return BestmixUserOptions.ModelsFEDIAFAAFCO;
                case "BX-R_CCOPT":
                    return BestmixUserOptions.CostConstraintOptimization;
                case "BX-R_EVOPT":
                    return BestmixUserOptions.EvaluationOptimization;
                case "BX-R_POD":
                    return BestmixUserOptions.ProductOnDemand;
                // Null tells the caller that the code is not a mapped option; nothing is logged or
                // thrown here.
                default:
                    return null;

            }
        }
    }
}
