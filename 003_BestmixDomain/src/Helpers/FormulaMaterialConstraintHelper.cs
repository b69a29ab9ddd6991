/*
 * Encodes ten boolean properties of a material constraint as one character each. Each flag sets
 * one bit of a ten-bit number, and that number is added to 0x4E00. Passing null for a flag in
 * GenerateTokens makes it a wildcard. The recursion then emits a token for both its false and true
 * values, and concatenates every resulting token into one string. Since each token is a single
 * UTF-16 code unit, the string's length equals the number of flag combinations it covers.
 */
using System.Text;

namespace Bestmix.Domain.Helpers
{
    public static class FormulaMaterialConstraintHelper
    {
        /// <summary>
        /// Each null argument doubles the output, so k nulls give 2^k characters. With all defaults
        /// left null, all 1024 combinations are produced. With no nulls the result is exactly one
        /// token, equal to the ten-flag GenerateToken.
        /// </summary>
        public static string GenerateTokens(
            bool? isOnlyShownInMainLevel = null,
            bool? isOnlyShownInSubRecipe = null,
            bool? hasTopLevelAbsoluteComposition = null,
            bool? hasTopLevelReferenceNutrient = null,
            bool? hasReferenceNutrient = null,
            bool? isEnzyme = null,
            bool? isConcentrate = null,
            bool? hasTopLevelEvaporation = null,
            bool? hasEvaporation = null,
            bool? hasReferenceExternalConstraint = null)
        {
            // One builder is shared by the whole recursion, so tokens accumulate in the order the
            // leaves are reached.
            var tokens = new StringBuilder();
            GenerateTokens(tokens,
                isOnlyShownInMainLevel,
                isOnlyShownInSubRecipe,
                hasTopLevelAbsoluteComposition,
                hasTopLevelReferenceNutrient,
                hasReferenceNutrient,
                isEnzyme,
                isConcentrate,
                hasTopLevelEvaporation,
                hasEvaporation,
                hasReferenceExternalConstraint
            );
            return tokens.ToString();
        }

