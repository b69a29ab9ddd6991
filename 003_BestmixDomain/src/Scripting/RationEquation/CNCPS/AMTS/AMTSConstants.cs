/*
 * String names used for AMTS data within CNCPS ration equations: DEFAULT_NAME plus field names for
 * animal, breed, environment, gain and ingredient data. Because these are const fields, their
 * values are compiled into calling assemblies, so changing one requires rebuilding those callers.
 */
namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	public static class AMTSConstants
	{
		public const string DEFAULT_NAME = "default";

		public const string NAME = "Name";
		public const string ID = "ID";
		/// <summary>
		/// Three breed slots, numbered 1 to 3 in their key strings.
		/// </summary>
		public const string BREED1 = "Breed_1";
		public const string BREED2 = "Breed_2";
		public const string BREED3 = "Breed_3";
		public const string ADDITIVE = "Additive";
		public const string COAT_CONDITION = "CoatCondition";
		public const string PANTING = "Panting";
		public const string HOW_TO_COMPUTE_GAIN = "HowToComputeGain";
		public const string BREED_TYPE = "BreedType";
		public const string BREEDING_SYSTEM = "BreedingSystem";
		public const string ANIMAL_TYPE = "AnimalType";
		public const string INGREDIENT_CATEGORY = "IngredientCategory";
		public const string FEED_TYPE = "FeedType";
		public const string INGREDIENTS = "Ingredients";
		public const string INGRED_AMTS = "IngredAmts";
	}
}
