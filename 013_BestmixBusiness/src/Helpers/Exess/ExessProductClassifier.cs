/*
 * Classifies products through an ExESS web adapter. It makes sure each product and its parts exist
 * in ExESS, sends the composition, and asks for a GHS classification under the version given at
 * construction. It then reads back the CLP statement identifiers. The three classify methods cover
 * a single component, a mixture built from materials, and a whole formula that also gets a UFI
 * code. Each classify method catches any exception and returns it as an error result instead of
 * throwing.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Business.ExessApiClient.Adapter;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Business.Helpers.Exess.Mappers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Calnobex.Exess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using static Bestmix.Business.ExessApiClient.Adapter.ExessWebAdapter;

namespace Bestmix.Business.Helpers.Exess
{
    public class ExessProductClassifier
    {
        private readonly ExessWebAdapter _exessWebAdapter;
        private readonly BestmixGhsVersion _ghsVersion;

        public ExessProductClassifier(ExessWebAdapter exessWebAdapter, BestmixGhsVersion ghsVersion)
        {
            _exessWebAdapter = exessWebAdapter;
            _ghsVersion = ghsVersion;
        }

        /// <summary>
        /// Builds the adapter from the service client, so callers need not construct one.
        /// </summary>
        public static ExessProductClassifier CreateInstance(IExessServiceClient exessServiceClient, BestmixGhsVersion ghsVersion)
        {
            return new ExessProductClassifier(new ExessWebAdapter(exessServiceClient), ghsVersion);
        }

        /// <summary>
        /// Reuses the ExESS product found by code and creates it only when the lookup returns -1.
        /// No classification is calculated here: the product's current CLP statement identifiers
        /// are returned with no warnings.
        /// </summary>
        public ExessClassifyIngredientResult ClassifyComponentIngredient(ExessProduct exessProduct)
        {
            try
            {
                var exessProductId = _exessWebAdapter.GetProductIdFromExess(exessProduct.ProductCode);
                if (exessProductId == -1)
                {
                    exessProductId = _exessWebAdapter.SendProductToExess(exessProduct);
                }

                var clpStatementIds = _exessWebAdapter.GetProductClpStatementIdentifiers(exessProductId).ToArray();
                return ExessClassifyIngredientResult.CreateOkResult(clpStatementIds, null);
            }
            catch (Exception e)
            {
                return ExessClassifyIngredientResult.CreateErrorResult(e.Message);
            }
        }

        /// <summary>
        /// Each mixture material is looked up or created first, then the parent product, so every
        /// id the composition needs exists before it is sent. Errors reported by the classification
        /// stop the method before statements are read, but the result still carries any warnings.
        /// </summary>
        public ExessClassifyIngredientResult ClassifyMixtureIngredient(ExessProduct exessProduct, List<ExessMixtureItem> mixtureItems)
        {
            try
            {
                var mixtureItemIdsByCode = new Dictionary<string, int>();

                foreach (var item in mixtureItems)
                {
                    var mixtureItemId = _exessWebAdapter.GetProductIdFromExess(item.MaterialCode);
                    if (mixtureItemId == -1)
                    {
                        var mixtureMaterial = ExessProductMapper.MapToMixtureIngredientItem(item);
                        mixtureItemId = _exessWebAdapter.SendProductToExess(mixtureItemId, mixtureMaterial);
                    }

                    // A material code repeated in mixtureItems makes Add throw, and the catch
                    // below turns that into an error result.
                    mixtureItemIdsByCode.Add(item.MaterialCode, mixtureItemId);
                }

                var parentProductId = _exessWebAdapter.GetProductIdFromExess(exessProduct.ProductCode);
                if (parentProductId == -1)
                {
                    parentProductId = _exessWebAdapter.SendProductToExess(exessProduct);
                }

                // Select is lazy, so the dictionary lookups run only when the sequence is
                // enumerated, after every code has been added.
                var composition = mixtureItems?.Select(x =>
                {
                    return (mixtureItemId: mixtureItemIdsByCode[x.MaterialCode],
                    concentration: x.Concentration);
                });

                _exessWebAdapter.SendCompositionToExess(parentProductId, composition);

                var ghsClassificationResult = _exessWebAdapter.CalculateGhsClassification(parentProductId, _ghsVersion);

                // Warnings become null rather than an empty array when there are none.
                var warnings = ghsClassificationResult.Warnings.Any() ? ghsClassificationResult.Warnings.ToArray() : null;

                if (ghsClassificationResult.Errors.Any())
                {
                    return ExessClassifyIngredientResult.CreateErrorResult(ghsClassificationResult.Errors.ToArray(), warnings);
                }

                var clpStatementIds = _exessWebAdapter.GetProductClpStatementIdentifiers(parentProductId).ToArray();
                return ExessClassifyIngredientResult.CreateOkResult(clpStatementIds, warnings);
            }
            catch (Exception e)
            {
                return ExessClassifyIngredientResult.CreateErrorResult(e.Message);
            }

        }

        /// <summary>
        /// Unlike the ingredient methods, this one requires every ingredient to exist in ExESS
        /// already: a missing code throws and ends in an error result. The formula product itself
        /// is always sent, without a lookup.
        /// </summary>
        public ExessClassifyFormulaResult ClassifyFormula(ExessProduct exessProduct, List<ExessIngredientCompositionValue> consolidatedComposition)
        {
            try
            {
                var ingredientIdsByCode = new Dictionary<string, int>();

                foreach (var item in consolidatedComposition)
                {
                    var ingredientId = _exessWebAdapter.GetProductIdFromExess(item.IngredientCode);
                    if (ingredientId == -1)
                    {
                        throw new Exception("ExESS product with code is not found: " + item.IngredientCode);
                    }

                    // Duplicate ingredient codes in consolidatedComposition make Add throw, which
                    // ends in an error result.
                    ingredientIdsByCode.Add(item.IngredientCode, ingredientId);
                }

                var productId = _exessWebAdapter.SendProductToExess(exessProduct);

                var composition = consolidatedComposition.Select(x =>
                {
                    return (
                    ingredientId: ingredientIdsByCode[x.IngredientCode],
                    concentration: x.Concentration);
                });

                _exessWebAdapter.SendCompositionToExess(productId, composition);

                var ghsClassificationResult = _exessWebAdapter.CalculateGhsClassification(productId, _ghsVersion);

                var warnings = ghsClassificationResult.Warnings.Any() ? ghsClassificationResult.Warnings.ToArray() : null;

                if (ghsClassificationResult.Errors.Any())
                {
                    return ExessClassifyFormulaResult.CreateErrorResult(ghsClassificationResult.Errors.ToArray(), warnings);
                }

                // Held as a set for the membership tests in the ingredient loop below.
                var formulaClassificationIdentifiers = _exessWebAdapter.GetProductClpStatementIdentifiers(productId).ToHashSet();

                var ingredientNrStatementIdentifiers = new List<(string ingredientCode, string[] nrStatementIdentifiers)>();
                foreach (var comp in consolidatedComposition)
                {
                    var ingredientProductId = ingredientIdsByCode[comp.IngredientCode];
                    var ingredientStatementIds = _exessWebAdapter.GetProductClpStatementIdentifiers(ingredientProductId).ToArray();

                    // Keeps the ingredient's statements that also classify the formula, in the
                    // ingredient's order. For example, an ingredient with A, B, C against a
                    // formula with B, C, D yields B, C.
                    var nrStatementIds = ingredientStatementIds.Where(id => formulaClassificationIdentifiers.Contains(id)).ToArray();
                    ingredientNrStatementIdentifiers.Add((comp.IngredientCode, nrStatementIds));
                }

                // The UFI entity id gives the organisation id and formulation number that the UFI
                // calculation needs, so these three calls must run in this order.
                var uFidEntityId = _exessWebAdapter.CreateOrUpdateUfiEntity(productId);
                var (organisationId, formulationNumber) = _exessWebAdapter.GetOrganisationIdAndFormulationNumber(uFidEntityId);

                var ufiCodeResult = _exessWebAdapter.CalculateAndGetUfi(productId, organisationId, formulationNumber);

                if (ufiCodeResult.HasError)
                {
                    return ExessClassifyFormulaResult.CreateErrorResult(new[] { ufiCodeResult.ErrorMessage }, warnings);
                }

                // The UFI code is trimmed, and it stays null if the result has none.
                return ExessClassifyFormulaResult.CreateOkResult(formulaClassificationIdentifiers, ingredientNrStatementIdentifiers,
                                                                 ufiCodeResult.UfiCode?.Trim(), warnings);
            }
            catch (Exception e)
            {
                return ExessClassifyFormulaResult.CreateErrorResult(e.Message);
            }
        }

    }
}
