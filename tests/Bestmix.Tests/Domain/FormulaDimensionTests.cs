/*
 * Checks that a recipe dimension resolves its loading sheet floater by FloaterId and not by its
 * own Id. The lookup goes through a small stub retriever placed in the static override slot for
 * the length of the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Tests in one xUnit collection run one at a time, which matters because this test writes static
/// state.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaDimensionTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void LoadingSheetFloaterIsTheMaterialOfTheFloaterId()
    {
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value =
            new Ingredients(new ListIngredient { Id = 3, Code = "I3" }, new ListIngredient { Id = 7, Code = "I7" });
        try
        {
            // Id 3 and FloaterId 7 both exist in the stub, so a lookup by the wrong id would
            // return I3 instead of failing.
            var dimension = new RecipeDimension { Id = 3, FloaterTypeName = BestmixDomainType.Ingredient.Name, FloaterId = 7 };

            Assert.Equal(7, dimension.LoadingSheetFloater.Id);
        }
        finally
        {
            // The override is cleared in finally so later tests do not resolve list objects
            // through this stub.
            OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = null;
        }
    }

    /// <summary>
    /// Answers only id lookups from the given items; domain-key lookups throw
    /// NotSupportedException.
    /// </summary>
    private sealed class Ingredients(params ListIngredient[] items) : IListObjectRetriever
    {
        /// <summary>
        /// The requested type is ignored, and an unknown id gives null.
        /// </summary>
        public IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound = true) => items.FirstOrDefault(x => x.Id == id);
        public T Get<T>(int id) where T : class, IListObject => Get(typeof(T), id) as T;
        public T Get<T>(string domainKey) where T : class, IListObject => throw new NotSupportedException();
        public List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject => ids.Select(Get<T>).ToList();
        public IListObject Get(Type listObjectType, string domainKey) => throw new NotSupportedException();
        public IList<IListObject> Get(Type listObjectType, IEnumerable<int> ids) => ids.Select(id => Get(listObjectType, id)).ToList();
    }
}
