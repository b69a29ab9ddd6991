/*
 * Resolves the text or picture a report shows for a library entry. Both public methods look up the
 * library and its formula value through the data source. For field-list libraries the value
 * carries only a code, which is matched against the library's list values to find the content.
 * Otherwise the content is read straight from the value. Missing values, codes or matches yield
 * null.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using System.Linq;

namespace Bestmix.Reporting.Helpers;

public static class ReportLibraryValueHelper
{
    public static string GetText(NorrorelReportDataSource ds, int libraryId, int languageId)
    {
        var library = ds.ListObjectRetriever.Get<ListLibrary>(libraryId);
        var libraryValue = ReportControlHelper.GetFormulaLibraryValue(ds, libraryId);

        if (IsFieldListType(library))
            return GetListValue(library.ListValues, libraryValue?.FieldListCode)?.TextContent?.GetText(languageId);

        return libraryValue?.TextContent?.GetText(languageId);
    }

    public static byte[] GetPictureBytes(NorrorelReportDataSource ds, int libraryId)
    {
        var library = ds.ListObjectRetriever.Get<ListLibrary>(libraryId);
        var libraryValue = ReportControlHelper.GetFormulaLibraryValue(ds, libraryId);

        if (IsFieldListType(library))
        {
            var fieldListCode = libraryValue?.FieldListCode;
            return fieldListCode.IsNullOrEmpty() ? null : GetListValue(library.ListValues, fieldListCode)?.Picture?.Image;
        }

        return libraryValue?.Picture?.Image;
    }

    /// <summary>
    /// A null library counts as not a field list, so callers fall back to reading the formula value
    /// directly.
    /// </summary>
    private static bool IsFieldListType(ListLibrary library) =>
        library != null && BestmixLibraryType.IsFieldListType(library.DomainSubTypeName);

    /// <summary>
    /// Returns the first entry whose code matches exactly under ordinal string equality, so
    /// duplicate codes resolve to the earliest one. A null collection or an empty code gives null.
    /// </summary>
    private static LibraryListValue GetListValue(LibraryListValueCollection listValues, string fieldListCode) =>
        fieldListCode.IsNullOrEmpty() ? null : listValues?.FirstOrDefault(x => x.Code == fieldListCode);
}
