/*
 * Builds an ImportExportSamples result from a lab XML file whose root Transaction element holds a
 * ReportDate and Sample children. Each Sample carries its own fields plus Property children, each
 * holding one analysed value. Values are read through ImportExportXmlTransformationHelper, so
 * missing or empty elements become null and a malformed date or number throws with the element
 * name. The work is synchronous and is wrapped in a completed Task to fit IImportTransformation.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Xml.Linq;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    public class ImportSampleXmlTransformation : IImportTransformation
    {
        public Task<IImportExport> Transform(ImportTransformationData transformationData)
        {
            ImportExportSamples result = new ImportExportSamples()
            {
                Samples = []
            };

            XDocument xdocument = XDocument.Load(transformationData.TempFile);

            IEnumerable<string> languageCodes = transformationData.LanguageCodes;

            XElement transactionElement = xdocument.Element("Transaction");

            // Sample elements are matched ignoring case, but the field names read from each sample
            // below must match exactly.
            List<XElement> sampleElements = ImportExportXmlTransformationHelper.GetXMLElementValues(transactionElement, "Sample");

            // A missing report date becomes DateTime.MinValue through GetValueOrDefault, and the
            // same date is given to every sample.
            DateTime reportDate = ImportExportXmlTransformationHelper.GetXMLElementValue<DateTime?>(transactionElement, "ReportDate").GetValueOrDefault();

            foreach (XElement sampleElement in sampleElements)
            {
                ImportExportSample sample = new ImportExportSample()
                {
                    Description = [],
                    Analysis = []
                };

                sample.SampleCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "SampleIDRequester");

                string sampleDescription = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "Description");

                // The one description is copied into one translation per language code; a missing
                // or empty description adds none and leaves Description empty.
                foreach (var languageCode in languageCodes)
                {
                    ImportExportTranslation translation = new ImportExportTranslation();
                    translation.Description = sampleDescription;
                    translation.LanguageCode = languageCode;

                    if (sampleDescription is not null)
                    {
                        sample.Description.Add(translation);
                    }
                }

                sample.CustomerCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "CustomerCode");

                sample.CustomerName = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "CustomerName");

                sample.IngredientCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "ArticleCode");

                sample.IngredientName = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "ArticleName");

                sample.AdvisorEmail = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "Advisor");

                // DateTime.Parse reads dates in the current culture, so their text must suit it.
                sample.SamplingDate = ImportExportXmlTransformationHelper.GetXMLElementValue<DateTime?>(sampleElement, "SamplingDate");

                sample.LabReference = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(sampleElement, "SampleIDLab");

                sample.LabArrivalDate = ImportExportXmlTransformationHelper.GetXMLElementValue<DateTime?>(sampleElement, "SampleArrivalDate");

                sample.ReportDate = reportDate;


                // Each Property child, matched ignoring case, becomes one analysis entry, in
                // document order.
                foreach (var propertyElement in ImportExportXmlTransformationHelper.GetXMLElementValues(sampleElement, "Property"))
                {
                    ImportExportAnalysisValue sampleAnalysis = new ImportExportAnalysisValue()
                    {
                        NutrientCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(propertyElement, "PropertyID"),
                        NutrientDescription = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(propertyElement, "PropertyName"),
                        Value = ImportExportXmlTransformationHelper.GetXMLElementValue<double?>(propertyElement, "ResultN"),
                        UnitCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(propertyElement, "Unit")
                    };

                    sample.Analysis.Add(sampleAnalysis);
                }

                result.Samples.Add(sample);

            }

            return Task.FromResult((IImportExport)result);
        }
    }
}
