/*
 * Converts article data between its raw form and ArticleExportData, copying Id, Code and
 * Description in both directions. A null argument gives back a new, default-filled object rather
 * than null.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Labeling.ExportData;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawArticleData
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public LabelLocaleValues Description { get; set; }

        /// <summary>
        /// Example: for null input the result has Id 0, and Code and Description are null.
        /// </summary>
        public static RawArticleData MapFromLabelData(ArticleExportData labelData)
        {
            RawArticleData rawData = new RawArticleData();
            if (labelData == null)
            {
                return rawData;
            }
            rawData.Id = labelData.Id;
            rawData.Code = labelData.Code;
            rawData.Description = labelData.Description;
            return rawData;
        }

        public static ArticleExportData MapToLabelData(RawArticleData rawData)
        {
            ArticleExportData labelData = new ArticleExportData();
            if (rawData == null)
            {
                return labelData;
            }
            labelData.Id = rawData.Id;
            labelData.Code = rawData.Code;
            labelData.Description = rawData.Description;
            return labelData;
        }
    }
}
