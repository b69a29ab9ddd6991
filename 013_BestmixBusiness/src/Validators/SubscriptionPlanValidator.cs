/*
 * Decides which user options a subscription plan allows. Each plan maps to one fixed option list
 * or, for the Expert and Premium variants of the Formulation, Petfood and Food plans, to a family
 * list joined with the expert-plan list. The list overload filters the requested options through
 * that list and adds any always-available options. It then sorts the rest into the invalid list,
 * where by default only options in the in-use list are reported. The single-option overload reuses
 * the list overload and only checks whether anything came back valid.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Validators;

/// <summary>
/// Validator of  <see cref="BestmixSubscriptionPlan"/> and <see cref="BestmixUserOptions"/>.
/// </summary>
public class SubscriptionPlanValidator
{
    /// <summary>
    /// Allowed set for the Essential plan, holding Feed, Food and Petfood with the model, My*,
    /// CalveTix and connector options, but none of Procision, the Multiblend tiers,
    /// EvaluationOptimization or ProductOnDemand.
    /// </summary>
    private readonly List<BestmixUserOptions> _essentialOptions =
    [
        BestmixUserOptions.Feed, 
        BestmixUserOptions.Food, 
        BestmixUserOptions.Petfood,
        BestmixUserOptions.CalculateIngredient,
        BestmixUserOptions.ModelsNRC,
        BestmixUserOptions.ModelsCNCPS,
        BestmixUserOptions.ModelsCVB,
        BestmixUserOptions.ModelsFeedIntoMilkUK,
        BestmixUserOptions.ModelsGfE,
        BestmixUserOptions.ModelsINRA,
        BestmixUserOptions.ModelsBrCorte,
        BestmixUserOptions.MySFR,
        BestmixUserOptions.CalveTixEssential,
        BestmixUserOptions.CalveTixFeedonly,
        BestmixUserOptions.CalveTixLCAPigs,
        BestmixUserOptions.CalveTixLCAPoultry,
        BestmixUserOptions.CalveTixLCADairy,
        BestmixUserOptions.Sustell,
        BestmixUserOptions.MyFeedPrint,
        BestmixUserOptions.MyAFZ,
        BestmixUserOptions.MyCVB,
        BestmixUserOptions.ExessConnector,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.ModelsEuLaw,
        BestmixUserOptions.ModelsFEDIAFAAFCO,
        BestmixUserOptions.CostConstraintOptimization,
        BestmixUserOptions.ModelsDairySim
        ];

    /// <summary>
    /// Allowed set for the Expert plan: every Essential entry plus Procision, the four Multiblend
    /// tiers, EvaluationOptimization and ProductOnDemand.
    /// </summary>
    private readonly List<BestmixUserOptions> _expertOptions =
    [
        BestmixUserOptions.Feed, 
        BestmixUserOptions.Food, 
        BestmixUserOptions.Petfood,
        BestmixUserOptions.CalculateIngredient,
        BestmixUserOptions.ModelsNRC,
        BestmixUserOptions.ModelsCNCPS,
        BestmixUserOptions.ModelsCVB,
        BestmixUserOptions.ModelsFeedIntoMilkUK,
        BestmixUserOptions.ModelsGfE,
        BestmixUserOptions.ModelsINRA,
        BestmixUserOptions.ModelsBrCorte,
        BestmixUserOptions.MySFR,
        BestmixUserOptions.CalveTixEssential,
        BestmixUserOptions.CalveTixFeedonly,
        BestmixUserOptions.CalveTixLCAPigs,
        BestmixUserOptions.CalveTixLCAPoultry,
        BestmixUserOptions.CalveTixLCADairy,
        BestmixUserOptions.Sustell,
        BestmixUserOptions.MyFeedPrint,
        BestmixUserOptions.MyAFZ,
        BestmixUserOptions.MyCVB,
        BestmixUserOptions.ExessConnector,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.Procision,
        BestmixUserOptions.MultiblendBronze,
        BestmixUserOptions.MultiblendSilver,
        BestmixUserOptions.MultiblendGold,
        BestmixUserOptions.MultiblendPlatinum,
        BestmixUserOptions.ModelsEuLaw,
        BestmixUserOptions.ModelsFEDIAFAAFCO,
        BestmixUserOptions.CostConstraintOptimization,
        BestmixUserOptions.EvaluationOptimization,
        BestmixUserOptions.ModelsDairySim,
        BestmixUserOptions.ProductOnDemand
        ];

    /// <summary>
    /// Holds the same entries as the Expert list but is a separate list, so an option added to only
    /// one of them makes the Premium and Expert plans differ.
    /// </summary>
    private readonly List<BestmixUserOptions> _premiumOptions =
    [
        BestmixUserOptions.Feed, 
        BestmixUserOptions.Food, 
        BestmixUserOptions.Petfood,
        BestmixUserOptions.CalculateIngredient,
        BestmixUserOptions.ModelsNRC,
        BestmixUserOptions.ModelsCNCPS,
        BestmixUserOptions.ModelsCVB,
        BestmixUserOptions.ModelsFeedIntoMilkUK,
        BestmixUserOptions.ModelsGfE,
        BestmixUserOptions.ModelsINRA,
        BestmixUserOptions.ModelsBrCorte,
        BestmixUserOptions.MySFR,
        BestmixUserOptions.CalveTixEssential,
        BestmixUserOptions.CalveTixFeedonly,
        BestmixUserOptions.CalveTixLCAPigs,
        BestmixUserOptions.CalveTixLCAPoultry,
        BestmixUserOptions.CalveTixLCADairy,
        BestmixUserOptions.Sustell,
        BestmixUserOptions.MyFeedPrint,
        BestmixUserOptions.MyAFZ,
        BestmixUserOptions.MyCVB,
        BestmixUserOptions.ExessConnector,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.Procision,
        BestmixUserOptions.MultiblendBronze,
        BestmixUserOptions.MultiblendSilver,
        BestmixUserOptions.MultiblendGold,
        BestmixUserOptions.MultiblendPlatinum,
        BestmixUserOptions.ModelsEuLaw,
        BestmixUserOptions.ModelsFEDIAFAAFCO,
        BestmixUserOptions.CostConstraintOptimization,
        BestmixUserOptions.EvaluationOptimization,
        BestmixUserOptions.ModelsDairySim,
        BestmixUserOptions.ProductOnDemand
        ];

    /// <summary>
    /// Accepted whatever the plan, including plan values with no branch in Validate; UpHPrediction
    /// appears in no other allowed list, so this is its only route to being valid.
    /// </summary>
    private readonly List<BestmixUserOptions> _alwaysAvailableOptions = 
        [
        BestmixUserOptions.CalculateIngredient,
        BestmixUserOptions.UpHPrediction
        ];

    /// <summary>
    /// Family list for FormulationEssential and the base of FormulationExpert and
    /// FormulationPremium; unlike the Essential list it has no Feed, Food, Petfood,
    /// CalculateIngredient or ModelsFEDIAFAAFCO entries.
    /// </summary>
    private readonly List<BestmixUserOptions> _formulationEssentialOptions =
    [
        BestmixUserOptions.ModelsNRC,
        BestmixUserOptions.ModelsCNCPS,
        BestmixUserOptions.ModelsCVB,
        BestmixUserOptions.ModelsFeedIntoMilkUK,
        BestmixUserOptions.ModelsGfE,
        BestmixUserOptions.ModelsINRA,
        BestmixUserOptions.ModelsBrCorte,
        BestmixUserOptions.MySFR,
        BestmixUserOptions.CalveTixEssential,
        BestmixUserOptions.CalveTixFeedonly,
        BestmixUserOptions.CalveTixLCAPigs,
        BestmixUserOptions.CalveTixLCAPoultry,
        BestmixUserOptions.CalveTixLCADairy,
        BestmixUserOptions.Sustell,
        BestmixUserOptions.MyFeedPrint,
        BestmixUserOptions.MyAFZ,
        BestmixUserOptions.MyCVB,
        BestmixUserOptions.ExessConnector,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.ModelsEuLaw,
        BestmixUserOptions.CostConstraintOptimization,
        BestmixUserOptions.ModelsDairySim
    ];

    /// <summary>
    /// Used by the Petfood family of plans. It leaves out the My* and CalveTix options that the
    /// formulation list has, but keeps ModelsFEDIAFAAFCO.
    /// </summary>
    private readonly List<BestmixUserOptions> _petfoodEssentialOptions = 
    [
        BestmixUserOptions.ModelsNRC,
        BestmixUserOptions.ModelsCNCPS,
        BestmixUserOptions.ModelsCVB,
        BestmixUserOptions.ModelsFeedIntoMilkUK,
        BestmixUserOptions.ModelsGfE,
        BestmixUserOptions.ModelsINRA,
        BestmixUserOptions.ModelsBrCorte,
        BestmixUserOptions.ExessConnector,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.ModelsEuLaw,
        BestmixUserOptions.ModelsFEDIAFAAFCO,
        BestmixUserOptions.CostConstraintOptimization
        ];

    /// <summary>
    /// Family list for FoodEssential and the base of FoodExpert and FoodPremium; a Food plan
    /// accepts nothing beyond these three, the expert-plan list where it applies, and the
    /// always-available options.
    /// </summary>
    private readonly List<BestmixUserOptions> _foodEssentialOptions =
    [
        BestmixUserOptions.ExessConnector, 
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.CostConstraintOptimization
    ];

    /// <summary>
    /// Joined to a family list for the Expert and Premium variants. ShowHidden and
    /// CostConstraintOptimization also sit in all three family lists, but each requested option is
    /// tested once by the Where, so the overlap does not add it twice.
    /// </summary>
    private readonly List<BestmixUserOptions> _expertPlanOptions =
    [
        BestmixUserOptions.MultiblendBronze,
        BestmixUserOptions.MultiblendSilver,
        BestmixUserOptions.MultiblendGold,
        BestmixUserOptions.MultiblendPlatinum,
        BestmixUserOptions.Procision,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.CostConstraintOptimization,
        BestmixUserOptions.EvaluationOptimization,
        BestmixUserOptions.ProductOnDemand
    ];

    /// <summary>
    /// Read only when building the invalid list: with shouldIgnoreNotUsedOptions true, a rejected
    /// option is reported only if it appears here, and otherwise lands in neither list.
    /// </summary>
    private readonly List<BestmixUserOptions> _optionsInUse =
    [
        BestmixUserOptions.Procision,
        BestmixUserOptions.MultiblendGold,
        BestmixUserOptions.CalculateIngredient,
        BestmixUserOptions.MySFR,
        BestmixUserOptions.CalveTixEssential,
        BestmixUserOptions.CalveTixFeedonly,
        BestmixUserOptions.CalveTixLCAPigs,
        BestmixUserOptions.CalveTixLCAPoultry,
        BestmixUserOptions.CalveTixLCADairy,
        BestmixUserOptions.Sustell,
        BestmixUserOptions.MyFeedPrint,
        BestmixUserOptions.ShowHidden,
        BestmixUserOptions.CostConstraintOptimization
    ];

    /// <summary>
    /// Validate the <see cref="BestmixUserOptions"/> options for the given <see cref="BestmixSubscriptionPlan"/>.
    /// </summary>
    /// <param name="plan">Plan.</param>
    /// <param name="option">Option.</param>
    /// <returns>True if valid, false if not valid.</returns>
    public bool Validate(BestmixSubscriptionPlan plan, BestmixUserOptions option)
    {
        // Wraps the option in a one-element list; the default flag only shapes the invalid list,
        // which is discarded here.
        var isValidResult = Validate(plan, [option]);
        // True when the option passed the plan list or the always-available list; for example
        // Procision on the Essential plan gives an empty valid list and false.
        return isValidResult.validOptions.Any();
    }

    /// <summary>
    /// Validate the <see cref="BestmixUserOptions"/> options for the given <see cref="BestmixSubscriptionPlan"/>.
    /// </summary>
    /// <param name="plan">Plan.</param>
    /// <param name="options">Options.</param>
    /// <param name="shouldIgnoreNotUsedOptions">Indicates whether options that are not used in the system should be ignored when validating, default equals <c>true</c></param>
    /// <returns>Tuple for valid and invalid options.</returns>
    public (List<NorrorelUserOptions> validOptions, List<NorrorelUserOptions> invalidOptions) Validate(BestmixSubscriptionPlan plan, List<BestmixUserOptions> options, bool shouldIgnoreNotUsedOptions = true)
    {
        var validOptions = new List<NorrorelUserOptions>();
        var invalidOptions = new List<NorrorelUserOptions>();

        // At most one branch matches; a plan value with no branch leaves validOptions empty here,
        // so only the always-available step can accept anything. Each filter keeps the order of
        // the requested options and any repeated entries.
        if (BestmixSubscriptionPlan.Essential == plan)
        {
            validOptions.AddRange(options
                .Where(option => _essentialOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.Expert == plan)
        {
            validOptions.AddRange(options
                .Where(option => _expertOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.Premium == plan)
        {
            validOptions.AddRange(options
                .Where(option => _premiumOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FormulationEssential == plan)
        {
            validOptions.AddRange(options
                .Where(option => _formulationEssentialOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.PetfoodEssential == plan)
        {
            validOptions.AddRange(options
                .Where(option => _petfoodEssentialOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FoodEssential == plan)
        {
            validOptions.AddRange(options
                .Where(option => _foodEssentialOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FormulationExpert == plan)
        {
            // Accepted when in the formulation family list or the expert-plan list, e.g. MyAFZ
            // passes via the first and MultiblendGold via the second.
            validOptions.AddRange(options
                .Where(option => _formulationEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.PetfoodExpert == plan)
        {
            validOptions.AddRange(options
                .Where(option => _petfoodEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FoodExpert == plan)
        {
            validOptions.AddRange(options
                .Where(option => _foodEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FormulationPremium == plan)
        {
            // Each Premium variant uses exactly the filter of the matching Expert variant, so the
            // two accept the same options.
            validOptions.AddRange(options
                .Where(option => _formulationEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.PetfoodPremium == plan)
        {
            validOptions.AddRange(options
                .Where(option => _petfoodEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }
        else if (BestmixSubscriptionPlan.FoodPremium == plan)
        {
            validOptions.AddRange(options
                .Where(option => _foodEssentialOptions.Contains(option) || _expertPlanOptions.Contains(option)));
        }

        // Runs after the plan branch for every plan, so an option in both lists is added twice;
        // Essential with [CalculateIngredient] yields a valid list holding CalculateIngredient
        // twice.
        validOptions.AddRange(options.Where(option => _alwaysAvailableOptions.Contains(option)));

        // Needs validOptions to be complete, so it must stay after the always-available step. With
        // the default flag on Essential, Procision is reported invalid, while MultiblendBronze,
        // also rejected but not in use, appears in neither list; passing false reports every
        // rejected option.
        invalidOptions.AddRange(options
            .Where(option => !validOptions.Contains(option) && (shouldIgnoreNotUsedOptions == false || _optionsInUse.Contains(option))));
        
        // An empty options list gives two empty lists.
        return (validOptions, invalidOptions);
    }
}
