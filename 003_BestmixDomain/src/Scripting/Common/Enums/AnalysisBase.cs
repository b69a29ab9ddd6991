/*
 * Analysis values are either on product (1) or on dry matter (2).
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum AnalysisBase
	{
		OnProduct = 1,
		OnDryMatter = 2
	}
}
