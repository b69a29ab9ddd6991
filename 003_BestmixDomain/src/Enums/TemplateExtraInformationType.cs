/*
 * Names three kinds of extra template information; the members take implicit values 0, 1 and 2.
 */
namespace Bestmix.Domain.Enums
{
	public enum TemplateExtraInformationType
	{
		GeneralParameter,
		Parameter,
		Nutrient
	}
}
