/*
 * Supplies a fixed catalogue of keyword definitions for label equations. Each definition pairs a
 * pattern for an Object.Member reference with a category string such as "Ingredient" or
 * "Nutrient", and callers read the catalogue through the static Keywords property.
 */
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;
using System.Collections.Generic;

namespace Jaldatia.EquationKeywordParser.Keywords
{
    public class LabelEquationKeywords
    {
        /// <summary>
        /// Because this is built with yield return, each enumeration constructs new EquationKeyword
        /// instances in the order listed, and nothing is cached between reads.
        /// </summary>
        public static IEnumerable<IEquationKeyword> Keywords
        {
            get
            {
                // Every pattern has \s* on both sides of the escaped dot, so as a regular
                // expression it matches "Composition . Code" as well as "Composition.Code".
                yield return new EquationKeyword(@"Composition\s*\.\s*Code", "Ingredient");
                yield return new EquationKeyword(@"Composition\s*\.\s*Percentage", "Ingredient");
                yield return new EquationKeyword(@"Composition\s*\.\s*BatchWeight", "Ingredient");

                yield return new EquationKeyword(@"Analysis\s*\.\s*OnProduct", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Minimum", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Maximum", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*LowerLimit", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*UpperLimit", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Target", "Nutrient");
                yield return new EquationKeyword(@"AnalysisConstraintsOnProduct\s*\.\s*Use", "Nutrient");

                yield return new EquationKeyword(@"Parameters\s*\.\s*Value", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Target", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Minimum", "Parameter");
                yield return new EquationKeyword(@"Parameters\s*\.\s*Maximum", "Parameter");

                // The Get entries pass three extra arguments, false, 1 and 1, that the
                // member-style entries above omit.
                yield return new EquationKeyword(@"Sites\s*\.\s*Get", "Site", false, 1, 1);

                yield return new EquationKeyword(@"Customers\s*\.\s*Get", "Customer", false, 1, 1);

                yield return new EquationKeyword(@"RecipeFolders\s*\.\s*Get", "Folder", false, 1, 1);

                yield return new EquationKeyword(@"AnimalTypes\s*\.\s*Get", "AnimalType", false, 1, 1);

                yield return new EquationKeyword(@"Equations\s*\.\s*Get", "Equation", false, 1, 1);

                // This entry shares the "Nutrient" category with the Analysis entries but uses the
                // extended Get form.
                yield return new EquationKeyword(@"Nutrients\s*\.\s*Get", "Nutrient", false, 1, 1);
            }
        }
    }
}
