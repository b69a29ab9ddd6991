/*
 * Converts label deviating data between its raw form and LabelDeviatingData in both directions,
 * copying code, descriptions, main language code, version and print settings. Unlike the other raw
 * records it carries no Id, and its mappers are named after deviating data rather than label data.
 * A null argument yields a new object with its members at their defaults.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Labels;
using System;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawDeviatingData
    {
        public string Code { get; set; }
        public LabelLocaleValues Description { get; set; }
        public LabelLocaleValues ExtendedDescription { get; set; }
        public string MainLanguageCode { get; set; }
        /// <summary>
        /// Nullable, so a missing version survives the round trip as null instead of becoming 0.
        /// </summary>
        public int? Version { get; set; }
        public LabelPrintSettings PrintSettings { get; set; }

        public static RawDeviatingData MapFromDeviatingData(LabelDeviatingData labelData)
        {
            RawDeviatingData rawData = new RawDeviatingData();
            if (labelData == null)
            {
                return rawData;
            }
            rawData.Code = labelData.Code;
            rawData.Description = labelData.Description;
            rawData.ExtendedDescription = labelData.ExtendedDescription;
            rawData.Version = labelData.Version;
            rawData.PrintSettings = labelData.PrintSettings;
            rawData.MainLanguageCode = labelData.MainLanguageCode;
            return rawData;
        }

        /// <summary>
        /// Mirror of MapFromDeviatingData. The order of the assignments has no effect, since each
        /// line sets a different member.
        /// </summary>
        public static LabelDeviatingData MapToDeviatingData(RawDeviatingData rawData)
        {
            LabelDeviatingData labelData = new LabelDeviatingData();
            if (rawData == null)
            {
                return labelData;
            }
            labelData.Code = rawData.Code;
            labelData.Description = rawData.Description;
            labelData.ExtendedDescription = rawData.ExtendedDescription;
            labelData.Version = rawData.Version;
            labelData.PrintSettings = rawData.PrintSettings;
            labelData.MainLanguageCode = rawData.MainLanguageCode;
            return labelData;
        }
    }
}
