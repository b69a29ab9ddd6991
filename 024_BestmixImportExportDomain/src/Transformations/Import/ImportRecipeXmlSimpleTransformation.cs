/*
 * Reads an XML file whose root is a Transaction element and builds an ImportExportRecipes set from
 * it. The TransactionHeader supplies the data language, which is stamped on each description
 * translation. Each Recipe under RecipeList is then mapped as an absolute recipe from its
 * RecipeHeader, BillOfMaterials and RecipeExtraParamList children. A recipe is kept only when it
 * has both a header and a bill of materials. Lookups go through the GetXMLElementValue(s) helpers,
 * and the finished set is wrapped in a completed Task.
 */
using System.Xml.Linq;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

/// <summary>
/// Handles formats based on simple new format described in .\Documentation\DATA\XF1_XMLDocumentationVersion_3_AcceptsExportFromSynchro.pdf
/// </summary>
public class ImportRecipeXmlSimpleTransformation : IImportTransformation
{
    /// <summary>
    /// Transforms the specified properties.
    /// </summary>
    /// <param name="transformationData">Transformation data.</param>
    public Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        var importExportData = new ImportExportRecipes
        {
            Recipes = new List<ImportExportRecipe>()
        };

        // The file is parsed whole, and only the root element named Transaction is searched
        // further.
        var xTransaction = XDocument.Load(transformationData.TempFile).Element("Transaction");

        var transactionHeaders = xTransaction.GetXMLElementValues("TransactionHeader").FirstOrDefault();

        // A missing header makes the method yield a null result rather than an empty set, so
        // callers must handle null.
        if (transactionHeaders == null)
        {
            return Task.FromResult<IImportExport>(null);
        }

        // The DataLanguage value is used as found, with no "EN" default as in the XF1 import.
        var dataLanguageCode = transactionHeaders.GetXMLElementValue<string>("DataLanguage");

        var recipes = xTransaction.GetXMLElementValues("RecipeList").FirstOrDefault();

        // A missing recipe list gives the same null result.
        if (recipes == null)
        {
            return Task.FromResult<IImportExport>(null);
        }

        var recipeElements = recipes.GetXMLElementValues("Recipe");

