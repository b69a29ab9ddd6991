/*
 * The Api stub refuses both price-save functions, so each test sees its save fail. One test covers
 * a recipe and the other a ration project. Each marks price edits as pending, runs the save
 * through services that reuse the cached lists, context and security of the shared test services,
 * and checks that the edit flags and dirty state are still set afterwards.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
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
/// FormulaSaveIngredientPrices, a formula project's through FormulaProjectSaveIngredientPrices; a save the
/// server refuses must leave the edits to be saved again.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaSaveIngredientPricesTests : IClassFixture<DomainCatalogueFixture>
{
    sealed class Api : ICanExecuteTypedApiFunction
    {
        /// <summary>
        /// Answers the two price-save functions with a failed response. Any other function throws
        /// NotSupportedException, so a test that reaches an unexpected API call fails loudly.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            apiFunction == ApiFunction.SaveIngredientPrices || apiFunction == ApiFunction.FormulaProjectSaveIngredientPrices
                ? Task.FromResult(FunctionResponse.Fail(BestmixToken.MsgBox_SavePricesTitle))
                : throw new NotSupportedException(apiFunction.Name);
        /// <summary>
        /// The typed calls always throw, so the saves tested here must go through ExecuteFunction.
        /// </summary>
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    [Fact]
    public async Task ARefusedSaveKeepsThePriceEditsUnsaved()
    {
        // One ingredient row gives exactly one price, which the Single calls below rely on.
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        recipe.Prices.Single().HasChanges = true;
        recipe.RemovedPrices = [];
        recipe.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.FormulaPrices);
        var s = FormulaOptimizeTests.Services();
        // Same arguments as Services() builds them, except the Api stub replaces the null API.
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, null);

        var response = await services.ExecuteSharedFunction(SharedFunction.FormulaSaveIngredientPrices, recipe, new FunctionArgument());

        // The refusal comes back as a failed response, not as an exception.
        Assert.False(response.Success);
        // The price keeps its HasChanges flag, so a later save sends it again.
        Assert.True(recipe.Prices.Single().HasChanges);
        Assert.True(recipe.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.FormulaPrices));
    }

    [Fact]
    public async Task ARefusedSaveKeepsARationProjectsPriceEditsUnsaved()
    {
        // A changed price of ingredient 11 and a removed one of ingredient 12, as the ration project's screen leaves them.
        var changed = new FormulaProjectMaterial(BestmixDomainType.Ingredient.Name, 11, false, null);
        // The edited price is flagged Changed, as the project screen leaves it.
        changed.Prices[-1] = new FormulaProjectMaterialPrice { VisualPrice = 1.2, Changed = true };
        var removed = new FormulaProjectMaterial(BestmixDomainType.Ingredient.Name, 12, false, null);
        // RemovedPrices is a nested dictionary keyed twice.
        removed.RemovedPrices[-1] = new() { [-1] = new FormulaProjectMaterialPrice { VisualPrice = 0.8 } };
        var project = new RationProject();
        project.Materials.Add(changed);
        project.Materials.Add(removed);
        project.ChangeManagement.FormulaProjectChanges.MakeDirty(FormulaProjectChanges.MaterialPrice);
        var s = FormulaOptimizeTests.Services();
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, null);

        var response = await services.ExecuteSharedFunction(SharedFunction.FormulaProjectSaveIngredientPrices, project, new FunctionArgument());

        Assert.False(response.Success);
        Assert.True(changed.Prices[-1].Changed);
        // The removed price is still listed after the refusal, so it is not lost before a retry.
        Assert.Single(removed.RemovedPrices);
        // The project's MaterialPrice change stays dirty, matching the recipe case above.
        Assert.True(project.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.MaterialPrice));
    }
}
