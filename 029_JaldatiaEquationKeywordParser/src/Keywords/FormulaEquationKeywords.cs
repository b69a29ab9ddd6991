/*
 * Supplies the keyword patterns that formula equations can refer to, as one static enumerable of
 * EquationKeyword objects. Each entry pairs a pattern with a second string, a flag and two
 * integers. Entries are grouped by the name before the first dot: nutrient analysis and its
 * constraints, table parameters, coefficients, Get entries, parameters, allergens, claims, origins
 * and pricelists. Because the property is an iterator, nothing is built until a caller enumerates
 * it, and entries then come out in the order written here.
 */
using System.Collections.Generic;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    public class FormulaEquationKeywords
    {
        /// <summary>
        /// Each enumeration runs this getter body again, so two passes yield distinct
        /// EquationKeyword instances in the same order. Callers that need the same objects across
        /// passes, or that search the set repeatedly, can buffer the result once, for example with
        /// ToList.
        /// </summary>
        public static IEnumerable<IEquationKeyword> Keywords
        {
            get
            {
                // Patterns are regular expressions in verbatim strings. The sequence \s*\.\s*
                // accepts optional whitespace around the dot, so both "Analysis.OnProduct" and
                // "Analysis . OnProduct" match the entry below. Every analysis and constraint
                // entry uses "Nutrient" as its second string and passes a true flag.
                yield return new EquationKeyword(@"Analysis\s*\.\s*Absolute",                 "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnProduct",                "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnDryMatter",              "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"Analysis\s*\.\s*OnReferenceNutrient",      "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"Analysis\s*\.\s*InConcentrate",            "Nutrient", true, 1, 1);


                // Each constraint scope repeats one set of member names: Minimum, Maximum,
                // LowerLimit, UpperLimit, Target, Use, MinimumGuaranteed and MaximumGuaranteed.
                // The shorter Analysis patterns above do not match text such as
                // AnalysisConstraintsAbsolute.Minimum, because they need a dot, with only optional
                // whitespace before it, directly after "Analysis".
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Minimum",               "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Maximum",               "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*LowerLimit",            "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*UpperLimit",            "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Target",                "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*Use",                   "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*MinimumGuaranteed",    "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsAbsolute\s*\.\s*MaximumGuaranteed",    "Nutrient", true, 1, 1);


                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Minimum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Maximum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*LowerLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*UpperLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Target",              "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Use",                 "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*MinimumGuaranteed",  "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*MaximumGuaranteed",  "Nutrient", true, 1, 1);


                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Minimum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Maximum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*LowerLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*UpperLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Target",              "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*Use",                 "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*MinimumGuaranteed",  "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnDryMatter\s*\.\s*MaximumGuaranteed",  "Nutrient", true, 1, 1);


                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Minimum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Maximum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*LowerLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*UpperLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Target",              "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*Use",                 "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*MinimumGuaranteed",  "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsOnReferenceNutrient\s*\.\s*MaximumGuaranteed",  "Nutrient", true, 1, 1);


                // This scope lists only six members, so MinimumGuaranteed and MaximumGuaranteed
                // have no InConcentrate entry in this set.
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Minimum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Maximum",             "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*LowerLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*UpperLimit",          "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Target",              "Nutrient", true, 1, 1);
                yield return new EquationKeyword(@"AnalysisConstraintsInConcentrate\s*\.\s*Use",                 "Nutrient", true, 1, 1);


                // The TableParameters pair and every Get entry pass false as the flag, and all
                // other entries pass true.
                yield return new EquationKeyword(@"TableParameters\s*\.\s*Table",                   "Parameter", false, 1, 1);
                // The two trailing integers here are 2 and 2, unlike the 1 and 1 used by most
                // entries.
                yield return new EquationKeyword(@"TableParameters\s*\.\s*Parameter",               "Parameter", false, 2, 2);


                // Coefficients.Value passes a true flag, while CoefficientSets.Get on the next
                // line passes false. The two entries also carry different second strings.
                yield return new EquationKeyword(@"Coefficients\s*\.\s*Value",                  "Coefficient", true, 1, 1);
                yield return new EquationKeyword(@"CoefficientSets\s*\.\s*Get",                 "CoefficientSet", false, 1, 1);

                yield return new EquationKeyword(@"Sites\s*\.\s*Get",                           "Site", false, 1, 1);
                yield return new EquationKeyword(@"Customers\s*\.\s*Get",                       "Customer", false, 1, 1);
                yield return new EquationKeyword(@"Folders\s*\.\s*Get",                         "Folder", false, 1, 1);

                yield return new EquationKeyword(@"Equations\s*\.\s*Get",                       "Equation", false, 1, 1);

                // These entries share the "Parameter" string with the TableParameters pair and
                // with ParameterFieldListItems.Get, so the second string alone does not tell these
                // groups apart.
                yield return new EquationKeyword(@"Parameters\s*\.\s*Value",                    "Parameter", true, 1, 1);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Target",                   "Parameter", true, 1, 1);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Minimum",                  "Parameter", true, 1, 1);
                yield return new EquationKeyword(@"Parameters\s*\.\s*Maximum",                  "Parameter", true, 1, 1);

                // Allergens have six member entries, while Claims below have only the two status
                // members. All of these entries pass a true flag.
                yield return new EquationKeyword(@"Allergens\s*\.\s*CalculatedStatus",          "Allergen", true, 1, 1);
                yield return new EquationKeyword(@"Allergens\s*\.\s*DeclarationStatus",         "Allergen", true, 1, 1);
                yield return new EquationKeyword(@"Allergens\s*\.\s*Value",                      "Allergen", true, 1, 1);
                yield return new EquationKeyword(@"Allergens\s*\.\s*MaxCCvalue",                "Allergen", true, 1, 1);
                yield return new EquationKeyword(@"Allergens\s*\.\s*ParticulateValue",          "Allergen", true, 1, 1);
                yield return new EquationKeyword(@"Allergens\s*\.\s*TotalCcValue",              "Allergen", true, 1, 1);

                yield return new EquationKeyword(@"Claims\s*\.\s*CalculatedStatus",             "Claim", true, 1, 1);
                yield return new EquationKeyword(@"Claims\s*\.\s*DeclarationStatus",            "Claim", true, 1, 1);

                yield return new EquationKeyword(@"LookupTables\s*\.\s*Get",                    "LookupTable", false, 1, 1);
                yield return new EquationKeyword(@"AnimalTypes\s*\.\s*Get",                     "AnimalType", false, 1, 1);

                yield return new EquationKeyword(@"RecipeTemplates\s*\.\s*Get",                 "RecipeTemplate", false, 1, 1);
                yield return new EquationKeyword(@"RationTemplates\s*\.\s*Get",                 "RationTemplate", false, 1, 1);
                // Nutrients.Get uses the same "Nutrient" string as the analysis entries, but like
                // the other Get entries it passes false.
                yield return new EquationKeyword(@"Nutrients\s*\.\s*Get",                       "Nutrient", false, 1, 1);

                // The trailing integers here are 2 and 1, which makes this the only entry where
                // the two differ.
                yield return new EquationKeyword(@"ParameterFieldListItems\s*\.\s*Get",         "Parameter", false, 2, 1);

                // Origins.Value is the only entry with the "Origin" string.
                yield return new EquationKeyword(@"Origins\s*\.\s*Value",                       "Origin", true, 1, 1);

                // The pricelist entries close the set. Their "RecipePricelist" string matches the
                // one used by every keyword in FormulaEquationFunctionKeywords.
                yield return new EquationKeyword(@"IngredientPricelists\s*\.\s*Get",            "IngredientPricelist", false, 1, 1);
                yield return new EquationKeyword(@"RecipePricelists\s*\.\s*Get",                "RecipePricelist", false, 1, 1);
                // This is the only three-segment pattern, and it allows whitespace around both
                // dots, so "RecipePricelist . Price . Value" matches. RecipePricelists.Get does
                // not match it, because the s after RecipePricelist stands where this pattern
                // needs whitespace or a dot.
                yield return new EquationKeyword(@"RecipePricelist\s*\.\s*Price\s*\.\s*Value",  "RecipePricelist", true, 1, 1);
            }
        }
    }
}
