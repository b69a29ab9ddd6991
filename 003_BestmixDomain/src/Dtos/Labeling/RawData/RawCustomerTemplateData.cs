/*
 * Converts a customer template between its raw form and CustomerTemplateExportData, copying Id,
 * Code and both descriptions in both directions. A null argument yields a new default-filled
 * object instead of null.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Labeling.ExportData;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawCustomerTemplateData
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public LabelLocaleValues Description { get; set; }
        public LabelLocaleValues ExtendedDescription { get; set; }

        /// <summary>
        /// Called from RawCustomerData.MapFromLabelData for the customer's Template member.
        /// </summary>
        public static RawCustomerTemplateData MapFromLabelData(CustomerTemplateExportData labelData)
        {
            RawCustomerTemplateData rawData = new RawCustomerTemplateData();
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
        /// Called from RawCustomerData.MapToLabelData; because null input still yields an object, a
        /// mapped customer always receives a Template object, even an empty one.
        /// </summary>
        public static CustomerTemplateExportData MapToLabelData(RawCustomerTemplateData rawData)
        {
            CustomerTemplateExportData labelData = new CustomerTemplateExportData();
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