        foreach (var recipeElement in recipeElements)
        {
            var recipe = new ImportExportRecipe();

            var recipeHeader = recipeElement.GetXMLElementValues("RecipeHeader").FirstOrDefault();

            // Recipe elements without a RecipeHeader are skipped entirely.
            if (recipeHeader != null)
            {
                recipe.DomainSubTypeName = BestmixRecipeSubType.AbsoluteRecipe.Name;

                recipe.RecipeCode = recipeHeader.GetXMLElementValue<string>("Code");

                // Both translation lists are created even when they stay empty, and a translation
                // is added only when its element yields a non-null value.
                recipe.Description = new List<ImportExportTranslation>();

                var description = recipeHeader.GetXMLElementValue<string>("Description");

                if (description != null)
                {
                    recipe.Description.Add(new ImportExportTranslation
                    {
                        Description = description,
                        LanguageCode = dataLanguageCode
                    });
                }

                recipe.DescriptionExtended = new List<ImportExportTranslation>();

                var descriptionLong = recipeHeader.GetXMLElementValue<string>("DescriptionLong");

                if (descriptionLong != null)
                {
                    recipe.DescriptionExtended.Add(new ImportExportTranslation
                    {
                        Description = descriptionLong,
                        LanguageCode = dataLanguageCode
                    });
                }

                recipe.RecipeSiteCode = recipeHeader.GetXMLElementValue<string>("PlantCode");
                // A blank or missing plant code becomes "Unspecified", so every kept recipe has a
                // site code.
                if (recipe.RecipeSiteCode.IsNullOrWhiteSpace())
                {
                    recipe.RecipeSiteCode = "Unspecified";
                }

                // Version, weight unit and evaporation are read as nullable values and are passed
                // through without defaults.
                recipe.RecipeVersion = recipeHeader.GetXMLElementValue<int?>("Version");
                recipe.WeightUnitCode = recipeHeader.GetXMLElementValue<string>("QuantityUnitCode");
                recipe.Evaporation = recipeHeader.GetXMLElementValue<double?>("Evaporation");

                // Bill Of Materials (= Recipe.Composition)
                var billOfMaterials = recipeElement.GetXMLElementValues("BillOfMaterials").FirstOrDefault();

                // The recipe is added only inside this block. A recipe with a header but no
                // BillOfMaterials is therefore dropped, along with its extra parameters.
                if (billOfMaterials != null)
                {
                    var materialElements =
                        billOfMaterials.GetXMLElementValues("Material");

                    recipe.Composition = new List<ImportExportCompositionValue>();

                    foreach (var materialElement in materialElements)
                    {
                        var composition = new ImportExportCompositionValue();

                        // MaterialOrder becomes the composition sequence, but entries are still
                        // added in document order.
                        composition.Sequence = materialElement.GetXMLElementValue<int?>("MaterialOrder");

                        var materialType = materialElement.GetXMLElementValue<string>("MaterialType");

                        // "R" marks a nested recipe, which also carries a plant code and a version
                        // that defaults to 1. "I" marks an ingredient. Any other value, including
                        // a missing one, drops the material through continue.
                        if (materialType == "R")
                        {
                            composition.MaterialTypeName = BestmixDomainType.Recipe.Name;
                            composition.MaterialSiteCode = materialElement.GetXMLElementValue<string>("PlantCode");
                            composition.MaterialVersion =
                                materialElement.GetXMLElementValue<int?>("Version") ?? 1;
                        }
                        else if (materialType == "I")
                        {
                            composition.MaterialTypeName = BestmixDomainType.Ingredient.Name;
                        }
                        else
                        {
                            continue;
                        }

                        composition.MaterialCode = materialElement.GetXMLElementValue<string>("MaterialCode");
                        composition.MaterialDescription = materialElement.GetXMLElementValue<string>("MaterialDescription");
                        // Quantity is stored as ingoing weight with its own unit, and every entry
                        // is marked as absolute.
                        composition.IngoingWeight = materialElement.GetXMLElementValue<double?>("Quantity");
                        composition.QuantityUnitCode = materialElement.GetXMLElementValue<string>("QuantityUnitCode");
                        composition.Type = BestmixAmountBase.Absolute.Name; // Assume absolute, since we don't know anything else...

                        recipe.Composition.Add(composition);
                    }

                    // Extra parameters (= Recipe.ParameterValues)
                    var extraRecipeParameters = recipeElement.GetXMLElementValues("RecipeExtraParamList").FirstOrDefault();

                    // Extra parameters are read from the Recipe element, not from BillOfMaterials,
                    // and ParameterValues stays unset when the list is absent.
                    if (extraRecipeParameters != null)
                    {
                        var extraRecipeParameterListElements =
                            extraRecipeParameters.GetXMLElementValues("RecipeExtraParam");

                        recipe.ParameterValues = new List<ImportExportParameterValue>();

                        foreach (var parameterElement in extraRecipeParameterListElements)
                        {
                            var parameterValue = new ImportExportParameterValue();

                            parameterValue.ParameterCode = parameterElement.GetXMLElementValue<string>("ExtraParamCode");

                            var fieldListValueCode = parameterElement.GetXMLElementValue<string>("ValueCode");

                            // A field-list value is created only when ValueCode is present. ValueT
                            // and ValueN are read independently, so one parameter can carry all
                            // three values.
                            if (fieldListValueCode != null)
                            {
                                parameterValue.FieldListValue = new ImportExportParameterFieldListValue
                                {
                                    FieldListCode = fieldListValueCode
                                };
                            }

                            parameterValue.Value = parameterElement.GetXMLElementValue<string>("ValueT");
                            parameterValue.NumericValue = parameterElement.GetXMLElementValue<double?>("ValueN");
                            recipe.ParameterValues.Add(parameterValue);
                        }
                    }

                    importExportData.Recipes.Add(recipe);
                }
            }
        }

        // When no recipe qualifies, the set is returned empty rather than null.
        return Task.FromResult((IImportExport)importExportData);
    }
}
