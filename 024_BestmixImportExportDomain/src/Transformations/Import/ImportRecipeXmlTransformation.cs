/*
 * Reads a transaction XML file and turns each compound element into an import recipe, all
 * collected into one recipes container. Transform starts at the Transaction root and first
 * requires a transaction header. For every Compound it then reads the header fields, the
 * language-tagged descriptions, the material, nutrient, external and internal constraints, and the
 * per-period results. The static Map methods translate coded XML values into the domain's type
 * names. Most of them throw InvalidOperationException on an unknown code, and that exception
 * leaves Transform without any partial result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Xml.Linq;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

/// <summary>
/// Implements the import-transformation contract for recipe XML. It has no fields, so each call to
/// Transform builds everything it returns from scratch.
/// </summary>
public class ImportRecipeXmlTransformation : IImportTransformation
{
  /// <summary>
  /// Loads the whole file into memory with XDocument.Load, so TempFile must name an existing file
  /// holding well-formed XML, or Load throws. No asynchronous work happens; the result is wrapped
  /// in a completed task.
  /// </summary>
  public Task<IImportExport> Transform(ImportTransformationData transformationData)
  {
    // Starts with an empty list, and each loop pass appends exactly one recipe at its end, so
    // recipe order follows the order of the Compound elements in the document.
    var recipes = new ImportExportRecipes
    {
      Recipes = []
    };

    var doc = XDocument.Load(transformationData.TempFile);
    // Despite its name, this variable holds the Transaction root element, and every later lookup
    // for header and compounds starts from it.
    var compoundsElement = doc.Element("Transaction");

    var transactionHeader = compoundsElement.GetXMLElementValues("TransactionHeader")
      ?.FirstOrDefault();

    // Without a TransactionHeader the method returns null itself rather than a task wrapping null,
    // so callers must test the returned value before awaiting it.
    if (transactionHeader == null)
    {
      return null;
    }

    var dataLanguage = transactionHeader.GetXMLElementValue<string>("DataLanguage");

    // Only the first Compounds element is read, and each Compound child under it becomes one
    // recipe. The ! operator adds no runtime check.
    foreach (var compoundsElement1 in compoundsElement.GetXMLElementValues("Compounds")?.FirstOrDefault().GetXMLElementValues("Compound")!)
    {
      var recipe = new ImportExportRecipe();
      // The first CompoundHeader supplies all the scalar recipe fields set below.
      var compoundHeader = compoundsElement1.GetXMLElementValues("CompoundHeader")?.FirstOrDefault();
      recipe.RecipeCode = compoundHeader.GetXMLElementValue<string>("Code");
      var plantCode = compoundHeader.GetXMLElementValue<string>("PlantCode");
      var companyCode = compoundHeader.GetXMLElementValue<string>("CompanyCode");
      // RecipeCustomerCode is assigned only when CompanyCode has text, so an empty code leaves the
      // property untouched, while the site code is always assigned.
      if (!companyCode.IsNullOrEmpty())
      {
        recipe.RecipeCustomerCode = companyCode;
      }
      recipe.RecipeSiteCode = plantCode;
      // Every imported recipe receives the fixed version 1, because no version is read from the
      // XML.
      recipe.RecipeVersion = 1;
      var animalTypeCode = compoundHeader.GetXMLElementValue<string>("AnimalTypeCode");
      // A missing or empty AnimalTypeCode is normalised to an empty string.
      if (animalTypeCode.IsNullOrEmpty())
      {
        recipe.AnimalTypeCode = string.Empty;
      }
      else
      {
        recipe.AnimalTypeCode = animalTypeCode;
      }
      recipe.BatchWeight = compoundHeader.GetXMLElementValue<double?>("BatchWeight");
      recipe.WeightUnitCode = compoundHeader.GetXMLElementValue<string>("WeightUnitCode");
      recipe.IngredientPricelistCode = compoundHeader.GetXMLElementValue<string>("PricelistCode");
      recipe.PriceUnitCode = compoundHeader.GetXMLElementValue<string>("PriceUnitCode");
      recipe.ProductionCost = compoundHeader.GetXMLElementValue<double?>("ProductionCost");
      recipe.InclusionRate = compoundHeader.GetXMLElementValue<double?>("InclusionRate");
      recipe.InclusionRateDM = compoundHeader.GetXMLElementValue<double?>("InclusionRateOnDM");
      var optimisationBase = compoundHeader.GetXMLElementValue<string>("OptimisationBase");
      // Only the exact text "4" selects the absolute sub type; see MapOptimisationBase.
      recipe.DomainSubTypeName = MapOptimisationBase(optimisationBase);
      // The same Evaporation element feeds two properties: Evaporation as double? and
      // EvaporationFactor as a plain double.
      recipe.Evaporation = compoundHeader.GetXMLElementValue<double?>("Evaporation");
      recipe.EvaporationFactor = compoundHeader.GetXMLElementValue<double>("Evaporation");
      recipe.CreatedOn = compoundHeader.GetXMLElementValue<DateTime?>("CreatedOn");
      // The XML's ChangedBy and ChangedOn fields are stored as ModifiedBy and ModifiedOn.
      recipe.ModifiedBy = compoundHeader.GetXMLElementValue<string>("ChangedBy");
      recipe.ModifiedOn = compoundHeader.GetXMLElementValue<DateTime?>("ChangedOn");
      recipe.ReferenceNutrientCode = compoundHeader.GetXMLElementValue<string>("ReferenceNutrientCode");
      recipe.ReferenceNutrientValue = compoundHeader.GetXMLElementValue<double?>("ReferenceNutrientValue");
      recipe.ReferenceNutrientUnitCode = compoundHeader.GetXMLElementValue<string>("ReferenceNutrientUnitCode");
      recipe.Memo = compoundHeader.GetXMLElementValue<string>("Memo");
      // Only the first Descriptions element is read. Each Description child can contribute one
      // short and one long translation, both tagged with its LanguageCode; a child whose two texts
      // are both empty contributes nothing.
      var descriptions = (compoundsElement1.GetXMLElementValues("Descriptions")?.FirstOrDefault())
        .GetXMLElementValues("Description");
      var shortTranslations = new List<ImportExportTranslation>();
      var longTranslations = new List<ImportExportTranslation>();
      foreach (var descriptionValue in descriptions!)
      {
        var desc = descriptionValue.GetXMLElementValue<string>("DescriptionShort");
        if (desc.IsNotNullOrEmpty())
        {
          var shortTranslation = new ImportExportTranslation()
          {
            LanguageCode = descriptionValue.GetXMLElementValue<string>("LanguageCode"),
            Description = desc
          };
          shortTranslations.Add(shortTranslation);
        }
        var descLong = descriptionValue.GetXMLElementValue<string>("DescriptionLong");
        if (descLong.IsNotNullOrEmpty())
        {
          var shortTranslation = new ImportExportTranslation()
          {
            LanguageCode = descriptionValue.GetXMLElementValue<string>("LanguageCode"),
            Description = descLong
          };
          longTranslations.Add(shortTranslation);
        }
      }

      recipe.Description = shortTranslations;
      recipe.DescriptionExtended = longTranslations;
      // Fallback for the short texts: when no language-specific short text was found, the header's
      // Description becomes the only entry, tagged "Unspecified". Example: a single Description
      // with only a DescriptionLong in "EN", plus a header Description "Broiler", gives
      // Description = [Unspecified: Broiler] and DescriptionExtended = [EN: long text].
      if (shortTranslations.IsNullOrEmpty())
      {
        var description = compoundHeader.GetXMLElementValue<string>("Description");
        if (description.IsNotNullOrEmpty())
        {
          var shortTranslation = new ImportExportTranslation()
          {
            LanguageCode = "Unspecified",
            Description = description
          };
          shortTranslations.Add(shortTranslation);
        }

        recipe.Description = shortTranslations;
      }

      // Same fallback for the long texts, this time taken from the header's DescriptionLong
      // element.
      if (longTranslations.IsNullOrEmpty())
      {
        var description = compoundHeader.GetXMLElementValue<string>("DescriptionLong");
        if (description.IsNotNullOrEmpty())
        {
          var shortTranslation = new ImportExportTranslation()
          {
            LanguageCode = "Unspecified",
            Description = description
          };
          longTranslations.Add(shortTranslation);
        }

        recipe.DescriptionExtended = longTranslations;
      }

      // Starts empty and is replaced only when exactly one period is found in the results.
      recipe.Composition = new List<ImportExportCompositionValue>();
      // The null-conditional chain lets the recipe omit Constraints or its Materials child; either
      // absence simply skips the material block.
      var constraints = compoundsElement1.GetXMLElementValues("Constraints")?.FirstOrDefault();
      var materialsConstraintsElement = constraints?.GetXMLElementValues("Materials")?.FirstOrDefault();
      var materialConstraints = new List<ImportExportMaterialConstraint>();
      // MaterialConstraints is assigned only when a Materials element exists. NutrientConstraints,
      // by contrast, always receives a list, which may be empty.
      if (materialsConstraintsElement != null)
      {
        var material = materialsConstraintsElement.GetXMLElementValues("Material");
        foreach (var materialElement in material)
        {
          var materialConstraint = new ImportExportMaterialConstraint();
          var materialType = materialElement.GetXMLElementValue<string>("MaterialType");
          // MapMaterialType throws on any code other than empty, "0" or "1", so an unknown
          // MaterialType stops the import. Recipe materials get the same fixed version 1 given to
          // every imported recipe.
          if (MapMaterialType(materialType).Equals("Recipe"))
          {
            materialConstraint.MaterialVersion = 1;
          }
          materialConstraint.MaterialTypeName = MapMaterialType(materialType);
          materialConstraint.MaterialCode = materialElement.GetXMLElementValue<string>("MaterialCode");
          materialConstraint.MaterialDescription = materialElement.GetXMLElementValue<string>("MaterialDescription");
          // For constraint materials, the site and customer codes come from CompoundPlantCode and
          // CompoundCompanyCode.
          materialConstraint.MaterialSiteCode = materialElement.GetXMLElementValue<string>("CompoundPlantCode");
          materialConstraint.MaterialCustomerCode = materialElement.GetXMLElementValue<string>("CompoundCompanyCode");
          // Every imported material constraint is marked in use and typed "Unspecified", because
          // neither value is read from the XML.
          materialConstraint.Use = true;
          materialConstraint.Minimum = materialElement.GetXMLElementValue<double?>("Minimum");
          materialConstraint.Maximum = materialElement.GetXMLElementValue<double?>("Maximum");
          materialConstraint.LowerLimit = materialElement.GetXMLElementValue<double?>("LowerLimit");
          materialConstraint.UpperLimit = materialElement.GetXMLElementValue<double?>("UpperLimit");
          materialConstraint.ConstraintTypeName = "Unspecified";

          materialConstraints.Add(materialConstraint);
        }
        recipe.MaterialConstraints = materialConstraints;
      }

      var nutrientsConstraintsElement = constraints?.GetXMLElementValues("Nutrients")?.FirstOrDefault();
      var nutrientConstraints = new List<ImportExportNutrientConstraint>();
      if (nutrientsConstraintsElement != null)
      {
        var nutrient = nutrientsConstraintsElement.GetXMLElementValues("Nutrient");
        foreach (var nutrientElement in nutrient)
        {
          var nutrientConstraint = new ImportExportNutrientConstraint();
          nutrientConstraint.NutrientCode = nutrientElement.GetXMLElementValue<string>("NutrientCode");
          nutrientConstraint.NutrientDescription = nutrientElement.GetXMLElementValue<string>("NutrientDescription");
          nutrientConstraint.UnitCode = nutrientElement.GetXMLElementValue<string>("UnitCode");
          nutrientConstraint.Use = true;
          var valueType = nutrientElement.GetXMLElementValue<string>("ValueType");
          // ValueType must be exactly DM, Product or Absolute. Anything else, or a missing value,
          // throws in MapNutrientConstraintType.
          nutrientConstraint.ConstraintTypeName = MapNutrientConstraintType(valueType);
          nutrientConstraint.Minimum = nutrientElement.GetXMLElementValue<double?>("Minimum");
          nutrientConstraint.Maximum = nutrientElement.GetXMLElementValue<double?>("Maximum");
          nutrientConstraint.LowerLimit = nutrientElement.GetXMLElementValue<double?>("LowerLimit");
          nutrientConstraint.UpperLimit = nutrientElement.GetXMLElementValue<double?>("UpperLimit");
          nutrientConstraints.Add(nutrientConstraint);
        }
      }
      recipe.NutrientConstraints = nutrientConstraints;
      // External constraints are optional. For each Constraint, the raw Type text is kept as
      // DomainSubTypeName and also mapped to ConstraintTypeName, so "Sum" gives sub type "Sum" and
      // constraint type "Percentage".
      var externalIngredientConstraintsElement = compoundsElement1.GetXMLElementValues("ExternalIngredientConstraints")?.FirstOrDefault();
      var externalConstraints = new List<ImportExportExternalMaterialConstraint>();
      if (externalIngredientConstraintsElement != null)
      {
        var mat = externalIngredientConstraintsElement.GetXMLElementValues("Constraint");
        foreach (var extConstraintElement in mat)
        {
          var extConstraint = new ImportExportExternalMaterialConstraint();
          extConstraint.ExternalConstraintCode = extConstraintElement.GetXMLElementValue<string>("Code");
          extConstraint.DomainSubTypeName = extConstraintElement.GetXMLElementValue<string>("Type");
          extConstraint.ConstraintTypeName = MapExternalConstraintType(extConstraint.DomainSubTypeName);
          extConstraint.Minimum = extConstraintElement.GetXMLElementValue<double?>("Minimum");
          extConstraint.Maximum = extConstraintElement.GetXMLElementValue<double?>("Maximum");
          externalConstraints.Add(extConstraint);
        }
      }
      recipe.ExternalMaterialConstraints = externalConstraints;

      // Internal constraints are numbered from 1 in document order, so three
      // InternalMaterialConstraint elements get Ids 1, 2 and 3 within this recipe.
      var internalIngredientConstraintsElement = compoundsElement1.GetXMLElementValues("InternalMaterialConstraints")
        ?.FirstOrDefault();
      var internalConstraints = new List<ImportExportInternalMaterialConstraint>();
      if (internalIngredientConstraintsElement != null)
      {
        var i = 1;
        var internalMaterialConstraints = internalIngredientConstraintsElement.GetXMLElementValues("InternalMaterialConstraint");
        foreach (var internalConstraintElement in internalMaterialConstraints)
        {
          var internalConstraint = new ImportExportInternalMaterialConstraint
          {
            Id = i,
            DomainSubTypeName = MapInternalDomainSubType(internalConstraintElement.GetXMLElementValue<string>("Type")),
            Minimum = internalConstraintElement.GetXMLElementValue<double?>("Minimum"),
            Maximum = internalConstraintElement.GetXMLElementValue<double?>("Maximum"),
          };

          // The same Type text is mapped twice: "Ratio" becomes sub type MainRatio above and
          // constraint type Weight here.
          internalConstraint.ConstraintTypeName = MapInternalConstraintType(internalConstraintElement.GetXMLElementValue<string>("Type"));
          // The denominator list is always empty; every listed material becomes a numerator entry.
          internalConstraint.DenominatorConstraints = new List<ImportExportExtraConstraint>();

          var internalConstraintMaterialsElement = internalConstraintElement.GetXMLElementValues("InternalConstraintMaterials")?.FirstOrDefault();
          var internalConstraintMaterials = internalConstraintMaterialsElement.GetXMLElementValues("InternalConstraintMaterial");
          var numeratorConstraints = new List<ImportExportExtraConstraint>();
          foreach (var internalConstraintMaterialElement in internalConstraintMaterials)
          {
            var numeratorConstraint = new ImportExportExtraConstraint();
            numeratorConstraint.MaterialCode =
              internalConstraintMaterialElement.GetXMLElementValue<string>("MaterialCode");
            var materialType =
              internalConstraintMaterialElement.GetXMLElementValue<string>("MaterialType");
            if (MapMaterialType(materialType).Equals("Recipe"))
            {
              numeratorConstraint.MaterialVersion = 1;
            }

            numeratorConstraint.MaterialTypeName = MapMaterialType(materialType);
            numeratorConstraint.MaterialCustomerCode =
              internalConstraintMaterialElement.GetXMLElementValue<string>("MaterialCompanyCode");
            numeratorConstraint.MaterialSiteCode =
              internalConstraintMaterialElement.GetXMLElementValue<string>("MaterialPlantCode");
            // Factor is read as a non-nullable double, unlike the nullable minimum and maximum
            // values.
            numeratorConstraint.Factor = internalConstraintMaterialElement.GetXMLElementValue<double>("Factor");

            numeratorConstraints.Add(numeratorConstraint);

          }

          internalConstraint.NumeratorConstraints = numeratorConstraints;
          internalConstraints.Add(internalConstraint);
          i++;
        }
      }
      recipe.InternalMaterialConstraints = internalConstraints;
      // Results are read along the path Results, then Periods, then Period. Each Period becomes
      // one dimension with its own composition and analysis.
      var compoundResultsElement = compoundsElement1.GetXMLElementValues("Results")?.FirstOrDefault();
      var periodsElement = compoundResultsElement.GetXMLElementValues("Periods")?.FirstOrDefault();
      var periods = periodsElement.GetXMLElementValues("Period");
      var periodList = new List<ImportExportRecipeDimension>();
      // Dimensions is assigned only when a Periods element is present.
      if (periodsElement != null)
      {
        foreach (var period in periods)
        {
          var periodToAdd = new ImportExportRecipeDimension();
          periodToAdd.DimensionCode = period.GetXMLElementValue<string>("PeriodCode");
          var compositionComposition = new List<ImportExportCompositionValue>();
          var compositionMaterialsElement = period.GetXMLElementValues("Materials")?.FirstOrDefault();
          // A period's Composition is assigned only when it has a Materials element; that list may
          // be empty.
          if (compositionMaterialsElement != null)
          {
            var matElements = compositionMaterialsElement.GetXMLElementValues("Material");
            if (matElements != null)
            {
              foreach (var matElement in matElements)
              {
                var compositionComp = new ImportExportCompositionValue();
                var materialType = matElement.GetXMLElementValue<string>("MaterialType");
                compositionComp.MaterialTypeName = MapMaterialType(materialType);
                if (MapMaterialType(materialType).Equals("Recipe"))
                {
                  compositionComp.MaterialVersion = 1;
                }
                compositionComp.MaterialCode = matElement.GetXMLElementValue<string>("MaterialCode");
                compositionComp.MaterialDescription = matElement.GetXMLElementValue<string>("MaterialDescription");
                compositionComp.MaterialSiteCode = matElement.GetXMLElementValue<string>("CompoundPlantCode");
                compositionComp.MaterialCustomerCode = matElement.GetXMLElementValue<string>("CompoundCompanyCode");
                // MaterialCustomerCode ends up holding the CompanyCode value, because this
                // assignment replaces the CompoundCompanyCode value read on the line before.
                compositionComp.MaterialCustomerCode = matElement.GetXMLElementValue<string>("CompanyCode");
                // The period material's Weight is stored as IngoingWeight.
                compositionComp.IngoingWeight = matElement.GetXMLElementValue<double?>("Weight");
                compositionComposition.Add(compositionComp);
              }
            }
            periodToAdd.Composition = compositionComposition;
          }

          var analysisAnalysis = new List<ImportExportAnalysisValue>();
          var analysisNutrientsElement = period.GetXMLElementValues("Nutrients")?.FirstOrDefault();
          if (analysisNutrientsElement != null)
          {
            var nutElements = analysisNutrientsElement.GetXMLElementValues("Nutrient");
            if (nutElements != null)
            {
              foreach (var nutElement in nutElements)
              {
                var analysisAnalys = new ImportExportAnalysisValue();
                analysisAnalys.NutrientCode =
                  nutElement.GetXMLElementValue<string>("NutrientCode");
                analysisAnalys.NutrientDescription =
                  nutElement.GetXMLElementValue<string>("NutrientDescription");
                analysisAnalys.UnitCode = nutElement.GetXMLElementValue<string>("UnitCode");
                analysisAnalys.Value = nutElement.GetXMLElementValue<double?>("Value");
                analysisAnalysis.Add(analysisAnalys);
              }
            }
          }

          // Analysis is assigned only when at least one nutrient was read, unlike Composition,
          // which is set even when empty.
          if (analysisAnalysis.IsNotNullOrEmpty())
          {
            periodToAdd.Analysis = analysisAnalysis;
          }

          periodList.Add(periodToAdd);
        }
        recipe.Dimensions = periodList;
      }

      // Single-period collapse: with exactly one period, its composition and analysis move up to
      // the recipe and Dimensions becomes null. With two or more periods they stay per period and
      // recipe.Composition remains the empty list. With zero periods Dimensions stays an empty
      // list.
      if (recipe.Dimensions?.Count == 1)
      {
        recipe.Composition = recipe.Dimensions[0].Composition;
        recipe.Analysis = recipe.Dimensions[0].Analysis;
        recipe.Dimensions = null;
      }

      recipes.Recipes.Add(recipe);

    }

    // Wraps the filled container in an already completed task.
    return Task.FromResult<IImportExport>(recipes);
  }

  /// <summary>
  /// Returns the Name of a recipe sub type enumeration value. Only the exact string "4" yields the
  /// absolute sub type; every other input, including null or empty, yields the percentual one.
  /// </summary>
  public static string MapOptimisationBase(string optimisationBase)
  {
    if (optimisationBase == "4")
    {
      return ((NorrorelEnum)BestmixRecipeSubType.AbsoluteRecipe).Name;
    }
    return ((NorrorelEnum)BestmixRecipeSubType.PercentualRecipe).Name;
  }

  /// <summary>
  /// Null, empty and "0" map to Ingredient, and "1" maps to Recipe; any other code, such as "2",
  /// throws. Callers compare the result with "Recipe" to decide whether to set a material version.
  /// </summary>
  public static string MapMaterialType(string materialType)
  {
    if (materialType.IsNullOrEmpty())
    {
      return "Ingredient";
    }

    if (materialType.Equals("0"))
    {
      return "Ingredient";
    }

    if (materialType.Equals("1"))
    {
      return "Recipe";
    }

    throw new InvalidOperationException("Wrong XML transformation of the material type name!");
  }

  /// <summary>
  /// Matching uses string.Equals, which is exact and case-sensitive, so "dm" throws. A null input
  /// throws NullReferenceException, because Equals is called on it.
  /// </summary>
  public static string MapNutrientConstraintType(string nutrientConstraintType)
  {
    if (nutrientConstraintType.Equals("DM"))
    {
      return "OnDM";
    }

    if (nutrientConstraintType.Equals("Product"))
    {
      return "OnProduct";
    }

    if (nutrientConstraintType.Equals("Absolute"))
    {
      return "Absolute";
    }

    throw new InvalidOperationException("Wrong XML transformation of the nutrient type name!");
  }

  /// <summary>
  /// Maps Sum to Percentage, Ratio to Weight and Comb to Count. Any other value throws, and null
  /// fails on the Equals call.
  /// </summary>
  public static string MapInternalConstraintType(string constraintType)
  {
    if (constraintType.Equals("Sum"))
    {
      return "Percentage";
    }

    if (constraintType.Equals("Ratio"))
    {
      return "Weight";
    }

    if (constraintType.Equals("Comb"))
    {
      return "Count";
    }

    throw new InvalidOperationException("Wrong XML transformation of the internal constraint type name!");
  }

  /// <summary>
  /// Takes the same three codes as MapInternalConstraintType but returns Main-prefixed sub type
  /// names, for example "Comb" becomes MainComb. An unknown code throws with the same message as
  /// the constraint-type mapper.
  /// </summary>
  public static string MapInternalDomainSubType(string domainSubType)
  {
    if (domainSubType.Equals("Sum"))
    {
      return "MainSum";
    }

    if (domainSubType.Equals("Ratio"))
    {
      return "MainRatio";
    }

    if (domainSubType.Equals("Comb"))
    {
      return "MainComb";
    }

    throw new InvalidOperationException("Wrong XML transformation of the internal constraint type name!");
  }

  /// <summary>
  /// Uses the same table as MapInternalConstraintType, so "Comb" becomes Count. Only the exception
  /// message differs; null input fails on the Equals call.
  /// </summary>
  public static string MapExternalConstraintType(string constraintType)
  {
    if (constraintType.Equals("Sum"))
    {
      return "Percentage";
    }

    if (constraintType.Equals("Ratio"))
    {
      return "Weight";
    }

    if (constraintType.Equals("Comb"))
    {
      return "Count";
    }

    throw new InvalidOperationException("Wrong XML transformation of the external constraint type name!");
  }

}
