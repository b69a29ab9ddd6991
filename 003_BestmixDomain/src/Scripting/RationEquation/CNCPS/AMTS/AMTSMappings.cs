/*
 * Turns a mapping name plus a user-facing code into the text value the CNCPS AMTS engine accepts.
 * Each category has its own frozen lookup table, and _mappingByKey picks the table by mapping
 * name. Get is the only public entry point: it finds the table, rejects a null value, and returns
 * the mapped text. For an unknown name, or a code missing from its table, it throws a
 * NorrorelException whose message is localised. All tables use the default string comparer, so
 * lookups are case-sensitive and must match exactly.
 */
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	/// <summary>
	/// Provides mappings from the dropdown codes shown to the end-user
	/// to the AMTS allowable values legal for use by the CNCPS feedLib.dll
	/// AMTS execution engine.
	/// </summary>
	public static class AMTSMappings
	{
		#region Internal load-time mapping objects

		/// <summary>
		/// Keys are two-digit strings, so "1" does not match "01". Some numbers in the range have
		/// no entry, and Get throws for them. "00" maps to the empty string; that empty string is
		/// returned as a normal value, not treated as missing.
		/// </summary>
		private static readonly FrozenDictionary<string, string> _amtsCodeByBreedCode
			= new Dictionary<string, string> {
				{"00", ""},
				{"01", "Angus"},
				{"02", "Ayrshire"},
				{"03", "Brown Swiss"},
				{"04", "Braford"},
				{"05", "Brahman"},
				{"06", "Brangus"},
				{"07", "Braunvieh"},
				{"08", "Canchin"},
				{"09", "Charolais"},
				{"10", "Chianina"},
				{"11", "Friesian"},
				{"12", "Galloway"},
				{"13", "Gelbvieh"},
				{"14", "Guernsey"},
				{"15", "Gir"},
				{"16", "Guzeratb"},
				{"17", "Hereford"},
				{"18", "Holstein"},
				{"19", "Jersey"},
				{"20", "Limousin"},
				{"21", "Longhorn"},
				{"22", "Maine Anjou"},
				{"23", "Nellore"},
				{"24", "Piedmontese"},
				{"26", "Polled Hereford"},
				{"27", "Red Poll"},
				{"28", "Sahiwalb"},
				{"29", "Salers"},
				{"31", "Shorthorn"},
				{"32", "Simmental"},
				{"34", "Tarentaise"}}.ToFrozenDictionary();

		/// <summary>
		/// Two source codes map to the same value, so Get("Additive", "3") returns "Ionopore",
		/// exactly as "2" does.
		/// </summary>
		private static readonly FrozenDictionary<string, string> _amtsCodeByAdditiveCode
			= new Dictionary<string, string> {
				{"1", "None"},
				{"2", "Ionopore"},
				{"3", "Ionopore"},
				{"4", "Ionopore + Implant"}}.ToFrozenDictionary();

		/// <summary>
		/// Keys are internal identifiers and values are the engine's wording. For example,
		/// "WetMatted" becomes "Mud on Legs".
		/// </summary>
		private static readonly FrozenDictionary<string, string> _amtsCodeByCoatConditionCode
			= new Dictionary<string, string> {
				{"CleanDry", "Clean and Dry"},
				{"SomeMud", "Some Mud"},
				{"WetMatted", "Mud on Legs"},
				{"SnowMud", "Heavily Covered"}}.ToFrozenDictionary();

		private static readonly FrozenDictionary<string, string> _amtsCodeByPantingCode
			= new Dictionary<string, string> {
				{"None", "None"},
				{"Rapid/Shallow", "Rapid/Shallow"},
				{"Open Mouth", "Open Mouth"}}.ToFrozenDictionary();

		/// <summary>
		/// "Use Period InOut" has no separate engine value and is sent as "Use Target SWG".
		/// </summary>
		private static readonly FrozenDictionary<string, string> _amtsCodeByHowToComputeGainCode
			= new Dictionary<string, string> {
				{"Use Inputted ADG", "Use Inputted ADG"},
				{"Use Period InOut", "Use Target SWG"},
				{"Use Target SWG", "Use Target SWG"}}.ToFrozenDictionary();

		/// <summary>
		/// Keys carry a numeric prefix, such as "1-Dairy", which must be passed in full to match.
		/// </summary>
		private static readonly FrozenDictionary<string, string> _amtsCodeByBreedTypeCode
			= new Dictionary<string, string> {
				{"3-Beef", "Beef"},
				{"1-Dairy", "Dairy"},
				{"2-DairyxBeef", "Dairy x Beef"}}.ToFrozenDictionary();

		private static readonly FrozenDictionary<string, string> _amtsCodeByBreedingSystemCode
			= new Dictionary<string, string> {
				{"1", "Straightbred"},
				{"2", "2-Way Cross"},
				{"3", "3-Way Cross"}}.ToFrozenDictionary();

		private static readonly FrozenDictionary<string, string> _amtsCodeByModelAnimalGroupCode
			= new Dictionary<string, string> {
				{"LactatingCow", "Lactating Dairy Cow"},
				{"DryCow", "Dry Cow"},
				{"LactatingBeefCow", "Lactating Beef Cow"},
				{"ReplacementHeifer", "Replacement Heifer"},
				{"GrowerFinisher", "Growing/Finishing"},
				{"DairySheep", "Lactating Sheep"},
				{"DryEwe", "Dry Sheep"},
				{"GrowerFinisherLamb", "Growing Sheep"},
				{"DairyGoat", "Lactating Goat"} }.ToFrozenDictionary();

		private static readonly FrozenDictionary<string, string> _amtsCodeByIngredientTypeCode
			= new Dictionary<string, string> {
				{"AD", "Additive"},
				{"AP", "Animal Protein"},
				{"CLF", "Calf Liquid Feed"},
				{"ES", "Energy"},
				{"F", "Fat"},
				{"GCF", "Grain Type Forage"},
				{"GLF", "Hay Type Forage"},
				{"VM", "MinVit"}}.ToFrozenDictionary();

		/// <summary>
		/// Static initialisers run in the order they appear in the text, so every table referenced
		/// here must be declared above. Otherwise this dictionary would hold null entries. Breed_1,
		/// Breed_2 and Breed_3 share one breed table.
		/// </summary>
		private static readonly FrozenDictionary<string, FrozenDictionary<string, string>> _mappingByKey
			= new Dictionary<string, FrozenDictionary<string, string>> {
					{"Breed_1", _amtsCodeByBreedCode},
					{"Breed_2", _amtsCodeByBreedCode},
					{"Breed_3", _amtsCodeByBreedCode},
					{"Additive", _amtsCodeByAdditiveCode},
					{"CoatCondition", _amtsCodeByCoatConditionCode},
					{"Panting", _amtsCodeByPantingCode},
					{"HowToComputeGain", _amtsCodeByHowToComputeGainCode},
					{"BreedType", _amtsCodeByBreedTypeCode},
					{"BreedingSystem", _amtsCodeByBreedingSystemCode},
					{"AnimalType", _amtsCodeByModelAnimalGroupCode},
					{"IngredientCategory", _amtsCodeByIngredientTypeCode}
				}.ToFrozenDictionary();

		#endregion//Internal load-time mapping objects

		/// <summary>
		/// Gets the AMTS allowable text value for the given mapping name and code.
		/// Throws an NorrorelException when no value is given or when no mapping
		/// exists for the name and value.
		/// </summary>
		public static string Get(string amtsName, string value) {
			// An unknown mapping name skips to the mapping error below. The null check must come
			// before the inner TryGetValue, because a frozen dictionary throws
			// ArgumentNullException for a null key.
			if (_mappingByKey.TryGetValue(amtsName, out FrozenDictionary<string, string> mappings)) {
				if (value == null) {
					// A translated text equal to "NO PROVIDER SET" means no translation is
					// available. In that case the token's default text is formatted with the
					// mapping name instead.
					string translatedValue = BestmixToken.MsgBox_Equation_CNCPSParameterValueError.WithParams(amtsName).TokenTranslatedValue;
					throw new NorrorelException(NorrorelExceptionCode.CNCPSRequestError,
						translatedValue == "NO PROVIDER SET" ? String.Format(BestmixToken.MsgBox_Equation_CNCPSParameterValueError.TokenDefaultValue, amtsName) : translatedValue);
				}

				// Example: Get("Breed_2", "18") finds the breed table through Breed_2 and returns
				// "Holstein".
				if (mappings.TryGetValue(value, out string output))
					return output;
			}

			// Reached both for an unknown mapping name and for a code missing from its table.
			// Get("Breed_1", "25") ends here because the breed table has no "25".
			string translatedValue2 = BestmixToken.MsgBox_Equation_CNCPSMappingError.WithParams(amtsName).TokenTranslatedValue;
			throw new NorrorelException(NorrorelExceptionCode.CNCPSRequestError,
				translatedValue2 == "NO PROVIDER SET" ? String.Format(BestmixToken.MsgBox_Equation_CNCPSMappingError.TokenDefaultValue, amtsName) : translatedValue2);
		}
	}
}
