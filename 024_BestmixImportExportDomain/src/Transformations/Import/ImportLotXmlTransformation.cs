/*
 * Reads lots from an XML file and maps each Lot element onto an ImportExportLot, including its
 * description and nutrient analysis. The document is expected to have a BestmixLots root holding a
 * Lots element, whose Lot children are read in document order. Each lot becomes one result entry,
 * with no merging. The data language and the unit for analysis values are resolved once from the
 * transformation data and applied to every lot. Single values and child lists are read through
 * ImportExportXmlTransformationHelper, and the finished result is returned as a completed task.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Xml.Linq;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    /// <summary>
    /// XMLTransformation for Lots
    /// </summary>
    public class ImportLotXmlTransformation : IImportTransformation
    {
        public Task<IImportExport> Transform(ImportTransformationData transformationData)
        {
            ImportExportLots result = new ImportExportLots()
            {
                Lots = new List<ImportExportLot>()
            };
            XDocument doc = XDocument.Load(transformationData.TempFile);
            // Only a null language falls back to "EN"; an empty string is passed through as it is.
            var dataLanguageCode = transformationData.DataLanguageCode == null
                        ? "EN"
                        : transformationData.DataLanguageCode;
            // Every nutrient value of every lot gets this one unit code: the code of the
            // configured unit system, or "Unspecified" when no unit system is set.
            string analyticalUnit = "Unspecified";

            if (transformationData.Settings.UnitSystem != null)
            {
                analyticalUnit = ((ListObjectWithCodeDesc<UnitSystem>)transformationData.Settings.UnitSystem).Code;
            }

            // Only the first Lots element under the root is read; Lot elements inside any further
            // Lots element are not imported.
            var xmlLots = ImportExportXmlTransformationHelper.GetXMLElementValues(doc.Element("BestmixLots"), "Lots").FirstOrDefault();

            foreach (XElement lotElement in ImportExportXmlTransformationHelper.GetXMLElementValues(xmlLots, "Lot"))
            {
                var lot = new ImportExportLot()
                {
                    Description = new(),
                    DescriptionExtended = new()
                };
                // Several XML names differ from the property they fill: IngredientCode goes to
                // MaterialCode, PackingCode to PackagingCode, PriceUnitCode to CurrencyCode,
                // Quantity to AvailableQuantity, Comment to Memo and PlantCode to LotSiteCode.
                lot.LotCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "Code");
                lot.InternalReference = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "InternalReference");
                lot.MaterialCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "IngredientCode");
                lot.ShelflifeDate = ImportExportXmlTransformationHelper.GetXMLElementValue<DateTime?>(lotElement, "ShelflifeDate");
                lot.IntakeDate = ImportExportXmlTransformationHelper.GetXMLElementValue<DateTime?>(lotElement, "IntakeDate");
                lot.PackagingCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "PackingCode");
                lot.StatusCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "StatusCode");
                lot.Price = ImportExportXmlTransformationHelper.GetXMLElementValue<double?>(lotElement, "Price");
                lot.CurrencyCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "PriceUnitCode");
                lot.StorageBin = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "StorageBin");
                lot.StorageLocation = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "StorageLocation");
                lot.AvailableQuantity = ImportExportXmlTransformationHelper.GetXMLElementValue<double?>(lotElement, "Quantity");
                lot.QuantityUnitCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "QuantityUnitCode");
                lot.Memo = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "Comment");
                lot.ExternalReference = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "ExternalReference");
                lot.LotSiteCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "PlantCode");
                lot.Version = ImportExportXmlTransformationHelper.GetXMLElementValue<int?>(lotElement, "Version");
                lot.AddressNumber = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "AddressNumber");
                lot.AveragePackagingWeight = ImportExportXmlTransformationHelper.GetXMLElementValue<double?>(lotElement, "AveragePackingWeight");
                // Every lot imported here is linked to an ingredient, whatever the file contains.
                lot.LinkedMaterialTypeName = "ingredient";

                var description = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(lotElement, "Description");
                // A lot without a Description value keeps both description lists empty. Otherwise
                // one translation object is added to both lists, so they share it.
                if (description != null)
                {
                    ImportExportTranslation ingredientDescription = new ImportExportTranslation();
                    ingredientDescription.Description = description;
                    ingredientDescription.LanguageCode = dataLanguageCode;
                    lot.Description.Add(ingredientDescription);
                    lot.DescriptionExtended.Add(ingredientDescription);
                }

                lot.Analysis = new List<ImportExportAnalysisValue>();
                // Nutrients from all LotAnalysis elements of a lot are flattened into one list.
                // Value is read as a non-nullable double, unlike the lot's own numeric fields,
                // which are read as nullable.
                foreach (XElement analysisElement in ImportExportXmlTransformationHelper.GetXMLElementValues(lotElement, "LotAnalysis"))
                {
                    foreach (XElement nutrientAnalysisElement in ImportExportXmlTransformationHelper.GetXMLElementValues(analysisElement, "Nutrient"))
                    {
                        var analysisValue = new ImportExportAnalysisValue
                        {
                            NutrientCode = ImportExportXmlTransformationHelper.GetXMLElementValue<string>(nutrientAnalysisElement, "Code"),
                            Value = ImportExportXmlTransformationHelper.GetXMLElementValue<double>(nutrientAnalysisElement, "Value"),
                            UnitCode = analyticalUnit
                        };
                        lot.Analysis.Add(analysisValue);
                    }
                }

                result.Lots.Add(lot);
            }

            return Task.FromResult((IImportExport)result);
        }
    }
}
