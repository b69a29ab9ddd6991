/*
 * Names the consolidated material constraint fields a recipe audit can report as changed: minimum,
 * maximum, lower and upper limit, and root minimum and maximum, each with a default English label
 * and a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
	public class AuditRecipeConsolidatedMaterialConstraintChangeField : NorrorelEnum, IHasTranslateToken
	{
		[DefaultTranslation("Minimum")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField Minimum;

		[DefaultTranslation("Maximum")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField Maximum;

		[DefaultTranslation("Lower limit")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField LowerLimit;

		[DefaultTranslation("Upper limit")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField UpperLimit;

		/// <summary>
		/// The member names are RootMinimum and RootMaximum while their default labels shorten to
		/// "Root min" and "Root max", so search by member name rather than by displayed text.
		/// </summary>
		[DefaultTranslation("Root min")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField RootMinimum;

		[DefaultTranslation("Root max")]
		public static AuditRecipeConsolidatedMaterialConstraintChangeField RootMaximum;

		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}
