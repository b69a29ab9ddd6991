/*
 * Turns a domain object's field errors into translate tokens for display in wizards. Both entry
 * points first keep one error per distinct Error.Token. GetErrorsToDisplay passes most errors
 * through individually but folds the uniqueness and required-value kinds into one message through
 * CombineCopyWizardErrors. GetSaveAsIngredientWizardErrorsToDisplay drops the price-list
 * update-rights label and folds everything else into at most one message through
 * CombineSaveAsIngredientWizardErrors. Both combine methods throw when none of their recognised
 * tokens appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public static class FieldErrorWizardHelper
    {
        public static List<NorrorelTranslateToken> GetErrorsToDisplay(IHasFieldErrors hasFieldErrors)
        {
            // Grouping by token and taking the first of each group means three RequiredValue
            // errors on different fields become a single entry; the query is lazy and is
            // enumerated again by each use below.
            var distinctErrors = hasFieldErrors
                .FieldErrors
                .GroupBy(x => x.Error.Token)
                .Select(y => y.First());

            var result = new List<NorrorelTranslateToken>();

            // Excludes the four kinds handled by the combined message; the match is on token name.
            foreach (var error in distinctErrors.Where(x =>
                x.ErrorTokenName != NorrorelTranslateToken.CombinationNotUnique.TokenName &&
                x.ErrorTokenName != NorrorelTranslateToken.RequiredValue.TokenName &&
                x.ErrorTokenName != NorrorelTranslateToken.NotUnique.TokenName &&
                x.ErrorTokenName != NorrorelTranslateToken.NotUniqueExistsInNameSystems.TokenName))
            {
                result.Add(error.Error);
            }
            
            // Exactly the complement of the filter above, so each distinct error goes down one of
            // the two paths.
            var copyWizardErrors = distinctErrors
                .Where(x => x.ErrorTokenName == NorrorelTranslateToken.CombinationNotUnique.TokenName ||
                            x.ErrorTokenName == NorrorelTranslateToken.RequiredValue.TokenName ||
                            x.ErrorTokenName == NorrorelTranslateToken.NotUnique.TokenName ||
                            x.ErrorTokenName == NorrorelTranslateToken.NotUniqueExistsInNameSystems.TokenName)
                .Select(y => y.Error.ToTranslateToken());

            // Guards the combine call, which throws when no recognised token is present.
            if (copyWizardErrors.Any())
            {
                result.Add(CombineCopyWizardErrors(copyWizardErrors));
            }

            return result;
        }
        
        public static NorrorelTranslateToken CombineCopyWizardErrors(IEnumerable<NorrorelTranslateToken> norrorelTranslateTokens)
        {
            // Every non-throwing branch overwrites this initial value.
            var token = new NorrorelTranslateToken();

            // CombinationNotUnique, NotUnique and NotUniqueExistsInNameSystems all count as one
            // uniqueness flag.
            var combinationNotUnique = norrorelTranslateTokens.Any(x => 
                x.TokenName == NorrorelTranslateToken.CombinationNotUnique.TokenName ||
                x.TokenName == NorrorelTranslateToken.NotUnique.TokenName ||
                x.TokenName == NorrorelTranslateToken.NotUniqueExistsInNameSystems.TokenName);

            var requiredValues = norrorelTranslateTokens.Any(x => x.TokenName == NorrorelTranslateToken.RequiredValue.TokenName);

            // Example: tokens RequiredValue and NotUnique set both flags and give the combined
            // label; RequiredValue alone gives the fill-in label.
            if (combinationNotUnique && requiredValues)
            {
                token = BestmixToken.UILabel_CombinationOfFieldsIsNotUniqueAndFillInRequiredFields;
            }
            else if (requiredValues)
            {
                token = BestmixToken.UILabel_FillInRequiredFields;
            }
            else if (combinationNotUnique)
            {
                token = BestmixToken.UILabel_CombinationOfFieldsIsNotUnique;
            }
            else
            {
                // Reached by an empty sequence or one holding only unrecognised names.
                throw new Exception($"Unsupported error token");
            }

            return token;
        }

        public static List<NorrorelTranslateToken> GetSaveAsIngredientWizardErrorsToDisplay(IHasFieldErrors hasFieldErrors)
        {
            // Deduplicates, converts to translate tokens, then removes the
            // no-update-rights-on-price-list label.
            var copyWizardErrors = hasFieldErrors
                .FieldErrors
                .GroupBy(x => x.Error.Token)
                .Select(y => y.First())
                .Select(y => y.Error.ToTranslateToken())
                .Where(x => 
                    x.TokenName != BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList.TokenName);

            var result = new List<NorrorelTranslateToken>();

            // When the only error was the price-list rights label, the result is an empty list.
            if (copyWizardErrors.Any())
            {
                // Unrecognised tokens are ignored as long as one recognised token remains; if none
                // remains, the combine call throws.
                result.Add(CombineSaveAsIngredientWizardErrors(copyWizardErrors));
            }

            return result;
        }
        
        public static NorrorelTranslateToken CombineSaveAsIngredientWizardErrors(IEnumerable<NorrorelTranslateToken> norrorelTranslateTokens)
        {
            var token = new NorrorelTranslateToken();

            // An already combined label on its own maps to the combined label again.
            var bothAreSetOnIntermediatePage = norrorelTranslateTokens.Any(x => x.TokenName == BestmixToken.UILabel_CombinationOfFieldsIsNotUniqueAndFillInRequiredFields.TokenName);
            
            var combinationNotUnique = norrorelTranslateTokens.Any(x => 
                x.TokenName == BestmixToken.UILabel_CombinationOfFieldsIsNotUnique.TokenName ||
                x.TokenName == NorrorelTranslateToken.NotUnique.TokenName ||
                x.TokenName == NorrorelTranslateToken.CombinationNotUnique.TokenName||
                x.TokenName == NorrorelTranslateToken.NotUniqueExistsInNameSystems.TokenName);

            // Both the raw RequiredValue token and the fill-in UI label count as missing values.
            var requiredValues = norrorelTranslateTokens.Any(x => 
                x.TokenName == NorrorelTranslateToken.RequiredValue.TokenName ||
                x.TokenName == BestmixToken.UILabel_FillInRequiredFields.TokenName);
            
            // Example: UILabel_FillInRequiredFields together with NotUnique sets both flags and
            // yields the combined label.
            if (bothAreSetOnIntermediatePage || (combinationNotUnique && requiredValues))
            {
                token = BestmixToken.UILabel_CombinationOfFieldsIsNotUniqueAndFillInRequiredFields;
            }
            else if (requiredValues)
            {
                token = BestmixToken.UILabel_FillInRequiredFields;
            }
            else if (combinationNotUnique)
            {
                token = BestmixToken.UILabel_CombinationOfFieldsIsNotUnique;
            }
            else
            {
                throw new Exception($"Unsupported error token");
            }

            return token;
        }
    }
}
