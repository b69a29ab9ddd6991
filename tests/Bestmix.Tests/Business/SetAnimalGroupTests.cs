/*
 * Runs SetAnimalGroup on a recipe whose customer id is 7, through a stub API that answers
 * GetCustomer for that id with a customer having one animal group, SOWS. A code the customer has
 * is written onto the recipe. An unknown code makes the call throw NorrorelException and leaves
 * the earlier code in place.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The recipe's general tab (FormulaGeneralViewModel.SetAnimalGroup) runs SetAnimalGroup with the picked code; the
/// recipe's customer, asked of the server, must have an animal group of that code.
/// </summary>
[Collection("NorrorelCatalogues")]
public class SetAnimalGroupTests : IClassFixture<DomainCatalogueFixture>
{
    sealed class Api : ICanExecuteTypedApiFunction
    {
        /// <summary>
        /// Answers only GetCustomer for customer 7. Any other function or id throws
        /// NotSupportedException, which differs from the NorrorelException the refusal test
        /// expects.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            apiFunction == ApiFunction.GetCustomer && functionArgument.Int == 7
                ? Task.FromResult(FunctionResponse.Ok(new Customer { Id = 7, AnimalGroups = [new CustomerAnimalGroupsValue { Code = "SOWS", ModelAnimalGroupName = "Pig" }] }))
                : throw new NotSupportedException(apiFunction.Name);
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    /// <summary>
    /// Builds fresh services with a new stub on every run, on the context and caches of
    /// FormulaOptimizeTests.Services.
    /// </summary>
    static Task<FunctionResponse> Run(Recipe recipe, string code)
    {
        var s = FormulaOptimizeTests.Services();
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, null);
        return services.ExecuteSharedFunction(SharedFunction.SetAnimalGroup, recipe, new FunctionArgument().WithString(code));
    }

    [Fact]
    public async Task AnAnimalGroupOfTheCustomerIsSetAndAnUnknownOneRefused()
    {
        var recipe = FormulaOptimizeTests.Recipe(20, (11, 10, 1.00));
        // Customer 7 is the only one the stub can return.
        recipe.CustomerId = 7;

        // The response is not checked; the code on the recipe shows the outcome.
        await Run(recipe, "SOWS");
        Assert.Equal("SOWS", recipe.AnimalGroupCode);

        // CALVES is not among the customer's animal groups. It is refused by an exception, not by
        // a failed response, and the recipe keeps SOWS.
        await Assert.ThrowsAsync<NorrorelException>(() => Run(recipe, "CALVES"));
        Assert.Equal("SOWS", recipe.AnimalGroupCode);
    }
}
