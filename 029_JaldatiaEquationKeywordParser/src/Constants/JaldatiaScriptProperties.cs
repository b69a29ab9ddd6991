/*
 * Names properties and collections as string constants. Most texts equal their member names, but
 * several groups differ: some price names shorten or drop words, three feeding-sheet names lose
 * their prefix, and the Jaldatia- and Script-prefixed members hold shorter or different texts.
 * Several members share one text, and code matching on the string cannot tell those apart, so pick
 * a member by its value rather than its name. As consts, the values are compiled into their
 * callers.
 */
namespace Jaldatia.EquationKeywordParser.Constants
{
	public class JaldatiaScriptProperties
	{
		/// <summary>
		/// Ingredient, Recipe, Product and Ration also appear in JaldatiaDomainTypeNames with the
		/// same text; keep both in step when renaming.
		/// </summary>
		public const string Ingredient = "Ingredient";
	    public const string Recipe = "Recipe";
	    public const string Product = "Product";
        public const string Ration = "Ration";
	    public const string AMTS = "AMTS";
	    public const string RecipeProject = "RecipeProject";
	    public const string RationProject = "RationProject";
	    public const string ProductionOrder = "ProductionOrder";
	    public const string Code = "Code";
	    public const string IngredientCode = "IngredientCode";
	    public const string FormulaCode = "FormulaCode";
	    public const string Description = "Description";
	    public const string IngredientDescription = "IngredientDescription";
	    public const string FormulaDescription = "FormulaDescription";
	    public const string Analysis = "Analysis";
	    public const string Parameters = "Parameters";
        public const string Allergens = "Allergens";
        public const string Claims = "Claims";
        public const string Origins = "Origins";
        public const string TableParameters = "TableParameters";
        public const string Table = "Table";
        public const string Parameter = "Parameter";
        public const string Coefficients = "Coefficients";
        public const string Site = "Site";
        public const string SiteForAnalysis = "SiteForAnalysis";
        public const string CustomerForAnalysis = "CustomerForAnalysis";
        public const string Customer = "Customer";
        public const string Concentrate = "Concentrate";
        public const string IngredientCustomer = "IngredientCustomer";
        public const string FormulaSite = "FormulaSite";
        public const string FormulaCustomer = "FormulaCustomer";
        public const string FormulaVersion = "FormulaVersion";
        public const string Folder = "Folder";
        public const string HasCoefficientSet = "HasCoefficientSet";
        public const string CoefficientSet = "CoefficientSet";
        /// <summary>
        /// JaldatiaAnalysisBase further down holds the same text, AnalysisBase. Likewise
        /// JaldatiaFormulaOptimizationStatus matches OptimizationStatus and
        /// JaldatiaModelAnimalGroup matches ModelAnimalGroup.
        /// </summary>
        public const string AnalysisBase = "AnalysisBase";
        public const string Version = "Version";
        public const string ActiveVersion = "ActiveVersion";
        /// <summary>
        /// The text is Type, not FormulaType, so a lookup spelled like the member name does not
        /// match.
        /// </summary>
        public const string FormulaType = "Type";
        public const string AnimalType = "AnimalType";
        public const string Template = "Template";
        public const string ModelAnimalGroup = "ModelAnimalGroup";
        public const string OptimizationStatus = "OptimizationStatus";
        public const string PriceWithoutCosts = "PriceWithoutCosts";
        public const string HasPrice = "HasPrice";
        /// <summary>
        /// Price is also the text of RecipePrice. Both are consts with equal value, so one switch
        /// on a string cannot use both as case labels, because the compiler rejects duplicate
        /// cases.
        /// </summary>
        public const string TotalPrice = "Price";
        public const string BasisPrice = "BasisPrice";
        public const string ConcentratePrice = "ConcentratePrice";
        /// <summary>
        /// These three shorten ReferenceNutrient to RefNutr in their text, e.g.
        /// BasisPricePerReferenceNutrient holds BasisPricePerRefNutr, while ReferenceNutrient and
        /// ReferenceNutrientValue below keep the full word.
        /// </summary>
        public const string PricePerReferenceNutrient = "PricePerRefNutr";
        public const string BasisPricePerReferenceNutrient = "BasisPricePerRefNutr";
        public const string ConcentratePricePerReferenceNutrient = "ConcentratePricePerRefNutr";
        /// <summary>
        /// Like TotalPrice, this drops Total from its text, giving PriceOnProduct, while the basis
        /// and concentrate forms keep their full names.
        /// </summary>
        public const string TotalPriceOnProduct = "PriceOnProduct";
        public const string BasisPriceOnProduct = "BasisPriceOnProduct";
        public const string ConcentratePriceOnProduct = "ConcentratePriceOnProduct";
        public const string AddedCost = "AddedCost";
        public const string AddedCostConcentrate = "AddedCostConcentrate";
        public const string ProductionCost = "ProductionCost";
        public const string Margin = "Margin";
        public const string Evaporation = "Evaporation";
        public const string EvaporationCost = "EvaporationCost";
        public const string InclusionRate = "InclusionRate";
        public const string InclusionRateDM = "InclusionRateDM";
        public const string OverlayPrice = "OverlayPrice";
        public const string ReferenceNutrient = "ReferenceNutrient";
        public const string ReferenceNutrientValue = "ReferenceNutrientValue";
        public const string BatchWeight = "BatchWeight";
        public const string TotalWeight = "TotalWeight";
        public const string AllergenPortionWeight = "AllergenPortionWeight";
        public const string Composition = "Composition";
        public const string LotComposition = "LotComposition";
        public const string FeedingSheetComposition = "FeedingSheetComposition";
        public const string ValidFrom = "ValidFrom";
        public const string ValidTill = "ValidTill";
        public const string FeedingSheetNutrients = "FeedingSheetNutrients";
        public const string Recipes = "Recipes";
        public const string Rations = "Rations";
        public const string Sequence = "Sequence";
        public const string PONumber = "PONumber";
        public const string InternalReference = "InternalReference";
        public const string ProductionLine = "ProductionLine";
        public const string ProductionOrderTemplate = "ProductionOrderTemplate";
        /// <summary>
        /// Same text as TotalPrice.
        /// </summary>
        public const string RecipePrice = "Price";
        public const string RecipePricelist = "RecipePricelist";
        public const string FeedingSheetParameterCode = "FeedingSheetParameterCode";
        public const string FeedingSheetFrom = "FeedingSheetFrom";
        public const string FeedingSheetTill = "FeedingSheetTill";
        public const string FeedingSheetStep = "FeedingSheetStep";
        public const string FeedingSheetValue = "FeedingSheetValue";
        /// <summary>
        /// These three carry no FeedingSheet prefix in their text: the values are Nutrient, Show
        /// and ConstraintType. Nutrient is also the text of JaldatiaDomainTypeNames.Nutrient.
        /// ScriptFormulaFeedingSheetNutrient below holds the prefixed FeedingSheetNutrient, so this
        /// member's name and that member's value look alike but differ.
        /// </summary>
        public const string FeedingSheetNutrient = "Nutrient";
        public const string FeedingSheetNutrientShow = "Show";
        public const string FeedingSheetConstraintType = "ConstraintType";
        public const string FeedingSheetNutrient1 = "FeedingSheetNutrient1";
        public const string FeedingSheetNutrient2 = "FeedingSheetNutrient2";
        public const string FeedingSheetNutrient3 = "FeedingSheetNutrient3";
        public const string FeedingSheetTotalBalancedAmount = "FeedingSheetTotalBalancedAmount";
        public const string FeedingSheetTotalBalancedMinimum = "FeedingSheetTotalBalancedMinimum";
        public const string FeedingSheetTotalBalancedMaximum = "FeedingSheetTotalBalancedMaximum";
        public const string FeedingSheetTotalBalancedConstraintType = "FeedingSheetTotalBalancedConstraintType";
        public const string FeedingSheetMilkAtMinimumAmount = "FeedingSheetMilkAtMinimumAmount";
        public const string FeedingSheetMilkAtMaximumAmount = "FeedingSheetMilkAtMaximumAmount";
        public const string RobotFeeding = "RobotFeeding";
        public const string FeedingSheetTotalNonBalancedAmount = "FeedingSheetTotalNonBalancedAmount";
        public const string FeedingSheetTotalNonBalancedMinimum = "FeedingSheetTotalNonBalancedMinimum";
        public const string FeedingSheetTotalNonBalancedMaximum = "FeedingSheetTotalNonBalancedMaximum";
        public const string FeedingSheetTotalNonBalancedConstraintType = "FeedingSheetTotalNonBalancedConstraintType";
        /// <summary>
        /// Each of these five has a standalone name below made from its suffix. The standalone
        /// group adds OnBase, which has no AnalysisConstraints form.
        /// </summary>
        public const string AnalysisConstraintsAbsolute = "AnalysisConstraintsAbsolute";
        public const string AnalysisConstraintsOnProduct = "AnalysisConstraintsOnProduct";
        public const string AnalysisConstraintsOnDryMatter = "AnalysisConstraintsOnDryMatter";
        public const string AnalysisConstraintsOnReferenceNutrient = "AnalysisConstraintsOnReferenceNutrient";
        public const string AnalysisConstraintsInConcentrate = "AnalysisConstraintsInConcentrate";
        public const string OnBase = "OnBase";
        public const string OnDryMatter = "OnDryMatter";
        public const string OnReferenceNutrient = "OnReferenceNutrient";
        public const string InConcentrate = "InConcentrate";
        public const string OnProduct = "OnProduct";
        public const string Absolute = "Absolute";
        public const string IngoingAmount = "IngoingAmount";
        public const string HasAmount = "HasAmount";
        /// <summary>
        /// Amount has DryMatter, ReferenceNutrient and Concentrate variants here, but none for
        /// OnProduct, OnBase or Absolute.
        /// </summary>
        public const string Amount = "Amount";
        public const string AmountDryMatter = "AmountDryMatter";
        public const string AmountReferenceNutrient = "AmountReferenceNutrient";
        public const string AmountConcentrate = "AmountConcentrate";
        public const string Value = "Value";
        public const string Percentage = "Percentage";
        public const string CalculatedStatus = "CalculatedStatus";
        public const string DeclarationStatus = "DeclarationStatus";
        /// <summary>
        /// The text ends in a lowercase value, MaxCCvalue. An ordinal, case-sensitive comparison
        /// against MaxCCValue spelled like the member name therefore does not match.
        /// </summary>
        public const string MaxCCValue = "MaxCCvalue";
        public const string ParticulateValue = "ParticulateValue";
        public const string TotalCcValue = "TotalCcValue";
        public const string Minimum = "Minimum";
        public const string Maximum = "Maximum";
        public const string LowerLimit = "LowerLimit";
        public const string UpperLimit = "UpperLimit";
        public const string Target = "Target";
        public const string Use = "Use";
        public const string MinimumGuaranteed = "MinimumGuaranteed";
        public const string MaximumGuaranteed = "MaximumGuaranteed";
        public const string OwnMaterial = "OwnMaterial";
        /// <summary>
        /// Plural collection names. Most have a singular with the same stem in
        /// JaldatiaDomainTypeNames, such as Sites and Site or Nutrients and Nutrient, but
        /// RecipeFolders and ParameterFieldListItems have none.
        /// </summary>
        public const string Sites = "Sites";
        public const string Customers = "Customers";
        public const string CoefficientSets = "CoefficientSets";
        public const string Equations = "Equations";
        public const string LookupTables = "LookupTables";
        public const string Folders = "Folders";
        public const string RecipeFolders = "RecipeFolders";
        public const string ParameterFieldListItems = "ParameterFieldListItems";
        public const string AnimalTypes = "AnimalTypes";
        public const string RecipeTemplates = "RecipeTemplates";
        public const string RationTemplates = "RationTemplates";
        public const string RecipeProjectTemplates = "RecipeProjectTemplates";
        public const string RationProjectTemplates = "RationProjectTemplates";
        public const string ProductionOrderTemplates = "ProductionOrderTemplates";
        public const string Nutrients = "Nutrients";
        public const string ProductionLines = "ProductionLines";
        public const string IngredientPricelists = "IngredientPricelists";
        public const string RecipePricelists = "RecipePricelists";
        /// <summary>
        /// None of these texts keeps the Jaldatia prefix. AnalysisBase, OptimizationStatus and
        /// ModelAnimalGroup repeat earlier members. JaldatiaFormulaFeedingSheetOptimization
        /// shortens to Optimization, and JaldatiaEquationContext gains Type to become
        /// EquationContextType.
        /// </summary>
        public const string JaldatiaAnalysisBase = "AnalysisBase";
        public const string JaldatiaFormulaOptimizationStatus = "OptimizationStatus";
        public const string JaldatiaFormulaFeedingSheetOptimization = "Optimization";
        public const string JaldatiaRationSubType = "RationType";
        public const string JaldatiaRecipeSubType = "RecipeType";
        public const string JaldatiaLotSubType = "LotType";
        public const string JaldatiaModelAnimalGroup = "ModelAnimalGroup";
        public const string JaldatiaAllergenStatus = "AllergenStatus";
        public const string JaldatiaClaimStatus = "ClaimStatus";
        public const string JaldatiaEquationContext = "EquationContextType";
        /// <summary>
        /// The Script-prefixed members hold short texts unlike their names, e.g.
        /// ScriptFormulaCompositionValue holds Material and
        /// ScriptProductionOrderLotCompositionValue holds LotMaterial.
        /// </summary>
        public const string ScriptFormulaCompositionValue = "Material";
        public const string ScriptProductionOrderLotCompositionValue = "LotMaterial";
        public const string ScriptFormulaFeedingSheetCompositionValue = "FeedingSheetMaterial";
        public const string ScriptFormulaFeedingSheetNutrient = "FeedingSheetNutrient";
        public const string ScriptFormulaFeedingSheetNutrientConstraint = "FeedingSheetNutrientConstraint";
        public const string ScriptFormulaFeedingSheetMaterialConstraint = "FeedingSheetMaterialConstraint";
        /// <summary>
        /// ScriptRecipeProjectRecipeValue and ScriptFormulaData both hold Recipe, the same text as
        /// Recipe above. ScriptRationProjectRationValue holds Ration, the same as Ration. Matching
        /// on the string alone cannot tell these apart.
        /// </summary>
        public const string ScriptRecipeProjectRecipeValue = "Recipe";
        public const string ScriptRationProjectRationValue = "Ration";
        public const string ScriptFormulaData = "Recipe";
    }
}
