/*
 * Copies a label definition's code, descriptions and print settings to and from its stored raw
 * form, field by field. A null input on either side gives an empty object instead of null.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

public class RawLabelDefinitionData
{
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    public LabelLocaleValues ExtendedDescription { get; set; }
    public LabelPrintSettings PrintSettings { get; set; }

    public static RawLabelDefinitionData MapFromLabelData(LabelDefinitionData labelData)
    {
        var rawLabelDefinitionData = new RawLabelDefinitionData();

        // With a null label definition, the empty raw object is returned with all four fields
        // null.
        if (labelData == null)
        {
            return rawLabelDefinitionData;
        }

        rawLabelDefinitionData.Code = labelData.Code;
        rawLabelDefinitionData.Description = labelData.Description;
        rawLabelDefinitionData.PrintSettings = labelData.PrintSettings;
        rawLabelDefinitionData.ExtendedDescription = labelData.ExtendedDescription;


        return rawLabelDefinitionData;
    }

    /// <summary>
    /// Mirrors MapFromLabelData. The LabelLocaleValues and PrintSettings instances are passed over
    /// by reference, not cloned.
    /// </summary>
    public static LabelDefinitionData MapToLabelData(RawLabelDefinitionData rawData)
    {
        var labelData = new LabelDefinitionData();
        if (rawData == null)
        {
            return labelData;
        }

        labelData.Code = rawData.Code;
        labelData.Description = rawData.Description;
        labelData.PrintSettings = rawData.PrintSettings;
        labelData.ExtendedDescription = rawData.ExtendedDescription;

        return labelData;
    }
}
