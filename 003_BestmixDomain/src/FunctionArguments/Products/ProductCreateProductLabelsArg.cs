/*
 * Carries a product, its product master id and the selected label definition rows, plus a
 * collection that receives the created labels. CreatedLabels starts as an empty observable
 * collection, so code can add labels to it without a null check.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.FunctionArguments.Products;

public class ProductCreateProductLabelsArg : CustomFunctionArgument
{
    public ProductCreateProductLabelsArg(Product product, int productMasterId,
        List<ProductMasterLabelDefinitionRow> selectedProductMasterLabelDefinitionRows)
    {
        Product = product;
        ProductMasterId = productMasterId;
        SelectedProductMasterLabelDefinitionRows = selectedProductMasterLabelDefinitionRows;
    }

    public Product Product { get; set; }
    public int ProductMasterId { get; set; }
    /// <summary>
    /// The property initializer runs before the constructor body, so this empty list is always
    /// replaced by the constructor argument, even when that argument is null.
    /// </summary>
    public List<ProductMasterLabelDefinitionRow> SelectedProductMasterLabelDefinitionRows { get; set; } = new();
    //the created labels
    public NorrorelObservableCollection<Label> CreatedLabels { get; set; } = new();
}
