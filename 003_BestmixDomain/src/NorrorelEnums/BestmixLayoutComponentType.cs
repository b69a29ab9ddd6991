/*
 * Kinds of label layout component, derived from NorrorelDomainSubType, plus a mapping from a
 * component's data class to its kind. GetByComponentDataType tests the given Type against each of
 * the eleven LayoutComponent...Data classes and returns the matching static entry. Any other type
 * throws ApplicationException. Each kind has exactly one data class, so adding a kind needs a new
 * field and a new branch there.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLayoutComponentType : NorrorelDomainSubType
    {
        [DefaultTranslation("Analysis")]
        public static BestmixLayoutComponentType LayoutComponentAnalysis;

        [DefaultTranslation("Composition")]
        public static BestmixLayoutComponentType LayoutComponentComposition;

        [DefaultTranslation("Text")]
        public static BestmixLayoutComponentType LayoutComponentText;

        [DefaultTranslation("Conditional text")]
        public static BestmixLayoutComponentType LayoutComponentConditionalText;

        [DefaultTranslation("Combination")]
        public static BestmixLayoutComponentType LayoutComponentCombination;

        [DefaultTranslation("GHS")]
        public static BestmixLayoutComponentType LayoutComponentGhs;

        [DefaultTranslation("Compendium")]
        public static BestmixLayoutComponentType LayoutComponentCompendium;

        [DefaultTranslation("Allergens")]
        public static BestmixLayoutComponentType LayoutComponentAllergens;

        [DefaultTranslation("Serving")]
        public static BestmixLayoutComponentType LayoutComponentServing;

        [DefaultTranslation("Claim")]
        public static BestmixLayoutComponentType LayoutComponentClaim;

        [DefaultTranslation("Packaging")]
        public static BestmixLayoutComponentType LayoutComponentPackaging;

        /// <summary>
        /// Passes this type to GetByName&lt;T&gt;, so only the eleven layout component kinds are
        /// searched.
        /// </summary>
        public static BestmixLayoutComponentType GetByName(string name)
        {
            return GetByName<BestmixLayoutComponentType>(name);
        }

        public static List<BestmixLayoutComponentType> GetAll()
        {
            return GetAll<BestmixLayoutComponentType>();
        }

        /// <exception cref="ApplicationException"></exception>
        public static BestmixLayoutComponentType GetByComponentDataType(Type t)
        {
            // The comparison is exact Type equality, not assignability, so a subclass of a data
            // class matches no branch and reaches the exception. For that reason the order of the
            // branches has no effect on the result.
            if (t == typeof(LayoutComponentCompositionData))
            {
                return LayoutComponentComposition;
            }
            if (t == typeof(LayoutComponentAnalysisData))
            {
                return LayoutComponentAnalysis;
            }
            if (t == typeof(LayoutComponentCombinationData))
            {
                return LayoutComponentCombination;
            }
            if (t == typeof(LayoutComponentConditionalTextData))
            {
                return LayoutComponentConditionalText;
            }
            if (t == typeof(LayoutComponentTextData))
            {
                return LayoutComponentText;
            }
            if (t == typeof(LayoutComponentGhsData))
            {
                return LayoutComponentGhs;
            }
            if (t == typeof(LayoutComponentCompendiumData))
            {
                return LayoutComponentCompendium;
            }
            if (t == typeof(LayoutComponentAllergensData))
            {
                return LayoutComponentAllergens;
            }
            if (t == typeof(LayoutComponentServingData))
            {
                return LayoutComponentServing;
            }
            if (t == typeof(LayoutComponentClaimData))
            {
                return LayoutComponentClaim;
            }
            // Packaging is the last supported mapping. For example,
            // typeof(LayoutComponentPackagingData) fails every earlier check and returns
            // LayoutComponentPackaging here.
            if (t == typeof(LayoutComponentPackagingData)) {
                return LayoutComponentPackaging;
            }

            // The message includes t.Name. For a null t every equality test is false, and reading
            // t.Name throws NullReferenceException instead of this exception.
            throw new ApplicationException("Not yet supported LayoutComponentDataType '" + t.Name +
                                           "' in BestmixLayoutComponentType.GetByComponentDataType");
        }
    }
}
