/*
 * Holds the fixed text that the footprint executor writes to the output log and puts into its
 * exceptions: two bracketed prefixes, plain messages, and formatters that build a cross-reference
 * message from a table code and the missing item.
 */
using System;

namespace Bestmix.Business.Equations
{
	/// <summary>
	/// User-facing prefixes and messages. The prefix is joined to the message with a single space
	/// when thrown.
	/// </summary>
	internal static class MyFeedPrintCode
	{
		/// <summary>
		/// Used for failures caught around the request itself; configuration and cross-reference
		/// problems use Warning.
		/// </summary>
		public static string Error => "[MyFeedPrint error]";
		public static string Warning => "[MyFeedPrint warning]";
        /// <summary>
        /// Also reported when the ingredient, site analysis, site or site origin is missing, so it
        /// does not always mean the settings are off.
        /// </summary>
        public static string Msg_MyFeedPrintNotConfigured => "A required parameter is missing to calculate the environmental footprint by MyFeedPrint. Check if the MyFeedPrint configuration is set up correctly.";
        /// <summary>
        /// Shared by HTTP errors, parse errors and a blank response, with the cause kept as the
        /// inner exception.
        /// </summary>
        public static string Msg_MyFeedPrintConnectorError => "The MyFeedPrint connector ran into an error. You can contact JALDATIA® Customer Service for assistance.";
        public static string Msg_NoSiteOvlSelected => "The site is missing to calculate the environmental footprint by MyFeedPrint. Select a site in the ingredient.";
        public static string Msg_NoSiteForDebugSelected => "The site is missing to calculate the environmental footprint by MyFeedPrint in debug mode. Add a valid site code to the \"ExecuteMyFeedPrint\" function.";
        /// <summary>
        /// This becomes the message of the plain exception for a blank body, so it reaches the user
        /// only as the inner exception.
        /// </summary>
        public static string Msg_MyFeedPrintNullOrEmptyResponse => "The response object is null or empty. Something must've gone wrong with the request but no real exception was thrown.";
        /// <summary>
        /// These formatters take the cross-reference table code first and the missing item second.
        /// </summary>
        public static Func<string, string, string> Msg_CrossReferenceNutrientMissing = (crossReferenceCode, param) => $"Error: {crossReferenceCode} cross reference table has no {param} nutrient defined.";
        public static Func<string, string, string> Msg_CrossReferenceIngredientMissing = (crossReferenceCode, ingredientCode) => $"Error: {crossReferenceCode} cross reference table has no {ingredientCode} ingredient defined.";
        /// <summary>
        /// The origin code may be null when the origin is not loaded, leaving nothing after "for".
        /// </summary>
        public static Func<string, string, string> Msg_CrossReferenceOriginMissing = (crossReferenceCode, originCode) => $"Error: {crossReferenceCode} cross reference table has no origin defined for {originCode}.";
        public static Func<string, string, string> Msg_CrossReferenceSiteMissing = (crossReferenceCode, siteCode) => $"Error: {crossReferenceCode} cross reference table has no site defined for {siteCode}.";
    }
}
