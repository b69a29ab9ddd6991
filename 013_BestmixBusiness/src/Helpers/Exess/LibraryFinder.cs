/*
 * Resolves ExESS classification identifiers to library ids by calling the
 * GetLibraryIdsByExessIdentifiers API function. It then reports an error for every identifier the
 * database did not return.
 */
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.FunctionArguments.Texts;

namespace Bestmix.Business.Helpers.Exess;

class LibraryFinder {
    private ICanExecuteApiFunction _canExecuteApiFunction;

    public LibraryFinder(ICanExecuteApiFunction canExecuteApiFunction)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
    }

    /// <summary>
    /// The async overload fetches identifier and id pairs and turns them into a dictionary.
    /// Duplicate identifiers in the returned pairs would make ToDictionary throw. It then hands the
    /// dictionary to the synchronous overload, which does the checking.
    /// </summary>
    public async Task<(Dictionary<string, int> IdsByIdentifiers, TokenWithParameters[] Errors)> FindLibrariesForIdentifiers(string[] classificationIdentifiers)
    {
        var libraryMappings = await FetchLibraryIdsByIdentifier(classificationIdentifiers);
        var libraryIdByIdentifier = libraryMappings.ToDictionary(x => x.Item1, x => x.Item2);

        var findResult = FindLibrariesForIdentifiers(classificationIdentifiers, libraryIdByIdentifier);
        return (findResult.IdsByIdentifiers, findResult.Errors);
    }

    public (Dictionary<string, int> IdsByIdentifiers, TokenWithParameters[] Errors) FindLibrariesForIdentifiers(
        string[] classificationIdentifiers, Dictionary<string, int> libraryIdByIdentifier)
    {
        // For example, with identifiers ["A","B"] and only "A" found, one NoTextFoundForIdentifier
        // error carrying "B" is produced.
        var errors = GenerateIdentifierNotFoundErrors(libraryIdByIdentifier.Keys.ToHashSet(), classificationIdentifiers);
        // An empty error list becomes null. Callers therefore test for both null and empty.
        TokenWithParameters[] nonEmptyErrors = errors.Any()? errors : null;

        // The dictionary is returned unfiltered, so it may also hold ids for identifiers that were
        // not requested.
        return new(libraryIdByIdentifier, nonEmptyErrors);
    }

    public async Task<(string identifier, int Id)[]> FetchLibraryIdsByIdentifier(string[] classificationIdentifiers)
    {        
        var result = 
            await _canExecuteApiFunction.ExecuteFunction<GetLibraryIdsByExessIdentifiersResult>(
                ApiFunction.GetLibraryIdsByExessIdentifiers,
                new GetLibraryIdsByExessIdentifiersArg() 
                { 
                    ExesIdentifiers = classificationIdentifiers 
                });
        
        return result.LibraryIdsByIdentifier;
    }

    /// <summary>
    /// Each missing identifier gets its own error, in input order. An identifier repeated in the
    /// input is reported once per occurrence.
    /// </summary>
    private static TokenWithParameters[] GenerateIdentifierNotFoundErrors(HashSet<string> identifiersFoundInDatabase, string[] classificationIdentifiers)
    { 
        return classificationIdentifiers
            .Where(identifier => !identifiersFoundInDatabase.Contains(identifier))
            .Select(identifier => new TokenWithParameters(BestmixToken.ErrMsg_NoTextFoundForIdentifier)
                .WithParameter(identifier))
            .ToArray();
    }
}
