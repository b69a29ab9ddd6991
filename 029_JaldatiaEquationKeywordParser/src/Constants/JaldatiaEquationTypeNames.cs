/*
 * Gives nine equation type names as string constants, each text equal to its member name, so
 * callers can compare or switch on them without typing the literal. As consts they are compiled
 * into each caller.
 */
namespace Jaldatia.EquationKeywordParser.Constants
{
	public static class JaldatiaEquationTypeNames
	{
	    public const string IngredientEquation = "IngredientEquation";
	    public const string LabelEquation = "LabelEquation";
        public const string RecipeEquation = "RecipeEquation";
        public const string RecipePriceCalculation = "RecipePriceCalculation";
        public const string RecipeInMultiblend = "RecipeInMultiblend";
        public const string RationEquation = "RationEquation";
        public const string RecipeProjectEquation = "RecipeProjectEquation";
        public const string RationProjectEquation = "RationProjectEquation";
        public const string ProductionOrderEquation = "ProductionOrderEquation";
    }
}
