/*
 * Declares the label actions for a product as public static fields of a NorrorelEnum, each with a
 * default translation and a DisplaySequence of 1 to 3. GetByName and GetAll hand this type to the
 * base class's generic helpers. GetProductLabelActions builds a narrower list for callers that
 * must not offer the recipe label choice.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductLabelAction : NorrorelEnum, IHasTranslateToken
    {
        [DisplaySequence(1)]
        [DefaultTranslation("No action")]
        public static BestmixProductLabelAction NoAction;

        [DisplaySequence(2)]
        [DefaultTranslation("Generate label")]
        public static BestmixProductLabelAction GenerateLabel;

        [DisplaySequence(3)]
        [DefaultTranslation("Use recipe label")]
        public static BestmixProductLabelAction UseRecipeLabel;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static List<BestmixProductLabelAction> GetAll()
        {
            return GetAll<BestmixProductLabelAction>();
        }

        /// <summary>
        /// Builds a new list on each call, so a caller may change it without affecting other
        /// callers. With the default false it holds NoAction then GenerateLabel; with true,
        /// UseRecipeLabel is appended as the third entry.
        /// </summary>
        public static List<BestmixProductLabelAction> GetProductLabelActions(bool allowUseRecipeLabel = false)
        {
            var allowedValues = new List<BestmixProductLabelAction>
            {
                NoAction,
                GenerateLabel
            };

            if (allowUseRecipeLabel)
            {
                allowedValues.Add(UseRecipeLabel);
            }

            return allowedValues;
        }

        public static BestmixProductLabelAction GetByName(string name)
        {
            return GetByName<BestmixProductLabelAction>(name);
        }
    }
}
