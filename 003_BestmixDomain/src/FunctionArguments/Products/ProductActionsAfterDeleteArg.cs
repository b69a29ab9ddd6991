using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Products;

/// <summary>
/// Input for follow-up actions after products are deleted.
/// </summary>
public class ProductActionsAfterDeleteArg : CustomFunctionArgument
{
    /// <summary>
    /// a list containing all[!] deleted products
    /// </summary>
    public List<ListProduct> DeletedProducts { get; set; }
    
    /// <summary>
    /// Cache. We can't check if this is the last formula of the master <see cref="ProductActionsAfterDeleteArg.DeletedProducts"/> containes all products of this master <see cref="Tuple[ProductMasterId, StackId]"/> (this might change in the future) <br/>
    /// Therefore, we scan for <see cref="ProductMaster"/> ids, stackids. Once a new productMaster active formula is set, we are not able to check if there could be other products with the same master.
    /// </summary>
    public List<Tuple<int,int>> ProductMasterIdsWithDeletedActiveVersion { get; set; } = new();
}
