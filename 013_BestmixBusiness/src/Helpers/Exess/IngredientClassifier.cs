/*
 * Classifies one ingredient through an ExESS connector and turns the result into GHS library ids.
 * Classify first checks that the connector URL is a well-formed absolute URI and that a language
 * cross-reference id is set. It then loads the language and ingredient cross-reference tables,
 * maps the ingredient to an ExESS product and sends it to the connector as either a mixture or a
 * component. Identifiers returned by ExESS are resolved to library ids through LibraryFinder.
 * Configuration problems, ExESS errors and unresolved identifiers each end the call early with a
 * result that carries only errors.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Business.Helpers.Exess.Mappers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Helpers.Exess.Dto;
using System;
using System.Linq;
using System.Threading.Tasks;
using ExessProduct = Bestmix.Business.ExessApiClient.Adapter.Dto.ExessProduct;

namespace Bestmix.Business.Helpers.Exess
{
    public class IngredientClassifier
    {
        private readonly ICanExecuteApiFunction _canExecuteApiFunction;
        private readonly LibraryFinder _libraryFinder;
        private readonly ApplicationSettings _applicationSettings;

        public IngredientClassifier(ICanExecuteApiFunction canExecuteApiFunction, INorrorelContext norrorelContext)
        {
            _canExecuteApiFunction = canExecuteApiFunction;
            // The finder is built on the same API executor that GetCrossReferenceTables uses, so
            // library lookups and table fetches go through one channel.
            _libraryFinder = new LibraryFinder(_canExecuteApiFunction);
            _applicationSettings = new ApplicationSettings(norrorelContext);
        }

        /// <summary>
        /// On success the result holds one library id per classification identifier, in the order
        /// ExESS returned them, plus any ExESS warnings. On failure GhsLibraryIds is left unset and
        /// only ClassifyErrors is filled.
        /// </summary>
        public async Task<ClassifyIngredientResult> Classify(ClassifyIngredientArg arg)
        {
            var connectorUrl = arg.ExessConnectorUrl;

            if (!Uri.IsWellFormedUriString(connectorUrl, uriKind: UriKind.Absolute))
            {
                return new ClassifyIngredientResult()
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        BestmixErrors = new[]
                        {
                            new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                        }
                    }
                };
            }

            // A missing language id returns the same configuration error token as a bad URL, so
            // the caller cannot tell the two cases apart.
            if (!arg.ExessLanguageCrossReferenceId.HasValue)
            {
                return new ClassifyIngredientResult()
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        BestmixErrors = new[]
                        {
                            new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                        }
                    }
                };
            }

            var languageCrossReferenceTableId = arg.ExessLanguageCrossReferenceId;
            var ingredientCrossReferenceTableId = arg.ExessIngredientCrossReferenceId;
            // Both ids go out in one batch call. A null ingredient id is dropped inside
            // GetCrossReferenceTables, so only the language table is requested in that case.
            var crossReferenceTables = await GetCrossReferenceTables(languageCrossReferenceTableId, ingredientCrossReferenceTableId);

            // A language table that was not returned is the same configuration error. The
            // ingredient table is optional and the mapper accepts null.
            var languageCrossReferenceTable = crossReferenceTables.FirstOrDefault(x =>
                x.Id == languageCrossReferenceTableId);
            if (languageCrossReferenceTable == null)
            {
                return new ClassifyIngredientResult()
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        BestmixErrors = new[]
                        {
                            new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                        }
                    }
                };
            }
            var ingredientCrossReferenceTable = crossReferenceTables.FirstOrDefault(x =>
                x.Id == ingredientCrossReferenceTableId);

            ExessClassifyIngredientResult exessClassifyResult;
            // The GHS type name picks the path. Only an exact match with the mixture name goes
            // through the mixture path, which adds one mixture item per CAS value. Every other
            // name, including null, is classified as a component.
            if (arg.GhsTypeName == BestmixIngredientGhsType.Mixture.Name)
            {
                var exessProduct = ExessProductMapper.MapIngredientToProduct(arg,
                    ingredientCrossReferenceTable,
                    languageCrossReferenceTable, _applicationSettings.ExessUsePrefixesForIngredient);
                var mixtureItems = ExessProductMapper.MapToMixtureItems(exessProduct.PhysicalState,
                    arg.GhsCasValues);

                // The client is disposed when this branch's scope ends, which is after the awaited
                // classification has finished.
                using var exessServiceClient = ExessServiceClient.CreateInstance(connectorUrl);

                var exessProductClassifier = ExessProductClassifier.CreateInstance(exessServiceClient, arg.ExessConnectorGhsVersion);
                // The classifier call is synchronous, so it runs on the thread pool and this
                // method's caller is not blocked while ExESS works.
                exessClassifyResult = await Task.Run(() =>
                    exessProductClassifier.ClassifyMixtureIngredient(exessProduct, mixtureItems));
            }
            else
            {
                var exessProduct = ExessProductMapper.MapIngredientToProduct(arg,
                    ingredientCrossReferenceTable,
                    languageCrossReferenceTable, _applicationSettings.ExessUsePrefixesForIngredient);

                using var exessServiceClient = ExessServiceClient.CreateInstance(connectorUrl);

                var exessProductClassifier = ExessProductClassifier.CreateInstance(exessServiceClient, arg.ExessConnectorGhsVersion);
                exessClassifyResult = await Task.Run(() =>
                    exessProductClassifier.ClassifyComponentIngredient(exessProduct));
            }

            // Any non-null error collection stops the flow here, even an empty one, and the
            // library lookup is skipped. Warnings are passed along with the errors.
            if (exessClassifyResult.Errors != null)
            {
                return new ClassifyIngredientResult()
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        ExessErrors = exessClassifyResult.Errors,
                        ExessWarnings = exessClassifyResult.Warnings
                    }
                };;
            }

            // An identifier with no matching library turns into a Bestmix error, and nothing is
            // returned for the identifiers that did match.
            var findResult = await _libraryFinder.FindLibrariesForIdentifiers(exessClassifyResult.ClassificationIdentifiers);
            if (!findResult.Errors.IsNullOrEmpty()) {
                return new ClassifyIngredientResult()
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        BestmixErrors = findResult.Errors,
                    }
                };
            }
            // Every identifier was found if the check above passed, so this dictionary lookup
            // cannot miss. Duplicate identifiers produce duplicate library ids.
            var libraryIds = exessClassifyResult.ClassificationIdentifiers.Select(x => findResult.IdsByIdentifiers[x]).ToArray();

            return new ClassifyIngredientResult()
            {
                GhsLibraryIds = libraryIds,
                ClassifyErrors = new ClassifyErrors()
                {
                    ExessWarnings = exessClassifyResult.Warnings
                }
            };
        }

        /// <summary>
        /// Null ids are filtered out before the batch request, so the returned array can be shorter
        /// than the ids passed in. Callers match the tables by Id instead of by position.
        /// </summary>
        private async Task<CrossReferenceTable[]> GetCrossReferenceTables(params int?[] ids)
        {
            var functionArg = new FunctionArgument()
                .WithIntList(ids.Where(x => x.HasValue));

            return await _canExecuteApiFunction
                .ExecuteFunction<CrossReferenceTable[]>(NorrorelApiFunction.BatchGetByIds,
                    functionArg, BestmixDomainType.CrossReferenceTable);
        }
    }
}
