/*
 * Classifies formulas through an Exess connector and maps the returned classification identifiers
 * to library ids. Classify handles one formula: it checks the connector URL, loads cross-reference
 * tables and ingredient CAS values in parallel, maps the formula to an Exess product and
 * composition, runs the classification, then resolves identifiers through LibraryFinder.
 * ClassifyBatch receives the tables and CAS ingredient ids from the caller and classifies each
 * formula in turn. It then fetches library ids for all successful formulas in one call and
 * resolves each formula against that shared lookup. Both paths end in ClassifyWithLibrary, and
 * failures come back as ClassifyErrors in the result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.ExessApiClient;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Business.Helpers.Exess.Mappers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Exess;

public class FormulaClassifier
{
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;
    /// <summary>
    /// Built in the constructor on the same function executor; turns classification identifiers
    /// into library ids for both the single and the batch path.
    /// </summary>
    private LibraryFinder _libraryFinder;
    private readonly ApplicationSettings _applicationSettings;

    public FormulaClassifier(ICanExecuteApiFunction canExecuteApiFunction, INorrorelContext norrorelContext)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
        _libraryFinder = new LibraryFinder(_canExecuteApiFunction);
        _applicationSettings = new ApplicationSettings(norrorelContext);
    }

    /// <summary>
    /// Each failing check returns a result holding only ClassifyErrors, and later steps are
    /// skipped, so the connector is never called for a malformed URL or an empty mapped
    /// composition.
    /// </summary>
    public async Task<ClassifyFormulaResult> Classify(ClassifyFormulaArg arg)
    {
        if (!Uri.IsWellFormedUriString(arg.ExessConnectorUrl, UriKind.Absolute))
            return new ClassifyFormulaResult
            {
                ClassifyErrors = new ClassifyErrors
                {
                    BestmixErrors =
                    [
                        new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                    ],
                },
            };

        // Both lookups start before either is awaited, so the cross-reference fetch and the CAS
        // value fetch run concurrently.
        var relationTablesTask = GetCrossReferenceTables(
            arg.IngredientRelationTableId,
            arg.FormulaRelationTableId,
            arg.ExessLanguageCrossReferenceId);
        var ingredientCasValuesTask = GetIngredientCasValues(arg.ConsolidatedComposition);
        var relationTables = await relationTablesTask;
        // Either table may be null when its id is null or not returned; the value is passed to the
        // mappers as it is.
        var ingredientRelationTable = relationTables.FirstOrDefault(x => x.Id == arg.IngredientRelationTableId);
        var formulaRelationTable = relationTables.FirstOrDefault(x => x.Id == arg.FormulaRelationTableId);
        var ingredientCasValues = await ingredientCasValuesTask;
        // The language table is required. A configuration error is returned if the language
        // cross-reference id is null or not returned.
        var languageCrossReferenceTable = relationTables.FirstOrDefault(x => x.Id == arg.ExessLanguageCrossReferenceId);
        if (languageCrossReferenceTable == null)
            return new ClassifyFormulaResult
            {
                ClassifyErrors = new ClassifyErrors
                {
                    BestmixErrors =
                    [
                        new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                    ],
                },
            };
        var exessProduct = ExessProductMapper.MapFormulaToProduct(
            arg,
            formulaRelationTable,
            languageCrossReferenceTable);
        // Besides the composition sent to Exess, this returns the map from Exess code back to
        // ingredient id that ClassifyWithLibrary needs.
        var (consolidatedComposition, ingredientIdByExessCode) = ExessProductMapper.MapFormulaComposition(
            arg.ConsolidatedComposition,
            ingredientCasValues,
            ingredientRelationTable,
            _applicationSettings.ExessUsePrefixesForIngredient);
        // An empty mapped composition means no ingredient made it into the Exess payload, and it
        // is reported before any connector call.
        if (consolidatedComposition.Count == 0)
            return new ClassifyFormulaResult
            {
                ClassifyErrors = new ClassifyErrors
                {
                    BestmixErrors =
                    [
                        new TokenWithParameters(BestmixToken.ErrMsg_NoIngredientsHaveACasNumberDefined),
                    ],
                },
            };
        var exessClassifyResult = await RunClassification(arg, exessProduct, consolidatedComposition);
        // Any non-null Errors value, even an empty one, counts as a failed classification; Exess
        // warnings are passed along with the errors.
        if (exessClassifyResult.Errors != null)
            return new ClassifyFormulaResult
            {
                ClassifyErrors = new ClassifyErrors
                {
                    ExessErrors = exessClassifyResult.Errors,
                    ExessWarnings = exessClassifyResult.Warnings,
                },
            };
        var (libraryIdByIdentifier, libraryFindErrors) = await _libraryFinder.FindLibrariesForIdentifiers(
            exessClassifyResult.FormulaClassificationIdentifiers);
        return ClassifyWithLibrary(exessClassifyResult, ingredientIdByExessCode, libraryIdByIdentifier, libraryFindErrors);
    }

    /// <summary>
    /// Formulas are classified one after another, each awaiting its own connector call; the
    /// returned dictionary gets exactly one entry per input formula id, either an error result or a
    /// library result.
    /// </summary>
    public async Task<Dictionary<int, ClassifyFormulaResult>> ClassifyBatch(Dictionary<int, ClassifyFormulaArg> classifyArgByFormulaId, CrossReferenceTable ingredientRelationTable, CrossReferenceTable formulaRelationTable, CrossReferenceTable languageCrossReferenceTable, HashSet<int> ingredientWithCasValueIds)
    {
        var classifyResultByFormulaId = new Dictionary<int, ClassifyFormulaResult>();
        var exessClassifyResultByFormulaId = new Dictionary<int, ExessClassifyFormulaResult>();
        // Merged across all successful formulas; when two formulas share an Exess code, the later
        // one's ingredient id overwrites the earlier.
        var ingredientIdByExessCode = new Dictionary<string, int>();

        foreach (var (formulaId, arg) in classifyArgByFormulaId)
        {
            if (!Uri.IsWellFormedUriString(arg.ExessConnectorUrl, UriKind.Absolute))
            {
                classifyResultByFormulaId[formulaId] = new ClassifyFormulaResult
                {
                    ClassifyErrors = new ClassifyErrors()
                    {
                        BestmixErrors =
                        [
                            new TokenWithParameters(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect),
                        ],
                    },
                };
                continue;
            }

            var exessProduct = ExessProductMapper.MapFormulaToProduct(arg, formulaRelationTable, languageCrossReferenceTable);
            // This overload takes the caller's set of ingredient ids with CAS values instead of
            // the per-ingredient value lists used by Classify.
            var (consolidatedComposition, ingredientIdByExessCodeLocal) = ExessProductMapper.MapFormulaComposition(
                arg.ConsolidatedComposition,
                ingredientWithCasValueIds,
                ingredientRelationTable,
                _applicationSettings.ExessUsePrefixesForIngredient);
            if (consolidatedComposition.Count == 0)
            {
                classifyResultByFormulaId[formulaId] = new ClassifyFormulaResult
                {
                    ClassifyErrors = new ClassifyErrors
                    {
                        BestmixErrors =
                        [
                            new TokenWithParameters(BestmixToken.ErrMsg_NoIngredientsHaveACasNumberDefined),
                        ],
                    },
                };
                continue;
            }

            var exessClassifyResult = await RunClassification(arg, exessProduct, consolidatedComposition);
            if (exessClassifyResult.Errors != null)
            {
                classifyResultByFormulaId[formulaId] = new ClassifyFormulaResult
                {
                    ClassifyErrors = new ClassifyErrors
                    {
                        ExessErrors = exessClassifyResult.Errors,
                        ExessWarnings = exessClassifyResult.Warnings,
                    },
                };
                continue;
            }

            exessClassifyResultByFormulaId[formulaId] = exessClassifyResult;
            // Only formulas that passed classification contribute codes, so failed formulas never
            // affect the shared map.
            ingredientIdByExessCodeLocal.ForEach(kvp => ingredientIdByExessCode[kvp.Key] = kvp.Value);
        }

        // If every formula failed, no library fetch is made and the error results are returned as
        // they are.
        if (exessClassifyResultByFormulaId.Count > 0)
        {
            // A single fetch covers the identifiers of every successful formula; identifiers
            // repeated across formulas are passed without removing duplicates.
            var libraryIdByIdentifier = (await _libraryFinder.FetchLibraryIdsByIdentifier(exessClassifyResultByFormulaId.Values.SelectMany(x => x.FormulaClassificationIdentifiers).ToArray())).ToDictionary(x => x.identifier, x => x.Id);

            foreach (var (formulaId, exessClassifyResult) in exessClassifyResultByFormulaId)
            {
                // This overload works from the prefetched dictionary and makes no further API call
                // per formula.
                var (libraryIdByIdentifierDic, libraryFindErrors) = _libraryFinder.FindLibrariesForIdentifiers(exessClassifyResult.FormulaClassificationIdentifiers, libraryIdByIdentifier);
                var classifyArg = ClassifyWithLibrary(exessClassifyResult, ingredientIdByExessCode, libraryIdByIdentifierDic, libraryFindErrors);

                classifyResultByFormulaId[formulaId] = classifyArg;
            }
        }

        return classifyResultByFormulaId;
    }

    /// <summary>
    /// A new service client is made for each classification, and the using declaration disposes it
    /// only after the awaited Task.Run completes. Task.Run moves the classification off the
    /// caller's thread.
    /// </summary>
    private async Task<ExessClassifyFormulaResult> RunClassification(ClassifyFormulaArg arg, ExessProduct exessProduct, List<ExessIngredientCompositionValue> consolidatedComposition)
    {
        using var exessServiceClient = ExessServiceClient.CreateInstance(arg.ExessConnectorUrl, default);
        var exessProductClassifier = ExessProductClassifier.CreateInstance(exessServiceClient, arg.ExessConnectorGhsVersion);
        var exessClassifyResult = await Task.Run(() => exessProductClassifier.ClassifyFormula(
            exessProduct,
            consolidatedComposition));

        return exessClassifyResult;
    }

    /// <summary>
    /// Any library lookup error replaces the whole result, so the UFI code and the Exess warnings
    /// are dropped in that case.
    /// </summary>
    private ClassifyFormulaResult ClassifyWithLibrary(ExessClassifyFormulaResult exessClassifyResult, Dictionary<string, int> ingredientIdByExessCode, Dictionary<string, int> libraryIdByIdentifier, TokenWithParameters[] libraryFindErrors)
    {
        if (libraryFindErrors.IsNotNullOrEmpty())
            return new ClassifyFormulaResult
            {
                ClassifyErrors = new ClassifyErrors
                {
                    BestmixErrors = libraryFindErrors,
                },
            };
        // The indexers throw KeyNotFoundException when an identifier or Exess code has no entry;
        // no other check is made here beyond the error list above.
        var formulaLibraryIds = exessClassifyResult.FormulaClassificationIdentifiers
            .Select(x => libraryIdByIdentifier[x]).ToArray();
        var ingredientLibraryIds = exessClassifyResult.IngredientClassificationIdentifiers.Select(x =>
        {
            // Each ingredient's Exess code is turned back into its ingredient id, pairing that id
            // with the library ids of its own identifiers.
            var ingredientId = ingredientIdByExessCode[x.ExessCode];
            var libraryIds = x.Identifiers.Select(identifier => libraryIdByIdentifier[identifier]).ToArray();
            return (ingredientId, libraryIds);
        }).ToArray();

        // Even a successful result keeps the Exess warnings in ClassifyErrors, so callers cannot
        // treat a non-null ClassifyErrors as a failure.
        return new ClassifyFormulaResult
        {
            FormulaLibraryIds = formulaLibraryIds,
            IngredientLibraryIds = ingredientLibraryIds,
            UfiCode = exessClassifyResult.UfiCode,
            ClassifyErrors = new ClassifyErrors
            {
                ExessWarnings = exessClassifyResult.Warnings,
            },
        };
    }

    /// <summary>
    /// All ingredient ids go to one API call, without removing duplicates, and the result is keyed
    /// by ingredient id for the composition mapper.
    /// </summary>
    private async Task<Dictionary<int, List<GhsCasValue>>> GetIngredientCasValues(ClassifyFormulaArg.CompositionValue[] consolidatedComposition)
    {
        var ids = consolidatedComposition.Select(x => x.IngredientId);

        var arg = new GetIngredientGhsCasValuesArg(ids);

        var result = await _canExecuteApiFunction.ExecuteFunction<GetIngredientGhsCasValuesResult>(ApiFunction.GetIngredientGhsCasValues, arg);

        return result.GhsCasValuesByIngredientId.ToDictionary(x => x.ingredientId, x => x.values);
    }

    /// <summary>
    /// Null ids are dropped before the batch call; for example, ids (5, null, 7) request only 5 and
    /// 7, which is why a null language id finds no table in Classify.
    /// </summary>
    private async Task<CrossReferenceTable[]> GetCrossReferenceTables(params int?[] ids)
    {
        var arg = new FunctionArgument().WithIntList(ids.Where(x => x.HasValue));
        var result = await _canExecuteApiFunction.ExecuteFunction<CrossReferenceTable[]>(
            NorrorelApiFunction.BatchGetByIds,
            arg,
            BestmixDomainType.CrossReferenceTable);

        return result;
    }
}
