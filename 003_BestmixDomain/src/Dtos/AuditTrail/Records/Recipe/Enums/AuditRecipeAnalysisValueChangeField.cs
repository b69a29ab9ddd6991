/*
 * Names the analysis-value fields a recipe audit record can report as changed: the value on
 * product, the absolute value and the remark, each with an English label in its DefaultTranslation
 * attribute.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
	public class AuditRecipeAnalysisValueChangeField : NorrorelEnum, IHasTranslateToken
	{
		[DefaultTranslation("Value - On product")]
		public static AuditRecipeAnalysisValueChangeField ValueOnProduct;

		[DefaultTranslation("Value - Absolute")]
		public static AuditRecipeAnalysisValueChangeField ValueAbsolute;

		[DefaultTranslation("Remark")]
		public static AuditRecipeAnalysisValueChangeField Remark;

		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}
