/*
 * Turns parameter declaration values into text per ParameterId, with one dictionary for display
 * and one for tooltips. Both methods follow the same three steps. Each own value gets its matched
 * list values, preceded by those of the inherited value that shares its DomainKey. Inherited
 * values whose ParameterId has no own value get only the inherited part. Every remaining id from
 * allDeclarationSetParameterIds gets the Empty token's text. The display variant wraps the
 * inherited part in a grey color tag, while the tooltip variant leaves it plain.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    internal static class ParameterDeclarationValueHelper
    {
        /// <summary>
        /// Example: own codes a and inherited codes B over list values A = Red and B = Blue give
        /// &lt;color name="Grey"&gt;Blue&lt;/color&gt;, Red. Dictionary.Add throws
        /// ArgumentException if a ParameterId repeats within the own values or within the
        /// inherited-only values.
        /// </summary>
        public static Dictionary<int, string> GetParameterDisplayValuesDictionary(ParameterDeclarationValueCollection parameterDeclarationValues,
                ParameterDeclarationValueCollection? inheritedParameterDeclarationValues, List<int>? allDeclarationSetParameterIds)
        {
            var dict = new Dictionary<int, string>();

            foreach (var parameterDeclarationValue in parameterDeclarationValues)
            {
                var falsePartString = string.Empty;
                // Inherited and own values are paired by DomainKey, not by ParameterId; the
                // ParameterId match is only used later to find inherited values left unpaired.
                var inheritedParameterValue = inheritedParameterDeclarationValues.GetByDomainKey(parameterDeclarationValue.DomainKey);
                if (inheritedParameterValue is not null)
                {
                    var inheritedCodes = inheritedParameterValue.ParameterFieldListCodes;
                    // Codes match case-insensitively, and the output follows the order of
                    // Parameter.ListValues, not the order of the code list. A value whose text is
                    // reported blank becomes the NoDescription token's text. A null value stays
                    // null, because the ?. chain yields null and ?? false keeps it, so string.Join
                    // prints it as an empty entry.
                    var falsePartListValues = inheritedParameterValue.Parameter.ListValues
                        .Where(x => inheritedCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                        .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                    // Because of the tag, this string is never blank once an inherited value is
                    // found, so the result gets the grey prefix and comma even when no inherited
                    // code matched a list value.
                    falsePartString = $"<color name=\"Grey\">{string.Join(", ", falsePartListValues)}</color>";
                }

                var codes = parameterDeclarationValue.ParameterFieldListCodes.Select(x => x);
                var listValues = parameterDeclarationValue.Parameter.ListValues
                    .Where(x => codes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                    .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                var truePartString = string.Join(", ", listValues);
                // Own values follow the inherited ones after a comma and space; with no inherited
                // part only the own values are shown.
                dict.Add(parameterDeclarationValue.ParameterId, falsePartString.IsNotNullOrWhiteSpace() ? $"{falsePartString}, {truePartString}" : $"{truePartString}");
            }

            var allParameterIds = parameterDeclarationValues.Select(x => x.ParameterId).Distinct();
            // Inherited values whose ParameterId has no own value contribute just their grey part.
            foreach (var inheritedParameter in inheritedParameterDeclarationValues.Where(x => !allParameterIds.Contains(x.ParameterId)))
            {
                var inheritedCodes = inheritedParameter.ParameterFieldListCodes.Select(x => x);
                var falsePartListValues = inheritedParameter.Parameter.ListValues
                    .Where(x => inheritedCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                    .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                var falsePartString = $"<color name=\"Grey\">{string.Join(", ", falsePartListValues)}</color>";
                dict.Add(inheritedParameter.ParameterId, falsePartString);
            }

            // not in formula info.. so not in view information.. we do not know the codes in that version of the formula..
            // so we can't even set the already existing color red.. so leave empty.. fallback in xaml should be robust(no exceptions etc)
            foreach (var parameterDeclarationId in allDeclarationSetParameterIds ?? new List<int>())
            {
                if (!dict.ContainsKey(parameterDeclarationId))
                {
                    dict.Add(parameterDeclarationId, NorrorelTranslateToken.Empty.TokenTranslatedValue);
                }
            }
            return dict;
        }

        /// <summary>
        /// Same steps and results as GetParameterDisplayValuesDictionary, except that the inherited
        /// part is plain text without the color tag.
        /// </summary>
        public static Dictionary<int, string> GetParameterTooltipValuesDictionary(ParameterDeclarationValueCollection parameterDeclarationValues,
                ParameterDeclarationValueCollection? inheritedParameterDeclarationValues, List<int> allDeclarationSetParameterIds)
        {
            var dict = new Dictionary<int, string>();

            foreach (var parameterDeclarationValue in parameterDeclarationValues)
            {
                var falsePartString = string.Empty;
                var inheritedParameterValue = inheritedParameterDeclarationValues.GetByDomainKey(parameterDeclarationValue.DomainKey);
                if (inheritedParameterValue is not null)
                {
                    var inheritedCodes = inheritedParameterValue.ParameterFieldListCodes;
                    var falsePartListValues = inheritedParameterValue.Parameter.ListValues
                        .Where(x => inheritedCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                        .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                    // Unlike the display variant, an inherited value that matches no list value
                    // gives an empty string here, so the result falls back to the own values alone
                    // with no leading comma.
                    falsePartString = $"{string.Join(", ", falsePartListValues)}";
                }

                var codes = parameterDeclarationValue.ParameterFieldListCodes.Select(x => x);
                var listValues = parameterDeclarationValue.Parameter.ListValues
                    .Where(x => codes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                    .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                var truePartString = string.Join(", ", listValues);
                dict.Add(parameterDeclarationValue.ParameterId, falsePartString.IsNotNullOrWhiteSpace() ? $"{falsePartString}, {truePartString}" : $"{truePartString}");
            }

            var allParameterIds = parameterDeclarationValues.Select(x => x.ParameterId).Distinct();
            foreach (var inheritedParameter in inheritedParameterDeclarationValues.Where(x => !allParameterIds.Contains(x.ParameterId)))
            {
                var inheritedCodes = inheritedParameter.ParameterFieldListCodes.Select(x => x);
                var falsePartListValues = inheritedParameter.Parameter.ListValues
                    .Where(x => inheritedCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                    .Select(x => (object)((x.Value?.ToString().IsNullOrWhiteSpace() ?? false) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : x.Value));
                var falsePartString = $"{string.Join(", ", falsePartListValues)}";
                // For inherited-only ids the tooltip is just the plain inherited list, which may
                // be empty.
                dict.Add(inheritedParameter.ParameterId, falsePartString);
            }

            // not in formula info.. so not in view information.. we do not know the codes in that version of the formula..
            // so we can't even set the already existing color red.. so leave empty.. fallback in xaml should be robust(no exceptions etc)
            foreach (var parameterDeclarationId in allDeclarationSetParameterIds ?? new List<int>())
            {
                if (!dict.ContainsKey(parameterDeclarationId))
                {
                    dict.Add(parameterDeclarationId, NorrorelTranslateToken.Empty.TokenTranslatedValue);
                }
            }
            return dict;
        }
    }
}
