/*
 * Names the declaration fields a recipe audit can report as changed: the declaration ingredient or
 * category, how it is declared, how its percentage is calculated, and the method.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
	public class AuditRecipeDeclarationChangeField : NorrorelEnum, IHasTranslateToken
	{
		[DefaultTranslation("Declaration ingredient/category")]
		public static AuditRecipeDeclarationChangeField DeclarationIngredientCategory;

		[DefaultTranslation("Declare as")]
		public static AuditRecipeDeclarationChangeField DeclareAs;

		/// <summary>
		/// The label uses a percent sign, "Calculation of %", while the member spells it out as
		/// CalculationOfPercent.
		/// </summary>
		[DefaultTranslation("Calculation of %")]
		public static AuditRecipeDeclarationChangeField CalculationOfPercent;

		[DefaultTranslation("Method")]
		public static AuditRecipeDeclarationChangeField Method;

		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}
