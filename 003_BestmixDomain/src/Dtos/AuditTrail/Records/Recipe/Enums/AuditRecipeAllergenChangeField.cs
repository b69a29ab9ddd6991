/*
 * Lists the allergen fields a recipe audit record can name as changed, as NorrorelEnum members.
 * Each member's DefaultTranslation attribute holds its English label, such as "Max CC value" for
 * MaxCCValue and "Total CC value" for TotalCcValue.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
	public class AuditRecipeAllergenChangeField : NorrorelEnum, IHasTranslateToken
	{
		[DefaultTranslation("Calculated status")]
		public static AuditRecipeAllergenChangeField CalculatedStatus;

		[DefaultTranslation("Declaration status")]
		public static AuditRecipeAllergenChangeField DeclarationStatus;

		[DefaultTranslation("Value")]
		public static AuditRecipeAllergenChangeField Value;

		[DefaultTranslation("Max CC value")]
		public static AuditRecipeAllergenChangeField MaxCCValue;

		[DefaultTranslation("Particulate value")]
		public static AuditRecipeAllergenChangeField ParticulateValue;

		[DefaultTranslation("Total CC value")]
		public static AuditRecipeAllergenChangeField TotalCcValue;

		/// <summary>
		/// Token required by IHasTranslateToken for looking up a translated label in place of the
		/// default text.
		/// </summary>
		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}
