/*
 * Gathers the names of domain object types as string constants, and each text equals its member
 * name. Because they are const, each value is copied into the assemblies that use it when those
 * assemblies compile. A changed text reaches them only after they are rebuilt.
 */
namespace Jaldatia.EquationKeywordParser.Constants
{
	public static class JaldatiaDomainTypeNames
	{
		public const string Ingredient = "Ingredient";
	    public const string Product = "Product";
		public const string Recipe = "Recipe";
        public const string Ration = "Ration";
	    /// <summary>
	    /// RecipeProject, RationProject and ProductionOrder, and further down CoefficientSet, Site,
	    /// Customer, Folder, Parameter, AnimalType, RecipePricelist, ProductionOrderTemplate and
	    /// ProductionLine, also appear with the same text in JaldatiaScriptProperties. Nothing
	    /// links the two classes, so a rename must be made in both.
	    /// </summary>
	    public const string RecipeProject = "RecipeProject";
	    public const string RationProject = "RationProject";
        public const string ProductionOrder = "ProductionOrder";
        /// <summary>
        /// Singular forms such as Nutrient and Coefficient differ from the plural collection names
        /// in JaldatiaScriptProperties, such as Nutrients.
        /// </summary>
        public const string Nutrient = "Nutrient";
        public const string Coefficient = "Coefficient";
        public const string CoefficientSet = "CoefficientSet";
        public const string Site = "Site";
        public const string Customer = "Customer";
        public const string Folder = "Folder";
        public const string Equation = "Equation";
        public const string Parameter = "Parameter";
        public const string LookupTable = "LookupTable";
        public const string Allergen = "Allergen";
        public const string Claim = "Claim";
        public const string AnimalType = "AnimalType";
        public const string RecipeTemplate = "RecipeTemplate";
        public const string RationTemplate = "RationTemplate";
        public const string Origin = "Origin";
        public const string IngredientPricelist = "IngredientPricelist";
        public const string RecipePricelist = "RecipePricelist";
        public const string RecipeProjectTemplate = "RecipeProjectTemplate";
        public const string RationProjectTemplate = "RationProjectTemplate";
        public const string ProductionOrderTemplate = "ProductionOrderTemplate";
        public const string ProductionLine = "ProductionLine";
        /// <summary>
        /// Has no matching name in JaldatiaScriptProperties.
        /// </summary>
        public const string MaterialPriceList = "MaterialPriceList";
    }
}
