/*
 * Declares the column keys that an analysis grid of a formula project can show. Each key is a
 * static field typed as the class itself and labelled by a DefaultTranslation string. Keys that
 * carry a GridFieldSetting attribute name a BestmixDomainType member as a string taken with
 * nameof, so renaming that member renames the argument with it. The static methods pass this class
 * as the type argument to the base lookups GetByName, GetAllForDomainType and
 * GetAllForDomainTypes. They hand over one domain type for ration and recipe projects and two for
 * a recipe multiblend. Adding a key means adding a field here with its attributes, and none of the
 * methods needs a change because none names a field.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
	/// <summary>
    /// Available field keys for analysis grids
    /// </summary>
	public class FormulaProjectAnalysisGridFieldKey : BestmixGridFieldKey
	{
		/// <summary>
		/// Code through Value, Use through UpperLimit, DiffAbs through CostPerUnit, and From and
		/// Till carry only a DefaultTranslation and no GridFieldSetting.
		/// </summary>
		[DefaultTranslation("Code")]
		public static FormulaProjectAnalysisGridFieldKey Code;

		[DefaultTranslation("Description")]
		public static FormulaProjectAnalysisGridFieldKey Descr;
        
        [DefaultTranslation("Extended description")]
        public static FormulaProjectAnalysisGridFieldKey ExtDescr;

        [DefaultTranslation("Unit")]
        public static FormulaProjectAnalysisGridFieldKey Unit;

        [DefaultTranslation("Type")]
		public static FormulaProjectAnalysisGridFieldKey Type;
        
        /// <summary>
        /// ValueStar is a key of its own, labelled with an asterisk, and is separate from the Value
        /// key that follows.
        /// </summary>
        [DefaultTranslation("Value*")]
        public static FormulaProjectAnalysisGridFieldKey ValueStar;

        [DefaultTranslation("Value")]
        public static FormulaProjectAnalysisGridFieldKey Value;

        /// <summary>
        /// ProductValue through HistoricalProductValue are each tagged for RecipeMultiblend only,
        /// as are the swing and root keys, StdCostPerUnit and both previous solution keys.
        /// </summary>
        [DefaultTranslation("Product value")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey ProductValue;

        /// <summary>
        /// Difference between product value and target in percentages, can be calculated by the Broken Ball
        /// </summary>
        [DefaultTranslation("Diff product (%)")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey ProductDiffPerc;

        /// <summary>
        /// Absolute difference between product value and target, can be calculated by the Broken Ball
        /// </summary>
        [DefaultTranslation("Diff product (abs)")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey ProductDiffAbs;

        /// <summary>
        /// Product historical value is similar to the normal product value, but for the historical calculation
        /// </summary>
        [DefaultTranslation("Historical product value")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey HistoricalProductValue;

        [DefaultTranslation("Use")]
        public static FormulaProjectAnalysisGridFieldKey Use;

        [DefaultTranslation("Minimum")]
        public static FormulaProjectAnalysisGridFieldKey Min;

        [DefaultTranslation("Maximum")]
        public static FormulaProjectAnalysisGridFieldKey Max;

        [DefaultTranslation("Target")]
        public static FormulaProjectAnalysisGridFieldKey Target;

        [DefaultTranslation("Lower limit")]
        public static FormulaProjectAnalysisGridFieldKey LowerLimit;

        [DefaultTranslation("Upper limit")]
        public static FormulaProjectAnalysisGridFieldKey UpperLimit;

        [DefaultTranslation("Swing active")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey SwingActive;

        [DefaultTranslation("Swing min")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey SwingMin;

        [DefaultTranslation("Swing max")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey SwingMax;

        [DefaultTranslation("Root min")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey RootMin;

        [DefaultTranslation("Root max")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey RootMax;

        /// <summary>
        /// AnalysisMethod is the only key in this class tagged for RecipeProject, and both
        /// GetAllForRecipeProject and GetAllForRecipeMultiblend pass RecipeProject.
        /// </summary>
        [DefaultTranslation("Analysis method")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeProject))]
        public static FormulaProjectAnalysisGridFieldKey AnalysisMethod;

        [DefaultTranslation("Difference abs")]
		public static FormulaProjectAnalysisGridFieldKey DiffAbs;

        [DefaultTranslation("Difference %")]
        public static FormulaProjectAnalysisGridFieldKey DiffPercent;

        [DefaultTranslation("Cost/unit")]
        public static FormulaProjectAnalysisGridFieldKey CostPerUnit;

        /// <summary>
        /// Unlike every other key here, this DefaultTranslation gets a second string, the
        /// spelled-out form of the short label.
        /// </summary>
        [DefaultTranslation("Std. cost/unit", "Standardized cost/unit")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey StdCostPerUnit;

        [DefaultTranslation("From")]
		public static FormulaProjectAnalysisGridFieldKey From;

		[DefaultTranslation("Till")]
		public static FormulaProjectAnalysisGridFieldKey Till;
        
        [DefaultTranslation("Previous solution value")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey PreviousSolutionValue;

        [DefaultTranslation("Previous solution diff value")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectAnalysisGridFieldKey PreviousSolutionDiffValue;

        public static FormulaProjectAnalysisGridFieldKey GetByName(string name)
        {
            // The type argument keeps the lookup to this class and returns the key already typed
            // as FormulaProjectAnalysisGridFieldKey, so callers need no cast.
            return GetByName<FormulaProjectAnalysisGridFieldKey>(name);
        }

        public static List<FormulaProjectAnalysisGridFieldKey> GetAllForRationProject()
        {
            // Only RationProject is passed, and no key in this class names RationProject in a
            // GridFieldSetting.
            return GetAllForDomainType<FormulaProjectAnalysisGridFieldKey>(BestmixDomainType.RationProject);
        }

        public static List<FormulaProjectAnalysisGridFieldKey> GetAllForRecipeProject()
        {
            return GetAllForDomainType<FormulaProjectAnalysisGridFieldKey>(BestmixDomainType.RecipeProject);
        }

        public static List<FormulaProjectAnalysisGridFieldKey> GetAllForRecipeMultiblend()
        {
            // RecipeMultiblend is passed together with RecipeProject, so the request for a
            // multiblend grid also names the domain type that AnalysisMethod is tagged with.
            return GetAllForDomainTypes<FormulaProjectAnalysisGridFieldKey>(BestmixDomainType.RecipeMultiblend, BestmixDomainType.RecipeProject);
        }
    }
}
