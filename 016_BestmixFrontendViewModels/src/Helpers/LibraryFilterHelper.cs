/*
 * Builds a query filter over library list entries that matches a library whose DomainSubTypeName
 * equals the name of any of six image or text library types, each plain type paired with its
 * field-list variant.
 */
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class LibraryFilterHelper
{
	/// <summary>
	/// Each call returns a new filter, so a caller can add further fields without changing the
	/// filter other callers get.
	/// </summary>
	public static NorrorelFilter<ListLibrary> LibraryFilterForFormulaLibrary()
	{
		var libraryFilter = new NorrorelFilter<ListLibrary>();
		// The first clause is joined with And and the later five with Or, all without parentheses,
		// giving one flat chain of equality tests.
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.And,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.ImageType.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.Or,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.ImageTypeFieldList.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.Or,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.TextFormatted.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.Or,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.TextFormattedTypeFieldList.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.Or,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.Text.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		libraryFilter.AddFilterField(
			NorrorelBooleanOperator.Or,
			x => x.DomainSubTypeName,
			NorrorelFilterOperator.Equal,
			BestmixLibraryType.TextTypeFieldList.Name,
			parenthesisMode: NorrorelFilterFieldParenthesisMode.None);
		// The order of the clauses follows the pairs: image, formatted text, then plain text.
		return libraryFilter;
	}
}
