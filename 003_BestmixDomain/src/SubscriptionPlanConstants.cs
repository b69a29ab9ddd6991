/*
 * Constant strings for subscription plan checks: three claim-type URIs, a Readonly claim value,
 * and option codes for licensed feature sets and models. Because they are const, each value is
 * copied into every referencing assembly at compile time, so changing one means rebuilding the
 * callers as well.
 */
namespace Bestmix.Domain;

public static class SubscriptionPlanConstants
{
  
    public const string CLAIM_FEATURES = "https://schemas.norrorel.com/features";
    public const string CLAIM_TENANTS = "https://schemas.norrorel.com/tenants";
    public const string CLAIM_OPTIONS = "https://schemas.norrorel.com/options";

    /// <summary>
    /// A bare word rather than a URI, so it is not one of the claim types above.
    /// </summary>
    public const string CLAIM_READONLY = "Readonly";


    /// <summary>
    /// Each option code is a distinct literal; string equality in .NET is ordinal and
    /// case-sensitive by default, so a check only passes on an exact match.
    /// </summary>
    public const string OPTION_FEED = "BX-R_Feed";
    public const string OPTION_FOOD = "BX-R_Food";
    public const string OPTION_PETFOOD = "BX-R_Petfood";
    public const string OPTION_MYSFR = "BX-FRAP_SFR";
    public const string OPTION_EXESS = "BX-FRAP_ExESS";
    public const string OPTION_BULKBLENDING = "BX-FRAP_Bulk";
    public const string OPTION_PROCISION = "BX-FRAP_DRATAVIK";
    public const string OPTION_CALVETIX_ESS = "BX-CalveTix_ESS";
    public const string OPTION_CALVETIX_FEEDONLY = "BX-CalveTix_FeedOnly";
    public const string OPTION_CALVETIX_LCAPIGS = "BX-CalveTix_LCAPigs";
    public const string OPTION_CALVETIX_LCADAIRY = "BX-CalveTix_LCADairy";
    public const string OPTION_CALVETIX_LCAPOULTRY = "BX-CalveTix_LCAPoultry";
    public const string OPTION_SUSTELL = "BX-FRAP_Sustell";
    public const string OPTION_UPH_PREDICTION = "BX-PF_UPH";
    public const string OPTION_MYFEEDPRINT = "BX-FRAP_MyFeedPrint";
    /// <summary>
    /// The four multiblend tiers are separate codes, and nothing here ranks them against each
    /// other.
    /// </summary>
    public const string OPTION_MULTIBLEND_BRONZE = "BX-FRAP_MB_Bronze";
    public const string OPTION_MULTIBLEND_SILVER = "BX-FRAP_MB_Silver";
    public const string OPTION_MULTIBLEND_GOLD = "BX-FRAP_MBGOLD";
    public const string OPTION_MULTIBLEND_PLATINUM = "BX-FRAP_MB_Plat";
    /// <summary>
    /// Each model option is its own string, so enabling one model implies nothing about the others.
    /// </summary>
    public const string OPTION_MODELS_NRC = "BX-FRAP_NRC";
    public const string OPTION_MODELS_CNCPS = "BX-FRAP_CNCPS";
    public const string OPTION_MODELS_CVB = "BX-FRAP_CVB";
    public const string OPTION_MODELS_FiM = "BX-FRAP_FiM";
    public const string OPTION_MODELS_GfE = "BX-FRAP_GFE";
    public const string OPTION_MODELS_INRA = "BX-FRAP_INRA";
    public const string OPTION_MODELS_BRCorte = "BX-FRAP_BRCORTE";
    public const string OPTION_MODELS_EULaw = "BX-FRAP_EU-law";
    public const string OPTION_MODELS_FEDIAFAAFCO = "BX-FRAP_FEDIAF-AAFCO";
    public const string OPTION_MODELS_DAIRY_SIM = "BX-FRAP_DairySim";
    public const string OPTION_CALCULATE_INGREDIENT = "BX-FRAP_CI";
    public const string OPTION_MYAFZ = "BX-FRAP_MyAFZ";
    public const string OPTION_MYCVB = "BX-FRAP_MyCVB";
    public const string OPTION_SHOW_HIDDEN_FUNCTIONALITY = "BX-FRAP_SHOW_HIDDEN";
    public const string OPTION_COSTCONSTRAINT_OPTIMIZATION = "BX-R_CCOPT";
    public const string OPTION_EVALUATION_OPTIMIZATION = "BX-R_EVOPT";
    public const string OPTION_PRODUCT_ON_DEMAND = "BX-R_POD";
}
