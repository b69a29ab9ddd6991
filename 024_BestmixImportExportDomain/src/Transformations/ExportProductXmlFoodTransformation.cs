/*
 * Builds one XML text from a product export: a Transaction root holding a TransactionHeader, then
 * a RecipeList with one recipe element per product. Transform is the only entry point; it calls
 * the header builder once and the per-product builder for each product. The per-product builder
 * calls the section builders in a fixed order: header, descriptions, bill of materials, analysis,
 * allergens, claims and extra parameters. Numbers are formatted with GetXmlNumeric and the message
 * date with GetXmlDate, both using the invariant culture. Every section builder returns a detached
 * XElement that its caller attaches, except CreateExtraParamValueListRecord, which writes into the
 * element passed to it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Export;
using System.Globalization;
using System.Xml.Linq;

namespace Bestmix.ImportExport.Domain.Transformations
{
    /// <summary>
    /// Export transformation with no instance state; every helper is static, so one instance can
    /// serve any number of Transform calls.
    /// </summary>
    public class ExportProductXmlFoodTransformation : IExportTransformation
    {
        #region Public Methods
        public string Transform(ExportTransformationData transformationData)
        {
            // The items must be an ImportExportProducts; with the 'as' cast any other type gives
            // null, and the next line then throws a NullReferenceException when it reads
            // DataLanguage.
            var productExportData = transformationData.Items as ImportExportProducts;

            var root = new XmlTree(new XElement("Transaction"));
            // The header is appended before RecipeList, so it comes first under Transaction in the
            // output.
            root.Append(CreateHeaderRecord(productExportData.DataLanguage, transformationData.ExportDateTime));
            var recipeListRecords = new XElement("RecipeList");
            // Products keep their input order, and each one becomes a single recipe element built
            // in the same DataLanguage as the header.
            foreach (var product in productExportData.Products)
            {
                recipeListRecords.Add(CreateProductCommunicationRecord(product, productExportData.DataLanguage));
            }
            root.Append(recipeListRecords);

            return root.GetConstructedTree(true);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Fixed message identification values plus the export date and the data language; the date
        /// is null when no export time is given.
        /// </summary>
        private static XElement CreateHeaderRecord(string dataLanguage, DateTime? exportDateTime)
        {
            var headerRecord = new XElement("TransactionHeader");

            headerRecord.AddNodeIfNotEmpty("MessageType", "REC_BOM");
            headerRecord.AddNodeIfNotEmpty("MessageVersion", "1.0");
            headerRecord.AddNodeIfNotEmpty("MessageDate", GetXmlDate(exportDateTime));
            headerRecord.AddNodeIfNotEmpty("ApplicationName", "BESTMIX");
            headerRecord.AddNodeIfNotEmpty("DestinationName", "BESTMIX");
            // The element name is taken from the DataLanguage domain type's Name rather than
            // written as a literal.
            headerRecord.AddNodeIfNotEmpty(BestmixDomainType.DataLanguage.Name, dataLanguage);

            return headerRecord;
        }

        private static XElement CreateProductCommunicationRecord(ImportExportProduct product, string dataLanguage)
        {
            // The order of the Add calls below sets the order of the sections inside each recipe
            // element.
            var productCommunicationRecord = new XElement(BestmixDomainType.Recipe.Name);

            productCommunicationRecord.Add(CreateProductHeaderRecord(product, dataLanguage));
            productCommunicationRecord.Add(CreateDescriptionsRecord(product));
            productCommunicationRecord.Add(CreateBillOfMaterialsRecord(product));
            productCommunicationRecord.Add(CreateProductAnalysisRecord(product));
            productCommunicationRecord.Add(CreateProductAllergensRecord(product));
            productCommunicationRecord.Add(CreateProductClaimsRecord(product));
            productCommunicationRecord.Add(CreateProductExtraParameterListRecord(product));

            return productCommunicationRecord;
        }

        /// <summary>
        /// Builds the recipe-level fields; the single-language descriptions are selected by the
        /// header's data language.
        /// </summary>
        private static XElement CreateProductHeaderRecord(ImportExportProduct product, string dataLanguage)
        {
            var productHeaderRecord = new XElement("RecipeHeader");

            productHeaderRecord.AddNodeIfNotEmpty("MaterialType", "R");
            productHeaderRecord.AddNodeIfNotEmpty("Code", product.RecipeCode);
            productHeaderRecord.AddNodeIfNotEmpty("ProductCode", product.ProductCode);
            // Takes the first translation whose LanguageCode equals dataLanguage under ordinal
            // string equality, so letter case must match; a null list or no match yields null.
            productHeaderRecord.AddNodeIfNotEmpty("Description", product.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
            productHeaderRecord.AddNodeIfNotEmpty("DescriptionLong", product.DescriptionExtended?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
            productHeaderRecord.AddNodeIfNotEmpty("PlantCode", product.ProductSiteCode);
            productHeaderRecord.AddNodeIfNotEmpty("Version", product.RecipeVersion.ToString());
            productHeaderRecord.AddNodeIfNotEmpty("RecipeRecordID", product.ProductId.ToString());
            productHeaderRecord.AddNodeIfNotEmpty("CentralArticleCode", product.ArticleCode);
            productHeaderRecord.AddNodeIfNotEmpty("QuantityUnitCode", product.WeightUnitCode);
            productHeaderRecord.AddNodeIfNotEmpty("TotalWeight", GetXmlNumeric(product.TotalWeight));
            // Evaporation is written under one of two element names depending on the method name,
            // and not at all when the method is neither, for example when it is null.
            if (product.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name)
            {
                productHeaderRecord.AddNodeIfNotEmpty("EvaporationPerc", GetXmlNumeric(product.Evaporation));
            }
            else if (product.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name)
            {
                productHeaderRecord.AddNodeIfNotEmpty("EvaporationTillDMPerc", GetXmlNumeric(product.EvaporationTill));
            }
            // CreatedOn is formatted with the current culture's default ToString, not with the
            // invariant XML date format used for MessageDate.
            productHeaderRecord.AddNodeIfNotEmpty("CreatedOn", product.CreatedOn.ToString());
            productHeaderRecord.AddNodeIfNotEmpty("CreatedBy", product.CreatedBy);
            // ChangedOn is the local clock time at the moment of export and is not read from the
            // product; only ChangedBy comes from ModifiedBy.
            productHeaderRecord.AddNodeIfNotEmpty("ChangedOn", DateTime.Now.ToString());
            productHeaderRecord.AddNodeIfNotEmpty("ChangedBy", product.ModifiedBy);

            return productHeaderRecord;
        }

        /// <summary>
        /// Merges the plain and extended translations into one Language element per language; a
        /// null list is treated as empty.
        /// </summary>
        private static XElement CreateDescriptionsRecord(ImportExportProduct product)
        {
            var productDescription = product.Description ?? [];
            var productExtendedDescription = product.DescriptionExtended ?? [];

            // GroupJoin keeps every plain description and pairs it with the first extended one of
            // the same language; Union then appends extended descriptions whose language has no
            // plain one. Example: plain {en, nl}, extended {nl, de} gives en (text, ""), nl (text,
            // long text), de ("", long text). Union compares anonymous objects by value, so two
            // identical triples produce only one entry.
            var combinedProductDescription = productDescription
                .GroupJoin(productExtendedDescription, description => description.LanguageCode,
                                                       extendedDescription => extendedDescription.LanguageCode,
                                                       (description, extendedDescriptions) => new
                                                       {
                                                           LanguageCode = description.LanguageCode,
                                                           Description = description.Description,
                                                           DescriptionLong = extendedDescriptions.FirstOrDefault()?.Description ?? string.Empty
                                                       })
                .Union(productExtendedDescription
                    .Where(extendedDescription => !productDescription.Any(description => description.LanguageCode == extendedDescription.LanguageCode))
                    .Select(extendedDescription => new
                    {
                        LanguageCode = extendedDescription.LanguageCode,
                        Description = string.Empty,
                        DescriptionLong = extendedDescription.Description
                    })
                );

            var productDescriptionRecord = new XElement("Descriptions");

            // Order is plain-description order first, then the extended-only languages in their
            // own order.
            foreach (var productLanguageSpecificDescription in combinedProductDescription)
            {
                var languageRecord = new XElement("Language");
                languageRecord.AddNodeIfNotEmpty("LangCode", productLanguageSpecificDescription.LanguageCode);
                languageRecord.AddNodeIfNotEmpty("Description", productLanguageSpecificDescription.Description);
                languageRecord.AddNodeIfNotEmpty("DescriptionLong", productLanguageSpecificDescription.DescriptionLong);

                productDescriptionRecord.Add(languageRecord);
            }

            return productDescriptionRecord;
        }

        /// <summary>
        /// Writes one Material element per composition line; the unit of measure comes from the
        /// parent product.
        /// </summary>
        private static XElement CreateBillOfMaterialsRecord(ImportExportProduct product)
        {
            // Sequences are filled only when every line lacks one, numbering them 1..n in list
            // order; this changes the product object itself. If even one line has a sequence, none
            // are filled, and an empty list changes nothing.
            if (product.Composition?.All(x => !x.Sequence.HasValue) == true)
            {
                for (int i = 0; i < product.Composition.Count; i++)
                {
                    product.Composition[i].Sequence = i + 1;
                }
            }

            var billOfMaterialsRecord = new XElement("BillOfMaterials");

            if (product.Composition != null)
            {
                // The explicit cast in foreach requires each line to be an
                // ImportExportCompositionValueXMLFood; any other runtime type throws
                // InvalidCastException.
                foreach (ImportExportCompositionValueXMLFood productComposition in product.Composition)
                {
                    var materialRecord = new XElement("Material");
                    // A nullable int with no value renders as an empty string, which is what is
                    // passed when a line has no sequence.
                    materialRecord.AddNodeIfNotEmpty("MaterialOrder", productComposition.Sequence.ToString());
                    // Throws InvalidOperationException when the line is neither an ingredient nor
                    // a product, which aborts the whole export.
                    materialRecord.AddNodeIfNotEmpty("MaterialType", GetXmlMaterialType(productComposition));
                    materialRecord.AddNodeIfNotEmpty("MaterialCode", productComposition.MaterialCode);
                    materialRecord.AddNodeIfNotEmpty("MaterialDescription", productComposition.MaterialDescription);
                    materialRecord.AddNodeIfNotEmpty("MaterialDescriptionLong", productComposition.MaterialExtendedDescription);
                    materialRecord.AddNodeIfNotEmpty("BestmixArticleCode", productComposition.ArticleCode);
                    materialRecord.AddNodeIfNotEmpty("CentralArticleCode", productComposition.ArticleDescription);
                    materialRecord.AddNodeIfNotEmpty("Silo", productComposition.Bin.ToString());
                    materialRecord.AddNodeIfNotEmpty("Balance", productComposition.Scale);
                    // Plant code and version are only meaningful for lines that are themselves
                    // recipes, so ingredients never get these two elements.
                    if (productComposition.IsProduct)
                    {
                        materialRecord.AddNodeIfNotEmpty("PlantCode", productComposition.MaterialSiteCode);
                        materialRecord.AddNodeIfNotEmpty("Version", productComposition.MaterialVersion.ToString());
                    }
                    // Percentage, quantity and record id all go through GetXmlNumeric, giving
                    // invariant-culture text or an empty string for null.
                    materialRecord.AddNodeIfNotEmpty("Percentage", GetXmlNumeric(productComposition.Percentage));
                    materialRecord.AddNodeIfNotEmpty("Quantity", GetXmlNumeric(productComposition.IngoingWeight));
                    materialRecord.AddNodeIfNotEmpty("MaterialRecordId", GetXmlNumeric(productComposition.Id));
                    materialRecord.AddNodeIfNotEmpty("WeightUnitCode", product.WeightUnitCode);
                    billOfMaterialsRecord.Add(materialRecord);
                }
            }

            return billOfMaterialsRecord;
        }

        /// <summary>
        /// Writes one nutrient element per analysis value, joined with its constraint bounds by
        /// nutrient code.
        /// </summary>
        private static XElement CreateProductAnalysisRecord(ImportExportProduct product)
        {
            // Counter captured by the projection below; because GroupJoin is deferred, it is
            // incremented while the foreach further down enumerates, giving 1..n in Analysis
            // order. A second enumeration would continue from n+1.
            var nutrientOrder = 1;
            // Only the first constraint with a matching NutrientCode supplies Target, Minimum and
            // Maximum; with no match each becomes an empty string through GetXmlNumeric(null).
            var productAnalisysRecords = product.Analysis?.GroupJoin(product.NutrientConstraints ?? Enumerable.Empty<ImportExportNutrientConstraint>(),
                                                                    analysisValue => analysisValue.NutrientCode,
                                                                    nutrientConstraint => nutrientConstraint.NutrientCode,
                                                                    (analysisValue, nutrientConstraints) => new
                                                                    {
                                                                        NutrientOrder = (nutrientOrder++).ToString(),
                                                                        analysisValue.NutrientCode,
                                                                        analysisValue.NutrientDescription,
                                                                        analysisValue.UnitCode,
                                                                        NutrientValue = GetXmlNumeric(analysisValue.Value),
                                                                        Target = GetXmlNumeric(nutrientConstraints.FirstOrDefault()?.Target) ?? "",
                                                                        Minimum = GetXmlNumeric(nutrientConstraints.FirstOrDefault()?.Minimum) ?? "",
                                                                        Maximum = GetXmlNumeric(nutrientConstraints.FirstOrDefault()?.Maximum) ?? ""
                                                                    }
                                                                );

            var productAnalysisRecord = new XElement("RecipeAnalysis");
            // Null Analysis leaves the query null, so an empty RecipeAnalysis element is returned.
            if (productAnalisysRecords != null)
            {
                foreach (var productAnalysis in productAnalisysRecords)
                {
                    var nutrientAnalysisRecord = new XElement(BestmixDomainType.Nutrient.Name);
                    
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("NutrientOrder", productAnalysis.NutrientOrder);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("NutrientCode", productAnalysis.NutrientCode);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("NutrientDescription", productAnalysis.NutrientDescription);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("UnitCode", productAnalysis.UnitCode);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("NutrientValue", productAnalysis.NutrientValue);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("Target", productAnalysis.Target);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("Minimum", productAnalysis.Minimum);
                    nutrientAnalysisRecord.AddNodeIfNotEmpty("Maximum", productAnalysis.Maximum);
                    
                    productAnalysisRecord.Add(nutrientAnalysisRecord);
                }
            }

            return productAnalysisRecord;
        }

        private static XElement CreateProductAllergensRecord(ImportExportProduct product)
        {
            var productAllergensRecord = new XElement("Allergens");

            // A null allergen list is treated as empty; the using block disposes the enumerator
            // when the loop ends.
            using (var allergensEnumerator = (product.Allergens ?? Enumerable.Empty<ImportExportAllergenValue>()).GetEnumerator())
            {
                while (allergensEnumerator.MoveNext())
                {
                    var currentAllergen = allergensEnumerator.Current;

                    var productAllergenRecord = new XElement(BestmixDomainType.Allergen.Name);

                    productAllergenRecord.AddNodeIfNotEmpty("AllergenCode", currentAllergen.AllergenCode.ToString());
                    productAllergenRecord.AddNodeIfNotEmpty("AllergenDescription", currentAllergen.AllergenDescription.ToString());

                    int? allergenValue = null;
                    // Maps the calculated status name to a numeric code: Unknown 0, Absent 1,
                    // Present 2, CrossContamination 3. Example: a status equal to
                    // BestmixAllergenStatus.Present.Name is written as AllergenValue 2.
                    if (currentAllergen.CalculatedStatus == BestmixAllergenStatus.Unknown.Name)
                    {
                        allergenValue = 0;
                    }
                    else if (currentAllergen.CalculatedStatus == BestmixAllergenStatus.Absent.Name)
                    {
                        allergenValue = 1;
                    }
                    else if (currentAllergen.CalculatedStatus == BestmixAllergenStatus.Present.Name)
                    {
                        allergenValue = 2;
                    }
                    else if (currentAllergen.CalculatedStatus == BestmixAllergenStatus.CrossContamination.Name)
                    {
                        allergenValue = 3;
                    }
                    else
                    {
                        // Any other status, including null, throws and stops the export of every
                        // product, since nothing here catches it.
                        throw new Exception($"Unknown allergen status {currentAllergen.CalculatedStatus}");
                    }

                    productAllergenRecord.AddNodeIfNotEmpty("AllergenValue", allergenValue.ToString());

                    productAllergensRecord.Add(productAllergenRecord);
                }
            }

            return productAllergensRecord;
        }

        private static XElement CreateProductClaimsRecord(ImportExportProduct product)
        {
            var productClaimsRecord = new XElement("Claims");

            foreach (ImportExportFormulaClaimValue currentClaim in product.Claims ?? Enumerable.Empty<ImportExportFormulaClaimValue>())
            {
                var productClaimRecord = new XElement(BestmixDomainType.Claim.Name);

                productClaimRecord.AddNodeIfNotEmpty("ClaimCode", currentClaim.ClaimCode.ToString());
                productClaimRecord.AddNodeIfNotEmpty("ClaimDescription", currentClaim.ClaimDescription.ToString());

                int? claimValue = null;
                // Claim status codes: Unknown 0, No 1, Yes 2; any other status, including null,
                // throws below.
                if (currentClaim.CalculatedStatus == BestmixClaimStatus.Unknown.Name)
                {
                    claimValue = 0;
                }
                else if (currentClaim.CalculatedStatus == BestmixClaimStatus.No.Name)
                {
                    claimValue = 1;
                }
                else if (currentClaim.CalculatedStatus == BestmixClaimStatus.Yes.Name)
                {
                    claimValue = 2;
                }
                else
                {
                    throw new Exception($"Unknown claim status {currentClaim.CalculatedStatus}");
                }

                productClaimRecord.AddNodeIfNotEmpty("ClaimValue", claimValue.ToString());

                productClaimsRecord.Add(productClaimRecord);
            }

            return productClaimsRecord;
        }

        /// <summary>
        /// Parameters come first, then libraries, both written as RecipeExtraParam elements into
        /// the same list.
        /// </summary>
        private static XElement CreateProductExtraParameterListRecord(ImportExportProduct product)
        {
            var productExtraParameterListRecord = new XElement("RecipeExtraParamList");

            foreach (ImportExportParameterValue currentProductParameter in product.ParameterValues ?? Enumerable.Empty<ImportExportParameterValue>())
            {
                var productExtraParameterRecord = new XElement("RecipeExtraParam");

                productExtraParameterRecord.AddNodeIfNotEmpty("ExtraParamCode", currentProductParameter.ParameterCode);
                // The direct value and the field-list value are both offered under the same ValueT
                // name, and their numeric forms under ValueN; numbers are formatted through
                // GetXmlNumeric.
                if (currentProductParameter.HasValue)
                {
                    productExtraParameterRecord.AddNodeIfNotEmpty("ValueT", currentProductParameter.Value);
                    productExtraParameterRecord.AddNodeIfNotEmpty("ValueT", currentProductParameter.FieldListValue?.Value);
                    productExtraParameterRecord.AddNodeIfNotEmpty("ValueN", GetXmlNumeric(currentProductParameter.NumericValue));
                    productExtraParameterRecord.AddNodeIfNotEmpty("ValueN", GetXmlNumeric(currentProductParameter.FieldListValue?.NumericValue));
                }

                // The parameter's own translations and the field-list translations are both
                // appended, so one parameter can carry two sets of ExtraParamValueList entries.
                if (currentProductParameter.DescriptionValue?.Any() == true)
                {
                    CreateExtraParamValueListRecord(currentProductParameter.DescriptionValue, productExtraParameterRecord);
                }

                if (currentProductParameter.FieldListValue?.DescriptionValue?.Any() == true)
                {
                    CreateExtraParamValueListRecord(currentProductParameter.FieldListValue.DescriptionValue, productExtraParameterRecord);
                }

                productExtraParameterListRecord.Add(productExtraParameterRecord);
            }

            // Libraries carry a selected field-list code as ValueCode instead of ValueT or ValueN
            // values.
            foreach (ImportExportLibrary currentProductParameterLibrary in product.Libraries ?? Enumerable.Empty<ImportExportLibrary>())
            {
                var productLibraryRecord = new XElement("RecipeExtraParam");

                productLibraryRecord.AddNodeIfNotEmpty("ExtraParamCode", currentProductParameterLibrary.LibraryCode);
                productLibraryRecord.AddNodeIfNotEmpty("ValueCode", currentProductParameterLibrary.FieldListCode);

                if (currentProductParameterLibrary.Description?.Any() == true)
                {
                    CreateExtraParamValueListRecord(currentProductParameterLibrary.Description, productLibraryRecord);
                }

                productExtraParameterListRecord.Add(productLibraryRecord);
            }

            return productExtraParameterListRecord;
        }

        /// <summary>
        /// Appends one ExtraParamValueList per translation directly to the given element, keeping
        /// list order; it returns nothing, so the caller's element is what changes.
        /// </summary>
        private static void CreateExtraParamValueListRecord(List<ImportExportTranslation> descriptions, XElement productExtraParameterRecord)
        {
            foreach (ImportExportTranslation currentDescription in descriptions)
            {
                var productExtraParameterValueList = new XElement("ExtraParamValueList");

                productExtraParameterValueList.AddNodeIfNotEmpty("LangCode", currentDescription.LanguageCode);
                productExtraParameterValueList.AddNodeIfNotEmpty("ValueT", currentDescription.Description);

                productExtraParameterRecord.Add(productExtraParameterValueList);
            }
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Returns null, not an empty string, when there is no date; otherwise uses the format
        /// string held by the XML date format token, under the invariant culture.
        /// </summary>
        private static string GetXmlDate(DateTime? dateTimeToFormat)
        {
            if (dateTimeToFormat == null)
            {
                return null;
            }

            return dateTimeToFormat.Value.ToString(BestmixDateFormat.DateFormatXml.TranslateToken.TokenDefaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null becomes an empty string; otherwise invariant culture keeps '.' as the decimal
        /// separator, so 12.5 is written as "12.5" whatever the machine's culture is.
        /// </summary>
        private static string GetXmlNumeric(double? numericToFormat)
        {
            if (numericToFormat == null)
            {
                return string.Empty;
            }

            return numericToFormat.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ingredient is tested first, so a value flagged both as ingredient and product is written
        /// as "I"; with neither flag it throws.
        /// </summary>
        private static string GetXmlMaterialType(ImportExportCompositionValue compositionValue)
        {
            if (compositionValue.IsIngredient)
            {
                return "I";
            }
            if (compositionValue.IsProduct)
            {
                return "R";
            }

            throw new InvalidOperationException("Wrong XML transformation of the material type name!");
        }
        #endregion
    }
}
