/*
 * Builds one XML transaction string, with message type BESTMIX_COMPOUND, from a list of exported
 * recipes. Transform takes the data language, the transaction header and the top-level period list
 * from the first recipe, then appends one Compound per recipe. Each Compound is put together by
 * nested builders for header, descriptions, constraints and per-period results. Every builder
 * creates and returns its own XElement subtree, so the recipe list and the data language passed
 * down as arguments are the only shared inputs. Numbers and dates use the invariant culture, and
 * coded names go through mapping methods that throw on names they do not handle, which stops the
 * whole export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportRecipeXmlTransformation : IExportTransformation
{
    /// <summary>
    /// The output order is TransactionHeader, Periods, Compounds, then an empty
    /// ExternalIngredientConstraints element. Any exception thrown by a builder or mapping method
    /// propagates out of this method, because nothing here catches it.
    /// </summary>
    public string Transform(ExportTransformationData transformationData)
    {
        // The as-cast yields null for any other item type, and reading .Recipes then throws, so
        // callers must pass ImportExportRecipes here.
        var recipes = (transformationData.Items as ImportExportRecipes).Recipes;
        // The data language is the language code of the first recipe's first description. For
        // example, if the first recipe lists descriptions in "nl" and then "en", every compound
        // header below looks up its Description and DescriptionLong in "nl" only. It becomes null
        // when the first recipe has no descriptions.
        var dataLanguage = recipes?.FirstOrDefault()?.Description?.FirstOrDefault()?.LanguageCode;

        // Header and periods are read from the first recipe alone, so the recipe list is expected
        // to hold at least one recipe.
        var xmlTree = new XmlTree(new XElement("Transaction"));
        xmlTree.Append(CreateTransactionHeaderRecord(recipes.FirstOrDefault(), dataLanguage,
            transformationData.ExportDateTime, transformationData.ExportUsername));
        // The top-level Periods list mirrors only the first recipe's dimensions; other recipes'
        // dimensions appear only inside their own Results section.
        xmlTree.Append(CreatePeriodsRecord(recipes.FirstOrDefault()));
        xmlTree.Append(CreateCompoundsRecord(recipes, dataLanguage));
        // This top-level element is always written empty; the per-compound constraints of the same
        // name are filled in CreateExternalIngredientConstraintsRecord.
        xmlTree.Append(new XElement("ExternalIngredientConstraints"));
        return xmlTree.GetConstructedTree(true);
    }

    /// <summary>
    /// Message type, version, application and destination are fixed literals; only the date,
    /// creator and data language vary, and the creator is taken from the first recipe rather than
    /// from the export user name parameter.
    /// </summary>
    private static XElement CreateTransactionHeaderRecord(ImportExportRecipe recipe, string? dataLanguage,
        DateTime? exportDateTime, string? exportUserName)
    {
        var transactionHeaderRecord = new XElement("TransactionHeader");

        transactionHeaderRecord.AddNodeIfNotEmpty("MessageType", "BESTMIX_COMPOUND");
        transactionHeaderRecord.AddNodeIfNotEmpty("MessageVersion", "1");
        // A null export date makes GetXmlDate return null, which is what AddNodeIfNotEmpty then
        // receives for MessageDate.
        transactionHeaderRecord.AddNodeIfNotEmpty("MessageDate", GetXmlDate(exportDateTime));
        transactionHeaderRecord.AddNodeIfNotEmpty("MessageCreatedBy", recipe.CreatedBy);
        transactionHeaderRecord.AddNodeIfNotEmpty("ApplicationName", "BESTMIX");
        transactionHeaderRecord.AddNodeIfNotEmpty("DestinationName", "BESTMIX");
        // The element name comes from BestmixDomainType.DataLanguage.Name rather than from a
        // literal.
        transactionHeaderRecord.AddNodeIfNotEmpty(BestmixDomainType.DataLanguage.Name, dataLanguage);

        return transactionHeaderRecord;
    }

    /// <summary>
    /// With no dimensions, a single Period with code "1" is written, so the list is never empty.
    /// Otherwise there is one Period per dimension, in list order and without removing duplicates.
    /// Dimension codes ["A", "", "C"] give periods A, 1, C, and two empty codes give two periods
    /// coded "1".
    /// </summary>
    private static XElement CreatePeriodsRecord(ImportExportRecipe recipe)
    {
        var periodsRecord = new XElement("Periods");
        var recipeDimensions = recipe.Dimensions ?? new List<ImportExportRecipeDimension>();
        if (recipeDimensions == null || !recipeDimensions.Any())
        {
            var periodRecord = new XElement("Period");
            periodRecord.AddNodeIfNotEmpty("Code", "1");
            periodsRecord.Add(periodRecord);
        }
        else
        {
            foreach (var recipeDimension in recipeDimensions)
            {
                var periodRecord = new XElement("Period");
                var code = string.IsNullOrEmpty(recipeDimension.DimensionCode) ? "1" : recipeDimension.DimensionCode;
                periodRecord.AddNodeIfNotEmpty("Code", code);
                periodsRecord.Add(periodRecord);
            }
        }

        return periodsRecord;
    }

    /// <summary>
    /// Compounds follow the order of the recipe list, and each Compound always holds its four
    /// children in the order header, descriptions, constraints, results.
    /// </summary>
    private static XElement CreateCompoundsRecord(List<ImportExportRecipe> recipes, string dataLanguage)
    {
        var compoundsRecord = new XElement("Compounds");
        foreach (var recipe in recipes)
        {
            var compoundRecord = new XElement("Compound");
            compoundRecord.Add(CreateCompoundHeaderRecord(recipe, dataLanguage));
            compoundRecord.Add(CreateDescriptionsRecord(recipe));
            compoundRecord.Add(CreateConstraintsRecord(recipe));
            compoundRecord.Add(CreateResultsRecord(recipe));

            compoundsRecord.Add(compoundRecord);
        }

        return compoundsRecord;
    }

    /// <summary>
    /// The header matches language codes with a case-sensitive string equality, so "NL" and "nl"
    /// count as different languages. If a recipe has no description in the data language, null is
    /// passed on for that element.
    /// </summary>
    private static XElement CreateCompoundHeaderRecord(ImportExportRecipe recipe, string dataLanguage)
    {
        var compoundHeaderRecord = new XElement("CompoundHeader");

        compoundHeaderRecord.AddNodeIfNotEmpty("Code", recipe.RecipeCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("Description",
            recipe.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
        compoundHeaderRecord.AddNodeIfNotEmpty("DescriptionLong",
            recipe.DescriptionExtended?.FirstOrDefault(x => x.LanguageCode == dataLanguage)?.Description);
        compoundHeaderRecord.AddNodeIfNotEmpty("PlantCode", recipe.RecipeSiteCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("CompanyCode", recipe.RecipeCustomerCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("AnimalTypeCode", recipe.AnimalTypeCode);
        // GetXmlNumeric turns a missing value into an empty string, so null BatchWeight, cost,
        // inclusion rates and reference value are all handed over as "".
        compoundHeaderRecord.AddNodeIfNotEmpty("BatchWeight", GetXmlNumeric(recipe.BatchWeight));
        compoundHeaderRecord.AddNodeIfNotEmpty("WeightUnitCode", recipe.WeightUnitCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("PricelistCode", recipe.IngredientPricelistCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("PriceUnitCode", recipe.PriceUnitCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("ProductionCost", GetXmlNumeric(recipe.ProductionCost));
        compoundHeaderRecord.AddNodeIfNotEmpty("InclusionRate", GetXmlNumeric(recipe.InclusionRate));
        compoundHeaderRecord.AddNodeIfNotEmpty("InclusionRateOnDM", GetXmlNumeric(recipe.InclusionRateDM));
        // Only the percentual and absolute recipe subtypes map to a value ("0" and "4"); any other
        // subtype name makes the export throw.
        compoundHeaderRecord.AddNodeIfNotEmpty("OptimisationBase", GetXmlOptimisationBase(recipe.DomainSubTypeName));
        compoundHeaderRecord.AddNodeIfNotEmpty("Evaporation", GetXmlNumeric(recipe.Evaporation));
        compoundHeaderRecord.AddNodeIfNotEmpty("CreatedBy", recipe.CreatedBy);
        compoundHeaderRecord.AddNodeIfNotEmpty("CreatedOn", GetXmlDate(recipe.CreatedOn));
        compoundHeaderRecord.AddNodeIfNotEmpty("ChangedBy", recipe.ModifiedBy);
        compoundHeaderRecord.AddNodeIfNotEmpty("ChangedOn", GetXmlDate(recipe.ModifiedOn));
        compoundHeaderRecord.AddNodeIfNotEmpty("ReferenceNutrientCode", recipe.ReferenceNutrientCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("ReferenceNutrientValue", GetXmlNumeric(recipe.ReferenceNutrientValue));
        compoundHeaderRecord.AddNodeIfNotEmpty("ReferenceNutrientUnitCode", recipe.ReferenceNutrientUnitCode);
        compoundHeaderRecord.AddNodeIfNotEmpty("Memo", recipe.Memo);

        return compoundHeaderRecord;
    }

    /// <summary>
    /// The result is an outer join of short and extended descriptions by language code, and each
    /// language yields one Description element. Short "A" and extended "B" in "en", short "C" in
    /// "nl" and extended "D" in "de" give en: A/B, nl: C/"", de: ""/D. Languages from the short
    /// list come first in their own order, followed by the languages found only in the extended
    /// list.
    /// </summary>
    private static XElement CreateDescriptionsRecord(ImportExportRecipe recipe)
    {
        var recipeDescriptions = recipe.Description ?? new List<ImportExportTranslation>();
        var recipeExtendedDescriptions = recipe.DescriptionExtended ?? new List<ImportExportTranslation>();

        // GroupJoin keeps every short description and, when one language has several extended
        // descriptions, uses only the first of them. Union is a set operation on the anonymous
        // records, which compare all three properties, so exact duplicate records collapse into
        // one. The where clause stops a language that has both texts from appearing a second time
        // with an empty short text.
        var descriptionsRecords = recipeDescriptions
            .GroupJoin(recipeExtendedDescriptions,
                shortDescription => shortDescription.LanguageCode,
                extendedDescription => extendedDescription.LanguageCode,
                (shortDescription, extendedDescriptions) => new
                {
                    shortDescription.LanguageCode,
                    Description = shortDescription.Description,
                    DescriptionLong = extendedDescriptions.FirstOrDefault()?.Description ?? string.Empty
                })
            .Union(from extendedDescription in recipeExtendedDescriptions
                where !recipeDescriptions.Any(shortDescription =>
                    shortDescription.LanguageCode == extendedDescription.LanguageCode)
                select new
                {
                    extendedDescription.LanguageCode,
                    Description = string.Empty,
                    DescriptionLong = extendedDescription.Description
                });

        // The query is deferred and runs only in this loop, so changes to the recipe's description
        // lists made before this point are still seen.
        var descriptionsRecord = new XElement("Descriptions");
        foreach (var record in descriptionsRecords)
        {
            var descriptionRecord = new XElement("Description");
            descriptionRecord.AddNodeIfNotEmpty("LanguageCode", record.LanguageCode);
            descriptionRecord.AddNodeIfNotEmpty("DescriptionShort", record.Description);
            descriptionRecord.AddNodeIfNotEmpty("DescriptionLong", record.DescriptionLong);
            descriptionsRecord.Add(descriptionRecord);
        }

        return descriptionsRecord;
    }

    /// <summary>
    /// The four constraint groups always appear in this order, and each group element is written
    /// even when it has no entries.
    /// </summary>
    private static XElement CreateConstraintsRecord(ImportExportRecipe recipe)
    {
        var constraintsRecord = new XElement("Constraints");

        constraintsRecord.Add(CreateMaterialConstraintsRecord(recipe));
        constraintsRecord.Add(CreateNutrientConstraintsRecord(recipe));
        constraintsRecord.Add(CreateExternalIngredientConstraintsRecord(recipe));
        constraintsRecord.Add(CreateInternalMaterialConstraintsRecord(recipe));

        return constraintsRecord;
    }

    /// <summary>
    /// A null constraint list becomes an empty Materials element rather than an error.
    /// </summary>
    private static XElement CreateMaterialConstraintsRecord(ImportExportRecipe recipe)
    {
        var materialConstraints = recipe.MaterialConstraints ?? new List<ImportExportMaterialConstraint>();

        // MaterialOrder is the 1-based position in the list as written, not a value stored on the
        // constraint. Three constraints get 1, 2 and 3 in list order.
        var order = 1;
        var materialConstraintsRecords = new XElement("Materials");
        foreach (var materialConstraint in materialConstraints)
        {
            var materialConstraintRecord = new XElement("Material");
            materialConstraintRecord.AddNodeIfNotEmpty("MaterialOrder", (order).ToString());
            // Ingredient maps to "0", while Recipe and Product both map to "1". Any other name
            // throws, and so does a null name, because Equals is called on it.
            materialConstraintRecord.AddNodeIfNotEmpty("MaterialType",
                GetXmlMaterialType(materialConstraint.MaterialTypeName));
            materialConstraintRecord.AddNodeIfNotEmpty("MaterialCode", materialConstraint.MaterialCode);
            materialConstraintRecord.AddNodeIfNotEmpty("MaterialDescription",
                materialConstraint.MaterialDescription);
            materialConstraintRecord.AddNodeIfNotEmpty("CompoundPlantCode", materialConstraint.MaterialSiteCode);
            materialConstraintRecord.AddNodeIfNotEmpty("CompoundCompanyCode",
                materialConstraint.MaterialCustomerCode);
            materialConstraintRecord.AddNodeIfNotEmpty("Minimum", GetXmlNumeric(materialConstraint.Minimum));
            materialConstraintRecord.AddNodeIfNotEmpty("Maximum", GetXmlNumeric(materialConstraint.Maximum));
            materialConstraintRecord.AddNodeIfNotEmpty("LowerLimit", GetXmlNumeric(materialConstraint.LowerLimit));
            materialConstraintRecord.AddNodeIfNotEmpty("UpperLimit", GetXmlNumeric(materialConstraint.UpperLimit));
            materialConstraintsRecords.Add(materialConstraintRecord);
            order++;
        }

        return materialConstraintsRecords;
    }

    /// <summary>
    /// Constraints whose type equals the OnRef value type are dropped here, so
    /// GetXmlNutrientValueType only has to handle OnDM, OnProduct and Absolute. A null list gives
    /// an empty Nutrients element, and the Where filter runs lazily while the loop enumerates.
    /// </summary>
    private static XElement CreateNutrientConstraintsRecord(ImportExportRecipe recipe)
    {
        var nutrientConstraints = recipe.NutrientConstraints?.Where(x =>
            x.ConstraintTypeName != BestmixFormulaNutrientValueType.OnRef.Name);
        nutrientConstraints = nutrientConstraints ?? new List<ImportExportNutrientConstraint>();

        var nutrientConstraintsRecords = new XElement("Nutrients");
        foreach (var nutrientConstraint in nutrientConstraints)
        {
            var materialConstraintRecord = new XElement("Nutrient");
            materialConstraintRecord.AddNodeIfNotEmpty("NutrientCode", nutrientConstraint.NutrientCode);
            materialConstraintRecord.AddNodeIfNotEmpty("NutrientDescription",
                nutrientConstraint.NutrientDescription);
            materialConstraintRecord.AddNodeIfNotEmpty("UnitCode", nutrientConstraint.UnitCode);
            // OnDM becomes "DM", OnProduct becomes "Product" and Absolute stays "Absolute"; any
            // other type name makes the export throw.
            materialConstraintRecord.AddNodeIfNotEmpty("ValueType",
                GetXmlNutrientValueType(nutrientConstraint.ConstraintTypeName));
            materialConstraintRecord.AddNodeIfNotEmpty("Minimum", GetXmlNumeric(nutrientConstraint.Minimum));
            materialConstraintRecord.AddNodeIfNotEmpty("Maximum", GetXmlNumeric(nutrientConstraint.Maximum));
            materialConstraintRecord.AddNodeIfNotEmpty("Target", GetXmlNumeric(nutrientConstraint.Target));
            materialConstraintRecord.AddNodeIfNotEmpty("LowerLimit", GetXmlNumeric(nutrientConstraint.LowerLimit));
            materialConstraintRecord.AddNodeIfNotEmpty("UpperLimit", GetXmlNumeric(nutrientConstraint.UpperLimit));
            nutrientConstraintsRecords.Add(materialConstraintRecord);
        }

        return nutrientConstraintsRecords;
    }

    /// <summary>
    /// Unlike the other constraint kinds, Type is copied straight from the domain subtype name with
    /// no mapping.
    /// </summary>
    private static XElement CreateExternalIngredientConstraintsRecord(ImportExportRecipe recipe)
    {
        var externalIngredientConstraints = recipe.ExternalMaterialConstraints ??
                                            new List<ImportExportExternalMaterialConstraint>();

        var externalIngredientConstraintsRecord = new XElement("ExternalIngredientConstraints");
        foreach (var externalIngredientConstraint in externalIngredientConstraints)
        {
            var externalIngredientConstraintRecord = new XElement("Constraint");
            externalIngredientConstraintRecord.AddNodeIfNotEmpty("Code",
                externalIngredientConstraint.ExternalConstraintCode);
            externalIngredientConstraintRecord.AddNodeIfNotEmpty("Type",
                externalIngredientConstraint.DomainSubTypeName);
            externalIngredientConstraintRecord.AddNodeIfNotEmpty("Minimum",
                GetXmlNumeric(externalIngredientConstraint.Minimum));
            externalIngredientConstraintRecord.AddNodeIfNotEmpty("Maximum",
                GetXmlNumeric(externalIngredientConstraint.Maximum));
            externalIngredientConstraintsRecord.Add(externalIngredientConstraintRecord);
        }

        return externalIngredientConstraintsRecord;
    }

    /// <summary>
    /// Each constraint writes its mapped type and its limits, then its material list nested inside
    /// it.
    /// </summary>
    private static XElement CreateInternalMaterialConstraintsRecord(ImportExportRecipe recipe)
    {
        var internalMaterialConstraints = recipe.InternalMaterialConstraints ??
                                          new List<ImportExportInternalMaterialConstraint>();

        var internalMaterialConstraintsRecords = new XElement("InternalMaterialConstraints");

        foreach (var internalMaterialConstraint in internalMaterialConstraints)
        {
            var internalMaterialConstraintRecord = new XElement("InternalMaterialConstraint");
            // The Main variants collapse onto the same output as the plain ones. For example, both
            // MainRatio and Ratio are written as "Ratio", so the output no longer shows which of
            // the two it was.
            internalMaterialConstraintRecord.AddNodeIfNotEmpty("Type",
                GetXmlInternalMaterialType(internalMaterialConstraint.DomainSubTypeName));
            internalMaterialConstraintRecord.AddNodeIfNotEmpty("Minimum",
                GetXmlNumeric(internalMaterialConstraint.Minimum));
            internalMaterialConstraintRecord.AddNodeIfNotEmpty("Maximum",
                GetXmlNumeric(internalMaterialConstraint.Maximum));

            internalMaterialConstraintRecord.Add(CreateInternalConstraintMaterialsRecord(internalMaterialConstraint));

            internalMaterialConstraintsRecords.Add(internalMaterialConstraintRecord);
        }

        return internalMaterialConstraintsRecords;
    }

    /// <summary>
    /// Numerator entries are written before denominator entries with exactly the same element
    /// layout. Nothing in an element marks which side it came from; only its position in the list
    /// tells them apart. Null lists on either side count as empty.
    /// </summary>
    private static XElement CreateInternalConstraintMaterialsRecord(
        ImportExportInternalMaterialConstraint internalMaterialConstraint)
    {
        var numeratorExtraConstraints = internalMaterialConstraint.NumeratorConstraints ??
                                        new List<ImportExportExtraConstraint>();
        var denominatorExtraConstraints = internalMaterialConstraint.DenominatorConstraints ??
                                          new List<ImportExportExtraConstraint>();

        var internalConstraintMaterialsRecord = new XElement("InternalConstraintMaterials");

        // Material types here go through the same Ingredient/Recipe/Product mapping as the
        // material constraints, so an unknown type throws here as well.
        foreach (var numeratorExtraConstraint in numeratorExtraConstraints)
        {
            var internalConstraintMaterialRecord = new XElement("InternalConstraintMaterial");
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialType",
                GetXmlMaterialType(numeratorExtraConstraint.MaterialTypeName));
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialCode",
                numeratorExtraConstraint.MaterialCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialCompanyCode",
                numeratorExtraConstraint.MaterialCustomerCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialPlantCode",
                numeratorExtraConstraint.MaterialSiteCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("Factor",
                GetXmlNumeric(numeratorExtraConstraint.Factor));
            internalConstraintMaterialsRecord.Add(internalConstraintMaterialRecord);
        }

        foreach (var denominatorExtraConstraint in denominatorExtraConstraints)
        {
            var internalConstraintMaterialRecord = new XElement("InternalConstraintMaterial");
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialType",
                GetXmlMaterialType(denominatorExtraConstraint.MaterialTypeName));
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialCode",
                denominatorExtraConstraint.MaterialCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialCompanyCode",
                denominatorExtraConstraint.MaterialCustomerCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("MaterialPlantCode",
                denominatorExtraConstraint.MaterialSiteCode);
            internalConstraintMaterialRecord.AddNodeIfNotEmpty("Factor",
                GetXmlNumeric(denominatorExtraConstraint.Factor));
            internalConstraintMaterialsRecord.Add(internalConstraintMaterialRecord);
        }

        return internalConstraintMaterialsRecord;
    }

    /// <summary>
    /// Results repeat the period fallback of CreatePeriodsRecord, but the data source differs. With
    /// no dimensions, the single period "1" takes the recipe-level Composition and Analysis.
    /// Otherwise each period takes its own dimension's Composition and Analysis.
    /// </summary>
    private static XElement CreateResultsRecord(ImportExportRecipe recipe)
    {
        var recipeDimensions = recipe.Dimensions ?? new List<ImportExportRecipeDimension>();

        var resultsRecord = new XElement("Results");
        var periodsRecord = new XElement("Periods");
        if (recipeDimensions == null || !recipeDimensions.Any())
        {
            var periodRecord = new XElement("Period");
            periodRecord.AddNodeIfNotEmpty("PeriodCode", "1");
            // These lists have no empty-list fallback, so Composition and Analysis must be
            // non-null or enumerating them will throw.
            periodRecord.Add(CreatePeriodMaterialsRecord(recipe.Composition));
            periodRecord.Add(CreatePeriodNutrientsRecord(recipe.Analysis));
            periodsRecord.Add(periodRecord);
        }
        else
        {
            foreach (var recipeDimension in recipeDimensions)
            {
                var periodRecord = new XElement("Period");
                // As in the Periods section, an empty dimension code falls back to "1".
                var code = string.IsNullOrEmpty(recipeDimension.DimensionCode) ? "1" : recipeDimension.DimensionCode;
                periodRecord.AddNodeIfNotEmpty("PeriodCode", code);
                periodRecord.Add(CreatePeriodMaterialsRecord(recipeDimension.Composition));
                periodRecord.Add(CreatePeriodNutrientsRecord(recipeDimension.Analysis));
                periodsRecord.Add(periodRecord);
            }
        }

        resultsRecord.Add(periodsRecord);

        return resultsRecord;
    }

    /// <summary>
    /// One Material is written per composition entry in list order, with its ingoing weight as
    /// Weight; the type mapping throws on an unknown material type.
    /// </summary>
    private static XElement CreatePeriodMaterialsRecord(List<ImportExportCompositionValue> compositions)
    {
        var materialsRecord = new XElement("Materials");
        foreach (var composition in compositions)
        {
            var materialRecord = new XElement("Material");
            materialRecord.AddNodeIfNotEmpty("MaterialType", GetXmlMaterialType(composition.MaterialTypeName));
            materialRecord.AddNodeIfNotEmpty("MaterialCode", composition.MaterialCode);
            materialRecord.AddNodeIfNotEmpty("MaterialDescription", composition.MaterialDescription);
            materialRecord.AddNodeIfNotEmpty("CompoundPlantCode", composition.MaterialSiteCode);
            materialRecord.AddNodeIfNotEmpty("CompoundCompanyCode", composition.MaterialCustomerCode);
            materialRecord.AddNodeIfNotEmpty("Weight", GetXmlNumeric(composition.IngoingWeight));
            materialsRecord.Add(materialRecord);
        }

        return materialsRecord;
    }

    /// <summary>
    /// Every nutrient result is labelled with the fixed value type "Product", whatever basis the
    /// matching constraint used.
    /// </summary>
    private static XElement CreatePeriodNutrientsRecord(List<ImportExportAnalysisValue> analysis)
    {
        var nutrientsRecord = new XElement("Nutrients");
        foreach (var value in analysis)
        {
            var materialRecord = new XElement("Nutrient");
            materialRecord.AddNodeIfNotEmpty("NutrientCode", value.NutrientCode);
            materialRecord.AddNodeIfNotEmpty("NutrientDescription", value.NutrientDescription);
            materialRecord.AddNodeIfNotEmpty("UnitCode", value.UnitCode);
            materialRecord.AddNodeIfNotEmpty("ValueType", "Product");
            materialRecord.AddNodeIfNotEmpty("Value", GetXmlNumeric(value.Value));
            nutrientsRecord.Add(materialRecord);
        }

        return nutrientsRecord;
    }

    /// <summary>
    /// A null date gives null, not an empty string. The format pattern comes from the XML date
    /// format token, and the invariant culture keeps the output independent of the machine's
    /// culture settings.
    /// </summary>
    private static string? GetXmlDate(DateTime? dateTimeToFormat)
    {
        return dateTimeToFormat?.ToString(BestmixDateFormat.DateFormatXml.TranslateToken.TokenDefaultValue,
            CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The invariant culture always writes a dot as the decimal separator, with no grouping. For
    /// example, 1234.5 becomes "1234.5" even on a machine whose culture uses a comma.
    /// </summary>
    private static string GetXmlNumeric(double? numericToFormat)
    {
        return numericToFormat?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>
    /// The comparisons are exact and case-sensitive.
    /// </summary>
    private static string GetXmlMaterialType(string materialTypeName)
    {
        if (materialTypeName.Equals("Ingredient"))
        {
            return "0";
        }

        if (materialTypeName.Equals("Recipe"))
        {
            return "1";
        }

        if (materialTypeName.Equals("Product"))
        {
            return "1";
        }

        throw new InvalidOperationException("Wrong XML transformation of the material type name!");
    }

    /// <summary>
    /// GetByName is called once for each comparison. Percentual maps to "0" and absolute maps to
    /// "4"; any other result ends in an exception.
    /// </summary>
    private static string GetXmlOptimisationBase(string domainSubTypeName)
    {
        if (BestmixRecipeSubType.GetByName(domainSubTypeName).Equals(BestmixRecipeSubType.PercentualRecipe))
        {
            return "0";
        }

        if (BestmixRecipeSubType.GetByName(domainSubTypeName).Equals(BestmixRecipeSubType.AbsoluteRecipe))
        {
            return "4";
        }

        throw new InvalidOperationException("Wrong XML transformation of the domainsubtype name!");
    }

    /// <summary>
    /// Each Main-prefixed name maps to the same token as its plain counterpart, and only these six
    /// exact, case-sensitive names are accepted.
    /// </summary>
    private static string GetXmlInternalMaterialType(string materialTypeName)
    {
        if (materialTypeName.Equals("MainSum"))
        {
            return "Sum";
        }

        if (materialTypeName.Equals("MainRatio"))
        {
            return "Ratio";
        }

        if (materialTypeName.Equals("MainComb"))
        {
            return "Comb";
        }

        if (materialTypeName.Equals("Ratio"))
        {
            return "Ratio";
        }

        if (materialTypeName.Equals("Sum"))
        {
            return "Sum";
        }

        if (materialTypeName.Equals("Comb"))
        {
            return "Comb";
        }

        throw new InvalidOperationException("Wrong XML transformation of the internal material type name!");
    }

    /// <summary>
    /// OnRef is not handled here, because CreateNutrientConstraintsRecord removes it before this
    /// method is called.
    /// </summary>
    private static string GetXmlNutrientValueType(string constraintTypeName)
    {
        if (constraintTypeName.Equals("OnDM"))
        {
            return "DM";
        }

        if (constraintTypeName.Equals("OnProduct"))
        {
            return "Product";
        }

        if (constraintTypeName.Equals("Absolute"))
        {
            return "Absolute";
        }

        throw new InvalidOperationException("Wrong XML transformation of the nutrient value type name!");
    }
}
