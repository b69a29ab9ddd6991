/*
 * Translates the classification argument DTOs into the product, mixture-item and composition
 * shapes of the ExessApiClient adapter. MapIngredientToProduct and MapFormulaToProduct each build
 * one ExessProduct: the product code comes from ExessProductCodeMapper, and only descriptions
 * whose language maps through the language cross-reference table are kept. MapFormulaComposition
 * narrows a formula's composition to ingredients that have CAS values and also returns a map from
 * each generated ingredient code back to its ingredient id. MapToMixtureItems expands a CAS value
 * collection into mixture items, and MapToMixtureIngredientItem turns one such item into a plain
 * product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.Adapter.Helpers;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.Exess.Mappers;

public class ExessProductMapper
{
    public static ExessProduct MapIngredientToProduct(ClassifyIngredientArg classifyIngredientArg, CrossReferenceTable? ingredientCrossReferenceTable, CrossReferenceTable? languageCrossReferenceTable, bool usePrefix)
    {
        // Only component-type ingredients send a CAS number, and Single() requires their CAS
        // collection to hold exactly one entry; zero or several entries throw
        // InvalidOperationException. Other types send null.
        var casNumber = classifyIngredientArg.GhsTypeName == BestmixIngredientGhsType.Component.Name
            ? classifyIngredientArg.GhsCasValues.Single().CasNumber
            : null;
        // Resolved before the object is built, so an unknown physical state name such as "Paste"
        // throws ArgumentOutOfRangeException here, while null becomes Solid.
        var exessPhysicalState = Map(classifyIngredientArg.GhsPhysicalStateName);

        // IsMixture is true only when the type name equals the Mixture name. Descriptions for
        // which the language helper returns a null identifier are dropped rather than sent.
        var exessIngredient = new ExessProduct
        {
            ProductCode = Mappers.ExessProductCodeMapper.MapIngredientIdToExessProductCode(classifyIngredientArg.IngredientId, classifyIngredientArg.IngredientCode, classifyIngredientArg.CustomerCode, ingredientCrossReferenceTable, usePrefix),
            IsMixture =  classifyIngredientArg.GhsTypeName == BestmixIngredientGhsType.Mixture.Name,
            Descriptions = classifyIngredientArg.GhsDescriptions
                .Select(x => new ExessDescription
                {
                    LanguageIdentifier = ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(x.Item1, languageCrossReferenceTable),
                    Name = x.Item2
                })
                .Where(x => x.LanguageIdentifier != null)
                .ToList(),
            PhysicalState = exessPhysicalState,
            CasNumber = casNumber,
            EcNumber = classifyIngredientArg.GhsEgNumber,
            EcIndexNumber = classifyIngredientArg.GhsEuIdNumber,
        };
        
        return exessIngredient;
    }
    
    public static List<ExessMixtureItem> MapToMixtureItems(Bestmix.Business.ExessApiClient.Adapter.Dto.ExessPhysicalState physicalState, GhsCasValueCollection ghsCasValueCollection)
    {
        // Produces one item per CAS value, in collection order, all sharing the given physical
        // state; each material code is derived from the CAS number alone.
        var items = new List<ExessMixtureItem>();

        foreach (var casValue in ghsCasValueCollection)
        {
            // Concentration!.Value requires every CAS value to carry a concentration; a null one
            // throws InvalidOperationException.
            var exessMixtureItem = new ExessMixtureItem
            {
                MaterialCode = Mappers.ExessProductCodeMapper.MapToExessProductMaterialCode(casValue.CasNumber),
                PhysicalState = physicalState,
                CasNumber = casValue.CasNumber,
                Concentration = casValue.Concentration!.Value,
            };

            items.Add(exessMixtureItem);
        }

        return items;
    }

    public static ExessProduct MapToMixtureIngredientItem(ExessMixtureItem material)
    {
        // Copies code, physical state and CAS number into a non-mixture product; no descriptions,
        // EC numbers or concentration are carried over.
        var exessProduct = new ExessProduct
        {
            ProductCode = material.MaterialCode,
            IsMixture = false,
            PhysicalState = material.PhysicalState,
            CasNumber = material.CasNumber
        };

        return exessProduct;
    }
    
    public static ExessProduct MapFormulaToProduct(ClassifyFormulaArg arg, CrossReferenceTable? recipeCrossReferenceTable, CrossReferenceTable? languageCrossReferenceTable)
    {
        var exessPhysicalState = Map(arg.GhsPhysicalStateName);
        
        // A formula is always sent as a mixture. Its code is built from the cross-reference id,
        // code, customer, site and the prefix chosen by ClassifyFormulaArg ("C_" or "P_").
        var exessFormula = new ExessProduct
        {
            ProductCode = Mappers.ExessProductCodeMapper.MapFormulaIdToExessProductCode(arg.FormulaIdInRelationTable, arg.FormulaCode, arg.CustomerCode, arg.SiteCode, recipeCrossReferenceTable, arg.ExessProductCodePrefix),
            IsMixture = true,
            PhysicalState = exessPhysicalState,
            Descriptions = arg.GhsDescriptions
                .Select(x => new ExessDescription { LanguageIdentifier = ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(x.Item1, languageCrossReferenceTable), Name = x.Item2 })
                .Where(x => x.LanguageIdentifier != null)
                .ToList(),
        };
        
        return exessFormula;
    }

    public static (List<ExessIngredientCompositionValue> composition, Dictionary<string, int> exessIngredientCodeToCoreIngredientIdMap)
        MapFormulaComposition(IEnumerable<ClassifyFormulaArg.CompositionValue> bestmixComposition, Dictionary<int, List<GhsCasValue>> ingredientCasValues, CrossReferenceTable? ingredientCrossReferenceTable, bool usePrefix)
    {
        // Keeps the ids of ingredients whose CAS list passes IsNotNullOrEmpty; e.g. {1: [cas], 2:
        // []} gives the set {1}, so ingredient 2 is later left out of the composition.
        var ingredientWithCasValueIds = ingredientCasValues
            .Where(x => x.Value.IsNotNullOrEmpty())
            .Select(x => x.Key)
            .ToHashSet();

        return MapFormulaComposition(bestmixComposition, ingredientWithCasValueIds, ingredientCrossReferenceTable, usePrefix);
    }
    
    public static (List<ExessIngredientCompositionValue> composition, Dictionary<string, int> exessIngredientCodeToCoreIngredientIdMap)
        MapFormulaComposition(IEnumerable<ClassifyFormulaArg.CompositionValue> bestmixComposition, HashSet<int> ingredientWithCasValueIds, CrossReferenceTable? ingredientCrossReferenceTable, bool usePrefix)
    {
        // Entries for ingredients outside the set are skipped entirely, so the returned
        // concentrations need not add up to the formula's full composition.
        var bestmixIngredientsWithCasValues = bestmixComposition
            .Where(x => ingredientWithCasValueIds.Contains(x.IngredientId));

        var exessCompositions = new List<ExessIngredientCompositionValue>();
        var exessIngredientCodeToCoreIngredientIdMap = new Dictionary<string, int>();
        
        foreach (var bestmixIngredient in bestmixIngredientsWithCasValues)
        {
            // Percentage is passed through unchanged as Concentration, e.g. 12.5 stays 12.5.
            var exessComposite = new ExessIngredientCompositionValue
            {
                IngredientCode = Mappers.ExessProductCodeMapper.MapIngredientIdToExessProductCode(bestmixIngredient.IngredientId, bestmixIngredient.IngredientCode, bestmixIngredient.IngredientCustomerCode, ingredientCrossReferenceTable, usePrefix),
                Concentration = bestmixIngredient.Percentage,
            };
            
            // Dictionary.Add throws ArgumentException if two composition entries yield the same
            // ingredient code.
            exessIngredientCodeToCoreIngredientIdMap.Add(exessComposite.IngredientCode, bestmixIngredient.IngredientId);
            
            exessCompositions.Add(exessComposite);
        }
        
        return (exessCompositions, exessIngredientCodeToCoreIngredientIdMap);
    }
    
    private static ExessPhysicalState Map(string? ingredientGhsPhysicalStateName)
    {
        // Matching is exact and case-sensitive, so "liquid" does not match "Liquid" and throws;
        // null defaults to Solid.
        return ingredientGhsPhysicalStateName switch
        {
            "Gas" => ExessPhysicalState.Gas,
            "Liquid" => ExessPhysicalState.Liquid,
            "Solid" => ExessPhysicalState.Solid,
            null => ExessPhysicalState.Solid,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
