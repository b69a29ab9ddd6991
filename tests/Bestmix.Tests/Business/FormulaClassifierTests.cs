/*
 * Checks that FormulaClassifier reports a missing language cross reference table as a
 * configuration error in its result rather than throwing. The stub server answers the GHS CAS
 * query with an empty result and every other function with an empty array of cross reference
 * tables. Because of that, table 9 named in the argument is never found. The error comes back as
 * the only entry of ClassifyErrors.BestmixErrors.
 */
using Bestmix.Business.Helpers.Exess;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The products screen (ProductsViewModel) classifies a recipe through FormulaClassifier, which hands every
/// failure back in ClassifyErrors.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaClassifierTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>The server: no cross reference tables and no CAS values.</summary>
    sealed class Api : ICanExecuteApiFunction
    {
        /// <summary>
        /// Only GetIngredientGhsCasValues gets its own result type; any other function, whatever
        /// its arguments, returns no cross reference tables.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            Task.FromResult(apiFunction == ApiFunction.GetIngredientGhsCasValues
                ? FunctionResponse.Ok(new GetIngredientGhsCasValuesResult { GhsCasValuesByIngredientId = [] })
                : FunctionResponse.Ok((object)Array.Empty<CrossReferenceTable>()));
    }

    [Fact]
    public async Task AMissingLanguageCrossReferenceTableIsAConfigurationError()
    {
        var classifier = new FormulaClassifier(new Api(), FormulaOptimizeTests.Services().Context);

        // Language cross reference id 9 matches none of the tables the stub returns, and the
        // consolidated composition is empty.
        var result = await classifier.Classify(new ClassifyFormulaArg { ExessConnectorUrl = "https://exess.example/", ExessLanguageCrossReferenceId = 9, ConsolidatedComposition = [] });

        // Assert.Single fails if any other error is reported alongside the configuration error.
        Assert.Equal(BestmixToken.ErrMsg_ConnectorIsNotConfiguredCorrect.Name, Assert.Single(result.ClassifyErrors.BestmixErrors).Token);
    }
}
