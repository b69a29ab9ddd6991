/*
 * Declares the ten tabs that recipe projects and ration projects share. TabSetting attributes
 * limit Recipes and ConsolidatedExternalConstraints to recipe projects and Rations to ration
 * projects. Tabs without the attribute fall back to General in the base class and match any domain
 * type. Both list methods filter the full set through GetAllForDomainType, and the ration variant
 * then drops one more tab.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys
{
    public class FormulaProjectTabKey : BestmixTabKey
    {
        [DefaultTranslation("General")]
        [DisplaySequence(1)]
        public static FormulaProjectTabKey General;

        [DefaultTranslation("Parameters")]
        [DisplaySequence(2)]
        public static FormulaProjectTabKey Parameters;

        [DefaultTranslation("Recipes")]
        [DisplaySequence(3)]
        [TabSetting(nameof(BestmixDomainType.RecipeProject))]
        public static FormulaProjectTabKey Recipes;

        [DefaultTranslation("Rations")]
        [DisplaySequence(4)]
        [TabSetting(nameof(BestmixDomainType.RationProject))]
        public static FormulaProjectTabKey Rations;

        [DefaultTranslation("Materials")]
        [DisplaySequence(5)]
        public static FormulaProjectTabKey Materials;

        [DefaultTranslation("Consolidated materials")]
        [DisplaySequence(6)]
        public static FormulaProjectTabKey ConsolidatedMaterials;

        [DefaultTranslation("Consolidated external constraints")]
        [DisplaySequence(7)]
        [TabSetting(nameof(BestmixDomainType.RecipeProject))]
        public static FormulaProjectTabKey ConsolidatedExternalConstraints;

        [DefaultTranslation("Nutrients")]
        [DisplaySequence(8)]
        public static FormulaProjectTabKey Nutrients;

        [DefaultTranslation("Overview")]
        [DisplaySequence(9)]
        public static FormulaProjectTabKey Overview;

        [DefaultTranslation("Side by side")]
        [DisplaySequence(10)]
        public static FormulaProjectTabKey SideBySide;
  

        public static FormulaProjectTabKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<FormulaProjectTabKey>(name);
        }

        /// <summary>
        /// Starts from the tabs that match RationProject, then removes ConsolidatedMaterials, which
        /// has no TabSetting and would otherwise stay in. The list is built anew on each call, so
        /// the removal does not touch other callers' lists. If the domain type's Name equals the
        /// nameof string, seven tabs remain.
        /// </summary>
        public static List<FormulaProjectTabKey> GetAllForRationProject()
        {
            var formulaProjectTabKeys = GetAllForDomainType<FormulaProjectTabKey>(BestmixDomainType.RationProject);
            formulaProjectTabKeys.Remove(ConsolidatedMaterials);
            return formulaProjectTabKeys;
        }

        /// <summary>
        /// Given the same name match, this keeps every tab except Rations: nine of the ten, with no
        /// extra removal.
        /// </summary>
        public static List<FormulaProjectTabKey> GetAllForRecipeProject()
        {
            return GetAllForDomainType<FormulaProjectTabKey>(BestmixDomainType.RecipeProject);
        }

        public override bool IsReadOnly => Name == General.Name;
    }

}
