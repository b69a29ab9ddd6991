using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public interface ICommonCreateProductIngredients : IPostProcessRecipeBase
{
    /// <summary>
    /// Grondstoffen die op een bestaande grondstof gekoppeld zijn.
    /// </summary>
    public bool IsExistingIngredient { get; set; }

    /// <summary>
    /// De producten met bijbehorende grondstoffen.
    /// </summary>
    public Dictionary<string, Ingredient> ProductsWithIngredients { get; }

    /// <summary>
    /// De producten met de aan te maken of bij te werken grondstof.
    /// </summary>
    Dictionary<string, ProductIngredientsCreateOrUpdateViewModel> ProductsWithIngredientToCreateOrUpdate { get; set; }

    /// <summary>
    /// De mappings van producten met het bijbehorende configuration.
    /// </summary>
    Dictionary<int, Configuration> ProductMasterIdsWithConfigurations { get; set; }

    /// <summary>
    /// Genereer een default Grondstoffen, gekoppeld aan ingeladen producten.
    /// </summary>
    /// <returns>Een default Grondstoffen.</returns>
    Task GenerateDefaultIngredients();

    /// <summary>
    /// productDomainKey is the key used in ProductsWithIngredientToCreateOrUpdate.
    /// </summary>
    Task DiscardIngredientChanges(string productDomainKey);
    /// <summary>
    /// listIngredientId may be null.
    /// </summary>
    Task<Ingredient> UpdateIngredient(string productDomainKey, int? listIngredientId);

    /// <summary>
    /// Creates the ingredient from a template, as customer specific when isCustomerSpecific is
    /// true.
    /// </summary>
    Task<Ingredient> CreateIngredient(string productDomainKey, int ingredientTemplateId, bool isCustomerSpecific, int workingDataSetCustomerId);
}