        /// <summary>
        /// Each call fixes the first still-null flag in parameter order, first to false and then to
        /// true, and recurses. At most eleven levels deep, all flags have values and one token is
        /// appended. With only the first two flags null and the rest false, tokens come out for
        /// values 0, 2, 1, 3. The earliest wildcard varies slowest, so the output is not in
        /// ascending numeric order.
        /// </summary>
        static void GenerateTokens(
            StringBuilder tokens,
            bool? isOnlyShownInMainLevel,
            bool? isOnlyShownInSubRecipe,
            bool? hasTopLevelAbsoluteComposition,
            bool? hasTopLevelReferenceNutrient,
            bool? hasReferenceNutrient,
            bool? isEnzyme,
            bool? isConcentrate,
            bool? hasTopLevelEvaporation,
            bool? hasEvaporation,
            bool? hasReferenceExternalConstraint)
        {
            // Main-level flag, bit 0 with value 1, is the first wildcard to expand.
            if (!isOnlyShownInMainLevel.HasValue)
            {
                // The false branch runs before the true branch at every level, and the token order
                // depends on this.
                GenerateTokens(tokens, false,
                    isOnlyShownInSubRecipe,
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
                GenerateTokens(tokens, true,
                    isOnlyShownInSubRecipe,
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
            }
            else if (!isOnlyShownInSubRecipe.HasValue)
            {
                // Sub-recipe flag, bit 1 with value 2, is expanded once the main-level flag is
                // fixed.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    false,
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    true,
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
            }
            else if (!hasTopLevelAbsoluteComposition.HasValue)
            {
                // Top-level absolute composition, bit 2 with value 4.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    false,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    true,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
            }
            else if (!hasTopLevelReferenceNutrient.HasValue)
            {
                // Top-level reference nutrient, bit 3 with value 8.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    false,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    true,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
            }
            else if (!hasReferenceNutrient.HasValue)
            {
                // Reference nutrient, bit 4 with value 16.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    false,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    true,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint);
            }
            else if (!isEnzyme.HasValue)
            {
                // Enzyme flag, bit 5 with value 32.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    false,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                    );
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    true,
                    isConcentrate,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                );
            }
            else if (!isConcentrate.HasValue)
            {
                // Concentrate flag, bit 6 with value 64.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    false,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                );
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    true,
                    hasTopLevelEvaporation,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                );
            }
            else if (!hasTopLevelEvaporation.HasValue)
            {
                // Top-level evaporation, bit 7 with value 128.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    false,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                );
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    true,
                    hasEvaporation,
                    hasReferenceExternalConstraint
                );
            }
            else if (!hasEvaporation.HasValue)
            {
                // Evaporation, bit 8 with value 256.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation, 
                    false,
                    hasReferenceExternalConstraint
                );
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation, 
                    true,
                    hasReferenceExternalConstraint
                );
            }
            else if (!hasReferenceExternalConstraint.HasValue)
            {
                // Reference external constraint, bit 9 with value 512, is the last flag; both
                // calls from here reach the leaf branch.
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation, 
                    hasEvaporation,
                    false);
                GenerateTokens(tokens, isOnlyShownInMainLevel,
                    isOnlyShownInSubRecipe, 
                    hasTopLevelAbsoluteComposition,
                    hasTopLevelReferenceNutrient,
                    hasReferenceNutrient,
                    isEnzyme,
                    isConcentrate,
                    hasTopLevelEvaporation, 
                    hasEvaporation,
                    true);
            }
            else
            {
                // Every flag is non-null at this point, so the .Value reads cannot throw.
                tokens.Append(GenerateToken(isOnlyShownInMainLevel.Value, isOnlyShownInSubRecipe.Value, hasTopLevelAbsoluteComposition.Value, hasTopLevelReferenceNutrient.Value, hasReferenceNutrient.Value, 
                    isEnzyme.Value, isConcentrate.Value, hasTopLevelEvaporation.Value, hasEvaporation.Value, hasReferenceExternalConstraint.Value));
            }
        }

        /// <summary>
        /// This overload has no sub-recipe parameter and always passes false for it. Its second
        /// argument is therefore the absolute-composition flag, so positional callers must not
        /// confuse it with the ten-flag overload.
        /// </summary>
        public static string GenerateToken(bool isOnlyShownInMainLevel, bool hasTopLevelAbsoluteComposition, bool hasTopLevelReferenceNutrient, bool hasReferenceNutrient, bool isEnzyme, bool isConcentrate, bool hasTopLevelEvaporation, bool hasEvaporation, bool hasReferenceExternalConstraint)
        {
            return GenerateToken(isOnlyShownInMainLevel, false, hasTopLevelAbsoluteComposition, hasTopLevelReferenceNutrient,  hasReferenceNutrient, isEnzyme, isConcentrate, hasTopLevelEvaporation, hasEvaporation, hasReferenceExternalConstraint);
        }

        public static string GenerateToken(bool isOnlyShownInMainLevel, bool isOnlyShownInSubRecipe, bool hasTopLevelAbsoluteComposition, bool hasTopLevelReferenceNutrient, bool hasReferenceNutrient, bool isEnzyme, bool isConcentrate, bool hasTopLevelEvaporation, bool hasEvaporation, bool hasReferenceExternalConstraint)
        {
            // Each true flag contributes a distinct power of two, so every combination has a
            // unique value from 0 to 1023. Main level, enzyme and reference external constraint
            // set together give 1 + 32 + 512 = 545.
            var baseValue = 1 * (isOnlyShownInMainLevel ? (1 << 0) : 0) +
                            1 * (isOnlyShownInSubRecipe ? (1 << 1) : 0) +
                            1 * (hasTopLevelAbsoluteComposition ? (1 << 2) : 0) +
                            1 * (hasTopLevelReferenceNutrient ? (1 << 3) : 0) +
                            1 * (hasReferenceNutrient ? (1 << 4) : 0) +
                            1 * (isEnzyme ? (1 << 5) : 0) +
                            1 * (isConcentrate ? (1 << 6) : 0) +
                            1 * (hasTopLevelEvaporation ? (1 << 7) : 0) +
                            1 * (hasEvaporation ? (1 << 8) : 0) +
                            1 * (hasReferenceExternalConstraint ? (1 << 9) : 0);
            // The result lies between 0x4E00 and 0x51FF. For example, 545 (0x221) gives the
            // character 0x5021.
            return ((char)(0x4e00 + baseValue)).ToString();
        }
    }
}
