/*
 * Bit flags choosing article fields; both together equal 3.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare;

[Flags]
public enum ArticleFields
{
    CodeAndDescription = 1 << 0,
    MaterialCodeAndDescription = 1 << 1
}
