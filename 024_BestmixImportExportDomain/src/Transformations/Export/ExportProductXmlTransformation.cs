/*
 * Turns an export payload of products into one XML string: a Transaction root holding a
 * TransactionHeader, then a ProductCommunications element with one ProductCommunication per
 * product. Transform drives the flow, and static helpers each build one section of a product in a
 * fixed order: header, descriptions, bill of materials, analysis, extra parameters and EHS label
 * phrases. Dates and doubles pass through GetXmlDate and GetXmlNumeric, so output does not depend
 * on the current culture. The helpers share no fields. CreateBillOfMaterialsRecord does write
 * sequence numbers back into the product's composition items, so the export changes its input
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations;
using Bestmix.ImportExport.Domain.DomainObjects;

namespace Bestmix.ImportExport.Domain.Transformations.Export
{
    public class ExportProductXmlTransformation : IExportTransformation
    {

        #region Constructor(s)

        public ExportProductXmlTransformation()
        {
        }

        #endregion

        #region Implementation of IExportTransformation

        public string Transform(ExportTransformationData transformationData)
        {
            // Items must be an ImportExportProducts instance. For any other type the as cast
            // yields null, and reading products.DataLanguage on the next use throws
            // NullReferenceException.
            ImportExportProducts products = transformationData.Items as ImportExportProducts;

            XmlTree xml = new XmlTree(new XElement("Transaction"));

            // The header is appended before the product list, so it comes first in the document.
            // The payload's DataLanguage is written there and also selects the per-language texts
            // in each product header.
            xml.Append(CreateHeaderRecord(products.DataLanguage, transformationData.ExportDateTime, transformationData.ExportUsername));

            XElement productRoot = new XElement("ProductCommunications");

            // Products are emitted in collection order, one ProductCommunication element per item.
            foreach (ImportExportProduct product in products.Products)
            {
                productRoot.Add(CreateProductCommunicationRecord(product, products.DataLanguage));
            }

            xml.Append(productRoot);

            return (xml.GetConstructedTree(true));
        }

        #endregion

        #region Private methods : xml creation

        /// <summary>
        /// Most header values are constants. MessageDate is null when exportDateTime is null,
        /// because GetXmlDate propagates null.
        /// </summary>
        private static XElement CreateHeaderRecord(string dataLanguage, DateTime? exportDateTime, string exportUserName)
        {
            XElement transactionHeader = new XElement("TransactionHeader");

            transactionHeader.AddNodeIfNotEmpty("MessageType", "BESTMIX PRODUCT");
            transactionHeader.AddNodeIfNotEmpty("MessageVersion", "1");
            transactionHeader.AddNodeIfNotEmpty("MessageDate", GetXmlDate(exportDateTime));
            transactionHeader.AddNodeIfNotEmpty("MessageCreatedBy", exportUserName);
            transactionHeader.AddNodeIfNotEmpty("ApplicationName", "BESTMIX");
            transactionHeader.AddNodeIfNotEmpty("DestinationName", "XML");
            // The element name comes from the domain type's Name rather than a literal, so it
            // follows that definition.
            transactionHeader.AddNodeIfNotEmpty(BestmixDomainType.DataLanguage.Name, dataLanguage);
            transactionHeader.AddNodeIfNotEmpty("DatabaseName", "DATABASE");

            return (transactionHeader);
        }
        /// <summary>
        /// The child order here fixes the section order inside every ProductCommunication element.
        /// Reordering these calls reorders the XML.
        /// </summary>
        private static XElement CreateProductCommunicationRecord(ImportExportProduct product, string dataLanguage)
        {
            XElement productCommunication = new XElement(BestmixDomainType.ProductCommunication.Name);

            productCommunication.Add(CreateProductHeaderRecord(product, dataLanguage));
            productCommunication.Add(CreateDescriptionsRecord(product));
            productCommunication.Add(CreateBillOfMaterialsRecord(product));
            productCommunication.Add(CreateProductAnalysisRecord(product));
            productCommunication.Add(CreateProductExtraParameterListRecord(product));
            productCommunication.Add(CreateProductEhsRecord(product));

            return (productCommunication);
        }

        /// <summary>
        /// Several elements deliberately repeat one source value: Code, ProductCode and
        /// CentralArticleCode all carry product.ProductCode.
        /// </summary>
        private static XElement CreateProductHeaderRecord(ImportExportProduct product, string dataLanguage)
        {
            XElement productHeader = new XElement("ProductHeader");

            productHeader.AddNodeIfNotEmpty("Code", product.ProductCode);
            productHeader.AddNodeIfNotEmpty("CompoundCode", product.RecipeCode);
            productHeader.AddNodeIfNotEmpty("ProductCode", product.ProductCode);
            // Takes the first translation whose LanguageCode equals dataLanguage. The value is
            // null when the list is null or no language matches.
            productHeader.AddNodeIfNotEmpty("Description", product.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
            productHeader.AddNodeIfNotEmpty("DescriptionLong", product.DescriptionExtended?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
            productHeader.AddNodeIfNotEmpty("PlantCode", product.ProductSiteCode);
            productHeader.AddNodeIfNotEmpty("CompanyCode", product.ProductCustomerCode);
            // ProductVersion is converted with a plain ToString, unlike ActiveVersion below, which
            // uses ?. and yields null when absent.
            productHeader.AddNodeIfNotEmpty("ProductVersion", product.ProductVersion.ToString());
            productHeader.AddNodeIfNotEmpty("UniqueFormulaIdentifier", product.GHS?.UniqueFormulaIdentifier);
            productHeader.AddNodeIfNotEmpty("BestmixArticleCode", product.ArticleCode);
            productHeader.AddNodeIfNotEmpty("CentralArticleCode", product.ProductCode);
            productHeader.AddNodeIfNotEmpty("AnimalTypeCode", product.AnimalTypeCode);
            productHeader.AddNodeIfNotEmpty("ValidFrom", GetXmlDate(product.ValidFrom));
            productHeader.AddNodeIfNotEmpty("ValidTill", GetXmlDate(product.ValidTill));
            productHeader.AddNodeIfNotEmpty("Evaporation", GetXmlNumeric(product.Evaporation));
            // TotalWeight is filled from BatchWeight, and TotalWeightAbsolute from TotalWeight.
            // Keep this mapping when renaming either property.
            productHeader.AddNodeIfNotEmpty("TotalWeight", GetXmlNumeric(product.BatchWeight));
            productHeader.AddNodeIfNotEmpty("TotalWeightAbsolute", GetXmlNumeric(product.TotalWeight));
            productHeader.AddNodeIfNotEmpty("WeightUnitCode", product.WeightUnitCode);
            productHeader.AddNodeIfNotEmpty("InclusionRate", GetXmlNumeric(product.InclusionRate));
            productHeader.AddNodeIfNotEmpty("OptimisationBase", product.DomainSubTypeName);
            productHeader.AddNodeIfNotEmpty("Active", product.ActiveVersion?.ToString());
            productHeader.AddNodeIfNotEmpty("ProductionCost", GetXmlNumeric(product.ProductionCost));
            productHeader.AddNodeIfNotEmpty("PricelistCode", product.IngredientPricelistCode);
            productHeader.AddNodeIfNotEmpty("ProductPrice", GetXmlNumeric(product.Price));
            productHeader.AddNodeIfNotEmpty("PriceUnitCode", product.CurrencyCode);
            productHeader.AddNodeIfNotEmpty("Memo", product.Memo);

            return (productHeader);
        }
        /// <summary>
        /// Merges the short and long translation lists into one Language entry per language. Null
        /// lists count as empty.
        /// </summary>
        private static XElement CreateDescriptionsRecord(ImportExportProduct product)
        {
            List<ImportExportTranslation> productDescription = product.Description ?? new List<ImportExportTranslation>();
            List<ImportExportTranslation> extendedDescription = product.DescriptionExtended ?? new List<ImportExportTranslation>();

            // GroupJoin works as a left join on LanguageCode. Every short description is kept and
            // paired with the first long description of the same language, or an empty string if
            // there is none.
            var productWithExtendedDescription =
                productDescription.GroupJoin(
                    extendedDescription,
                    description => description.LanguageCode,
                    extendedDescription => extendedDescription.LanguageCode,
                    (description, extendedDescriptions) =>
                        new
                        {
                            LanguageCode = description.LanguageCode,
                            Description = description.Description,
                            DescriptionLong = (extendedDescriptions.FirstOrDefault()?.Description) ?? string.Empty
                        }
                    );

            // Adds languages that have only a long description, with an empty short description.
            // Example: short {en, nl} and long {nl, de} give en (short, ""), nl (short, long) and
            // de ("", long).
            var extendedDescriptionWithoutProductDescription =
                extendedDescription.Where(extendedDescription => !productDescription.Any(description => description.LanguageCode == extendedDescription.LanguageCode)).Select(extendedDescription =>
                    new
                    {
                        LanguageCode = extendedDescription.LanguageCode,
                        Description = string.Empty,
                        DescriptionLong = extendedDescription.Description
                    }
                );

            // Union on anonymous types compares all three property values. Rows that are identical
            // in code and both texts are therefore written only once, even within the first
            // sequence.
            var completeDescriptions = productWithExtendedDescription.Union(extendedDescriptionWithoutProductDescription);

            XElement descriptions = new XElement("Descriptions");

            foreach (var description in completeDescriptions)
            {
                XElement language = new XElement("Language");

                language.AddNodeIfNotEmpty("LanguageCode", description.LanguageCode);
                language.AddNodeIfNotEmpty("Description", description.Description);
                language.AddNodeIfNotEmpty("DescriptionLong", description.DescriptionLong);

                descriptions.Add(language);
            }

            return (descriptions);
        }
        /// <summary>
        /// Sequence numbers are written into the product's composition items, which changes the
        /// input data.
        /// </summary>
        private static XElement CreateBillOfMaterialsRecord(ImportExportProduct product)
        {
            // Numbers are assigned only when no item has a Sequence. A null Composition skips this
            // via ?? false, and an empty one passes All but loops zero times. With a mix of set
            // and unset sequences nothing is renumbered, and unset items produce a MaterialOrder
            // from a null ToString.
            if (product.Composition?.All(x => !x.Sequence.HasValue) ?? false)
            {
                for (int sequence = 0; sequence < product.Composition.Count; sequence++)
                {
                    // Numbering is one-based in list order. For three unnumbered items, the
                    // sequences become 1, 2 and 3.
                    product.Composition[sequence].Sequence = (sequence + 1);
                }
            }

            XElement billOfMaterials = new XElement("BillOfMaterials");

            foreach (ImportExportCompositionValue compositionValue in product.Composition ?? Enumerable.Empty<ImportExportCompositionValue>())
            {
                XElement material = new XElement("Material");

                material.AddNodeIfNotEmpty("MaterialOrder", compositionValue.Sequence.ToString());
                // GetXmlMaterialType throws for an item that is neither ingredient nor product,
                // which aborts the whole Transform call.
                material.AddNodeIfNotEmpty("MaterialType", GetXmlMaterialType(compositionValue));
                material.AddNodeIfNotEmpty("MaterialCode", compositionValue.MaterialCode);
                material.AddNodeIfNotEmpty("MaterialCompanyCode", compositionValue.MaterialCustomerCode);
                material.AddNodeIfNotEmpty("MaterialDescription", compositionValue.MaterialDescription);
                material.AddNodeIfNotEmpty("BestmixArticleCode", compositionValue.ArticleCode);
                material.AddNodeIfNotEmpty("CentralArticleCode", compositionValue.MaterialCode);
                material.AddNodeIfNotEmpty("DosingPlaceCode", compositionValue.DosingPlaceCode);
                material.AddNodeIfNotEmpty("Silo", compositionValue.Bin.ToString());
                material.AddNodeIfNotEmpty("Balance", compositionValue.Scale);
                material.AddNodeIfNotEmpty("Percentage", GetXmlNumeric(compositionValue.Percentage));
                material.AddNodeIfNotEmpty("Weight", GetXmlNumeric(compositionValue.RoundedBatch));
                // The weight unit comes from the parent product, not the material, so all
                // materials share the product's unit.
                material.AddNodeIfNotEmpty("WeightUnitCode", product.WeightUnitCode);
                material.AddNodeIfNotEmpty("IngoingAmount", GetXmlNumeric(compositionValue.IngoingWeight));

                // Only product-type materials carry these identity fields, so a reader can locate
                // the referenced sub-product by code, plant, company and version.
                if (compositionValue.IsProduct)
                {
                    material.AddNodeIfNotEmpty("ProductCode", compositionValue.MaterialCode);
                    material.AddNodeIfNotEmpty("ProductPlantCode", compositionValue.MaterialSiteCode);
                    material.AddNodeIfNotEmpty("ProductCompanyCode", compositionValue.MaterialCustomerCode);
                    material.AddNodeIfNotEmpty("ProductVersion", compositionValue.MaterialVersion.ToString());
                }

                billOfMaterials.Add(material);
            }

            return (billOfMaterials);
        }
        /// <summary>
        /// Combines each analysis value with its matching nutrient constraint and numbers the
        /// nutrients in analysis order.
        /// </summary>
        private static XElement CreateProductAnalysisRecord(ImportExportProduct product)
        {
            // The lambda below captures and increments this counter. Because GroupJoin is
            // deferred, numbers are assigned as the foreach enumerates, giving 1..n for n analysis
            // values.
            int nutrientOrder = 1;

            var analysisValues = 
                product.Analysis?.
                    GroupJoin(
                        product.NutrientConstraints ?? Enumerable.Empty<ImportExportNutrientConstraint>(), 
                        analysisValue => analysisValue.NutrientCode, 
                        nutrientConstraint => nutrientConstraint.NutrientCode, 
                        (analysisValue, nutrientConstraints) =>
                            {
                                // Only the first constraint with the same NutrientCode is used.
                                // Without one, Target, Minimum and Maximum become empty strings.
                                ImportExportNutrientConstraint nutrientConstraint = nutrientConstraints.FirstOrDefault();

                                return new
                                {
                                    NutrientOrder = (nutrientOrder++).ToString(),
                                    NutrientCode = analysisValue.NutrientCode,
                                    NutrientDescription = analysisValue.NutrientDescription,
                                    UnitCode = analysisValue.UnitCode,
                                    NutrientValue = GetXmlNumeric(analysisValue.Value),
                                    Target = (GetXmlNumeric(nutrientConstraint?.Target) ?? string.Empty),
                                    Minimum = (GetXmlNumeric(nutrientConstraint?.Minimum) ?? string.Empty),
                                    Maximum = (GetXmlNumeric(nutrientConstraint?.Maximum) ?? string.Empty)
                                };
                            }
                    );

            XElement analysis = new XElement("ProductAnalysis");

            // A null Analysis leaves analysisValues null through ?., and the method returns an
            // empty ProductAnalysis element.
            if (analysisValues != null)
            {
                foreach (var analysisValue in analysisValues)
                {
                    XElement nutrient = new XElement(BestmixDomainType.Nutrient.Name);
                    
                    nutrient.AddNodeIfNotEmpty("NutrientOrder", analysisValue.NutrientOrder);
                    nutrient.AddNodeIfNotEmpty("NutrientCode", analysisValue.NutrientCode);
                    nutrient.AddNodeIfNotEmpty("NutrientDescription", analysisValue.NutrientDescription);
                    nutrient.AddNodeIfNotEmpty("UnitCode", analysisValue.UnitCode);
                    nutrient.AddNodeIfNotEmpty("NutrientValue", analysisValue.NutrientValue);
                    nutrient.AddNodeIfNotEmpty("Target", analysisValue.Target);
                    nutrient.AddNodeIfNotEmpty("Minimum", analysisValue.Minimum);
                    nutrient.AddNodeIfNotEmpty("Maximum", analysisValue.Maximum);

                    analysis.Add(nutrient);
                }
            }

            return (analysis);
        }
        /// <summary>
        /// Builds one ProductExtraParameter per parameter value. A null ParameterValues yields an
        /// empty list element.
        /// </summary>
        private static XElement CreateProductExtraParameterListRecord(ImportExportProduct product)
        {
            XElement productExtraParameterList = new XElement("ProductExtraParameterList");

            foreach (ImportExportParameterValue parameterValue in product.ParameterValues ?? Enumerable.Empty<ImportExportParameterValue>())
            {
                XElement productExtraParameter = new XElement("ProductExtraParameter");

                // Several Value elements can be added for one parameter: the text value, the
                // numeric value, a field-list code or value, and the field-list numeric value.
                // They are written in that order.
                productExtraParameter.AddNodeIfNotEmpty("ParameterCode", parameterValue.ParameterCode);
                productExtraParameter.AddNodeIfNotEmpty("Value", parameterValue.Value);
                productExtraParameter.AddNodeIfNotEmpty("Value", GetXmlNumeric(parameterValue.NumericValue));

                // This branch covers a field-list entry with a code but no numeric value: the code
                // is written as Value. The entry's text then goes into Description, but only when
                // it has no translated descriptions, because those are written as a Descriptions
                // block below instead.
                if (parameterValue.FieldListValue?.NumericValue == null && parameterValue.FieldListValue?.FieldListCode.IsNotNullOrEmpty() == true)
                {
                    productExtraParameter.AddNodeIfNotEmpty("Value", parameterValue.FieldListValue?.FieldListCode);
                    if (!(parameterValue.FieldListValue?.DescriptionValue?.Any() == true))
                    {
                        productExtraParameter.AddNodeIfNotEmpty("Description", parameterValue.FieldListValue?.Value);
                    }
                }
                else
                {
                    // Also reached when FieldListValue is null, in which case ?. gives null for
                    // the value.
                    productExtraParameter.AddNodeIfNotEmpty("Value", parameterValue.FieldListValue?.Value);
                }
                productExtraParameter.AddNodeIfNotEmpty("Value", GetXmlNumeric(parameterValue.FieldListValue?.NumericValue));
                
                // Translated descriptions of the parameter come first, then those of the
                // field-list entry, each as its own Descriptions element built by the list
                // overload.
                if (parameterValue.DescriptionValue?.Any() == true)
                {
                    productExtraParameter.Add(CreateDescriptionsRecord(parameterValue.DescriptionValue));
                }

                if (parameterValue.FieldListValue?.DescriptionValue?.Any() == true)
                {
                    productExtraParameter.Add(CreateDescriptionsRecord(parameterValue.FieldListValue.DescriptionValue));
                }

                productExtraParameterList.Add(productExtraParameter);
            }

            return (productExtraParameterList);
        }

        private static XElement CreateProductEhsRecord(ImportExportProduct product)
        {
            XElement productEhs = new XElement("ProductEHS");

            // Each GHS classification becomes one ProductLabelPhrase with its type and code. A
            // missing GHS object or classification list produces an empty ProductEHS element.
            foreach (ImportExportGHSClassification item in product.GHS?.Classification ?? Enumerable.Empty<ImportExportGHSClassification>())
            {
                XElement productLabelPhrase = new XElement("ProductLabelPhrase");

                productLabelPhrase.AddNodeIfNotEmpty("LabelPhraseType", item.Type);
                productLabelPhrase.AddNodeIfNotEmpty("LabelPhraseCode", item.Code);

                productEhs.Add(productLabelPhrase);
            }

            return (productEhs);
        }

        /// <summary>
        /// Unlike the product overload, this one writes each translation as given, in list order,
        /// with only LanguageCode and Description and no merging by language. Callers pass it only
        /// non-empty lists.
        /// </summary>
        private static XElement CreateDescriptionsRecord(List<ImportExportTranslation> descriptions)
        {
            XElement parameterDescriptions = new XElement("Descriptions");

            foreach(ImportExportTranslation description in descriptions)
            {
                XElement language = new XElement("Language");

                language.AddNodeIfNotEmpty("LanguageCode", description.LanguageCode);
                language.AddNodeIfNotEmpty("Description", description.Description);

                parameterDescriptions.Add(language);
            }

            return (parameterDescriptions);
        }

        #endregion

        #region Private methods : direct

        private static string GetXmlDate(DateTime? dateTimeToFormat)
        {
            // The format string comes from the shared XML date token, and invariant culture keeps
            // output independent of the machine's locale. A null date returns null rather than an
            // empty string.
            return (dateTimeToFormat?.ToString(BestmixDateFormat.DateFormatXml.TranslateToken.TokenDefaultValue, System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// A null value returns an empty string. Otherwise invariant culture ensures a decimal
        /// point, so 0.25 is written as "0.25" even where the local separator is a comma.
        /// </summary>
        private static string GetXmlNumeric(double? numericToFormat)
        {
            if (numericToFormat == null)
            { 
                return string.Empty; 
            }

            return (numericToFormat.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        private static string GetXmlMaterialType(ImportExportCompositionValue compositionValue)
        {
           // Ingredient is tested first, so an item flagged as both ingredient and product is
           // exported as type "0".
           if (compositionValue.IsIngredient) { return ("0"); }
           if (compositionValue.IsProduct) { return ("1"); }

            throw new InvalidOperationException("Wrong XML transformation of the material type name!");
        }

        #endregion
    }
}
