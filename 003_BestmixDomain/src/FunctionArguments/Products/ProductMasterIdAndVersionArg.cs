/*
 * Plain pair of a product master id and a version number; unlike the argument types around it, it
 * does not derive from CustomFunctionArgument.
 */
namespace Bestmix.Domain.FunctionArguments.Products;

public class ProductMasterIdAndVersionArg
{
    public ProductMasterIdAndVersionArg(int productMasterId, int version)
    {
        ProductMasterId = productMasterId;
        Version = version;
    }

    public int ProductMasterId { get; set; }
    public int Version { get; set; }
}
