/*
 * Converts animal type data between its raw form and AnimalTypeExportData, field for field, in
 * both directions. Either mapper given null returns a new object with default values instead of
 * null: Id 0 and the other members null. Callers therefore always get an instance back.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Labeling.ExportData;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawAnimalTypeData
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public LabelLocaleValues Description { get; set; }
        public LabelLocaleValues ExtendedDescription { get; set; }

        public static RawAnimalTypeData MapFromLabelData(AnimalTypeExportData labelData)
        {
            RawAnimalTypeData rawData = new RawAnimalTypeData();
            if (labelData == null)
            {
                return rawData;
            }
            rawData.Id = labelData.Id;
            rawData.Code = labelData.Code;
            rawData.Description = labelData.Description;
            rawData.ExtendedDescription = labelData.ExtendedDescription;
            return rawData;
        }

        /// <summary>
        /// Mirror of MapFromLabelData, so a round trip keeps Id, Code and both descriptions.
        /// </summary>
        public static AnimalTypeExportData MapToLabelData(RawAnimalTypeData rawData)
        {
            AnimalTypeExportData labelData = new AnimalTypeExportData();
            if (rawData == null)
            {
                return labelData;
            }
            labelData.Id = rawData.Id;
            labelData.Code = rawData.Code;
            labelData.Description = rawData.Description;
            labelData.ExtendedDescription = rawData.ExtendedDescription;
            return labelData;
        }
    }
}
