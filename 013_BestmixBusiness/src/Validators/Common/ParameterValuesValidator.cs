/*
 * Checks parameter values against a template's parameter selections and returns false at the first
 * required parameter with no stored value or, for multi-language text, no text in the data
 * language; values blocked by security are skipped.
 */
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Validators.Common
{
    public class ParameterValuesValidator
    {
        public static bool AreParametersValidAccordingToTemplate(IHasParameterSelectionValues template, ParameterValueCollection parameterValues, int? dataLanguageId)
        {
            // ToDictionary throws if two selections share a ParameterId.
            var selections = template.ParameterSelections.ToDictionary(p => p.ParameterId);

            foreach (var parameterValue in parameterValues.Where(x => !x.Parameter.BlockedBySecurity))
            {
                var selection = selections.GetValueForKey(parameterValue.ParameterId);
                // Parameters that are missing from the template or optional there pass unchecked.
                if (selection != null && selection.Required)
                {
                    if (parameterValue.PersistedValue == null)
                    {
                        return false;
                    }

                    if (parameterValue.Value is MultiLanguageText mlt)
                    {
                        // Only the entry for dataLanguageId counts, so a required text filled in
                        // another language only fails.
                        if (string.IsNullOrEmpty(mlt.FirstOrDefault(t => t.LanguageId == dataLanguageId)?.Text))
                        {
                            return false;
                        }
                    } 
                }
            }

            // Also reached when no values are given.
            return true;
        }
    }
}
