using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The recipe's save (FormulaEditViewModel.SaveIngredientPrices) sends the edited prices through
/// FormulaSaveIngredientPrices; a save the server refuses must leave the edits to be saved again.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaSaveIngredientPricesTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// SaveIngredientPrices is always refused. Any other function throws, so the test fails if the
    /// executor calls something else.
    /// </summary>
    sealed class Api : ICanExecuteTypedApiFunction
    {
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            apiFunction == ApiFunction.SaveIngredientPrices
                ? Task.FromResult(FunctionResponse.Fail(BestmixToken.MsgBox_SavePricesTitle))
                : throw new NotSupportedException(apiFunction.Name);
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    [Fact]
    public async Task ARefusedSaveKeepsThePriceEditsUnsaved()
    {
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        // The state the edit screen leaves: one changed price, no removed prices, and the prices
        // marked dirty.
        recipe.Prices.Single().HasChanges = true;
        recipe.RemovedPrices = [];
        recipe.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.FormulaPrices);
        var s = FormulaOptimizeTests.Services();
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, null);

        var response = await services.ExecuteSharedFunction(SharedFunction.FormulaSaveIngredientPrices, recipe, new FunctionArgument());

        Assert.False(response.Success);
        // Both the row flag and the dirty mark must survive the refusal, so the next save sends
        // the prices again.
        Assert.True(recipe.Prices.Single().HasChanges);
        Assert.True(recipe.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.FormulaPrices));
    }
}
