/*
 * Converts label pictogram entries to and from their stored raw form. Both directions copy the six
 * fields one to one and keep the list order. The input list must be non-null, and an empty one
 * yields an empty result.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

public class RawLabelPictogramInfo
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string CodeText { get; set; }
    public LabelLocaleValues Description { get; set; }
    /// <summary>
    /// Index is copied as stored. It is never recomputed from list position, so reordering the list
    /// leaves each entry's Index unchanged.
    /// </summary>
    public int Index { get; set; }
    public int? PictogramId { get; set; }

    /// <summary>
    /// Builds one raw pictogram per input entry. Description is shared by reference with the source
    /// entry.
    /// </summary>
    public static List<RawLabelPictogramInfo> MapFromLabelData(List<LabelPictogramInfo> labelPictogramList)
    {
        var list = new List<RawLabelPictogramInfo>();

        foreach (var labelPictogramInfo in labelPictogramList)
        {
            var rawLabelPictogramInfo = new RawLabelPictogramInfo();

            rawLabelPictogramInfo.Id = labelPictogramInfo.Id;
            rawLabelPictogramInfo.PictogramId = labelPictogramInfo.PictogramId;
            rawLabelPictogramInfo.Code = labelPictogramInfo.Code;
            rawLabelPictogramInfo.CodeText = labelPictogramInfo.CodeText;
            rawLabelPictogramInfo.Description = labelPictogramInfo.Description;
            rawLabelPictogramInfo.Index = labelPictogramInfo.Index;

            list.Add(rawLabelPictogramInfo);
        }

        return list;
    }

    /// <summary>
    /// Exact inverse of MapFromLabelData, so a round trip keeps Id, PictogramId, Code, CodeText,
    /// Description and Index.
    /// </summary>
    public static List<LabelPictogramInfo> MapToLabelData(List<RawLabelPictogramInfo> rawLabelPictogramList)
    {
        var list = new List<LabelPictogramInfo>();

        foreach (var rawLabelPictogramInfo in rawLabelPictogramList)
        {
            var labelPictogramInfo = new LabelPictogramInfo();

            labelPictogramInfo.Id = rawLabelPictogramInfo.Id;
            labelPictogramInfo.PictogramId = rawLabelPictogramInfo.PictogramId;
            labelPictogramInfo.Code = rawLabelPictogramInfo.Code;
            labelPictogramInfo.CodeText = rawLabelPictogramInfo.CodeText;
            labelPictogramInfo.Description = rawLabelPictogramInfo.Description;
            labelPictogramInfo.Index = rawLabelPictogramInfo.Index;

            list.Add(labelPictogramInfo);
        }

        return list;
    }
}
