/*
 * Declares the column keys that a composition grid of a formula project can show, one static field
 * per column typed as the class itself and labelled by a DefaultTranslation string.
 * GridFieldSetting attributes tie a key by name to one or more BestmixDomainType members. The
 * three GetAllFor methods pass this class and one or two of those domain types to the base
 * lookups, while GetByName passes a name. Many field names repeat those of the analysis grid keys,
 * such as Code, Use, Min and the swing and root keys, but they are distinct fields of a distinct
 * type, so a key of one grid cannot stand where the other type is expected. Labels often differ
 * from field names, so a column seen in a grid is best found here by its label text.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
	/// <summary>
    /// Available field keys for composition grids for all profile types
    /// </summary>
	public class FormulaProjectCompositionGridFieldKey : BestmixGridFieldKey
    {
        /// <summary>
        /// Is the material stored in the database property. Users often refer using the name usage
        /// </summary>
        [DefaultTranslation("Consumption")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey Consumption;

        #region Product and raw materials

        /// <summary>
        /// Code through Status, IsFloater, Availability and Use through UpperLimit carry only a
        /// DefaultTranslation and no GridFieldSetting.
        /// </summary>
        [DefaultTranslation("Code")]
        public static FormulaProjectCompositionGridFieldKey Code;

        [DefaultTranslation("Description")]
		public static FormulaProjectCompositionGridFieldKey Descr;

        [DefaultTranslation("Extended description")]
        public static FormulaProjectCompositionGridFieldKey ExtDescr;

        [DefaultTranslation("Site")]
        public static FormulaProjectCompositionGridFieldKey Site;

        [DefaultTranslation("Customer")]
        public static FormulaProjectCompositionGridFieldKey Customer;

        [DefaultTranslation("Version")]
        public static FormulaProjectCompositionGridFieldKey Version;

        [DefaultTranslation("Status")]
        public static FormulaProjectCompositionGridFieldKey Status;

        /// <summary>
        /// IsConcentrate is tagged for RationProject alone, like OnWeightUnitAbs,
        /// WeightConcentrate, PercentConcentrate, OwnMaterial and Balance.
        /// </summary>
        [DefaultTranslation("Concentrate")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		public static FormulaProjectCompositionGridFieldKey IsConcentrate;

        [DefaultTranslation("Floater")]
        public static FormulaProjectCompositionGridFieldKey IsFloater;

        [DefaultTranslation("Availability")]
        public static FormulaProjectCompositionGridFieldKey Availability;

        [DefaultTranslation("Use")]
		public static FormulaProjectCompositionGridFieldKey Use;

		[DefaultTranslation("Minimum")]
		public static FormulaProjectCompositionGridFieldKey Min;

        [DefaultTranslation("Maximum")]
        public static FormulaProjectCompositionGridFieldKey Max;

		[DefaultTranslation("Lower limit")]
		public static FormulaProjectCompositionGridFieldKey LowerLimit;

		[DefaultTranslation("Upper limit")]
		public static FormulaProjectCompositionGridFieldKey UpperLimit;

        [DefaultTranslation("Swing active")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey SwingActive;

        [DefaultTranslation("Swing min")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey SwingMin;

        [DefaultTranslation("Swing max")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey SwingMax;

        [DefaultTranslation("Root min")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey RootMin;

        [DefaultTranslation("Root max")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey RootMax;

        /// <summary>
        /// The fields ProductionMinimum, Capacity and StepValue are labelled Threshold, Max
        /// capacity and Rounding factor, so a search by label text will not find the field name.
        /// </summary>
        [DefaultTranslation("Threshold")]
		public static FormulaProjectCompositionGridFieldKey ProductionMinimum;

		[DefaultTranslation("Max capacity")]
		public static FormulaProjectCompositionGridFieldKey Capacity;

		[DefaultTranslation("Rounding factor")]
		public static FormulaProjectCompositionGridFieldKey StepValue;

        /// <summary>
        /// OnWeightUnitAbs and IngoingWeightUnitAbs are separate weight keys labelled Weight and
        /// IW, each tagged for a different domain type, while OnWeightUnitDm carries no tag.
        /// </summary>
        [DefaultTranslation("Weight")]
        [GridFieldSetting(nameof(BestmixDomainType.RationProject))]
        public static FormulaProjectCompositionGridFieldKey OnWeightUnitAbs;

        /// <summary>
        /// This is one of two keys tagged for RecipeProject alone, the other being
        /// RoundedWeightSubRecipe.
        /// </summary>
        [DefaultTranslation("IW")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeProject))]
        public static FormulaProjectCompositionGridFieldKey IngoingWeightUnitAbs;

        [DefaultTranslation("DM")]
		public static FormulaProjectCompositionGridFieldKey OnWeightUnitDm;

        [DefaultTranslation("On ref")]
        public static FormulaProjectCompositionGridFieldKey OnRef;

        [DefaultTranslation("%/batch")]
		public static FormulaProjectCompositionGridFieldKey PercentBatch;

        /// <summary>
        /// These six keys are Product, ProductIW and ProductConsumption, each followed by a Diff
        /// key, and all six are tagged for RecipeMultiblend.
        /// </summary>
        [DefaultTranslation("Product")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey Product;

        [DefaultTranslation("Diff product %/batch")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey DiffProductPercentBatch;

        [DefaultTranslation("Product IW")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey ProductIW;

        [DefaultTranslation("Diff product IW")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey DiffProductIW;

        [DefaultTranslation("Product consumption")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey ProductConsumption;

        [DefaultTranslation("Diff product consumption")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey DiffProductConsumption;

        [DefaultTranslation("%/batch DM")]
		public static FormulaProjectCompositionGridFieldKey PercentBatchDm;

        [DefaultTranslation("%/batch ref")]
        public static FormulaProjectCompositionGridFieldKey PercentBatchRef;

        /// <summary>
        /// WeightSubRecipe is labelled IW in sub recipe, and neither it nor the three %/batch sub
        /// recipe keys after it carry a GridFieldSetting.
        /// </summary>
        [DefaultTranslation("IW in sub recipe")]
        public static FormulaProjectCompositionGridFieldKey WeightSubRecipe;

        [DefaultTranslation("%/batch in sub recipe")]
        public static FormulaProjectCompositionGridFieldKey PercentBatchSubRecipe;

        [DefaultTranslation("%/batch DM in sub recipe")]
        public static FormulaProjectCompositionGridFieldKey PercentBatchDmSubRecipe;

		[DefaultTranslation("%/batch ref in sub recipe")]
		public static FormulaProjectCompositionGridFieldKey PercentBatchRefSubRecipe;

		[DefaultTranslation("IW in concentrate")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		public static FormulaProjectCompositionGridFieldKey WeightConcentrate;

        [DefaultTranslation("% concentrate")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		public static FormulaProjectCompositionGridFieldKey PercentConcentrate;

        /// <summary>
        /// RoundedWeight has no tag, while RoundedWeightSubRecipe below is tagged for RecipeProject
        /// only.
        /// </summary>
        [DefaultTranslation("Rounded batch")]
		public static FormulaProjectCompositionGridFieldKey RoundedWeight;

        [DefaultTranslation("Rounded batch in sub recipe")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeProject))]
        public static FormulaProjectCompositionGridFieldKey RoundedWeightSubRecipe;

        [DefaultTranslation("Type")]
		public static FormulaProjectCompositionGridFieldKey Type;
        
		[DefaultTranslation("On type")]
		public static FormulaProjectCompositionGridFieldKey OnType;

		/// <summary>
		/// PriceDm and PricePercentDm are keys separate from the plain Price key, and none of the
		/// price keys, including UpperPrice and LowerPrice, carry a GridFieldSetting.
		/// </summary>
		[DefaultTranslation("Price on DM")]
		public static FormulaProjectCompositionGridFieldKey PriceDm;

		[DefaultTranslation("Price % DM")]
		public static FormulaProjectCompositionGridFieldKey PricePercentDm;
        
        [DefaultTranslation("Price")]
        public static FormulaProjectCompositionGridFieldKey Price;

        [DefaultTranslation("Cost/unit")]
        public static FormulaProjectCompositionGridFieldKey CostPerUnit;

        /// <summary>
        /// This is the only key in this class whose DefaultTranslation takes a second string, the
        /// spelled-out form of the short label.
        /// </summary>
        [DefaultTranslation("Std. cost/unit", "Standardized cost/unit")]
        [GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
        public static FormulaProjectCompositionGridFieldKey StdCostPerUnit;

        [DefaultTranslation("From")]
		public static FormulaProjectCompositionGridFieldKey From;

		[DefaultTranslation("Till")]
		public static FormulaProjectCompositionGridFieldKey Till;

		[DefaultTranslation("Upper price")]
		public static FormulaProjectCompositionGridFieldKey	UpperPrice;

		[DefaultTranslation("Lower price")]
		public static FormulaProjectCompositionGridFieldKey	LowerPrice;

		/// <summary>
		/// A field named New compiles because C# keywords are case-sensitive and only the
		/// lower-case new is reserved.
		/// </summary>
		[DefaultTranslation("New")]
		public static FormulaProjectCompositionGridFieldKey New;

		[DefaultTranslation("Sequence")]
		public static FormulaProjectCompositionGridFieldKey Sequence;

		[DefaultTranslation("OVL")]
		public static FormulaProjectCompositionGridFieldKey Overlay;
		
		/// <summary>
		/// DMMaterial carries two GridFieldSetting attributes, one each for RationProject and
		/// RecipeProject, which compiles only because the attribute allows multiple uses.
		/// MaterialPrintOption is the other key tagged this way.
		/// </summary>
		[DefaultTranslation("DM material")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeProject))]
		public static FormulaProjectCompositionGridFieldKey DMMaterial;

		[DefaultTranslation("Own material")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		public static FormulaProjectCompositionGridFieldKey OwnMaterial;

        [DefaultTranslation("Balance")]
        [GridFieldSetting(nameof(BestmixDomainType.RationProject))]
        public static FormulaProjectCompositionGridFieldKey Balance;

		[DefaultTranslation("Print option")]
		[GridFieldSetting(nameof(BestmixDomainType.RationProject))]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeProject))]
		public static FormulaProjectCompositionGridFieldKey MaterialPrintOption;

		/// <summary>
		/// The six previous solution keys are all tagged for RecipeMultiblend: three values for
		/// consumption, IW and %/batch, and three matching diff keys.
		/// </summary>
		[DefaultTranslation("Previous solution consumption")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionConsumption;

		[DefaultTranslation("Previous solution IW")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionIngoingWeight;

		[DefaultTranslation("Previous solution %/batch")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionPercOrBatch;

		[DefaultTranslation("Previous solution diff consumption")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionDiffConsumption;

		[DefaultTranslation("Previous solution diff IW")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionDiffIngoingWeight;

		[DefaultTranslation("Previous solution diff %/batch ")]
		[GridFieldSetting(nameof(BestmixDomainType.RecipeMultiblend))]
		public static FormulaProjectCompositionGridFieldKey PreviousSolutionDiffPercOrBatch;

        #endregion

        /// <summary>
        /// Gets the field title by name
        /// </summary>
        /// <param name="name">The field title name</param>
        /// <returns>The found field title</returns>
        public static FormulaProjectCompositionGridFieldKey GetByName(string name)
        {
			// The type argument keeps the lookup to this class and returns the key already typed
			// as FormulaProjectCompositionGridFieldKey, so callers need no cast.
			return GetByName<FormulaProjectCompositionGridFieldKey>(name);
        }

        /// <summary>
        /// Gets all field titles for ration projects
        /// </summary>
        /// <returns>all field titles available for ration projects</returns>
        public static List<FormulaProjectCompositionGridFieldKey> GetAllForRationProject()
		{
			// Only RationProject is passed. The keys tagged for it are IsConcentrate,
			// OnWeightUnitAbs, WeightConcentrate, PercentConcentrate, DMMaterial, OwnMaterial,
			// Balance and MaterialPrintOption.
			return GetAllForDomainType<FormulaProjectCompositionGridFieldKey>(BestmixDomainType.RationProject);
		}

		public static List<FormulaProjectCompositionGridFieldKey> GetAllForRecipeProject()
		{
			// Only RecipeProject is passed, and the keys tagged for it are IngoingWeightUnitAbs,
			// RoundedWeightSubRecipe, DMMaterial and MaterialPrintOption.
			return GetAllForDomainType<FormulaProjectCompositionGridFieldKey>(BestmixDomainType.RecipeProject);
		}

        public static List<FormulaProjectCompositionGridFieldKey> GetAllForRecipeMultiblend()
        {
	        // Both RecipeMultiblend and RecipeProject are passed. The request for a multiblend
	        // grid therefore names the domain type of the four RecipeProject keys as well as that
	        // of Consumption and the swing, root, product, cost and previous solution keys tagged
	        // for RecipeMultiblend.
	        return GetAllForDomainTypes<FormulaProjectCompositionGridFieldKey>(BestmixDomainType.RecipeMultiblend, BestmixDomainType.RecipeProject);
        }
    }
}
