/*
 * Builds an XML export of recipe price lists. The root is a Transaction element holding a
 * TransactionHeader and one PriceLists element. PriceLists contains one PriceList per list, and
 * each PriceList holds a header, all description translations and a MaterialPriceList of that
 * list's prices. Transform calls the private builders from top to bottom, then serializes the tree
 * with GetConstructedTree. Most element names come from enum members through nameof, and leaf
 * values are added through AddNodeIfNotEmpty.
 */
using System.Globalization;
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportRecipePriceListXmlTransformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var recipePricelists = (transformationData.Items as ImportExportRecipePricelists)?.RecipePricelists;
        // The data language is not read from transformationData.DataLanguageCode. It is the
        // language of the first translation of the first list, and it is null when there are no
        // lists or that list has no descriptions.
        var dataLanguage = recipePricelists?.FirstOrDefault()?.Description?.FirstOrDefault()?.LanguageCode;

        var exportDocument = new XmlTree(new XElement(nameof(TransactionType.Transaction)));
        exportDocument.Append(CreateHeaderRecord(dataLanguage, transformationData.ExportDateTime, transformationData.ExportUsername));

        var priceLists = new XElement(nameof(ExportOverallHeaderSection.PriceLists));

        // Items must hold ImportExportRecipePricelists, because this loop dereferences the list
        // without a check.
        foreach (var recipePriceList in recipePricelists!)
        {
            priceLists.Add(CreateRecipePriceListRecord(recipePriceList, dataLanguage));
        }
        
        exportDocument.Append(priceLists);
        
        return exportDocument.GetConstructedTree(true);
    }

    private static XElement CreateHeaderRecord(string? dataLanguage, DateTime? exportDateTime, string? exportUserName)
    {
        var header = new XElement(nameof(TransactionType.TransactionHeader));
        // The header carries fixed literal values: message type MAT_PRICE, version 1.0, and
        // BESTMIX as both application and destination name.
        header.AddNodeIfNotEmpty(nameof(ExportHeaderSection.MessageType), "MAT_PRICE");
        header.AddNodeIfNotEmpty(nameof(ExportHeaderSection.MessageVersion), "1.0");
        header.AddNodeIfNotEmpty(nameof(ExportHeaderSection.MessageDate), GetXmlDate(exportDateTime));
        header.AddNodeIfNotEmpty(nameof(ExportHeaderSection.ApplicationName), "BESTMIX");
        header.AddNodeIfNotEmpty(nameof(ExportHeaderSection.DestinationName), "BESTMIX");
        // This element name comes from the domain type's Name rather than from a nameof constant.
        header.AddNodeIfNotEmpty(BestmixDomainType.DataLanguage.Name, dataLanguage);
        return header;
    }

    private static XElement CreateRecipePriceListRecord(ImportExportRecipePricelist recipePriceList, string? dataLanguage)
    {
        var priceListRecord = new XElement(nameof(PricelistOverallSection.PriceList));
        // Children are added in a set order: the price list header, then the descriptions, then
        // the material prices.
        priceListRecord.Add((CreatePriceListHeaderRecord(recipePriceList, dataLanguage)));
        priceListRecord.Add((CreateDescriptionsRecord(recipePriceList)));
        priceListRecord.Add((CreateMaterialPriceListRecord(recipePriceList)));

        return priceListRecord;
    }

    private static XElement CreatePriceListHeaderRecord(ImportExportRecipePricelist recipePriceList, string? dataLanguage)
    {
        var priceListHeaderRecord = new XElement(nameof(PricelistOverallSection.PriceListHeader));
        // PriceListType "2" and PriceType "0" are fixed literals, written the same for every list.
        priceListHeaderRecord.AddNodeIfNotEmpty(nameof(PriceListHeaderSection.PriceListType), "2");
        priceListHeaderRecord.AddNodeIfNotEmpty(nameof(PriceListHeaderSection.PriceListCode), recipePriceList.RecipePriceListCode);
        // With a null dataLanguage, only a translation whose LanguageCode is also null matches.
        priceListHeaderRecord.AddNodeIfNotEmpty(nameof(PriceListHeaderSection.Description), recipePriceList.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
        priceListHeaderRecord.AddNodeIfNotEmpty(nameof(PriceListHeaderSection.PriceUnitCode), recipePriceList.CurrencyCode);
        priceListHeaderRecord.AddNodeIfNotEmpty(nameof(PriceListHeaderSection.PriceType), "0");

        return priceListHeaderRecord;
    }

    private static XElement CreateDescriptionsRecord(ImportExportRecipePricelist recipepricelist)
    {
        var descriptions = recipepricelist.Description;
        // A null description collection still yields an empty Descriptions element.
        if (descriptions == null)
        {
            descriptions = [];
        }

        var descriptionsRecord = new XElement(nameof(PricelistOverallSection.Descriptions));

        foreach (var translation in descriptions)
        {
            // The "Language" element name is a literal, not a nameof constant.
            var languageRecord = new XElement("Language");
            
            languageRecord.AddNodeIfNotEmpty(nameof(ImportExportTranslation.LanguageCode), translation.LanguageCode);
            languageRecord.AddNodeIfNotEmpty(nameof(ImportExportTranslation.Description), translation.Description);

            descriptionsRecord.Add(languageRecord);
        }

        return descriptionsRecord;
    }

    private static XElement CreateMaterialPriceListRecord(ImportExportRecipePricelist recipePriceList)
    {
        var materialPriceListRecord = new XElement(nameof(PricelistOverallSection.MaterialPriceList));

        // RecipePrices must be non-null, because it is dereferenced without a check.
        foreach (var recipePrice in recipePriceList.RecipePrices!)
        {
            var materialPriceRecord = new XElement(nameof(MaterialPriceListSection.MaterialPrice));
            materialPriceRecord.AddNodeIfNotEmpty(nameof(MaterialPriceSection.MaterialCode), recipePrice.ProductCode);
            materialPriceRecord.AddNodeIfNotEmpty(nameof(MaterialPriceSection.MaterialPlantCode), recipePrice.ProductSiteCode);
            // The price uses the invariant culture, so the decimal separator is always a dot and
            // the configured decimal count does not apply, unlike the CSV export. A null price
            // passes null.
            materialPriceRecord.AddNodeIfNotEmpty(nameof(MaterialPriceSection.Price), recipePrice.Price?.ToString(CultureInfo.InvariantCulture));
            // The price weight unit appears only in this XML export and not in the CSV records.
            materialPriceRecord.AddNodeIfNotEmpty(nameof(MaterialPriceSection.UnitCode), recipePrice.PriceWeightUnitCode);

            materialPriceListRecord.Add(materialPriceRecord);
        }

        return materialPriceListRecord;
    }

    private static string? GetXmlDate(DateTime? dateTimeToFormat)
    {
        // A missing export time gives null. Otherwise the time is formatted with the XML date
        // pattern token under the invariant culture.
        return dateTimeToFormat == null ? null : dateTimeToFormat.Value.ToString(BestmixDateFormat.DateFormatXml.TranslateToken.TokenDefaultValue, CultureInfo.InvariantCulture);
    }
}
