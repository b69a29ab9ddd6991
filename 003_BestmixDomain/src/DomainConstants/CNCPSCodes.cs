/*
 * Holds three fixed, ordered lists of string codes: nutrient and feed-property codes, animal and
 * environment input codes, and ration result codes. Each list is a static readonly field. It is
 * set once when the class is first used and after that is only read; nothing here links the lists
 * to each other or checks them. Some codes occur in more than one list, for example "Starch",
 * "NDF", "Urea" and "Inputted_RUP", so a caller must know which list it is searching. The #region
 * blocks only group entries for reading; they change neither the contents nor the order, and
 * enumerating a list returns its codes in the order written.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.DomainConstants;

/// <summary>
/// A static class, so it has no instances and holds no per-call state; callers read the lists as
/// CNCPSCodes.Nutrients, CNCPSCodes.InputParameters and CNCPSCodes.ResultParameters. Because the
/// fields are readonly, no code can swap a list for another one. Each field is declared as
/// IEnumerable&lt;string&gt;, so callers get a sequence to enumerate and no indexer, Count or Add.
/// Any change to a code therefore has to be made in this source.
/// </summary>
public static class CNCPSCodes
{
    #region --Public static fields
    
    /// <summary>
    /// Feed-composition codes, covering base nutrients, amino acids, lipid fractions and minerals,
    /// then rate ("_kd"), "_ID" and "_BioAvail" properties, additives, toxins and vitamins. Lookups
    /// with default string equality are case-sensitive. "Met" here does not match "MET" in
    /// ResultParameters, and "Ca" does not match "Ca_DM", so compare exact spellings. Contains on
    /// an IEnumerable walks the sequence on each call, so for repeated lookups build a
    /// HashSet&lt;string&gt; once and reuse it. The last entry, "Vit_B12", has no trailing comma,
    /// so a new code added after it needs one. Inserting a code in the middle moves every later
    /// code one position along.
    /// </summary>
    public static readonly IEnumerable<string> Nutrients = 
    [
        #region Nutrient categories
        "DM", "Conc", "Forage", "CP", "SP", "NPN", "ADIP", "NDIP", "Acetic", 
        "Propionic", "Butyric", "Lactic", "OtherOas", "Sugar", "Starch", "ADF", "NDF", 
        "peNDF", "Lignin", "Ash", "NDIP_DM", "ADIP_DM", "Lignin_DM", 
        #endregion Nutrient categories
        
        #region Amino acids
        "Met", "Lys", "Arg", "Thr", "Leu", "Ile", "Val", "His", "Phe", "Trp", 
        #endregion Amino acids
        
        #region Lipids
        "EE", "TFA_EE", "TFA_DM", "Glycerol", "C12_0", "C14_0", "C16_0", "C16_1", "C18_0", 
        "C18_1_Trans", "C18_1_Cis", "C18_2", "C18_3", "C18_4", "OtherLipid",
        #endregion Lipids
        
        #region Minerals
        "Ca", "P", "Mg", "K", "S", "Na", "Cl", "Fe", "Zn", "Cu", "Mn", "Se",
        "Co", "I", "VitA", "VitD", "VitE", 
        #endregion Minerals

        #region Waste fractions/properties (CHO A1-4, B1-3, C, Protein A, B1-3, C)
        "CHO_A1_kd", "CHO_A2_kd", "CHO_A3_kd", "CHO_A4_kd", "CHO_B1_kd", "CHO_B2_kd",
        "CHO_B3_kd", "CHO_C_kd", "Prot_A_kd", "Prot_B1_kd", "Prot_B2_kd", "Prot_B3_kd", 
        "Prot_C_kd", "LipolysisRate", "AdjFactor", "CHO_A1_ID", "CHO_A2_ID", "CHO_A3_ID", 
        "CHO_A4_ID", "CHO_B1_ID", "CHO_B2_ID", "CHO_B3_ID", "CHO_C_ID", 
        #endregion Waste fractions/properties (CHO A1-4, B1-3, C, Protein A, B1-3, C)

        #region Waste fractions/properties (Protein A-C, Lipids, and Org)
        "Prot_A_ID", "Prot_B1_ID", "Prot_B2_ID", "Prot_B3_ID", "Prot_C_ID", 
        "Fat_ID", "Ash_ID", "C12_0_ID", "C14_0_ID", "C16_0_ID", "C16_1_ID", "C18_0_ID", 
        "C18_1_Trans_ID","C18_1_Cis_ID", "C18_2_ID", "C18_3_ID", "C18_4_ID", "OtherLipid_ID", 
        #endregion Waste fractions/properties (Protein A-C, Lipids, and Org)
        
        #region Waste fractions/properties (DHA, EPA, DPA, NEl, and minerals)
        "DHA_ID", "EPA_ID", "DPA_ID", "NEl_3X", "Ca_BioAvail", "P_BioAvail", "Mg_BioAvail", "K_BioAvail", 
        "S_BioAvail", "Na_BioAvail", "Cl_BioAvail", "Fe_BioAvail", "Zn_BioAvail", "Cu_BioAvail", 
        "Mn_BioAvail", "Se_BioAvail", "Co_BioAvail", "I_BioAvail", "VitA_BioAvail", "VitD_BioAvail", 
        "VitE_BioAvail", 
        #endregion Waste fractions/properties (DHA, EPA, DPA, NEl, and minerals)

        #region Additives
        "Monensin", "Lasalocid", "Decoquinate", "Yeast", "Beta_Agonist", "Virginiamycin",
        "Aureomycin", "Chlortetracycline", "Oxytetracycline", "Salinomycin", "Zinc_Bacitracin", "Niacin", 
        #endregion Additives
        
        #region Additional compounds
        "Biotin", "Choline", "Chromium", "Org_Chromium", "Org_Zinc", "Org_Copper", "Org_Manganese",
        "Org_Selenium", "Org_Cobalt", "Enzymes", "Toxin_Binders", "Flavor", 
        #endregion Additional compounds

        #region Inputted feed curve controls
        "Inputted_DCAD1", "Inputted_DCAD2",
        #endregion Inputted feed curve controls

        #region Inputted RUP/RDP and computed RUP/RDP
        "Inputted_RUP", "Inputted_RDP", "Inputted_RUP_CP", "Inputted_RDP_CP", "Urea",
        "Vegetable_Fat", "Animal_Protein", "Inputted_NEg", "Inputted_NEm", 
        "Inputted_TDN", "Salt", "Organic_Fe", "Carotene", "Beta_Carotene", 
        "Thiamine", "Amprolium", "Bambermycin", "Fenbendazole", "MGA", "Neomycin_Base", 
        "Rabon", "Rumatel", "Tylosin", "Tilmicosin", "EDDI", "Altosid", "Diflubenzuron", 
        "Zilpaterol", "Natural_Vit_E", "TSI", "Gosypol", "DHA", "EPA", "DPA", "Molybdenum",
        #endregion Inputted RUP/RDP and computed RUP/RDP

        #region Feed contaminants and toxins
        "Aflatoxin_B1", "Aflatoxin_B2", "Aflatoxin_G1", "Aflatoxin_G2", 
        "Vomitoxin", "DON_3_Acetyl", "DON_15_Acetyl", "Zearalenone", "Ochratoxin", 
        "T2", "Fumonisin_B1", "Fumonisin_B2", "Fumonisin_B3", "Mold", "Ergot", "Slaframine",
        "Patulin", "Citrinin",
        #endregion Feed contaminants and toxins

        #region Other
        "P_Avail", "uNDF", "dNDF_x", "dStarch2", "dStarch7",
        #endregion Other

        #region dNDF and uNDF
        "dNDF_In_Vitro_Hours", "uNDF_For_CHO_C", "dNDF_12HR", "dNDF_30HR", "dNDF_72HR", "dNDF_120HR",
        "dNDF_240HR", "uNDF_12HR", "uNDF_30HR", "uNDF_72HR", "uNDF_120HR", "uNDF_240HR",
        #endregion dNDF and uNDF

        #region Misc computed and inputted values
        "Use_UN_Ross", "RUN_Ross", "IUN_Ross", "CP_NPN", "BMD", "Sulfamethazine", "Laidlomycin", "Poloxalene", "Ractopamine", "Menadione", 
        #endregion Misc computed and inputted values
        
        #region Vitamins
        "Vit_C", "Riboflavin", "PantothenicAcid", "Pyridoxine", "FolicAcid", "Vit_B12"
        #endregion 
    ];
    
    /// <summary>
    /// Animal, breed, milk, body-weight and environment input codes. "Lactation Number" and "Milk
    /// Crude Protein" contain spaces, unlike every other code in this class. Any code that turns
    /// these strings into identifiers, property names or unquoted column names has to handle those
    /// spaces. Spacing and casing vary even between related codes, for example "MilkFat" and "Milk
    /// Crude Protein". Match each code character for character against what the consumer expects.
    /// The last entry has no trailing comma, so appending a code after it needs one first.
    /// </summary>
    public static readonly IEnumerable<string> InputParameters = 
    [
        #region Individual Animal and Breed Information
        "Name", "Age", "DaysPreg", "DaysSinceCalving", "CalvingInterval", 
        "Lactation Number", "CBW", "AOFC", "MilkProduction", "MilkFat", 
        "MilkProtein", 
        #endregion Individual Animal and Breed Information

        #region Milk composition and lactation performance
        "Milk Crude Protein", "MilkLactose", "RelativeMilkProd",
        "BCS9", "BCS5", "Target_BCS9", "Target_BCS5", "DaysToReachTargetBCS", 
        "BreedType", "BreedingSystem", 
        #endregion Milk composition and lactation performance

        #region Cross-breed Additive Genetic Effects
        "Breed_1", "Breed_2", "Breed_3", "Additive", 
        #endregion Cross-breed Additive Genetic Effects

        #region Animal Environment variables
        "HairDepth", "CoatCondition",  "Panting", "Scale_Weight", 
        "HowToComputeGain", "MeanSBW",  "MatureSBW", "MeanFBW", 
        "MatureFBW", "PeriodInSBW", "PeriodOutSBW", "PeriodInFBW", 
        "PeriodOutFBW", "FinalSBW", "FinalFBW", "DaysInPeriod", 
        "ADG", "FinalBodyFat", 
        #endregion Animal Environment variables

        #region Animal Environment variables
        "HrsStanding", "NumPositionChanges", "FlatDistance", "SlopedDistance", 
        "MudDepth", "Temp", "Prev_Temp", "RH", "Prev_RH", "Wind", "Prev_Wind", 
        "HrsInSun", "Prev_HrsInSun", "StormExposure", "MinNightTemp", "Rainfall", 
        #endregion Animal Environment variables

        #region Other Animal Environment variables
        "CleanWool", "Pred_DMI_Growing_Animal_Bias_Adjustment", "Always_Use_Dairy_Min_Req_and_Supply"
        #endregion Other Animal Environment variables
    ];
    
    /// <summary>
    /// Output codes for intake, energy and protein supply, amino-acid ratios, mineral requirements
    /// and supply, fatty-acid intake and digestibility results. Many base codes have unit or
    /// scaling variants listed as separate entries, for example "Monensin" and "Monensin_ppm", or
    /// "Ca", "Ca_DM", "Ca_Added" and "Ca_Added_perDM". In the first several regions the comma
    /// between regions sits at the start of the next region, after its #region line. If that
    /// leading comma is removed, the last code of one region and the first code of the next stop
    /// being separate elements and the list no longer compiles. The later regions end with trailing
    /// commas instead. Keep one separator between regions when moving or adding blocks.
    /// </summary>
    public static readonly IEnumerable<string> ResultParameters = 
    [
        #region Inputted and computed milk production variables
        "Inputted_Milk_Production", "Actual_Milk_Production", "perDM", "DMI", 
        "DMI_per_BW"
        #endregion Inputted and computed milk production variables
        
        #region Various/miscellaneous nutritionally unclassified variables
        , 
        "DMI_NRC", "DMI_NASEM", "DMI_NASEM_Fiber", "ForageNDF_perBW", 
        "Forage", "MEProd", "MPProd", "MEng"
        #endregion Various/miscellaneous nutritionally unclassified variables

        #region Various interpretation variables
        , 
        "MP", "ME_req_perDMI", "MP_req_perDMI", "MPSupp", "MPSupp_per_DMI", "RumenNH3", "Peptides", "NFC", 
        "peNDF", "peCHO_C", "peCHO_C_BW", "Lactic", "Sugar", "Starch", "Sugar_plus_Starch",
        "SolFiber", "CHO_C", "Ferm_CHO", "Ferm_CHO_DM", "Ferm_Fiber_DM", "Ferm_Starch_DM", 
        "Ferm_Starch_Starch", "Ferm_Sugar_DM", "Ferm_SolFiber_DM", "DTC_BCS", "MUN", "UreaCost", 
        "EE", "LCFA", "TotalUNSAT", "LYS_perMP", "MET_perMP", "LYStoMET", "LYS_perReq", "MET_perReq"
        #endregion Various interpretation variables
        
        #region Predicted milk yield and feeding utilization and value variables
        , "LYS", "MET", "Pred_Milk_True_Protein_Yield_g", "Actual_Milk_True_Protein_Yield_g",
        "Pred_Milk_True_Protein_Yield_per", "Pred_Milk_Fat_Yield_g", "Actual_Milk_Fat_Yield_g",
        "Pred_Milk_Fat_Yield_per", "Pred_Milk_Yield", "Component_Yield", "Component_Yield_perBW",
        "AMTS_Casein_Yield", "AMTS_VS_Cheddar_Yield", "CNCPS_Rumen_pH", "AMTS_Rumen_pH", "AMTS_Rumen_pH_Hrs_Below_5_8",
        "RDP_DM", "SolP", "MEConc", "NElConc", "NEgConc", "NEmConc", "Ash", "ForageNDF_perNDF",
        "NDF", "ADF", "TDN", "CP"
        #endregion Predicted milk yield and feeding utilization and value variables
        
        #region Rations/supplemental minerals, vitamins, protein, and medicated additive variables
        ,
        "NEl_3X", "NEl_3X_Conc", "Monensin", "Monensin_ppm", "DCAD1", 
        "Ca_Rqd", "P_Rqd", "K_Rqd", "Mg_Rqd", "S_Rqd", "Na_Rqd", "Cl_Rqd", "Fe_Rqd", "Zn_Rqd", 
        "Co_Rqd", "I_Rqd", "Mn_Rqd", "Se_Rqd", "Cu_Rqd", 
        "VitA_Rqd", "VitD_Rqd", "VitE_Rqd", "Ca_Rqd_NASEM", "P_Rqd_NASEM", "K_Rqd_NASEM", "Mg_Rqd_NASEM", "S_Rqd_NASEM", 
        "Na_Rqd_NASEM", "Cl_Rqd_NASEM", "Fe_Rqd_NASEM", "Zn_Rqd_NASEM", "Co_Rqd_NASEM", "I_Rqd_NASEM", "Mn_Rqd_NASEM", 
        "Se_Rqd_NASEM", "Cu_Rqd_NASEM", "VitA_Rqd_NASEM", "VitD_Rqd_NASEM", "VitE_Rqd_NASEM", 
        "Ca_DM", "P_DM", "K_DM", "Mg_DM", "S_DM", "Na_DM", "Cl_DM", "Fe_ppm", "Zn_ppm", "Co_ppm", "I_ppm", 
        "Mn_ppm", "Se_ppm", "Cu_ppm", "VitA_KIU_kg", "VitD_KIU_kg", "VitE_IU_kg", 
        "Ca", "P", "K", "Mg", "S", "Na", "Cl", "Fe", "Zn", "Co", "I", "Mn", "Se", "Cu", "VitA", "VitD", "VitE", 
        "Biotin", "Niacin", "Niacin_ppm", "Chromium", "Choline", "Lasalocid", "Lasalocid_ppm", 
        "Chlortetracycline", "Chlortetracycline_ppm", "Salt", "DCAD2", "Org_Zn", "Org_Se", "Org_Co", "Org_Mn", "Org_Cu", 
        "Org_Chromium"
        #endregion Rations/supplemental minerals, vitamins, protein, and medicated additive variables
        
        #region Recommendation and AA/MP and AA/ME and MP variables
        , 
        "ARG_perMP", "THR_perMP", "LEU_perMP", "ILE_perMP", "VAL_perMP", "HIS_perMP", "PHE_perMP", "TRP_perMP", 
        "ARG_perReq", "THR_perReq", "LEU_perReq", "ILE_perReq", "VAL_perReq", "HIS_perReq", "PHE_perReq", "TRP_perReq", 
        "ARG", "THR", "LEU", "ILE", "Val", "HIS", "PHE", "TRP", "MilkFeverRisk", "Total_Manure_N", "Total_Manure_P"
        #endregion Recommendation and AA/MP and AA/ME and MP variables

		#region Supplemented minerals and vitamins
        , "Ca_Added",
        "P_Added", "K_Added", "Mg_Added", "S_Added", "Na_Added", "Cl_Added", "Fe_Added", "Zn_Added",
        "Co_Added", "I_Added", "Mn_Added", "Se_Added", "Cu_Added", "VitA_Added", "VitD_Added", "VitE_Added", 
        "Inputted_RUP", "Inputted_RDP", "Inputted_RUP_CP", "Inputted_RUP_DM", "Inputted_RDP_CP", "Inputted_RDP_DM", 
        "Urea", "Vegetable_Fat", "Animal_Protein", "Inputted_NEg", "Inputted_NEg_Conc", "Inputted_NEm", "Inputted_NEm_perKg", "Inputted_NEl",
        "Inputted_NEl_perKg", "Inputted_TDN", "Inputted_TDN_perDM", 
        #endregion Supplemented minerals and vitamins
        
        #region Creatively named minerals and additives and feed contaminants
        "Organic_Fe", "Carotene", "Beta_Carotene", 
        "Thiamine", "Amprolium", "Bambermycin", "Fenbendazole", "MGA", "Neomycin_Base", 
        "Rabon", "Rumatel", "Tylosin", "Tilmicosin", "EDDI", "Altosid", "Clarifly", "Zilpaterol", 
        "Natural_Vit_E", "Gosypol", "DHA", "EPA", "DHA_EPA_Ratio", "DPA", "Molybdenum", 
        "Aflatoxin_B1", "Aflatoxin_B2", "Aflatoxin_G1", "Aflatoxin_G2", 
        "Vomitoxin", "DON_3_Acetyl", "DON_15_Acetyl", "Zearalenone", "Ochratoxin", 
        "T2", "Fumonisin_B1", "Fumonisin_B2", "Fumonisin_B3", "Mold", "Ergot", "Slaframine", 
        "Patulin", "Citrinin",
        #endregion Creatively named minerals and additives and feed contaminants
        
        #region Remaining feed output variables
        "P_Avail", "uNDF",
        "C12_0_Intake", "C14_0_Intake", "C16_0_Intake", "C16_1_Intake", "C18_0_Intake", "C18_1_Trans_Intake", 
        "C18_1_Cis_Intake", "C18_2_Intake", "C18_3_Intake", "C18_4_Intake", "C16_to_C18_Intake", 
        "OtherLipid_Intake", "IntTFA_Intake", "LCFA_Intake", "RUFAL_Intake",  
        "Urea_kg", "RUP", "RDP", "RUP_CP", "RUP_DM", "RDP_CP", 
        "Forage_NDF_DM", "Lignin_DM", "uNDF_DM", 
        "Ca_Added_perDM", "P_Added_perDM", "K_Added_perDM", "Mg_Added_perDM", "S_Added_perDM", 
        "Na_Added_perDM", "Cl_Added_perDM", "Fe_Added_ppm", "Zn_Added_ppm", "Co_Added_ppm", "I_Added_ppm", 
        "Mn_Added_ppm", "Se_Added_ppm", "Cu_Added_ppm", "VitA_Added_KIU_kg", "VitD_Added_KIU_kg", "VitE_Added_IU_kg",
        "Milk_Urea_mg_dl", "Total_NDF_perBW", "MET_to_ME", "LYS_to_ME", "ARG_to_ME", "THR_to_ME", "LEU_to_ME", "ILE_to_ME", 
        "VAL_to_ME", "HIS_to_ME", "PHE_to_ME", "TRP_to_ME", "EAA_to_ME", "Milk_Production_perBW", "ECM", "ECM_perBW", 
        "Feed_Efficiency", "Concentrate_Intake_perBW", "EAA", "Total_EAA_Rqd", "CH4",
        #endregion Remaining feed output variables
        
        #region Additional Nutrition Parameters for Optimization
        "Butyric", "Butyric_g", "Butyric_perDM", "Acetic_perDM", "Propionic_perDM", "uNDF_per_BW", 
        "CHO_C_per_DM", "dNDF_12HR", "dNDF_30HR", "dNDF_72HR", "dNDF_120HR", "dNDF_240HR", "uNDF_12HR_perBW", 
        "uNDF_30HR_perBW", "uNDF_72HR_perBW", "uNDF_120HR_perBW", "uNDF_240HR_perBW", "Molybdenum_ppm", 
        "Allowable_Milk_perBW", "aNDFom_kg", "TFA_perDM", "Forage_uNDF_30HR_kg", "Forage_dNDF_30HR_kg", "Forage_kg", 
        "Microbial_MP_perMP", "ME_Milk_to_Feed", "MP_Milk_to_Feed", "ME_ADG_plus_Preg", "MP_ADG_plus_Preg" 
        #endregion Additional Nutrition Parameters for Optimization
    ];
    #endregion Public static fields
}
