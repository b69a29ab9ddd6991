using Bestmix.Business.Validators;
using Bestmix.Business.Validators.QueryDefinitions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The supplier screens build SupplierValidator with themselves as the API caller
/// (SupplierEditViewModel, SupplierCreateDialogViewModel) and run Validate on the entity; the
/// code's uniqueness is asked of the server through ValidateDomainKey.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ValidatorTests : IClassFixture<DomainCatalogueFixture>
{
    sealed class KeyServer : ICanExecuteApiFunction
    {
        public readonly List<FunctionArgument> Asked = new();
        public string? TakenCode;

        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null)
        {
            Assert.Same(NorrorelApiFunction.ValidateDomainKey, apiFunction);
            Asked.Add(functionArgument);
            var taken = TakenCode != null && functionArgument.Json.Contains($"\"{TakenCode}\"");
            // Answered as the backend's ValidateDomainKey executor answers.
            return Task.FromResult(taken ? FunctionResponse.Ok(new TokenWithParameters(NorrorelTranslateToken.NotUnique)) : FunctionResponse.Ok());
        }
    }

    static Supplier NewSupplier(string code, string? email = null) => new() { Code = code, FolderId = 1, Email = email };

    [Fact]
    public async Task ValidSupplierPassesAndItsCodeIsCheckedByTheServer()
    {
        var server = new KeyServer();
        var supplier = NewSupplier("S1", "buyer@example.com");

        await new SupplierValidator(server).Validate(supplier);

        Assert.False(supplier.FieldErrors.HasErrors());
        var asked = Assert.Single(server.Asked);
        Assert.Equal("Supplier", asked.TypedId.DomainTypeName);
        Assert.Contains("\"S1\"", asked.Json);
    }

    [Fact]
    public async Task EachBrokenRuleMarksItsField()
    {
        var server = new KeyServer { TakenCode = "S1" };
        var validator = new SupplierValidator(server);
        async Task<string?> ErrorOf(Supplier s, string field)
        {
            await validator.Validate(s);
            return s.FieldErrors.GetError(field)?.Token;
        }

        // Required code: the server is not asked while a required key field is empty.
        Assert.Equal(NorrorelTranslateToken.RequiredValue.Name, await ErrorOf(NewSupplier(" "), "Code"));
        Assert.Empty(server.Asked);
        Assert.Equal(NorrorelTranslateToken.MaxLengthExceeded.Name, await ErrorOf(NewSupplier(new string('A', 21)), "Code"));
        Assert.Equal(NorrorelTranslateToken.InvalidCharacters.Name, await ErrorOf(NewSupplier("S|1"), "Code"));
        Assert.Empty(server.Asked);
        // Duplicate code reported by the server.
        Assert.Equal(NorrorelTranslateToken.NotUnique.Name, await ErrorOf(NewSupplier("S1"), "Code"));
        Assert.Equal(BestmixToken.ErrMsg_InvalidEmail.Name, await ErrorOf(NewSupplier("S2", "no-address"), "Email"));
        var rep = NewSupplier("S3");
        rep.RepresentativeEmail = "a@";
        Assert.Equal(BestmixToken.ErrMsg_InvalidEmail.Name, await ErrorOf(rep, "RepresentativeEmail"));
    }

    [Fact]
    public void ANestedFilterGroupWithoutItsOwnOperatorLeavesTheQueryIncomplete()
    {
        // As the query screen's validator (EditQueryViewModel) asks before the query is saved: code AND (name filter
        // with name filter), the inner group's And/Or not chosen; the search would throw on that group.
        var validator = new QueryDefinitionValidator(new KeyServer(), new FormulaOptimizeTests.Lists(), PermissionSet.FullyAuthorized(NorrorelDomain.Bestmix));
        static RecipeFilterSwitch Text(string property) => new() { StringFilter = new StringFilter { PropertyName = property, OperatorName = "Contains", Value = "x" } };
        var inner = new RecipeFilterGroup { Filters = [Text("Description"), Text("Description2")] };
        var query = new RecipeFilterGroup { FilterLogicalOperatorName = "And", Filters = [Text("Code"), new RecipeFilterSwitch { FilterGroup = inner }] };

        Assert.False(validator.ValidateFilterGroupIsComplete(query));
        inner.FilterLogicalOperatorName = "Or";
        Assert.True(validator.ValidateFilterGroupIsComplete(query));
    }
}
