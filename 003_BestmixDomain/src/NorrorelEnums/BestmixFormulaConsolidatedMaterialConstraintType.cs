using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.NorrorelEnums
{
	/// <summary>
	/// Extension predicates that group the six constraint types into families, so callers test a
	/// family instead of listing its members.
	/// </summary>
	public static class BestmixFormulaConsolidatedMaterialConstraintTypeExt
	{
		/// <summary>
		/// True for the three weight forms (plain, dry matter, reference); the three percentage
		/// forms give false.
		/// </summary>
		public static bool IsAbsoluteConstraint(this BestmixFormulaConsolidatedMaterialConstraintType constraintType)
		{
			return constraintType == BestmixFormulaConsolidatedMaterialConstraintType.Absolute ||
			       constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM ||
			       constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef;
		}

		/// <summary>
		/// True for the three percentage forms only, so for any known type exactly one of this and
		/// IsAbsoluteConstraint holds.
		/// </summary>
		public static bool IsPercentOrBatchConstraint(this BestmixFormulaConsolidatedMaterialConstraintType constraintType)
		{
			return constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain ||
			       constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain ||
			       constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain;
		}

		/// <summary>
		/// Leaves out AbsoluteRef, unlike IsAbsoluteConstraint; use this where the reference weight
		/// must be kept apart from plain and dry-matter weight.
		/// </summary>
		public static bool IsAbsOrDmConstraint(this BestmixFormulaConsolidatedMaterialConstraintType constraintType)
		{
			return constraintType == BestmixFormulaConsolidatedMaterialConstraintType.Absolute ||
			       constraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM;
		}

		/// <summary>
		/// Gives the same answer as IsAbsoluteConstraint, so a weight type counts as a main
		/// constraint here and a percentage type does not.
		/// </summary>
		public static bool IsMainConstraint(this BestmixFormulaConsolidatedMaterialConstraintType constraintType)
		{
			return constraintType.IsAbsoluteConstraint();
		}
	}

	/// <summary>
	/// This enum contains all possible constraint types
	/// </summary>
	[ComVisible(true)]
	public class BestmixFormulaConsolidatedMaterialConstraintType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
	{
		/// <summary>
		/// The constraint is a weight constraint
		/// </summary>
		[DisplaySequence(1)]
		[DefaultTranslation("Weight")]
		public static BestmixFormulaConsolidatedMaterialConstraintType Absolute;
		/// <summary>
		/// The constraint is a weight constraint, according to the dry mass
		/// </summary>
		[DisplaySequence(2)]
		[DefaultTranslation("DM")]
		public static BestmixFormulaConsolidatedMaterialConstraintType AbsoluteDM;
		/// <summary>
		/// The constraint is a weight constraint on the reference value
		/// </summary>
		[DisplaySequence(3)]
		[DefaultTranslation("On ref")]
		public static BestmixFormulaConsolidatedMaterialConstraintType AbsoluteRef;
		/// <summary>
		/// The constraint is a percentage constraint
		/// </summary>
		[DisplaySequence(4)]
		[DefaultTranslation("%")]
		public static BestmixFormulaConsolidatedMaterialConstraintType AmountMain;
		/// <summary>
		/// The constraint is a percentage constraint on the DM
		/// </summary>
		[DisplaySequence(5)]
		[DefaultTranslation("% DM")]
		public static BestmixFormulaConsolidatedMaterialConstraintType AmountDMMain;
		/// <summary>
		/// The constraint is a percentage constraint on the reference variable
		/// </summary>
		[DisplaySequence(6)]
		[DefaultTranslation("% ref")]
		public static BestmixFormulaConsolidatedMaterialConstraintType AmountRefMain;

		/// <summary>
		/// Weight types reset the factor to 1; any percentage type carries previousFactor through
		/// unchanged. For example, with previousFactor 0.8, AmountMain gives 0.8 and AbsoluteDM
		/// gives 1.
		/// </summary>
		public static double GetConstraintTypeFactor(BestmixFormulaConsolidatedMaterialConstraintType constraintType, double previousFactor)
		{
			// Compares by Name rather than by reference, so a clone from
			// ToNonStaticCloneForTranslation is still recognised as a weight type.
			if (constraintType.Name == Absolute.Name || constraintType.Name == AbsoluteDM.Name || constraintType.Name == AbsoluteRef.Name)
			{
				return 1;
			}

			return previousFactor;
		}

		/// <summary>
		/// Character to use to replace the iso code of ingredients 
		/// </summary>
		private static readonly string FilterCharacterAbsolute = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, null, null, null, false, null, null, null, null);
		/// <summary>
		/// Each pattern is built once when the class initialises. The third and fourth arguments
		/// set here and in the lines below are the only inputs that set the DM and reference forms
		/// apart.
		/// </summary>
		private static readonly string FilterCharacterAbsoluteDM = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, true, null, null, false, null, null, null, null);
		private static readonly string FilterCharacterAbsoluteRef = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, true, true, null, false, null, null, null, null);
		/// <summary>
		/// Every argument is null here, while AmountDMMain below passes false in the sixth place,
		/// so the two percentage patterns can differ.
		/// </summary>
		private static readonly string FilterCharacterAmountMain = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, null, null, null, null, null, null, null, null);
		private static readonly string FilterCharacterAmountDMMain = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, null, null, null, false, null, null, null, null);
		private static readonly string FilterCharacterAmountRefMain = FormulaMaterialConstraintHelper.GenerateTokens(
			null, null, null, true, null, false, null, null, null, null);
		/// <summary>
		/// Translate token
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public NorrorelTranslateToken TranslateToken { get; set; }
		/// <summary>
		/// In which sequence will this be displayed
		/// </summary>
		public double? DisplaySequence { get; set; } //IHasDisplaySequence

		/// <summary>
		/// Returns a non static copy of this value, used for translation
		/// </summary>
		/// <returns>a copy of this value</returns>
		public BestmixFormulaConsolidatedMaterialConstraintType ToNonStaticCloneForTranslation()
		{
			// The clone gets its own TranslateToken and DisplaySequence fields, so translation can
			// set them without touching the shared static value.
			var clone = new BestmixFormulaConsolidatedMaterialConstraintType()
			{
				TranslateToken = TranslateToken,
				DisplaySequence = DisplaySequence
			};
			// The name is set through InternalSetName, and name-based checks such as
			// FilterCharacter and GetConstraintTypeFactor depend on it.
			clone.InternalSetName(this.Name);
			return clone;
		}

		/// <summary>
		/// Returns an instance of BestmixFormulaConsolidatedMaterialConstraintType
		/// </summary>
		/// <param name="name">parameter to filter with</param>
		/// <returns>an instance of BestmixFormulaConsolidatedMaterialConstraintType</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static BestmixFormulaConsolidatedMaterialConstraintType GetByName(string name)
		{
			return GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(name);
		}
		/// <summary>
		/// Returns the list with all all possible values for this enum.
		/// </summary>
		/// <returns>list of all values of this enum.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static List<BestmixFormulaConsolidatedMaterialConstraintType> GetAll(bool excludeRef = false)
		{
            // The list order follows the DisplaySequence values 1 to 6. With excludeRef true, both
            // reference forms (AbsoluteRef and AmountRefMain) are dropped.
            if (!excludeRef)
            {
                // A new list is built on each call, so callers may change it without affecting
                // later calls.
                return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
                {   
                    Absolute,
                    AbsoluteDM,
                    AbsoluteRef,
                    AmountMain,
                    AmountDMMain,
                    AmountRefMain
                };
            }

            return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
            {
                Absolute,
                AbsoluteDM,
                AmountMain,
                AmountDMMain
            };
        }

        /// <summary>
        /// Returns the percentual constraints
		/// </summary>
		/// <returns>list of all percentual values of this enum.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixFormulaConsolidatedMaterialConstraintType> GetPercentual(bool excludeRef = false)
        {
            if (!excludeRef)
            {
                // Absolute is included alongside the percentage types, so this is not the same set
                // as GetNonAbsolute.
                return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
                {
                    Absolute,
                    AmountMain,
                    AmountDMMain,
                    AmountRefMain
                };
            }

            return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
            {
                Absolute,
                AmountMain,
                AmountDMMain
            };
        }
        
        /// <summary>
        /// Returns the non absolute constraints
		/// </summary>
		/// <returns>list of all non absolute values of this enum.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixFormulaConsolidatedMaterialConstraintType> GetNonAbsolute(bool excludeRef = false)
        {
            // This is the same set as IsPercentOrBatchConstraint, less AmountRefMain when
            // excludeRef is true.
            if (!excludeRef)
            {
                return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
                {
                    AmountMain,
                    AmountDMMain,
                    AmountRefMain
                };
            }

            return new List<BestmixFormulaConsolidatedMaterialConstraintType>()
            {
                AmountMain,
                AmountDMMain
            };
        }

        /// <summary>
        /// Get the filterCharacter corresponding to this BestmixFormulaConsolidatedMaterialConstraintType
        /// </summary>
        /// <returns>the filter character of this value.</returns>
		public string FilterCharacter
		{
			get
			{
				// The switch matches on Name, so it also works for translation clones.
				switch (this.Name)
				{
					case nameof(Absolute):
						return FilterCharacterAbsolute;
					case nameof(AbsoluteDM):
						return FilterCharacterAbsoluteDM;
					case nameof(AbsoluteRef):
						return FilterCharacterAbsoluteRef;
					case nameof(AmountMain):
                        return FilterCharacterAmountMain;
                    case nameof(AmountDMMain):
						return FilterCharacterAmountDMMain;
					case nameof(AmountRefMain):
						return FilterCharacterAmountRefMain;
					// A name outside the six known types gets a single space rather than null.
					default: return " ";
				}
			}
		}
	}
}
