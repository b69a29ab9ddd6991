/*
 * Supplies the fixed text used to report problems in Sustell environmental-impact calculations. It
 * holds two prefixes for tagging errors and warnings, a message for a missing Sustell
 * configuration, and four formatters that name which cross reference table lacks which entry.
 */
using System;

namespace Bestmix.Business.Equations;

internal static class SustellCode
{
    public static string Error => "[Sustell error] ";

    public static string Warning => "[Sustell warning] ";

    public static string Msg_SustellNotConfigured =>
        "A required parameter is missing to calculate the environmental impact by Sustell. Check if the Sustell configuration is set up correctly.";

    /// <summary>
    /// Each formatter takes the cross reference table code first and the missing item second; for
    /// example ("ABC", "DM") gives "Error: ABC cross reference table has no DM parameter defined."
    /// </summary>
    public static Func<string, string, string> Msg_CrossReferenceParamMissing = (crossReferenceCode, param) =>
        $"Error: {crossReferenceCode} cross reference table has no {param} parameter defined.";

    public static Func<string, string, string> Msg_CrossReferenceIngredientMissing = (crossReferenceCode, ingredientCode) =>
        $"Error: {crossReferenceCode} cross reference table has no {ingredientCode} ingredient defined.";

    public static Func<string, string, string> Msg_CrossReferenceAnimalTypeMissing = (crossReferenceCode, animalTypeCode) =>
        $"Error: {crossReferenceCode} cross reference table has no animal type defined for {animalTypeCode}.";

    public static Func<string, string, string> Msg_CrossReferenceOriginMissing = (crossReferenceCode, originCode) =>
        $"Error: {crossReferenceCode} cross reference table has no origin defined for {originCode}.";
}
