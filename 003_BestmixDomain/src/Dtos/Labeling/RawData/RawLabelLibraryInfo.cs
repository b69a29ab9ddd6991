/*
 * Converts label library entries to and from their stored raw form. Both directions copy each of
 * the seven fields one to one and keep the list order. An empty list maps to an empty list, and
 * the input list must be non-null because it is enumerated directly.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

public class RawLabelLibraryInfo
{
    public int LibraryId { get; set; }
    public string LibraryTypeName { get; set; }
    public string LibraryCode { get; set; }
    public LabelLocaleValues LibraryDescription { get; set; }
    public LabelLocaleValues TextContent { get; set; }
    public string FieldListCode { get; set; }
    /// <summary>
    /// Null when the library entry has no picture. It is copied unchanged in both directions.
    /// </summary>
    public int? PictureId { get; set; }

    /// <summary>
    /// Builds one raw entry per input entry, in the same order. Two entries produce a two-element
    /// list.
    /// </summary>
    public static List<RawLabelLibraryInfo> MapFromLabelData(List<LabelLibraryInfo> labelLibraryInfos)
    {
        var list = new List<RawLabelLibraryInfo>();

        foreach (var labelLibraryInfo in labelLibraryInfos)
        {
            var rawLabelLibraryInfo = new RawLabelLibraryInfo();
            rawLabelLibraryInfo.LibraryId = labelLibraryInfo.LibraryId;
            rawLabelLibraryInfo.LibraryCode = labelLibraryInfo.LibraryCode;
            // LabelLocaleValues objects such as LibraryDescription and TextContent are shared by
            // reference between the source and the raw entry.
            rawLabelLibraryInfo.LibraryDescription = labelLibraryInfo.LibraryDescription;
            rawLabelLibraryInfo.LibraryTypeName = labelLibraryInfo.LibraryTypeName;
            rawLabelLibraryInfo.FieldListCode = labelLibraryInfo.FieldListCode;
            rawLabelLibraryInfo.PictureId = labelLibraryInfo.PictureId;
            rawLabelLibraryInfo.TextContent = labelLibraryInfo.TextContent;

            list.Add(rawLabelLibraryInfo);
        }

        return list;
    }

    /// <summary>
    /// Inverse of MapFromLabelData, field for field, so a list mapped there and back has the same
    /// count, order and values.
    /// </summary>
    public static List<LabelLibraryInfo> MapToLabelData(List<RawLabelLibraryInfo> rawLabelLibraryInfos)
    {
        var list = new List<LabelLibraryInfo>();

        foreach (var rawLabelLibraryInfo in rawLabelLibraryInfos)
        {
            var labelLibraryInfo = new LabelLibraryInfo();
            labelLibraryInfo.LibraryId = rawLabelLibraryInfo.LibraryId;
            labelLibraryInfo.LibraryCode = rawLabelLibraryInfo.LibraryCode;
            labelLibraryInfo.LibraryDescription = rawLabelLibraryInfo.LibraryDescription;
            labelLibraryInfo.LibraryTypeName = rawLabelLibraryInfo.LibraryTypeName;
            labelLibraryInfo.FieldListCode = rawLabelLibraryInfo.FieldListCode;
            labelLibraryInfo.PictureId = rawLabelLibraryInfo.PictureId;
            labelLibraryInfo.TextContent = rawLabelLibraryInfo.TextContent;

            list.Add(labelLibraryInfo);
        }

        return list;
    }
}
