using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Products;

/// <summary>
/// The list of <see cref="ProductWithProductMasterIds"/> containes all the products to be deleted, grouped by <see cref="Tuple[ProductId, ProductMasterId]"/>. <br/>
/// The result for each of these <see cref="Tuple"/> is a flag value, whether the productMaster is referenced with its last active version (indicating the product is not deletable) or not. <br/>
/// This is required since all product versions of a certain productMaster guid can be selected here: <br/>
/// Product(Master) 1 can be target of a push, thus, a product/template reference exist. In FormulaVersionsDialog, it can be selected to delete all versions (starting from most recent, deleting most active interconnected product at the end). <br/>
/// Using the old <see cref="IEntityIdCollection{T}"/> structure, we had to select and delete the first product of Master 1's product list [0] which is the originated version of the provided product and its guid. <br/>
/// This would lead to a false "not-deletable" behavior. The ProductRouteDeletingStrategy:ProductMaster [for (External) products and templates], formulafields but not Formula[template], and extra ingredients [and somewhere else] and (propertyIndex [in batchprocessing result] is not used anymore) rely on that property since formula (concept of it is still used in productMaster) data is merged into productMaster.
/// </summary>
public class ProductSearchWhereReferencedBeforeDeleteArg : CustomFunctionArgument
{
    /// <summary>
    /// Item1 is the product id and Item2 the product master id. Each version selected for deletion
    /// is checked against its own master, not against the master's first product. The list starts
    /// empty.
    /// </summary>
    public List<Tuple<int, int>> ProductWithProductMasterIds { get; set; } = new();
}
