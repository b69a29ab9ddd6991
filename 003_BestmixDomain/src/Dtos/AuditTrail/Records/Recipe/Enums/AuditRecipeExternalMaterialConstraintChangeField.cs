/*
 * Names the external material constraint fields a recipe audit can report as changed: minimum,
 * maximum, lower and upper limit, and root minimum and maximum, each with a default English label
 * and a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
	public class AuditRecipeExternalMaterialConstraintChangeField : NorrorelEnum, IHasTranslateToken
	{
		[DefaultTranslation("Minimum")]
		public static AuditRecipeExternalMaterialConstraintChangeField Minimum;

		[DefaultTranslation("Maximum")]
		public static AuditRecipeExternalMaterialConstraintChangeField Maximum;

		[DefaultTranslation("Lower limit")]
		public static AuditRecipeExternalMaterialConstraintChangeField LowerLimit;

		[DefaultTranslation("Upper limit")]
		public static AuditRecipeExternalMaterialConstraintChangeField UpperLimit;

		/// <summary>
		/// RootMinimum and RootMaximum display by default as "Root min" and "Root max", so the
		/// shown text does not match the member name.
		/// </summary>
		[DefaultTranslation("Root min")]
		public static AuditRecipeExternalMaterialConstraintChangeField RootMinimum;

		[DefaultTranslation("Root max")]
		public static AuditRecipeExternalMaterialConstraintChangeField RootMaximum;

		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}
